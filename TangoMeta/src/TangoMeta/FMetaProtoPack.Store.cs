using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace TangoMeta
{
	/// <summary>How the store shows a pack: its tab, texts and art, its flags, and the price the platform store reports for an in-app pack.</summary>
	public partial class FMetaProtoPack
	{
		List<FMetaRequirement> mRequirements = new List<FMetaRequirement>();

		/// <summary>The store tab: Chests, SpecialChests, Gems, Gold or Campaign.</summary>
		public string StoreCategory { get; set; }
		/// <summary>String keys of the name, the tile title, the description and the banner.</summary>
		public string StoreName { get; set; }
		public string StoreTitle { get; set; }
		public string StoreDescription { get; set; }
		public string AdornmentText { get; set; }
		public string StoreImage { get; set; }
		/// <summary>The art of the machine that opens the pack, and the look of its reward page.</summary>
		public string OpenPackImage { get; set; }
		public string RewardStyle { get; set; }
		/// <summary>Opened by the hub on its own rather than by the player.</summary>
		public bool AutoOpen { get; set; }
		public string StoreBackground { get; set; }
		public string InfoImage { get; set; }
		public string CampaignMapImage { get; set; }
		/// <summary>The name bar's colour as hex, e.g. "3A7D44"; empty for none.</summary>
		public string TitleBackgroundColor { get; set; }
		/// <summary>The campaign or challenge group a bought campaign pack unlocks.</summary>
		public string PlayGroupName { get; set; }
		public bool IsCampaign { get; set; }
		public bool IsChallenge { get; set; }
		public bool IsGemPass { get; set; }
		public bool Disabled { get; set; }
		public bool AllowMultiPurchase { get; set; }
		public bool ShowHintButton { get; set; }
		/// <summary>Bought packs open at once on the quick rewards page.</summary>
		public bool QuickBuy { get; set; }
		public bool OnSale { get; set; }
		/// <summary>Buys after a plain yes/no question instead of the info dialog.</summary>
		public bool LessFriction { get; set; }
		/// <summary>The real-money price in the store's currency (from USDCost until the platform store reports its own).</summary>
		public float Cost { get; set; }
		public bool ExternalCostLoaded { get; set; }
		public string ExternalCostString { get; set; }
		public string ISOCurrencyCode { get; set; }

		internal FMetaProtoPack LoadStoreXml(XmlElement e)
		{
			StoreCategory = e.GetAttrib("StoreCategory");
			StoreName = e.GetAttrib("StoreName", "Store.VisibleName." + Name);
			StoreTitle = e.GetAttrib("StoreTitle", StoreName);
			StoreDescription = e.GetAttrib("StoreDescription");
			AdornmentText = e.GetAttrib("AdornmentText");
			StoreImage = e.GetAttrib("StoreImage");
			OpenPackImage = e.GetAttrib("OpenPackImage");
			RewardStyle = e.GetAttrib("RewardStyle");
			AutoOpen = e.GetAttrib("AutoOpen", false);
			StoreBackground = e.GetAttrib("StoreBackground");
			InfoImage = e.GetAttrib("InfoImage");
			CampaignMapImage = e.GetAttrib("CampaignMapImage");
			TitleBackgroundColor = e.GetAttrib("TitleBackgroundColor");
			PlayGroupName = e.GetAttrib("PlayGroupName");
			IsCampaign = e.GetAttrib("IsCampaign", false);
			IsChallenge = e.GetAttrib("IsChallenge", false);
			IsGemPass = e.GetAttrib("IsGemPass", false);
			Disabled = e.GetAttrib("Disabled", false);
			AllowMultiPurchase = e.GetAttrib("AllowMultiPurchase", false);
			ShowHintButton = e.GetAttrib("ShowHintButton", true);
			QuickBuy = e.GetAttrib("QuickBuy", false);
			OnSale = e.GetAttrib("OnSale", false);
			LessFriction = e.GetAttrib("LessFriction", false);
			Cost = USDCost / 100f;
			ISOCurrencyCode = "USD";
			mRequirements = FMeta.Elements(e, "Requirement").Select(FMetaRequirement.LoadXml).Where(r => r != null).ToList();
			return this;
		}

		/// <summary>True when the player meets every requirement the pack lists.</summary>
		public bool CheckRequirements(FMetaRequirementData data) { return mRequirements.All(r => r.Check(data)); }

		/// <summary>Whether the player may buy one now: offered, level reached, not already owned if single, and affordable (in-app packs are paid outside).</summary>
		public bool CanPurchase(FPlayerMeta playerMeta)
		{
			return !Disabled && playerMeta.PlayerLevel >= UnlockedAtLevel && (!SinglePurchase || playerMeta.GetNumberPackPurchases(Name) == 0)
				&& (IsIAP || (playerMeta.Gold >= GoldCost && playerMeta.Gems >= GemsCost));
		}

		/// <summary>The experiment whose variant value (a float) scales the prices of a store tab.</summary>
		public static string GetExperimentNameForCategory(string category) { return "StoreCategoryPriceFactor." + category; }

		/// <summary>The experiment whose variant value (an int) is the pack's sale price.</summary>
		public static string GetExperimentNameForStoreItemSalePrice(string packName) { return "StoreItemSalePrice." + packName; }
	}

	public static partial class FMetaProtoPackManager
	{
		public static List<FMetaProtoPack> ChestItems { get { return InCategory("Chests"); } }
		public static List<FMetaProtoPack> SpecialChestItems { get { return InCategory("SpecialChests"); } }
		public static List<FMetaProtoPack> GemsItems { get { return InCategory("Gems"); } }
		public static List<FMetaProtoPack> GoldItems { get { return InCategory("Gold"); } }
		public static List<FMetaProtoPack> CampaignItems { get { return InCategory("Campaign"); } }

		static List<FMetaProtoPack> InCategory(string category) { return sPacks.Where(p => p.StoreCategory == category).ToList(); }
	}
}
