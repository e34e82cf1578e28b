using System;
using System.Collections.Generic;

namespace TangoSim
{
	/// <summary>A unit stat that buffs and gear may change.</summary>
	public class FSimUnitStat
	{
		public FSimUnitStat(int value) { Value = value; }

		public int Value { get; set; }
	}

	/// <summary>
	/// A unit on the board. At 0 hitpoints a unit is knocked out (KO) and stays on its tile, unless the
	/// hit executes it, which kills it and takes it off the board.
	/// </summary>
	public partial class FSimUnit
	{
		bool mAttackedThisTurn;

		public FSimUnit(FSimWorld world, FSimProtoUnit proto, FSimPlayer player, FPoint2 position)
		{
			SimWorld = world;
			ProtoUnit = proto;
			Player = player;
			Position = position;
			SimID = new FSimID(FSimID.IDTypes.Unit, world.NextID());
			Alive = true;
			Hitpoints = proto.BaseHitpoints;
			MaximumHitpoints = new FSimUnitStat(proto.BaseHitpoints);
			Damage = new FSimUnitStat(proto.BaseDamage);
			BaseHeal = new FSimUnitStat(0);
			Chain = new FSimUnitStat(0);
			Smash = new FSimUnitStat(0);
			Pierce = new FSimUnitStat(0);
			Critical = new FSimUnitStat(0);
			Knockback = new FSimUnitStat(0);
			Gears = new List<FSimGear>();
		}

		public FSimWorld SimWorld { get; private set; }
		public FSimProtoUnit ProtoUnit { get; private set; }
		public FSimPlayer Player { get; private set; }
		public int PlayerID { get { return Player.ID; } }
		public FSimID SimID { get; private set; }
		public int ID { get { return SimID.ID; } }
		public FPoint2 Position { get; set; }
		public int Hitpoints { get; private set; }
		public bool Alive { get; internal set; }
		public bool IsKO { get; private set; }
		public bool IsStunned { get; set; }
		public List<FSimGear> Gears { get; private set; }

		public FSimUnitStat MaximumHitpoints { get; private set; }
		public FSimUnitStat Damage { get; private set; }
		public FSimUnitStat BaseHeal { get; private set; }
		/// <summary>How many targets one attack reaches; 0 or 1 for the primary target only.</summary>
		public FSimUnitStat Chain { get; private set; }
		/// <summary>Extra damage against a target that cannot move.</summary>
		public FSimUnitStat Smash { get; private set; }
		public FSimUnitStat Pierce { get; private set; }
		/// <summary>Chance in percent that a hit is critical and does double damage.</summary>
		public FSimUnitStat Critical { get; private set; }
		/// <summary>Tiles a hit hero is pushed away.</summary>
		public FSimUnitStat Knockback { get; private set; }

		/// <summary>Set while a hit is taken so that the KO spell, death spell and KO passives run later.</summary>
		public bool DelayKoSpell { get; set; }
		public bool DelayDeathSpell { get; set; }
		public bool DelayKOPassive { get; set; }

		public bool IsTag(string tag) { return ProtoUnit.Tags.Contains(tag); }

		/// <summary>All tags must hold; "Enemy" and "Ally" are seen from player, "KO" is the unit's state.</summary>
		public bool IsTags(FSimPlayer player, List<string> tags)
		{
			foreach (string tag in tags)
			{
				bool holds = tag == "Enemy" ? !player.IsAlly(PlayerID) : tag == "Ally" ? player.IsAlly(PlayerID) : tag == "KO" ? IsKO : IsTag(tag);
				if (!holds)
					return false;
			}
			return true;
		}

		public FSimSpell FindSpell(string name) { return ProtoUnit.Spells.Find(s => s.Name == name); }
		public FSimGear GetGearByProtoGearName(string name) { return Gears.Find(g => g.ProtoGear.Name == name); }

		/// <summary>The gear that adds to this unit's damage, if any.</summary>
		public FSimGear GetDamageGear() { return Gears.Find(g => g.ProtoGear.DamageBonus > 0); }

		public int GetDamage()
		{
			int damage = Damage.Value;
			foreach (FSimGear gear in Gears)
				damage += gear.ProtoGear.DamageBonus;
			return damage;
		}

