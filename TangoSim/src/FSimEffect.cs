using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using BXPCore;

namespace TangoSim
{
	/// <summary>
	/// One step of a spell, loaded from XML. ApplyUnit works with a unit, ApplyWorld with the world,
	/// AIApplyUnit with the AI's copy of the world; the base does nothing.
	/// </summary>
	public class FSimEffect
	{
		public string Name { get; protected set; }
		/// <summary>The visualizer event that commands from this effect wait for.</summary>
		public string WaitEvent { get; protected set; }
		/// <summary>When set, a destroyed unit's wait goes to the spell's source unit.</summary>
		public bool WaitEventToSourceUnit { get; protected set; }
		public FSimSpell Spell { get; internal set; }

		public virtual bool GetDoesDamage() { return false; }
		public virtual bool GetDoesHeal() { return false; }
		public virtual bool GetDoesConvertKO() { return false; }

		public virtual void Init()
		{
			Name = "";
			WaitEvent = "";
			WaitEventToSourceUnit = false;
		}

		public virtual bool LoadXml(XmlElement root)
		{
			Name = root.GetAttrib("Name", Name);
			WaitEvent = root.GetAttrib("WaitEvent", WaitEvent);
			WaitEventToSourceUnit = root.GetAttrib("WaitEventToSourceUnit", WaitEventToSourceUnit);
			return true;
		}

		public FSimEffect DeepCopy()
		{
			FSimEffect copy = (FSimEffect)Activator.CreateInstance(GetType());
			copy.Init();
			DeepCopyData(copy);
			return copy;
		}

		protected virtual void DeepCopyData(FSimEffect effect)
		{
			effect.Name = Name;
			effect.WaitEvent = WaitEvent;
			effect.WaitEventToSourceUnit = WaitEventToSourceUnit;
			effect.Spell = Spell;
		}

		public virtual void SaveInternal(FSavegameWriter writer)
		{
			writer.Write(Name);
			writer.Write(WaitEvent);
			writer.Write(WaitEventToSourceUnit);
		}

		public virtual void LoadInternal(FSavegameReader reader)
		{
			Name = reader.ReadString();
			WaitEvent = reader.ReadString();
			WaitEventToSourceUnit = reader.ReadBool();
		}

		public virtual bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms) { return false; }
		public virtual bool ApplyWorld(FSimWorld simWorld, FSimTargetData parms) { return false; }
		public virtual bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms) { return true; }

		/// <summary>
		/// An integer literal, else the value of the trigger variable of that name, else the last result of
		/// that name in parms (for the unit id when it is valid). ok is false when none fits.
		/// </summary>
		protected int GetValueAsInt(FSimWorld world, FSimTargetData parms, string value, FSimID id, out bool ok)
		{
			int result;
			ok = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
			if (ok)
				return result;
			FSimTriggerVariable variable = world.Triggers.GetVariable(value);
			if (variable != null)
			{
				ok = true;
				return variable.Value;
			}
			FSimTargetResult found = parms == null ? null : parms.Results.FindLast(r => r.Name == value && (id == FSimID.Invalid || r.ID == id));
			ok = found != null && int.TryParse(found.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
			return ok ? result : 0;
		}

		public override string ToString() { return "Name=" + Name; }
	}

	/// <summary>One application of an effect while a spell runs.</summary>
	public class FSimEffectInstance
	{
	}

	/// <summary>Who casts, at what, and the named results the effects of one cast leave for each other.</summary>
	public class FSimTargetData
	{
		public FSimTargetData()
		{
			SourceID = FSimID.Invalid;
			SecondarySourceID = FSimID.Invalid;
			Targets = new List<FSimID>();
			Results = new List<FSimTargetResult>();
		}

		public FSimID SourceID { get; set; }
		public FSimID SecondarySourceID { get; set; }
		/// <summary>Set on a counter-attack, which never calls revenge in turn.</summary>
		public bool Revenge { get; set; }
		public List<FSimID> Targets { get; private set; }
		public List<FSimTargetResult> Results { get; private set; }

		/// <summary>
		/// The one target an effect works on: the result of that name when one is given, else a target that
		/// still exists, picked with random when there are several.
		/// </summary>
		public FSimID GetSimpleLogicalSimID(FSimWorld world, FRandom random, string resultName)
		{
			if (!string.IsNullOrEmpty(resultName))
			{
				FSimTargetResult result = Results.FindLast(r => r.Name == resultName);
				return result == null ? FSimID.Invalid : result.ID;
			}
			List<FSimID> live = Targets.FindAll(t => t.IDType != FSimID.IDTypes.Unit || world.GetUnitByID(t.ID) != null);
			if (live.Count == 0)
				return FSimID.Invalid;
			return live.Count == 1 ? live[0] : live[random.RangeIntExclusive(0, live.Count)];
		}

		public void AddResult(string name, FSimID id, string value) { Results.Add(new FSimTargetResult(name, id, value)); }

		/// <summary>The player that owns the source unit, or the source player itself.</summary>
		public FSimPlayer GetSourcePlayer(FSimWorld world)
		{
			if (SourceID.IDType == FSimID.IDTypes.Player)
				return SourceID.ID < world.Players.Count ? world.Players[SourceID.ID] : null;
			FSimUnit unit = SourceID.IDType == FSimID.IDTypes.Unit ? world.GetUnitByID(SourceID.ID) : null;
			return unit == null ? null : unit.Player;
		}
	}

	public class FSimTargetResult
	{
		public FSimTargetResult(string name, FSimID id, string value) { Name = name; ID = id; Value = value; }

		public string Name { get; private set; }
		public FSimID ID { get; private set; }
		public string Value { get; private set; }
	}
}
