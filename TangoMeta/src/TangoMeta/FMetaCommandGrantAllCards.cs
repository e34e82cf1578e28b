/*
 * Grants Quantity more copies of every card usable in player decks, as one Ensure change per card
 * collected in a single delta, then saves.
 */
using System.Linq;
using TangoSim;

namespace TangoMeta.MetaCommands.Restricted
{
	/// <summary>Gives copies of every deck card; the delta ensures the new counts.</summary>
	public class FMetaCommandGrantAllCards : FMetaCommand, IMetaCommandRestricted
	{
		const uint cCurrentBinaryVersion = 0;

		public int Quantity { get; set; }

		public FMetaCommandGrantAllCards()
		{
		}

		public FMetaCommandGrantAllCards(int quantity)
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
				playerMeta.ApplyChange(new FMetaChangeCard { Verb = MetaChangeVerb.Ensure, CardName = card.Name, CardDBID = card.DBID, Quantity = playerMeta.CardsOwned(card.Name) + Quantity }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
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
