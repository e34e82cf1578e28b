using System;
using System.Collections.Generic;
using System.Linq;
using TangoMeta;
using TangoSim;
using UnityEngine;

/// <summary>
/// Edits one of the player's decks: the deck's cards on the left (tap: take a copy out), the owned cards of
/// its faction and the neutral ones on the right (tap: put a copy in), a card suggester, and Back. The deck
/// is the one picked in the deck editor picker, else the current deck. Changes go through the meta commands.
/// </summary>
public class FPageDeckBuilder : FPageTabbed
{
	protected FUITitleBar mTitleBar;
	protected FUIButton mBackButton;
	protected FUIButton mSuggestButton;
	protected FLabel mCountLabel;
	protected FUIScrollListGrid mDeckList;
	protected FUIScrollListGrid mInventoryList;
	protected FPanelCardSuggestion mSuggestionPanel;
	protected string mDeckName;
	protected bool mDirty;
	protected bool mRemovedCard;

	public FPageDeckBuilder(string name) : base(name, false)
	{
		mTitleBar = new FUITitleBar(name + ".TitleBar");
		mTitleBar.SetParent(mDialog);
		mBackButton = FUI.Buttons.AllocateStandardButton2("BackButton", (button, touch) => HandleBackButton());
		mBackButton.SetParent(mDialog);
		mSuggestButton = FUI.Buttons.AllocateStandardButton2("DeckBuilder.SuggestButton", (button, touch) => ShowSuggestions());
		mSuggestButton.SetParent(mDialog);
		mCountLabel = new FLabel(name + ".CardCount", "DefaultStyle", string.Empty, 36f);
		mCountLabel.SetParent(mDialog);
		mDeckList = new FUIScrollListGrid(name + ".DeckList", FUIScrollListGrid.Orientations.Vertical, false);
		mDeckList.SetParent(mDialog);
		mInventoryList = new FUIScrollListGrid(name + ".Inventory", FUIScrollListGrid.Orientations.Vertical, false);
		mInventoryList.SetParent(mDialog);
		Inventory = new FDeckBuilderInventory(mInventoryList, HandleInventoryEntry);
		mSuggestionPanel = new FPanelCardSuggestion(name + ".Suggestions", HandleSuggestionChosen, () => mSuggestionPanel.Unparent());
		FApp.HUD.PageDeckEditorPicker.AddChoiceChangedEvent(HandleDeckChosen);
	}

	protected event Action mCloseEvent;

	public FUIButton BackButton { get { return mBackButton; } }
	public FDeckBuilderInventory Inventory { get; private set; }
	/// <summary>A card was swapped (one out, one in) during the card-replace flow.</summary>
	public bool CardReplaceSucceed { get; private set; }
	/// <summary>A card was put in during the deck-edit flow.</summary>
	public bool DeckEditSucceed { get; private set; }
	public FSimDeck Deck { get { return FApp.PlayerMeta == null ? null : FApp.PlayerMeta.GetSimDeck(mDeckName) ?? FApp.PlayerMeta.GetCurrentSimDeck(); } }

	public void AddHandleClose(Action action) { mCloseEvent -= action; mCloseEvent += action; }

	/// <summary>The deck editor picker's choice: the index of the player's deck.</summary>
	protected void HandleDeckChosen(string index)
	{
		int i;
		if (FApp.PlayerMeta != null && int.TryParse(index, out i) && i >= 0 && i < FApp.PlayerMeta.SimDecks.Decks.Count)
			mDeckName = FApp.PlayerMeta.SimDecks.Decks[i].Name;
		mDirty = true;
	}

	public void EditDeck(string deckName)
	{
		mDeckName = deckName;
		mDirty = true;
	}

	public void NewCardEvent(int cardDBID, int count) { mDirty = true; }

	public void NewShardEvent(string shardName, int count) { mDirty = true; }

	/// <summary>New cards or shards arrived: the lists are rebuilt.</summary>
	public void HandleNewItems() { Refresh(); }

