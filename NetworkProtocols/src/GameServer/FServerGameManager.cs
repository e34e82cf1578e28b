using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using TangoMeta.Messages;

/// <summary>Where the player stands with server games: none, matchmaking, creating or in a lobby, hosting a friendly game.</summary>
public enum GameServerState { None, NotConnectedToServer = None, Matchmaking, Creating, InLobby, HostingFriendlyGame }

/// <summary>
/// The player's server game: its state (announced on every change), whether it may be cancelled, and the
/// deck committed to it. A game is asked for on a line of its own to the game server (FConfig), which
/// reports the players online until the game has its players; then the match connects through
/// FSimGameConnectionHelper. Update hands on what the line brought.
/// </summary>
public class FServerGameManager
{
	GameServerState mCurrentState;
	readonly ConcurrentQueue<BaseMessage> mIncoming = new ConcurrentQueue<BaseMessage>();
	TcpClient mLine;
	volatile int mLineNumber;
	volatile int mDroppedLine = -1;
	Guid mClientGuid;

	public event Action<GameServerState, GameServerState> CurrentStateChangedEvent;
	public event Action<bool> AllowCancelChangedEvent;
	public event Action CancelCompleteEvent;

	public string CommittedDeckName { get; private set; }
	public bool RestartRequested { get; private set; }
	/// <summary>The players on the game server, as it last said while this player waited for a game.</summary>
	public int PlayersOnline { get; private set; }

	public GameServerState CurrentState
	{
		get { return mCurrentState; }
		private set
		{
			GameServerState oldState = mCurrentState;
			if (oldState == value)
				return;
			bool allowedCancel = AllowCancel;
			mCurrentState = value;
			if (CurrentStateChangedEvent != null)
				CurrentStateChangedEvent(oldState, value);
			if (AllowCancel != allowedCancel && AllowCancelChangedEvent != null)
				AllowCancelChangedEvent(AllowCancel);
		}
	}

	/// <summary>Matchmaking and hosting can be called off; a game being created or in its lobby cannot.</summary>
	public bool AllowCancel { get { return mCurrentState == GameServerState.Matchmaking || mCurrentState == GameServerState.HostingFriendlyGame; } }

	/// <summary>Calls off matchmaking or hosting and tells CancelCompleteEvent's listeners.</summary>
	public void Cancel()
	{
		if (!AllowCancel)
			return;
		CloseLine();
		ClearGame();
		if (CancelCompleteEvent != null)
			CancelCompleteEvent();
	}

	/// <summary>
	/// Commits the deck and asks the game server for a game on the map: hosting one of its own, joining a
	/// listed one (that one by its id, when given), or matchmaking.
	/// </summary>
	public void StartServerGame(string deckName, string mapName, bool host, bool listed, Guid gameGuid = default(Guid))
	{
		CloseLine();
		CommittedDeckName = deckName;
		mClientGuid = Guid.NewGuid();
		FGameServerMessageFindGame request = new FGameServerMessageFindGame
		{
			Kind = host ? FGameServerMessageFindGame.Kinds.Host : listed ? FGameServerMessageFindGame.Kinds.Join : FGameServerMessageFindGame.Kinds.Matchmake,
			ClientGuid = mClientGuid, PlayerName = FApp.PlayerMeta.UserFriendlyName, MapName = mapName, Listed = listed, GameGuid = gameGuid,
		};
		TcpClient line = mLine = new TcpClient();
		int number = mLineNumber;
		Task.Run(() => ServeLine(line, number, request));
		CurrentState = host ? GameServerState.Creating : GameServerState.Matchmaking;
	}

	/// <summary>Each frame: what the line brought; a line lost before the game was found ends the search.</summary>
	public void Update()
	{
		BaseMessage message;
		while (mIncoming.TryDequeue(out message))
		{
			FGameServerMessageFindGameStatus status = message as FGameServerMessageFindGameStatus;
			if (status != null)
			{
				PlayersOnline = status.PlayersOnline;
				if (mCurrentState == GameServerState.Creating)
					CurrentState = GameServerState.InLobby;
			}
			else if (message is FGameServerMessageGameFound)
				ConnectToGame();
		}
		if (mDroppedLine == mLineNumber)
		{
			CloseLine();
			ClearGame();
		}
	}

	/// <summary>The game has its players: the match connects (this player's state becomes InLobby) and the search is over once it has.</summary>
	void ConnectToGame()
	{
		CloseLine();
		FSimGameConnectionHelper helper = FSimGameConnectionHelper.CreateAndConnect(FConfig.GameServerAddress, FConfig.GameServerPort, mClientGuid, new FServerGameClient());
		helper.Connection.ConnectedEvent += response => ClearGame();
		helper.Connection.ConnectionFailedEvent += result => ClearGame();
		CurrentState = GameServerState.InLobby;
	}

	void ClearGame()
	{
		CommittedDeckName = null;
		CurrentState = GameServerState.None;
	}

	/// <summary>Opens the line, sends the request and queues what comes back until the line ends.</summary>
	void ServeLine(TcpClient line, int number, BaseMessage request)
	{
		try
		{
			line.Connect(FConfig.GameServerAddress, FConfig.GameServerPort);
			Stream stream = line.GetStream();
			FSimGameConnection.WriteFrame(stream, request);
			BaseMessage message;
			while ((message = FSimGameConnection.ReadFrame(stream)) != null && number == mLineNumber)
				mIncoming.Enqueue(message);
		}
		catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
		{
		}
		mDroppedLine = number;
	}

	void CloseLine()
	{
		if (mLine != null)
			mLine.Close();
		mLine = null;
		mLineNumber++;
	}

	public void SetHostingFriendlyGame(string deckName)
	{
		CommittedDeckName = deckName;
		CurrentState = GameServerState.HostingFriendlyGame;
	}

	public void ClearHostingFriendlyGame()
	{
		if (mCurrentState != GameServerState.HostingFriendlyGame)
			return;
		ClearGame();
	}

	/// <summary>A session the server could not resume has no server game left.</summary>
	public void HandleSessionStateResult(SessionStateResult result)
	{
		if (!result.CanResume)
			ClearGame();
	}
}
