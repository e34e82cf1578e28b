/*
 * Makes a named deck the current one by committing a Set change after checking that the deck
 * exists; the delta CommitChanges returns becomes the result. The binary form is a version number
 * followed by the deck name.
 */
namespace TangoMeta
{
	/// <summary>Makes one of the player's decks the one in use.</summary>
	public class FMetaCommandSetCurrentDeck : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string DeckName { get; set; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			// Only existence is checked, so choosing the deck that is already current still
			// commits a change.
			if (playerMeta.SimDecks.GetDeck(DeckName) == null)
				return Result(FMetaCommandValidity.GenericError, "Deck '{0}' does not exist", DeckName);
			return Success(playerMeta.CommitChanges(new FMetaChangeDeck { Verb = MetaChangeVerb.Set, DeckName = DeckName }));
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
