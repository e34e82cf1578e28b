/*
 * Grants Quantity more seals of one rarity DBID, sending the new total as an Ensure change in one
 * delta and saving.
 */
namespace TangoMeta.MetaCommands.Restricted
{
	/// <summary>Gives seals of a rarity; the delta ensures the new count.</summary>
	public class FMetaCommandGrantSeal : FMetaCommand, IMetaCommandRestricted
	{
		const uint cCurrentBinaryVersion = 0;

		public int RarityDBID { get; set; }
		public int Quantity { get; set; }

		public FMetaCommandGrantSeal()
		{
		}

		public FMetaCommandGrantSeal(int rarityDBID, int quantity)
		{
			RarityDBID = rarityDBID;
			Quantity = quantity;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FMetaCommandDelta delta = new FMetaCommandDelta();
			int owned;
			// A rarity with no seals leaves owned at 0. With 1 owned and Quantity 4, the change
			// ensures 5.
			playerMeta.Seals.TryGetValue(RarityDBID, out owned);
			playerMeta.ApplyChange(new FMetaChangeSeal { Verb = MetaChangeVerb.Ensure, RarityDBID = RarityDBID, Quantity = owned + Quantity }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			// The fields come after the discarded version number in the write order: rarity, then
			// quantity.
			RarityDBID = reader.ReadInt();
			Quantity = reader.ReadInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(RarityDBID);
			writer.Write(Quantity);
		}
	}
}
