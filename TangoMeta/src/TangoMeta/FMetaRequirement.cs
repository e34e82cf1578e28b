using System.Linq;
using System.Reflection;
using System.Xml;
using System.Collections.Generic;

namespace TangoMeta
{
	/// <summary>A condition on a player with a measurable progress: met when the progress reaches Value.</summary>
	public abstract class FMetaRequirement
	{
		public int Value { get; set; }

		/// <summary>Met while the progress is at most Value instead (e.g. a teaching quest for a player who has not yet done what it teaches).</summary>
		public bool AtMost { get; set; }

		public abstract int GetProgress(FMetaRequirementData data);

		public bool Check(FMetaRequirementData data) { return AtMost ? GetProgress(data) <= Value : GetProgress(data) >= Value; }

		/// <summary>A requirement from its element: Stat (with an optional Identifier), or PlayerLevel; null for neither. AtMost="1" turns it into an upper bound.</summary>
		public static FMetaRequirement LoadXml(XmlElement element)
		{
			int value = element.GetAttrib("Value", 0);
			bool atMost = element.GetAttrib("AtMost", false);
			if (element.GetAttrib("Stat") != null)
				return new FMetaRequirementStatsInt { StatName = element.GetAttrib("Stat"), Identifier = element.GetAttrib("Identifier"), Value = value, AtMost = atMost };
			if (element.GetAttrib("PlayerLevel", false))
				return new FMetaRequirementPlayerLevel { Value = value, AtMost = atMost };
			return null;
		}
	}

	/// <summary>A counter of the player's stats: the Identifier's count in the collection StatName, or all its counts without one.</summary>
	public class FMetaRequirementStatsInt : FMetaRequirement
	{
		public string StatName { get; set; }
		public string Identifier { get; set; }

		public override int GetProgress(FMetaRequirementData data)
		{
			PropertyInfo stat = typeof(IPlayerStats).GetProperty(StatName);
			Dictionary<string, ulong> counts = data.PlayerStats == null || stat == null ? null : stat.GetValue(data.PlayerStats) as Dictionary<string, ulong>;
			if (counts == null)
				return 0;
			ulong count;
			return (int)(Identifier == null ? counts.Values.Aggregate(0UL, (a, b) => a + b) : counts.TryGetValue(Identifier, out count) ? count : 0);
		}
	}

	public class FMetaRequirementPlayerLevel : FMetaRequirement
	{
		public override int GetProgress(FMetaRequirementData data) { return data.PlayerMeta == null ? 0 : data.PlayerMeta.PlayerLevel; }
	}
}
