using Assets.Scripts;
using Assets.Scripts.Social;
using RobotAnalyticsUnitySDK;
using TangoMeta;
using UnityEngine;

/// <summary>
/// The app's root: the host creates it on the "App" GameObject. Awake creates the managers and the HUD,
/// Start connects and pushes the first page, Update ticks them every frame. Its static members are the
/// objects the rest of the client reads.
/// </summary>
public partial class FApp : MonoBehaviour
{
	public static FApp Instance { get; private set; }

	bool mSocialStarted;

	/// <summary>
	/// Creates what the pages read, in the order they need it: the catalogue and the device's data, the
	/// services, the connection with its meta manager and sign-in, the social managers, then the HUD.
	/// </summary>
	void Awake()
	{
		Instance = this;
		Debug.Log("FApp: awake");
		if (FMeta.PlayerLevelManager == null)
			FMeta.Load();
		PlayerData = PlayerData.Load();
		AnalyticsClient = new RobotAnalyticsClient();
		PrefabPool = new FPrefabPool();
		ResourceManager = new FResourceManager();
		NameGenerator = new FNameGenerator();
		DLCManager = new FDLCManager();
		SeasonManager = new FSeasonManager();
		SoundManager = new FSoundManager();
		if (!SoundManager.AddSoundSets("Sounds"))
			Debug.LogWarning("FApp: no sound sets in Data/Sounds.xml");
		Stat = LoadStat();
		MetaConnection = new FMetaConnection(FConfig.MetaServerURL);
		MetaManager = new FMetaManagerClient(MetaConnection);
		MetaManager.PlayerMetaSet += playerMeta => PlayerMeta = playerMeta;
		PlayerMeta = null;
		InitComplete = false;
		IsStartingGame = false;
		AuthManager = new FAuthManager(MetaConnection, PlayerData.GetUniqueIdentifier());
		AuthManager.LogOutResultEvent += OnLogOutResult;
		RouterManager = new FRouterManager();
		ServerGameManager = new FServerGameManager();
		GuildManager = new FGuildManager();
		GuildManager.Init();
		ChatManager = new FChatManager();
		ChatManager.Init();
		SocialManager = new FSocialManager();
		MetaManager.InitCompleteEvent += OnInitComplete;
		LeaderboardManager = new FLeaderboardManager();
		ToastManager = new FToastManager();
		FSteamManager.Init();
		HUD = new FHUD();
		FMetaManagerClient.AddConcernLevelChangedHandler(OnConcernLevelChanged);
	}

	/// <summary>Shows the hub and connects to the meta server.</summary>
	void Start()
	{
		HUD.PushPage(HUD.PageBlade);
		MetaConnection.Connect();
	}

	void Update()
	{
		MetaConnection.Update();
		MetaManager.OnUpdate();
		ServerGameManager.Update();
		ToastManager.UpdateActiveToast();
	}

	/// <summary>The app ends: its pages stop and leave the stage (while the profile they read is still there), its connection closes and its meta manager drops the session.</summary>
	void OnDestroy()
	{
		if (Instance != this)
			return;
		FMetaManagerClient.RemoveConcernLevelChangedHandler(OnConcernLevelChanged);
		SaveStat();
		foreach (FUIPage page in HUD.Pages)
		{
			page.StopAllTransitions();
			HUD.RemovePage(page);
		}
		MetaConnection.Disconnect();
		MetaManager.Reset();
		Instance = null;
	}

	/// <summary>From Concerned up the connection alert shows the meta connection's concern level; below that it goes.</summary>
	static void OnConcernLevelChanged()
	{
		MetaConcernLevel level = MetaManager.GetConcernLevel();
		FPageConnectionAlert alert = HUD.PageConnectionAlert;
		if (level >= MetaConcernLevel.Concerned)
		{
			alert.SetAlertLevel(level);
			if (!alert.OnStage)
				HUD.PushPage(alert);
		}
		else if (alert.OnStage)
			HUD.PopPage(alert);
	}

	/// <summary>
	/// The profile is loaded and the client online: the social side starts (its Facebook part reads the
	/// profile) on the first load, and the friends, the requests waiting for the player and its guild are asked for.
	/// </summary>
	void OnInitComplete(bool isNew)
	{
		if (!mSocialStarted)
			SocialManager.Init();
		mSocialStarted = true;
		SocialManager.SendRequestGetFriends();
		SocialManager.SendRequestGetFriendRequests();
		GuildManager.SendGetMyGuild();
	}

	/// <summary>Signed out: the account's local marks go, and the pages are told.</summary>
	static void OnLogOutResult(LogoutOutcome outcome)
	{
		if (outcome != LogoutOutcome.Success)
			return;
		PlayerData.ResetUIFlow();
		if (sClearDataEvent != null)
			sClearDataEvent();
	}
}
