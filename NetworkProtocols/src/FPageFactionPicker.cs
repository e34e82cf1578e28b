using System;
using System.Collections.Generic;
using System.Text;

#if UNITY_EDITOR || UNITY_STANDALONE
using UnityEngine;
#else
using CoreImports;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.UI;
#endif

using TangoSim;

public class FPageFactionPicker : FUIPage
{
    protected FUICollider mBackground;
    protected FNode mDialog;
    protected FSlicedSprite mDialogBackground;
    protected FUITitleBar mTitleBar;
    protected FUIScrollListGrid mFactionList;

    protected bool mShowScrollbar = false;

    protected UnityEngine.Vector2 mDialogSize = UnityEngine.Vector2.zero;
    protected List<FFactionEntry> mListEntries = new List<FFactionEntry>();

    public FPageFactionPicker(string name)
        : base(name)
    {
        TransitionDialogInEaseType = GoEaseType.BackOut;
        TransitionDialogOutEaseType = GoEaseType.QuadIn;
        TransitionDialogInTime = 0.25f;
        TransitionDialogOutTime = 0.15f;
        TransitionFadeInTime = 0.1f;
        TransitionFadeOutTime = 0.1f;
        TransitionStyle = TransitionStyles.ScalePosition;
        Modal = true;
        SepiaUnder = true;

        mBackground = new FUICollider(Name + ".Collider", false);
        mBackground.SetParent(this);

        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(this);

        mDialogBackground = new FSlicedSprite(Name + ".DialogBackground", "DialogBackground004.png");
        mDialogBackground.SetParent(mDialog);

        mTitleBar = new FUITitleBar(Name + ".TitleBar");
        mTitleBar.SetTitle(FLoc.GetString("FactionPicker.TitlePregame"));
        mTitleBar.SetCloseButton(new Action(CloseDialog), true);
        mTitleBar.SetParent(mDialog);

        mFactionList = new FUIScrollListGrid(Name + ".FactionList", FUIScrollListGrid.Orientations.Vertical, mShowScrollbar);
        mFactionList.ItemInitPositionOffset = new UnityEngine.Vector2((float)32, (float)0);
        mFactionList.ItemMargin = new UnityEngine.Vector2((float)0, (float)32);
        mFactionList.SetParent(mDialog);
        mFactionList.ClipToExtents = true;
    }

    protected event Action<int> mChoiceChangedEvent;

    public override void LayoutPage()
    {
        base.LayoutPage();

        float margin = 16;

        UnityEngine.Vector2 dialogSize = new UnityEngine.Vector2(512, Futile.Screen.Height - 200);

        // TITLE BAR
        UnityEngine.Vector2 tbSize = new UnityEngine.Vector2(dialogSize.x, FUITitleBar.cDefaultHeight);

        // LISTS
        UnityEngine.Vector2 lsSize = new UnityEngine.Vector2(dialogSize.x - (margin * 2), dialogSize.y - (margin) - tbSize.y - mTitleBar.ExteriorMargin - (margin * 2));
        UnityEngine.Vector2 siSize = new UnityEngine.Vector2((float)32, lsSize.y);
        if (!mShowScrollbar) siSize.x = 0;
        UnityEngine.Vector2 iiSize = new UnityEngine.Vector2(lsSize.x - siSize.x - (64), 128);

        // BACKGROUND
        mBackground.SetSize(Futile.Screen.Size);
        mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size);

        // DIALOG
        mDialog.DockInside(this, InnerDock.Center, dialogSize);
        mDialogBackground.DockInside(mDialog, InnerDock.Center, dialogSize);

        // TITLE BAR
        mTitleBar.Layout(tbSize);
        mTitleBar.DockInside(mDialog, InnerDock.NorthCenter, tbSize, 0, -mTitleBar.ExteriorMargin);

        // LISTS
        mFactionList.DockInside(mDialog, InnerDock.SouthCenter, lsSize, 0, margin);
        mFactionList.UpdateSizes(lsSize, iiSize, siSize);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Fill the faction entries
        FillEntries();

        TransitionIn(mDialog);
    }

    protected void FillEntries()
    {
        // Reset the faction list.
        mFactionList.RemoveItems(false);
        mListEntries.Clear();

        mListEntries.Add(new FFactionEntry(0));

        // Loop through and get all the factions available.
        for (int i = 0; i < FSimFactionManager.NumberFactions; i++)
        {
            FSimFaction lFaction = FSimFactionManager.GetFactionByIndex(i);
            if (lFaction == null)
                continue;
            if (lFaction.Neutral)
                continue;

            // Create the faction entries.
            FFactionEntry lNewEntry = new FFactionEntry(lFaction.DBID);
            mListEntries.Add(lNewEntry);
        }

        // When you pick a faction, you should close this dialog.
        foreach (FFactionEntry ffe in mListEntries)
        {
            ffe.AddClickEvent(delegate() { CloseDialog(); });
            ffe.AddPickEvent(mChoiceChangedEvent);
            mFactionList.AddItem(ffe);
        }

        mFactionList.LayoutListContents(true, false);
        mFactionList.ScrollToTop();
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
        if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape))
        {
            CloseDialog();
            return true;
        }

        return false;
    }

    public void AddChoiceChangedEvent(Action<int> d)
    {
        mChoiceChangedEvent -= d;
        mChoiceChangedEvent += d;
    }
}
