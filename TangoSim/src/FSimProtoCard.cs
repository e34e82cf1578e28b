/*
 * Loads factions and cards from XML elements into static lists that each load replaces wholesale,
 * and looks them up by DBID or name. Each lookup returns the first match or null. A card load
 * succeeds only when every card's faction is already loaded, so factions must be loaded before
 * cards.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TangoMeta;

namespace TangoSim
{
	/// <summary>A faction (Factions.xml).</summary>
	public partial class FSimFaction
	{
		public string Name { get; set; }
		public int DBID { get; set; }
		/// <summary>The number of the faction's UI art.</summary>
		public int UIFactionID { get; set; }
	}

	public static partial class FSimFactionManager
	{
		/// <summary>
		/// Replaced whole on each load and shared by every caller.
		/// </summary>
		static List<FSimFaction> sFactions = new List<FSimFaction>();

		public static bool LoadXml(XmlElement root)
		{
			// Missing attributes take the defaults given here, such as 0 for DBID and true for
			// ShowInCollection.
			sFactions = FMeta.Elements(root, "Faction").Select(e => new FSimFaction { Name = e.GetAttrib("Name"), DBID = e.GetAttrib("DBID", 0), UIFactionID = e.GetAttrib("UIFactionID", 0), Neutral = e.GetAttrib("Neutral", false),
				ShowInCollection = e.GetAttrib("ShowInCollection", true), PosterOrder = e.GetAttrib("PosterOrder", 0), DeckArt = e.GetAttrib("DeckArt"),
				ProgressColor = e.GetAttrib("ProgressColor"), ProgressColorLight = e.GetAttrib("ProgressColorLight") }).ToList();
			// Fails only when the root holds no Faction elements.
			return sFactions.Count > 0;
		}

		public static FSimFaction GetFactionByDBID(int dbid) { return sFactions.FirstOrDefault(f => f.DBID == dbid); }

		public static FSimFaction GetFaction(string name) { return sFactions.FirstOrDefault(f => f.Name == name); }
	}

	/// <summary>A card (Cards.xml): its rarity (0 the commonest), faction and whether decks may hold it.</summary>
	public partial class FSimProtoCard
	{
		public string Name { get; set; }
		public int DBID { get; set; }
		public int Rarity { get; set; }
		public int FactionID { get; set; }
		public bool UseableInPlayerDecks { get; set; }
		public string Icon { get; set; }
		/// <summary>The card's kind and traits, e.g. "SummonCard", "SpellCard", "PowerCard", "GearCard".</summary>
		public List<string> Tags { get; set; }

		/// <summary>
		/// A card with no tag list has no tags rather than throwing.
		/// </summary>
		public bool IsTag(string tag) { return Tags != null && Tags.Contains(tag); }

		/// <summary>The card's kind without the "Card" suffix ("Summon", "Spell", "Power", "Gear").</summary>
		public string GetCardTypeString()
		{
			// Uses the first tag ending in "Card": "SummonCard" gives "Summon", and a card with no
			// such tag is treated as "Spell".
			string kind = Tags == null ? null : Tags.FirstOrDefault(t => t.EndsWith("Card"));
			return kind == null ? "Spell" : kind.Substring(0, kind.Length - "Card".Length);
		}
	}

	public static partial class FSimProtoCardManager
	{
		static List<FSimProtoCard> sCards = new List<FSimProtoCard>();

		/// <summary>
		/// Returns the live list, so changes made through it are seen by every lookup.
		/// </summary>
		public static List<FSimProtoCard> Cards { get { return sCards; } }

		public static bool LoadXml(XmlElement root)
		{
			// Tags are split on commas with empty entries dropped and spaces kept:
			// "SummonCard,,Rare" gives "SummonCard" and "Rare", and a missing attribute gives an
			// empty list.
			sCards = FMeta.Elements(root, "Card").Select(e => new FSimProtoCard
			{
				Name = e.GetAttrib("Name"),
				DBID = e.GetAttrib("DBID", 0),
				Rarity = e.GetAttrib("Rarity", 0),
				FactionID = e.GetAttrib("Faction", 0),
				UseableInPlayerDecks = e.GetAttrib("UseableInPlayerDecks", true),
				Icon = e.GetAttrib("Icon"),
				DeckLimit = e.GetAttrib("DeckLimit", 3),
				SummonUnit = e.GetAttrib("Unit"),
				Tags = (e.GetAttrib("Tags") ?? "").Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).ToList(),
			}).ToList();
			LoadRarities(root);
			// The loaded cards stay in place even when this returns false for an empty list or a
			// card whose faction id matches no loaded faction.
			return sCards.Count > 0 && sCards.All(c => FSimFactionManager.GetFactionByDBID(c.FactionID) != null);
		}

		public static FSimProtoCard GetProtoCardByDBID(int dbid) { return sCards.FirstOrDefault(c => c.DBID == dbid); }

		public static FSimProtoCard GetProtoCard(string name) { return sCards.FirstOrDefault(c => c.Name == name); }
	}
}
