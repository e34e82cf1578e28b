/*
 * Replaces the player's duel chest with the one whose name matches, resetting its points to 0 and
 * setting the given cooldown, then saves.
 */
using System;
using System.Linq;

namespace TangoMeta
{
	/// <summary>Makes the named duel chest the player's, empty, cooling down until the given time.</summary>
	public class FMetaCommandPickNewDuelChest : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string DuelChestName { get; set; }
		public DateTime Cooldown { get; set; }

		public FMetaCommandPickNewDuelChest()
		{
		}

		public FMetaCommandPickNewDuelChest(string duelChestName, DateTime cooldown)
		{
			DuelChestName = duelChestName;
			Cooldown = cooldown;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			// The first chest with an equal name wins. No match returns InvalidRewardChest before
			// any change.
			FDuelChest chest = FMeta.RewardChestManager.DuelChests.FirstOrDefault(c => c.Name == DuelChestName);
			if (chest == null)
				return Result(FMetaCommandValidity.InvalidRewardChest, "Duel chest '{0}' does not exist", DuelChestName);

			FMetaCommandDelta delta = new FMetaCommandDelta();
			// Points go to 0 whatever the old chest held. Cooldown comes from the command, so the
			// prediction and the server use the same time.
			playerMeta.ChangeDuelChest(chest.DBID, 0, Cooldown, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			DuelChestName = reader.ReadNullableString();
			Cooldown = reader.ReadDateTime();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(DuelChestName);
			writer.Write(Cooldown);
		}
	}
}
