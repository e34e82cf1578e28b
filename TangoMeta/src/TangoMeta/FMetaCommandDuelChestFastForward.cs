/*
 * Restricted, predicted command that moves the duel chest cooldown earlier by
 * SecondsToFastForward, keeping the chest and its points, then saves.
 */
using System;

namespace TangoMeta.MetaCommands.Restricted
{
	/// <summary>Brings the duel chest's cooldown that many seconds nearer.</summary>
	public class FMetaCommandDuelChestFastForward : FMetaCommand, IMetaCommandRestricted
	{
		const uint cCurrentBinaryVersion = 0;

		public int SecondsToFastForward { get; set; }

		public FMetaCommandDuelChestFastForward()
		{
		}

		public FMetaCommandDuelChestFastForward(int secondsToFastForward)
		{
			SecondsToFastForward = secondsToFastForward;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FMetaCommandDelta delta = new FMetaCommandDelta();
			DateTime cooldown = playerMeta.DuelChestCooldown;
			// Seconds are measured from DateTime.MinValue, so AddSeconds never goes below it,
			// which would throw. Example: a cooldown 100 seconds past MinValue skipped by 300
			// becomes DateTime.MinValue, while a skip of 60 leaves 40 seconds.
			cooldown = (cooldown - DateTime.MinValue).TotalSeconds > SecondsToFastForward ? cooldown.AddSeconds(-SecondsToFastForward) : DateTime.MinValue;
			// The current chest DBID and points are passed back unchanged; only the cooldown
			// differs.
			playerMeta.ChangeDuelChest(playerMeta.DuelChestDBID, playerMeta.DuelChestPoints, cooldown, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			SecondsToFastForward = reader.ReadInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(SecondsToFastForward);
		}
	}
}
