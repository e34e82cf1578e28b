/*
 * Rewrites the start time of the player's current gem pass, which shifts the day
 * DetermineClaimStatus reports for it. A DBID of 0 is taken to mean the player has no pass and is
 * refused.
 */
using System;

namespace TangoMeta
{
	/// <summary>Moves the gem pass's start to the given time, which moves its current day.</summary>
	public class FMetaCommandAdvanceGemPassActiveDay : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public DateTime NewStartTime { get; set; }

		public FMetaCommandAdvanceGemPassActiveDay()
		{
		}

		public FMetaCommandAdvanceGemPassActiveDay(DateTime newStartTime)
		{
			NewStartTime = newStartTime;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			if (playerMeta.GemPass.DBID == 0)
				return Result(FMetaCommandValidity.GenericError, "Player has no gem pass");

			FMetaCommandDelta delta = new FMetaCommandDelta();
			// Keeps the pass's DBID and PassID so it stays the same pass, and sets DayToClaim to
			// -1 as when a pass is created.
			playerMeta.ApplyChange(new FMetaChangeGemPass { Verb = MetaChangeVerb.Decrement, DBID = playerMeta.GemPass.DBID, StartTime = NewStartTime, PassID = playerMeta.GemPass.PassID, DayToClaim = -1 }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			// Reads the version and then the single start time, in the order ChildBinWrite writes
			// them.
			NewStartTime = reader.ReadDateTime();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(NewStartTime);
		}
	}
}
