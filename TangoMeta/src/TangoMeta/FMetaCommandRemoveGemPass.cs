/*
 * Takes away the player's gem pass: it refuses when none is held; otherwise it applies one Remove
 * change built from the current pass into a delta, saves, and returns the delta.
 */
namespace TangoMeta
{
	/// <summary>Takes the player's gem pass away.</summary>
	public class FMetaCommandRemoveGemPass : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			// A DBID of 0 is what this code takes as no pass held.
			if (playerMeta.GemPass.DBID == 0)
				return Result(FMetaCommandValidity.GenericError, "Player has no gem pass");

			FMetaCommandDelta delta = new FMetaCommandDelta();
			// The change names the pass by both its DBID and its PassID, copied from the profile's
			// current pass.
			playerMeta.ApplyChange(new FMetaChangeGemPass { Verb = MetaChangeVerb.Remove, DBID = playerMeta.GemPass.DBID, PassID = playerMeta.GemPass.PassID, DayToClaim = -1 }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
		}
	}
}
