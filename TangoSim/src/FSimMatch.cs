using System;
using System.Collections.Generic;
using System.Linq;

namespace TangoSim
{
	/// <summary>Who runs the match: Server runs it here (a game against the AI), Client follows the game server.</summary>
	public enum SimModes { Client, Server }

	public enum SimStates { Pregame, Playing, Done }

	/// <summary>The match side of the world: its state, the turn order and the commands the players send.</summary>
	public partial class FSimWorld
	{
		readonly Queue<FSimCommand> mPendingSimCommands = new Queue<FSimCommand>();

		public SimModes SimMode { get; set; }
		public SimStates State { get; set; }
		public bool IsPregame { get { return State == SimStates.Pregame; } }
		public bool IsDone { get { return State == SimStates.Done; } }
		public string MapName { get; set; }
		public Guid GameGuid { get; set; }
		public bool TurnTimerEnabled { get; set; }
		/// <summary>The length of a turn; TurnTimeRemaining starts from it each turn.</summary>
		public Fix64 TurnTime { get; set; }
		public bool DiscardAllowed { get; set; }
		/// <summary>1 in the first round; a round ends when every player has had a turn.</summary>
		public int RoundCount { get; private set; }
		public bool HasPendingSimCommands { get { return mPendingSimCommands.Count > 0; } }

		/// <summary>Queues a player's command; ProcessSimCommands applies it.</summary>
		public void QueueSimCommand(FSimCommand command) { mPendingSimCommands.Enqueue(command); }

		public void ProcessSimCommands()
		{
			while (mPendingSimCommands.Count > 0)
				mPendingSimCommands.Dequeue().Apply(this);
		}

		/// <summary>Ends pregame with the first player's turn, or passes the turn on; the new turn player's mana is refilled.</summary>
		public void StartNextPlayerTurn()
		{
			if (State == SimStates.Done || Players.Count == 0)
				return;
			if (State == SimStates.Pregame)
			{
				State = SimStates.Playing;
				TurnPlayerID = 0;
				RoundCount = 1;
			}
			else
			{
				TurnPlayerID = (TurnPlayerID + 1) % Players.Count;
				if (TurnPlayerID == 0)
					RoundCount++;
			}
			TurnTimeRemaining = TurnTime;
			FSimPlayer player = Players[TurnPlayerID];
			player.Mana = player.ManaCap.Value;
		}

		/// <summary>Runs the clock; here (Server) a turn whose time is up passes on.</summary>
		public void Update(Fix64 deltaTime)
		{
			if (State == SimStates.Done)
				return;
			TurnTimeRemaining -= deltaTime;
			if (SimMode == SimModes.Server && State == SimStates.Playing && TurnTimerEnabled && TurnTimeRemaining <= Fix64.Zero)
				StartNextPlayerTurn();
		}
	}

	public partial class FSimPlayer
	{
		public bool IsAI { get; set; }
		public int Mana { get; set; }
		public FSimUnitStat ManaCap { get; } = new FSimUnitStat(0);
		public FSimPiles Piles { get; } = new FSimPiles();

		/// <summary>The player's units standing on the board.</summary>
		public IEnumerable<FSimUnit> SearchableUnits { get { return SimWorld.Units.Where(u => u.Player == this && u.Alive); } }

		/// <summary>Whether a card in the hand can be played now: it costs no more than the mana left.</summary>
		public bool CanPlayCardAnywhere(FRandom random, FSimCard card, FSimWorld world, bool ignoreMana, bool checkSummon, bool checkTargets)
		{
			return Piles.Hand.Contains(card) && (ignoreMana || card.Cost <= Mana);
		}
	}

	public partial class FSimUnit
	{
		/// <summary>The Attack spell when the target is a standing enemy next to the tile the unit attacks from; else null.</summary>
		public FSimSpell FindSpell(FPoint2 from, FSimUnit target, FPoint2 targetPos, bool attackOnly, ref string retTarget)
		{
			FSimSpell attack = FindSpell("Attack");
			if (attack == null || target == null || !target.Alive || Player.IsAlly(target.PlayerID) || IsKO || IsStunned || FSimWorld.TileDistance(from, targetPos) > 1)
				return null;
			retTarget = target.SimID.ToString();
			return attack;
		}
	}

	/// <summary>A card in a player's piles.</summary>
	public class FSimCard
	{
		public FSimCard(FSimProtoCard protoCard, int cost) { ProtoCard = protoCard; Cost = cost; }

		public FSimProtoCard ProtoCard { get; private set; }
		/// <summary>The mana playing it takes.</summary>
		public int Cost { get; private set; }
	}

	public class FSimPiles
	{
		public List<FSimCard> Hand { get; } = new List<FSimCard>();
	}

	/// <summary>A player's move, sent through the vis world and applied by the sim world in order.</summary>
	public abstract class FSimCommand
	{
		protected FSimCommand(int playerID) { PlayerID = playerID; }

		public int PlayerID { get; private set; }

		public abstract void Apply(FSimWorld world);
	}

	/// <summary>The turn player ends the turn after waiting WaitTime.</summary>
	public class FSimCommandEndTurn : FSimCommand
	{
		public FSimCommandEndTurn(int playerID, Fix64 waitTime) : base(playerID) { WaitTime = waitTime; }

		public Fix64 WaitTime { get; private set; }

		public override void Apply(FSimWorld world)
		{
			if (world.State == SimStates.Playing && world.TurnPlayerID == PlayerID)
				world.StartNextPlayerTurn();
		}
	}
}
