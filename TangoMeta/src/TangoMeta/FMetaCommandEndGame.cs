using System;

namespace TangoMeta
{
	/// <summary>How a game ended for the meta game: who won, whether it was ranked, and the campaign or challenge level played.</summary>
	public class FGameEndData : IBinReadWrite
	{
		public int WinningPlayerID { get; set; }
		public bool IsRanked { get; set; }
		/// <summary>The enemy crystals the control player destroyed; they fill the duel chest.</summary>
		public int CrystalsDestroyed { get; set; }
		/// <summary>"Campaign" or "Challenge" with the level's group, name and difficulty; null for no level.</summary>
		public string LevelMode { get; set; }
		public string LevelGroup { get; set; }
		public string LevelName { get; set; }
		public int Difficulty { get; set; }

		public bool BinRead(FBinReader reader)
		{
			WinningPlayerID = reader.ReadInt();
			IsRanked = reader.ReadBool();
			CrystalsDestroyed = reader.ReadInt();
			LevelMode = reader.ReadString();
			LevelGroup = reader.ReadString();
			LevelName = reader.ReadString();
			Difficulty = reader.ReadInt();
			return true;
		}

		public void BinWrite(FBinWriter writer)
		{
			writer.Write(WinningPlayerID);
			writer.Write(IsRanked);
			writer.Write(CrystalsDestroyed);
			writer.Write(LevelMode);
			writer.Write(LevelGroup);
			writer.Write(LevelName);
			writer.Write(Difficulty);
		}
	}

	/// <summary>
	/// Records a finished game for the control player: XP, the ranked score and win streak of a ranked game, duel chest
	/// points for the crystals destroyed, and the attempts and wins of the level played. Its changes are absolute, so
	/// the client that predicted it finds them made.
	/// </summary>
	public class FMetaCommandEndGame : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public FGameEndData GameEndData { get; set; }
		public int ControlPlayerID { get; set; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FMetaManager metaManager = GetMetaManager();
			FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
			if (GameEndData == null)
				return Result(FMetaCommandValidity.MissingParameters, "No game end data");
			bool won = GameEndData.WinningPlayerID == ControlPlayerID;
			FGameVariables variables = FMeta.GameVariables;

			FMetaCommandDelta delta = new FMetaCommandDelta();
			playerMeta.EarnPlayerXp(won ? variables.WinXp : variables.LossXp, metaManager);
			playerMeta.ApplyChange(new FMetaChangePlayerLevel { Verb = MetaChangeVerb.Set, Level = playerMeta.PlayerLevel, XpToNextLevel = playerMeta.NextLevelXp }, delta);
			if (GameEndData.IsRanked)
			{
				playerMeta.EarnRankedScore(won ? variables.RankedWinScore : -variables.RankedLossScore, 0, playerMeta.RankedSeasonID, won ? 1 : -playerMeta.RankedWinStreak);
				playerMeta.ApplyChange(new FMetaChangeRankedScore { Verb = MetaChangeVerb.Set, SeasonID = playerMeta.RankedSeasonID, Quantity = playerMeta.RankedScore }, delta);
				playerMeta.ApplyChange(new FMetaChangeWinStreakGoldTrickle { Verb = MetaChangeVerb.Set, GoldTrickleDate = playerMeta.GoldTrickleDate, WinStreak = playerMeta.RankedWinStreak, NewDailyPayout = playerMeta.GoldTrickleDailyPayout }, delta);
			}
			FDuelChest chest = FMeta.RewardChestManager.GetDuelChest(playerMeta.DuelChestDBID);
			if (chest != null && GameEndData.CrystalsDestroyed > 0)
			{
				int points = Math.Min(chest.Points, playerMeta.DuelChestPoints + GameEndData.CrystalsDestroyed);
				playerMeta.ApplyChange(new FMetaChangeDuelChest { Verb = MetaChangeVerb.Set, DuelChestDBID = chest.DBID, DuelChestPoints = points, DuelChestCooldown = playerMeta.DuelChestCooldown,
					CrystalPoints = GameEndData.CrystalsDestroyed, ClampedCrystalPoints = points - playerMeta.DuelChestPoints }, delta);
			}
			if (GameEndData.LevelName != null)
			{
				FMetaChangeLevel level = new FMetaChangeLevel { Verb = MetaChangeVerb.Unlock, Mode = GameEndData.LevelMode, Group = GameEndData.LevelGroup, LevelName = GameEndData.LevelName, Difficulty = GameEndData.Difficulty };
				playerMeta.ApplyChange(level, delta);
				FLevelInfo info = playerMeta.GetLevelInfo(level);
				if (info != null)
				{
					playerMeta.ApplyChange(new FMetaChangeLevel { Verb = MetaChangeVerb.Set, Mode = level.Mode, Group = level.Group, LevelName = level.LevelName, Difficulty = level.Difficulty, Attribute = "Attempts", Quantity = info.Attempts + 1 }, delta);
					if (won)
						playerMeta.ApplyChange(new FMetaChangeLevel { Verb = MetaChangeVerb.Set, Mode = level.Mode, Group = level.Group, LevelName = level.LevelName, Difficulty = level.Difficulty, Attribute = "Wins", Quantity = info.Wins + 1 }, delta);
				}
			}
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			GameEndData = reader.ReadBinaryObject<FGameEndData>(true);
			ControlPlayerID = reader.ReadInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(GameEndData, true);
			writer.Write(ControlPlayerID);
		}
	}
}
