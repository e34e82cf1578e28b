/*
 * Claims a social reward once per reward ID. The reward type picks a loot table, and that table is
 * rolled with a fresh random seed. Each rolled change is applied to the player meta and is also
 * returned as LootResults. The claim is then recorded as a reward cooldown named "SocialReward."
 * plus the ID, set to DateTime.MaxValue, so any later claim of the same ID finds a cooldown other
 * than MinValue and is refused. The command runs on the master only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TangoMeta
{
	/// <summary>The loot a social reward gave, for the rewards page.</summary>
	public class FMetaCommandClaimSocialRewardResult : FMetaCommandOpenPackResult
	{
	}

	/// <summary>
	/// Claims a reward the social server granted (e.g. for a friend who joined): rolls the loot table of its type, once
	/// per reward ID (the reward's cooldown "SocialReward.ID" then never ends).
	/// </summary>
	public class FMetaCommandClaimSocialReward : FMetaCommand
	{
		/// <summary>
		/// Written first in the binary form; the reader reads it back and ignores it.
		/// </summary>
		const uint cCurrentBinaryVersion = 0;

		public ulong RewardID { get; set; }
		public int RewardType { get; set; }

		public FMetaCommandClaimSocialReward()
		{
		}

		public FMetaCommandClaimSocialReward(ulong rewardID, int rewardType)
		{
			RewardID = rewardID;
			RewardType = rewardType;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			// Only the first configured social reward of this type is used; when there is none,
			// the type grants nothing.
			FSocialReward reward = FMeta.RewardChestManager.SocialRewards.FirstOrDefault(r => r.Type == RewardType);
			if (reward == null)
				return Result(FMetaCommandValidity.InvalidRewardChest, "Social reward type {0} gives nothing", RewardType);
			// For RewardID 42 the key is "SocialReward.42"; a cooldown still at DateTime.MinValue
			// is treated as never claimed.
			string claimName = "SocialReward." + RewardID;
			if (playerMeta.GetCooldown(claimName) != DateTime.MinValue)
				return Result(FMetaCommandValidity.InvalidRewardChestClaimTime, "Social reward {0} was already claimed", RewardID);

			FMetaCommandDelta delta = new FMetaCommandDelta();
			// A new FRandom seeded from the generic generator gives each claim its own roll.
			List<FMetaChange> loot = FMeta.LootTableManager.GetLootTable(reward.LootTable).Roll(new FRandom(FRandom.Generic.NextInt()));
			foreach (FMetaChange change in loot)
				playerMeta.ApplyChange(change, delta);
			// Applied after the loot, so the delta holds both the items and the claim marker.
			playerMeta.ApplyChange(new FMetaChangeRewardCooldown { Verb = MetaChangeVerb.Update, ChestName = claimName, CooldownTime = DateTime.MaxValue }, delta);
			playerMeta.Save(true);
			return new FMetaCommandClaimSocialRewardResult { Validity = FMetaCommandValidity.Success, PlayerDelta = delta, LootResults = loot };
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			// Version word, read and discarded; the fields follow in the same order ChildBinWrite
			// writes them.
			reader.ReadUInt();
			RewardID = reader.ReadUlong();
			RewardType = reader.ReadInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(RewardID);
			writer.Write(RewardType);
		}
	}
}
