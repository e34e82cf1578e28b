/*
 * Holds a player's decks, each a list of card names with one entry per copy, and the collection
 * that owns them and names the deck in use. Both write their fields in a fixed order that BinRead
 * reads back in the same order. Decks are found and deleted by name, not by their GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TangoSim
{
	/// <summary>A player's deck: its name, faction and card names (a name once per copy).</summary>
	public partial class FSimDeck : IBinReadWrite
	{
		/// <summary>The number of cards a full deck holds.</summary>
		public const int cDefaultCardLimit = 30;

		public Guid DeckGUID { get; private set; }
		public string Name { get; private set; }
		public int FactionID { get; private set; }
		public List<string> Cards { get; private set; }

		/// <summary>
		/// Starts with an empty card list so AddCard works on a deck that was never read.
		/// </summary>
		public FSimDeck() { Cards = new List<string>(); }

		public FSimDeck(Guid deckGUID, string name, int factionID) : this()
		{
			DeckGUID = deckGUID;
			Name = name;
			FactionID = factionID;
		}

		public void SetName(string name) { Name = name; }

		/// <summary>
		/// Appends one copy and checks neither deck size nor per-card limits.
		/// </summary>
		public void AddCard(string cardName) { Cards.Add(cardName); }

		/// <summary>The copies of that card in the deck.</summary>
		public int GetCardCount(string cardName) { return Cards.Count(c => c == cardName); }

		/// <summary>
		/// Removes only the first matching copy, and does nothing when the card is absent.
		/// </summary>
		public void RemoveCard(string cardName) { Cards.Remove(cardName); }

		/// <summary>
		/// Reads guid, name, faction and cards in the same order BinWrite writes them; the card
		/// list read replaces the existing one.
		/// </summary>
		public bool BinRead(FBinReader reader)
		{
			DeckGUID = reader.ReadGuid();
			Name = reader.ReadString();
			FactionID = reader.ReadInt();
			Cards = reader.ReadStringList(false);
			return true;
		}

		public void BinWrite(FBinWriter writer)
		{
			writer.Write(DeckGUID);
			writer.Write(Name);
			writer.Write(FactionID);
			writer.Write(Cards);
		}
	}

	/// <summary>A player's decks and the name of the one in use.</summary>
	public class FSimDeckCollection : IBinReadWrite
	{
		public List<FSimDeck> Decks { get; private set; }
		public string CurrentDeckName { get; set; }

		public FSimDeckCollection() { Decks = new List<FSimDeck>(); }

		public FSimDeck AddDeck(Guid deckGUID, string name, int factionID)
		{
			FSimDeck deck = new FSimDeck(deckGUID, name, factionID);
			Decks.Add(deck);
			return deck;
		}

		/// <summary>
		/// The first deck with that name, or null; names are not kept unique, and DeleteDeck
		/// removes every deck with the name.
		/// </summary>
		public FSimDeck GetDeck(string name) { return Decks.FirstOrDefault(d => d.Name == name); }

		public void DeleteDeck(string name) { Decks.RemoveAll(d => d.Name == name); }

		public bool BinRead(FBinReader reader)
		{
			// Replaces the whole deck list with the decks read.
			Decks = reader.ReadBinaryObjectList<FSimDeck>();
			CurrentDeckName = reader.ReadString();
			return true;
		}

		public void BinWrite(FBinWriter writer)
		{
			writer.WriteBinaryObjectList(Decks);
			writer.Write(CurrentDeckName);
		}
	}
}
