/*
 * Keeps a player's owned progress: crafting and fusion stations by GUID, campaign and challenge
 * level unlocks, cosmetics, feature and flow flags, timers and new-thing marks. Starting a craft
 * first checks the station and the ingredients or egg. Only then does it spend through RemoveSeal,
 * AddResource or RemoveEgg and pass the IDs to the station's Start. Both level tables use the key
 * built by LevelKey, and the unlock delegates fire only on a first unlock. Feature unlocks and
 * forced flow progress go through ApplyChange, and new-thing marks can be reported on
 * StateChangeEvent, so listeners see them as meta changes.
 */
namespace TangoMeta
{
using System;
using System.Collections.Generic;
using System.Linq;
using TangoSim;

public partial class FPlayerMeta
{
	#region Crafting and fusion stations

	/// <summary>
	/// Returns null for a null GUID or for one the player does not own; the guard keeps null from
	/// reaching the lookup.
	/// </summary>
	public FCraftingStation GetCraftingStation(string stationGUID)
	{
		FCraftingStation station = null;
		if (stationGUID != null)
			OwnedCraftingStations.TryGetValue(stationGUID, out station);
		return station;
	}

	/// <summary>
	/// Creates quantity stations from the prototype, each under a fresh GUID so none replaces
	/// another. Zero or a negative quantity adds none, and an unknown DBID only logs a warning.
	/// </summary>
	public void AddCraftingStation(uint dbid, int quantity)
	{
		FProtoCraftingStation proto = FMeta.CraftingManager.GetProtoCraftingStation(dbid);
		if (proto == null)
		{
			FCoreUtil.Warning("No crafting station with DBID {0}", dbid);
			return;
		}
		for (int i = 0; i < quantity; ++i)
			AddCraftingStation(new FCraftingStation(proto, Guid.NewGuid().ToString()));
	}

	/// <summary>
	/// Stores by the station's own GUID, so a station whose GUID is already owned replaces the old
	/// one.
	/// </summary>
	public void AddCraftingStation(FCraftingStation station) { OwnedCraftingStations[station.StationGUID] = station; }

	public void RemoveCraftingStation(string stationGUID) { OwnedCraftingStations.Remove(stationGUID); }

	/// <summary>
	/// Same lookup as for crafting stations, over the fusion stations.
	/// </summary>
	public FFusionStation GetFusionStation(string stationGUID)
	{
		FFusionStation station = null;
		if (stationGUID != null)
			OwnedFusionStations.TryGetValue(stationGUID, out station);
		return station;
	}

	/// <summary>
	/// Mirrors the crafting-station version: a fresh GUID per copy, and nothing is added for an
	/// unknown DBID or a non-positive quantity.
	/// </summary>
	public void AddFusionStation(uint dbid, int quantity)
	{
		FProtoFusionStation proto = FMeta.CraftingManager.GetProtoFusionStation(dbid);
		if (proto == null)
		{
			FCoreUtil.Warning("No fusion station with DBID {0}", dbid);
			return;
		}
		for (int i = 0; i < quantity; ++i)
			AddFusionStation(new FFusionStation(proto, Guid.NewGuid().ToString()));
	}

	public void AddFusionStation(FFusionStation station) { OwnedFusionStations[station.StationGUID] = station; }

	public void RemoveFusionStation(string stationGUID) { OwnedFusionStations.Remove(stationGUID); }

	/// <summary>True when the player holds every ingredient of the recipe; else error tells the first one short.</summary>
	public bool CanCraftRecipe(FProtoRecipe recipe, out string error)
	{
		// Slots are checked in order and the first one short ends the check; a recipe with no
		// slots always passes with an empty error.
		foreach (FProtoRecipeSlot slot in recipe.RecipeSlots)
		{
			int have = GetIngredientCount(slot);
			if (have < slot.Count)
			{
				// For example, a slot needing 100 Gold while Gold is 60 fails here and reports
				// that the player only has 60.
				error = string.Format("Recipe '{0}' needs {1} {2}, but player only has {3}", recipe.Name, slot.Count, slot.ResourceName, have);
				return false;
			}
		}
		error = string.Empty;
		return true;
	}

