using System.Collections.Generic;
using System.Xml;
using TangoMeta;

namespace TangoSim
{
	/// <summary>The data a kind of unit is made from.</summary>
	public class FSimProtoUnit
	{
		public enum DamageAreaPatterns { Square, Line }

		public FSimProtoUnit(string name)
		{
			Name = name;
			Moveable = true;
			PoisonUnitDamageMultiplier = 2;
			Tags = new HashSet<string>();
			Spells = new List<FSimSpell>();
		}

		public string Name { get; private set; }
		public int BaseHitpoints { get; set; }
		public int BaseDamage { get; set; }
		public bool Moveable { get; set; }
		/// <summary>Its hits kill outright instead of knocking out.</summary>
		public bool Execute { get; set; }
		public int PoisonUnitDamageMultiplier { get; set; }
		public int ChainDistance { get; set; }
		public int ChainAngle { get; set; }
		public int DamageArea { get; set; }
		public DamageAreaPatterns DamageAreaPattern { get; set; }
		public FSimSpell DamageDealtSpell { get; set; }
		public FSimSpell KillSpell { get; set; }
		public FSimSpell KOSpell { get; set; }
		public HashSet<string> Tags { get; private set; }
		public List<FSimSpell> Spells { get; private set; }
		public IClientInfo ClientInfo { get; set; }
	}

	/// <summary>The proto units by name.</summary>
	public static class FSimProtoUnitManager
	{
		static readonly Dictionary<string, FSimProtoUnit> sProtoUnits = new Dictionary<string, FSimProtoUnit>();

		public static void Add(FSimProtoUnit protoUnit) { sProtoUnits[protoUnit.Name] = protoUnit; }

		/// <summary>The units a card summons (Units.xml): each one's name, hit points and damage.</summary>
		public static bool LoadXml(XmlElement root)
		{
			foreach (XmlElement e in FMeta.Elements(root, "Unit"))
				Add(new FSimProtoUnit(e.GetAttrib("Name")) { BaseHitpoints = e.GetAttrib("Hitpoints", 0), BaseDamage = e.GetAttrib("Damage", 0) });
			return sProtoUnits.Count > 0;
		}

		public static FSimProtoUnit GetProtoUnit(string name)
		{
			FSimProtoUnit protoUnit;
			return name != null && sProtoUnits.TryGetValue(name, out protoUnit) ? protoUnit : null;
		}
	}

	/// <summary>The data a kind of gear is made from.</summary>
	public class FSimProtoGear
	{
		public FSimProtoGear(string name) { Name = name; }

		public string Name { get; private set; }
		/// <summary>Added to the wearer's damage.</summary>
		public int DamageBonus { get; set; }
		/// <summary>Hits with this gear kill outright.</summary>
		public bool Execute { get; set; }
		public FSimSpell DamageDealtSpell { get; set; }
	}

	/// <summary>The proto gears by name.</summary>
	public static class FSimProtoGearManager
	{
		static readonly Dictionary<string, FSimProtoGear> sProtoGears = new Dictionary<string, FSimProtoGear>();

		public static void Add(FSimProtoGear protoGear) { sProtoGears[protoGear.Name] = protoGear; }

		public static FSimProtoGear GetProtoGear(string name)
		{
			FSimProtoGear protoGear;
			return name != null && sProtoGears.TryGetValue(name, out protoGear) ? protoGear : null;
		}
	}

	/// <summary>A piece of gear worn by a unit.</summary>
	public class FSimGear
	{
		public FSimGear(FSimWorld world, FSimProtoGear protoGear)
		{
			ProtoGear = protoGear;
			SimID = new FSimID(FSimID.IDTypes.Gear, world.NextID());
		}

		public FSimProtoGear ProtoGear { get; private set; }
		public FSimID SimID { get; private set; }
	}
}
