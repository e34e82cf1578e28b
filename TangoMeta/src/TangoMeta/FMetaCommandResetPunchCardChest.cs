/*
 * Puts a named punch-card chest back at a chosen level and moves its last punch to the earliest
 * possible time. It applies one Update change to a delta, saves the profile and returns the delta.
 * The chest must exist in the reward chest catalogue; Level is taken as given, with no range
 * check.
 */
using System;

namespace TangoMeta.MetaCommands.Restricted
{
	/// <summary>Makes a punch-card chest due now at the given level.</summary>
	public class FMetaCommandResetPunchCardChest : FMetaCommand, IMetaCommandRestricted
	{
		const uint cCurrentBinaryVersion = 0;

		public string PunchCardChestName { get; set; }
		public int Level { get; set; }

		/// <summary>
		/// Leaves the chest name null and Level at 0.
		/// </summary>
		public FMetaCommandResetPunchCardChest()
		{
		}

		public FMetaCommandResetPunchCardChest(string punchCardChestName, int level)
		{
			PunchCardChestName = punchCardChestName;
			Level = level;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			if (FMeta.RewardChestManager.GetPunchCardChest(PunchCardChestName) == null)
				return Result(FMetaCommandValidity.InvalidRewardChest, "Punch card chest '{0}' does not exist", PunchCardChestName);
			FMetaCommandDelta delta = new FMetaCommandDelta();
			// DateTime.MinValue is as far back as a DateTime goes, so any wait counted from the
			// last punch is already over.
			playerMeta.ApplyChange(new FMetaChangePunchCard { Verb = MetaChangeVerb.Update, PunchCardChestName = PunchCardChestName, PunchTime = DateTime.MinValue, Level = Level }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			PunchCardChestName = reader.ReadNullableString();
			// Level follows the name, matching the order in which ChildBinWrite writes them.
			Level = reader.ReadInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(PunchCardChestName);
			writer.Write(Level);
		}
	}
}
