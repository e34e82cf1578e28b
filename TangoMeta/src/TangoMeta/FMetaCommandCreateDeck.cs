/*
 * Adds a new empty deck after three checks: the name must be valid and unused, the faction DBID
 * must exist, and CanCreateDeck must allow another deck. The deck gets a GUID made here. When
 * MakeCurrent is set, a second change in the same commit makes it the current deck.
 */
using System;
using TangoSim;

namespace TangoMeta
{
	/// <summary>Creates an empty deck of a faction under a new name, within the deck limit; server only, as the server picks its GUID.</summary>
	public class FMetaCommandCreateDeck : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string DeckName { get; set; }
		public int FactionID { get; set; }
		public bool MakeCurrent { get; set; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			// Deck names are unique among the player's decks, so looking up GetDeck by name finds
			// a clash.
			if (!FCoreUtil.Valid(DeckName) || playerMeta.SimDecks.GetDeck(DeckName) != null)
				return Result(FMetaCommandValidity.GenericError, "Deck name '{0}' is empty or taken", DeckName);
			if (FSimFactionManager.GetFactionByDBID(FactionID) == null)
				return Result(FMetaCommandValidity.GenericError, "Faction {0} does not exist", FactionID);
			if (!playerMeta.CanCreateDeck())
				return Result(FMetaCommandValidity.GenericError, "Player already has {0} decks", playerMeta.SimDecks.Decks.Count);
			// The Create change comes first, so the Set change names a deck that exists; null
			// stands for no second change when MakeCurrent is false.
			return Success(playerMeta.CommitChanges(
				new FMetaChangeDeck { Verb = MetaChangeVerb.Create, FactionDBID = FactionID, DeckGUID = Guid.NewGuid(), DeckName = DeckName },
				MakeCurrent ? new FMetaChangeDeck { Verb = MetaChangeVerb.Set, DeckName = DeckName } : null));
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			// Version word, ignored; DeckName, FactionID and MakeCurrent follow in write order.
			reader.ReadUInt();
			DeckName = reader.ReadNullableString();
			FactionID = reader.ReadInt();
			MakeCurrent = reader.ReadBool();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(DeckName);
			writer.Write(FactionID);
			writer.Write(MakeCurrent);
		}
	}
}
