/*
 * Makes one of the player's unlocked vanity crystals current, chosen by DBID. The DBID must be in
 * UnlockedVanityCrystals; an Update change naming it is then committed and its delta returned.
 */
namespace TangoMeta
{
	/// <summary>Shows one of the player's unlocked vanity crystals.</summary>
	public class FMetaCommandSetCurrentVanity : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public int CrystalDBID { get; set; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			// An unknown DBID and a locked one get the same GenericError.
			if (!playerMeta.UnlockedVanityCrystals.Contains(CrystalDBID))
				return Result(FMetaCommandValidity.GenericError, "Vanity crystal {0} is not unlocked", CrystalDBID);
			return Success(playerMeta.CommitChanges(new FMetaChangeVanityCrystal { Verb = MetaChangeVerb.Update, VanityCrystalDBID = CrystalDBID }));
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			// The DBID is read as an int after the version, the order in which ChildBinWrite
			// writes them.
			CrystalDBID = reader.ReadInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(CrystalDBID);
		}
	}
}
