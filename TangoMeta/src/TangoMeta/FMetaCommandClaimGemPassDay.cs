/*
 * Pays the gems for the gem pass day that DetermineClaimStatus reports as claimable now. The
 * player's pass is matched to its definition by DBID to learn GemsPerDay. The day is then recorded
 * on the pass and the gems are added, both into one delta, before saving.
 */
using System;
using System.Linq;

namespace TangoMeta
{
	/// <summary>Claims the gems of the gem pass's current day, once a day.</summary>
	public class FMetaCommandClaimGemPassDay : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FGemPass gemPass = playerMeta.GemPass;
			FProtoGemPass pass = FMeta.RewardChestManager.GemPasses.FirstOrDefault(p => p.DBID == gemPass.DBID);
			if (pass == null)
				return Result(FMetaCommandValidity.InvalidRewardChest, "Player has no gem pass (DBID {0})", gemPass.DBID);
			int secondsToNextDay, day;
			// Uses the server clock, not a time taken from the command. A false status refuses the
			// claim, reporting the day and the seconds until the next one.
			if (!gemPass.DetermineClaimStatus(DateTime.UtcNow, out secondsToNextDay, out day))
				return Result(FMetaCommandValidity.InvalidRewardChestClaimTime, "Gem pass day {0} is over or claimed; the next day starts in {1} seconds", day, secondsToNextDay);

			FMetaCommandDelta delta = new FMetaCommandDelta();
			// StartTime is sent as DateTime.MinValue here, whereas the creating and advancing
			// commands set a real start.
			playerMeta.ApplyChange(new FMetaChangeGemPass { Verb = MetaChangeVerb.Decrement, DBID = gemPass.DBID, PassType = gemPass.PassType, StartTime = DateTime.MinValue, PassID = gemPass.PassID, DayToClaim = day }, delta);
			playerMeta.ApplyChange(new FMetaChangeResource { Verb = MetaChangeVerb.Decrement, ResourceName = "Gems", Quantity = pass.GemsPerDay }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			// The command has no fields, so its binary form is the version number alone.
			reader.ReadUInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
		}
	}
}
