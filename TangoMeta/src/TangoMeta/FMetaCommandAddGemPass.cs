/*
 * Starts a new gem pass, taken from the first gem pass in the reward chest manager's list, at
 * StartTime. DetermineClaimStatus is asked what day the current pass is on at that time. A day of
 * zero or more counts as running and refuses the command, and so does having no pass to give.
 */
using System;
using System.Linq;

namespace TangoMeta
{
	/// <summary>Gives the player a new gem pass starting at the given time, unless a pass is still running then.</summary>
	public class FMetaCommandAddGemPass : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public DateTime StartTime { get; set; }

		public FMetaCommandAddGemPass()
		{
		}

		public FMetaCommandAddGemPass(DateTime startTime)
		{
			StartTime = startTime;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FProtoGemPass pass = FMeta.RewardChestManager.GemPasses.FirstOrDefault();
			int secondsToNextDay, day;
			// Only the day matters here; secondsToNextDay is required by the signature and
			// otherwise ignored.
			playerMeta.GemPass.DetermineClaimStatus(StartTime, out secondsToNextDay, out day);
			if (pass == null || day >= 0)
				return Result(FMetaCommandValidity.GenericError, "No gem pass to give, or gem pass {0} runs until day {1}", playerMeta.GemPass.DBID, playerMeta.GemPass.PassType);

			FMetaCommandDelta delta = new FMetaCommandDelta();
			// The new pass gets the next PassID after the current one (for example, 3 becomes 4),
			// its day count as PassType, and DayToClaim -1.
			playerMeta.ApplyChange(new FMetaChangeGemPass { Verb = MetaChangeVerb.Create, DBID = pass.DBID, PassType = pass.Days, StartTime = StartTime, PassID = playerMeta.GemPass.PassID + 1, DayToClaim = -1 }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			StartTime = reader.ReadDateTime();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(StartTime);
		}
	}
}
