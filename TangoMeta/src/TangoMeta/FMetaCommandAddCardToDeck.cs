/*
 * Adds one copy of a named card to one of the player's decks after four checks, made in this
 * order: the deck exists, the card exists and may go in player decks, the deck holds fewer copies
 * than the player owns, and the deck is below FSimDeck.cDefaultCardLimit. The first check that
 * fails decides the refusal. On success the change is committed through the player meta and its
 * result returned. The binary form is a version number followed by the two names.
 */
using System.Linq;
using TangoSim;

namespace TangoMeta
{
	/// <summary>Puts a copy of an owned card into a deck that is not full; a deck holds no more copies than the player owns.</summary>
	public class FMetaCommandAddCardToDeck : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string DeckName { get; set; }
		public string CardName { get; set; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FSimDeck deck = playerMeta.SimDecks.GetDeck(DeckName);
			if (deck == null)
				return Result(FMetaCommandValidity.GenericError, "Deck '{0}' does not exist", DeckName);
			FSimProtoCard card = FSimProtoCardManager.GetProtoCard(CardName);
			if (card == null || !card.UseableInPlayerDecks)
				return Result(FMetaCommandValidity.InvalidCard, "Card '{0}' does not exist or cannot go in a deck", CardName);
			// Example: with two copies owned and two already in the deck, 2 >= 2 refuses; with one
			// in the deck, the add goes ahead.
			if (deck.Cards.Count(c => c == CardName) >= playerMeta.CardsOwned(CardName))
				return Result(FMetaCommandValidity.InsufficientResources, "Deck '{0}' already holds every '{1}' the player owns", DeckName, CardName);
			if (deck.Cards.Count >= FSimDeck.cDefaultCardLimit)
				return Result(FMetaCommandValidity.GenericError, "Deck '{0}' is full", DeckName);
			return Success(playerMeta.CommitChanges(new FMetaChangeDeckCard { Verb = MetaChangeVerb.Decrement, DeckName = DeckName, CardDBID = card.DBID, Quantity = 1 }));
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			// The version is read and discarded, and the fields after it must stay in the order
			// ChildBinWrite writes them.
			reader.ReadUInt();
			DeckName = reader.ReadNullableString();
			CardName = reader.ReadNullableString();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(DeckName);
			writer.WriteNullableString(CardName);
		}
	}
}