	public override void LayoutPage()
	{
		Vector2 size = Futile.Screen.Size - new Vector2(64f, 64f);
		mDialog.DockInside(this, InnerDock.Center, size);
		mTitleBar.Layout(new Vector2(size.x, FUITitleBar.cDefaultHeight));
		mTitleBar.DockInside(mDialog, InnerDock.Top, size.x, FUITitleBar.cDefaultHeight);
		mBackButton.DockInside(mDialog, InnerDock.BottomLeft, FUIButton.DefaultSize, 16f, 16f);
		mSuggestButton.DockInside(mDialog, InnerDock.BottomRight, FUIButton.DefaultSize, -16f, 16f);
		mCountLabel.DockInside(mDialog, InnerDock.Bottom, 400f, 64f, 0f, 32f);
		Vector2 listSize = new Vector2(size.x / 2f - 32f, size.y - FUITitleBar.cDefaultHeight - FUIButton.DefaultSize.y - 64f);
		mDeckList.DockInside(mDialog, InnerDock.Left, listSize, 16f, 0f);
		mDeckList.UpdateSizes(listSize, new Vector2(listSize.x, 64f), Vector2.zero);
		mInventoryList.DockInside(mDialog, InnerDock.Right, listSize, -16f, 0f);
		mInventoryList.UpdateSizes(listSize, new Vector2(listSize.x / 3f, listSize.x / 3f * 1.4f), Vector2.zero);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		LayoutPage();
		Refresh();
		TransitionIn();
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		if (mDirty)
			Refresh();
	}

	/// <summary>Rebuilds the deck's card list and the inventory from the profile.</summary>
	protected void Refresh()
	{
		mDirty = false;
		FSimDeck deck = Deck;
		mTitleBar.SetTitle(deck == null ? FLoc.GetString("DeckBuilder.NoDeck") : deck.Name);
		mCountLabel.Text = deck == null ? string.Empty : deck.Cards.Count + "/" + FSimDeck.cDefaultCardLimit;
		mDeckList.RemoveItems(true);
		if (deck != null)
			foreach (IGrouping<string, string> copies in deck.Cards.GroupBy(c => c))
				mDeckList.AddItem(new FDeckBuilderDeckEntry(Name + ".Deck." + copies.Key, FSimProtoCardManager.GetProtoCard(copies.Key), copies.Count(), HandleDeckEntry));
		mDeckList.LayoutListContents(true, false);
		Inventory.Fill(deck);
	}

	/// <summary>Cards of the deck's faction and the neutral ones that the player owns and the deck may still take.</summary>
	protected List<FSimProtoCard> GetAddableCards(FSimDeck deck)
	{
		return FDeckBuilderInventory.GetOwnedCards(deck).Where(c => CanAdd(deck, c)).ToList();
	}

	protected bool CanAdd(FSimDeck deck, FSimProtoCard card)
	{
		int inDeck = deck.Cards.Count(c => c == card.Name);
		return !deck.GetIsDeckFull() && FDeckBuilderInventory.IsOfDeckFaction(deck, card)
			&& inDeck < card.DeckLimit && inDeck < FApp.PlayerMeta.CardsOwned(card.Name);
	}

	protected void HandleInventoryEntry(FSimProtoCard card)
	{
		FSimDeck deck = Deck;
		if (deck == null || !CanAdd(deck, card))
		{
			FApp.SoundManager.PlaySoundSet("UIFail");
			return;
		}
		FApp.SoundManager.PlaySoundSet("UISelect");
		Inventory.ClearNewFlag(card);
		FApp.MetaManager.CallNewThingsClear(new FNewThing(NewThingCategory.Card, card.DBID));
		FApp.MetaManager.CallAddCardToDeck(card.Name, deck.Name, (command, result) =>
		{
			if (result.WasSuccessful() && mIsTeaching)
			{
				DeckEditSucceed |= mCurrentModule == "DeckEditFlow";
				CardReplaceSucceed |= mCurrentModule == "CardReplaceFlow" && mRemovedCard;
				if (DeckEditSucceed || CardReplaceSucceed)
					NextTeachStep();
			}
			mDirty = true;
		});
	}

