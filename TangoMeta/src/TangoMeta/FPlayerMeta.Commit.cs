using System.Linq;

namespace TangoMeta
{
public partial class FPlayerMeta
{
	/// <summary>False when the player holds the catalogue's most decks, unless the deck limit is lifted.</summary>
	public bool CanCreateDeck() { return IgnoreDeckLimit || mSimDecks.Decks.Count < FMeta.GameVariables.MaxPlayerDecks; }

	public bool IsNewThing(FNewThing thing) { return NewThingCollection.Contains(thing); }

	public bool OwnsVanityOption(int optionDBID) { return mVanityOptionsOwned.Contains(optionDBID); }

	/// <summary>
	/// Applies a command's changes (nulls skipped) through their handlers, as the other end will, saves, and
	/// returns them as the delta for the other end.
	/// </summary>
	public FMetaCommandDelta CommitChanges(params FMetaChange[] changes)
	{
		FMetaCommandDelta delta = new FMetaCommandDelta();
		delta.Changes.AddRange(changes.Where(c => c != null));
		ApplyDelta(delta, null);
		Save(overrideCommandProtection: true);
		return delta;
	}
}
}
