/*
 * Drives the deck-and-Play panel: it shows the current deck, opens a deck picker on tap and turns
 * Play taps into events or error messages. The owner wires behaviour through the Add*Event methods
 * and steers the panel with SetPlayButtonState and the Switch methods. Deck choices go to the meta
 * server and report back through the deck-changed event. The duel-chest button, present only on
 * the home page, shows the chest's progress and claims a full chest. FPlayButton is the Play
 * button itself, with an optional glow layered underneath.
 */
using System;
using TangoMeta;
using TangoSim;
using UnityEngine;

/// <summary>
/// The deck to play with and the Play button, on the home and solo pages: the current deck (tap or the
/// deck button: pick another), Play (on the home page only with a deck; Cancel while matchmaking) and the duel
/// chest's progress.
/// </summary>
public class FPanelPlayDeck : FNode
{
	protected FSlicedSprite mFrame;
	protected FDeckPickerEntry2 mSelectDeckEntry;
	protected FUIButton mButtonSelectDeck;
	protected FPlayButton mButtonPlay;
	protected FUIButton mButtonCancel;
	protected FUIButton mDuelChestButton;
	protected FPageDeckPicker mDeckPicker;
	protected bool mLocked;
	protected bool mDeckRequired;
	protected event Action mDeckChangedEvent;
	protected event Action mPlayEvent;
	protected event Action mPlayDisabledEvent;
	protected event Action mCancelEvent;

	public FPanelPlayDeck(string name, bool homePage, string frameSprite) : base(name)
	{
		// Only the home page requires a deck before Play; elsewhere a missing deck does not block
		// it.
		mDeckRequired = homePage;
		mFrame = new FSlicedSprite(name + ".Frame", frameSprite);
		mFrame.SetParent(this);
		mSelectDeckEntry = new FDeckPickerEntry2(name + ".SelectDeckEntry", (collider, valid) => OpenDeckPicker());
		mSelectDeckEntry.SetParent(this);
		mButtonSelectDeck = FUI.Buttons.AllocateStandardButton2("PlayDeck.SelectDeck", (button, touch) => OpenDeckPicker());
		mButtonSelectDeck.SetParent(this);
		mButtonPlay = new FPlayButton(name + ".PlayButton", true);
		mButtonPlay.AddHandleRelease((button, touch) => HandlePlay());
		// Play and Cancel are both built here, but only one is parented at a time, and the
		// constructor ends by showing Play.
		mButtonCancel = FUI.Buttons.AllocateStandardButton2("CancelButton", (button, touch) => { if (mCancelEvent != null) mCancelEvent(); });
		mDuelChestButton = FUI.Buttons.AllocateStandardButton2("PlayDeck.DuelChest", (button, touch) => HandleDuelChest());
		// Off the home page the duel-chest button is never parented, so it exists but is not on
		// screen.
		if (homePage)
			mDuelChestButton.SetParent(this);
		mDeckPicker = new FPageDeckPicker(name + ".DeckPicker");
		mDeckPicker.AddChoiceChangedEvent(HandleDeckPicked);
		SwitchToPlayButton();
	}

	public FDeckPickerEntry2 SelectDeckEntry { get { return mSelectDeckEntry; } }
	public FUIButton ButtonSelectDeck { get { return mButtonSelectDeck; } }
	public FPlayButton ButtonPlay { get { return mButtonPlay; } }
	public FUIButton DuelChestButton { get { return mDuelChestButton; } }
	public int PageDepth { get; private set; }

	/// <summary>
	/// Each Add method removes the handler before adding it, so registering twice still fires once.
	/// </summary>
	public void AddDeckChangedEvent(Action action) { mDeckChangedEvent -= action; mDeckChangedEvent += action; }
	public void AddPlayEvent(Action action) { mPlayEvent -= action; mPlayEvent += action; }
	public void AddPlayDisabledEvent(Action action) { mPlayDisabledEvent -= action; mPlayDisabledEvent += action; }
	public void AddCancelEvent(Action action) { mCancelEvent -= action; mCancelEvent += action; }

	public void SetPageDepth(int depth) { PageDepth = depth; }

	/// <summary>The panel on the home page: its size and its parts.</summary>
	public void LayoutHomePage(Vector2 size)
	{
		// The extents are centred on the current Position, so the panel grows around where it
		// already stands.
		SetExtents(Position.x - size.x / 2f, Position.y - size.y / 2f, size.x, size.y);
		mFrame.ExpandToFill(this);
		// The deck entry takes half the width less 48 and the height less 160, so a 1000 by 600
		// panel gives 452 by 440.
		mSelectDeckEntry.DockInside(this, InnerDock.Left, new Vector2(size.x / 2f - 48f, size.y - 160f), 32f, 32f);
		mButtonSelectDeck.DockInside(this, InnerDock.BottomLeft, FUIButton.DefaultSize, 32f, 24f);
		mButtonPlay.Layout(new Vector2(300f, 300f));
		mButtonPlay.DockInside(this, InnerDock.Right, mButtonPlay.Size, -64f, 32f);
		// Cancel is docked inside the Play button's area, so the two occupy the same spot when
		// swapped.
		mButtonCancel.DockInside(mButtonPlay, InnerDock.Center, FUIButton.DefaultSize);
		mDuelChestButton.DockInside(this, InnerDock.BottomRight, FUIButton.DefaultSize, -32f, 24f);
		UpdateDuelChest();
	}

	/// <summary>Shows the deck (null: none playable).</summary>
	public void Fill(FSimDeck deck, bool fillCache = false)
	{
		if (deck == null)
			mSelectDeckEntry.SetDummyData();
		else
			mSelectDeckEntry.SetData(deck);
		UpdateDuelChest();
	}

