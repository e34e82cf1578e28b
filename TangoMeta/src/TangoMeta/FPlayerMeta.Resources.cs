using System;
using System.Collections.Generic;
using System.Linq;

namespace TangoMeta
{
/// <summary>What the store, quest and reward pages and the resource bar read from the profile, and the change events they follow.</summary>
public partial class FPlayerMeta
{
	static readonly string[] cDifficultyNames = { "Normal", "Hard" };

	int mGold, mGems, mInk, mRankedScore, mPlayerLevel, mNextLevelXp;
	string mCurrentAvatar;
	event Action mGoldChanged, mGemsChanged, mInkChanged, mRankChanged;
	event Action<string> mAvatarChanged;

	/// <summary>Raised when the level or the XP still needed changes.</summary>
	public event EventHandler<PlayerXpChangedEvent> XpChangedEvent;

	/// <summary>The highest ranked score reached while this profile was loaded.</summary>
	public int PeakScore { get; private set; }
	public int PlayerXpToNextLevel { get { return NextLevelXp; } }

	static void Fire(Action handler) { if (handler != null) handler(); }

	void FireXpChanged(bool levelChanged)
	{
		if (XpChangedEvent != null)
			XpChangedEvent(this, new PlayerXpChangedEvent(PlayerLevel, NextLevelXp, levelChanged));
	}

	public void AddGoldChangedEvent(Action handler) { mGoldChanged -= handler; mGoldChanged += handler; }
	public void RemoveGoldChangedEvent(Action handler) { mGoldChanged -= handler; }
	public void AddGemsChangedEvent(Action handler) { mGemsChanged -= handler; mGemsChanged += handler; }
	public void RemoveGemsChangedEvent(Action handler) { mGemsChanged -= handler; }
	public void AddInkChangedEvent(Action handler) { mInkChanged -= handler; mInkChanged += handler; }
	public void RemoveInkChangedEvent(Action handler) { mInkChanged -= handler; }
	public void AddRankChangedEvent(Action handler) { mRankChanged -= handler; mRankChanged += handler; }
	public void AddAvatarChangedEvent(Action<string> handler) { mAvatarChanged -= handler; mAvatarChanged += handler; }
	public void RemoveAvatarChangedEvent(Action<string> handler) { mAvatarChanged -= handler; }

	public string GetCurrentAvatarIcon() { return FMeta.AvatarManager.GetAvatarIcon(GetCurrentAvatarDBID()); }

	public int GetMaxPlayerLevel() { return FMetaProtoPlayerLevelManager.MaxLevel; }

	/// <summary>All the XP earned: what the levels reached took, plus what was earned toward the next.</summary>
	public int GetFullPlayerXp()
	{
		int xp = 0;
		for (int level = 1; level < PlayerLevel; ++level)
			xp += FMeta.PlayerLevelManager.GetXpToNextLevel(level);
		int needed = FMeta.PlayerLevelManager.GetXpToNextLevel(PlayerLevel);
		return needed > 0 ? xp + needed - NextLevelXp : xp;
	}

	public bool IsPlayerFeatureUnlocked(PlayerFeatures feature) { return (UnlockedPlayerFeatures & feature) == feature; }

	public bool HasGemPass() { return GemPass != null && GemPass.DBID != 0; }

	public int CardsOwned(string cardName)
	{
		int count;
		Cards.TryGetValue(cardName, out count);
		return count;
	}



	/// <summary>
	/// The state of a reward-video placement: available once its feature is unlocked, ready when its cooldown has
	/// run out (reactivateTime), and the rewards claimed on the current UTC day. False for no placement name.
	/// </summary>
	public bool GetRewardVideoStatus(string placementName, DateTime utcNow, out bool available, out bool readyToShow, out int rewardsToday, out DateTime reactivateTime)
	{
		FRewardVideoPlacementData data = null;
		if (placementName != null)
			RewardVideoData.TryGetValue(placementName, out data);
		available = IsPlayerFeatureUnlocked(PlayerFeatures.GoldVideoReward);
		reactivateTime = data == null ? DateTime.MinValue : data.CooldownExpiration;
		readyToShow = available && utcNow >= reactivateTime;
		rewardsToday = data != null && data.LastRewardTime.Date == utcNow.Date ? data.LastDayRewardCount : 0;
		return !string.IsNullOrEmpty(placementName);
	}

	/// <summary>True when an active quest is completed by viewing that page (its UIViewed stat).</summary>
	public bool HasUIViewedQuest(string pageName)
	{
		return Quests != null && Quests.Any(q => q.Quest != null && q.State == FQuest.States.InProgress
			&& q.Quest.QuestCompletionRequirement.OfType<FMetaRequirementStatsInt>().Any(r => r.StatName == "UIViewed" && r.Identifier == pageName));
	}

	/// <summary>The crafting stations busy with a recipe or an egg.</summary>
	public List<FCraftingStation> GetActiveCraftingStations() { return OwnedCraftingStations.Values.Where(s => !s.ReadyToUse).ToList(); }

	public bool HasMaterialsForRecipe(FProtoRecipe recipe)
	{
		string error;
		return recipe != null && CanCraftRecipe(recipe, out error);
	}

	/// <summary>The player's campaign levels of a group: level set name to difficulty name to the level's record; null when none is unlocked.</summary>
	public FLevelGroupInfo GetCampaignLevelGroupInfo(string group) { return GroupInfo(mCampaignLevels, group); }
	public FLevelGroupInfo GetChallengeLevelGroupInfo(string group) { return GroupInfo(mChallengeLevels, group); }

	static FLevelGroupInfo GroupInfo(Dictionary<string, FLevelInfo> levels, string group)
	{
		List<FLevelInfo> infos = levels.Values.Where(l => l.Group == group).ToList();
		if (infos.Count == 0)
			return null;
		FLevelGroupInfo info = new FLevelGroupInfo();
		foreach (FLevelInfo level in infos)
		{
			FLevelSetInfo set;
			if (!info.Levels.TryGetValue(level.LevelName, out set))
				info.Levels[level.LevelName] = set = new FLevelSetInfo();
			set.Difficulties[DifficultyName(level.Difficulty)] = level;
		}
		return info;
	}

	static string DifficultyName(int difficulty) { return difficulty >= 0 && difficulty < cDifficultyNames.Length ? cDifficultyNames[difficulty] : difficulty.ToString(); }

	/// <summary>How many level sets of the campaign the player has won at that difficulty.</summary>
	public int GetNumberCampaignLevelsWon(string group, string difficulty)
	{
		return mCampaignLevels.Values.Count(l => l.Group == group && DifficultyName(l.Difficulty) == difficulty && l.Wins > 0);
	}
}

/// <summary>A group's unlocked level sets, by name.</summary>
public class FLevelGroupInfo
{
	public Dictionary<string, FLevelSetInfo> Levels { get; private set; } = new Dictionary<string, FLevelSetInfo>();
}

/// <summary>A level set's unlocked levels, by difficulty name.</summary>
public class FLevelSetInfo
{
	public Dictionary<string, FLevelInfo> Difficulties { get; private set; } = new Dictionary<string, FLevelInfo>();
}
}

/// <summary>The level and the XP still needed after a change of either.</summary>
public class PlayerXpChangedEvent : EventArgs
{
	public PlayerXpChangedEvent(int level, int xpToNextLevel, bool levelChanged)
	{
		Level = level;
		XpToNextLevel = xpToNextLevel;
		LevelChanged = levelChanged;
	}

	public int Level { get; private set; }
	public int XpToNextLevel { get; private set; }
	public bool LevelChanged { get; private set; }
}
