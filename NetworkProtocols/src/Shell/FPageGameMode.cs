using System;
using TangoSim;
using UnityEngine;

/// <summary>
/// A hub page that starts games: which kind of game (local skirmish, networked skirmish, lobby), the map
/// and difficulty, the check before starting, matchmaking through the server game manager, and the debug
/// buttons that start games by hand. The page's contents hang on one node (mWholeNode) laid out between
/// StartLayoutContentNode and FinishLayoutContentNode.
/// </summary>
public class FPageGameMode : FPageTabbed
{
	public enum GameModes { None, SimLobby, SoloSkirmish, NetworkedSkirmish }
	public enum GameTypes { None, Duel }

	/// <summary>The map name that lets the server choose the map.</summary>
	public const string cServerChosenMap = "Random";

	protected GameModes mGameMode = GameModes.None;
	protected GameTypes mGameType = GameTypes.None;
	protected FNode mWholeNode;
	protected Vector2 mWholeNodeSize;
	protected string mSkirmishMapName = cServerChosenMap;
	protected string mCampaignDifficultyName = "Normal";
	protected string mPVPDifficulty = "Normal";

	public FPageGameMode(string name, bool fullWidth = false) : base(name, fullWidth)
	{
		mWholeNode = new FNode(name + ".WholeNode");
		mWholeNode.SetParent(mContents);
		FApp.ServerGameManager.CurrentStateChangedEvent += OnServerGameStateChanged;
	}

	public GameModes GameMode { get { return mGameMode; } }

	/// <summary>The whole contents node takes the contents area.</summary>
	protected void StartLayoutContentNode()
	{
		mWholeNodeSize = mContentsSize;
		mWholeNode.DockInside(mContents, InnerDock.Center, mWholeNodeSize);
	}

	protected void FinishLayoutContentNode() { mWholeNode.MarkDirtyRecursive(); }

	/// <summary>The map the next game is played on.</summary>
	public virtual string GetResolvedMapName() { return mSkirmishMapName; }

	public string GetSkirmishMapVisibleName() { return FLoc.GetString("Map." + GetResolvedMapName()); }

	/// <summary>Whether a game can start: a profile with a full current deck, and no server game under way.</summary>
	protected virtual bool IsOkToStart(bool showDialog)
	{
		FSimDeck deck = FApp.PlayerMeta != null ? FApp.PlayerMeta.GetCurrentSimDeck() : null;
		if (deck != null && deck.GetIsDeckFull() && !IsMatchmaking(true))
			return true;
		if (showDialog)
			FApp.HUD.OpenOkDialog(FLoc.GetString("PlayDeck.InvalidDeck.Title"), FLoc.GetString("PlayDeck.InvalidDeck.Body"));
		return false;
	}

	/// <summary>Runs the start when IsOkToStart allows it (telling the player why not otherwise, and no game is starting then).</summary>
	protected void CheckOkToStart(Action start)
	{
		if (IsOkToStart(true))
			start();
		else
			FApp.IsStartingGame = false;
	}

	/// <summary>Whether the server game manager is matchmaking (or, with includeLobby, creating or in the lobby of a game).</summary>
	public bool IsMatchmaking(bool includeLobby)
	{
		GameServerState state = FApp.ServerGameManager.CurrentState;
		return state == GameServerState.Matchmaking || (includeLobby && (state == GameServerState.Creating || state == GameServerState.InLobby));
	}

	/// <summary>Matchmaking ended without a game.</summary>
	protected virtual void MatchmakeFail() { }

	void OnServerGameStateChanged(GameServerState oldState, GameServerState newState)
	{
		if (oldState == GameServerState.Matchmaking && newState == GameServerState.None)
			MatchmakeFail();
	}

	/// <summary>Whether games start on this client: with an embedded meta connection there is no game server.</summary>
	public bool CalculatePlayDeckLocal() { return FApp.MetaConnection.IsEmbedded; }

	/// <summary>Starts a game on this client on the resolved map.</summary>
	public void DoStartGameLocal()
	{
		FApp.IsStartingGame = true;
		FApp.StartLocalGame(GetResolvedMapName(), mCampaignDifficultyName);
	}

	/// <summary>Starts a server game with the current deck: matchmaking, or (host) a game of its own, listed for others when asked.</summary>
	public void DoStartGame(bool host, bool listed)
	{
		FSimDeck deck = FApp.PlayerMeta.GetCurrentSimDeck();
		FApp.ServerGameManager.StartServerGame(deck != null ? deck.Name : null, GetResolvedMapName(), host, listed);
	}

	/// <summary>Starts matchmaking for the current game mode.</summary>
	protected void HandleMatchmakeButton()
	{
		if (CalculatePlayDeckLocal())
			DoStartGameLocal();
		else
			DoStartGame(false, false);
	}

	/// <summary>Debug: picks the skirmish map.</summary>
	protected void HandleButtonMap(FUIButton button, FTouch touch)
	{
		FPageStringPicker picker = FApp.HUD.StartStringPicker();
		picker.AddRandomChoice = false;
		picker.SetTitle(FLoc.GetString("Solo.ButtonMap", true));
		picker.CurrentChoice = mSkirmishMapName;
		picker.AddChoice(cServerChosenMap, FLoc.GetString("Map." + cServerChosenMap), null);
		picker.AddChoiceChangedEvent(name => { mSkirmishMapName = name; LayoutContent(); });
		FApp.HUD.FinishStringPicker(picker);
	}

	/// <summary>Debug: hosts a server game nobody else sees.</summary>
	protected void HandleStartGameManualServerButton(FUIButton button, FTouch touch) { CheckOkToStart(() => DoStartGame(true, false)); }

	/// <summary>Debug: hosts a listed server game others can join.</summary>
	protected void HandleHostGamesListGame(FUIButton button, FTouch touch) { CheckOkToStart(() => DoStartGame(true, true)); }

	/// <summary>Debug: joins a listed server game.</summary>
	protected void HandleJoinGameButton(FUIButton button, FTouch touch) { CheckOkToStart(() => DoStartGame(false, true)); }

	/// <summary>Debug: matchmakes.</summary>
	protected void HandleStartGameSpitfireButton(FUIButton button, FTouch touch) { CheckOkToStart(HandleMatchmakeButton); }
}