		public int GetDamageArea() { return ProtoUnit.DamageArea; }
		public void SetAttackedThisTurn(bool attacked) { mAttackedThisTurn = attacked; }

		public bool GetCanMove(bool ignoreStun, bool ignoreKO, bool requireMoveable)
		{
			return (!requireMoveable || ProtoUnit.Moveable) && (ignoreKO || !IsKO) && (ignoreStun || !IsStunned);
		}

		/// <summary>
		/// Takes a hit and returns the damage dealt. A critical roll doubles it. Reaching 0 hitpoints is a
		/// fatal hit: the unit is knocked out when knockOut is set, else it dies; an executing hit (knockOut
		/// false) on a unit already knocked out kills it without counting as fatal.
		/// </summary>
		public int TakeDamage(int amount, FSimID sourceID, FSimID secondarySourceID, bool knockOut, bool ignoreShield, FSimSpell spell, bool callRevenge,
			out bool tookFatalHit, int pierce, int poisonDamageMultiplier, int critical, out bool wasCrit, bool showDamage, string waitTag)
		{
			tookFatalHit = false;
			wasCrit = false;
			if (!Alive || amount <= 0)
				return 0;
			wasCrit = critical > 0 && SimWorld.Random.RangeIntExclusive(0, 100) < critical;
			if (wasCrit)
				amount *= 2;
			if (Hitpoints == 0)
			{
				if (IsKO && !knockOut)
					SimWorld.DestroyUnit(this, true, true, "Death", sourceID, "");
				return 0;
			}
			int dealt = Math.Min(amount, Hitpoints);
			Hitpoints -= dealt;
			if (Hitpoints > 0)
				return dealt;
			tookFatalHit = true;
			if (!knockOut)
				SimWorld.DestroyUnit(this, true, true, "Death", sourceID, "");
			else
			{
				IsKO = true;
				if (DelayKOPassive && SimWorld.CurrentDelayedKOPassiveUnitlList != null)
					SimWorld.CurrentDelayedKOPassiveUnitlList.Add(this);
				else
					SimWorld.CheckKODSpells(this);
			}
			return dealt;
		}

		/// <summary>Heals up to the maximum and returns the hitpoints gained.</summary>
		public int TakeHeal(int amount, FSimID sourceID, FSimID secondarySourceID, bool showHeal, bool fromRevenge, FSimSpell spell)
		{
			int healed = Math.Max(0, Math.Min(amount, MaximumHitpoints.Value - Hitpoints));
			Hitpoints += healed;
			return healed;
		}

		public void SetHitpoints(int hitpoints, FSimID sourceID, FSimID secondarySourceID, bool showChange, bool allowKO, int damageShown, int healShown,
			bool silent, FSimSpell spell, bool force)
		{
			Hitpoints = Math.Max(0, hitpoints);
		}

		/// <summary>False when there is no new owner or it is the current one.</summary>
		public bool ConvertPlayer(FSimPlayer newOwner)
		{
			if (newOwner == null || newOwner == Player)
				return false;
			Player = newOwner;
			return true;
		}

		/// <summary>
		/// Casts the spell at the target. A delayable cast made while the world collects delayed spells is
		/// queued there instead.
		/// </summary>
		public void DoSpell(FSimID sourceID, FSimID secondarySourceID, FSimID targetID, FSimSpell spell, bool revenge, bool free, bool delayable)
		{
			if (spell == null)
				return;
			if (delayable && SimWorld.CurrentDelayedSpellList != null)
			{
				SimWorld.CurrentDelayedSpellList.Add(new FDelayedSpellInvoke(this, sourceID, secondarySourceID, targetID, spell, revenge));
				return;
			}
			FSimTargetData parms = new FSimTargetData { SourceID = sourceID, SecondarySourceID = secondarySourceID, Revenge = revenge };
			parms.Targets.Add(targetID);
			spell.Invoke(this, parms);
		}

		/// <summary>A standing unit strikes back at its attacker with its Attack spell; false when it cannot.</summary>
		public bool DoRevenge(FSimUnit attacker)
		{
			FSimSpell attack = FindSpell("Attack");
			if (!Alive || IsKO || IsStunned || attack == null)
				return false;
			DoSpell(SimID, FSimID.Invalid, attacker.SimID, attack, true, false, false);
			return true;
		}
	}
}
