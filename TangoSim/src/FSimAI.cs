/*
 * Gives the AI a light copy of a sim world for looking ahead: each real unit becomes an FSimAIUnit
 * holding plain int stats, and summoned units get new ids from a counter. Spells run through each
 * effect's AIApplyUnit against this copy. Area damage calls TakeDamage on each unit. A fatal hit
 * marks the unit KO and either runs its KO spell at once or adds it to
 * CurrentDelayedKOPassiveUnitlList for later. A unit killed by area damage is then removed from
 * Units, so later lookups by id return null.
 */
using System;
using System.Collections.Generic;

namespace TangoSim
{
	/// <summary>
	/// The AI's light copy of a world, for looking ahead: units with plain int stats, changed freely
	/// without touching the real world or queueing visualizer commands.
	/// </summary>
	public class FSimAIWorld
	{
		/// <summary>
		/// The id for the next summoned unit, one past the highest id copied from the real world,
		/// so summons never reuse a real unit's id: with units 3 and 9 the first summon gets 10.
		/// </summary>
		int mNextID;

		public FSimAIWorld(FSimWorld world)
		{
			Width = world.Width;
			Height = world.Height;
			Units = new List<FSimAIUnit>();
			foreach (FSimUnit unit in world.Units)
			{
				Units.Add(new FSimAIUnit(unit));
				mNextID = Math.Max(mNextID, unit.ID + 1);
			}
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
		public List<FSimAIUnit> Units { get; private set; }

		/// <summary>While set, units knocked out with DelayKOPassive are collected here for CheckKODUnitSpells.</summary>
		public List<FSimAIUnit> CurrentDelayedKOPassiveUnitlList { get; set; }

		/// <summary>
		/// A linear search on the numeric part of the id; it returns null once the unit has been
		/// destroyed in this copy.
		/// </summary>
		public FSimAIUnit GetUnit(int id) { return Units.Find(u => u.SimID.ID == id); }

		/// <summary>As FSimWorld.FindChainTarget.</summary>
		public bool FindChainTarget(FSimAIUnit unit, List<FSimAIUnit> targets, int distance, int angle, bool heal, bool convertKO)
		{
			// targets must hold at least one unit: the last is the chain's current end, and the
			// unit before it, or the caster when there is only one, is passed to PickChainTarget
			// as the point the chain comes from.
			FSimAIUnit last = targets[targets.Count - 1];
			FPoint2 from = targets.Count > 1 ? targets[targets.Count - 2].Position : unit.Position;
			// Never the caster or a unit already in the chain. A healing chain takes living
			// allies; any other chain takes enemies whose KO state equals convertKO.
			List<FSimAIUnit> candidates = Units.FindAll(u => u != unit && !targets.Contains(u)
				&& (heal ? unit.Player.IsAlly(u.Player) && !u.KO : !unit.Player.IsAlly(u.Player) && u.KO == convertKO));
			FSimAIUnit next = FSimWorld.PickChainTarget(candidates, from, last.Position, distance, angle, u => u.Position, u => u.SimID.ID);
			if (next == null)
				return false;
			targets.Add(next);
			return true;
		}

		/// <summary>As FSimWorld.DoAreaDamage, on the source's enemies; units brought to 0 are removed.</summary>
		public void DoAreaDamage(FSimID sourceID, FPoint2 targetPos, FPoint2 attackerPos, int area, int damage, FSimProtoUnit.DamageAreaPatterns pattern, List<FSimID> skip)
		{
			FSimAIUnit source = GetUnit(sourceID.ID);
			// Loops over a snapshot because DestroyUnit removes from Units inside the loop, which
			// would break enumeration of the live list.
			foreach (FSimAIUnit u in Units.ToArray())
			{
				// Skips listed ids, units outside the pattern and the source's allies; once the
				// source is gone from this world, no unit is skipped as an ally.
				if (skip.Contains(u.SimID) || (source != null && source.Player.IsAlly(u.Player)) || !FSimWorld.InDamageArea(pattern, attackerPos, targetPos, area, u.Position))
					continue;
				bool fatal;
				// Area damage here always uses pierce 0 and always knocks out, so the KO handling
				// in TakeDamage runs before the unit is removed.
				u.TakeDamage(sourceID, this, damage, 0, true, out fatal);
				if (fatal)
					DestroyUnit(u);
			}
		}

		public void DestroyUnit(FSimAIUnit unit) { Units.Remove(unit); }

		public void SlideUnit(FSimAIUnit unit, FSimWorld.SlideUnitDirections direction, int distance, bool knockback)
		{
			// SlideEnd is given a test that reports a tile as blocked when any unit in this copy
			// stands on its x and z.
			unit.Position = FSimWorld.SlideEnd(unit.Position, direction, distance, Width, Height, tile => Units.Exists(u => u.Position.x == tile.x && u.Position.z == tile.z));
		}

		public FSimAIUnit SummonUnit(FSimProtoUnit protoUnit, FPoint2 position, FSimPlayer player)
		{
			// The post-increment hands out the current counter and moves it on, so each summon
			// gets a distinct id.
			FSimAIUnit unit = new FSimAIUnit(protoUnit, player, position, new FSimID(FSimID.IDTypes.Unit, mNextID++));
			Units.Add(unit);
			return unit;
		}

		/// <summary>Runs a knocked-out unit's KO spell.</summary>
		public void CheckKODUnitSpells(FSimAIUnit unit)
		{
			// The KO spell runs with the knocked-out unit as both source and target.
			if (unit.ProtoUnit.KOSpell != null)
				unit.DoSpell(unit.SimID, unit.SimID, unit.ProtoUnit.KOSpell, this);
		}
	}

