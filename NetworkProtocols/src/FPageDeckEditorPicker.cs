/*
 * Shows the player's decks as a horizontal grid inside a modal dialog, so one can be chosen for
 * editing or a new deck started. Each time the page reaches the stage, FillEntries rebuilds the
 * grid: an add-deck tile first, then one reused entry per player deck, then placeholder tiles up
 * to the deck cap. Picking a deck raises the choice-changed listeners with the entry's name, opens
 * the collection's deck editor and closes the dialog. Closing by button or Escape plays a sound
 * and raises the close listeners. The two selection-flow helpers find an entry and scroll it into
 * view.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TangoMeta;
using TangoSim;

public class FPageDeckEditorPicker : FPageGameMode
{
  protected FSlicedSprite mDialogBackground;
  protected FUITitleBar mTitleBar;
  protected FUIScrollListGrid mDeckList;
  protected FDeckPickerEntry2 mAddDeckEntry;
  /// <summary>
  /// Still false when the constructor passes it to the grid, so changing it later does not add a
  /// scrollbar.
  /// </summary>
  protected bool mShowScrollbar;
  protected FLabel mInstructions;
  /// <summary>
  /// One entry per player deck, kept between fills and reused by index so tiles are not rebuilt
  /// each time the page opens.
  /// </summary>
  protected List<FDeckPickerEntry2> mListEntries = new List<FDeckPickerEntry2>();
  /// <summary>
  /// Placeholder tiles that pad the grid up to the deck cap; they are created once and reused on
  /// later fills.
  /// </summary>
  protected List<FDeckPickerEntry2> mExtraEntries = new List<FDeckPickerEntry2>();

  public FPageDeckEditorPicker(string name)
    : base(name, false)
  {
    this.TransitionDialogInEaseType = GoEaseType.BackOut;
    this.TransitionDialogOutEaseType = GoEaseType.QuadInOut;
    this.TransitionDialogInTime = 0.25f;
    this.TransitionDialogOutTime = 0.15f;
    this.TransitionFadeInTime = 0.1f;
    this.TransitionFadeOutTime = 0.1f;
    this.TransitionStyle = TransitionStyles.ScalePosition;
    this.Modal = true;
    this.SepiaUnder = false;
    this.mDialogBackground = new FSlicedSprite(this.Name + ".DialogBackground", "DialogBackground002.png", -1f);
    this.mDialogBackground.SetParent(this.mContents);
    this.mTitleBar = new FUITitleBar(this.Name + ".TitleBar");
    this.mTitleBar.SetTitle(FLoc.GetString("DeckPicker.TitlePregame"));
    this.mTitleBar.SetCloseButton(new Action(this.HandleBackButton), true);
    this.mTitleBar.SetCloseButtonAsBack();
    this.mTitleBar.SetParent(this.mContents);
    this.mDeckList = new FUIScrollListGrid(this.Name + ".DeckList", FUIScrollListGrid.Orientations.Horizontal, this.mShowScrollbar);
    this.mDeckList.ItemMargin = new Vector2(0.0f, 8f);
    this.mDeckList.SetParent(this.mContents);
    this.mDeckList.ClipToExtents = true;
    this.mInstructions = new FLabel(this.Name + ".Instructions", "DefaultStyleLight", FLoc.GetString("DeckPicker.Instructions"), 36f, true, true, false);
    this.mInstructions.SetParent(this.mContents);
    this.mInstructions.Color = FColorNames.Get("UIDetail");
  }

  protected event Action<string> mChoiceChangedEvent;

  public FUIScrollListGrid DeckList
  {
    get
    {
      return this.mDeckList;
    }
  }

  public FUITitleBar TitleBar
  {
    get
    {
      return this.mTitleBar;
    }
  }

  protected event Action HandleCollectionClose;

  /// <summary>
  /// Removing before adding keeps the same delegate from being registered twice, however often this
  /// is called.
  /// </summary>
  public void AddHandleClose(Action action)
  {
    this.HandleCollectionClose -= action;
    this.HandleCollectionClose += action;
  }

  public void RemoveHandleClose(Action action)
  {
    this.HandleCollectionClose -= action;
  }

  public override void LayoutPage()
  {
    base.LayoutPage();
    // Grid height is the contents height scaled by the shared tab grid factor, floored to whole
    // pixels.
    int num = Mathf.FloorToInt(this.mContentsSize.y * FPageTabbed.cGridScale);
    Vector2 size1 = new Vector2(this.mContentsSize.x - 72f, (float) num);
    Vector2 size2 = new Vector2(size1.x, FUITitleBar.cDefaultHeight);
    Vector2 source = new Vector2(400f, 250f);
    float num1 = size1.x - 128f;
    // Leftover width after whole 400-wide items; for example a list width of 1550 leaves 350.
    int num2 = (int) num1 % (int) source.x;
    float num3 = source.x * 0.25f;
    // When the leftover sits within a quarter item (100) of an item boundary, the list width is
    // trimmed: 1550 leaves 350, which is 50 short of 400, so 50 is removed, giving 1500 with 300
    // left over.
    if (num2 < (int) num3)
      num1 -= num3 - (float) num2;
    else if (source.x - (float) num2 < (float) (int) num3)
      num1 -= num3 - (source.x - (float) num2);
    Vector2 vector2_1 = new Vector2(num1, size1.y - 160f);
    // The vertical offset of 72 scales with the contents height relative to the default contents
    // height.
    this.mDialogBackground.DockInside(this.mContents, InnerDock.Center, size1, 0.0f, Mathf.Floor(72f * this.mContentsSize.y / FPageTabbed.cDefaultContentsHeight));
    this.mTitleBar.Layout(size2);
    this.mTitleBar.DockInside(this.mDialogBackground, InnerDock.Top, size2, 0.0f, -this.mTitleBar.ExteriorMargin);
    // The list height is the dialog height less 160, leaving room above for the title bar and
    // below for the instructions.
    this.mDeckList.DockInside(this.mDialogBackground, InnerDock.Bottom, vector2_1, 0.0f, 16f);
    this.mDeckList.UpdateSizes(vector2_1, source, Vector2.zero);
    this.mInstructions.DockInside(this.mDialogBackground, InnerDock.Bottom, 700f, 72f, 0.0f, 10f);
  }

  public override void HandleAddedToStage()
  {
    base.HandleAddedToStage();
    // Entries are rebuilt before the transition so the grid reflects the player's current decks
    // every time the page is shown.
    this.FillEntries();
    this.TransitionIn(this.mDialog);
  }

  public override void TransitionOut()
  {
    this.TransitionOut(this.mDialog);
  }

  protected void FillEntries()
  {
    // The grid is emptied but its entry objects are kept in the lists below for reuse.
    this.mDeckList.RemoveItems(false);
    int index1 = 0;
    int count = this.mListEntries.Count;
    FDeckPickerEntry2 fdeckPickerEntry2 = (FDeckPickerEntry2) null;
    if (FApp.PlayerMeta != null)
    {
      using (List<FSimDeck>.Enumerator enumerator = FApp.PlayerMeta.SimDecks.Decks.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          FSimDeck current = enumerator.Current;
          // Reuse an existing entry at this index if one exists; otherwise create one named by its
          // index, which later reaches listeners as the selected name.
          if (count > index1)
          {
            fdeckPickerEntry2 = this.mListEntries[index1];
          }
          else
          {
            fdeckPickerEntry2 = new FDeckPickerEntry2(index1.ToString(), new Action<FUICollider, bool>(this.HandleSelectDeckButton));
            this.mListEntries.Add(fdeckPickerEntry2);
          }
          fdeckPickerEntry2.SetData(current, false);
          ++index1;
        }
      }
    }
    // Entries beyond the current deck count are removed from the end backward so indexes stay
    // valid, and each is cleaned up.
    for (int index2 = count - 1; index2 >= index1; --index2)
    {
      fdeckPickerEntry2 = this.mListEntries[index2];
      this.mListEntries.RemoveAt(index2);
      FNode.Cleanup((FNode) fdeckPickerEntry2);
    }
    // The add-deck tile is created once and always placed first in the grid.
    if (this.mAddDeckEntry == null)
    {
      this.mAddDeckEntry = new FDeckPickerEntry2("AddDeck", new Action<FUICollider, bool>(this.HandleAddDeckButton), true);
      this.mAddDeckEntry.SetAddDeckData();
    }
    this.mDeckList.AddItem(this.mAddDeckEntry);
    using (List<FDeckPickerEntry2>.Enumerator enumerator = this.mListEntries.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        FDeckPickerEntry2 current = enumerator.Current;
        this.mDeckList.AddItem(current);
      }
    }
    // The cap counts the add-deck tile as one slot; for example with a cap of 10 and 3 decks, the
    // grid holds 4 items and 7 placeholders are added. If the grid already holds the cap or more,
    // no placeholders are added.
    int num = FMeta.GameVariables.MaxPlayerDecks + 1;
    int num1 = num - this.mDeckList.NumberItems;
    for (int index2 = 0; index2 < num1; ++index2)
    {
      // Placeholders are only created when more are needed than before, and get their dummy data
      // only at creation.
      if (this.mExtraEntries.Count <= index2)
      {
        this.mExtraEntries.Add(new FDeckPickerEntry2("ExtraSpot", new Action<FUICollider, bool>(this.HandleAddDeckButton), true));
        this.mExtraEntries[index2].SetDummyData();
      }
      this.mDeckList.AddItem(this.mExtraEntries[index2]);
    }
    this.mDeckList.LayoutListContents(true, true);
    this.mDeckList.ScrollToLeft();
  }

  protected void HandleBackButton()
  {
    this.CloseDialog();
  }

  /// <summary>
  /// Listeners are raised after the transition starts; with no listeners only the sound and
  /// transition happen.
  /// </summary>
  protected void CloseDialog()
  {
    FApp.SoundManager.PlaySoundSet("UIBack");
    this.TransitionOut(this.mDialog);
    if (this.HandleCollectionClose == null)
      return;
    this.HandleCollectionClose();
  }

  protected void HandleDeselect()
  {
  }

  /// <summary>
  /// Escape closes the dialog and reports the input as handled.
  /// </summary>
  public override bool HandleInput()
  {
    if (!Input.GetKeyDown(KeyCode.Escape))
      return false;
    this.CloseDialog();
    return true;
  }

  public void HandleSelectDeckButton(FUICollider collider, bool isValid)
  {
    // For deck tiles the name passed on is the entry's index string given in FillEntries; an empty
    // name stops here without notifying or switching.
    string name = collider.Parent.Name;
    if (string.IsNullOrEmpty(name))
      return;
    if (this.mChoiceChangedEvent != null)
      this.mChoiceChangedEvent(name);
    this.SwitchToDeckEditor();
  }

  public void SwitchToDeckEditor()
  {
    FApp.HUD.PageCollectionSelector.SelectDeckToEdit();
    this.TransitionOut(this.mDialog);
  }

  /// <summary>
  /// Checks run in order: no player data does nothing; at the deck limit plays a failure sound and
  /// shows an error for 2 seconds; a blocking concern only plays the button sound; a locked feature
  /// shows an explanation dialog; otherwise the create-deck page is pushed.
  /// </summary>
  public void HandleAddDeckButton(FUICollider collider, bool isValid)
  {
    if (FApp.PlayerMeta == null)
      return;
    if (!FApp.PlayerMeta.CanCreateDeck())
    {
      FApp.SoundManager.PlaySoundSet("UIFail");
      FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("DeckBuilder.AtMaxDecks"), true, 2f);
    }
    else if (FApp.MetaManager.TryConcernBlock(true))
    {
      FApp.SoundManager.PlaySoundSet("UIButton");
    }
    else
    {
      FApp.SoundManager.PlaySoundSet("UIButton");
      if (!FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.DeckCreation))
      {
        FApp.HUD.OpenOkDialog(FVisPlayerFeatureHelper.GetFeatureString(PlayerFeatures.DeckCreation), FVisPlayerFeatureHelper.GetFeatureLockedString(PlayerFeatures.DeckCreation), (Action) null, (Action) null, (string) null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
      }
      else
      {
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "DeckCreationVisitNewDeckPage");
        FApp.HUD.PageCreateDeck.TransitionStyle = FUIPage.TransitionStyles.Scale;
        FApp.HUD.PushPage((FUIPage) FApp.HUD.PageCreateDeck, true, false);
      }
    }
  }

  /// <summary>
  /// Same remove-then-add pattern as AddHandleClose, so a listener is never registered twice.
  /// </summary>
  public void AddChoiceChangedEvent(Action<string> d)
  {
    this.mChoiceChangedEvent -= d;
    this.mChoiceChangedEvent += d;
  }

  protected FDeckPickerEntry2 FindEntryWithDeck(FSimDeck deck)
  {
    for (int index = 0; index < this.mListEntries.Count; ++index)
    {
      if (this.mListEntries[index].Deck == deck)
        return this.mListEntries[index];
    }
    return (FDeckPickerEntry2) null;
  }

  protected FDeckPickerEntry2 FindEntryWithFaction(FSimFaction faction)
  {
    for (int index = 0; index < this.mListEntries.Count; ++index)
    {
      if (this.mListEntries[index].Deck != null && this.mListEntries[index].Deck.FactionID == faction.DBID)
        return this.mListEntries[index];
    }
    return (FDeckPickerEntry2) null;
  }

  public void ScrollToEntry(FDeckPickerEntry2 entry, bool animate = false, Action scrollCompletedAction = null)
  {
    int index = this.mListEntries.IndexOf(entry);
    this.mDeckList.ScrollCompleteAction = scrollCompletedAction;
    // One is added because the add-deck tile occupies grid slot 0; an entry not in the list gives
    // index -1 and scrolls to slot 0.
    this.mDeckList.ScrollIndexToLeft(index + 1);
  }

  public FDeckPickerEntry2 DeckSelectionForCardReplaceFlow()
  {
    if (FApp.PlayerMeta == null)
      return (FDeckPickerEntry2) null;
    // A card ID of zero means no card is waiting to be replaced, so no entry is chosen.
    int teachResource = FPageShell.GetTeachResource<int>("CardReplaceFlow.CardDBID");
    if (teachResource == 0)
      return (FDeckPickerEntry2) null;
    FSimProtoCard protoCardByDbid = FSimProtoCardManager.GetProtoCardByDBID(teachResource);
    if (protoCardByDbid == null)
      return (FDeckPickerEntry2) null;
    FSimFaction factionByDbid = FSimFactionManager.GetFactionByDBID(protoCardByDbid.FactionID);
    if (factionByDbid == null)
      return (FDeckPickerEntry2) null;
    // Returns the first deck entry whose faction matches the card's faction, scrolled into view;
    // any missing link in card, faction or entry returns null.
    FDeckPickerEntry2 withFaction = this.FindEntryWithFaction(factionByDbid);
    if (withFaction == null)
      return (FDeckPickerEntry2) null;
    this.ScrollToEntry(withFaction, false, (Action) null);
    return withFaction;
  }

  public FDeckPickerEntry2 DeckSelectionForDeckEditFlow()
  {
    // Picks the first entry that has a deck, scrolls to it, and returns null when none do.
    FDeckPickerEntry2 dec = (FDeckPickerEntry2) null;
    for (int index = 0; index < this.mListEntries.Count; ++index)
    {
      if (this.mListEntries[index].Deck != null)
      {
        dec = this.mListEntries[index];
        break;
      }
    }
    if (dec == null)
      return (FDeckPickerEntry2) null;
    this.ScrollToEntry(dec, false, (Action) null);
    return dec;
  }
}
