/*
 * Carries a player from one ranked season to the next. The command first checks that the player is
 * still in OldSeasonID and that NewSeasonID is later. It then sets the ranked score for the new
 * season from FMeta.RankedScoreReset of the current score. When EligibleForRewards is set, it also
 * gives the pack of the season reward reached by the old peak score. The returned result's
 * LootResults list every change made.
 */
using System.Collections.Generic;
using System.Linq;

namespace TangoMeta
{
	/// <summary>The changes a season rollover made: the new season's ranked score and any season reward.</summary>
	public class FMetaCommandApplySeasonRolloverChangesResult : FMetaCommandOpenPackResult
	{
	}

	/// <summary>
	/// Moves the player from the ended season to the new one: the ranked score is reset (FMeta.RankedScoreReset) and, when
	/// eligible, the best season reward the old season's peak score reached is given.
	/// </summary>
	public class FMetaCommandApplySeasonRolloverChanges : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public uint OldSeasonID { get; set; }
		public int OldSeasonScore { get; set; }
		public int OldSeasonPeakScore { get; set; }
		public bool EligibleForRewards { get; set; }
		public uint NewSeasonID { get; set; }

		public FMetaCommandApplySeasonRolloverChanges()
		{
		}

		public FMetaCommandApplySeasonRolloverChanges(uint oldSeasonID, int oldSeasonScore, int oldSeasonPeakScore, bool eligibleForRewards, uint newSeasonID)
		{
			OldSeasonID = oldSeasonID;
			OldSeasonScore = oldSeasonScore;
			OldSeasonPeakScore = oldSeasonPeakScore;
			EligibleForRewards = eligibleForRewards;
			NewSeasonID = newSeasonID;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.Pack; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			// Example: a player in season 5 with OldSeasonID 5 and NewSeasonID 6 passes.
			// NewSeasonID 5 is refused, and so is a player already in season 6.
			if (playerMeta.RankedSeasonID != OldSeasonID || NewSeasonID <= OldSeasonID)
				return Result(FMetaCommandValidity.GenericError, "Player is in season {0}, not rolling over from {1} to {2}", playerMeta.RankedSeasonID, OldSeasonID, NewSeasonID);

			FMetaCommandDelta delta = new FMetaCommandDelta();
			// The reset value is cast to int for the change's Quantity.
			playerMeta.ApplyChange(new FMetaChangeRankedScore { Verb = MetaChangeVerb.Set, SeasonID = NewSeasonID, Quantity = (int)FMeta.RankedScoreReset(playerMeta.RankedScore) }, delta);
			// Picks the last reward, in list order, whose MinPeakScore the peak reaches. With
			// rewards listed at 0, 1000 and 2000, a peak of 1500 gets the 1000 reward. This gives
			// the highest tier reached only when SeasonRewards are ordered by rising MinPeakScore.
			FSeasonReward reward = FMeta.RewardChestManager.SeasonRewards.LastOrDefault(r => r.MinPeakScore <= OldSeasonPeakScore);
			if (EligibleForRewards && reward != null)
				playerMeta.AddRandomPack(reward.Pack, delta);
			playerMeta.Save(true);
			// LootResults is a copy of the delta's changes, so it includes the score reset as well
			// as any pack.
			return new FMetaCommandApplySeasonRolloverChangesResult { Validity = FMetaCommandValidity.Success, PlayerDelta = delta, LootResults = delta.Changes.ToList() };
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			OldSeasonID = reader.ReadUInt();
			OldSeasonScore = reader.ReadInt();
			OldSeasonPeakScore = reader.ReadInt();
			EligibleForRewards = reader.ReadBool();
			NewSeasonID = reader.ReadUInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(OldSeasonID);
			writer.Write(OldSeasonScore);
			writer.Write(OldSeasonPeakScore);
			writer.Write(EligibleForRewards);
			writer.Write(NewSeasonID);
		}
	}
}
