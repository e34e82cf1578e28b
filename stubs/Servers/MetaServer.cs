// Stand-in for the game's meta server (FMetaConnection's far end): WebSocket connections on 127.0.0.1 at a
// port from a setting (TANGO_META_PORT). Each message goes to the project's own FTangoProtocolHandler (the
// hello and its build check, then dispatch). It signs accounts in (device accounts; e-mail through
// HackEmailAuthHandler, or linked to the signed-in account that checked the address first), gives each nickname
// its "#n" (n the account number), keeps each account's profile and statistics in memory (MetaAccountStore), runs each
// command of a batch with a server-side FMetaManager on that profile and answers with the results in
// order, answers session-state requests and pushes ranked-season rollovers (Seasons.cs); its platform data and
// router notice come from settings (PlatformSettings). NetworkProtocols requests (friends, Facebook link, social
// rewards, guilds, chat) go to the stores beside it (SocialStore, GuildStore, ChatRooms), which push updates to
// signed-in accounts. Restricted (cheat) commands are allowed only when the
// setting TANGO_SERVER_CHEATS is 1 or a test turns AllowRestrictedMetaCommands on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using NetworkProtocols;
using TangoMeta;
using TangoMeta.Messages;

namespace TangoServers
{
	/// <summary>The meta server's accounts: the sign-in links (device ids, e-mail addresses), profiles and statistics.</summary>
	public class MetaAccountStore : ITangoMetaDatabase
	{
		public class Account
		{
			public FTangoAccount Info;
			public FPlayerMeta PlayerMeta;
			public IPlayerStats PlayerStats;
			public readonly List<string> DeviceIds = new List<string>();
			public int LastBatchId = -1;
			public MetaBatchResultMessage LastBatchResult;
			public string LastBatchDeviceId;
		}

		readonly List<Account> mAccounts = new List<Account>();

		/// <summary>E-mail addresses a signed-in account checked before linking (its page keeps the progress): an e-mail sign-in with one links it to that account.</summary>
		public readonly Dictionary<string, Account> LinksAsked = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);

		/// <summary>The accounts' friends, guilds and chat rooms, made with the first server to use the store.</summary>
		public SocialStore Social;
		public GuildStore Guilds;
		public ChatRooms Chat;

		public Account Get(ulong accountId) { return mAccounts.FirstOrDefault(a => a.Info.AccountId == accountId); }

		public Account GetByDeviceId(string deviceId) { return mAccounts.FirstOrDefault(a => a.DeviceIds.Contains(deviceId)); }

		public FTangoAccount LookupAccountByHackEmailAddress(string emailAddress)
		{
			Account account = mAccounts.FirstOrDefault(a => string.Equals(a.Info.HackEmailAddress, emailAddress, StringComparison.OrdinalIgnoreCase));
			return account != null ? account.Info : null;
		}

		public FTangoAccount CreateAccount(string username, bool isSerenityAccount, out FNicknameResultData nicknameResultData)
		{
			Account account = new Account { Info = new FTangoAccount { AccountId = (ulong)mAccounts.Count + 1, Username = username } };
			mAccounts.Add(account);
			nicknameResultData = new FNicknameResultData { SuggestedName = username == null ? null : username + "#" + account.Info.AccountId };
			return account.Info;
		}

