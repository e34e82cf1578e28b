using System;
using RobotAnalyticsUnitySDK;
using TangoMeta;
using UnityEngine;

/// <summary>The objects and state the client reads through FApp; Awake and Start create and wire them.</summary>
public partial class FApp
{
	public static FHUD HUD { get; private set; }
	public static FPlayerMeta PlayerMeta { get; set; }
	public static FMetaManagerClient MetaManager { get; private set; }
	public static FMetaConnection MetaConnection { get; private set; }
	public static FAuthManager AuthManager { get; private set; }
	public static FRouterManager RouterManager { get; private set; }
	public static FServerGameManager ServerGameManager { get; private set; }
	public static FSoundManager SoundManager { get; private set; }
	public static FGuildManager GuildManager { get; private set; }
	public static FChatManager ChatManager { get; private set; }
	public static FSocialManager SocialManager { get; private set; }
	public static FToastManager ToastManager { get; private set; }
	public static FLeaderboardManager LeaderboardManager { get; private set; }
	public static FSeasonManager SeasonManager { get; private set; }
	public static FResourceManager ResourceManager { get; private set; }
	public static FPrefabPool PrefabPool { get; private set; }
	public static FDLCManager DLCManager { get; private set; }
	public static PlayerData PlayerData { get; private set; }
	public static FNameGenerator NameGenerator { get; private set; }
	public static RobotAnalyticsClient AnalyticsClient { get; private set; }
	public static FVisWorld VisWorld { get; set; }
	public static FPageVisWorld PageVisWorld { get; set; }

	/// <summary>The time the meta server's clock reads now.</summary>
	public static DateTime UtcNow { get; }

	public static bool InitComplete { get; private set; }
	public static bool IsStartingGame { get; set; }
	public static bool IronSourceClaimingReward { get; set; }
	public static eStatsGameType LastStatsGameType { get; set; }
	public static string SavegamePath { get; }

	/// <summary>The width the notch of a notched phone takes.</summary>
	public static readonly Vector2 cIPhoneXNotchSize = new Vector2(88f, 0f);
}
