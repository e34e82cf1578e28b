using System.Collections.Generic;
using TangoSim;
using UnityEngine;

/// <summary>
/// The client's view of a match on top of the sim: the sim world, the player this client controls, the
/// connection to the game server and the in-match hints. FPageVisWorld shows it and ticks it each frame.
/// </summary>
public class FVisWorld
{
	readonly List<FVisPlayer> mVisPlayers = new List<FVisPlayer>();
	readonly FDynamicHintManager mDynamicHintManager = new FDynamicHintManager();
	int mLastTurnPlayerID = -1;

	/// <summary>A match on the sim world; gameConnection is null when no game server takes part.</summary>
	public FVisWorld(FSimWorld simWorld, int controlPlayerID, FSimGameConnection gameConnection)
	{
		SimWorld = simWorld;
		ControlPlayerID = controlPlayerID;
		GameConnection = gameConnection;
		foreach (FSimPlayer player in simWorld.Players)
			mVisPlayers.Add(new FVisPlayer(player));
		mDynamicHintManager.Init(this);
	}

	public FSimWorld SimWorld { get; private set; }
	public FSimGameConnection GameConnection { get; private set; }
	public int ControlPlayerID { get; private set; }
	public FSimPlayer ControlPlayer { get { return SimWorld.Players[ControlPlayerID]; } }
	public int TurnPlayerID { get { return SimWorld.TurnPlayerID; } }
	public int RoundCount { get { return SimWorld.RoundCount; } }
	public bool GameOver { get; private set; }
	/// <summary>The page showing this world (the one FApp holds).</summary>
	public FPageVisWorld PageVisWorld { get { return FApp.PageVisWorld; } }

	public bool IsControlPlayersTurn() { return SimWorld.State == SimStates.Playing && TurnPlayerID == ControlPlayerID; }

	public FVisPlayer GetVisPlayer(int playerID) { return mVisPlayers.Find(p => p.SimPlayer.ID == playerID); }

	/// <summary>Hands a command to the sim, which applies it on the next update, and to the other side of a server match.</summary>
	public void SendSimCommand(FSimCommand command)
	{
		SimWorld.QueueSimCommand(command);
		if (GameConnection != null)
			GameConnection.SendSimCommand(command);
	}

	/// <summary>The match is over for this client (Zero: it ended mid-game).</summary>
	public void HandleGameEnd(Fix64 outcome)
	{
		GameOver = true;
		SimWorld.State = SimStates.Done;
	}

	/// <summary>Runs the sim clock and the sent commands, counts the turn player's wait and evaluates the hints.</summary>
	public void Update(float deltaTime)
	{
		SimWorld.Update((Fix64)deltaTime);
		SimWorld.ProcessSimCommands();
		FVisPlayer turnPlayer = GetVisPlayer(TurnPlayerID);
		if (TurnPlayerID != mLastTurnPlayerID && turnPlayer != null)
			turnPlayer.WaitTime = Fix64.Zero;
		else if (turnPlayer != null && SimWorld.State == SimStates.Playing)
			turnPlayer.WaitTime += (Fix64)deltaTime;
		mLastTurnPlayerID = TurnPlayerID;
		if (PageVisWorld != null)
			mDynamicHintManager.Update();
	}
}

/// <summary>The vis side of a sim player.</summary>
public class FVisPlayer
{
	public FVisPlayer(FSimPlayer simPlayer) { SimPlayer = simPlayer; }

	public FSimPlayer SimPlayer { get; private set; }
	/// <summary>How long the player has been on the current turn.</summary>
	public Fix64 WaitTime { get; set; }
}

/// <summary>A speech bubble FPageVisWorld shows over the match: the text's loc key, how long it stays (below 0: until dismissed).</summary>
public class FDialogBubbleData
{
	public string Text;
	public float Duration;
	public bool Modal;
	public bool IsDynamicHint;
}

public static class FGameObjectExtensions
{
	/// <summary>Sets a float property on the materials of the object and everything under it.</summary>
	public static void SetMaterialFloatRecursive(this GameObject gameObject, string name, float value)
	{
		foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>(true))
			if (renderer.material != null)
				renderer.material.SetFloat(name, value);
	}
}
