/*
 * Grants Quantity more eggs of the proto with the given DBID after checking that the proto exists.
 * The new total is sent as an Ensure change and the profile is saved.
 */
namespace TangoMeta.MetaCommands.Restricted
{
	/// <summary>Gives eggs; the delta ensures the new count.</summary>
	public class FMetaCommandGrantEgg : FMetaCommand, IMetaCommandRestricted
	{
		const uint cCurrentBinaryVersion = 0;

		public int DBID { get; set; }
		public int Quantity { get; set; }

		public FMetaCommandGrantEgg()
		{
		}

		public FMetaCommandGrantEgg(int dbid, int quantity)
		{
			DBID = dbid;
			Quantity = quantity;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			// An unknown egg DBID returns InvalidCraftData before any delta is made.
			if (FMeta.CraftingManager.GetProtoEggByDBID(DBID) == null)
				return Result(FMetaCommandValidity.InvalidCraftData, "Egg {0} does not exist", DBID);
			FMetaCommandDelta delta = new FMetaCommandDelta();
			int owned;
			// No entry for this DBID leaves owned at 0. With 2 owned and Quantity 5, the change
			// ensures 7.
			playerMeta.Eggs.TryGetValue(DBID, out owned);
			playerMeta.ApplyChange(new FMetaChangeEgg { Verb = MetaChangeVerb.Ensure, DBID = DBID, Quantity = owned + Quantity }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			DBID = reader.ReadInt();
			Quantity = reader.ReadInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(DBID);
			writer.Write(Quantity);
		}
	}
}
