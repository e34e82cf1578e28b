// Stand-in for the Steam client's SDK (Steamworks): there is no Steam client here. RestartAppIfNecessary
// always answers true, so with Steam on the game quits as its check says; Init answers false.
using System.Text;

namespace Steamworks
{
	public struct AppId_t
	{
		public uint m_AppId;

		public AppId_t(uint value) { m_AppId = value; }
	}

	public struct CSteamID
	{
		public ulong m_SteamID;
	}

	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

	public struct DlcInstalled_t
	{
		public AppId_t m_nAppID;
	}

	public struct SteamAppInstalled_t
	{
		public AppId_t m_nAppID;
	}

	public struct GameRichPresenceJoinRequested_t
	{
		public CSteamID m_steamIDFriend;
		public string m_rgchConnect;
	}

	/// <summary>A callback registration; no Steam client ever calls it here.</summary>
	public class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		public static Callback<T> Create(DispatchDelegate func) { return new Callback<T>(); }
	}

	public static class Packsize
	{
		public static bool Test() { return true; }
	}

	public static class SteamAPI
	{
		/// <summary>Without a Steam client the game was not started through Steam, so Steam would relaunch it.</summary>
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID) { return true; }

		public static bool Init() { return false; }

		public static void Shutdown() { }

		public static void RunCallbacks() { }
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID() { return new CSteamID(); }
	}

	public static class SteamClient
	{
		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { }
	}

	public static class SteamUserStats
	{
		/// <summary>Without a Steam client no statistics are stored.</summary>
		public static bool StoreStats() { return false; }
	}
}
