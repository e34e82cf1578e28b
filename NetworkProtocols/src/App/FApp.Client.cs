using System;
using System.Collections.Generic;
using System.IO;
using Assets.Scripts;
using Assets.Scripts.Social;
using RobotAnalyticsUnitySDK;
using TangoMeta;
using TangoSim;
using UnityEngine;

/// <summary>The kind of game the last game's statistics go to; FG is a friendly game.</summary>
public enum eStatsGameType { None, FG }

/// <summary>The objects and state the client reads through FApp; Awake and Start create and wire them.</summary>
public partial class FApp
{
	/// <summary>The widest screen shape the layout is made for (19.5:9).</summary>
	const float cMaxAspectRatio = 19.5f / 9f;

	static TimeSpan sServerClockOffset;
	static FSimWorld sSimWorld;
	/// <summary>The side of a local match's board.</summary>
	const int cLocalBoardSize = 8;
	static event Action sClearDataEvent;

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

	/// <summary>The time the meta server's clock reads now (the local clock until the first Init answers).</summary>
	public static DateTime UtcNow { get { return DateTime.UtcNow + sServerClockOffset; } }

	public static bool InitComplete { get; private set; }
	public static bool IsStartingGame { get; set; }
	public static bool IronSourceClaimingReward { get; set; }
	public static eStatsGameType LastStatsGameType { get; set; }

