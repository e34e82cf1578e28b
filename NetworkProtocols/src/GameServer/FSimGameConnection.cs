using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using TangoMeta.Messages;
using TangoSim;

/// <summary>The client asks to join the match the game server holds for it.</summary>
public class FGameServerMessageConnect : BaseMessage
{
	public Guid ClientGuid { get; set; }

	public override bool BinRead(FBinReader reader)
	{
		ClientGuid = reader.ReadGuid();
		return true;
	}

	public override void BinWrite(FBinWriter writer) { writer.Write(ClientGuid); }
}

/// <summary>The game server's answer to a connect: the match (its board, seed, map, turn length and players) and this client's seat in it.</summary>
public class FGameServerMessageConnectResponse : BaseMessage
{
	public enum ConnectionResults { Success, Unreachable }

	public ConnectionResults Result { get; set; }
	public Guid GameGuid { get; set; }
	public int ControlPlayerID { get; set; }
	public int BoardWidth { get; set; }
	public int BoardHeight { get; set; }
	public int Seed { get; set; }
	public string MapName { get; set; }
	public int TurnSeconds { get; set; }
	/// <summary>The players' names by seat.</summary>
	public List<string> PlayerNames { get; set; }

	public override bool BinRead(FBinReader reader)
	{
		Result = (ConnectionResults)reader.ReadInt();
		GameGuid = reader.ReadGuid();
		ControlPlayerID = reader.ReadInt();
		BoardWidth = reader.ReadInt();
		BoardHeight = reader.ReadInt();
		Seed = reader.ReadInt();
		MapName = reader.ReadString();
		TurnSeconds = reader.ReadInt();
		PlayerNames = reader.ReadStringList(false);
		return true;
	}

	public override void BinWrite(FBinWriter writer)
	{
		writer.Write((int)Result);
		writer.Write(GameGuid);
		writer.Write(ControlPlayerID);
		writer.Write(BoardWidth);
		writer.Write(BoardHeight);
		writer.Write(Seed);
		writer.Write(MapName);
		writer.Write(TurnSeconds);
		writer.Write(PlayerNames);
	}
}

/// <summary>A side leaves the match on purpose, and why.</summary>
public class FGameServerMessageDisconnect : BaseMessage
{
	public enum Reasons { ClientQuitGame, PlayerWithdrew, ServerClientLostCenter }

	public Reasons Reason { get; set; }

	public override bool BinRead(FBinReader reader)
	{
		Reason = (Reasons)reader.ReadInt();
		return true;
	}

	public override void BinWrite(FBinWriter writer) { writer.Write((int)Reason); }
}

/// <summary>Keeps the line alive: each side answers the other's ping.</summary>
public class FGameServerMessagePing : BaseMessage
{
	public override bool BinRead(FBinReader reader) { return true; }

	public override void BinWrite(FBinWriter writer) { }
}

/// <summary>The player is ready: the match's play may begin.</summary>
public class FGameServerMessageBeginGameplay : BaseMessage
{
	public override bool BinRead(FBinReader reader) { return true; }

	public override void BinWrite(FBinWriter writer) { }
}

/// <summary>What plays the match over a game-server connection: it gets the match's own messages.</summary>
public abstract class GameServerClient
{
	public abstract void HandleMessage(BaseMessage message);
}

/// <summary>
/// The client's connection to the game server for a match: a TCP stream of length-framed messages. Connect
/// opens it and asks to join; a line that drops is tried again for a while (IsReconnecting) before it
/// counts as disconnected. Pings each second show whether the server still answers.
/// </summary>
public class FSimGameConnection
{
	const float cPingSeconds = 1f;
	const float cReconnectSeconds = 10f;

	readonly ConcurrentQueue<BaseMessage> mIncoming = new ConcurrentQueue<BaseMessage>();
	TcpClient mClient;
	Task mConnectTask;
	int mLine;
	volatile int mDroppedLine = -1;
	string mAddress;
	int mPort;
	Guid mClientGuid;
	DateTime mLastHeardUtc;
	DateTime mLastPingUtc;
	DateTime mReconnectUntilUtc;
	DateTime mNextAttemptUtc;
	bool mReconnecting;

	public event Action<FGameServerMessageConnectResponse> ConnectedEvent;
	public event Action<FGameServerMessageConnectResponse.ConnectionResults> ConnectionFailedEvent;
	public event Action DisconnectedEvent;
	public event Action<FGameServerMessageDisconnect> GracefulServerDisconnectEvent;

	public GameServerClient GameServerClient { get; set; }
	public bool Connected { get; private set; }
	public bool CalledDisconnect { get; private set; }

	public bool IsReconnecting() { return mReconnecting; }

	/// <summary>True when connected and nothing has come from the server for that many seconds.</summary>
	public bool IsUnresponsive(float seconds) { return Connected && (DateTime.UtcNow - mLastHeardUtc).TotalSeconds > seconds; }

	public void Connect(string serverAddress, int serverPort, Guid clientGuid)
	{
		mAddress = serverAddress;
		mPort = serverPort;
		mClientGuid = clientGuid;
		Open();
	}

