/*
 * Declares the bit-set enums a profile stores as single ulongs, plus small enums that name
 * categories and resource kinds. FPlayerMeta.BinRead casts stored ulongs straight to
 * PlayerFeatures and FlowProgress, so each value's bit is what gets saved. Moving or reusing a bit
 * changes the meaning of every saved profile, and a new value needs a bit no other value uses.
 */
using System;

namespace TangoMeta
{
	/// <summary>The first-time flow steps a player has been through; a profile keeps them as one set of bits.</summary>
	[Flags]
	public enum FlowProgress : ulong
	{
		None = 0,
		/// <summary>
		/// Each step owns one bit, so any mix can be held at once; DuelChest together with Quests
		/// is 2^20 + 2^32. Bits 0 to 48 are in use, leaving 49 to 63 free.
		/// </summary>
		CampaignAnnounce = 1UL << 0,
		CardReplace = 1UL << 1,
		ChallengeAnnounce = 1UL << 2,
		ChallengesAnnounce = 1UL << 3,
		ChampionRankAnnounce = 1UL << 4,
		CouncilCampaignAnnounce = 1UL << 5,
		CouncilCampaignAnnounce1 = 1UL << 6,
		CouncilCampaignOption2 = 1UL << 7,
		CouncilCampaignReminder = 1UL << 8,
		CraftingAnnounce = 1UL << 9,
		DailyChestAnnounce = 1UL << 10,
		DailyQuestAnnounce = 1UL << 11,
		DailyQuestRedemption = 1UL << 12,
		DarkElvesAnnounce = 1UL << 13,
		DarkElvesAnnounceFlow = 1UL << 14,
		DeckEditReminder = 1UL << 15,
		DetentionAnnounce = 1UL << 16,
		DetentionAnnounceFlow = 1UL << 17,
		Duel1 = 1UL << 18,
		DuelAnnounce = 1UL << 19,
		DuelChest = 1UL << 20,
		DuelChestAnnounce = 1UL << 21,
		FTUE0to1 = 1UL << 22,
		FTUE1 = 1UL << 23,
		FTUE1to2 = 1UL << 24,
		GameModeAnnounce = 1UL << 25,
		GotNickname = 1UL << 26,
		OpenFirstPack = 1UL << 27,
		OpenedFirstPack = 1UL << 28,
		PreviousDetentionCampaign = 1UL << 29,
		PunchCardAnnounce = 1UL << 30,
		QuestRedemption = 1UL << 31,
		Quests = 1UL << 32,
		RandomCrafting = 1UL << 33,
		Rating = 1UL << 34,
		RewardCardFlow = 1UL << 35,
		SealConversion = 1UL << 36,
		SeasonTopLegendsRollOver = 1UL << 37,
		SecondStoreAnnounceOne = 1UL << 38,
		SecondStoreAnnounceOption2 = 1UL << 39,
		StoreAnnounceOne = 1UL << 40,
		StoreAnnounceOption2 = 1UL << 41,
		StoreFTUEBuyChest = 1UL << 42,
		TeachingQuestRedemption = 1UL << 43,
		VideoAdAnnounce = 1UL << 44,
		WardenAnnounce = 1UL << 45,
		WardenAnnounceFlow = 1UL << 46,
		WelcomeWeek = 1UL << 47,
		FirstPackOpenAnnounceComplete = 1UL << 48,
	}

	/// <summary>The features a player has unlocked, as one set of bits.</summary>
	[Flags]
	public enum PlayerFeatures : ulong
	{
		None = 0,
		/// <summary>
		/// Bits 0 to 29 are in use; a ulong leaves room up to bit 63.
		/// </summary>
		ChallengesTab = 1UL << 0,
		ChatEnabled = 1UL << 1,
		Crafting = 1UL << 2,
		DailyQuests = 1UL << 3,
		DeckCreation = 1UL << 4,
		DetentionMissions = 1UL << 5,
		DuelChests = 1UL << 6,
		GlobalChat = 1UL << 7,
		GoldVideoReward = 1UL << 8,
		GuildChat = 1UL << 9,
		GuildsEnabled = 1UL << 10,
		LocalNotifications = 1UL << 11,
		MapUnlocksTab = 1UL << 12,
		MultiplayerTab = 1UL << 13,
		NormalCampaign = 1UL << 14,
		PageStore = 1UL << 15,
		PlayQueueMain = 1UL << 16,
		PunchCardChest = 1UL << 17,
		PunchCardChests = 1UL << 18,
		QuestsTab = 1UL << 19,
		RandomCrafting = 1UL << 20,
		RewardChests1 = 1UL << 21,
		RewardChests2 = 1UL << 22,
		SaleItems = 1UL << 23,
		SnackBox = 1UL << 24,
		StarterPack = 1UL << 25,
		Store = 1UL << 26,
		StoreOffers = 1UL << 27,
		VideoAdButton = 1UL << 28,
		WardensCampaign = 1UL << 29,
	}

	/// <summary>The profile's yes/no flags, as bits so one change can carry several.</summary>
	[Flags]
	public enum PlayerFlags : ulong
	{
		None = 0,
		/// <summary>
		/// The bit names match FPlayerMeta's bool properties of the same names; the two are
		/// separate members.
		/// </summary>
		FTUEDone = 1UL << 0,
		AllowSandboxIAP = 1UL << 1,
		IgnoreDeckLimit = 1UL << 2,
		HasLootedDarkElfStarterDeck = 1UL << 3,
		HasLootedWardenStarterDeck = 1UL << 4,
		HasLootedCouncilStarterDeck = 1UL << 5,
		HasLootedRandomCraftingGems = 1UL << 6,
		HasLootedRandomCraftingInk = 1UL << 7,
	}

	/// <summary>
	/// Card is the category FPlayerMeta.AddCard uses when it marks a newly received card.
	/// </summary>
	public enum NewThingCategory { Misc, Campaign, Dev, Card, CardVanity }

	/// <summary>
	/// None comes first, so a default ResourceType is None rather than one of the currencies.
	/// </summary>
	public enum ResourceType { None, Gems, Gold, Ink }

	public enum RecipeIngredientType { Seal }
}
