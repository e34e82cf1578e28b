/*
 * Holds a player's whole profile and the operations that change it. Scalar state lives in
 * properties whose setters notify listeners; counted items live in private dictionaries keyed by
 * name or DBID, which are exposed directly. BinRead fills everything from a stream, Save writes it
 * back through FBinWriter, and Load pairs the two with a file path. Commands change state either
 * through the direct mutators here or by passing FMetaChange objects to ApplyChange. ApplyChange
 * dispatches those changes by reflection to methods marked with ChangeVerbHandler.
 */
namespace TangoMeta
{
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TangoSim;

/// <summary>A player's profile: its state, its binary form, and the mutators commands and changes use.</summary>
public partial class FPlayerMeta
{
	/// <summary>
	/// Every stream whose version is at or below this number is read with the one layout in
	/// BinRead.
	/// </summary>
	const uint cCurrentBinaryVersion = 0;

	public string UserName { get; set; }
	public ulong FacebookID { get; set; }
	public int MinBuildNumber { get; private set; }
	/// <summary>
	/// Gold, Gems and Ink call Fire with their event on every assignment, including the assignments
	/// in BinRead and sets to an unchanged value.
	/// </summary>
	public int Gold { get { return mGold; } private set { mGold = value; Fire(mGoldChanged); } }
	public int Gems { get { return mGems; } private set { mGems = value; Fire(mGemsChanged); } }
	public int Ink { get { return mInk; } private set { mInk = value; Fire(mInkChanged); } }
	/// <summary>
	/// Setting the score also lifts PeakScore to it when the new score is higher, so PeakScore
	/// never drops here, even when EarnRankedScore lowers the score.
	/// </summary>
	public int RankedScore { get { return mRankedScore; } private set { mRankedScore = value; PeakScore = Math.Max(PeakScore, value); Fire(mRankChanged); } }
	public uint RankedSeasonID { get; private set; }
	public DateTime RankedSeasonEndOn { get; set; }
	public int RankedWinStreak { get; private set; }
	/// <summary>
	/// FireXpChanged gets true only when the level actually differs; NextLevelXp's setter always
	/// passes false.
	/// </summary>
	public int PlayerLevel { get { return mPlayerLevel; } private set { bool changed = mPlayerLevel != value; mPlayerLevel = value; FireXpChanged(changed); } }
	/// <summary>The XP still needed to reach the next level; 0 at the top level.</summary>
	public int NextLevelXp { get { return mNextLevelXp; } private set { mNextLevelXp = value; FireXpChanged(false); } }
	public int NumSessions { get; set; }
	public int TotalLevelAttempts { get; set; }
	public int TotalWins { get; set; }
	public bool WonLastAttempt { get; set; }
	public string CurrentLevel { get; set; }
	public int LastLevelUpCelebration { get; set; }
	public bool FTUEDone { get; set; }
	public bool AllowSandboxIAP { get; set; }
	public bool IgnoreDeckLimit { get; set; }
	public bool HasLootedDarkElfStarterDeck { get; set; }
	public bool HasLootedWardenStarterDeck { get; set; }
	public bool HasLootedCouncilStarterDeck { get; set; }
	public bool HasLootedRandomCraftingGems { get; set; }
	public bool HasLootedRandomCraftingInk { get; set; }
	public int NumNewCards { get; set; }
	public DateTime CreatedUtc { get; set; }
	public bool IsRegistered { get; set; }
	public DateTime SessionStartDateTime { get; set; }
	public DateTime SessionSavedDateTime { get; set; }
	public DateTime LastLoginGiftTime { get; set; }
	public int TotalPrizeCratesOpened { get; set; }
	/// <summary>
	/// BinRead replaces these collections whole, so references taken before a read no longer point
	/// at the profile's data afterwards.
	/// </summary>
	public Dictionary<string, DateTime> RewardChestCooldown { get; private set; }
	public Dictionary<string, DateTime> PunchCardChestLastPunchTime { get; private set; }
	public Dictionary<string, int> PunchCardChestLastPunchLevel { get; private set; }
	public DateTime StarterPackExpiration { get; private set; }
	public DateTime GoldTrickleDate { get; private set; }
	public int GoldTrickleDailyPayout { get; private set; }
	public int DuelChestDBID { get; private set; }
	public int DuelChestPoints { get; private set; }
	public DateTime DuelChestCooldown { get; private set; }
	public Dictionary<string, FRewardVideoPlacementData> RewardVideoData { get; private set; }
	public FRandomSeedQueue RandomSeedQueue { get; private set; }
	public Dictionary<string, FServerTunedVariable> ServerTunedVariables { get; private set; }
	public Dictionary<string, FExperimentVariant> ExperimentVariants { get; private set; }
	public FQuests Quests { get; private set; }
	public PlayerFeatures UnlockedPlayerFeatures { get; private set; }
	public FlowProgress ForcedFlowProgress { get; private set; }
	public List<string> UnlockedAvatars { get; private set; }
	/// <summary>
	/// The avatar callback runs only when one is attached, and it receives the new name.
	/// </summary>
	public string CurrentAvatar { get { return mCurrentAvatar; } private set { mCurrentAvatar = value; if (mAvatarChanged != null) mAvatarChanged(value); } }
	public List<int> UnlockedVanityCrystals { get; private set; }
	public int CurrentVanityCrystalDBID { get; private set; }
	public Dictionary<string, FFusionStation> OwnedFusionStations { get; private set; }
	public Dictionary<string, FCraftingStation> OwnedCraftingStations { get; private set; }
	public List<string> UnlockedTaunts { get; private set; }
	public int MigrationStep { get; private set; }
	public FNewThingCollection NewThingCollection { get; private set; }
	public FGemPass GemPass { get; private set; }