	public void SetPlayButtonString(string text) { mButtonPlay.SetText(text); }

	/// <summary>The Play button: shown, the waiting-for-a-friend look, its glow, locked (a tap only says why).</summary>
	public void SetPlayButtonState(bool visible, bool waiting, bool glow, bool locked)
	{
		// A waiting state with visible false keeps the button shown but disabled, with the waiting
		// text.
		mButtonPlay.Visible = visible || waiting;
		mButtonPlay.Enable(visible);
		mButtonPlay.SetGlow(glow);
		// Locked is only remembered here and takes effect in HandlePlay.
		mLocked = locked;
		if (waiting)
			mButtonPlay.SetText(FLoc.GetString("PlayDeck.WaitingForFriend"));
	}

	public void SwitchToCancelButton()
	{
		mButtonPlay.Unparent();
		mButtonCancel.SetParent(this);
	}

	public void SwitchToPlayButton()
	{
		mButtonCancel.Unparent();
		mButtonPlay.SetParent(this);
	}

	public void EnableCancelButton(bool enable) { mButtonCancel.Enable(enable); }

	public void SetDeckButtonState(bool enabled)
	{
		mButtonSelectDeck.Enable(enabled);
		mSelectDeckEntry.Collider.Enabled = enabled;
	}

	protected void HandlePlay()
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// The checks run in order: locked first, then the home page's missing-deck rule, and only
		// then the play event.
		if (mLocked)
		{
			if (mPlayDisabledEvent != null)
				mPlayDisabledEvent();
		}
		else if (mSelectDeckEntry.Deck == null && mDeckRequired)
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("DeckPicker.InvalidDeck"), true, 2f);
		else if (mPlayEvent != null)
			mPlayEvent();
	}

	protected void OpenDeckPicker()
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(mDeckPicker);
	}

	/// <summary>The picker's choice (the deck's index) becomes the current deck.</summary>
	protected void HandleDeckPicked(string index)
	{
		// The picker's choice is a string index into the player's deck list. It is parsed and used
		// directly, then the deck is set by name.
		FSimDeck deck = FApp.PlayerMeta.SimDecks.Decks[int.Parse(index)];
		FApp.MetaManager.CallSetCurrentDeck(deck.Name, (command, result) =>
		{
			// The deck-changed event fires in the callback whatever the result, so listeners
			// refresh after every attempt.
			if (mDeckChangedEvent != null)
				mDeckChangedEvent();
		});
	}

	/// <summary>The duel chest's points, or "open" when it is full.</summary>
	protected void UpdateDuelChest()
	{
		FDuelChest chest = null;
		// Without player data the state is NoChest, which hides the button.
		FPlayerMeta.DuelChestState state = FApp.PlayerMeta == null ? FPlayerMeta.DuelChestState.NoChest : FApp.PlayerMeta.GetDuelChestState(out chest);
		mDuelChestButton.Visible = FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.DuelChests) && state != FPlayerMeta.DuelChestState.NoChest;
		// The label changes only when a chest came back. A complete chest shows the open text;
		// otherwise 3 points toward a 10-point chest reads 3/10.
		if (chest != null)
			mDuelChestButton.SetText(state == FPlayerMeta.DuelChestState.Complete ? FLoc.GetString("PlayDeck.DuelChest.Open") : FApp.PlayerMeta.DuelChestPoints + "/" + chest.Points);
	}

	/// <summary>A full duel chest is claimed; its loot shows on the quick rewards page.</summary>
	protected void HandleDuelChest()
	{
		FDuelChest chest;
		// Only a complete chest is claimed; in any other state the fail sound plays and nothing is
		// sent.
		if (FApp.PlayerMeta.GetDuelChestState(out chest) != FPlayerMeta.DuelChestState.Complete)
		{
			FApp.SoundManager.PlaySoundSet("UIFail");
			return;
		}
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.MetaManager.CallClaimDuelChest(FApp.UtcNow, (command, result) =>
		{
			if (result.WasSuccessful() && result.PlayerDelta != null)
			{
				FApp.HUD.PageQuickRewards.AddRewards(result.PlayerDelta.Changes, true, null);
				FApp.HUD.PushPage(FApp.HUD.PageQuickRewards, true);
			}
			// The button is refreshed after every claim answer, successful or not.
			UpdateDuelChest();
		});
	}
}

/// <summary>The big round Play button, with a glow around it.</summary>
public class FPlayButton : FUIButton
{
	readonly FGameObjectNode mGlow;

	public FPlayButton(string name, bool useGlow) : base(name)
	{
		SetBackground("PlayButton.png");
		SetText(FLoc.GetString("DuelButton"), "DefaultStyleStroke", 48f);
		// Without the glow flag mGlow stays null and SetGlow does nothing.
		if (useGlow)
			mGlow = new FGameObjectNode("Prefabs/UI/FXPlayButtonGlow");
	}

	public void SetGlow(bool glow)
	{
		if (mGlow == null)
			return;
		if (glow)
		{
			mGlow.SetParent(this);
			// The glow is moved to the bottom of the button's children each time it is shown.
			mGlow.MoveToBottom();
		}
		else
			mGlow.Unparent();
	}

	public void Layout(Vector2 size)
	{
		// The button is centred on the current Position like the panel, and the glow is stretched
		// to the same extents.
		SetExtents(Position.x - size.x / 2f, Position.y - size.y / 2f, size.x, size.y);
		if (mGlow != null)
			mGlow.ExpandToFill(this);
	}
}
