using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using TangoSim;

namespace TangoMeta
{
	/// <summary>
	/// The catalogue the rules read, loaded once by Load from the XML files in Data/Meta (or a given folder):
	/// factions, cards, packs, loot tables, crafting, reward cards, quests, avatars, taunts, player levels,
	/// player features and the game variables.
	/// </summary>
	public static partial class FMeta
	{
		public static FQuestManager QuestManager { get; private set; }
		public static FCraftingManager CraftingManager { get; private set; }
		public static FMetaCardManager MetaCardManager { get; private set; }
		public static FGameVariables GameVariables { get; private set; }
		public static FMetaAvatarManager AvatarManager { get; private set; }
		public static FNamedProtoManager TauntManager { get; private set; }
		public static FPlayerFeatureManager PlayerFeatureManager { get; private set; }
		public static FLootTableManager LootTableManager { get; private set; }
		public static FMetaProtoPlayerLevelManager PlayerLevelManager { get; private set; }

		/// <summary>Loads every catalogue file; false, with an error logged, when one is missing or does not load.</summary>
		public static bool Load(string folder = null)
		{
			folder = folder ?? Path.Combine(AppContext.BaseDirectory, "Data", "Meta");
			QuestManager = new FQuestManager();
			CraftingManager = new FCraftingManager();
			MetaCardManager = new FMetaCardManager();
			GameVariables = new FGameVariables();
			AvatarManager = new FMetaAvatarManager();
			TauntManager = new FNamedProtoManager("Taunt");
			PlayerFeatureManager = new FPlayerFeatureManager();
			LootTableManager = new FLootTableManager();
			PlayerLevelManager = new FMetaProtoPlayerLevelManager();
			LevelDefManager = new FMetaLevelDefManager();
			RewardChestManager = new FRewardChestManager();
			// Cards come before the reward cards and loot tables that name them.
			Func<XmlElement, bool>[] loaders =
			{
				FSimFactionManager.LoadXml, FSimProtoCardManager.LoadXml, FMetaProtoPackManager.LoadXml, LootTableManager.LoadXml,
				CraftingManager.LoadXml, MetaCardManager.LoadXml, QuestManager.LoadXml, AvatarManager.LoadXml, TauntManager.LoadXml,
				PlayerLevelManager.LoadXml, PlayerFeatureManager.LoadXml, GameVariables.LoadXml, RewardChestManager.LoadXml, MetaCardManager.LoadVanityXml, LevelDefManager.LoadXml,
				FSimProtoUnitManager.LoadXml,
			};
			string[] files = { "Factions", "Cards", "Packs", "LootTables", "Crafting", "RewardCards", "Quests", "Avatars", "Taunts", "PlayerLevels", "PlayerFeatures", "GameVariables", "RewardChests", "VanityCards", "Levels", "Units" };
			bool success = true;
			for (int i = 0; i < files.Length; ++i)
			{
				string path = Path.Combine(folder, files[i] + ".xml");
				XmlDocument document = new XmlDocument();
				if (File.Exists(path))
					document.Load(path);
				if (document.DocumentElement == null || !loaders[i](document.DocumentElement))
				{
					FCoreUtil.Error("FMeta could not load {0}", path);
					success = false;
				}
			}
			return success;
		}

		/// <summary>The child elements of that name.</summary>
		public static IEnumerable<XmlElement> Elements(XmlElement root, string name)
		{
			return root.ChildNodes.OfType<XmlElement>().Where(e => e.Name == name);
		}

		/// <summary>The score a player keeps into a new season: what is above the floor shrinks by the keep factor.</summary>
		public static float RankedScoreReset(int rankedScore)
		{
			if (rankedScore <= GameVariables.RankedScoreResetFloor)
				return rankedScore;
			return GameVariables.RankedScoreResetFloor + (rankedScore - GameVariables.RankedScoreResetFloor) * GameVariables.RankedScoreResetKeep;
		}
	}