	/// <summary>
	/// Seals are counted per rarity from mSeals, with a missing rarity counting 0. Gold, Gems and
	/// Ink are the player's totals. Any other resource name counts 0, so a slot naming it with a
	/// positive Count can never be met.
	/// </summary>
	int GetIngredientCount(FProtoRecipeSlot slot)
	{
		int count = 0;
		switch (slot.ResourceName)
		{
			case "Seal": mSeals.TryGetValue(slot.RarityDBID, out count); return count;
			case "Gold": return Gold;
			case "Gems": return Gems;
			case "Ink": return Ink;
			default: return 0;
		}
	}

	/// <summary>Spends the recipe's ingredients and starts it at the station; false when the station is busy or they are short.</summary>
	public bool StartCraftingRecipe(string stationGUID, FProtoRecipe recipe, FSimProtoCard card, int craftingSlot, ulong transactionID)
	{
		FCraftingStation station = GetCraftingStation(stationGUID);
		string error;
		// Every check runs before anything is spent, so an unknown or busy station or a short
		// ingredient leaves the player's holdings unchanged.
		if (station == null || !station.ReadyToUse || !CanCraftRecipe(recipe, out error))
			return false;
		// Seals leave by rarity through RemoveSeal; every other resource is lowered by adding its
		// negative count.
		foreach (FProtoRecipeSlot slot in recipe.RecipeSlots)
			if (slot.ResourceName == "Seal")
				RemoveSeal(slot.RarityDBID, slot.Count);
			else
				AddResource(slot.ResourceName, -slot.Count);
		// -1 in the egg place marks a recipe job; a missing card is passed as DBID 0.
		station.Start(recipe.DBID, -1, card == null ? 0 : card.DBID, craftingSlot, transactionID);
		return true;
	}

	/// <summary>Spends one egg and starts hatching it at the station.</summary>
	public bool StartCraftingEgg(string stationGUID, FProtoEgg egg, FSimProtoCard card, int craftingSlot, ulong transactionID)
	{
		FCraftingStation station = GetCraftingStation(stationGUID);
		int owned;
		// The player must own at least one of the egg, and as with recipes every check comes
		// before the egg is spent.
		if (station == null || !station.ReadyToUse || !mEggs.TryGetValue(egg.DBID, out owned) || owned <= 0)
			return false;
		RemoveEgg(egg.DBID, 1);
		// Here -1 fills the recipe place, the reverse of StartCraftingRecipe, so the station can
		// tell an egg job from a recipe job.
		station.Start(-1, egg.DBID, card == null ? 0 : card.DBID, craftingSlot, transactionID);
		return true;
	}

	#endregion

	#region Decks, levels and cosmetics

	/// <summary>Adds a copy of a deck under a new name and GUID, made current when asked.</summary>
	public void CopyDeck(string originalDeckName, Guid deckGUID, string deckName, bool makeCurrent)
	{
		// Nothing happens when no deck has the original name.
		FSimDeck original = mSimDecks.GetDeck(originalDeckName);
		if (original == null)
			return;
		FSimDeck copy = mSimDecks.AddDeck(deckGUID, deckName, original.FactionID);
		// The copy gets the original's cards in the same order, after AddDeck has created it with
		// the original's faction.
		copy.Cards.AddRange(original.Cards);
		if (makeCurrent)
			mSimDecks.CurrentDeckName = deckName;
	}

	/// <summary>
	/// Builds the key both level tables share; group "Main", level "Forest" and difficulty 2 give
	/// "Main/Forest/2".
	/// </summary>
	static string LevelKey(string group, string levelName, int difficulty) { return group + "/" + levelName + "/" + difficulty; }

	public void UnlockCampaignLevel(string group, string levelName, int difficulty)
	{
		// Because UnlockLevel reports only first unlocks, the delegate fires once per level.
		if (UnlockLevel(mCampaignLevels, group, levelName, difficulty) && CampaignUnlockedDelegate != null)
			CampaignUnlockedDelegate(levelName);
	}

