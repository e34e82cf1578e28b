using System;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Steamworks;

/// <summary>
/// A single persistent object runs the Steam callbacks each frame. The static state survives even
/// if this object is destroyed.
/// </summary>
internal class FSteamManager : MonoBehaviour
{
	protected static FSteamManager mInstance;
	//This tracks if the FSteamManager was successfully initialized.
	protected static bool mInitialized = false;
	public static FSteamManager Instance { get { return mInstance; } }
	public static bool Initialized { get { return mInitialized; } }

	public static event Action<FDLC> NewDLCEvent;

	protected static readonly AppId_t cSteamAppId = new AppId_t(0u);
	// Debug and Warning callbacks
	protected static SteamAPIWarningMessageHook_t mSteamAPIWarningMessageHook;
	// A DLC was installed
	protected static Callback<DlcInstalled_t> mDlcInstalledCallback;
	// A new app is downloaded by the player
	protected static Callback<SteamAppInstalled_t> mAppInstalledCallback;
	// A game session invite. Used by launcher instance to extract invite info
	protected static Callback<GameRichPresenceJoinRequested_t> mGameRichPresenceJoinRequestedCallback;
	
	protected static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText) {
	}

	// Initialization
	public static void Init() {
		if (!FConfig.UseSteam) return;

		// DontDestroyOnLoad keeps Update pumping callbacks across scene loads.
		if (mInstance == null) {
			GameObject go = new GameObject("zSteamManager");
			DontDestroyOnLoad(go);
			mInstance = go.AddComponent<FSteamManager>();
		}
		
		if (!Packsize.Test()) {
		}

		try {
			//If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the
			//Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.
			bool bRestartIfNeeded = true;
			// When Steam relaunches the game itself, this process must quit right away and skip
			// SteamAPI.Init.
			if (bRestartIfNeeded && SteamAPI.RestartAppIfNecessary(cSteamAppId)) {
				Application.Quit();
				return;
			}
		} catch (DllNotFoundException) {
			// We catch this exception here, as it will be the first occurrence of it.
			Application.Quit();
			return;
		}

		mInitialized = SteamAPI.Init();
		if (!mInitialized) {
			FireSteamInitFailedEvent();
			return;
		}
		CSteamID steamID = SteamUser.GetSteamID();

		if (mSteamAPIWarningMessageHook == null) {
			// Set up our callback to recieve warning messages from Steam.
			// You must launch with "-debug_steamapi" in the launch args to recieve warnings.
			mSteamAPIWarningMessageHook = SteamAPIDebugTextHook;
			// The delegate is kept in a static field so it is not garbage-collected while native
			// code holds it.
			SteamClient.SetWarningMessageHook(mSteamAPIWarningMessageHook);
		}
		
		// This is created on every successful Init, unlike the guarded callbacks below, so a later
		// Init replaces the earlier registration.
		mGameRichPresenceJoinRequestedCallback = Callback<GameRichPresenceJoinRequested_t>.Create(OnGameRichPresenceJoinRequested);

		if (mDlcInstalledCallback == null) {
			mDlcInstalledCallback = Callback<DlcInstalled_t>.Create(OnDlcInstalled);
		}

		if (mAppInstalledCallback == null) {
			mAppInstalledCallback = Callback<SteamAppInstalled_t>.Create(OnAppInstalled);
		}
	} // End Init()

	// Shutdown
	void OnDestroy() {
		// Shutdown runs only if Init succeeded. mInitialized stays true afterward, so another
		// instance's Update would still call RunCallbacks.
		mInstance = null;

		if (!mInitialized) {
			return;
		}

		SteamAPI.Shutdown();
	} // End OnDestroy()

	// Update
	void Update()
	{
		// Return if we're not initialized.
		if (!mInitialized) {
			return;
		}

		SteamAPI.RunCallbacks();
	}
	
	// Internals
	protected static void FireSteamInitFailedEvent()
	{
	}
	
	protected static void OnGameRichPresenceJoinRequested(GameRichPresenceJoinRequested_t joinRequest) {
		CSteamID steamIDFriend = joinRequest.m_steamIDFriend;
		string connect = joinRequest.m_rgchConnect;

		// Group 2 holds the numeric id after the prefix. Without a match the invite is ignored.
		Regex regex = new Regex(@"^(--BootClient=)(\d+)");
		Match match = regex.Match(connect);
		if (!match.Success || match.Groups.Count < 3) {
			return;
		}
	}

	protected static void OnAppInstalled(SteamAppInstalled_t callback) {
	}
	
	protected static void OnDlcInstalled(DlcInstalled_t callback)
	{
		AppId_t appId = callback.m_nAppID;

		// The lookup is skipped when nothing is subscribed. DLCs unknown to the DLC manager raise
		// no event.
		if (NewDLCEvent != null) {
			FDLC newDLC = FApp.DLCManager.GetDLC(appId);
			if (newDLC != null) {
				NewDLCEvent(newDLC);
			}
		}
	}
} // End FSteamManager
