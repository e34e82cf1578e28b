/*
 * Predicted command that sets the given forced-flow progress on the player through a single
 * committed flow-progress change.
 */
namespace TangoMeta
{
	/// <summary>Marks first-time flow steps as done.</summary>
	public class FMetaCommandCompleteForcedFlowProgress : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public FlowProgress Progress { get; set; }

		public FMetaCommandCompleteForcedFlowProgress()
		{
		}

		public FMetaCommandCompleteForcedFlowProgress(FlowProgress progress) { Progress = progress; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			// CommitChanges builds and returns the delta that Success reports.
			return Success(GetMetaManager().GetPlayerMeta().CommitChanges(new FMetaChangeFlowProgress { Verb = MetaChangeVerb.Set, Progress = Progress }));
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			// Progress travels as a ulong; the casts here and in ChildBinWrite must stay paired.
			Progress = (FlowProgress)reader.ReadUlong();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write((ulong)Progress);
		}
	}
}
