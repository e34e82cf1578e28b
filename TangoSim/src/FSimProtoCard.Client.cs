using System.Collections.Generic;
using System.Linq;

namespace TangoSim
{
	/// <summary>What the collection and deck pages show of a faction (optional attributes of Factions.xml).</summary>
	public partial class FSimFaction
	{
		/// <summary>A faction whose cards go in any deck; it has no poster or deck of its own.</summary>
		public bool Neutral { get; set; }
		public bool ShowInCollection { get; set; }
		public int PosterOrder { get; set; }
		public string DeckArt { get; set; }
		/// <summary>Hex colours of the collection's progress bar.</summary>
		public string ProgressColor { get; set; }
		public string ProgressColorLight { get; set; }
	}

	public static partial class FSimFactionManager
	{
		public static int NumberFactions { get { return sFactions.Count; } }

		public static FSimFaction GetFactionByIndex(int index) { return index >= 0 && index < sFactions.Count ? sFactions[index] : null; }
	}

	public partial class FSimDeck
	{
		/// <summary>The deck holds the full card count.</summary>
		public bool GetIsDeckFull() { return Cards.Count >= cDefaultCardLimit; }
	}

	public partial class FSimProtoCard
	{
		/// <summary>The copies of the card a deck may hold.</summary>
		public int DeckLimit { get; set; }
		/// <summary>The unit a summon card puts on the board.</summary>
		public string SummonUnit { get; set; }

		public string GetSummonProtoUnit() { return SummonUnit; }
	}

	public static partial class FSimProtoCardManager
	{
		/// <summary>Adds the faction's cards to the list; with deckCardsOnly, only those decks may hold.</summary>
		public static void GetProtoCardsByFactionDBID(int factionDBID, bool deckCardsOnly, List<FSimProtoCard> cards)
		{
			cards.AddRange(sCards.Where(c => c.FactionID == factionDBID && (!deckCardsOnly || c.UseableInPlayerDecks)));
		}
	}
}