	/// <summary>
	/// Counts keyed by card name. RemoveCount deletes a key once its count would reach 0 or less,
	/// so a name with no entry is held no times.
	/// </summary>
	Dictionary<string, int> mCards = new Dictionary<string, int>();
	Dictionary<string, int> mShards = new Dictionary<string, int>();
	/// <summary>
	/// Seals and eggs are keyed by DBID rather than by name.
	/// </summary>
	Dictionary<int, int> mSeals = new Dictionary<int, int>();
	Dictionary<int, int> mEggs = new Dictionary<int, int>();
	List<FPlayerPack> mPacks = new List<FPlayerPack>();
	Dictionary<string, FLevelInfo> mCampaignLevels = new Dictionary<string, FLevelInfo>();
	Dictionary<string, FLevelInfo> mChallengeLevels = new Dictionary<string, FLevelInfo>();
	FSimDeckCollection mSimDecks = new FSimDeckCollection();
	List<int> mVanityOptionsOwned = new List<int>();
	Dictionary<int, int> mVanityOptions = new Dictionary<int, int>();
	/// <summary>
	/// Per-card DBID totals added by AddCardEarned; mCards is not touched by them.
	/// </summary>
	Dictionary<int, int> mCardsEarned = new Dictionary<int, int>();

	event Action<FPublicLogEntry> mPublicLogEvent;

	/// <summary>Raised with each change the profile reports as it applies it.</summary>
	public event Action<FMetaChange> StateChangeEvent;

	/// <summary>
	/// These return the live collections, so edits made through them bypass the mutators below and
	/// raise no events.
	/// </summary>
	public Dictionary<string, int> Cards { get { return mCards; } }
	public Dictionary<string, int> Shards { get { return mShards; } }
	public Dictionary<int, int> Seals { get { return mSeals; } }
	public Dictionary<int, int> Eggs { get { return mEggs; } }
	public List<FPlayerPack> Packs { get { return mPacks; } }
	public FSimDeckCollection SimDecks { get { return mSimDecks; } }
	public string UserFullName { get { return UserName; } }

	/// <summary>A new profile at level 1; the catalogue (FMeta.Load) must be loaded first.</summary>
	public FPlayerMeta()
	{
		// The level is set first, then the XP needed from level 1 is looked up; both setters
		// notify listeners even here.
		PlayerLevel = 1;
		NextLevelXp = FMeta.PlayerLevelManager.GetXpToNextLevel(1);
		CreatedUtc = DateTime.UtcNow;
		// Each collection starts empty rather than null, so a new profile can be used without a
		// BinRead.
		RewardChestCooldown = new Dictionary<string, DateTime>();
		PunchCardChestLastPunchTime = new Dictionary<string, DateTime>();
		PunchCardChestLastPunchLevel = new Dictionary<string, int>();
		RewardVideoData = new Dictionary<string, FRewardVideoPlacementData>();
		RandomSeedQueue = new FRandomSeedQueue();
		ServerTunedVariables = new Dictionary<string, FServerTunedVariable>();
		ExperimentVariants = new Dictionary<string, FExperimentVariant>();
		Quests = new FQuests();
		UnlockedAvatars = new List<string>();
		UnlockedVanityCrystals = new List<int>();
		OwnedFusionStations = new Dictionary<string, FFusionStation>();
		OwnedCraftingStations = new Dictionary<string, FCraftingStation>();
		UnlockedTaunts = new List<string>();
		NewThingCollection = new FNewThingCollection();
		GemPass = new FGemPass();
	}

