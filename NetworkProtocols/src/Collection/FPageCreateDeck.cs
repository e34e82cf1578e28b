/*
 * A page for making a new deck. The constructor builds a title bar, a faction button that pushes
 * the faction picker, a name entry and a create button, and subscribes SetFaction to the picker so
 * the button label follows the choice. Every time the page is staged it resets the faction to none
 * and proposes a numbered default name, then lays out and animates in. Create validates the input,
 * sends the create-deck command and closes at once. The deck builder opens only from the command's
 * success callback.
 */
using System;
using TangoMeta;
using TangoSim;
using UnityEngine;

/// <summary>
/// Creates a deck: its faction (picked on the faction picker) and its name, then Create sends the command and
/// opens the new deck in the deck builder; Cancel closes.
/// </summary>
public class FPageCreateDeck : FPageShell
{
	protected FUITitleBar mTitleBar;
	protected FUIButton mFactionButton;
	protected FTextEntry mNameEntry;
	protected FUIButton mCreateButton;
	protected FPageFactionPicker mFactionPicker;
	/// <summary>
	/// 0 means no faction has been chosen, and Create refuses while it is 0.
	/// </summary>
	protected int mFactionDBID;

	public FPageCreateDeck(string name) : base(name, null, true)
	{
		mTitleBar = new FUITitleBar(name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("CreateDeck.Title"));
		mTitleBar.SetCloseButton(Close, true);
		mTitleBar.SetParent(mDialog);
		// The picker is created further down, but this lambda reads mFactionPicker only when
		// pressed, by which time the constructor has set it.
		mFactionButton = FUI.Buttons.AllocateStandardButton2("CreateDeck.FactionButton", (button, touch) => FApp.HUD.PushPage(mFactionPicker));
		mFactionButton.SetParent(mDialog);
		mNameEntry = new FTextEntry(name + ".NameEntry", "DefaultStyle", 36f, HorizSide.Center, VertSide.Middle, 24);
		mNameEntry.SetParent(mDialog);
		mCreateButton = FUI.Buttons.AllocateStandardButton2("CreateDeck.CreateButton", (button, touch) => Create());
		mCreateButton.SetParent(mDialog);
		mFactionPicker = new FPageFactionPicker(name + ".FactionPicker");
		mFactionPicker.AddChoiceChangedEvent(SetFaction);
	}

	public override void LayoutPage()
	{
		Vector2 size = new Vector2(800f, 560f);
		mDialog.DockInside(this, InnerDock.Center, size);
		mTitleBar.Layout(new Vector2(size.x, FUITitleBar.cDefaultHeight));
		mTitleBar.DockInside(mDialog, InnerDock.Top, size.x, FUITitleBar.cDefaultHeight);
		mFactionButton.DockInside(mDialog, InnerDock.Center, 500f, 96f, 0f, 80f);
		mNameEntry.DockInside(mDialog, InnerDock.Center, 500f, 72f, 0f, -40f);
		mCreateButton.DockInside(mDialog, InnerDock.Bottom, FUIButton.DefaultSize, 0f, 24f);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		SetFaction(0);
		// Example: with 3 decks, the proposed name is the localized default followed by " 4".
		// Whether that name is free is checked only in Create.
		mNameEntry.SetText(FLoc.GetString("CreateDeck.DefaultName") + " " + (FApp.PlayerMeta.SimDecks.Decks.Count + 1));
		LayoutPage();
		TransitionIn();
	}

	/// <summary>The faction picked (0: none yet).</summary>
	public void SetFaction(int factionDBID)
	{
		mFactionDBID = factionDBID;
		FSimFaction faction = FSimFactionManager.GetFactionByDBID(factionDBID);
		// An unknown id, including 0, gives a null faction, and the button falls back to its
		// prompt text.
		mFactionButton.SetText(faction == null ? FLoc.GetString("CreateDeck.FactionButton") : FLoc.GetString("Faction." + faction.Name));
	}

	/// <summary>Refused without a faction or a name, or with a name a deck already has.</summary>
	protected void Create()
	{
		// Trimming makes a name of only spaces count as empty, and the name sent has no outer
		// spaces.
		string deckName = mNameEntry.Text.Trim();
		if (mFactionDBID == 0 || deckName.Length == 0 || FApp.PlayerMeta.GetSimDeck(deckName) != null)
		{
			FApp.SoundManager.PlaySoundSet("UIFail");
			// The faction message wins when both checks fail. An empty name and a taken name share
			// one message.
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString(mFactionDBID == 0 ? "CreateDeck.NoFaction" : "CreateDeck.BadName"), true, 2f);
			return;
		}
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.MetaManager.CallCreateDeck(new FSimDeck(Guid.NewGuid(), deckName, mFactionDBID), true, (command, result) =>
		{
			if (!result.WasSuccessful())
				return;
			// deckName is captured, so the builder opens the deck under the name just sent. On
			// failure nothing opens.
			FApp.HUD.PageDeckBuilder.EditDeck(deckName);
			FApp.HUD.PageDeckEditorPicker.SwitchToDeckEditor();
		});
		// The page closes without waiting for the command's result.
		Close();
	}

	protected void Close() { TransitionOut(); }
}
