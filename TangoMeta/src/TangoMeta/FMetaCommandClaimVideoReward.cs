/*
 * Grants a video-placement reward. It finds the configured reward for the placement and reads the
 * player's record for that placement. The claim is refused while the placement's cooldown lasts,
 * or once the day's count reaches the daily limit. The day is the calendar date of the ClaimTime
 * the command carries, compared with the date of the last reward. On success it applies the gold
 * change, replaces the placement record with a new cooldown end, the claim time and the raised
 * count, then saves.
 */
using System;
using System.Linq;

namespace TangoMeta
{
	/// <summary>
	/// Claims the gold for a watched video of a placement: refused while the placement cools down or once the day's
	/// rewards are used (counted per UTC day of the claim).
	/// </summary>
	public class FMetaCommandClaimVideoReward : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string PlacementName { get; set; }
		public DateTime ClaimTime { get; set; }

		public FMetaCommandClaimVideoReward()
		{
		}

		public FMetaCommandClaimVideoReward(string placementName, DateTime claimTime)
		{
			PlacementName = placementName;
			ClaimTime = claimTime;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FVideoReward reward = FMeta.RewardChestManager.VideoRewards.FirstOrDefault(r => r.Placement == PlacementName);
			if (reward == null)
				return Result(FMetaCommandValidity.InvalidRewardChest, "Video placement '{0}' gives no reward", PlacementName);
			FRewardVideoPlacementData data;
			// data stays null when the placement has no record yet, which counts as no cooldown
			// and no rewards today.
			playerMeta.RewardVideoData.TryGetValue(reward.Placement, out data);
			// Example: a last reward on the same date with count 2 and a limit of 3 gives
			// todayCount 2, so the claim passes and stores 3; a claim on a later date starts again
			// from 0 and stores 1.
			int todayCount = data != null && data.LastRewardTime.Date == ClaimTime.Date ? data.LastDayRewardCount : 0;
			// The cooldown is checked against ClaimTime, not the server clock.
			if (data != null && data.CooldownExpiration > ClaimTime)
				return Result(FMetaCommandValidity.InvalidRewardChestClaimTime, "Video placement '{0}' cools down until {1}", reward.Placement, data.CooldownExpiration);
			if (todayCount >= reward.DailyLimit)
				return Result(FMetaCommandValidity.InvalidRewardChestClaimTime, "Video placement '{0}' gave its {1} rewards today", reward.Placement, reward.DailyLimit);

			FMetaCommandDelta delta = new FMetaCommandDelta();
			playerMeta.ApplyChange(new FMetaChangeResource { Verb = MetaChangeVerb.Decrement, ResourceName = "Gold", Quantity = reward.Gold }, delta);
			// Set replaces the whole record; the new cooldown end is ClaimTime plus the reward's
			// CooldownMinutes.
			playerMeta.ApplyChange(new FMetaChangeRewardVideo { Verb = MetaChangeVerb.Set, PlacementName = reward.Placement, CooldownExpiration = ClaimTime.AddMinutes(reward.CooldownMinutes), LastRewardTime = ClaimTime, LastDayRewardCount = todayCount + 1 }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			// Version word, ignored; PlacementName then ClaimTime follow, mirroring ChildBinWrite.
			reader.ReadUInt();
			PlacementName = reader.ReadNullableString();
			ClaimTime = reader.ReadDateTime();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(PlacementName);
			writer.Write(ClaimTime);
		}
	}
}
