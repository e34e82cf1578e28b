/*
 * Grants Quantity more shards of every card usable in player decks, as one Ensure change per card
 * in a single delta, then saves.
 */
using System.Linq;
using TangoSim;

namespace TangoMeta.MetaCommands.Restricted
{
	/// <summary>Gives shards of every deck card; the delta ensures the new counts.</summary>
	public class FMetaCommandGrantAllShards : FMetaCommand, IMetaCommandRestricted
	{
		const uint cCurrentBinaryVersion = 0;

		public int Quantity { get; set; }

		public FMetaCommandGrantAllShards()
		{
		}

		public FMetaCommandGrantAllShards(int quantity)
		{
			Quantity = quantity;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FMetaCommandDelta delta = new FMetaCommandDelta();
			foreach (FSimProtoCard card in FSimProtoCardManager.Cards.Where(c => c.UseableInPlayerDecks))
			{
				int owned;
				// A card with no shard entry leaves owned at 0, so it is ensured to exactly
				// Quantity. With 4 owned and Quantity 6, the change ensures 10.
				playerMeta.Shards.TryGetValue(card.Name, out owned);
				playerMeta.ApplyChange(new FMetaChangeShard { Verb = MetaChangeVerb.Ensure, ShardName = card.Name, ShardDBID = card.DBID, Quantity = owned + Quantity }, delta);
			}
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			// Quantity follows the discarded version number, as ChildBinWrite writes it.
			reader.ReadUInt();
			Quantity = reader.ReadInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(Quantity);
		}
	}
}
