global using FProtoRewardCard = TangoMeta.FMetaRewardCard;
global using FProtoRewardCardLevel = TangoMeta.FMetaRewardCardLevel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TangoSim;

namespace TangoMeta
{
	/// <summary>The catalogue parts the play and collection pages read: vanity cards, avatars, teaching modules.</summary>
	public static partial class FMeta
	{
		/// <summary>The names of the teaching flows the pages run.</summary>
		public static class TeachingModuleNames
		{
			public const string VideoAdAnnounce = "VideoAdAnnounce";
			public const string CraftingAnnounce = "CraftingAnnounce";
			public const string FirstPackOpen = "FirstPackOpen";
			public const string DailyChestTeachFlow = "DailyChestTeachFlow";
			public const string OpenPack = "OpenPack";
			public const string OpenPack1 = "OpenPack1";
			public const string DuelChestAnnounce = "DuelChestAnnounce";
			public const string StoreAnnounce1 = "StoreAnnounce1";
			public const string SecondStoreAnnounce1 = "SecondStoreAnnounce1";
		}
	}

	/// <summary>A look a card can take; its requirements unlock it.</summary>
	public class FProtoVanityCardOption
	{
		public int DBID { get; set; }
		public string Name { get; set; }
		public List<FMetaRequirement> VanityRequirements { get; set; }

		/// <summary>The progress toward the first requirement; false when the player's data is missing.</summary>
		public bool GetProgressInfo(FMetaRequirementData data, out int currentProgress, out int requiredProgress)
		{
			FMetaRequirement requirement = VanityRequirements.FirstOrDefault();
			currentProgress = requirement == null || !data.HaveAllData ? 0 : requirement.GetProgress(data);
			requiredProgress = requirement == null ? 0 : requirement.Value;
			return data.HaveAllData;
		}
	}

	/// <summary>A card with other looks (VanityCards.xml), its options by DBID.</summary>
	public class FProtoVanityCard
	{
		public int CardDBID { get; set; }
		public Dictionary<int, FProtoVanityCardOption> VanityOptions { get; set; }
	}

	/// <summary>Met when the player has earned Value copies of the card CardDBID.</summary>
	public class FMetaRequirementCardsEarned : FMetaRequirement
	{
		public int CardDBID { get; set; }

		public override int GetProgress(FMetaRequirementData data) { return data.PlayerMeta == null ? 0 : data.PlayerMeta.GetCardsEarned(CardDBID); }
	}

	public partial class FMetaCardManager
	{
		Dictionary<int, FMetaRewardCard> mRewardCardsByDBID;

		/// <summary>The reward cards by their card's DBID.</summary>
		public Dictionary<int, FMetaRewardCard> RewardCards
		{
			get { return mRewardCardsByDBID ?? (mRewardCardsByDBID = mRewardCards.ToDictionary(r => r.ProtoCardDBID)); }
		}

		/// <summary>The vanity cards by their card's DBID.</summary>
		public Dictionary<int, FProtoVanityCard> VanityCards { get; } = new Dictionary<int, FProtoVanityCard>();

		public FProtoVanityCard GetVanityCard(FSimProtoCard card)
		{
			FProtoVanityCard vanityCard;
			return card != null && VanityCards.TryGetValue(card.DBID, out vanityCard) ? vanityCard : null;
		}

		/// <summary>Options unlock by Requirement elements: CardsEarned (a card DBID) or as FMetaRequirement.LoadXml reads them.</summary>
		public bool LoadVanityXml(XmlElement root)
		{
			foreach (XmlElement element in FMeta.Elements(root, "VanityCard"))
			{
				FSimProtoCard card = FSimProtoCardManager.GetProtoCard(element.GetAttrib("Card"));
				if (card == null)
					return false;
				VanityCards[card.DBID] = new FProtoVanityCard
				{
					CardDBID = card.DBID,
					VanityOptions = FMeta.Elements(element, "Option").ToDictionary(o => o.GetAttrib("DBID", 0), o => new FProtoVanityCardOption
					{
						DBID = o.GetAttrib("DBID", 0),
						Name = o.GetAttrib("Name"),
						VanityRequirements = FMeta.Elements(o, "Requirement").Select(r => r.GetAttrib("CardsEarned") != null
							? new FMetaRequirementCardsEarned { CardDBID = r.GetAttrib("CardsEarned", 0), Value = r.GetAttrib("Value", 0) } : FMetaRequirement.LoadXml(r)).ToList(),
					}),
				};
			}
			return true;
		}
	}

	public partial class FMetaRewardCard
	{
		/// <summary>Reward cards sort by it in the collection, the highest first.</summary>
		public int ImportanceLevel { get; set; }
		public int ProtoCardDBID { get { return FSimProtoCardManager.GetProtoCard(CardName).DBID; } }
	}

	public partial class FMetaRewardCardLevel
	{
		/// <summary>Loc keys of the collect button and the progress text.</summary>
		public string CollectString { get { return "PageReward.RewardCard.Collect"; } }
		public string ProgressString { get { return "PageReward.RewardCard.Progress"; } }

		public bool IsReadyToCollect(FMetaRequirementData data)
		{
			int current, needed;
			return GetProgressInfo(data, out current, out needed) && current >= needed;
		}
	}

	public partial class FProtoPlayerFeature
	{
		/// <summary>The player level that unlocks the feature; 0 when no level does.</summary>
		public int Level { get; set; }
	}

	public partial class FNewThingCollection
	{
		public int Count(NewThingCategory category) { return mThings.Count(t => t.Category == category); }
	}

	public partial class FGameVariables
	{
		public int MaxPlayerDecks { get; private set; }
	}

	public static partial class FMetaProtoPackManager
	{
		/// <summary>The packs bought with gold.</summary>
		public static List<FMetaProtoPack> SoftCurrencyItems { get { return sPacks.Where(p => p.GoldCost > 0).ToList(); } }
	}

	public partial class FCraftingStation
	{
		/// <summary>A craft is under way and its time is up.</summary>
		public bool Complete { get { return !ReadyToUse && DateTime.UtcNow >= EndTime; } }
		public bool IsReadyForCollect { get { return Complete; } }
	}
}

public partial class FMetaChangeGemPass
{
	/// <summary>The change that gives the player a new gem pass.</summary>
	public static FMetaChangeGemPass CreateCreate(int passType, DateTime startTime, int passID)
	{
		return new FMetaChangeGemPass { Verb = MetaChangeVerb.Create, PassType = passType, StartTime = startTime, PassID = passID };
	}
}
