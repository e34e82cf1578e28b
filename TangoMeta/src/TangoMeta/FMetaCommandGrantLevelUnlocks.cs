/*
 * Sets every PlayerFeatures value the player lacks, as one Set change each in a single delta, then
 * saves.
 */
using System;

namespace TangoMeta.MetaCommands.Restricted
{
	/// <summary>Unlocks every player feature, as reaching the levels that unlock them would.</summary>
	public class FMetaCommandGrantLevelUnlocks : FMetaCommand, IMetaCommandRestricted
	{
		const uint cCurrentBinaryVersion = 0;

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FMetaCommandDelta delta = new FMetaCommandDelta();
			// Enum.GetValues lists every defined value. None is skipped, and any value that shares
			// a bit with UnlockedPlayerFeatures is skipped too, so features already unlocked
			// produce no change.
			foreach (PlayerFeatures feature in Enum.GetValues(typeof(PlayerFeatures)))
				if (feature != PlayerFeatures.None && (playerMeta.UnlockedPlayerFeatures & feature) == 0)
					playerMeta.ApplyChange(new FMetaChangeFeature { Verb = MetaChangeVerb.Set, Feature = feature }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
		}
	}
}