	/// <summary>Tuning values of the rules (GameVariables.xml).</summary>
	public partial class FGameVariables
	{
		/// <summary>Pack name to the player XP opening it grants.</summary>
		public Dictionary<string, int> SpecialPackReward { get; private set; }
		public int RankedScoreResetFloor { get; private set; }
		public float RankedScoreResetKeep { get; private set; }
		/// <summary>How long the starter-pack offer lasts once shown.</summary>
		public int StarterPackHours { get; private set; }
		/// <summary>The gems that skip one minute of a craft or a fusion.</summary>
		public float GemSkipCostPerMinute { get; private set; }
		/// <summary>How many cards a finished craft offers to choose from.</summary>
		public int CraftingChoices { get; private set; }
		/// <summary>The copies of a card worth keeping; the rest convert to ink.</summary>
		public int MaxCardCopies { get; private set; }
		public int RankedWinScore { get; private set; }
		public int RankedLossScore { get; private set; }
		public int WinXp { get; private set; }
		public int LossXp { get; private set; }
		/// <summary>Rarity DBID to the ink a seal, or a spare card, of that rarity converts to.</summary>
		public Dictionary<int, int> SealInk { get; private set; }
		public Dictionary<int, int> CardInk { get; private set; }
		/// <summary>A card's rarity to the Gold it costs, and to the Gold selling one brings; a rarity not listed is not traded.</summary>
		public Dictionary<int, int> CardBuyGold { get; private set; }
		public Dictionary<int, int> CardSellGold { get; private set; }
		/// <summary>The resources a teaching step hands out, once each, and how much of each.</summary>
		public Dictionary<ResourceType, int> TeachingResources { get; private set; }
		/// <summary>How many shards a player may give to guild donation requests within the rolling window.</summary>
		public int PlayerRollingDonationCap { get; private set; }
		public float PlayerRollingDonationHours { get; private set; }

		public bool LoadXml(XmlElement root)
		{
			RankedScoreResetFloor = root.GetAttrib("RankedScoreResetFloor", 0);
			RankedScoreResetKeep = root.GetAttrib("RankedScoreResetKeep", 1f);
			StarterPackHours = root.GetAttrib("StarterPackHours", 0);
			GemSkipCostPerMinute = root.GetAttrib("GemSkipCostPerMinute", 0f);
			CraftingChoices = root.GetAttrib("CraftingChoices", 1);
			MaxCardCopies = root.GetAttrib("MaxCardCopies", int.MaxValue);
			RankedWinScore = root.GetAttrib("RankedWinScore", 0);
			RankedLossScore = root.GetAttrib("RankedLossScore", 0);
			WinXp = root.GetAttrib("WinXp", 0);
			LossXp = root.GetAttrib("LossXp", 0);
			SealInk = FMeta.Elements(root, "Ink").ToDictionary(e => e.GetAttrib("RarityDBID", 0), e => e.GetAttrib("Seal", 0));
			CardInk = FMeta.Elements(root, "Ink").ToDictionary(e => e.GetAttrib("RarityDBID", 0), e => e.GetAttrib("Card", 0));
			MaxPlayerDecks = root.GetAttrib("MaxPlayerDecks", 0);
			CardBuyGold = FMeta.Elements(root, "CardPrice").ToDictionary(e => e.GetAttrib("Rarity", 0), e => e.GetAttrib("BuyGold", 0));
			CardSellGold = FMeta.Elements(root, "CardPrice").ToDictionary(e => e.GetAttrib("Rarity", 0), e => e.GetAttrib("SellGold", 0));
			TeachingResources = FMeta.Elements(root, "TeachingResource").ToDictionary(e => e.GetAttrib("Resource", ResourceType.None), e => e.GetAttrib("Quantity", 0));
			PlayerRollingDonationCap = root.GetAttrib("PlayerRollingDonationCap", 0);
			PlayerRollingDonationHours = root.GetAttrib("PlayerRollingDonationHours", 0f);
			SpecialPackReward = FMeta.Elements(root, "SpecialPackReward").ToDictionary(e => e.GetAttrib("Pack"), e => e.GetAttrib("Value", 0));
			return true;
		}
	}

	/// <summary>Protos known by name and DBID, such as avatars and taunts; a profile stores their DBIDs.</summary>
	public partial class FNamedProtoManager
	{
		readonly string mElementName;
		readonly Dictionary<string, int> mDBIDs = new Dictionary<string, int>();

		public FNamedProtoManager(string elementName) { mElementName = elementName; }

