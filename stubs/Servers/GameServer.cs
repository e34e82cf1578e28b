// Stand-in for the game server (FSimGameConnection's far end): TCP on 127.0.0.1 at a port from a setting
// (TANGO_GAME_PORT), framed as FSimGameConnection frames. It answers a client's connect request with a seat
// in a match (clients pair up in the order they come; a client coming back gets its seat again), answers
// pings, and passes everything else, leaving included, on to the other seat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using TangoMeta.Messages;

namespace TangoServers
{
	public class GameServer : IDisposable
	{
		const int cBoardWidth = 8;
		const int cBoardHeight = 8;

		/// <summary>A match: two seats, each with the stream of the client sitting there.</summary>
		class Match
		{
			public readonly Guid GameGuid = Guid.NewGuid();
			public readonly int Seed = new Random().Next();
			public readonly Stream[] Seats = new Stream[2];
			public int Taken;
		}

		readonly TcpListener mListener;
		readonly Dictionary<Guid, KeyValuePair<Match, int>> mSeats = new Dictionary<Guid, KeyValuePair<Match, int>>();
		Match mOpenMatch;

		/// <summary>Starts on 127.0.0.1 at the port (FConfig.GameServerPort when 0).</summary>
		public GameServer(int port = 0)
		{
			Port = port != 0 ? port : FConfig.GameServerPort;
			mListener = new TcpListener(IPAddress.Loopback, Port);
			mListener.Start();
			Task.Run(AcceptLoop);
			FCoreUtil.Log("Game server listening on 127.0.0.1:{0}", Port);
		}

		public int Port { get; private set; }

		public void Dispose() { mListener.Stop(); }

		async Task AcceptLoop()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = await mListener.AcceptTcpClientAsync();
				}
				catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
				{
					return;
				}
				_ = Task.Run(() => Serve(client));
			}
		}

		void Serve(TcpClient client)
		{
			Stream stream = client.GetStream();
			Match match = null;
			int seat = 0;
			try
			{
				BaseMessage message;
				while ((message = FSimGameConnection.ReadFrame(stream)) != null)
				{
					FGameServerMessageConnect connect = message as FGameServerMessageConnect;
					if (connect != null)
					{
						lock (mSeats)
						{
							KeyValuePair<Match, int> place;
							if (!mSeats.TryGetValue(connect.ClientGuid, out place))
							{
								if (mOpenMatch == null || mOpenMatch.Taken == 2)
									mOpenMatch = new Match();
								mSeats[connect.ClientGuid] = place = new KeyValuePair<Match, int>(mOpenMatch, mOpenMatch.Taken++);
							}
							match = place.Key;
							seat = place.Value;
							match.Seats[seat] = stream;
						}
						Send(stream, new FGameServerMessageConnectResponse { GameGuid = match.GameGuid, ControlPlayerID = seat, BoardWidth = cBoardWidth, BoardHeight = cBoardHeight, Seed = match.Seed });
					}
					else if (message is FGameServerMessagePing)
						Send(stream, message);
					else if (match != null && match.Seats[1 - seat] != null)
						Send(match.Seats[1 - seat], message);
				}
			}
			catch (IOException)
			{
			}
			client.Close();
		}

		/// <summary>A seat whose client has gone simply misses the message.</summary>
		static void Send(Stream stream, BaseMessage message)
		{
			try
			{
				lock (stream)
					FSimGameConnection.WriteFrame(stream, message);
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException)
			{
			}
		}
	}
}
