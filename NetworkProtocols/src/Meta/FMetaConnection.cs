using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using NetworkProtocols;
using TangoMeta;
using TangoMeta.Messages;

public enum MetaConnectionState { Disconnected, Connecting, HaveSocket, Connected, SessionFailed, SessionInvalidated }

/// <summary>Where the client's meta state stands: waiting, online, away (resumable), out of sync...</summary>
public enum ConnectivityStatus { None, AwaitingInitialConnection, AwaitingReconnection, Resuming, Online, Offline, Away, OutOfSync }

/// <summary>
/// The client side of the meta server: a WebSocket to FConfig.MetaServerURL. Connect opens it and says hello
/// with the build; the server's answer (HaveSocket) lets FAuthManager sign in, and the session the server
/// gives makes the connection Connected. Messages are read on a background task and handed out on the main
/// thread in Update: batch and session-state results to FMetaManagerClient, NetworkProtocols messages to the
/// managers' OnBotNetMessage. A lost connection is tried again every few seconds until given up.
/// </summary>
public class FMetaConnection
{
	/// <summary>The server closes with this plus a TangoCloseStatusCode.</summary>
	public const int cCloseCodeBase = 4000;
	const double cReconnectDelaySeconds = 3;

	/// <summary>A message read off a socket, or (Message null) the socket's end with its close code.</summary>
	class Incoming
	{
		public int Socket;
		public BaseMessage Message;
		public int CloseCode;
	}

	readonly string mURL;
	readonly ConcurrentQueue<Incoming> mIncoming = new ConcurrentQueue<Incoming>();
	ClientWebSocket mSocket;
	Task mConnectTask;
	Task mSendChain = Task.CompletedTask;
	int mSocketCount;
	FTangoSession mSession;
	ServerCapabilities mCapabilities;
	DateTime mDisconnectedUtc = DateTime.UtcNow;
	DateTime mReconnectUtc = DateTime.MaxValue;
	bool mGivenUp;
	event Action<FNicknameResultData> mNicknameResultEvent;

	public FMetaConnection(string url) { mURL = url; }

	public event Action<FTangoSession> ConnectedEvent;
	public event Action ConnectionFailedEvent;
	public event Action DisconnectedEvent;
	/// <summary>The connection dropped without Disconnect being called.</summary>
	public event Action LostConnectionEvent;
	/// <summary>The server answered the hello: the client may sign in.</summary>
	public event Action HaveSocketEvent;
	/// <summary>Every sign-in answer (not the can-auth ones), before the connection acts on it.</summary>
	public event Action<FTangoSession> AuthResultEvent;
	public event Action<FTangoSession> CanAuthResultEvent;

	public MetaConnectionState ConnectionState { get; private set; }
	/// <summary>The server refused for good (another build, or the session was taken over): no retries.</summary>
	public bool IsPermanentlyRefused { get; private set; }
	public string RouterServerString { get; private set; }
	public bool IsConnecting { get { return ConnectionState == MetaConnectionState.Connecting || ConnectionState == MetaConnectionState.HaveSocket; } }
	public bool IsLoggedIn { get { return ConnectionState == MetaConnectionState.Connected; } }
	public bool IsEmbedded { get { return this is FMetaConnectionEmbedded; } }
	/// <summary>The account is registered (signs in with an e-mail address, not only a device): the profile's mark.</summary>
	public bool IsRegistered { get { return FApp.PlayerMeta != null && FApp.PlayerMeta.IsRegistered; } }
	public bool AllowRestrictedMetaCommands { get { return (mCapabilities & ServerCapabilities.RestrictedMetaCommands) != 0; } }
	public bool AllowGameServerCheats { get { return (mCapabilities & ServerCapabilities.GameServerCheats) != 0; } }
	public bool SupportsBotNetMessages { get { return (mCapabilities & ServerCapabilities.BotNetMessages) != 0; } }
	public bool SupportsHackMetaGameList { get { return (mCapabilities & ServerCapabilities.HackMetaGameList) != 0; } }

	public ulong GetAccountId() { return mSession != null ? mSession.AccountId : 0; }

	public AuthSystem GetSessionAuthSystem() { return mSession != null ? mSession.SessionAuthSystem : AuthSystem.None; }

	public TimeSpan HaveBeenDisconnectedFor()
	{
		return ConnectionState == MetaConnectionState.Connected ? TimeSpan.Zero : DateTime.UtcNow - mDisconnectedUtc;
	}

	/// <summary>Opens the socket unless one is open or opening; clearGivenUp lets a given-up or refused connection try again.</summary>
	public void Connect(bool clearGivenUp = false)
	{
		if (clearGivenUp)
			mGivenUp = IsPermanentlyRefused = false;
		if (mSocket != null || IsPermanentlyRefused)
			return;
		mReconnectUtc = DateTime.MaxValue;
		mSocket = new ClientWebSocket();
		mSocketCount++;
		ConnectionState = MetaConnectionState.Connecting;
		FCoreUtil.Log("FMetaConnection: connecting to {0}", mURL);
		mConnectTask = mSocket.ConnectAsync(new Uri(mURL), CancellationToken.None);
		if (FApp.MetaManager != null)
			FApp.MetaManager.OnConnecting();
	}

