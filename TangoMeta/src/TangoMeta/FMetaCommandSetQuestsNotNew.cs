/*
 * Clears the IsNew mark on every quest that has it: each such quest is turned into a change, the
 * change's flag is flipped, and all the changes are committed in one call.
 */
using System.Linq;

namespace TangoMeta
{
	/// <summary>The player has seen the quests: none counts as new any more. Only the newest queued one is kept.</summary>
	public class FMetaCommandSetQuestsNotNew : FMetaCommand, IMetaCommandLimitQueued
	{
		const uint cCurrentBinaryVersion = 0;

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		public int GetLimit() { return 1; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			// ToArray builds every change before any flag is flipped. With no new quests, an empty
			// array is committed.
			FMetaChangeQuest[] seen = playerMeta.Quests.Where(q => q.IsNew).Select(q => q.ToChange()).ToArray();
			foreach (FMetaChangeQuest change in seen)
				change.IsNew = false;
			return Success(playerMeta.CommitChanges(seen));
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer) { writer.Write(cCurrentBinaryVersion); }
	}
}
