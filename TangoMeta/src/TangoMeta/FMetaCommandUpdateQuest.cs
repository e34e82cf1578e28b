using System.Collections.Generic;

namespace TangoMeta
{
	/// <summary>
	/// Takes in the quests' progress from the statistics, drops quests whose cooldown is over and fills the free
	/// slots with new quests. Server only, as new quests are drawn at random; only the newest queued one is kept.
	/// </summary>
	public class FMetaCommandUpdateQuest : FMetaCommand, IMetaCommandLimitQueued
	{
		const uint cCurrentBinaryVersion = 0;

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		public int GetLimit() { return 1; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FMetaManager metaManager = GetMetaManager();
			FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
			FStatsManager statsManager = metaManager.GetStatsManager();
			FMetaCommandDelta delta = new FMetaCommandDelta();
			playerMeta.Quests.StateChangeEvent += delta.Changes.Add;
			try
			{
				playerMeta.Quests.CheckProgress(new FMetaRequirementData { PlayerMeta = playerMeta, PlayerStats = statsManager == null ? null : statsManager.PlayerStatsReadable });
				playerMeta.Quests.PickQuest(metaManager);
			}
			finally
			{
				playerMeta.Quests.StateChangeEvent -= delta.Changes.Add;
			}
			playerMeta.Save(overrideCommandProtection: true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer) { writer.Write(cCurrentBinaryVersion); }
	}
}