	/// <summary>Where recorded games are kept: Savegames under Application.persistentDataPath.</summary>
	public static string SavegamePath { get { return Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Savegames")).FullName; } }

	/// <summary>The width the notch of a notched phone takes.</summary>
	public static readonly Vector2 cIPhoneXNotchSize = new Vector2(88f, 0f);

	/// <summary>The Init command answered: its profile is the player's, and its time sets the server clock.</summary>
	public static void HandleInitResult(FMetaCommandInit command, FMetaCommandInitResult result)
	{
		PlayerMeta = MetaManager.GetPlayerMeta();
		sServerClockOffset = (DateTime)result.UtcNow - DateTime.UtcNow;
		InitComplete = true;
		Stat.SessionStart();
		SaveStat();
		FCoreUtil.Log("FApp: profile of account {0} loaded (new: {1})", MetaConnection.GetAccountId(), result.IsNew);
		// The server takes in the quests' progress and fills free quest slots at the start of each session.
		MetaManager.CallUpdateQuests();
	}

	/// <summary>
	/// The client's meta state no longer matches the server's: commands are refused until the player
	/// reloads it from the server, which the dialog offers (unless quiet).
	/// </summary>
	public static void OutOfSync(string reason, bool quiet)
	{
		FCoreUtil.Warning("FApp: out of sync: {0}", reason);
		MetaManager.OutOfSync();
		if (!quiet)
			HUD.OpenOkDialog(FLoc.GetString("SyncState.OutOfSync.Title"), FLoc.GetString("SyncState.OutOfSync.Details"), MetaManager.Reinitialize);
	}

	/// <summary>
	/// The game server took the match connection: the match it holds, with its players, starts seen from this
	/// client's seat, behind the VS intro (play begins when the server says every player is ready).
	/// </summary>
	public static void FinishStartServerSimGame(FSimGameConnectionHelper helper, FGameServerMessageConnectResponse response)
	{
		sSimWorld = new FSimWorld(response.BoardWidth, response.BoardHeight, response.Seed)
		{
			SimMode = SimModes.Client, GameGuid = response.GameGuid, MapName = response.MapName,
			TurnTime = (Fix64)(long)response.TurnSeconds, TurnTimerEnabled = response.TurnSeconds > 0,
		};
		foreach (string name in response.PlayerNames)
			new FSimPlayer(sSimWorld, name);
		ShowSimWorld(response.ControlPlayerID, helper.Connection);
		HUD.PushPage(HUD.PageVSIntro);
		HUD.PageVSIntro.ShowIntro(sSimWorld.MapName, false);
	}

	/// <summary>Starts a match on this client, against the AI, on that map.</summary>
	public static void StartLocalGame(string mapName, string difficulty)
	{
		sSimWorld = new FSimWorld(cLocalBoardSize, cLocalBoardSize, FRandom.Generic.NextInt()) { SimMode = SimModes.Server, MapName = mapName };
		new FSimPlayer(sSimWorld, PlayerMeta.UserFriendlyName);
		new FSimPlayer(sSimWorld, difficulty) { IsAI = true };
		ShowSimWorld(0, null);
	}

	/// <summary>The game has started: its view of the sim world goes on the match page, pushed on the stack.</summary>
	static void ShowSimWorld(int controlPlayerID, FSimGameConnection gameConnection)
	{
		VisWorld = new FVisWorld(sSimWorld, controlPlayerID, gameConnection);
		IsStartingGame = false;
		if (PageVisWorld == null)
			PageVisWorld = new FPageVisWorld("PageVisWorld");
		HUD.PushPage(PageVisWorld);
	}

	/// <summary>Leaves the match: its connection, world and page go and the hub comes back, on the page of its tab.</summary>
	public static void QuitGame()
	{
		GameObject helper = GameObject.Find("zzzConnectionHelper");
		if (helper != null)
			helper.GetComponent<FSimGameConnectionHelper>().Destroy();
		DestroyVisWorld(true);
		DestroySimWorld();
		HUD.RemovePage(HUD.PageVSIntro);
		IsStartingGame = false;
		FUIPage modePage = HUD.PageBlade.GetCurrentModePage();
		if (!HUD.PageBlade.OnStage)
			HUD.PushPage(HUD.PageBlade);
		else if (modePage != null && !modePage.OnStage)
			HUD.PageBlade.SetMode(HUD.PageBlade.Mode, true);
	}

	/// <summary>Drops the match's view (and with removePage its page); its sim world stays until DestroySimWorld.</summary>
	public static void DestroyVisWorld(bool removePage)
	{
		if (VisWorld != null)
			sSimWorld = VisWorld.SimWorld;
		VisWorld = null;
		if (removePage && PageVisWorld != null && PageVisWorld.OnStage)
			HUD.RemovePage(PageVisWorld);
	}

	/// <summary>Ends the match's simulation, so whatever still holds it sees it done.</summary>
	public static void DestroySimWorld()
	{
		if (sSimWorld != null)
			sSimWorld.State = SimStates.Done;
		sSimWorld = null;
	}

	/// <summary>Replays a recorded match from SavegamePath. No part of this build records matches, so none is found.</summary>
	public static void PlayRecordGame(string name)
	{
		FCoreUtil.Warning("FApp: no recorded game {0} in {1}", name, SavegamePath);
	}

	/// <summary>Listeners told when the player's local data is cleared (on signing out).</summary>
	public static void AddClearDataEvent(Action handler)
	{
		sClearDataEvent -= handler;
		sClearDataEvent += handler;
	}

	public static void RemoveClearDataEvent(Action handler) { sClearDataEvent -= handler; }

	/// <summary>The index of the last FTUE mission won (-1: none); finishedCount: how many are won.</summary>
	public static int GetLastFTUEFinished(out int finishedCount) { return GetLastLevelFinished("FTUECampaign", out finishedCount); }

	/// <summary>The index, in level order, of the last level of the campaign group won (-1: none); finishedCount: how many are won.</summary>
	public static int GetLastLevelFinished(string group, out int finishedCount)
	{
		finishedCount = 0;
		int last = -1;
		if (PlayerMeta == null)
			return last;
		List<FLevelInfo> levels = PlayerMeta.GetCampaignLevels(group);
		for (int i = 0; i < levels.Count; i++)
			if (levels[i].Wins > 0)
			{
				finishedCount++;
				last = i;
			}
		return last;
	}

	/// <summary>Whether the practice duels a new player gets are over: the first duel is done.</summary>
	public static bool FakePVPsDone() { return PlayerMeta != null && PlayerMeta.IsFlowProgressComplete(FlowProgress.Duel1); }

	public static bool OnMobile() { return Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android; }

	/// <summary>A phone: a mobile screen wider than 16:10 (tablets are squarer).</summary>
	public static bool OnMobileSmallScreen() { return OnMobile() && Futile.Screen.WidescreenRatio > 1.6f; }

	/// <summary>A notched iPhone: an iPhone screen at least twice as wide as high.</summary>
	public static bool OnIPhoneX() { return Application.platform == RuntimePlatform.IPhonePlayer && Futile.Screen.WidescreenRatio >= 2f; }

	/// <summary>In the default landscape orientation the notch is on the left.</summary>
	public static bool GetIPhoneXNotchOnLeft() { return OnIPhoneX(); }

	/// <summary>How far content keeps from the screen's corners for the notch.</summary>
	public static float GetIPhoneXCornerOffset() { return OnIPhoneX() ? cIPhoneXNotchSize.x : 0f; }

	public static float GetMaxAspectRatio() { return cMaxAspectRatio; }
}