	protected void HandleDeckEntry(FSimProtoCard card)
	{
		FSimDeck deck = Deck;
		if (deck == null)
			return;
		FApp.SoundManager.PlaySoundSet("UISelect");
		FApp.MetaManager.CallRemoveCardFromDeck(card.Name, deck.Name, (command, result) =>
		{
			mRemovedCard |= result.WasSuccessful();
			mDirty = true;
		});
	}

	/// <summary>Offers three cards the deck may still take.</summary>
	protected void ShowSuggestions()
	{
		FSimDeck deck = Deck;
		if (deck == null)
			return;
		FApp.SoundManager.PlaySoundSet("UIButton");
		mSuggestionPanel.SetParent(mDialog);
		mSuggestionPanel.Layout(new Vector2(1024f, 768f));
		mSuggestionPanel.DockInside(mDialog, InnerDock.Center, mSuggestionPanel.Size);
		mSuggestionPanel.SetPrompt(FLoc.GetString("DeckBuilder.CardSuggestor.Prompt"));
		mSuggestionPanel.SetCards(GetAddableCards(deck).Take(3).ToArray(), true);
	}

	protected void HandleSuggestionChosen(FSimProtoCard card)
	{
		mSuggestionPanel.Unparent();
		HandleInventoryEntry(card);
	}

	/// <summary>A suggested card's details.</summary>
	public void CardSuggestionPopup(FSimProtoCard card)
	{
		FApp.HUD.OpenOkDialog(FLoc.GetString(card.Name + ".VisibleName"), FLoc.GetString(card.Name + ".Description"), null, null, null);
	}

	protected void HandleBackButton()
	{
		FApp.SoundManager.PlaySoundSet("UIBack");
		if (mIsTeaching)
			CompleteTeaching();
		TransitionOut();
		if (mCloseEvent != null)
			mCloseEvent();
	}

	public override bool HandleInput()
	{
		if (!Input.GetKeyDown(KeyCode.Escape))
			return false;
		HandleBackButton();
		return true;
	}

	/// <summary>CardReplaceFlow and DeckEditFlow wait, after their instructions, until the player has changed the deck.</summary>
	public override void BeginTeaching(string module, Action completeAction = null)
	{
		if (mIsTeaching)
			return;
		CardReplaceSucceed = DeckEditSucceed = mRemovedCard = false;
		AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress." + module + ".Details"), null, null, InnerDock.TopRight);
		AddTeachDelay(-1f);
		AddTeachDialogueClose();
		base.BeginTeaching(module, completeAction);
	}
}

/// <summary>The deck builder's owned cards: an entry per card, with its "new" mark.</summary>
public class FDeckBuilderInventory
{
	readonly FUIScrollListGrid mList;
	readonly Action<FSimProtoCard> mSelectAction;

	public FDeckBuilderInventory(FUIScrollListGrid list, Action<FSimProtoCard> selectAction)
	{
		mList = list;
		mSelectAction = selectAction;
	}

	/// <summary>Whether the deck's faction takes the card: a card of that faction or a neutral one.</summary>
	public static bool IsOfDeckFaction(FSimDeck deck, FSimProtoCard card)
	{
		FSimFaction faction = FSimFactionManager.GetFactionByDBID(card.FactionID);
		return card.FactionID == deck.FactionID || (faction != null && faction.Neutral);
	}

	/// <summary>The player's owned deck cards of the deck's faction and the neutral ones.</summary>
	public static IEnumerable<FSimProtoCard> GetOwnedCards(FSimDeck deck)
	{
		return FSimProtoCardManager.Cards.Where(c => c.UseableInPlayerDecks && FApp.PlayerMeta.CardsOwned(c.Name) > 0 && IsOfDeckFaction(deck, c));
	}

