using System;
using System.Collections.Generic;
using System.Linq;
using InAppPurchases;
using NetworkProtocols;
using Newtonsoft.Json;
using Steamworks;
using TangoMeta;
using UnityEngine;

/// <summary>Suggests a nickname for a new player: an adjective, a creature and a number.</summary>
public class FNameGenerator
{
	static readonly string[] cAdjectives = { "Brave", "Clever", "Swift", "Quiet", "Bold", "Lucky", "Mighty", "Wise" };
	static readonly string[] cNouns = { "Badger", "Falcon", "Golem", "Wyvern", "Otter", "Warden", "Sprite", "Raven" };

	public string GetName()
	{
		FRandom random = FRandom.Generic;
		return cAdjectives[random.RangeIntExclusive(0, cAdjectives.Length)] + cNouns[random.RangeIntExclusive(0, cNouns.Length)] + random.RangeInt(100, 999);
	}
}

/// <summary>The resources a player holds (TangoMeta.ResourceType) with the icons the UI shows for them.</summary>
public class FResourceManager
{
	public class FResourceTypeDesc
	{
		public string Name;
		public string MediumIcon;
	}

	public FResourceManager()
	{
		ResourceTypes = new List<FResourceTypeDesc>();
		foreach (ResourceType type in Enum.GetValues(typeof(ResourceType)))
			if (type != ResourceType.None)
				ResourceTypes.Add(new FResourceTypeDesc { Name = type.ToString(), MediumIcon = "Icon" + type + ".64.png" });
	}

	public List<FResourceTypeDesc> ResourceTypes { get; private set; }
}

/// <summary>
/// The prefabs the client instantiates, loaded once by name (art is not shipped: they load as nothing), but for
/// the AudioHelper, which is only its components (an AudioSource and FAudioHelper) and so is made here.
/// </summary>
public class FPrefabPool
{
	static readonly string[] cPooledPrefabs = { "AudioHelper" };
	readonly Dictionary<string, GameObject> mPrefabs = new Dictionary<string, GameObject>();

	public void TryInitializingPools()
	{
		foreach (string name in cPooledPrefabs)
			GetPrefab(name);
	}

	public GameObject GetPrefab(string name)
	{
		GameObject prefab;
		if (!mPrefabs.TryGetValue(name, out prefab))
			mPrefabs[name] = prefab = name == "AudioHelper" ? MakeAudioHelper() : Resources.Load<GameObject>("Prefabs/" + name);
		return prefab;
	}

	static GameObject MakeAudioHelper()
	{
		GameObject prefab = new GameObject("AudioHelper");
		prefab.SetActive(false);
		prefab.AddComponent<AudioSource>();
		prefab.AddComponent<FAudioHelper>();
		return prefab;
	}
}

/// <summary>A downloadable content pack sold on the store client.</summary>
public class FDLC
{
}

/// <summary>The DLC this build knows, by the store's app id; none ship with it.</summary>
public class FDLCManager
{
	readonly Dictionary<uint, FDLC> mDLCs = new Dictionary<uint, FDLC>();

	public FDLC GetDLC(AppId_t appId)
	{
		FDLC dlc;
		mDLCs.TryGetValue(appId.m_AppId, out dlc);
		return dlc;
	}
}

/// <summary>The 3D backdrop behind the menus: one named area is active at a time.</summary>
public static class FPregameSceneManager
{
	public static string ActiveArea { get; private set; }

	public static void ActivateArea(string area) { ActiveArea = area; }

	public static void DeactivateAll() { ActiveArea = null; }
}

/// <summary>Whether there is news to show, and whether it was shown this run.</summary>
public static class FNewsManager
{
	public static bool mHasNews;
	public static bool mShowedNews;
}

/// <summary>The ranked season: its end, and the rollover the server pushes when a season ends.</summary>
public class FSeasonManager
{
	public static bool mHasRollOver;
	public static bool mShowedRollOver;

	event Action<PushSeasonRollOver> mPushSeasonRollOverEvent;

	public void AddOnPushSeasonRollOver(Action<PushSeasonRollOver> handler)
	{
		mPushSeasonRollOverEvent -= handler;
		mPushSeasonRollOverEvent += handler;
	}

	public bool OnBotNetMessage(BotNetMessage message)
	{
		PushSeasonRollOver push = message as PushSeasonRollOver;
		if (push == null)
			return false;
		if (mPushSeasonRollOverEvent != null)
			mPushSeasonRollOverEvent(push);
		return true;
	}

	/// <summary>How long the player's ranked season has left, or empty without a profile or a season end.</summary>
	public string GetSeasonEndNotificationString()
	{
		if (FApp.PlayerMeta == null || FApp.PlayerMeta.RankedSeasonEndOn <= FApp.UtcNow)
			return string.Empty;
		TimeSpan left = FApp.PlayerMeta.RankedSeasonEndOn - FApp.UtcNow;
		return left.TotalDays >= 1 ? FLoc.Format("Season.EndsInDays", (int)left.TotalDays) : FLoc.Format("Season.EndsInHours", Math.Max(1, (int)left.TotalHours));
	}
}

/// <summary>
/// In-app purchases of the packs the catalogue marks IAP, through the platform's billing service (InAppStore):
/// their prices come from its products; a purchase it does not answer paid grants nothing and says so.
/// </summary>
public static class FIAPManager
{
	public static bool IAPInProgress { get; private set; }

	/// <summary>The in-app pack, with the price the store reports for it (asked for once, on the first call).</summary>
	public static FMetaProtoPack GetPackByPackName(string packName)
	{
		FMetaProtoPack pack = FMetaProtoPackManager.GetProtoPack(packName);
		if (pack == null || !pack.IsIAP)
			return null;
		if (!pack.ExternalCostLoaded)
			LoadPrices();
		return pack;
	}

	static void LoadPrices()
	{
		List<FMetaProtoPack> packs = FMetaProtoPackManager.Packs.Where(p => p.IsIAP && !string.IsNullOrEmpty(p.StoreID)).ToList();
		foreach (StoreProduct product in InAppStore.FetchProducts(packs.ToDictionary(p => p.StoreID, p => p.USDCost / 100m)))
		{
			FMetaProtoPack pack = FMetaProtoPackManager.GetProtoPackByStoreID(product.ProductID);
			pack.Cost = (float)product.Price;
			pack.ISOCurrencyCode = product.ISOCurrencyCode;
			pack.ExternalCostString = product.PriceString;
			pack.ExternalCostLoaded = true;
		}
	}

	public static void BuyPack(string storeID)
	{
		IAPInProgress = true;
		InAppStore.Purchase(storeID, HandlePurchaseResult);
	}

	/// <summary>The client grants nothing (a paid pack comes from the server, from the platform's receipt); an unpaid purchase is told to the player.</summary>
	static void HandlePurchaseResult(string productID, bool paid, string failure)
	{
		IAPInProgress = false;
		FCoreUtil.Log("FIAPManager: purchase of {0} {1}", productID, paid ? "paid" : "not paid: " + failure);
		if (!paid)
			FApp.HUD.OpenOkDialog(FLoc.GetString("Store.PurchaseFailure.Title"), FLoc.GetString("Store.PurchaseFailure.Details"));
	}
}

/// <summary>The platform's achievements, stored on the store client (Steam) when it runs.</summary>
public static class FAchievementManager
{
	public static void SyncAchievements()
	{
		if (FSteamManager.Initialized)
			SteamUserStats.StoreStats();
	}
}

public static class JsonHelper
{
	public static string Serialize(object value, JsonSerializerSettings settings) { return JsonConvert.SerializeObject(value, settings); }
}
