/*
 * Takes one copy of a named card out of a named deck after checking three things: the deck exists,
 * the card is in the catalogue and the deck holds it. The change is committed through the profile,
 * and the delta it returns becomes the result.
 */
using TangoSim;

namespace TangoMeta
{
	/// <summary>Takes one copy of a card out of a deck.</summary>
	public class FMetaCommandRemoveCardFromDeck : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string DeckName { get; set; }
		public string CardName { get; set; }

		/// <summary>
		/// Runs as MasterOnly, unlike the Predicted strategy most commands here use.
		/// </summary>
		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FSimDeck deck = playerMeta.SimDecks.GetDeck(DeckName);
			if (deck == null)
				return Result(FMetaCommandValidity.GenericError, "Deck '{0}' does not exist", DeckName);
			FSimProtoCard card = FSimProtoCardManager.GetProtoCard(CardName);
			// A name missing from the catalogue and a name the deck lacks give the same
			// InvalidCard result.
			if (card == null || !deck.Cards.Contains(CardName))
				return Result(FMetaCommandValidity.InvalidCard, "Deck '{0}' holds no '{1}'", DeckName, CardName);
			return Success(playerMeta.CommitChanges(new FMetaChangeDeckCard { Verb = MetaChangeVerb.Decrement, DeckName = DeckName, CardDBID = card.DBID, Quantity = -1 }));
		}

		/// <summary>
		/// Reads past the leading version number, then reads the two names in the order
		/// ChildBinWrite writes them.
		/// </summary>
		protected override bool ChildBinRead(FBinReader reader)
		{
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