	/// <summary>The owned cards of the deck's faction and the neutral ones, with the copies not in the deck.</summary>
	public void Fill(FSimDeck deck)
	{
		mList.RemoveItems(true);
		if (deck != null && FApp.PlayerMeta != null)
			foreach (FSimProtoCard card in GetOwnedCards(deck))
				mList.AddItem(new FDeckBuilderInventoryEntry(mList.Name + "." + card.Name, card, FApp.PlayerMeta.CardsOwned(card.Name) - deck.Cards.Count(c => c == card.Name), mSelectAction));
		mList.LayoutListContents(true, false);
	}

	/// <summary>Hides the card's "new" mark on its entries; the caller clears the mark on the profile through CallNewThingsClear.</summary>
	public void ClearNewFlag(FSimProtoCard card)
	{
		foreach (FDeckBuilderInventoryEntry entry in mList.ListItems.OfType<FDeckBuilderInventoryEntry>().Where(e => e.SimProtoCard == card))
			entry.ClearNew();
	}
}

/// <summary>An owned card in the deck builder: the card, the copies left to put in, its "new" mark.</summary>
public class FDeckBuilderInventoryEntry : FUIScrollListItem
{
	readonly FVisCard mCard;
	readonly FLabel mCount;
	readonly FSprite mNewSprite;

	public FDeckBuilderInventoryEntry(string name, FSimProtoCard card, int copiesLeft, Action<FSimProtoCard> selectAction) : base(name)
	{
		SimProtoCard = card;
		mCard = new FVisCard(name + ".Card", null, FVisCard.Modes.Collection, FVisCard.DetailModes.None, true);
		mCard.SetSimProtoCard(null, card);
		mCard.SetParent(this);
		mCard.Collider.AddSignalRelease((collider, touch) => selectAction(card));
		mCount = new FLabel(name + ".Count", "DefaultStyleStroke", "x" + copiesLeft, 32f);
		mCount.SetParent(this);
		mNewSprite = new FSprite(name + ".New", "NewThing.64.png");
	}

	public FSimProtoCard SimProtoCard { get; private set; }
	public FUICollider Collider { get { return mCard.Collider; } }

	public void ClearNew() { mNewSprite.Unparent(); }

	public override void Layout()
	{
		if (FApp.PlayerMeta != null && FApp.PlayerMeta.HasNewInventory(NewThingCategory.Card, SimProtoCard.DBID))
			mNewSprite.SetParent(this);
		else
			mNewSprite.Unparent();
	}

	public override void SelfResizeExtents()
	{
		base.SelfResizeExtents();
		mCard.Layout();
		mCard.DockInside(this, InnerDock.Center, mCard.Size);
		mCard.Scale = Size.x / FVisCard.cSizeNoDetails.x;
		mCount.DockInside(this, InnerDock.Bottom, new Vector2(Size.x, 40f));
		mNewSprite.DockInside(this, InnerDock.TopRight, new Vector2(48f, 48f));
		Layout();
	}
}

/// <summary>A card in the deck being built: its icon with the rarity border, its name and copies.</summary>
public class FDeckBuilderDeckEntry : FUIScrollListItem
{
	readonly FLabel mLabel;
	readonly FDeckBuilderDeckEntryFake mIcon;
	readonly FUICollider mCollider;

	public FDeckBuilderDeckEntry(string name, FSimProtoCard card, int copies, Action<FSimProtoCard> selectAction) : base(name)
	{
		SimProtoCard = card;
		mLabel = new FLabel(name + ".Label", "DefaultStyle", FLoc.GetString(card.Name + ".VisibleName") + " x" + copies, 32f, false, true);
		mLabel.SetParent(this);
		mIcon = new FDeckBuilderDeckEntryFake(this, card, new Vector2(64f, 64f));
		mCollider = new FUICollider(name + ".Collider");
		mCollider.SetParent(this);
		mCollider.AddSignalRelease((collider, touch) => selectAction(card));
	}

	public FSimProtoCard SimProtoCard { get; private set; }
	public FUICollider Collider { get { return mCollider; } }

	public override void SelfResizeExtents()
	{
		base.SelfResizeExtents();
		mIcon.DockInside(this, InnerDock.Right, new Vector2(64f, 64f));
		mLabel.ExpandToFill(this, 16f, 0f);
		mCollider.ExpandToFill(this);
	}
}
