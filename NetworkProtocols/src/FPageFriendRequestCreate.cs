using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

#if UNITY_EDITOR || UNITY_STANDALONE
using UnityEngine;
#else
using CoreImports;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.UI;
#endif

using TangoMeta;
using TangoMeta.DataBinding;

public class FPageFriendRequestCreate : FUIPage
{
    public static readonly UnityEngine.Vector2 cDefaultSize = new UnityEngine.Vector2(800, 600);
    public static readonly UnityEngine.Vector2 cMargin = new UnityEngine.Vector2(64, 96);
    public static readonly int cMaxTagLength = 3;

    protected FUICollider mBackgroundCollider;
    protected FUICollider mCollider;

    protected FNode mDialog;
    protected FSlicedSprite mBackground;
    protected FUITitleBar mTitleBar;

    protected FLabel mSearchLabel;
    protected FSlicedSprite mSearchTextBackground;
    protected FTextEntry mSearchEntry;

    protected FUIScrollListGrid mGuildsList;

    protected FNode mFocusNode;

    protected UnityEngine.Vector2 mSize = cDefaultSize;

    protected FUIButton mSearchButton;

    protected string mNameLabelString = "_Search Name_";
    protected string mGuildNameString = string.Empty;

    protected List<FNode> mTabNodes = new List<FNode>();

    protected bool mCanCancel = true;

    public FPageFriendRequestCreate()
        : base("GuildCreate")
    {
        // Dismissable - fill full screen
        mBackgroundCollider = new FUICollider(Name + ".BackgroundCollider", false);
        mBackgroundCollider.SetParent(this);
        mBackgroundCollider.AddSignalPress(HandleBackgroundCollider);

        // Filled dialog that prevent clicks over it from closing the dialog
        mCollider = new FUICollider(Name + ".DialogCollider", false);
        mCollider.SetParent(this);

        // Dialog
        mDialog = new FNode("GuildDetailsDialog");
        mDialog.SetParent(this);
        mDialog.SepiaUnder = true;

        mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png");
        mBackground.SetParent(mDialog);

        mTitleBar = new FUITitleBar(Name + ".TitleBar");
        mTitleBar.SetTitle(FLoc.GetString("Friends.FriendRequestCreate.Title"));
        mTitleBar.SetCloseButton(CloseDialog, true);
        mTitleBar.SetParent(mDialog);

        mNameLabelString = FLoc.GetString("Friends.FriendRequestCreate.Instructions");
        mSearchLabel = new FLabel("DefaultStyleLight", mNameLabelString, 36, true, true, false);
        mSearchLabel.JustificationX = FNode.Sides.Left;
        mSearchLabel.JustificationY = FNode.Sides.Bottom;
        mSearchLabel.SetParent(mDialog);

        mSearchTextBackground = new FSlicedSprite("GuildNameTextBackground", "WhiteSquare.png");
        mSearchTextBackground.Color = FColorNames.Get("DarkGray");
        mSearchTextBackground.SetParent(mDialog);

        mSearchEntry = new FTextEntry("SearchEntry", "DefaultStyleLight", 48, HorizSide.Left, VertSide.Middle, 128, false, true);
        mSearchEntry.SetParent(mDialog);
        mSearchEntry.AddHandleWantFocus(HandleChildWantFocus);

        mSearchButton = new FUIButton("SearchButton");
        mSearchButton.SetBackground("SpindleButtonBlue.png");
        mSearchButton.NonFocusBackgroundSprite = "SpindleButtonBlue.png";
        mSearchButton.AddHandleRelease(HandleButtonSearch);
        string search = FLoc.GetString("Friends.FriendRequestCreate.ButtonSearch", true);
        mSearchButton.SetText(search, "DefaultStyleLight", 36, 14);
        mSearchButton.SetParent(mBackground);

        mTabNodes.Add(mSearchEntry);
    }

    public override void LayoutPage()
    {
        base.LayoutPage();

        // TITLE BAR
        UnityEngine.Vector2 tbSize = new UnityEngine.Vector2(mSize.x, FUITitleBar.cDefaultHeight);

        // DIALOG
        mDialog.DockInside(this, InnerDock.Center, mSize);
        mBackground.DockInside(mDialog, InnerDock.NorthCenter, mSize);

        mBackgroundCollider.DockInside(mDialog, InnerDock.Center, Futile.Screen.Size);
        mCollider.DockInside(mDialog, InnerDock.NorthCenter, mSize);

        // TITLE BAR
        mTitleBar.Layout(tbSize);
        mTitleBar.DockInside(mDialog, InnerDock.NorthCenter, tbSize, 0, -mTitleBar.ExteriorMargin);

        // SEARCH ENTRY
        mSearchTextBackground.DockOutside(mTitleBar, OuterDock.SouthWest, tbSize, 0, -64);
        mSearchLabel.DockOutside(mSearchTextBackground, OuterDock.NorthWest, tbSize, 0, 0);
        mSearchEntry.DockCustom(mSearchTextBackground, HorizSide.Left, mSearchTextBackground, HorizSide.Right, mSearchTextBackground, VertSide.Top, mSearchTextBackground, VertSide.Bottom);

        // SEARCH BUTTON
        UnityEngine.Vector2 buttonSize = new UnityEngine.Vector2(256, 96);
        mSearchButton.DockInside(mBackground, InnerDock.SouthCenter, buttonSize, 0, 32);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        LayoutPage();

        TransitionIn(mDialog);

        SetCanCancel(true);
        mFocusNode = null;
        if (mSearchEntry != null)
            SetFocus(mSearchEntry);
    }

    public void SetCanCancel(bool v)
    {
        mCanCancel = v;

        mTitleBar.ShowCloseButton(v);
    }

    protected void HandleButtonSearch(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        DoSearch();
    }

    protected void CloseDialog()
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");

        TransitionOut(mDialog);
    }

    public void HandleBackgroundCollider(FUICollider collider, FTouch touch)
    {
        CloseDialog();
    }

    protected void SetFocus(FNode node)
    {
        if (mFocusNode != null)
        {
            if (mFocusNode != node)
            {
                if (mFocusNode == mSearchEntry)
                    FApp.GuildManager.SendFindGuildsByName(mSearchEntry.Text);
            }

            Futile.Instance.RemoveFocusNode(mFocusNode);
        }

        mFocusNode = node;

        if (mFocusNode != null)
            Futile.Instance.AddFocusNode(mFocusNode);
    }

    public void HandleChildWantFocus(FNode childNode)
    {
        if (childNode == null)
            return;

        if (!mTabNodes.Contains(childNode))
            return;

        SetFocus(childNode);
    }

    protected void DoSearch()
    { 
        // validate the given name
        if (mSearchEntry.Text.Length < 1)
		{
			string lErrorMessage = FLoc.GetString("Friends.FriendRequestCreate.InvalidName");
            FApp.HUD.PageGenericError.TurnOnError(lErrorMessage, true, 2.0f);
        }
        else if (!mSearchEntry.Text.Contains("#"))
        {
            string lErrorMessage = FLoc.GetString("Friends.FriendRequestCreate.MissingNumber");
            FApp.HUD.PageGenericError.TurnOnError(lErrorMessage, true, 2.0f);
        }
        else
            FApp.SocialManager.SendRequestCreateFriendRequestByName(mSearchEntry.Text);
    }
}
