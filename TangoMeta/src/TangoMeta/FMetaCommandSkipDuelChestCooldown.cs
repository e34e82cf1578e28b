/*
 * Clears the duel chest's cooldown by calling ChangeDuelChest with the current chest DBID and
 * points and a cooldown of DateTime.MinValue. The changes are recorded in a delta, the profile is
 * saved and the delta returned.
 */
using System;

namespace TangoMeta.MetaCommands.Restricted
{
	/// <summary>Ends the duel chest's cooldown.</summary>
	public class FMetaCommandSkipDuelChestCooldown : FMetaCommand, IMetaCommandRestricted
	{
		const uint cCurrentBinaryVersion = 0;

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FMetaCommandDelta delta = new FMetaCommandDelta();
			// Passing back the current DBID and points keeps them unchanged; only the cooldown
			// moves.
			playerMeta.ChangeDuelChest(playerMeta.DuelChestDBID, playerMeta.DuelChestPoints, DateTime.MinValue, delta);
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
