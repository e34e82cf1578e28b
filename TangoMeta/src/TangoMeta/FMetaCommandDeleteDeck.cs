/*
 * Predicted command that removes a named deck and, when it was the current deck, makes another
 * deck current in the same commit.
 */
using System.Linq;

namespace TangoMeta
{
	/// <summary>Deletes a deck; when it was current, the first remaining deck (or none) becomes current.</summary>
	public class FMetaCommandDeleteDeck : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string DeckName { get; set; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			if (playerMeta.SimDecks.GetDeck(DeckName) == null)
				return Result(FMetaCommandValidity.GenericError, "Deck '{0}' does not exist", DeckName);
			// Picked before the removal: the first deck whose name differs. Example: with decks A,
			// B and C, deleting the current deck A makes B current; deleting the only deck gives
			// null.
			string nextCurrent = playerMeta.SimDecks.Decks.Select(d => d.Name).FirstOrDefault(n => n != DeckName);
			// The Set change is added only when the deleted deck is current; otherwise null is
			// passed in its place.
			return Success(playerMeta.CommitChanges(
				new FMetaChangeDeck { Verb = MetaChangeVerb.Remove, DeckName = DeckName },
				playerMeta.SimDecks.CurrentDeckName == DeckName ? new FMetaChangeDeck { Verb = MetaChangeVerb.Set, DeckName = nextCurrent } : null));
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			DeckName = reader.ReadNullableString();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(DeckName);
		}
	}
}
