using System;
using TangoMeta.Messages;

/// <summary>Where the player stands with server games: none, matchmaking, creating or in a lobby, hosting a friendly game.</summary>
public enum GameServerState { None, NotConnectedToServer = None, Matchmaking, Creating, InLobby, HostingFriendlyGame }

/// <summary>
/// The player's server game: its state (announced on every change), whether it may be cancelled, and the
/// deck committed to it.
/// </summary>
public class FServerGameManager
{
	GameServerState mCurrentState;

	public event Action<GameServerState, GameServerState> CurrentStateChangedEvent;
	public event Action<bool> AllowCancelChangedEvent;
	public event Action CancelCompleteEvent;

	public string CommittedDeckName { get; private set; }
	public bool RestartRequested { get; private set; }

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
		CommittedDeckName = null;
		CurrentState = GameServerState.None;
		if (CancelCompleteEvent != null)
			CancelCompleteEvent();
	}

	/// <summary>Commits the deck and starts a server game: hosting one of its own, or matchmaking.</summary>
	public void StartServerGame(string deckName, string mapName, bool host, bool listed)
	{
		CommittedDeckName = deckName;
		CurrentState = host ? GameServerState.Creating : GameServerState.Matchmaking;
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
		CommittedDeckName = null;
		CurrentState = GameServerState.None;
	}

	/// <summary>A session the server could not resume has no server game left.</summary>
	public void HandleSessionStateResult(SessionStateResult result)
	{
		if (!result.CanResume)
		{
			CommittedDeckName = null;
			CurrentState = GameServerState.None;
		}
	}
}