	/// <summary>Reads what BinWrite wrote, in the same order; a newer version is refused.</summary>
	public bool BinRead(FBinReader reader)
	{
		// Fields follow in one fixed order with no per-field tags, so the writer and this reader
		// must list them identically.
		uint version = reader.ReadUInt();
		if (version > cCurrentBinaryVersion)
		{
			FCoreUtil.Warning("FPlayerMeta version ({0}) is higher than we understand ({1})", version, cCurrentBinaryVersion);
			return false;
		}
		UserName = reader.ReadString();
		FacebookID = reader.ReadUlong();
		MinBuildNumber = reader.ReadInt();
		// These assignments go through the notifying setters, so listeners hear each value as it
		// loads, and RankedScore also updates PeakScore.
		Gold = reader.ReadInt();
		Gems = reader.ReadInt();
		Ink = reader.ReadInt();
		RankedScore = reader.ReadInt();
		RankedSeasonID = reader.ReadUInt();
		RankedSeasonEndOn = reader.ReadDateTime();
		RankedWinStreak = reader.ReadInt();
		PlayerLevel = reader.ReadInt();
		NextLevelXp = reader.ReadInt();
		NumSessions = reader.ReadInt();
		TotalLevelAttempts = reader.ReadInt();
		TotalWins = reader.ReadInt();
		WonLastAttempt = reader.ReadBool();
		CurrentLevel = reader.ReadString();
		LastLevelUpCelebration = reader.ReadInt();
		FTUEDone = reader.ReadBool();
		AllowSandboxIAP = reader.ReadBool();
		IgnoreDeckLimit = reader.ReadBool();
		HasLootedDarkElfStarterDeck = reader.ReadBool();
		HasLootedWardenStarterDeck = reader.ReadBool();
		HasLootedCouncilStarterDeck = reader.ReadBool();
		HasLootedRandomCraftingGems = reader.ReadBool();
		HasLootedRandomCraftingInk = reader.ReadBool();
		NumNewCards = reader.ReadInt();
		CreatedUtc = reader.ReadDateTime();
		IsRegistered = reader.ReadBool();
		SessionStartDateTime = reader.ReadDateTime();
		SessionSavedDateTime = reader.ReadDateTime();
		LastLoginGiftTime = reader.ReadDateTime();
		TotalPrizeCratesOpened = reader.ReadInt();
		RewardChestCooldown = reader.ReadDictionary<string, DateTime>();
		PunchCardChestLastPunchTime = reader.ReadDictionary<string, DateTime>();
		PunchCardChestLastPunchLevel = reader.ReadDictionary<string, int>();
		StarterPackExpiration = reader.ReadDateTime();
		GoldTrickleDate = reader.ReadDateTime();
		GoldTrickleDailyPayout = reader.ReadInt();
		DuelChestDBID = reader.ReadInt();
		DuelChestPoints = reader.ReadInt();
		DuelChestCooldown = reader.ReadDateTime();
		RewardVideoData = reader.ReadStringBinaryObjectDictionary<FRewardVideoPlacementData>();
		RandomSeedQueue = reader.ReadBinaryObject<FRandomSeedQueue>(false);
		ServerTunedVariables = reader.ReadStringBinaryObjectDictionary<FServerTunedVariable>();
		ExperimentVariants = reader.ReadStringBinaryObjectDictionary<FExperimentVariant>();
		// The private counts are replaced by the dictionaries the reader builds rather than filled
		// in place.
		mCards = reader.ReadDictionary<string, int>();
		mShards = reader.ReadDictionary<string, int>();
		mSeals = reader.ReadDictionary<int, int>();
		mEggs = reader.ReadDictionary<int, int>();
		mPacks = reader.ReadBinaryObjectList<FPlayerPack>();
		mCampaignLevels = reader.ReadStringBinaryObjectDictionary<FLevelInfo>();
		mChallengeLevels = reader.ReadStringBinaryObjectDictionary<FLevelInfo>();
		// Unlike the collections around it, Quests is read into the existing object rather than
		// replaced.
		Quests.BinRead(reader);
		// Stored as raw ulongs and cast back, so the bit layouts of PlayerFeatures and
		// FlowProgress decide what they mean.
		UnlockedPlayerFeatures = (PlayerFeatures)reader.ReadUlong();
		ForcedFlowProgress = (FlowProgress)reader.ReadUlong();
		// Avatars and taunts are stored as DBIDs and turned back into names through the catalogue
		// managers, so FMeta must be loaded before a read.
		UnlockedAvatars = FMeta.AvatarManager.DBIDsToNames(reader.ReadIntList(false));
		CurrentAvatar = FMeta.AvatarManager.GetName(reader.ReadInt());
		UnlockedVanityCrystals = reader.ReadIntList(false);
		CurrentVanityCrystalDBID = reader.ReadInt();
		OwnedFusionStations = reader.ReadStringBinaryObjectDictionary<FFusionStation>();
		OwnedCraftingStations = reader.ReadStringBinaryObjectDictionary<FCraftingStation>();
		UnlockedTaunts = FMeta.TauntManager.DBIDsToNames(reader.ReadIntList(false));
		mSimDecks = reader.ReadBinaryObject<FSimDeckCollection>(false);
		mVanityOptionsOwned = reader.ReadIntList(false);
		MigrationStep = reader.ReadInt();
		mVanityOptions = reader.ReadDictionary<int, int>();
		// The ?? supplies a fresh empty collection when the read yields null, so
		// NewThingCollection is never null after a read.
		NewThingCollection = reader.ReadBinaryObject<FNewThingCollection>(true) ?? new FNewThingCollection();
		mCardsEarned = reader.ReadDictionary<int, int>();
		GemPass = reader.ReadBinaryObject<FGemPass>(false);
		GameRecords = reader.ReadList<FGameRecord>(false);
		return true;
	}

