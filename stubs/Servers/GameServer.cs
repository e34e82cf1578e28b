// Stand-in for the game server (FServerGameManager's and FSimGameConnection's far end): TCP on 127.0.0.1 at a
// port from a setting (TANGO_GAME_PORT), framed as FSimGameConnection frames. On a request line it finds
// games: matchmaking pairs players in the order they come, a host gets a game of its own that others join by
// its id (or, listed, without it; two hosts naming one id share it, as a friendly match's players do), and an
// unlisted one with no id named is played against a plain AI seat, which is ready at
// once and only ends its turns; while waiting, each player hears how many players are online, and once the
// game has two it hears the game is found. On a match line it answers a connect with the player's seat (a
// client coming back gets its seat again; an unknown client is turned away), starts play once both seats are
// ready, answers pings and passes everything else, leaving included, on to the other seat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
		const int cTurnSeconds = 30;
		const string cAIName = "AI";
		/// <summary>The maps a game on the server-chosen map ("Random") is played on.</summary>
		static readonly string[] cDuelMaps = { "MapArena01", "MapArena02" };

		/// <summary>A player in a game: the request line while it waits, the match line once it plays (the AI's seat has neither).</summary>
		class Seat
		{
			public Game Game;
			public int Index;
			public string PlayerName;
			public Stream Line;
			public Stream Match;
			public bool Ready;
			public bool IsAI;
		}

		/// <summary>A game: two seats, the map and whether a host made it (and listed it).</summary>
		class Game
		{
			public Guid GameGuid = Guid.NewGuid();
			public readonly int Seed = new Random().Next();
			public readonly List<Seat> Seats = new List<Seat>();
			public string MapName;
			public bool Hosted;
			public bool Listed;
		}

		readonly TcpListener mListener;
		readonly List<TcpClient> mClients = new List<TcpClient>();
		readonly Dictionary<Guid, Seat> mSeats = new Dictionary<Guid, Seat>();
		readonly List<Game> mOpenGames = new List<Game>();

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

		/// <summary>Stops listening and drops every line.</summary>
		public void Dispose()
		{
			mListener.Stop();
			lock (mSeats)
				foreach (TcpClient client in mClients.ToArray())
					client.Close();
		}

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
				lock (mSeats)
					mClients.Add(client);
				_ = Task.Run(() => Serve(client));
			}
		}

		void Serve(TcpClient client)
		{
			Stream stream = client.GetStream();
			Seat seat = null;
			try
			{
				BaseMessage message;
				while ((message = FSimGameConnection.ReadFrame(stream)) != null)
				{
					lock (mSeats)
					{
						if (message is FGameServerMessageFindGame)
						{
							if ((seat = FindGame((FGameServerMessageFindGame)message, stream)) == null)
								break;
						}
						else if (message is FGameServerMessageConnect)
						{
							if (!mSeats.TryGetValue(((FGameServerMessageConnect)message).ClientGuid, out seat) || mOpenGames.Contains(seat.Game))
								break;
							seat.Match = stream;
							Send(stream, new FGameServerMessageConnectResponse
							{
								GameGuid = seat.Game.GameGuid, ControlPlayerID = seat.Index, BoardWidth = cBoardWidth, BoardHeight = cBoardHeight, Seed = seat.Game.Seed,
								MapName = seat.Game.MapName, TurnSeconds = cTurnSeconds, PlayerNames = seat.Game.Seats.Select(s => s.PlayerName).ToList(),
							});
						}
						else if (message is FGameServerMessagePing)
							Send(stream, message);
						else if (message is FGameServerMessageBeginGameplay && seat != null)
						{
							seat.Ready = true;
							if (seat.Game.Seats.All(s => s.Ready))
								foreach (Seat other in seat.Game.Seats.Where(s => !s.IsAI))
									Send(other.Match, message);
						}
						else if (seat != null && seat.Match == stream)
						{
							foreach (Seat other in seat.Game.Seats.Where(s => s != seat && s.Match != null))
								Send(other.Match, message);
							// The AI seat ends its turn as soon as it has it.
							Seat ai = seat.Game.Seats.FirstOrDefault(s => s.IsAI);
							FGameServerMessageEndTurn endTurn = message as FGameServerMessageEndTurn;
							if (ai != null && endTurn != null && (endTurn.PlayerID + 1) % seat.Game.Seats.Count == ai.Index)
								Send(stream, new FGameServerMessageEndTurn { PlayerID = ai.Index });
						}
					}
				}
			}
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
			lock (mSeats)
			{
				mClients.Remove(client);
				if (seat != null && seat.Line == stream && mOpenGames.Contains(seat.Game))
					Leave(seat);
				else
					SendStatus();
			}
			client.Close();
		}

		/// <summary>Seats the player in a game (null: no game to join), and tells it the game is found once it is full.</summary>
		Seat FindGame(FGameServerMessageFindGame request, Stream line)
		{
			Game game = null;
			if (request.Kind == FGameServerMessageFindGame.Kinds.Matchmake)
				game = mOpenGames.FirstOrDefault(g => !g.Hosted);
			else if (request.Kind == FGameServerMessageFindGame.Kinds.Host && request.GameGuid != Guid.Empty)
				game = mOpenGames.FirstOrDefault(g => g.GameGuid == request.GameGuid);
			else if (request.Kind == FGameServerMessageFindGame.Kinds.Join)
			{
				game = mOpenGames.FirstOrDefault(g => g.Hosted && (request.GameGuid == Guid.Empty ? g.Listed : g.GameGuid == request.GameGuid));
				if (game == null)
					return null;
			}
			if (game == null)
			{
				game = new Game { Hosted = request.Kind == FGameServerMessageFindGame.Kinds.Host, Listed = request.Listed };
				if (request.GameGuid != Guid.Empty)
					game.GameGuid = request.GameGuid;
				game.MapName = string.IsNullOrEmpty(request.MapName) || request.MapName == FPageGameMode.cServerChosenMap ? cDuelMaps[game.Seed % cDuelMaps.Length] : request.MapName;
				mOpenGames.Add(game);
			}
			Seat seat = new Seat { Game = game, Index = game.Seats.Count, PlayerName = request.PlayerName, Line = line };
			game.Seats.Add(seat);
			mSeats[request.ClientGuid] = seat;
			if (game.Hosted && !game.Listed && request.GameGuid == Guid.Empty)
				game.Seats.Add(new Seat { Game = game, Index = 1, PlayerName = cAIName, Ready = true, IsAI = true });
			if (game.Seats.Count == 2)
			{
				mOpenGames.Remove(game);
				foreach (Seat player in game.Seats)
					Send(player.Line, new FGameServerMessageGameFound { GameGuid = game.GameGuid });
			}
			SendStatus();
			return seat;
		}

		/// <summary>A player stops waiting: its seat goes, and with it a game left empty.</summary>
		void Leave(Seat seat)
		{
			seat.Game.Seats.Remove(seat);
			foreach (KeyValuePair<Guid, Seat> entry in mSeats.Where(e => e.Value == seat).ToList())
				mSeats.Remove(entry.Key);
			if (seat.Game.Seats.Count == 0)
				mOpenGames.Remove(seat.Game);
			SendStatus();
		}

		/// <summary>Tells every waiting player how many players are on the server.</summary>
		void SendStatus()
		{
			foreach (Game game in mOpenGames)
				foreach (Seat seat in game.Seats)
					Send(seat.Line, new FGameServerMessageFindGameStatus { PlayersOnline = mClients.Count, GameGuid = game.GameGuid });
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
