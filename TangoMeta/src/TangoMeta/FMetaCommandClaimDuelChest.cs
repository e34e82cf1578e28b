/*
 * Claims the player's duel chest, found by the DBID stored on the player. The chest must hold at
 * least its Points, and its cooldown must not lie after ClaimTimeUTC. The claim time comes from
 * the command rather than the clock, and both the check and the new cooldown use it.
 */
using System;

namespace TangoMeta
{
	/// <summary>Claims the player's duel chest once it is full and not cooling down: it gives its pack, empties and cools down.</summary>
	public class FMetaCommandClaimDuelChest : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public DateTime ClaimTimeUTC { get; set; }

		public FMetaCommandClaimDuelChest()
		{
		}

		public FMetaCommandClaimDuelChest(DateTime claimTimeUTC)
		{
			ClaimTimeUTC = claimTimeUTC;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.Pack; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FDuelChest chest = FMeta.RewardChestManager.GetDuelChest(playerMeta.DuelChestDBID);
			if (chest == null)
				return Result(FMetaCommandValidity.InvalidRewardChest, "Player has no duel chest (DBID {0})", playerMeta.DuelChestDBID);
			// A cooldown equal to the claim time passes. Example: claiming at 10:00 with
			// CooldownHours 4 sets the cooldown to 14:00, so a claim at 13:59 is refused and one
			// at 14:00 is accepted.
			if (playerMeta.DuelChestCooldown > ClaimTimeUTC || playerMeta.DuelChestPoints < chest.Points)
				return Result(FMetaCommandValidity.InvalidRewardChestClaimTime, "Duel chest '{0}' has {1} of {2} points and cools down until {3}", chest.Name, playerMeta.DuelChestPoints, chest.Points, playerMeta.DuelChestCooldown);

			FMetaCommandDelta delta = new FMetaCommandDelta();
			playerMeta.AddRandomPack(chest.Pack, delta);
			// The pack is added before the chest is reset, both into the same delta, and the save
			// comes last.
			playerMeta.ChangeDuelChest(chest.DBID, 0, ClaimTimeUTC.AddHours(chest.CooldownHours), delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			ClaimTimeUTC = reader.ReadDateTime();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(ClaimTimeUTC);
		}
	}
}
