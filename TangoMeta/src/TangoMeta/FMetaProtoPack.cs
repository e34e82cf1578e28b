using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace TangoMeta
{
	/// <summary>A pack in the store (Packs.xml): its costs, web-shop product, purchase limits and loot table.</summary>
	public partial class FMetaProtoPack
	{
		public string Name { get; set; }
		public uint DBID { get; set; }
		/// <summary>The web-shop product ID of an in-app pack.</summary>
		public string StoreID { get; set; }
		public int GoldCost { get; set; }
		public int GemsCost { get; set; }
		public bool IsIAP { get; set; }
		/// <summary>The real-money price in US cents.</summary>
		public int USDCost { get; set; }
		public bool SinglePurchase { get; set; }
		/// <summary>How many one player may buy; 0 for no limit.</summary>
		public uint PurchaseLimit { get; set; }
		public int UnlockedAtLevel { get; set; }
		public string LootTableName { get; set; }

		public bool HasCostSpecified { get { return GoldCost > 0 || GemsCost > 0; } }

		/// <summary>The experiment whose variant value (a bool) says whether the pack is offered.</summary>
		public static string GetExperimentNameForStoreItemAvailable(string packName) { return "StoreItemAvailable." + packName; }

		/// <summary>The server-tuned variable whose value (an int) is the pack's sale price in its own currency.</summary>
		public static string GetServerTunedVariableNameForSalePrice(string packName) { return "SalePrice." + packName; }
	}

	public static partial class FMetaProtoPackManager
	{
		static List<FMetaProtoPack> sPacks = new List<FMetaProtoPack>();

		public static List<FMetaProtoPack> Packs { get { return sPacks; } }

		public static bool LoadXml(XmlElement root)
		{
			sPacks = FMeta.Elements(root, "Pack").Select(e => new FMetaProtoPack
			{
				Name = e.GetAttrib("Name"),
				DBID = e.GetAttrib("DBID", 0u),
				StoreID = e.GetAttrib("StoreID"),
				GoldCost = e.GetAttrib("GoldCost", 0),
				GemsCost = e.GetAttrib("GemsCost", 0),
				IsIAP = e.GetAttrib("IsIAP", false),
				USDCost = e.GetAttrib("USDCost", 0),
				SinglePurchase = e.GetAttrib("SinglePurchase", false),
				PurchaseLimit = e.GetAttrib("PurchaseLimit", 0u),
				UnlockedAtLevel = e.GetAttrib("UnlockedAtLevel", 0),
				LootTableName = e.GetAttrib("LootTable"),
			}.LoadStoreXml(e)).ToList();
			return sPacks.Count > 0;
		}

		public static FMetaProtoPack GetProtoPack(string name) { return sPacks.FirstOrDefault(p => p.Name == name); }

		public static FMetaProtoPack GetProtoPack(uint dbid) { return sPacks.FirstOrDefault(p => p.DBID == dbid); }

		public static FMetaProtoPack GetProtoPackByStoreID(string storeID) { return sPacks.FirstOrDefault(p => p.StoreID == storeID); }

		/// <summary>
		/// True when the player's server-tuned sale price applies to the pack: then the pack's cost in its currency
		/// (Gems when it costs Gems, else Gold) and the sale price come out.
		/// </summary>
		public static bool GetItemSaleInfo(FMetaManager metaManager, string packName, out int unmodifiedPrice, out int discountedPrice, out ResourceType currency)
		{
			unmodifiedPrice = discountedPrice = 0;
			currency = ResourceType.None;
			FMetaProtoPack pack = GetProtoPack(packName);
			FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
			FServerTunedVariable salePrice;
			if (pack == null || playerMeta == null || !playerMeta.ServerTunedVariables.TryGetValue(FMetaProtoPack.GetServerTunedVariableNameForSalePrice(packName), out salePrice)
				|| !salePrice.GetValue(out discountedPrice))
				return false;
			currency = pack.GemsCost > 0 ? ResourceType.Gems : ResourceType.Gold;
			unmodifiedPrice = currency == ResourceType.Gems ? pack.GemsCost : pack.GoldCost;
			return true;
		}

		/// <summary>Whether the player may buy the pack now: level, purchase limits and the availability experiment.</summary>
		public static bool IsItemAvailableForSale(FPlayerMeta playerMeta, FStatsManager statsManager, FMetaProtoPack pack)
		{
			ulong bought;
			statsManager.PlayerStatsReadable.CardPacksBought.TryGetValue(pack.Name, out bought);
			if (playerMeta.PlayerLevel < pack.UnlockedAtLevel || (pack.SinglePurchase && bought > 0) || (pack.PurchaseLimit > 0 && bought >= (ulong)pack.PurchaseLimit))
				return false;
			FExperimentVariant variant = playerMeta.GetExperimentVariant(FMetaProtoPack.GetExperimentNameForStoreItemAvailable(pack.Name));
			bool available;
			return variant == null || !variant.GetVariantValue(out available, true) || available;
		}
	}
}
