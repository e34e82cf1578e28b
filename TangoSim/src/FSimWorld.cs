using System;
using System.Collections.Generic;

namespace TangoSim
{
	/// <summary>
	/// The board and everything on it: players, units, trigger variables, the random source and the
	/// queue of commands for the visualizer.
	/// </summary>
	public partial class FSimWorld
	{
		public enum SlideUnitDirections { None, Left, Right, Up, Down }

		/// <summary>Time added to the turn timer when the turn player acts.</summary>
		public static readonly Fix64 cExtraTurnTimeOnAction = (Fix64)2L;

		int mNextID = 1;

		public FSimWorld(int width, int height, int seed)
		{
			Width = width;
			Height = height;
			Random = new FRandom(seed);
			Players = new List<FSimPlayer>();
			Units = new List<FSimUnit>();
			VisCommands = new List<FVisCommand>();
			Triggers = new FSimTriggers();
			SubStepManager = new FSimSubStepManager();
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
		public FRandom Random { get; private set; }
		public List<FSimPlayer> Players { get; private set; }
		public List<FSimUnit> Units { get; private set; }
		public List<FVisCommand> VisCommands { get; private set; }
		public FSimTriggers Triggers { get; private set; }
		public FSimSubStepManager SubStepManager { get; private set; }
		public int TurnPlayerID { get; set; }
		public int StepNumber { get; set; }
		public int LastKillCamStep { get; set; }
		public Fix64 TurnTimeRemaining { get; set; }

		/// <summary>While set, delayable spells are collected here instead of running at once.</summary>
		public List<FDelayedSpellInvoke> CurrentDelayedSpellList { get; set; }

		/// <summary>While set, units knocked out with DelayKOPassive are collected here for CheckKODSpells.</summary>
		public List<FSimUnit> CurrentDelayedKOPassiveUnitlList { get; set; }

		internal int NextID() { return mNextID++; }

		public FSimPlayer GetPlayer(string name) { return Players.Find(p => p.Name == name); }
		public FSimPlayer GetEnemyPlayer(FSimPlayer player) { return Players.Find(p => p != player); }
		public FSimUnit GetUnitByID(int id) { return Units.Find(u => u.ID == id); }
		internal FSimUnit GetUnitAt(FPoint2 tile) { return Units.Find(u => u.Position.x == tile.x && u.Position.z == tile.z); }

		/// <summary>Tiles are numbered row by row: id = z * Width + x.</summary>
		public FPoint2 ConvertIDToFPoint2(int id) { return new FPoint2(id % Width, id / Width); }

		public void AddTurnTimeRemaining(Fix64 time) { TurnTimeRemaining += time; }

		/// <summary>Queues a command for the visualizer, stamped with the current sub-step depth.</summary>
		public void AddVisCommand(FVisCommand command)
		{
			command.SubStep = SubStepManager.Depth;
			VisCommands.Add(command);
		}

		/// <summary>
		/// Adds the nearest fitting unit within distance tiles of the last target (and within angle degrees
		/// of the chain's heading) to the list: an ally for a heal, a knocked-out enemy for a convert, else
		/// a standing enemy. False when none is left.
		/// </summary>
		public bool FindChainTarget(FSimUnit unit, List<FSimUnit> targets, int distance, int angle, bool heal, bool convertKO)
		{
			FSimUnit last = targets[targets.Count - 1];
			FPoint2 from = targets.Count > 1 ? targets[targets.Count - 2].Position : unit.Position;
			List<FSimUnit> candidates = Units.FindAll(u => u != unit && u.Alive && !targets.Contains(u)
				&& (heal ? unit.Player.IsAlly(u.PlayerID) && !u.IsKO : !unit.Player.IsAlly(u.PlayerID) && u.IsKO == convertKO));
			FSimUnit next = PickChainTarget(candidates, from, last.Position, distance, angle, u => u.Position, u => u.ID);
			if (next == null)
				return false;
			targets.Add(next);
			return true;
		}

		internal static T PickChainTarget<T>(List<T> candidates, FPoint2 from, FPoint2 last, int distance, int angle, Func<T, FPoint2> position, Func<T, int> id) where T : class
		{
			T best = null;
			int bestDistance = int.MaxValue;
			foreach (T candidate in candidates)
			{
				FPoint2 p = position(candidate);
				int d = TileDistance(last, p);
				if (d > distance || !WithinAngle(from, last, p, angle))
					continue;
				if (d < bestDistance || (d == bestDistance && id(candidate) < id(best)))
				{
					best = candidate;
					bestDistance = d;
				}
			}
			return best;
		}

		internal static int TileDistance(FPoint2 a, FPoint2 b) { return Math.Max(Math.Abs(a.x - b.x), Math.Abs(a.z - b.z)); }

		/// <summary>True when the turn from the heading (from to last) toward next is at most angle degrees.</summary>
		static bool WithinAngle(FPoint2 from, FPoint2 last, FPoint2 next, int angle)
		{
			int ax = last.x - from.x, az = last.z - from.z, bx = next.x - last.x, bz = next.z - last.z;
			if (angle >= 180 || (ax == 0 && az == 0))
				return true;
			double cos = (ax * bx + az * bz) / Math.Sqrt((double)(ax * ax + az * az) * (bx * bx + bz * bz));
			return cos >= Math.Cos(angle * Math.PI / 180.0) - 1e-9;
		}

		/// <summary>
		/// Hits every enemy of player (and allies too when hitAllies) in the pattern around targetPos, except
		/// those in skip, and returns the damage dealt.
		/// </summary>
		public int DoAreaDamage(FSimUnit unit, FSimPlayer player, FPoint2 attackerPos, FPoint2 targetPos, FSimProtoUnit.DamageAreaPatterns pattern, int area, int damage,
			List<FSimID> skip, FSimID sourceID, string waitTag, bool hitAllies)
		{
			int total = 0;
			foreach (FSimUnit u in Units.ToArray())
			{
				if (!u.Alive || skip.Contains(u.SimID) || (!hitAllies && player.IsAlly(u.PlayerID)) || !InDamageArea(pattern, attackerPos, targetPos, area, u.Position))
					continue;
				bool fatal, crit;
				total += u.TakeDamage(damage, sourceID, FSimID.Invalid, true, false, null, false, out fatal, 0, 1, 0, out crit, true, waitTag);
			}
			return total;
		}

		/// <summary>Square: within area tiles of the target. Line: the area tiles beyond the target, away from the attacker.</summary>
		internal static bool InDamageArea(FSimProtoUnit.DamageAreaPatterns pattern, FPoint2 attackerPos, FPoint2 targetPos, int area, FPoint2 tile)
		{
			if (pattern == FSimProtoUnit.DamageAreaPatterns.Square)
				return TileDistance(targetPos, tile) <= area && (tile.x != targetPos.x || tile.z != targetPos.z);
			int dx = Math.Sign(targetPos.x - attackerPos.x), dz = Math.Sign(targetPos.z - attackerPos.z);
			for (int step = 1; step <= area; step++)
				if (tile.x == targetPos.x + dx * step && tile.z == targetPos.z + dz * step && (dx != 0 || dz != 0))
					return true;
			return false;
		}

		/// <summary>Takes the unit off the board.</summary>
		public void DestroyUnit(FSimUnit unit, bool force, bool immediate, string animation, FSimID sourceID, string waitEvent)
		{
			unit.Alive = false;
			Units.Remove(unit);
		}

		/// <summary>Moves the unit up to distance tiles, stopping at the board's edge or another unit.</summary>
		public void SlideUnit(FSimUnit unit, SlideUnitDirections direction, int distance, bool knockback)
		{
			unit.Position = SlideEnd(unit.Position, direction, distance, Width, Height, tile => GetUnitAt(tile) != null);
		}

		internal static FPoint2 SlideEnd(FPoint2 start, SlideUnitDirections direction, int distance, int width, int height, Func<FPoint2, bool> occupied)
		{
			int dx = direction == SlideUnitDirections.Right ? 1 : (direction == SlideUnitDirections.Left ? -1 : 0);
			int dz = direction == SlideUnitDirections.Up ? 1 : (direction == SlideUnitDirections.Down ? -1 : 0);
			FPoint2 end = start;
			for (int step = 0; step < distance; step++)
			{
				FPoint2 next = new FPoint2(end.x + dx, end.z + dz);
				if (next.x < 0 || next.z < 0 || next.x >= width || next.z >= height || occupied(next))
					break;
				end = next;
			}
			return end;
		}

		/// <summary>Runs a knocked-out unit's KO spell.</summary>
		public void CheckKODSpells(FSimUnit unit)
		{
			if (unit.ProtoUnit.KOSpell != null)
				unit.DoSpell(unit.SimID, FSimID.Invalid, unit.SimID, unit.ProtoUnit.KOSpell, false, false, false);
		}
	}

	/// <summary>How deep the current action is nested; commands queued deeper play after and below shallower ones.</summary>
	public class FSimSubStepManager
	{
		public int Depth { get; private set; }

		public void PushLowerAndDelay() { Depth++; }
		public void Pop_PushLowerAndDelay() { Depth--; }
	}

	/// <summary>The named integer variables that triggers and effects read and set.</summary>
	public class FSimTriggers
	{
		readonly Dictionary<string, FSimTriggerVariable> mVariables = new Dictionary<string, FSimTriggerVariable>();

		public FSimTriggerVariable GetVariable(string name)
		{
			FSimTriggerVariable variable;
			return name != null && mVariables.TryGetValue(name, out variable) ? variable : null;
		}

		/// <summary>Null for an empty name.</summary>
		public FSimTriggerVariable GetOrCreateVariable(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			FSimTriggerVariable variable = GetVariable(name);
			if (variable == null)
				mVariables[name] = variable = new FSimTriggerVariable(name);
			return variable;
		}
	}

	public class FSimTriggerVariable
	{
		public FSimTriggerVariable(string name) { Name = name; }

		public string Name { get; private set; }
		public int Value { get; private set; }

		public void SetValue(int value) { Value = value; }
	}
}