	/// <summary>The file Save writes the profile to; none, and Save only stamps the time.</summary>
	public string SavePath { get; set; }

	/// <summary>Stamps the save time and writes the profile to SavePath when one is set.</summary>
	public void Save(bool overrideCommandProtection = false)
	{
		// The time is stamped before serializing, so the written file carries it; it is stamped
		// even when no file is written.
		SessionSavedDateTime = DateTime.UtcNow;
		if (SavePath == null)
			return;
		// The bytes go to a side file first, which is then moved over SavePath with overwrite on,
		// so a failed write leaves the earlier save in place rather than a partial file.
		string temporary = SavePath + ".tmp";
		File.WriteAllBytes(temporary, FBinWriter.SerializeToBytes(this));
		File.Move(temporary, SavePath, true);
	}

	/// <summary>The profile saved at the path, or null when it cannot be read.</summary>
	public static FPlayerMeta Load(string path)
	{
		// Remembering the path makes later Save calls write back to the same file.
		FPlayerMeta playerMeta = FBinReader.Deserialize<FPlayerMeta>(File.ReadAllBytes(path));
		if (playerMeta != null)
			playerMeta.SavePath = path;
		return playerMeta;
	}

	#region Currencies, XP and ranked score

	/// <summary>
	/// The amount is added as given; there is no check on it.
	/// </summary>
	public void EarnGold(int amount) { Gold += amount; }
	public void EarnGems(int amount) { Gems += amount; }
	public void EarnInk(int amount) { Ink += amount; }

	/// <summary>False, and nothing spent, when the player has less than the amount.</summary>
	public bool SpendGold(int amount)
	{
		// Example: with 50 Gold, SpendGold(60) returns false and leaves 50; SpendGold(50) succeeds
		// and leaves 0. SpendGems and SpendInk follow the same rule.
		if (amount > Gold)
			return false;
		Gold -= amount;
		return true;
	}

	public bool SpendGems(int amount)
	{
		if (amount > Gems)
			return false;
		Gems -= amount;
		return true;
	}

	public bool SpendInk(int amount)
	{
		if (amount > Ink)
			return false;
		Ink -= amount;
		return true;
	}

