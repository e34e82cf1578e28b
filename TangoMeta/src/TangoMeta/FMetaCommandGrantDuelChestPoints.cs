/*
 * Adds Amount to the points of the player's current duel chest, keeping the chest and its
 * cooldown, and saves.
 */
namespace TangoMeta.MetaCommands.Restricted
{
	/// <summary>Adds points to the player's duel chest.</summary>
	public class FMetaCommandGrantDuelChestPoints : FMetaCommand, IMetaCommandRestricted
	{
		const uint cCurrentBinaryVersion = 0;

		public int Amount { get; set; }

		public FMetaCommandGrantDuelChestPoints()
		{
		}

		public FMetaCommandGrantDuelChestPoints(int amount)
		{
			Amount = amount;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			// The player's DuelChestDBID must name a duel chest known to the reward chest manager.
			// Otherwise InvalidRewardChest is returned and nothing changes.
			if (FMeta.RewardChestManager.GetDuelChest(playerMeta.DuelChestDBID) == null)
				return Result(FMetaCommandValidity.InvalidRewardChest, "Player has no duel chest (DBID {0})", playerMeta.DuelChestDBID);
			FMetaCommandDelta delta = new FMetaCommandDelta();
			// The new total is the current points plus Amount, so 30 and 20 give 50. The same DBID
			// and cooldown are passed back unchanged.
			playerMeta.ChangeDuelChest(playerMeta.DuelChestDBID, playerMeta.DuelChestPoints + Amount, playerMeta.DuelChestCooldown, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			Amount = reader.ReadInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(Amount);
		}
	}
}