	public void UnlockChallengeLevel(string group, string levelName, int difficulty)
	{
		if (UnlockLevel(mChallengeLevels, group, levelName, difficulty) && ChallengeUnlockedDelegate != null)
			ChallengeUnlockedDelegate(levelName);
	}

	/// <summary>
	/// Adds a record only on the first unlock and returns whether it did, so a repeat unlock keeps
	/// the stored Attempts and Wins.
	/// </summary>
	static bool UnlockLevel(Dictionary<string, FLevelInfo> levels, string group, string levelName, int difficulty)
	{
		string key = LevelKey(group, levelName, difficulty);
		if (levels.ContainsKey(key))
			return false;
		levels[key] = new FLevelInfo { Group = group, LevelName = levelName, Difficulty = difficulty };
		return true;
	}

	/// <summary>
	/// Null when the level was never unlocked.
	/// </summary>
	public FLevelInfo GetCampaignLevelInfo(string group, string levelName, int difficulty)
	{
		FLevelInfo info;
		mCampaignLevels.TryGetValue(LevelKey(group, levelName, difficulty), out info);
		return info;
	}

	public FLevelInfo GetChallengeLevelInfo(string group, string levelName, int difficulty)
	{
		FLevelInfo info;
		mChallengeLevels.TryGetValue(LevelKey(group, levelName, difficulty), out info);
		return info;
	}

	/// <summary>The record of the change's level: a campaign level for mode "Campaign", else a challenge level.</summary>
	public FLevelInfo GetLevelInfo(FMetaChangeLevel level)
	{
		// Any mode other than exactly "Campaign" reads the challenge table.
		return level.Mode == "Campaign" ? GetCampaignLevelInfo(level.Group, level.LevelName, level.Difficulty) : GetChallengeLevelInfo(level.Group, level.LevelName, level.Difficulty);
	}

	public void UnlockAvatar(string avatarName)
	{
		// This and the unlocks below add a name or DBID once; a repeat does nothing.
		if (!UnlockedAvatars.Contains(avatarName))
			UnlockedAvatars.Add(avatarName);
	}

	public void SetCurrentAvatar(string avatarName) { CurrentAvatar = avatarName; }

	/// <summary>
	/// Maps the current avatar name to its DBID through the avatar manager.
	/// </summary>
	public int GetCurrentAvatarDBID() { return FMeta.AvatarManager.GetDBID(CurrentAvatar); }

	public void UnlockTaunt(string tauntName)
	{
		if (!UnlockedTaunts.Contains(tauntName))
			UnlockedTaunts.Add(tauntName);
	}

	public void UnlockVanityCrystal(int dbid)
	{
		if (!UnlockedVanityCrystals.Contains(dbid))
			UnlockedVanityCrystals.Add(dbid);
	}

	public void SetCurrentCrystalDBID(int dbid) { CurrentVanityCrystalDBID = dbid; }

	public void UnlockVanityOptionsOwned(int vanityDBID)
	{
		if (!mVanityOptionsOwned.Contains(vanityDBID))
			mVanityOptionsOwned.Add(vanityDBID);
	}

	/// <summary>
	/// Overwrites any option chosen before for that card.
	/// </summary>
	public void SetVanityOption(int cardDBID, int optionDBID) { mVanityOptions[cardDBID] = optionDBID; }

	#endregion

	#region Features, flow progress, timers and new things

	/// <summary>Unlocks the feature and applies its loot table, rolled from the feature's value so both ends roll alike.</summary>
	public void UnlockPlayerFeature(PlayerFeatures feature, string lootTable = null)
	{
		// The OR adds this flag without clearing flags already unlocked.
		UnlockedPlayerFeatures |= feature;
		// When FCoreUtil.Valid rejects the name, or no table has it, only the flag is set.
		FMetaLootTable table = FCoreUtil.Valid(lootTable) ? FMeta.LootTableManager.GetLootTable(lootTable) : null;
		if (table != null)
			foreach (FMetaChange change in table.Roll(new FRandom((int)(ulong)feature)))
				ApplyChange(change);
	}

