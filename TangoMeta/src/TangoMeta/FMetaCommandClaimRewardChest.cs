/*
 * Claims a named reward chest whose cooldown, read from the player meta by the chest's name, is
 * not later than the current UTC time. It then gives the chest's pack and sets the cooldown to now
 * plus CooldownHours.
 */
using System;

namespace TangoMeta
{
	/// <summary>Claims a free reward chest whose cooldown has run out: it gives its pack and starts its cooldown again.</summary>
	public class FMetaCommandClaimRewardChest : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string RewardChestName { get; set; }

		public FMetaCommandClaimRewardChest()
		{
		}

		public FMetaCommandClaimRewardChest(string rewardChestName)
		{
			RewardChestName = rewardChestName;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.Pack; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FRewardChest chest = FMeta.RewardChestManager.GetRewardChest(RewardChestName);
			if (chest == null)
				return Result(FMetaCommandValidity.InvalidRewardChest, "Reward chest '{0}' does not exist", RewardChestName);
			// One reading of the clock serves both the check and the new cooldown, so the two
			// agree.
			DateTime now = DateTime.UtcNow;
			// A cooldown equal to now passes, and GetCooldown is called a second time only for the
			// message.
			if (playerMeta.GetCooldown(chest.Name) > now)
				return Result(FMetaCommandValidity.InvalidRewardChestClaimTime, "Reward chest '{0}' cools down until {1}", chest.Name, playerMeta.GetCooldown(chest.Name));

			FMetaCommandDelta delta = new FMetaCommandDelta();
			playerMeta.AddRandomPack(chest.Pack, delta);
			// Example: a claim at 08:00 with CooldownHours 24 blocks the chest until 08:00 the
			// next day.
			playerMeta.ApplyChange(new FMetaChangeRewardCooldown { Verb = MetaChangeVerb.Update, ChestName = chest.Name, CooldownTime = now.AddHours(chest.CooldownHours) }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			RewardChestName = reader.ReadNullableString();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(RewardChestName);
		}
	}
}