	/// <summary>Closes the connection; it is not tried again until Connect is called.</summary>
	public void Disconnect()
	{
		if (mSocket == null)
			return;
		mReconnectUtc = DateTime.MaxValue;
		CloseSocket();
		Lost(false);
	}

	/// <summary>Stops trying to reconnect, until Connect(true).</summary>
	public void GiveUpConnecting()
	{
		if (mGivenUp)
			return;
		mGivenUp = true;
		mReconnectUtc = DateTime.MaxValue;
		if (FApp.MetaManager != null)
			FApp.MetaManager.OnGivenUpConnecting();
	}

	/// <summary>Sends the message if the socket is open (signed in or not); false if it is not.</summary>
	public bool SendMessageToServer(BaseMessage message)
	{
		ClientWebSocket socket = mSocket;
		if (socket == null || socket.State != WebSocketState.Open)
			return false;
		byte[] data = message.ToByteArray();
		mSendChain = mSendChain.ContinueWith(t => socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, true, CancellationToken.None)).Unwrap();
		return true;
	}

	/// <summary>Sends a NetworkProtocols message in a BotNetMessageCarrier; only when signed in.</summary>
	public bool SendMessageToServer(BotNetMessage message)
	{
		return IsLoggedIn && SendMessageToServer(new BotNetMessageCarrier(message));
	}

	/// <summary>Whether a NetworkProtocols message can go now; requireOnline also waits for the meta state to be online.</summary>
	public bool CanSendMessage(bool requireOnline = false)
	{
		return IsLoggedIn && SupportsBotNetMessages && (!requireOnline || FMetaManagerClient.ConnectivityStatus == ConnectivityStatus.Online);
	}

	public void SendSetNickname(string nickname) { SendMessageToServer(new SetNicknameRequest { Nickname = nickname }); }

	public void AddNicknameResultEvent(Action<FNicknameResultData> handler)
	{
		mNicknameResultEvent -= handler;
		mNicknameResultEvent += handler;
	}

	public void RemoveNicknameResultEvent(Action<FNicknameResultData> handler) { mNicknameResultEvent -= handler; }

	/// <summary>Messages the server queued for this client (in an Init or session-state result), handled as if just read.</summary>
	public void HandleAckedMessages(IEnumerable<BaseMessage> messages)
	{
		if (messages == null)
			return;
		foreach (BaseMessage message in messages)
			Dispatch(message);
	}

	/// <summary>Each frame: finishes an opening socket, hands out what was read, and reconnects when due.</summary>
	public void Update()
	{
		if (mConnectTask != null && mConnectTask.IsCompleted)
		{
			Task task = mConnectTask;
			mConnectTask = null;
			if (task.IsFaulted || task.IsCanceled)
			{
				FCoreUtil.Log("FMetaConnection: could not connect: {0}", task.Exception != null ? task.Exception.GetBaseException().Message : "canceled");
				CloseSocket();
				Lost(true);
			}
			else
			{
				ClientWebSocket socket = mSocket;
				int socketNumber = mSocketCount;
				Task.Run(() => ReceiveLoop(socket, socketNumber));
				SendMessageToServer(new FServerHello { ClientVersion = TangoSim.FSim.EffectiveBuildNumber });
			}
		}
		Incoming incoming;
		while (mIncoming.TryDequeue(out incoming))
		{
			if (incoming.Socket != mSocketCount || mSocket == null)
				continue;
			if (incoming.Message != null)
				Dispatch(incoming.Message);
			else
				HandleClose(incoming.CloseCode);
		}
		if (mSocket == null && !mGivenUp && DateTime.UtcNow >= mReconnectUtc)
			Connect();
	}

	async Task ReceiveLoop(ClientWebSocket socket, int socketNumber)
	{
		byte[] buffer = new byte[16384];
		MemoryStream data = new MemoryStream();
		try
		{
			while (true)
			{
				WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
				if (result.MessageType == WebSocketMessageType.Close)
					break;
				data.Write(buffer, 0, result.Count);
				if (!result.EndOfMessage)
					continue;
				BaseMessage message = BaseMessage.BinRead(data.ToArray());
				data.SetLength(0);
				if (message != null)
					mIncoming.Enqueue(new Incoming { Socket = socketNumber, Message = message });
			}
		}
		catch (Exception)
		{
		}
		mIncoming.Enqueue(new Incoming { Socket = socketNumber, CloseCode = socket.CloseStatus.HasValue ? (int)socket.CloseStatus.Value : 0 });
	}

	void Dispatch(BaseMessage message)
	{
		FServerHelloAck helloAck = message as FServerHelloAck;
		FTangoAuthResult authResult = message as FTangoAuthResult;
		BotNetMessageCarrier carrier = message as BotNetMessageCarrier;
		if (helloAck != null)
		{
			mCapabilities = helloAck.Capabilities;
			RouterServerString = helloAck.ServerString;
			ConnectionState = MetaConnectionState.HaveSocket;
			if (HaveSocketEvent != null)
				HaveSocketEvent();
		}
		else if (authResult != null && authResult.CanAuthOnly)
		{
			if (CanAuthResultEvent != null)
				CanAuthResultEvent(authResult.Session);
		}
		else if (authResult != null)
			HandleSession(authResult.Session);
		else if (message is MetaBatchResultMessage)
			FApp.MetaManager.OnBatchResult(message);
		else if (message is SessionStateResult)
			FApp.MetaManager.OnSessionStateResult(message);
		else if (message is NicknameResult)
		{
			if (mNicknameResultEvent != null)
				mNicknameResultEvent(((NicknameResult)message).Result);
		}
		else if (message is LogOutResult)
			FApp.AuthManager.HandleLogOutResult((LogOutResult)message);
		else if (message is RouterNotice)
			FApp.RouterManager.HandleRouterNotice((RouterNotice)message);
		else if (carrier != null)
			DeliverBotNetMessage(carrier.GetMessage());
		else
			FCoreUtil.Warning("FMetaConnection: nothing handles {0}", message);
	}

	void HandleSession(FTangoSession session)
	{
		if (AuthResultEvent != null)
			AuthResultEvent(session);
		if (session.Status != eTangoAuthStatus.Success)
		{
			ConnectionState = MetaConnectionState.SessionFailed;
			FApp.MetaManager.OnConnectionFailed();
			if (ConnectionFailedEvent != null)
				ConnectionFailedEvent();
			return;
		}
		mSession = session;
		ConnectionState = MetaConnectionState.Connected;
		FApp.MetaManager.OnConnected(session);
		if (ConnectedEvent != null)
			ConnectedEvent(session);
	}

	/// <summary>Offers the message to each manager in turn until one takes it.</summary>
	void DeliverBotNetMessage(BotNetMessage message)
	{
		if (message == null)
			return;
		if (!FApp.GuildManager.OnBotNetMessage(message) && !FApp.ChatManager.OnBotNetMessage(message)
			&& !FApp.SocialManager.OnBotNetMessage(message) && !FApp.LeaderboardManager.OnBotNetMessage(message) && !FApp.SeasonManager.OnBotNetMessage(message))
			FCoreUtil.Warning("FMetaConnection: no manager takes {0}", message.GetType().Name);
	}

	void HandleClose(int closeCode)
	{
		CloseSocket();
		TangoCloseStatusCode tangoCode = (TangoCloseStatusCode)(closeCode - cCloseCodeBase);
		if (tangoCode == TangoCloseStatusCode.BuildMismatch || tangoCode == TangoCloseStatusCode.SessionInvalidated)
		{
			IsPermanentlyRefused = true;
			bool mismatch = tangoCode == TangoCloseStatusCode.BuildMismatch;
			FCoreUtil.Log("FMetaConnection: the server refused the connection: {0}", tangoCode);
			ConnectionState = mismatch ? MetaConnectionState.Disconnected : MetaConnectionState.SessionInvalidated;
			mDisconnectedUtc = DateTime.UtcNow;
			if (mismatch)
				FApp.MetaManager.OnBuildMismatch();
			else
				FApp.MetaManager.OnSessionInvalidated();
			if (DisconnectedEvent != null)
				DisconnectedEvent();
			return;
		}
		Lost(true);
	}

	/// <summary>The socket is gone: a failed opening reports a failure, an open connection a disconnect. Unexpected: try again soon.</summary>
	void Lost(bool unexpected)
	{
		MetaConnectionState previous = ConnectionState;
		ConnectionState = MetaConnectionState.Disconnected;
		if (unexpected)
			mReconnectUtc = DateTime.UtcNow.AddSeconds(cReconnectDelaySeconds);
		if (previous == MetaConnectionState.Connecting)
		{
			FApp.MetaManager.OnConnectionFailed();
			if (ConnectionFailedEvent != null)
				ConnectionFailedEvent();
			return;
		}
		if (previous == MetaConnectionState.Connected)
			mDisconnectedUtc = DateTime.UtcNow;
		FApp.MetaManager.OnDisconnected();
		if (unexpected && LostConnectionEvent != null)
			LostConnectionEvent();
		if (DisconnectedEvent != null)
			DisconnectedEvent();
	}

	void CloseSocket()
	{
		ClientWebSocket socket = mSocket;
		mSocket = null;
		mConnectTask = null;
		mSocketCount++;
		if (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived)
			socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).ContinueWith(t => socket.Dispose());
		else
			socket.Abort();
	}
}

/// <summary>
/// A connection to a meta server run inside the client rather than over a socket. This build always talks to
/// a meta server over a socket, so nothing creates one; the pages only ask whether the connection is one.
/// </summary>
public class FMetaConnectionEmbedded : FMetaConnection
{
	FMetaConnectionEmbedded() : base(null) { }
}