	/// <summary>A unit in the AI's copy of the world.</summary>
	public class FSimAIUnit
	{
		/// <summary>
		/// Starts at full prototype hitpoints and damage; stats not set here stay 0 or false.
		/// CanRevenge is true only when the prototype has a spell named exactly "Attack".
		/// </summary>
		public FSimAIUnit(FSimProtoUnit protoUnit, FSimPlayer player, FPoint2 position, FSimID simID)
		{
			ProtoUnit = protoUnit;
			Player = player;
			Position = position;
			SimID = simID;
			MaximumHitpoints = Hitpoints = protoUnit.BaseHitpoints;
			Attack = protoUnit.BaseDamage;
			ChainDistance = protoUnit.ChainDistance;
			ChainAngle = protoUnit.ChainAngle;
			DamageArea = protoUnit.DamageArea;
			CanRevenge = protoUnit.Spells.Exists(s => s.Name == "Attack");
		}

		/// <summary>
		/// Runs the prototype constructor first and then overwrites with the live unit's current
		/// values; ChainDistance, ChainAngle and DamageArea keep the prototype's values, while
		/// Dodge, Rooted, Poison and DelayKOPassive stay 0 or false.
		/// </summary>
		public FSimAIUnit(FSimUnit unit) : this(unit.ProtoUnit, unit.Player, unit.Position, unit.SimID)
		{
			Hitpoints = unit.Hitpoints;
			MaximumHitpoints = unit.MaximumHitpoints.Value;
			Attack = unit.GetDamage();
			Heal = unit.BaseHeal.Value;
			Chain = unit.Chain.Value;
			Smash = unit.Smash.Value;
			Pierce = unit.Pierce.Value;
			Knockback = unit.Knockback.Value;
			KO = unit.IsKO;
			Stunned = unit.IsStunned;
		}

		public FSimProtoUnit ProtoUnit { get; private set; }
		public FSimPlayer Player { get; private set; }
		public FPoint2 Position { get; set; }
		public FSimID SimID { get; private set; }
		public int Hitpoints, MaximumHitpoints, Attack, Heal, Chain, ChainDistance, ChainAngle, Smash, Pierce, Knockback, DamageArea;
		/// <summary>Chance in percent to dodge; 100 or more dodges every primary hit.</summary>
		public int Dodge;
		public bool KO, Stunned, Rooted, Poison, CanRevenge, DelayKOPassive;

		/// <summary>
		/// Matches on the name alone and returns null when the prototype has no such spell.
		/// </summary>
		public FSimSpell GetSpell(string name, FSimAIUnit target) { return ProtoUnit.Spells.Find(s => s.Name == name); }

		/// <summary>Runs each effect of the spell in the AI world.</summary>
		public void DoSpell(FSimID sourceID, FSimID targetID, FSimSpell spell, FSimAIWorld world, bool revenge = false)
		{
			// A null spell does nothing, so callers can pass a lookup result straight in.
			if (spell == null)
				return;
			// Every effect gets the same target data: the source, one target and the revenge flag.
			FSimTargetData parms = new FSimTargetData { SourceID = sourceID, Revenge = revenge };
			parms.Targets.Add(targetID);
			foreach (FSimEffect effect in spell.Effects)
				effect.AIApplyUnit(this, world, parms);
		}

		/// <summary>As FSimUnit.TakeDamage without the critical roll; fatal when hitpoints reach 0.</summary>
		public void TakeDamage(FSimID sourceID, FSimAIWorld world, int amount, int pierce, bool knockOut, out bool tookFatalHit)
		{
			int before = Hitpoints;
			// Negative amounts count as 0 and hitpoints never drop below 0.
			Hitpoints = Math.Max(0, Hitpoints - Math.Max(0, amount));
			// Fatal only on the hit that takes hitpoints from above 0 to 0: 5 hitpoints taking 8
			// ends at 0 and is fatal, while a unit already at 0 is not hit fatally again.
			tookFatalHit = before > 0 && Hitpoints == 0;
			// Without a fatal hit, or when knockOut is false, the unit stays not KO and no KO
			// spell runs.
			if (!tookFatalHit || !knockOut)
				return;
			KO = true;
			// While a delayed list is set, units with DelayKOPassive wait in it; every other KO
			// runs its KO spell at once.
			if (DelayKOPassive && world.CurrentDelayedKOPassiveUnitlList != null)
				world.CurrentDelayedKOPassiveUnitlList.Add(this);
			else
				world.CheckKODUnitSpells(this);
		}

		/// <summary>
		/// Clamped to the maximum and ignores negative amounts: 8 of 10 hitpoints healed by 5 ends
		/// at 10.
		/// </summary>
		public void TakeHeal(FSimAIWorld world, int amount) { Hitpoints = Math.Min(MaximumHitpoints, Hitpoints + Math.Max(0, amount)); }
	}
}
