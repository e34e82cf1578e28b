/*
 * Renames a deck after checking that the old name exists and that the new one is usable and free.
 * The rename is committed in one call with a Set change that names the deck again under its new
 * name, when the renamed deck is the current one.
 */
namespace TangoMeta
{
	/// <summary>Renames a deck to a name no other deck has; the current deck keeps being current under its new name.</summary>
	public class FMetaCommandRenameDeck : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string OriginalDeckName { get; set; }
		public string NewDeckName { get; set; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			if (playerMeta.SimDecks.GetDeck(OriginalDeckName) == null)
				return Result(FMetaCommandValidity.GenericError, "Deck '{0}' does not exist", OriginalDeckName);
			// Renaming a deck to its own name is refused here, since GetDeck then finds that same
			// deck under NewDeckName.
			if (!FCoreUtil.Valid(NewDeckName) || playerMeta.SimDecks.GetDeck(NewDeckName) != null)
				return Result(FMetaCommandValidity.GenericError, "Deck name '{0}' is empty or taken", NewDeckName);
			// Example: renaming the current deck "Aggro" to "Fast" commits Rename and then Set
			// "Fast". Renaming any other deck commits Rename with a null in the second place, so
			// the current deck stays as it was.
			return Success(playerMeta.CommitChanges(
				new FMetaChangeDeck { Verb = MetaChangeVerb.Rename, OriginalDeckName = OriginalDeckName, DeckName = NewDeckName },
				playerMeta.SimDecks.CurrentDeckName == OriginalDeckName ? new FMetaChangeDeck { Verb = MetaChangeVerb.Set, DeckName = NewDeckName } : null));
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			OriginalDeckName = reader.ReadNullableString();
			NewDeckName = reader.ReadNullableString();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(OriginalDeckName);
			writer.WriteNullableString(NewDeckName);
		}
	}
}
