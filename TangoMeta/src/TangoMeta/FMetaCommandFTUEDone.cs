/*
 * Predicted command that sets or clears the FTUEDone player flag through one committed flag
 * change.
 */
namespace TangoMeta
{
	/// <summary>Records whether the player has finished the first-time experience.</summary>
	public class FMetaCommandFTUEDone : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public bool Done { get; set; }

		public FMetaCommandFTUEDone()
		{
		}

		public FMetaCommandFTUEDone(bool done) { Done = done; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			// Done true sets the flag and false clears it, so the same command can undo the
			// record.
			MetaChangeVerb verb = Done ? MetaChangeVerb.Set : MetaChangeVerb.Clear;
			return Success(GetMetaManager().GetPlayerMeta().CommitChanges(new FMetaChangeFlag { Verb = verb, Flag = PlayerFlags.FTUEDone }));
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			// Version word, ignored; Done follows.
			Done = reader.ReadBool();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(Done);
		}
	}
}
