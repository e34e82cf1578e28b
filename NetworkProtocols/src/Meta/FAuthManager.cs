using System;
using TangoMeta;
using TangoMeta.Messages;

public enum AuthState { None, Authenticating, Authenticated, Provisional, WaitingForUser, Failed }

public enum LogoutOutcome { Success, Failed }

/// <summary>
/// Signs the client in on the meta server. The active sign-in is this device's account (its id from
/// PlayerData) unless an e-mail address is given; it is sent as soon as the server has answered the hello.
/// </summary>
public class FAuthManager
{
	readonly FMetaConnection mConnection;
	readonly string mDeviceId;
	AuthState mState;

	public FAuthManager(FMetaConnection connection, string deviceId)
	{
		mConnection = connection;
		mDeviceId = deviceId;
		ActiveAuth = DeviceAuth(null);
		connection.HaveSocketEvent += AttemptAuth;
		connection.AuthResultEvent += OnAuthResult;
	}

	public event Action<FTangoAuth> AuthenticatedEvent;
	public event Action<AuthState> AuthenticationStateChangedEvent;
	public event Action<LogoutOutcome> LogOutResultEvent;

	public FTangoAuth ActiveAuth { get; private set; }

	public AuthState State
	{
		get { return mState; }
		private set
		{
			if (mState == value)
				return;
			mState = value;
			if (AuthenticationStateChangedEvent != null)
				AuthenticationStateChangedEvent(value);
		}
	}

	/// <summary>Calls back at once when already signed in; AuthenticatedEvent tells of later sign-ins.</summary>
	public void CheckAuthentication(Action<FTangoAuth> callback)
	{
		if (State == AuthState.Authenticated && callback != null)
			callback(ActiveAuth);
	}

	/// <summary>Sends the active sign-in when the server is ready for one; otherwise it goes once the hello is answered.</summary>
	public void AttemptAuth()
	{
		if (SendAuth(false))
			State = AuthState.Authenticating;
	}

	/// <summary>Asks the server how a sign-in with the active credentials would end, without signing in.</summary>
	public void AttemptCanAuth() { SendAuth(true); }

	public void AttemptDeviceAuthNoSerenity(string userName)
	{
		ActiveAuth = DeviceAuth(userName);
		AttemptAuth();
	}

	public void AttemptSerenityAuth(string userName)
	{
		ActiveAuth.Username = userName;
		AttemptAuth();
	}

	public void AddHackMetaEmailAddress(string emailAddress)
	{
		ActiveAuth = new FTangoAuth { AuthSystem = AuthSystem.HackMeta, DeviceId = mDeviceId, HackMetaEmailAddress = emailAddress };
	}

	public void AddSerenityEmailAddress(string emailAddress, string password)
	{
		ActiveAuth = new FTangoAuth { AuthSystem = AuthSystem.AUTH_SERENITY, DeviceId = mDeviceId, SerenityEmail = emailAddress, SerenityPassword = password };
	}

	/// <summary>Asks the server to sign this device out of its account; false when not signed in.</summary>
	public bool LogOut()
	{
		return mConnection.IsLoggedIn && mConnection.SendMessageToServer(new LogOutRequest());
	}

	public void HandleLogOutResult(LogOutResult result)
	{
		if (result.Success)
		{
			ActiveAuth = DeviceAuth(null);
			State = AuthState.None;
		}
		if (LogOutResultEvent != null)
			LogOutResultEvent(result.Success ? LogoutOutcome.Success : LogoutOutcome.Failed);
	}

	bool SendAuth(bool canAuthOnly)
	{
		MetaConnectionState state = mConnection.ConnectionState;
		if (state != MetaConnectionState.HaveSocket && state != MetaConnectionState.SessionFailed && !(canAuthOnly && state == MetaConnectionState.Connected))
			return false;
		return mConnection.SendMessageToServer(new FTangoAuthRequest { Auth = ActiveAuth, CanAuthOnly = canAuthOnly });
	}

	void OnAuthResult(FTangoSession session)
	{
		State = session.Status == eTangoAuthStatus.Success ? AuthState.Authenticated : AuthState.Failed;
		if (State == AuthState.Authenticated && AuthenticatedEvent != null)
			AuthenticatedEvent(ActiveAuth);
	}

	FTangoAuth DeviceAuth(string userName)
	{
		return new FTangoAuth { AuthSystem = AuthSystem.AUTH_ANONYMOUS, DeviceId = mDeviceId, Username = userName };
	}
}
