using System;
using TangoMeta.Messages;
using TangoSim;

/// <summary>
/// Asks the game server for a game: matchmaking against any player, hosting a game (listed: others may join
/// it without its id), or joining a hosted game by its id (empty: any listed one). Once the game has its
/// players the client connects to it with the same ClientGuid.
/// </summary>
public class FGameServerMessageFindGame : BaseMessage
{
	public enum Kinds { Matchmake, Host, Join }

	public Kinds Kind { get; set; }
	public Guid ClientGuid { get; set; }
	public string PlayerName { get; set; }
	public string MapName { get; set; }
	public bool Listed { get; set; }
	public Guid GameGuid { get; set; }

	public override bool BinRead(FBinReader reader)
	{
		Kind = (Kinds)reader.ReadInt();
		ClientGuid = reader.ReadGuid();
		PlayerName = reader.ReadString();
		MapName = reader.ReadString();
		Listed = reader.ReadBool();
		GameGuid = reader.ReadGuid();
		return true;
	}

	public override void BinWrite(FBinWriter writer)
	{
		writer.Write((int)Kind);
		writer.Write(ClientGuid);
		writer.Write(PlayerName);
		writer.Write(MapName);
		writer.Write(Listed);
		writer.Write(GameGuid);
	}
}

/// <summary>The game server's word to a player waiting for a game: how many players it holds, and the game waited in.</summary>
public class FGameServerMessageFindGameStatus : BaseMessage
{
	public int PlayersOnline { get; set; }
	public Guid GameGuid { get; set; }

	public override bool BinRead(FBinReader reader)
	{
		PlayersOnline = reader.ReadInt();
		GameGuid = reader.ReadGuid();
		return true;
	}

	public override void BinWrite(FBinWriter writer)
	{
		writer.Write(PlayersOnline);
		writer.Write(GameGuid);
	}
}

/// <summary>The game has all its players: the client connects to it.</summary>
public class FGameServerMessageGameFound : BaseMessage
{
	public Guid GameGuid { get; set; }

	public override bool BinRead(FBinReader reader)
	{
		GameGuid = reader.ReadGuid();
		return true;
	}

	public override void BinWrite(FBinWriter writer) { writer.Write(GameGuid); }
}

/// <summary>A player ended the turn (FSimCommandEndTurn), passed to the other side of a server match.</summary>
public class FGameServerMessageEndTurn : BaseMessage
{
	public int PlayerID { get; set; }
	public Fix64 WaitTime { get; set; }

	public override bool BinRead(FBinReader reader)
	{
		PlayerID = reader.ReadInt();
		WaitTime = Fix64.FromRaw(reader.ReadLong());
		return true;
	}

	public override void BinWrite(FBinWriter writer)
	{
		writer.Write(PlayerID);
		writer.Write(WaitTime.RawValue);
	}
}

/// <summary>
/// Plays a server match on this client: the server's start of play (every player is ready) ends the VS
/// intro and starts the first turn, and the other side's ended turns go to the sim.
/// </summary>
public class FServerGameClient : GameServerClient
{
	public override void HandleMessage(BaseMessage message)
	{
		FVisWorld visWorld = FApp.VisWorld;
		FGameServerMessageEndTurn endTurn = message as FGameServerMessageEndTurn;
		if (visWorld == null)
			return;
		if (message is FGameServerMessageBeginGameplay && visWorld.SimWorld.IsPregame)
		{
			foreach (FSimPlayer player in visWorld.SimWorld.Players)
				FApp.PageVisWorld.SetPlayerReady(player.ID, true);
			if (FApp.HUD.PageVSIntro.OnStage)
				FApp.HUD.PageVSIntro.TransitionOut();
			visWorld.SimWorld.StartNextPlayerTurn();
		}
		else if (endTurn != null)
			visWorld.SimWorld.QueueSimCommand(new FSimCommandEndTurn(endTurn.PlayerID, endTurn.WaitTime));
	}
}
