/*
 * Shows the player's decks as a vertical list in a modal dialog over a full-screen collider and
 * reports which deck was chosen. The list is rebuilt from the player's decks each time the page
 * reaches the stage, reusing entries by index. Choosing a valid deck raises the choice-changed
 * listeners with the entry's name and closes the dialog; an invalid deck shows an error and leaves
 * it open. The close button and Escape both close without notifying anyone.
 */
using Assets.Scripts;
using System;
using System.Collections.Generic;
using TangoSim;
using UnityEngine;


#region FPageDeckPicker
public class FPageDeckPicker : FUIPage
{
  protected FUICollider mBackground;
  protected FNode mDialog;
  protected FSlicedSprite mDialogBackground;
  protected FUITitleBar mTitleBar;
  protected FUIScrollListGrid mDeckList;
  protected bool mShowScrollbar = false;
  protected Vector2 mDialogSize = Vector2.zero;
  protected List<FDeckPickerEntry2> mListEntries = new List<FDeckPickerEntry2>();


  public FPageDeckPicker(string name) : base(name)
  {
    /////////////
    // Transitions
    /////////////
    TransitionDialogInEaseType = GoEaseType.BackOut;
    TransitionDialogOutEaseType = GoEaseType.QuadInOut;
    TransitionDialogInTime = 0.25f;
    TransitionDialogOutTime = 0.15f;
    TransitionFadeInTime = 0.1f;
    TransitionFadeOutTime = 0.1f;
    TransitionStyle = TransitionStyles.ScalePosition;
    Modal = true;
    SepiaUnder = true;

    // Background
    mBackground = new FUICollider(Name + ".Collider", false);
    mBackground.SetParent(this);

    mDialog = new FNode(Name + ".Dialog");
    mDialog.SetParent(this);

    mDialogBackground = new FSlicedSprite(Name + ".DialogBackground", "DialogBackground004.png");
    mDialogBackground.SetParent(mDialog);

    // Title bar
    mTitleBar = new FUITitleBar(Name + ".TitleBar");
    mTitleBar.SetTitle(FLoc.GetString("DeckPicker.TitlePregame"));
    mTitleBar.SetCloseButton(CloseDialog, true);
    mTitleBar.SetParent(mDialog);

    mDeckList = new FUIScrollListGrid(Name + ".DeckList", FUIScrollListGrid.Orientations.Vertical, mShowScrollbar);
    mDeckList.ItemMargin = new Vector2(0.0f, 8f);
    mDeckList.SetParent(mDialog);
    mDeckList.ClipToExtents = true;
  }

  public override void LayoutPage()
  {
    base.LayoutPage();

    float margin = 16f;
    // The dialog is 632 wide and 200 shorter than the screen.
    Vector2 dialogSize = new Vector2(632, Futile.Screen.Height - 200);
    Vector2 titleBarSize = new Vector2(dialogSize.x, FUITitleBar.cDefaultHeight);
    // List height is the dialog height less three 16-pixel margins, the title bar height and its
    // exterior margin.
    Vector2 listSize     = new Vector2(512f, dialogSize.y - margin - titleBarSize.y - mTitleBar.ExteriorMargin - margin - margin);
    Vector2 sliderSize   = new Vector2(32f, listSize.y);
    // Without a scrollbar the slider takes no width, so each 230-high item fills the full 512 list
    // width.
    if (!mShowScrollbar)
    {
      sliderSize.x = 0.0f;
    }
    Vector2 itemSize     = new Vector2(listSize.x - sliderSize.x, 230f);

    mBackground.SetSize(Futile.Screen.Size);
    mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size);

    mDialog.DockInside(this, InnerDock.Center, dialogSize);

    mDialogBackground.DockInside(mDialog, InnerDock.Center, dialogSize);

    mTitleBar.Layout(titleBarSize);
    mTitleBar.DockInside(mDialog, InnerDock.Top, titleBarSize, 0f, -mTitleBar.ExteriorMargin);

    mDeckList.DockInside(mDialog, InnerDock.Bottom, listSize, 0f, 16f);
    mDeckList.UpdateSizes(listSize, itemSize, sliderSize);
  }

  public override void HandleAddedToStage()
  {
    base.HandleAddedToStage();

    FillEntries();

    TransitionIn(mDialog);
  }

  protected void FillEntries()
  {
    // The list is cleared but entries stay in mListEntries for reuse below.
    mDeckList.RemoveItems();

    int index = 0;
    int numEntries = mListEntries.Count;
    FDeckPickerEntry2 item = null;

    if (FApp.PlayerMeta != null)
    {
      foreach (FSimDeck deck in FApp.PlayerMeta.SimDecks.Decks)
      {
        // Reuse the entry at this index or create one named by its index, which is the name later
        // passed to listeners.
        if (numEntries > index)
        {
          item = mListEntries[index];
        }
        else
        {
          item = new FDeckPickerEntry2(index.ToString(), HandleSelectDeckButton);
          mListEntries.Add(item);
        }
        item.SetData(deck);
      
        ++index;
      }
    }

    // Surplus entries from a previous fill are removed from the end backward and cleaned up.
    for (int i = numEntries - 1; i >= index; i--)
    {
      item = mListEntries[i];
      mListEntries.RemoveAt(i);
      FNode.Cleanup(item);
    }

    foreach (FDeckPickerEntry2 deckEntry in mListEntries)
    {
      mDeckList.AddItem(deckEntry);
    }

    mDeckList.LayoutListContents(true);
    mDeckList.ScrollToTop();
  }

  protected void CloseDialog()
  {
    FApp.SoundManager.PlaySoundSet("UIButtonClose");
    TransitionOut(mDialog);
  }

  protected void HandleDeselect()
  {
  }

  public override bool HandleInput()
  {
    if (Input.GetKeyDown(KeyCode.Escape))
    {
      CloseDialog();
      return true;
    }
    return false;
  }

  public void HandleSelectDeckButton(FUICollider collider, bool isValid)
  {
    // An invalid deck shows an error for 2 seconds and keeps the dialog open.
    if (!isValid)
    {
      FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("DeckPicker.InvalidDeck"), true, 2f);
      return;
    }

    string name = collider.Parent.Name;
    if (string.IsNullOrEmpty(name))
      return;

    if (mChoiceChangedEvent != null)
      mChoiceChangedEvent(name);

    TransitionOut(mDialog);
  }

  public void AddChoiceChangedEvent(Action<string> d)
  {
    // Removing first keeps a listener from being registered twice.
    mChoiceChangedEvent -= d;
    mChoiceChangedEvent += d;
  }

  protected event Action<string> mChoiceChangedEvent;
}




#endregion
