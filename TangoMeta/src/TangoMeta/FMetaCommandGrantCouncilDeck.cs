/*
 * Gives the Council faction's starter set. For each deck-usable Council card it ensures one copy,
 * and if the player has no deck by the faction's name it creates that deck holding one of each
 * card. It then sets the starter-deck flag. All changes collect in one delta before a single save,
 * and a missing Council faction fails with GenericError and changes nothing.
 */
using System;
using System.Linq;
using TangoSim;

namespace TangoMeta.MetaCommands.Restricted
{
	/// <summary>Gives the Council starter deck: a copy of each Council deck card and, unless the player has one, a deck of them.</summary>
	public class FMetaCommandGrantCouncilDeck : FMetaCommand, IMetaCommandRestricted
	{
		const uint cCurrentBinaryVersion = 0;

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FSimFaction council = FSimFactionManager.GetFaction("Council");
			if (council == null)
				return Result(FMetaCommandValidity.GenericError, "There is no Council faction");
			FMetaCommandDelta delta = new FMetaCommandDelta();
			// The card list is built once as an array because both the card grants and the deck
			// contents walk it.
			FSimProtoCard[] cards = FSimProtoCardManager.Cards.Where(c => c.UseableInPlayerDecks && c.FactionID == council.DBID).ToArray();
			foreach (FSimProtoCard card in cards)
				playerMeta.ApplyChange(new FMetaChangeCard { Verb = MetaChangeVerb.Ensure, CardName = card.Name, CardDBID = card.DBID, Quantity = 1 }, delta);
			if (playerMeta.SimDecks.GetDeck(council.Name) == null)
			{
				// The deck is created before its cards because each deck-card change names the
				// deck by the faction name.
				playerMeta.ApplyChange(new FMetaChangeDeck { Verb = MetaChangeVerb.Create, FactionDBID = council.DBID, DeckGUID = Guid.NewGuid(), DeckName = council.Name }, delta);
				foreach (FSimProtoCard card in cards)
					playerMeta.ApplyChange(new FMetaChangeDeckCard { Verb = MetaChangeVerb.Create, DeckName = council.Name, CardDBID = card.DBID, Quantity = 1 }, delta);
			}
			// The flag is set whether or not a deck was created above.
			playerMeta.ApplyChange(new FMetaChangeFlag { Verb = MetaChangeVerb.Set, Flag = PlayerFlags.HasLootedCouncilStarterDeck }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
		}
	}
}
