using System;

/// <summary>
/// The client's settings: the meta-command batching and connection-concern limits, the addresses it
/// opens, and switches. Addresses and switches come from the environment (TANGO_*), else the defaults.
/// </summary>
public static class FConfig
{
	public const int BatchQueueTimeoutSeconds = 2;
	public const int BatchResponseTimeoutSeconds = 30;
	public const int BatchResponseConcernTimeSeconds = 5;
	public const int BatchAgeConcernTimeSeconds = 20;
	public const int BatchAgeBlockTimeSeconds = 120;
	public const int BatchConcernCommandCount = 20;
	public const int BatchBlockCommandCount = 100;
	public const int DisconnectedConcernTimeoutSeconds = 5;
	public const int DisconnectedModalTimeoutSeconds = 60;
	public const float MetaClientReconnectTimeoutSeconds = 15f;
	public const bool ShowDialogOnBlockedMetaCall = true;
	public const bool ColorBlindFPSGraph = false;
	public const bool DisableMusicIntensityLevels = false;
	public const bool Music = true;

	/// <summary>The meta server's WebSocket address (TANGO_META_URL), by default on 127.0.0.1 at TANGO_META_PORT.</summary>
	public static string MetaServerURL { get { return Setting("TANGO_META_URL", "ws://127.0.0.1:" + MetaServerPort + "/"); } }

	/// <summary>The port the meta server listens on (TANGO_META_PORT).</summary>
	public static int MetaServerPort { get { return int.Parse(Setting("TANGO_META_PORT", "8930")); } }

	/// <summary>The game server's address (TANGO_GAME_HOST), by default 127.0.0.1.</summary>
	public static string GameServerAddress { get { return Setting("TANGO_GAME_HOST", "127.0.0.1"); } }

	/// <summary>The port the game server listens on (TANGO_GAME_PORT).</summary>
	public static int GameServerPort { get { return int.Parse(Setting("TANGO_GAME_PORT", "8932")); } }

	/// <summary>Steam's store client and its check (TANGO_USE_STEAM=1); off by default.</summary>
	public static bool UseSteam { get { return Setting("TANGO_USE_STEAM", "0") == "1"; } }

	public static string PasswordResetURL { get { return Setting("TANGO_PASSWORD_RESET_URL", "http://127.0.0.1:8930/reset-password"); } }
	public static string FacebookSocialURL { get { return SocialURL("facebook"); } }
	public static string TwitterSocialURL { get { return SocialURL("twitter"); } }
	public static string YouTubeSocialURL { get { return SocialURL("youtube"); } }
	public static string TwitchSocialURL { get { return SocialURL("twitch"); } }
	public static string RedditSocialURL { get { return SocialURL("reddit"); } }

	/// <summary>The game's page on a social site: TANGO_SOCIAL_URL followed by the site's name.</summary>
	static string SocialURL(string site) { return Setting("TANGO_SOCIAL_URL", "http://127.0.0.1:8930/social/") + site; }

	public static string Setting(string name, string defaultValue)
	{
		string value = Environment.GetEnvironmentVariable(name);
		return string.IsNullOrEmpty(value) ? defaultValue : value;
	}
}

/// <summary>The engine-level switches.</summary>
public static class FConfigCore
{
	public const bool DisableConsoleSpew = false;
	public const bool SoundDataUnloading = false;
	public const bool SoundFix = true;
}
