/*
 * Gives a challenge group's completion pack once the player has won at least the reward's Levels
 * in that group. The claim is remembered as a reward cooldown named "ChallengeCompletion."
 * followed by the group name. Any cooldown value other than DateTime.MinValue means the reward was
 * already claimed, and a successful claim sets it to DateTime.MaxValue.
 */
using System;
using System.Linq;

namespace TangoMeta
{
	/// <summary>
	/// Claims the pack for winning the levels of a challenge group, once (its cooldown "ChallengeCompletion.Group"
	/// then never ends).
	/// </summary>
	public class FMetaCommandClaimChallengeCompletionReward : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string ChallengeGroupName { get; set; }

		public FMetaCommandClaimChallengeCompletionReward()
		{
		}

		public FMetaCommandClaimChallengeCompletionReward(string challengeGroupName)
		{
			ChallengeGroupName = challengeGroupName;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.Pack; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			// Only the first reward listed for the group is used.
			FChallengeReward reward = FMeta.RewardChestManager.ChallengeRewards.FirstOrDefault(r => r.Group == ChallengeGroupName);
			if (reward == null)
				return Result(FMetaCommandValidity.InvalidRewardChest, "Challenge group '{0}' has no completion reward", ChallengeGroupName);
			string claimName = "ChallengeCompletion." + reward.Group;
			int won = playerMeta.CountChallengeLevelsWon(reward.Group);
			// Example: with Levels 5, winning 4 levels is refused. Winning 5 with no earlier claim
			// succeeds, and a second claim is then refused by the cooldown.
			if (playerMeta.GetCooldown(claimName) != DateTime.MinValue || won < reward.Levels)
				return Result(FMetaCommandValidity.InvalidRewardChestClaimTime, "Challenge group '{0}': {1} of {2} levels won, claimed until {3}", reward.Group, won, reward.Levels, playerMeta.GetCooldown(claimName));

			FMetaCommandDelta delta = new FMetaCommandDelta();
			playerMeta.AddRandomPack(reward.Pack, delta);
			// DateTime.MaxValue never equals DateTime.MinValue, so this cooldown blocks every
			// later claim for the group.
			playerMeta.ApplyChange(new FMetaChangeRewardCooldown { Verb = MetaChangeVerb.Update, ChestName = claimName, CooldownTime = DateTime.MaxValue }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			ChallengeGroupName = reader.ReadNullableString();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(ChallengeGroupName);
		}
	}
}