		public bool LoadXml(XmlElement root)
		{
			foreach (XmlElement element in FMeta.Elements(root, mElementName))
				mDBIDs[element.GetAttrib("Name")] = element.GetAttrib("DBID", 0);
			return mDBIDs.Count > 0;
		}

		/// <summary>The DBID of the name, 0 for none or an unknown one.</summary>
		public int GetDBID(string name)
		{
			int dbid = 0;
			if (name != null)
				mDBIDs.TryGetValue(name, out dbid);
			return dbid;
		}

		public string GetName(int dbid) { return mDBIDs.Where(p => p.Value == dbid).Select(p => p.Key).FirstOrDefault(); }

		/// <summary>The DBIDs of the known names; unknown names are left out.</summary>
		public List<int> NamesToDBIDs(List<string> names) { return names.Select(GetDBID).Where(d => d != 0).ToList(); }

		public List<string> DBIDsToNames(List<int> dbids) { return dbids.Select(GetName).Where(n => n != null).ToList(); }
	}

	public partial class FProtoPlayerFeature
	{
		public PlayerFeatures Name { get; set; }
		/// <summary>The loot unlocking the feature grants, or null.</summary>
		public string LootTable { get; set; }
		/// <summary>What unlocks the feature by itself (a Requirement child), or null.</summary>
		public FMetaRequirement Requirement { get; set; }
	}

	public class FPlayerFeatureManager
	{
		readonly List<FProtoPlayerFeature> mFeatures = new List<FProtoPlayerFeature>();

		public bool LoadXml(XmlElement root)
		{
			foreach (XmlElement element in FMeta.Elements(root, "PlayerFeature"))
			{
				XmlElement requirement = element["Requirement"];
				mFeatures.Add(new FProtoPlayerFeature { Name = element.GetAttrib("Name", PlayerFeatures.None), LootTable = element.GetAttrib("LootTable"), Level = element.GetAttrib("Level", 0), Requirement = requirement == null ? null : FMetaRequirement.LoadXml(requirement) });
			}
			return true;
		}

		public FProtoPlayerFeature GetProtoPlayerFeature(PlayerFeatures feature) { return mFeatures.FirstOrDefault(f => f.Name == feature); }

		public List<FProtoPlayerFeature> Features { get { return mFeatures; } }
	}

	/// <summary>The XP each player level needs to reach the next (PlayerLevels.xml).</summary>
	public class FMetaProtoPlayerLevelManager
	{
		readonly Dictionary<int, int> mXpToNextLevel = new Dictionary<int, int>();

		public bool LoadXml(XmlElement root)
		{
			foreach (XmlElement element in FMeta.Elements(root, "Level"))
				mXpToNextLevel[element.GetAttrib("Level", 0)] = element.GetAttrib("Xp", 0);
			return mXpToNextLevel.Count > 0;
		}

		/// <summary>The top player level of the loaded catalogue.</summary>
		public static int MaxLevel { get { return FMeta.PlayerLevelManager.mXpToNextLevel.Keys.DefaultIfEmpty(1).Max(); } }

		/// <summary>0 at the top level, where no next level exists.</summary>
		public int GetXpToNextLevel(int level)
		{
			int xp;
			return mXpToNextLevel.TryGetValue(level, out xp) && mXpToNextLevel.ContainsKey(level + 1) ? xp : 0;
		}
	}

	/// <summary>
	/// A loot table: Rolls draws, each picking one entry by weight. An entry gives a named card, or a random
	/// deck card of a rarity, or a resource amount between Min and Max, or unlocks the named avatar.
	/// </summary>
	public partial class FMetaLootTable
	{
		class Entry
		{
			public string Type;
			public string Name;
			public int Rarity;
			public int Min;
			public int Max;
			public int Weight;

			/// <summary>The cards a card entry draws from: its named card (null when unknown), or every deck card of its rarity.</summary>
			public List<FSimProtoCard> Cards()
			{
				return Name != null ? new List<FSimProtoCard> { FSimProtoCardManager.GetProtoCard(Name) }
					: FSimProtoCardManager.Cards.Where(c => c.UseableInPlayerDecks && c.Rarity == Rarity).ToList();
			}
		}

		readonly List<Entry> mEntries = new List<Entry>();

