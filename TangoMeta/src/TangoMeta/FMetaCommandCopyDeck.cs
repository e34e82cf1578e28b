/*
 * Copies one of the player's decks under a new name. It first checks that the source deck exists,
 * that the new name is valid and unused, and that the player may make another deck. If all three
 * pass, it commits a Copy change with a fresh GUID. The binary form is a version number, the two
 * names and the MakeCurrent flag.
 */
using System;
using TangoSim;

namespace TangoMeta
{
	/// <summary>Copies a deck, cards and all, under a new name, within the deck limit; server only, as the server picks the copy's GUID.</summary>
	public class FMetaCommandCopyDeck : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string OriginalDeckName { get; set; }
		public string NewDeckName { get; set; }
		public bool MakeCurrent { get; set; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FSimDeck original = playerMeta.SimDecks.GetDeck(OriginalDeckName);
			if (original == null)
				return Result(FMetaCommandValidity.GenericError, "Deck '{0}' does not exist", OriginalDeckName);
			if (!FCoreUtil.Valid(NewDeckName) || playerMeta.SimDecks.GetDeck(NewDeckName) != null)
				return Result(FMetaCommandValidity.GenericError, "Deck name '{0}' is empty or taken", NewDeckName);
			// The deck limit is checked after the names, so a bad name is reported first. Past it,
			// CurrentDeckName is read while the arguments are built, before CommitChanges runs, so
			// the optional Set change names the deck that was current before the copy.
			if (!playerMeta.CanCreateDeck())
				return Result(FMetaCommandValidity.GenericError, "Player already has {0} decks", playerMeta.SimDecks.Decks.Count);
			// Copying makes the copy current; when it should not be, the current deck is set back.
			return Success(playerMeta.CommitChanges(
				new FMetaChangeDeck { Verb = MetaChangeVerb.Copy, FactionDBID = original.FactionID, DeckGUID = Guid.NewGuid(), DeckName = NewDeckName, OriginalDeckName = OriginalDeckName },
				MakeCurrent ? null : new FMetaChangeDeck { Verb = MetaChangeVerb.Set, DeckName = playerMeta.SimDecks.CurrentDeckName }));
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			// The version number is read but not checked; the fields follow in the order
			// ChildBinWrite writes them.
			reader.ReadUInt();
			OriginalDeckName = reader.ReadNullableString();
			NewDeckName = reader.ReadNullableString();
			MakeCurrent = reader.ReadBool();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(OriginalDeckName);
			writer.WriteNullableString(NewDeckName);
			writer.Write(MakeCurrent);
		}
	}
}
