/*
 * Punches a named punch-card chest. DeterminePunchStatus decides, from the current time and the
 * player meta, whether the chest may be punched now and which level comes next. The pack for that
 * level is given, and the chest's record is updated with this punch time and the following level.
 */
using System;

namespace TangoMeta
{
	/// <summary>Punches a punch-card chest once its period has passed: it gives the pack of its next level.</summary>
	public class FMetaCommandClaimPunchCardChest : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string PunchCardChestName { get; set; }

		public FMetaCommandClaimPunchCardChest()
		{
		}

		public FMetaCommandClaimPunchCardChest(string punchCardChestName)
		{
			PunchCardChestName = punchCardChestName;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.Pack; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FPunchCardChest chest = FMeta.RewardChestManager.GetPunchCardChest(PunchCardChestName);
			if (chest == null)
				return Result(FMetaCommandValidity.InvalidRewardChest, "Punch card chest '{0}' does not exist", PunchCardChestName);
			DateTime now = DateTime.UtcNow;
			int secondsUntilClaim, level;
			// On refusal only secondsUntilClaim is reported; level is not used.
			if (!chest.DeterminePunchStatus(now, playerMeta, out secondsUntilClaim, out level))
				return Result(FMetaCommandValidity.InvalidRewardChestClaimTime, "Punch card chest '{0}' may be punched in {1} seconds", chest.Name, secondsUntilClaim);

			FMetaCommandDelta delta = new FMetaCommandDelta();
			// level indexes LevelPacks directly, so the chest's levels are counted from zero.
			playerMeta.AddRandomPack(chest.LevelPacks[level], delta);
			// Example: a punch at level 2 gives LevelPacks[2] and records level 3, with this punch
			// time, for the next punch.
			playerMeta.ApplyChange(new FMetaChangePunchCard { Verb = MetaChangeVerb.Update, PunchCardChestName = chest.Name, PunchTime = now, Level = level + 1 }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			PunchCardChestName = reader.ReadNullableString();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(PunchCardChestName);
		}
	}
}