		public string Name { get; private set; }
		public int Rolls { get; private set; }

		public FMetaLootTable(XmlElement element)
		{
			Name = element.GetAttrib("Name");
			Rolls = element.GetAttrib("Rolls", 1);
			foreach (XmlElement loot in FMeta.Elements(element, "Loot"))
				mEntries.Add(new Entry { Type = loot.GetAttrib("Type"), Name = loot.GetAttrib("Name"), Rarity = loot.GetAttrib("Rarity", -1), Min = loot.GetAttrib("Min", 1), Max = loot.GetAttrib("Max", loot.GetAttrib("Min", 1)), Weight = loot.GetAttrib("Weight", 1) });
		}

		/// <summary>The loot as changes still to apply; the same random sequence always rolls the same loot.</summary>
		public List<FMetaChange> Roll(FRandom random)
		{
			List<FMetaChange> loot = new List<FMetaChange>();
			int totalWeight = mEntries.Sum(e => e.Weight);
			for (int roll = 0; roll < Rolls && totalWeight > 0; ++roll)
			{
				int pick = random.RangeIntExclusive(0, totalWeight);
				Entry entry = mEntries.First(e => (pick -= e.Weight) < 0);
				int quantity = random.RangeInt(entry.Min, entry.Max);
				if (entry.Type == "Resource")
				{
					loot.Add(new FMetaChangeResource { Verb = MetaChangeVerb.Decrement, ResourceName = entry.Name, Quantity = quantity });
					continue;
				}
				if (entry.Type == "Avatar")
				{
					loot.Add(new FMetaChangeAvatar { Verb = MetaChangeVerb.Unlock, AvatarName = entry.Name });
					continue;
				}
				if (entry.Type == "CraftingStation")
				{
					FProtoCraftingStation station = FMeta.CraftingManager.GetProtoCraftingStation(entry.Name);
					byte[] guid = new byte[16];
					for (int i = 0; i < guid.Length; ++i)
						guid[i] = (byte)random.RangeIntExclusive(0, 256);
					if (station != null)
						loot.Add(new FMetaChangeCraftingStation { Verb = MetaChangeVerb.Create, CraftingStationDBID = station.DBID, Guid = new Guid(guid), Quantity = 1 });
					continue;
				}
				if (entry.Type == "VanityCrystal")
				{
					FMetaProtoVanityCrystal crystal = FMeta.VanityManager.VanityCrystalList.FirstOrDefault(c => c.Name == entry.Name);
					if (crystal != null)
						loot.Add(new FMetaChangeVanityCrystal { Verb = MetaChangeVerb.Unlock, VanityCrystalDBID = crystal.DBID });
					continue;
				}
				if (entry.Type == "StarterDeck")
				{
					FSimFaction faction = FSimFactionManager.GetFaction(entry.Name);
					foreach (FSimProtoCard deckCard in FSimProtoCardManager.Cards.Where(c => c.UseableInPlayerDecks && faction != null && c.FactionID == faction.DBID))
						loot.Add(new FMetaChangeCard { Verb = MetaChangeVerb.Increment, CardName = deckCard.Name, CardDBID = deckCard.DBID, Quantity = deckCard.DeckLimit });
					continue;
				}
				List<FSimProtoCard> cards = entry.Cards();
				FSimProtoCard card = cards.Count == 0 ? null : cards[random.RangeIntExclusive(0, cards.Count)];
				if (card != null)
					loot.Add(new FMetaChangeCard { Verb = MetaChangeVerb.Increment, CardName = card.Name, CardDBID = card.DBID, Quantity = quantity });
			}
			return loot;
		}
	}

	public class FLootTableManager
	{
		readonly Dictionary<string, FMetaLootTable> mTables = new Dictionary<string, FMetaLootTable>();

		public bool LoadXml(XmlElement root)
		{
			foreach (XmlElement element in FMeta.Elements(root, "LootTable"))
				mTables[element.GetAttrib("Name")] = new FMetaLootTable(element);
			return mTables.Count > 0;
		}

		public FMetaLootTable GetLootTable(string name)
		{
			FMetaLootTable table = null;
			if (name != null)
				mTables.TryGetValue(name, out table);
			return table;
		}
	}
}
