using System;
using TangoMeta;
using TangoSim;
using UnityEngine;

/// <summary>A poster of the collection selector: a faction's collection (with the player's card count) or the deck editor.</summary>
public class FCollectionSelectorEntry : FUIScrollListItem
{
	readonly Action<FSimFaction> mSelectAction;
	readonly FSprite mPoster;
	readonly FLabel mTitle;
	readonly FLabel mStatus;
	readonly FUICollider mCollider;

	public FCollectionSelectorEntry(string name, Action<FSimFaction> selectAction) : base(name)
	{
		mSelectAction = selectAction;
		mPoster = new FSprite(name + ".Poster", string.Empty);
		mPoster.SetParent(this);
		mTitle = new FLabel(name + ".Title", "DefaultStyleStroke", string.Empty, 36f);
		mTitle.SetParent(this);
		mStatus = new FLabel(name + ".Status", "DefaultStyleLight", string.Empty, 28f);
		mStatus.SetParent(this);
		mCollider = new FUICollider(name + ".Collider");
		mCollider.SetParent(this);
		mCollider.AddSignalRelease((collider, touch) => mSelectAction(Faction));
	}

	/// <summary>The faction shown; null for the deck editor poster.</summary>
	public FSimFaction Faction { get; private set; }
	public FUICollider Collider { get { return mCollider; } }

	public void SetData(string posterSprite, string title)
	{
		mPoster.SetSprite(posterSprite);
		mTitle.Text = title;
	}

	public void SetData(FSimFaction faction)
	{
		Faction = faction;
		SetData("Poster" + faction.Name + ".png", FLoc.GetString("Faction." + faction.Name));
		UpdateStatus();
	}

	/// <summary>Shows how many of the faction's deck slots the player's cards fill.</summary>
	public void UpdateStatus()
	{
		if (Faction == null || FApp.PlayerMeta == null)
			return;
		int total, available;
		FApp.PlayerMeta.GetSlottableCardCount(Faction, out total, out available);
		mStatus.Text = available + "/" + total;
	}

	public override void SelfResizeExtents()
	{
		base.SelfResizeExtents();
		mPoster.ExpandToFill(this);
		mCollider.ExpandToFill(this);
		mTitle.DockInside(this, InnerDock.Top, new Vector2(Size.x, 56f), 0f, -16f);
		mStatus.DockInside(this, InnerDock.Bottom, new Vector2(Size.x, 40f), 0f, 16f);
	}
}

/// <summary>
/// A slot of the deck pickers: a deck (its name, faction and card count), the add-deck slot, or an empty
/// slot. A tap passes the slot's collider and whether the deck can be played (it is full).
/// </summary>
public class FDeckPickerEntry2 : FUIScrollListItem
{
	readonly Action<FUICollider, bool> mSelectAction;
	readonly FSprite mBackground;
	readonly FLabel mTitle;
	readonly FLabel mDetails;
	readonly FUICollider mCollider;

	public FDeckPickerEntry2(string name, Action<FUICollider, bool> selectAction, bool isAddSlot = false) : base(name)
	{
		mSelectAction = selectAction;
		mBackground = new FSprite(name + ".Background", isAddSlot ? "DeckSlotAdd.png" : "DeckSlot.png");
		mBackground.SetParent(this);
		mTitle = new FLabel(name + ".Title", "DefaultStyleStroke", string.Empty, 36f);
		mTitle.SetParent(this);
		mDetails = new FLabel(name + ".Details", "DefaultStyleLight", string.Empty, 28f);
		mDetails.SetParent(this);
		mCollider = new FUICollider(name + ".Collider");
		mCollider.SetParent(this);
		mCollider.AddSignalRelease((collider, touch) => mSelectAction(collider, Deck != null && Deck.GetIsDeckFull()));
	}

	public FSimDeck Deck { get; private set; }
	public FUICollider Collider { get { return mCollider; } }

	public void SetData(FSimDeck deck, bool highlight = false)
	{
		Deck = deck;
		FSimFaction faction = FSimFactionManager.GetFactionByDBID(deck.FactionID);
		mBackground.SetSprite(faction != null && faction.DeckArt != null ? faction.DeckArt : "DeckSlot.png");
		mTitle.Text = deck.Name;
		mDetails.Text = FLoc.Format("DeckPicker.CardCount", deck.Cards.Count, FSimDeck.cDefaultCardLimit);
	}

	public void SetAddDeckData()
	{
		Deck = null;
		mTitle.Text = FLoc.GetString("DeckPicker.AddDeck");
		mDetails.Text = string.Empty;
	}

	public void SetDummyData()
	{
		Deck = null;
		mBackground.SetSprite("DeckSlotEmpty.png");
		mTitle.Text = string.Empty;
		mDetails.Text = string.Empty;
	}

	public override void SelfResizeExtents()
	{
		base.SelfResizeExtents();
		mBackground.ExpandToFill(this);
		mCollider.ExpandToFill(this);
		mTitle.DockInside(this, InnerDock.Top, new Vector2(Size.x, 48f), 0f, -16f);
		mDetails.DockInside(this, InnerDock.Bottom, new Vector2(Size.x, 40f), 0f, 16f);
	}
}

/// <summary>A faction of the faction picker (DBID 0: any faction); a tap passes the DBID to the pick handlers, then runs the click handlers.</summary>
public class FFactionEntry : FUIScrollListItem
{
	readonly int mFactionDBID;
	readonly FLabel mTitle;
	readonly FUICollider mCollider;
	event Action mClickEvent;
	event Action<int> mPickEvent;

	public FFactionEntry(int factionDBID) : base("FactionEntry." + factionDBID)
	{
		mFactionDBID = factionDBID;
		FSimFaction faction = FSimFactionManager.GetFactionByDBID(factionDBID);
		mTitle = new FLabel(Name + ".Title", "DefaultStyleStroke", FLoc.GetString(faction == null ? "FactionPicker.AnyFaction" : "Faction." + faction.Name), 36f);
		mTitle.SetParent(this);
		mCollider = new FUICollider(Name + ".Collider");
		mCollider.SetParent(this);
		mCollider.AddSignalRelease((collider, touch) =>
		{
			if (mPickEvent != null)
				mPickEvent(mFactionDBID);
			if (mClickEvent != null)
				mClickEvent();
		});
	}

	public void AddClickEvent(Action action) { mClickEvent += action; }

	public void AddPickEvent(Action<int> action) { mPickEvent += action; }

	public override void SelfResizeExtents()
	{
		base.SelfResizeExtents();
		mTitle.ExpandToFill(this);
		mCollider.ExpandToFill(this);
	}
}