	/// <summary>Adds a signed amount of Gold, Gems or Ink.</summary>
	public void AddResource(string resourceName, int quantity)
	{
		// The names are matched case-sensitively; an unknown name only logs a warning and changes
		// nothing.
		switch (resourceName)
		{
			case "Gold": Gold += quantity; break;
			case "Gems": Gems += quantity; break;
			case "Ink": Ink += quantity; break;
			default: FCoreUtil.Warning("FPlayerMeta.AddResource doesn't know resource '{0}'", resourceName); break;
		}
	}

	/// <summary>Adds XP, going up a level each time the XP still needed is reached; at the top level XP is not kept.</summary>
	public void EarnPlayerXp(int amount, FMetaManager metaManager)
	{
		// Negative amounts count as 0. Example: suppose 100 more XP is needed for the next level,
		// 120 for the one after and 140 after that. Earning 250 levels up once (150 left), again
		// (30 left), then sets NextLevelXp to 110.
		int xp = Math.Max(0, amount);
		while (NextLevelXp > 0 && xp >= NextLevelXp)
		{
			xp -= NextLevelXp;
			// Both arguments are evaluated before the call, so they name the same new level;
			// making one call per level means the hook of every level crossed runs.
			SetPlayerLevelAndXP(PlayerLevel + 1, FMeta.PlayerLevelManager.GetXpToNextLevel(PlayerLevel + 1));
		}
		// A NextLevelXp of 0 marks the top level: the loop ends there and this subtraction is
		// skipped.
		if (NextLevelXp > 0)
			NextLevelXp -= xp;
	}

	/// <summary>
	/// Sets the level and the XP still needed. A rise unlocks the features whose requirement the new level meets,
	/// and calls the level's hook when the level rises to 2-6.
	/// </summary>
	public void SetPlayerLevelAndXP(int level, int xpToNextLevel)
	{
		// The comparison is made before PlayerLevel changes; an equal or lower level counts as no
		// rise, so neither unlocks nor hooks run.
		bool levelUp = level > PlayerLevel;
		PlayerLevel = level;
		NextLevelXp = xpToNextLevel;
		// Unlocks are checked only after both values are set, so their requirements see the new
		// level.
		if (levelUp)
			FMeta.CheckUnlocks(new FMetaRequirementData { PlayerMeta = this });
		// The hook follows the level reached: jumping straight from 1 to 4 runs OnLevel4 alone.
		Action hook = level == 2 ? OnLevel2 : level == 3 ? OnLevel3 : level == 4 ? OnLevel4 : level == 5 ? OnLevel5 : level == 6 ? OnLevel6 : null;
		if (levelUp && hook != null)
			hook();
	}

	/// <summary>
	/// Sets the score as given, without the floor at 0 that EarnRankedScore applies.
	/// </summary>
	public void SetRankedScore(int score, uint seasonID)
	{
		RankedScore = score;
		RankedSeasonID = seasonID;
	}

	/// <summary>Adds the score and bonus (never below 0) and the streak change (never below 0).</summary>
	public void EarnRankedScore(int quantity, int bonus, uint seasonID, int streakDelta)
	{
		// Example: a score of 10 with quantity -15 and bonus 0 becomes 0, not -5; the streak is
		// floored the same way.
		RankedScore = Math.Max(0, RankedScore + quantity + bonus);
		RankedSeasonID = seasonID;
		RankedWinStreak = Math.Max(0, RankedWinStreak + streakDelta);
	}

	public void SetMinBuildNumber(int buildNumber) { MinBuildNumber = buildNumber; }

	#endregion

	#region Packs and cards

	/// <summary>Adds a pack of that name with the seed its loot is rolled from; false for an unknown pack.</summary>
	public bool AddPack(string packName, int seed)
	{
		// The pack is looked up in FMetaProtoPackManager; the same name and seed may be added
		// twice, which gives two packs.
		FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(packName);
		if (protoPack == null)
			return false;
		mPacks.Add(new FPlayerPack(protoPack, seed));
		// The Create change goes to FireStateChangeEvent, not to ApplyChange; the pack itself was
		// added directly above.
		FireStateChangeEvent(new FMetaChangePack { Verb = MetaChangeVerb.Create, PackName = packName, Seed = seed, Quantity = 1 });
		return true;
	}

	/// <summary>
	/// Packs are matched by both DBID and seed; when there are duplicates, the first is returned.
	/// </summary>
	public FPlayerPack GetPack(uint dbid, int seed) { return mPacks.FirstOrDefault(p => p.DBID == dbid && p.Seed == seed); }