	/// <summary>
	/// Complete only when every bit asked for is set. With ForcedFlowProgress 1 and progress 1|4,
	/// the AND gives 1 rather than 5, so the result is false. Progress 0 is always complete.
	/// </summary>
	public bool IsFlowProgressComplete(FlowProgress progress) { return (ForcedFlowProgress & progress) == progress; }

	public void CompleteForcedFlowProgress(FlowProgress progress)
	{
		// The bits are set by ApplyChange as a Set change rather than here.
		ApplyChange(new FMetaChangeFlowProgress { Verb = MetaChangeVerb.Set, Progress = progress });
	}

	/// <summary>
	/// Keyed by chest name; a new time overwrites the old one.
	/// </summary>
	public void SetCooldown(string chestName, DateTime cooldownTime) { RewardChestCooldown[chestName] = cooldownTime; }

	public void SetLastPunchTimeAndLevel(string punchCardChestName, DateTime punchTime, int level)
	{
		// The time and the level are stored together under the same chest name.
		PunchCardChestLastPunchTime[punchCardChestName] = punchTime;
		PunchCardChestLastPunchLevel[punchCardChestName] = level;
	}

	public void SetStarterPackExpiration(DateTime expiration) { StarterPackExpiration = expiration; }

	/// <summary>Keeps the trickle's date and payout and the win streak; whether gold is given and the next reward are not kept.</summary>
	public void SetWinStreakGoldTrickle(DateTime goldTrickleDate, bool isGivingGold, int winStreak, int nextGoldReward, int newDailyPayout)
	{
		GoldTrickleDate = goldTrickleDate;
		RankedWinStreak = winStreak;
		GoldTrickleDailyPayout = newDailyPayout;
	}

	/// <summary>Keeps the chest, its points and cooldown; the crystal and bonus points only explain the points.</summary>
	public void SetDuelChest(int duelChestDBID, int duelChestPoints, DateTime duelChestCooldown, int crystalPoints, int clampedCrystalPoints, int bonusPoints, int clampedBonusPoints)
	{
		DuelChestDBID = duelChestDBID;
		DuelChestPoints = duelChestPoints;
		DuelChestCooldown = duelChestCooldown;
	}

	public void SetRewardVideoPlacementData(string placementName, DateTime cooldownExpiration, DateTime lastRewardTime, int lastDayRewardCount)
	{
		// Replaces the placement's whole record.
		RewardVideoData[placementName] = new FRewardVideoPlacementData(placementName, cooldownExpiration, lastRewardTime, lastDayRewardCount);
	}

	/// <summary>Marks or clears a new thing; with notify, the change is reported on StateChangeEvent.</summary>
	public void SetNewThing(NewThingCategory category, int value, bool isNew, bool notify)
	{
		// FNewThing equality compares category and value, so a fresh instance finds and clears the
		// stored one.
		NewThingCollection.Set(new FNewThing(category, value), isNew);
		if (notify)
			FireStateChangeEvent(new FMetaChangeNewThing { Verb = isNew ? MetaChangeVerb.Set : MetaChangeVerb.Clear, Category = category, Value = value });
	}

	public void AddNewGemPass(int dbid, int passType, DateTime startTime, int passID)
	{
		// Replaces any earlier pass, so the new pass's claimed days start empty.
		GemPass = new FGemPass { DBID = dbid, PassType = passType, StartTime = startTime, PassID = passID };
	}

	/// <summary>
	/// A fresh FGemPass has DBID 0, which marks no pass.
	/// </summary>
	public void RemoveGemPass() { GemPass = new FGemPass(); }

	public void FireStateChangeEvent(FMetaChange change)
	{
		// Without subscribers the change is dropped.
		if (StateChangeEvent != null)
			StateChangeEvent(change);
	}

	#endregion
}

}