	/// <summary>Leaves the match: notifyServer tells the server first (quitting: the player quit the game).</summary>
	public void Disconnect(bool notifyServer = true, bool quitting = false, string reason = null)
	{
		if (CalledDisconnect)
			return;
		CalledDisconnect = true;
		FCoreUtil.Log("FSimGameConnection: disconnecting{0}", reason != null ? " (" + reason + ")" : "");
		if (notifyServer && Connected)
			Send(new FGameServerMessageDisconnect { Reason = quitting ? FGameServerMessageDisconnect.Reasons.ClientQuitGame : FGameServerMessageDisconnect.Reasons.PlayerWithdrew });
		Close();
		mReconnecting = false;
		if (DisconnectedEvent != null)
			DisconnectedEvent();
	}

	/// <summary>Each frame: finishes an opening line, hands out what was read, pings, and handles a dropped line.</summary>
	public void Update()
	{
		if (mConnectTask != null && mConnectTask.IsCompleted)
		{
			bool opened = !mConnectTask.IsFaulted && !mConnectTask.IsCanceled;
			mConnectTask = null;
			if (opened)
			{
				NetworkStream stream = mClient.GetStream();
				int line = mLine;
				Task.Run(() => ReadLoop(stream, line));
				Send(new FGameServerMessageConnect { ClientGuid = mClientGuid });
			}
			else
				LineLost();
		}
		BaseMessage message;
		while (mIncoming.TryDequeue(out message))
			Handle(message);
		if (mDroppedLine == mLine)
		{
			mDroppedLine = -1;
			LineLost();
		}
		if (Connected && (DateTime.UtcNow - mLastPingUtc).TotalSeconds >= cPingSeconds)
		{
			mLastPingUtc = DateTime.UtcNow;
			Send(new FGameServerMessagePing());
		}
		if (mReconnecting && mClient == null && DateTime.UtcNow >= mNextAttemptUtc)
		{
			if (DateTime.UtcNow < mReconnectUntilUtc)
				Open();
			else
			{
				mReconnecting = false;
				if (DisconnectedEvent != null)
					DisconnectedEvent();
			}
		}
	}

	/// <summary>Writes a message as its length and then its bytes.</summary>
	public static void WriteFrame(Stream stream, BaseMessage message)
	{
		byte[] data = message.ToByteArray();
		stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
		stream.Write(data, 0, data.Length);
	}

	/// <summary>The next framed message, or null at the end of the stream.</summary>
	public static BaseMessage ReadFrame(Stream stream)
	{
		byte[] length = ReadExactly(stream, 4);
		byte[] data = length == null ? null : ReadExactly(stream, BitConverter.ToInt32(length, 0));
		return data == null ? null : BaseMessage.BinRead(data);
	}

	static byte[] ReadExactly(Stream stream, int count)
	{
		byte[] data = new byte[count];
		for (int read = 0, got; read < count; read += got)
			if ((got = stream.Read(data, read, count - read)) == 0)
				return null;
		return data;
	}

	void Open()
	{
		mNextAttemptUtc = DateTime.UtcNow.AddSeconds(cPingSeconds);
		mClient = new TcpClient();
		mLine++;
		mConnectTask = mClient.ConnectAsync(mAddress, mPort);
	}

	void ReadLoop(NetworkStream stream, int line)
	{
		try
		{
			BaseMessage message;
			while ((message = ReadFrame(stream)) != null)
				mIncoming.Enqueue(message);
		}
		catch (IOException)
		{
		}
		catch (ObjectDisposedException)
		{
		}
		mDroppedLine = line;
	}

	void Handle(BaseMessage message)
	{
		mLastHeardUtc = DateTime.UtcNow;
		FGameServerMessageConnectResponse response = message as FGameServerMessageConnectResponse;
		if (response != null)
		{
			Connected = true;
			mReconnecting = false;
			if (ConnectedEvent != null)
				ConnectedEvent(response);
		}
		else if (message is FGameServerMessageDisconnect)
		{
			if (GracefulServerDisconnectEvent != null)
				GracefulServerDisconnectEvent((FGameServerMessageDisconnect)message);
		}
		else if (!(message is FGameServerMessagePing) && GameServerClient != null)
			GameServerClient.HandleMessage(message);
	}

	/// <summary>A line that was up is tried again for a while (Update gives up after that); one that never came up fails.</summary>
	void LineLost()
	{
		Close();
		if (CalledDisconnect)
			return;
		if (Connected)
		{
			Connected = false;
			mReconnecting = true;
			mReconnectUntilUtc = DateTime.UtcNow.AddSeconds(cReconnectSeconds);
		}
		else if (!mReconnecting && ConnectionFailedEvent != null)
			ConnectionFailedEvent(FGameServerMessageConnectResponse.ConnectionResults.Unreachable);
	}

	/// <summary>Tells the server this player is ready to play.</summary>
	public void SendBeginGameplayCommand() { Send(new FGameServerMessageBeginGameplay()); }

	/// <summary>Passes the player's sim command on to the other side of the match.</summary>
	public void SendSimCommand(FSimCommand command)
	{
		FSimCommandEndTurn endTurn = command as FSimCommandEndTurn;
		if (endTurn != null)
			Send(new FGameServerMessageEndTurn { PlayerID = endTurn.PlayerID, WaitTime = endTurn.WaitTime });
	}

	void Send(BaseMessage message)
	{
		try
		{
			WriteFrame(mClient.GetStream(), message);
		}
		catch (Exception e) when (e is IOException || e is InvalidOperationException || e is ObjectDisposedException)
		{
			mDroppedLine = mLine;
		}
	}

	void Close()
	{
		if (mClient != null)
			mClient.Close();
		mClient = null;
		mConnectTask = null;
	}
}