	/// <summary>How many packs of that name the player has bought (the stats' CardPacksBought of the manager running this profile).</summary>
	public int GetNumberPackPurchases(string packName)
	{
		// The result is 0 when there is no manager, no stats manager or no entry, since
		// TryGetValue leaves the 0 in place when it misses.
		ulong bought = 0;
		if (MetaManager != null && MetaManager.GetStatsManager() != null)
			MetaManager.GetStatsManager().PlayerStatsReadable.CardPacksBought.TryGetValue(packName, out bought);
		return (int)bought;
	}

	/// <summary>
	/// Opens a held pack: rolls its loot table from the pack's seed, so both ends roll alike, removes the pack
	/// and applies the loot. Null when the player holds no such pack.
	/// </summary>
	public List<FMetaChange> OpenPack(uint dbid, int seed, FMetaManager metaManager)
	{
		// metaManager is dereferenced below for its stats manager, so it must not be null.
		FPlayerPack pack = GetPack(dbid, seed);
		if (pack == null)
			return null;
		FMetaLootTable lootTable = FMeta.LootTableManager.GetLootTable(pack.GetProtoPack().LootTableName);
		// The loot is rolled before the pack is removed. A missing loot table gives empty loot but
		// still uses up the pack.
		List<FMetaChange> loot = lootTable == null ? new List<FMetaChange>() : lootTable.Roll(new FRandom(seed));
		mPacks.Remove(pack);
		// Each change is applied as rolled, and the same list is returned so the caller can report
		// it.
		foreach (FMetaChange change in loot)
			ApplyChange(change);
		FStatsManager statsManager = metaManager.GetStatsManager();
		if (statsManager != null)
			statsManager.Increment("CardPacksOpened", pack.Name, 1);
		return loot;
	}

	public FExperimentVariant GetExperimentVariant(string experimentName)
	{
		FExperimentVariant variant;
		// Null when the experiment has no entry.
		ExperimentVariants.TryGetValue(experimentName, out variant);
		return variant;
	}

	/// <summary>Adds cards by DBID and returns the change made, or null for an unknown card.</summary>
	public FMetaChange AddCard(int cardDBID, int quantity)
	{
		// Unlike the name-based overload, this one goes through ApplyChange with an Increment
		// change, so the card's handler does the adding.
		FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCardByDBID(cardDBID);
		if (protoCard == null)
			return null;
		FMetaChangeCard change = new FMetaChangeCard { Verb = MetaChangeVerb.Increment, CardName = protoCard.Name, CardDBID = cardDBID, Quantity = quantity };
		ApplyChange(change);
		return change;
	}

	/// <summary>Adds cards and, unless silent, marks the card as a new thing.</summary>
	public void AddCard(string cardName, int quantity, bool silent)
	{
		// The count is added even for a name missing from the catalogue; only the new-thing mark
		// needs the catalogue entry.
		AddCardSimple(cardName, quantity);
		FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(cardName);
		if (!silent && protoCard != null)
			SetNewThing(NewThingCategory.Card, protoCard.DBID, true, false);
	}

	/// <summary>
	/// Adds without marking anything as new.
	/// </summary>
	public void AddCardSimple(string cardName, int quantity) { AddCount(mCards, cardName, quantity); RaiseCardEvent(cardName, quantity); }

	/// <summary>Removes that many cards, or all of them for a count below 0.</summary>
	public void RemoveCard(string cardName, int count) { RemoveCount(mCards, cardName, count); RaiseCardEvent(cardName, -count); }

	public void AddCardEarned(int cardDBID, int quantity) { AddCount(mCardsEarned, cardDBID, quantity); }

	/// <summary>
	/// Only card changes with a positive Quantity count; removals and other kinds of change add
	/// nothing.
	/// </summary>
	public void IncrementNumNewCards(List<FMetaChange> changes)
	{
		NumNewCards += changes.OfType<FMetaChangeCard>().Where(c => c.Quantity > 0).Sum(c => c.Quantity);
	}

	/// <summary>The reward card's next level to collect: one level per copy owned; null when all are collected.</summary>
	public FMetaRewardCardLevel GetCardRewardAvailable(FMetaRewardCard rewardCard)
	{
		// Example: for a reward card with three levels, owning none gives Levels[0], owning two
		// gives Levels[2], and owning three or more gives null.
		int owned = CardsOwned(rewardCard.CardName);
		return owned < rewardCard.Levels.Count ? rewardCard.Levels[owned] : null;
	}