		public Account LookupAccountByUsername(string username, Account except)
		{
			return mAccounts.FirstOrDefault(a => a != except && string.Equals(a.Info.Username, username, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>The device signs in to this account from now on.</summary>
		public void LinkDevice(Account account, string deviceId)
		{
			foreach (Account other in mAccounts)
				other.DeviceIds.Remove(deviceId);
			account.DeviceIds.Add(deviceId);
		}

		public bool LinkHackEmailAddressToAccount(FTangoAccount account, string emailAddress)
		{
			if (LookupAccountByHackEmailAddress(emailAddress) != null)
				return false;
			account.HackEmailAddress = emailAddress;
			return true;
		}
	}

	/// <summary>Signs a device in to the account it is linked to, making a new account (with no name yet) for a new device.</summary>
	public class DeviceAuthHandler : IAuthHandler
	{
		readonly MetaAccountStore mStore;

		public DeviceAuthHandler(MetaAccountStore store) { mStore = store; }

		public void CheckForAuthLockAndStatusMessage(out bool isAuthLock, out bool hasStatusMessage, out string message)
		{
			isAuthLock = hasStatusMessage = false;
			message = "";
		}

		public FTangoSession Handle(FTangoAuth auth)
		{
			FTangoSession session = new FTangoSession { SessionAuthSystem = AuthSystem.AUTH_ANONYMOUS };
			if (string.IsNullOrEmpty(auth.DeviceId))
			{
				session.Status = eTangoAuthStatus.TANGO_AUTH_ERROR_BAD_CREDENTIALS;
				return session;
			}
			MetaAccountStore.Account account = mStore.GetByDeviceId(auth.DeviceId);
			if (account == null)
			{
				FNicknameResultData nicknameResultData;
				account = mStore.Get(mStore.CreateAccount(auth.Username, false, out nicknameResultData).AccountId);
				mStore.LinkDevice(account, auth.DeviceId);
				session.NicknameResultData = nicknameResultData;
			}
			session.AccountId = account.Info.AccountId;
			session.Status = eTangoAuthStatus.Success;
			return session;
		}

		public FTangoSession CreateSerenityAccount(FTangoAuth auth) { return null; }

		public FTangoSession CanAuth(FTangoAuth auth) { return null; }
	}

	public class MetaServer : IDisposable
	{
		readonly HttpListener mListener = new HttpListener();
		readonly List<Connection> mConnections = new List<Connection>();

		/// <summary>Starts on 127.0.0.1 at the port (FConfig.MetaServerPort when 0), keeping its accounts in the store (new when null).</summary>
		public MetaServer(int port = 0, MetaAccountStore store = null)
		{
			Port = port != 0 ? port : FConfig.MetaServerPort;
			Store = store ?? new MetaAccountStore();
			AllowRestrictedMetaCommands = FConfig.Setting("TANGO_SERVER_CHEATS", "0") == "1";
			if (FMeta.PlayerLevelManager == null)
				FMeta.Load();
			PlatformSettings.AddGameCodes(PlatformManager);
			RouterNotice = PlatformSettings.RouterNotice();
			if (Store.Social == null)
			{
				Store.Social = new SocialStore();
				Store.Guilds = new GuildStore();
				Store.Chat = new ChatRooms();
			}
			foreach (BotNetStore part in new BotNetStore[] { Social, Guilds, Chat })
				part.Attach(this);
			BotNetMessageHandler = (accountId, message) =>
			{
				if (!Social.Handle(accountId, message) && !Guilds.Handle(accountId, message) && !Chat.Handle(accountId, message))
					FCoreUtil.Warning("Meta server: nothing handles {0}", message.GetType().Name);
			};
			mListener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
			mListener.Start();
			Task.Run(AcceptLoop);
			FCoreUtil.Log("Meta server listening on ws://127.0.0.1:{0}/", Port);
		}

		public int Port { get; private set; }
		public MetaAccountStore Store { get; private set; }
		public FServerPlatformManager PlatformManager { get; } = new FServerPlatformManager();
		public bool AllowRestrictedMetaCommands { get; set; }
		/// <summary>The router's notice each client gets after its hello; none when null.</summary>
		public RouterNotice RouterNotice { get; set; }

		/// <summary>The ranked seasons: the rollover pushes due after an account's batches.</summary>
		public SeasonRollovers Seasons { get; } = new SeasonRollovers();

		public SocialStore Social { get { return Store.Social; } }
		public GuildStore Guilds { get { return Store.Guilds; } }
		public ChatRooms Chat { get { return Store.Chat; } }

		/// <summary>Where NetworkProtocols requests (friends, guilds, chat...) go, with the sender's account.</summary>
		public Action<ulong, BotNetMessage> BotNetMessageHandler { get; set; }

		/// <summary>An account signed in or one of its connections ended (under the store's lock): the account and whether it is still online.</summary>
		public event Action<ulong, bool> PresenceChanged;

		/// <summary>A batch ran on the account's profile (under the store's lock).</summary>
		public event Action<ulong> BatchRun;

		public bool IsOnline(ulong accountId) { return ConnectionsOf(accountId).Count > 0; }

		/// <summary>Pushes the message to the account's signed-in connections (none when it is offline).</summary>
		public void SendToAccount(ulong accountId, BotNetMessage message)
		{
			foreach (Connection connection in ConnectionsOf(accountId))
				connection.Push(message);
		}

		/// <summary>The account's signed-in connections that are still open.</summary>
		List<Connection> ConnectionsOf(ulong accountId)
		{
			lock (mConnections)
				return mConnections.Where(c => c.Account != null && c.Account.Info.AccountId == accountId && c.Socket.State == WebSocketState.Open).ToList();
		}

		/// <summary>Stops listening and drops every connection; the store keeps the accounts.</summary>
		public void Dispose()
		{
			mListener.Close();
			lock (mConnections)
				foreach (Connection connection in mConnections.ToArray())
					connection.Socket.Abort();
		}

		async Task AcceptLoop()
		{
			while (mListener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await mListener.GetContextAsync();
				}
				catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
				{
					return;
				}
				if (!context.Request.IsWebSocketRequest)
				{
					context.Response.StatusCode = 400;
					context.Response.Close();
					continue;
				}
				WebSocket socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
				Connection connection = new Connection(this, socket);
				lock (mConnections)
					mConnections.Add(connection);
				_ = Task.Run(async () =>
				{
					await connection.Serve();
					lock (mConnections)
						mConnections.Remove(connection);
					if (connection.Account != null && PresenceChanged != null)
						lock (Store)
							PresenceChanged(connection.Account.Info.AccountId, IsOnline(connection.Account.Info.AccountId));
				});
			}
		}

		/// <summary>Another connection signed in to the account: the older ones are told their session is gone.</summary>
		void InvalidateOtherSessions(Connection current)
		{
			lock (mConnections)
				foreach (Connection connection in mConnections)
					if (connection != current && connection.Account == current.Account)
						connection.Close(TangoCloseStatusCode.SessionInvalidated, "signed in elsewhere");
		}

		/// <summary>One client: its protocol handler, and once signed in its session and account.</summary>
		class Connection
		{
			readonly MetaServer mServer;
			readonly FTangoProtocolHandler mHandler = new FTangoProtocolHandler();
			readonly SemaphoreSlim mSendLock = new SemaphoreSlim(1);
			bool mHelloDone;
			FTangoSession mSession;
			string mDeviceId;
			bool mResumed;

			public Connection(MetaServer server, WebSocket socket)
			{
				mServer = server;
				Socket = socket;
				mHandler.ConnectionId = Guid.NewGuid().ToString("N");
				mHandler.AuthSupported = AuthSystem.AUTH_ANONYMOUS | AuthSystem.HackMeta;
				mHandler.Capabilities = ServerCapabilities.BotNetMessages | (server.AllowRestrictedMetaCommands ? ServerCapabilities.RestrictedMetaCommands | ServerCapabilities.GameServerCheats : 0);
				mHandler.ServerString = "127.0.0.1:" + server.Port;
				mHandler.SendMessageEvent += Send;
				mHandler.CloseConnectionRequestedEvent += (connectionId, machineId, closeCode, tangoCode, log) => Close(tangoCode, log);
				mHandler.RegisterUnauthenticatedClientMessageHandler(typeof(FTangoAuthRequest), (connectionId, message) => HandleAuth((FTangoAuthRequest)message));
				mHandler.RegisterAuthenticatedClientMessageHandler(typeof(MetaBatchMessage), (token, message) => HandleBatch((MetaBatchMessage)message));
				mHandler.RegisterAuthenticatedClientMessageHandler(typeof(SessionStateRequest), (token, message) => HandleSessionState(token, (SessionStateRequest)message));
				mHandler.RegisterAuthenticatedClientMessageHandler(typeof(FTangoAuthRequest), (token, message) => HandleAuth((FTangoAuthRequest)message));
				mHandler.RegisterAuthenticatedClientMessageHandler(typeof(SetNicknameRequest), (token, message) => HandleSetNickname((SetNicknameRequest)message));
				mHandler.RegisterAuthenticatedClientMessageHandler(typeof(LogOutRequest), (token, message) => HandleLogOut(token));
				mHandler.RegisterAuthenticatedClientMessageHandler(typeof(BotNetMessageCarrier), (token, message) => HandleBotNetMessage((BotNetMessageCarrier)message));
			}

			public WebSocket Socket { get; private set; }
			public MetaAccountStore.Account Account { get; private set; }

			public async Task Serve()
			{
				byte[] buffer = new byte[16384];
				MemoryStream data = new MemoryStream();
				try
				{
					while (Socket.State == WebSocketState.Open)
					{
						WebSocketReceiveResult result = await Socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
						if (result.MessageType == WebSocketMessageType.Close)
							break;
						data.Write(buffer, 0, result.Count);
						if (!result.EndOfMessage)
							continue;
						byte[] message = data.ToArray();
						data.SetLength(0);
						lock (mServer.Store)
							Handle(message);
					}
				}
				catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException)
				{
				}
				if (mSession != null)
				{
					lock (mServer.Store)
						if (Account.PlayerMeta != null)
							Account.PlayerMeta.Save(overrideCommandProtection: true);
					mHandler.FirePlayerDisconnectedEvent(mSession.SessionToken);
				}
			}

			void Handle(byte[] data)
			{
				if (!mHelloDone)
				{
					TangoCloseStatusCode closeCode;
					string detail, log;
					FServerHelloAck ack = mHandler.HandleHelloCookie(BaseMessage.BinRead(data) as FServerHello, out closeCode, out detail, out log);
					if (ack == null)
					{
						mHandler.RequestCloseConnection(mHandler.ConnectionId, 0, (ushort)(FMetaConnection.cCloseCodeBase + (int)closeCode), closeCode, log);
						return;
					}
					mHelloDone = true;
					mHandler.SendMessageToClient(ack);
					if (mServer.RouterNotice != null)
						mHandler.SendMessageToClient(mServer.RouterNotice);
				}
				else if (mSession == null)
					mHandler.HandleMessageFromUnauthenticatedClient(mHandler.ConnectionId, data);
				else
					mHandler.HandleMessageFromAuthenticatedClient(mSession.SessionToken, data);
			}

			/// <summary>Signs in (device or e-mail; there is no account service here, so its e-mail sign-in uses the same handler), or only says how that would end.</summary>
			void HandleAuth(FTangoAuthRequest request)
			{
				FTangoAuth auth = request.Auth;
				string email = (auth.AuthSystem & AuthSystem.Serenity) != 0 ? auth.SerenityEmail : auth.HackMetaEmailAddress;
				FTangoSession session;
				if (request.CanAuthOnly)
				{
					FTangoAccount linked = string.IsNullOrEmpty(email) ? null : mServer.Store.LookupAccountByHackEmailAddress(email);
					bool elsewhere = linked != null && (Account == null || linked.AccountId != Account.Info.AccountId);
					session = new FTangoSession { Status = elsewhere ? eTangoAuthStatus.TANGO_AUTH_ALREADY_LINKED : eTangoAuthStatus.Success, AccountId = linked != null ? linked.AccountId : 0 };
					if (linked == null && Account != null && !string.IsNullOrEmpty(email))
						mServer.Store.LinksAsked[email] = Account;
				}
				else if (auth.AuthSystem == AuthSystem.AUTH_ANONYMOUS)
					session = new DeviceAuthHandler(mServer.Store).Handle(auth);
				else if (!string.IsNullOrEmpty(email))
				{
					auth.HackMetaEmailAddress = email;
					MetaAccountStore.Account asking;
					if (mServer.Store.LinksAsked.TryGetValue(email, out asking) && mServer.Store.LinkHackEmailAddressToAccount(asking.Info, email))
						session = new FTangoSession { Status = eTangoAuthStatus.Success, AccountId = asking.Info.AccountId, SessionAuthSystem = AuthSystem.HackMeta };
					else
						session = new HackEmailAuthHandler(mServer.Store).Handle(auth);
				}
				else
					session = new FTangoSession { Status = eTangoAuthStatus.TANGO_AUTH_ERROR_BAD_CREDENTIALS };
				session.ConnectionId = mHandler.ConnectionId;
				if (!request.CanAuthOnly && session.Status == eTangoAuthStatus.Success)
				{
					session.SessionToken = FTangoSession.GenerateToken();
					mSession = session;
					Account = mServer.Store.Get(session.AccountId);
					mDeviceId = auth.DeviceId;
					mResumed = false;
					if (!string.IsNullOrEmpty(mDeviceId))
						mServer.Store.LinkDevice(Account, mDeviceId);
					mServer.InvalidateOtherSessions(this);
					mHandler.FirePlayerConnectedEvent(session.SessionToken);
				}
				mHandler.SendMessageToClient(new FTangoAuthResult { Session = session, CanAuthOnly = request.CanAuthOnly });
				if (mSession != null && mServer.PresenceChanged != null)
					mServer.PresenceChanged(Account.Info.AccountId, true);
			}

			/// <summary>Runs the batch's commands in order on the account's profile; a batch a resumed session sends again gets its first answer.</summary>
			void HandleBatch(MetaBatchMessage message)
			{
				FMetaCommandBatch batch = message.Batch;
				if (!mResumed || batch.Id != Account.LastBatchId || Account.LastBatchResult == null)
				{
					FMetaManager manager = new FMetaManager(Account.PlayerMeta, Account.PlayerStats, mSession, mServer.PlatformManager, mServer.Store);
					FMetaCommandBatchResult result = new FMetaCommandBatchResult { BatchId = batch.Id, CommandResults = new List<FMetaCommandResult>() };
					try
					{
						foreach (FMetaCommand command in batch.Commands)
						{
							command.SetMetaManager(manager);
							result.CommandResults.Add(command is IMetaCommandRestricted && !mServer.AllowRestrictedMetaCommands
								? new FMetaCommandResult(FMetaCommandValidity.RestrictedCommand, "This server does not allow restricted commands")
								: command.Execute());
						}
					}
					catch (Exception e)
					{
						FCoreUtil.Error("Batch {0} failed: {1}", batch.Id, e);
						result.Error = e.Message;
					}
					Account.PlayerMeta = manager.GetPlayerMeta();
					if (manager.GetStatsManager() != null)
						Account.PlayerStats = manager.GetStatsManager().PlayerStatsReadable;
					Account.LastBatchId = batch.Id;
					Account.LastBatchResult = new MetaBatchResultMessage { BatchResult = result };
					Account.LastBatchDeviceId = mDeviceId;
					if (mServer.BatchRun != null)
						mServer.BatchRun(Account.Info.AccountId);
				}
				mHandler.SendMessageToClient(Account.LastBatchResult);
				foreach (BotNetMessage push in mServer.Seasons.AfterBatch(Account, batch))
					mHandler.SendMessageToClient(new BotNetMessageCarrier(push));
			}

			/// <summary>A session resumes when the account's profile is here; the answer to a batch the device missed comes queued.</summary>
			void HandleSessionState(ulong token, SessionStateRequest request)
			{
				SessionStateResult result = new SessionStateResult { CanResume = Account.PlayerMeta != null, QueuedMessages = new List<BaseMessage>() };
				mResumed = Account.LastBatchDeviceId == mDeviceId;
				if (mResumed && Account.LastBatchResult != null && Account.LastBatchId > request.LastSuccessfulBatchId)
					result.QueuedMessages.Add(Account.LastBatchResult);
				mHandler.FirePopulateSessionStateResultEvent(token, result);
				mHandler.SendMessageToClient(result);
			}

			void HandleSetNickname(SetNicknameRequest request)
			{
				string reason;
				FNicknameResultData result = new FNicknameResultData { SuggestedName = request.Nickname, Status = NicknameResultStatus.Success };
				if (!FPlayerMeta.IsValidUsername(request.Nickname, out reason))
					result.Status = NicknameResultStatus.NameRestricted;
				else if (mServer.Store.LookupAccountByUsername(request.Nickname, Account) != null)
					result.Status = NicknameResultStatus.NameTaken;
				else
				{
					Account.Info.Username = request.Nickname;
					result.SuggestedName += "#" + Account.Info.AccountId;
					if (Account.PlayerMeta != null)
						Account.PlayerMeta.UserName = result.SuggestedName;
				}
				mHandler.SendMessageToClient(new NicknameResult { Result = result });
			}

			/// <summary>Unlinks the signed-in device from the account: it signs in to a new account next time.</summary>
			void HandleLogOut(ulong token)
			{
				Account.DeviceIds.Remove(mDeviceId);
				mHandler.FireDeviceIdUnlinkedEvent(Account.Info.AccountId, token, mDeviceId);
				mHandler.SendMessageToClient(new LogOutResult { Success = true });
			}

			void HandleBotNetMessage(BotNetMessageCarrier carrier)
			{
				BotNetMessage message = carrier.GetMessage();
				if (message != null && mServer.BotNetMessageHandler != null)
					mServer.BotNetMessageHandler(Account.Info.AccountId, message);
				else
					FCoreUtil.Warning("Meta server: nothing handles {0}", message != null ? message.GetType().Name : "an unknown bot-net message");
			}

			public void Push(BotNetMessage message) { mHandler.SendMessageToClient(new BotNetMessageCarrier(message)); }

			void Send(byte[] data)
			{
				mSendLock.Wait();
				try
				{
					Socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
				}
				catch (AggregateException)
				{
				}
				finally
				{
					mSendLock.Release();
				}
			}

			public void Close(TangoCloseStatusCode code, string reason)
			{
				FCoreUtil.Log("Meta server: closing connection {0}: {1} {2}", mHandler.ConnectionId, code, reason);
				Socket.CloseAsync((WebSocketCloseStatus)(FMetaConnection.cCloseCodeBase + (int)code), code.ToString(), CancellationToken.None);
			}
		}
	}
}
