namespace TangoMeta
{
	/// <summary>The player has seen the new cards: their count goes back to 0. Only the newest queued one is kept.</summary>
	public class FMetaCommandResetNumNewCards : FMetaCommand, IMetaCommandLimitQueued
	{
		const uint cCurrentBinaryVersion = 0;

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		public int GetLimit() { return 1; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			return Success(GetMetaManager().GetPlayerMeta().CommitChanges(new FMetaChangeNumNewCards { Verb = MetaChangeVerb.Set, Value = 0 }));
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer) { writer.Write(cCurrentBinaryVersion); }
	}
}