	public void AddShard(string shardName, int quantity) { AddCount(mShards, shardName, quantity); RaiseShardEvent(shardName, quantity); }
	public void RemoveShard(string shardName, int count) { RemoveCount(mShards, shardName, count); }

	/// <summary>Adds seals of the rarity; fromCardDBID names the card they came from (-1 for none).</summary>
	public void AddSeal(int rarityDBID, int fromCardDBID, int quantity) { AddCount(mSeals, rarityDBID, quantity); }
	/// <summary>
	/// Removal follows RemoveCount: a negative count, or one at least as large as the number held,
	/// deletes the entry.
	/// </summary>
	public void RemoveSeal(int rarityDBID, int count) { RemoveCount(mSeals, rarityDBID, count); }
	public void AddEgg(int dbid, int quantity) { AddCount(mEggs, dbid, quantity); }
	public void RemoveEgg(int dbid, int count) { RemoveCount(mEggs, dbid, count); }

	/// <summary>
	/// A missing key starts at 0. A negative quantity can take the count to 0 or below, and the
	/// entry then stays.
	/// </summary>
	static void AddCount<TKey>(Dictionary<TKey, int> counts, TKey key, int quantity)
	{
		int count;
		counts.TryGetValue(key, out count);
		counts[key] = count + quantity;
	}

	/// <summary>
	/// Example: when holding 3, a count of 2 leaves 1; a count of 3, 5 or -1 removes the key; a key
	/// that is not held stays absent.
	/// </summary>
	static void RemoveCount<TKey>(Dictionary<TKey, int> counts, TKey key, int count)
	{
		int owned;
		if (!counts.TryGetValue(key, out owned))
			return;
		if (count < 0 || owned <= count)
			counts.Remove(key);
		else
			counts[key] = owned - count;
	}

	#endregion

	#region Applying changes

	/// <summary>
	/// The changes are applied one by one, in the delta's order, each through ApplyChange.
	/// </summary>
	public void ApplyDelta(FMetaCommandDelta delta, FMetaManager metaManager)
	{
		foreach (FMetaChange change in delta.Changes)
			ApplyChange(change);
	}

	/// <summary>Applies a change through the [ChangeVerbHandler] method for its entity and verb.</summary>
	public void ApplyChange(FMetaChange change)
	{
		// The lock only guards building the shared handler map once; after it is built, the map is
		// only read.
		lock (sVerbHandlersLock)
			if (sVerbHandlers == null)
				sVerbHandlers = BuildVerbHandlers();
		Dictionary<MetaChangeVerb, MethodInfo> handlers;
		MethodInfo handler;
		// A change whose entity or verb has no handler is logged and skipped rather than thrown.
		if (sVerbHandlers.TryGetValue(change.Entity, out handlers) && handlers.TryGetValue(change.Verb, out handler))
			handler.Invoke(this, new object[] { change });
		else
			FCoreUtil.Warning("FPlayerMeta has no handler for {0} {1}", change.Verb, change.Entity);
	}

	static Dictionary<MetaChangeEntity, Dictionary<MetaChangeVerb, MethodInfo>> BuildVerbHandlers()
	{
		Dictionary<MetaChangeEntity, Dictionary<MetaChangeVerb, MethodInfo>> map = new Dictionary<MetaChangeEntity, Dictionary<MetaChangeVerb, MethodInfo>>();
		// Only public instance methods are scanned, so a handler must be public and non-static to
		// be found.
		foreach (MethodInfo method in typeof(FPlayerMeta).GetMethods(BindingFlags.Public | BindingFlags.Instance))
			foreach (ChangeVerbHandlerAttribute attribute in method.GetCustomAttributes<ChangeVerbHandlerAttribute>())
			{
				// The entity comes from the type of the handler's first parameter; Invoke passes
				// exactly one argument, so a handler takes the change alone.
				MetaChangeEntity entity = FMetaChange.EntityOf(method.GetParameters()[0].ParameterType);
				if (!map.ContainsKey(entity))
					map[entity] = new Dictionary<MetaChangeVerb, MethodInfo>();
				// A method can carry several attributes and so serve several verbs; when two
				// methods claim the same entity and verb, whichever is scanned last wins.
				map[entity][attribute.Verb] = method;
			}
		return map;
	}

	#endregion
}

}
