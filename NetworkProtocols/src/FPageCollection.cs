/*
 * Shows one faction's card collection as a paginated grid of entries on the left and a detail
 * panel for the chosen card on the right. SetFaction builds one entry per faction card, ordered by
 * visible name, and SortCollection then moves reward-card entries to the front by importance.
 * Pressing an entry calls SetSelected, which rebuilds the detail panel: card view, ownership pips,
 * reward progress or collect button, gold-skin ring, and direct-buy and vanity buttons. Detail
 * widgets are created on first need and afterwards only re-parented or unparented. Card add and
 * remove events and a successful reward collect only set mCollectionDirty; the next HandleUpdate
 * refreshes every entry and reselects the same card. Two teaching flows, RewardCardFlow and
 * DirectedCrafting, script clicks on this page.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TangoFramework;
using TangoAsset;
using TangoMeta;
using TangoSim;
using Assets.Scripts;


public class FPageCollection : FPageGameMode
{
    /// <summary>
    /// Width of the right-hand detail panel. LayoutPage subtracts it and three title margins from
    /// the content width to get the grid panel width.
    /// </summary>
    protected static float cSelectionWidth = 540;
    /// <summary>
    /// The x value narrows the button stack width on each side; the y value is the button stack
    /// spacing and is part of its height.
    /// </summary>
    public static readonly UnityEngine.Vector2 cMargin = new UnityEngine.Vector2(24, 32);

    /// <summary>
    /// Prefab paths for the highlight effect placed behind the selected grid entry. One node per
    /// path is built in the constructor and moved between entries on each selection.
    /// </summary>
    public const string cSelectionSummonFX = "Prefabs/UI/FXCollectionSelect_Unit";
    public const string cSelectionSpellFX = "Prefabs/UI/FXCollectionSelect_Spell";
    public const string cSelectionPowerFX = "Prefabs/UI/FXCollectionSelect_Spell";
    public const string cSelectionGearFX = "Prefabs/UI/FXCollectionSelect_Gear";

    #region Members

    /// <summary>
    /// Both sizes stay zero until the first LayoutPage. LayoutPage reads the previous mListSize to
    /// work out the next entry size, and SortCollection reapplies both after it refills the list.
    /// </summary>
    protected UnityEngine.Vector2 mListSize = UnityEngine.Vector2.zero;
    protected UnityEngine.Vector2 mListEntrySize = UnityEngine.Vector2.zero;

    protected FNode mCollectionNode;
    protected FNode mSelectionNode;
    protected FSlicedSprite mCollectionBackground;
    protected FSlicedSprite mSelectionBackground;

    protected FLabel mTitleLabel;
    protected FLabel mPageIndicator;

    protected FUIButton mBackButton;

    protected FUIProgressBar mProgressBar;
    protected FLabel mProgressLabel;

    protected FSprite mDeckIcon;

    protected FUIScrollListGrid mList;
    protected FUIButton mListLeftButton;
    protected FUIButton mListRightButton;
    /// <summary>
    /// Every entry built by SetFaction, in visible-name order. The grid's items are rebuilt from
    /// this list by SortCollection, so this list is the source of truth.
    /// </summary>
    protected List<FCollectionEntry> mCollectionEntries = new List<FCollectionEntry>();
    /// <summary>
    /// Set together by SetSelected, and null when nothing is selected. HandleUpdate passes this
    /// pair back into SetSelected to rebuild the panel after a collection change.
    /// </summary>
    protected FCollectionEntry mSelectedEntry = null;
    protected FSimProtoCard mSelectedCard = null;

    protected FVisCard mSelectedCardVis = null;

    protected FNodeStack mCardSlotStack = null;
    /// <summary>
    /// Fixed pool of pip sprites, filled in lazily by LayoutCardSlots. Its length caps how many
    /// pips can show, however high the deck limit.
    /// </summary>
    protected FSprite[] mCardSlots = new FSprite[4];

    protected FUIButton mSelectedHintButton = null;

    /// <summary>
    /// Reward level currently available for the selected card, taken from GetCardRewardAvailable.
    /// It is null for non-reward cards or when no level is available, and it decides whether
    /// SetSelected shows reward progress.
    /// </summary>
    protected FProtoRewardCardLevel mRewardCardLevel = null;

    protected FUIProgressBar mSelectedRewardProgressBar = null;
    protected FLabel mSelectedRewardProgressLabel = null;
    protected FUIButton mSelectedRewardCollect = null;
    protected FLabel mCallToActionText = null;

    protected FLabel mRewardCardHint = null;

    protected FUIButton mVanityButton = null;
    protected FLabel mDirectBuyLabel = null;
    protected FUIButton mDirectBuyButton = null;

    protected FNodeStack mButtonStack = null;

    protected FSprite mSelectedGoldIcon = null;
    protected FRadialWipeSprite mSelectedGoldRing = null;

    protected FGameObjectNode mSelectedSummonCardFX;
    protected FGameObjectNode mSelectedSpellCardFX;
    protected FGameObjectNode mSelectedGearCardFX;

    protected FSimFaction mFaction = null;

    protected FNode mUnitStateNode = null;
    protected FUICollider mHintCollider = null;
    protected FLineStackNode mUnitStateStack = null;
    protected FSlicedSprite mUnitStateBackground = null;
    protected FSprite mNewBackground = null;
    protected FLabel mNewText = null;
    /// <summary>
    /// Raised by card events and by a successful reward collect. HandleUpdate handles it at most
    /// once per frame, so several events in one frame cause one refresh.
    /// </summary>
    protected bool mCollectionDirty = false;

    #endregion

    #region Accessors

    public FSimFaction Faction { get { return mFaction; } }
    public FUIButton CollectionBackButton { get { return mBackButton; } }

    #endregion

    #region Events

    protected event System.Action HandleCollectionClose;
    /// <summary>
    /// Removing before adding means the same delegate registered twice still runs only once per
    /// close.
    /// </summary>
    public void AddHandleClose(System.Action action) { HandleCollectionClose -= action; HandleCollectionClose += action; }
    public void RemoveHandleClose(System.Action action) { HandleCollectionClose -= action; }

    #endregion // Events

    #region Initialization

    /// <summary>
    /// Builds the fixed node tree: the grid panel and the detail panel, both under mContents, with
    /// their backgrounds, title, progress bar, list and arrows. Widgets for the selected card are
    /// left to SetSelected. Positions and sizes are set later in LayoutPage.
    /// </summary>
    public FPageCollection(string name) : base(name, true)
    {
        mCollectionNode = new FNode("CollectionNode");
        mCollectionNode.SetParent(mContents);

        mCollectionBackground = new FSlicedSprite(Name + ".CollectionBG", "DialogBackground003.png");
        mCollectionBackground.SetParent(mCollectionNode);
        

        mSelectionNode = new FNode("SelectionNode");
        mSelectionNode.SetParent(mContents);

        mSelectionBackground = new FSlicedSprite(Name + ".SelectionBG", "DialogBackground003.png");
        mSelectionBackground.SetParent(mSelectionNode);

        // Prompt shown in the detail panel while no card is selected. SetSelected unparents it for
        // a real card and parents it again for null.
        mCallToActionText = new FLabel(Name + ".CallToActionText", "DefaultStyleLight", FLoc.GetString("CardCollection.CTA"), 48, true, true);
        mCallToActionText.SetParent(mSelectionNode);
        mCallToActionText.Wrap = true;
        mCallToActionText.JustificationY = FNode.Sides.Bottom;
        mCallToActionText.Color = FColorNames.Get("UIBody");

        mTitleLabel = new FLabel("DefaultStyle", FLoc.GetString("CardCollection.Page.Title.Generic"), 48, false);
        mTitleLabel.SetParent(mCollectionNode);

        mPageIndicator = new FLabel("DefaultStyleLight", String.Empty, 32, false, true);
        mPageIndicator.SetParent(mCollectionNode);

        mBackButton = new FUIButton(Name + "BackButton");
        mBackButton.SetParent(mCollectionNode);

        mBackButton.SetBackground("ButtonBack.png");
        mBackButton.AddHandleRelease(HandleBackButton);

        mProgressBar = new FUIProgressBar(Name + ".CollectionProgress", "ProgressBack2.png", "Progress2.png", "Progress2.png");
        mProgressBar.SetBackgroundColor(FUI.Colors.UITitle);

        mProgressBar.DefaultForegroundColor = FUI.Colors.UITitle;
        mProgressBar.DefaultMidgroundColor = FUI.Colors.White;
        mProgressBar.SetParent(mCollectionNode);

        mProgressLabel = new FLabel(Name + ".ProgressLabel", "DefaultStyleStroke", String.Empty, 48, true, true);
        mProgressLabel.SetParent(mCollectionNode);
        mProgressLabel.Justify(FNode.Sides.Center, FNode.Sides.Bottom);
        mProgressLabel.Color = FUI.Colors.White;

        mDeckIcon = new FSprite(Name + ".DeckIcon", "DeckCouncil.png");
        mDeckIcon.SetParent(mCollectionNode);

        // Horizontal, paginated grid. Hooking ScrolledEvent to SyncCommandBar keeps the arrow
        // states and the page text right after any scroll, including swipes.
        mList = new FUIScrollListGrid(Name + ".List", FUIScrollListGrid.Orientations.Horizontal, false);
        mList.ItemMargin = UnityEngine.Vector2.zero;
        mList.Paginated = true;
        mList.ScrolledEvent += SyncCommandBar;
        mList.DefaultAnimationSpeed = 3500;
        mList.SetParent(mCollectionNode);
        // Entries are linked to this collider in SetFaction through SetParentContainerCollider,
        // and pass-through lets touches reach them.
        mList.Collider.PassThrough = true;
        mList.ClipToExtents = true;
        mList.ExtendClippingMarginTop = 40;
        mList.ExtendClippingMarginBottom = -40;

        mList.ExtendClippingMarginLeft = -10;
        mList.ExtendClippingMarginRight = 10;

        mListLeftButton = new FUIButton(Name + ".ListLeftButton");
        mListLeftButton.SetBackground("DialogWoodArrow.png");
        mListLeftButton.AddHandleRelease(HandleButtonListLeft);
        mListLeftButton.ColliderScale = new UnityEngine.Vector2(1.5f, 1.5f);
        mListLeftButton.SetParent(mCollectionNode);
        mListLeftButton.ClearTooltip();
        mListLeftButton.AddSmartTooltipLine("DeckBuilderListLeftButton.Rollover.Title");
        mListLeftButton.AddSmartTooltipLine("DeckBuilderListLeftButton.Rollover.Details");
        mListLeftButton.TooltipDock = OuterDock.Right;

        mListRightButton = new FUIButton(Name + ".ListRightButton");
        mListRightButton.SetBackground("DialogWoodArrow.png");
        // The right arrow reuses the left arrow art, mirrored with a negative X scale. The normal
        // and pressed scales keep that mirror, or the press animation would flip the art back.
        mListRightButton.ScaleX = -1;
        mListRightButton.ScaleNormal = new Vector2(-1, 1);
        mListRightButton.ScalePressed = new Vector2(-0.95f, 0.95f);
        mListRightButton.ColliderScale = new UnityEngine.Vector2(1.5f, 1.5f);
        mListRightButton.AddHandleRelease(HandleButtonListRight);
        mListRightButton.ClearTooltip();
        mListRightButton.AddSmartTooltipLine("DeckBuilderListRightButton.Rollover.Title");
        mListRightButton.AddSmartTooltipLine("DeckBuilderListRightButton.Rollover.Details");
        mListRightButton.TooltipDock = OuterDock.Right;
        mListRightButton.SetTooltipFlippedX(true);
        mListRightButton.SetParent(mCollectionNode);

        // Horizontal stack at the bottom of the detail panel. SetSelected clears it and fills it
        // with the direct-buy and vanity buttons for each card.
        mButtonStack = new FNodeStack(Name + ".ButtonStack", FNodeStack.Modes.Hbox, cMargin.y);
        mButtonStack.SetParent(mSelectionNode);

        // Each effect node is created once here; SetSelected detaches all three and attaches one
        // under the selected entry.
        mSelectedSummonCardFX = new FGameObjectNode(cSelectionSummonFX);
        mSelectedSpellCardFX = new FGameObjectNode(cSelectionSpellFX);
        mSelectedGearCardFX = new FGameObjectNode(cSelectionGearFX);

        // Card add and remove handlers need PlayerMeta, which may not exist yet, so they are
        // registered only when the meta state arrives.
        FMetaManagerClient.PlayerMetaStateReceivedEvent += OnPlayerMetaStateReceived;
    }

    /// <summary>
    /// Both handlers it registers only set mCollectionDirty, so the refresh itself always runs
    /// later in HandleUpdate.
    /// </summary>
    protected override void OnPlayerMetaStateReceived()
    {
        if (FApp.PlayerMeta != null)
        {
            FApp.PlayerMeta.AddNewCardEvent(HandleNewCardEvent);
            FApp.PlayerMeta.AddRemoveCardEvent(HandleRemoveCardEvent);
        }
    }

    /// <summary>
    /// Splits the content area into the grid panel and the detail panel, sizes grid entries from
    /// the screen mode, refills the list and restores the page shown before.
    /// </summary>
    public override void LayoutPage()
    {
        base.LayoutPage();

        UnityEngine.Vector2 listFrameMargin = new UnityEngine.Vector2(72, 96);


        float titleMarginX = 32;
        float titleMarginY = 32;

        // Example: with a content width of 1920, the grid panel is 1920 - 540 - 3*32 = 1284 wide.
        // Both panels take 97% of the content height.
        UnityEngine.Vector2 selectionSize = new UnityEngine.Vector2(cSelectionWidth, mContentsSize.y * 0.97f);
        UnityEngine.Vector2 collectionSize = new UnityEngine.Vector2(mContentsSize.x - selectionSize.x - (titleMarginX * 3), selectionSize.y);
        mCollectionNode.DockInside(mContents, FNode.InnerDock.TopLeft, collectionSize, titleMarginX, -titleMarginY);

        mCollectionBackground.DockInside(mCollectionNode, FNode.InnerDock.Center, collectionSize.x + 40, collectionSize.y + 10, 0, 16);
        mSelectionNode.DockInside(mContents, FNode.InnerDock.TopRight, selectionSize, -titleMarginX, -titleMarginY);
        mSelectionBackground.DockInside(mSelectionNode, FNode.InnerDock.Center, selectionSize.x + 20, selectionSize.y + 10, 0, 16);
        mCallToActionText.DockInside(mSelectionNode, FNode.InnerDock.Top, selectionSize.x - 72, 512, 0, -128);

        mTitleLabel.DockInside(mCollectionNode, FNode.InnerDock.Top, collectionSize.x * 0.45f, 72, -200, -32);
        mTitleLabel.Color = FUI.Colors.UITitle;
        mPageIndicator.DockOutside(mTitleLabel, OuterDock.Right, 125, 72, 12, 0);
        mPageIndicator.Color = FUI.Colors.UITitle;

        mBackButton.DockInside(mCollectionNode, FNode.InnerDock.TopLeft, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);

        mProgressBar.DockOutside(mTitleLabel, OuterDock.Right, 300, 72, 172, 0);
        mProgressLabel.DockInside(mProgressBar, FNode.InnerDock.Center, new UnityEngine.Vector2(240, 48), 0, 0);

        mDeckIcon.DockOutside(mProgressBar, OuterDock.Left, new UnityEngine.Vector2(96, 96), 64, 0);

        // Leaves a 72-unit arrow frame on each side: 1284 - 144 = 1140 wide, and the height is
        // reduced by 128.
        UnityEngine.Vector2 listSize = new UnityEngine.Vector2(collectionSize.x - listFrameMargin.x * 2, collectionSize.y - 128);

        // Saves the page so it can be restored after SortCollection resets to page 0. It stays -1
        // while the list has no pages.
        int currentPage = -1;
        if (mList.NumberPages > 0)
        {
            currentPage = mList.CurrentPage;
        }

        // Entry rows per page column: four normally, three on widescreen. Each row loses 18 units
        // of height as padding before the floor division.
        int slotCount = 4;
        if (Futile.Screen.IsWidescreen)
        {
            slotCount = 3;
        }
        // This reads mListSize from the previous layout. On the first layout it is zero, so with 3
        // rows itemMarginY is 0 - 0 - 54 = -54 and entrySizeY is -18. The ratio below is then
        // negative and the fallback branch is taken.
        float itemMarginY = mListSize.y - (mList.ItemMargin.y * (slotCount - 1));
        itemMarginY = itemMarginY - (18 * slotCount);
        float entrySizeY = (float)Mathf.Floor(itemMarginY / slotCount);
        float entrySizeX = (float)Mathf.Floor(entrySizeY);
        // Makes at least four columns fit. If square entries would give fewer than four across,
        // the width becomes a quarter of the list width and the height matches it, for example
        // 1140 / 4 = 285.
        if (listSize.x / entrySizeX < 4)
        {
            entrySizeX = listSize.x / 4;
            entrySizeY = entrySizeX;
        }

        // CalculateSize turns the raw square into the real entry size. CreateSize then fits the
        // list to whole entries, and the next layout reads that result back through mListSize.
        mListEntrySize = FCollectionEntry.CalculateSize(entrySizeX, entrySizeY);
        mListSize = mList.CreateSize(listSize, mListEntrySize, UnityEngine.Vector2.zero);
        mList.UpdateSizes(mListSize, mListEntrySize, UnityEngine.Vector2.zero);

        mList.DockInside(mCollectionNode, FNode.InnerDock.Center, mListSize.x, mListSize.y, 0, -32);

        mListLeftButton.DockInside(mCollectionNode, FNode.InnerDock.Left, listFrameMargin, 0, -4);
        mListRightButton.DockInside(mCollectionNode, FNode.InnerDock.Right, listFrameMargin, 0, -4);

        // The button stack is 360 - 48 = 312 wide and (96 + 32) * 2 = 256 tall, enough for two
        // stacked 96-high buttons.
        UnityEngine.Vector2 buttonSize = new UnityEngine.Vector2(360 - cMargin.x * 2, (96 + cMargin.y) * 2);
        if (Futile.Screen.IsWidescreen)
        {
            mButtonStack.DockInside(mSelectionNode, FNode.InnerDock.BottomCenter, buttonSize, 0, 36);
        }
        else
        {
            mButtonStack.DockInside(mSelectionNode, FNode.InnerDock.BottomCenter, buttonSize, 0, 54);
        }

        // SortCollection refills the list and jumps to page 0, so restoring the saved page has to
        // come after it.
        SortCollection();
        MarkDirtyRecursive();

        // Stops any animated scroll before the non-animated jump, so an earlier animation cannot
        // move the list off the restored page.
        mList.StopMovement();
        if (currentPage >= 0)
        {
            mList.ScrollToPage(currentPage, false);
        }
        else
        {
            mList.ScrollToPage(0, false);
        }

        SyncCommandBar();
    }

    /// <summary>
    /// Any mode change rebuilds the list order and returns the grid to its first page.
    /// </summary>
    protected override void OnSetMode(int oldMode, int currentMode)
    {
        base.OnSetMode(oldMode, currentMode);

        SortCollection();
    }

    /// <summary>
    /// The layout is redone every time the page is shown, so screen-size changes since the last
    /// visit are picked up before the transition plays.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        LayoutPage();

        TransitionIn(mDialog);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
    }

    public override void TransitionOut()
    {
        TransitionOut(mDialog);
    }

    /// <summary>
    /// Clearing the selection after closing puts the detail panel back into its empty,
    /// call-to-action state for the next opening.
    /// </summary>
    protected void HandleBackButton(FUIButton button, FTouch touch)
    {
        CloseDialog();
        SetSelected(null, null);
    }

    /// <summary>
    /// Rebuilds the grid items: reward-card entries first, highest ImportanceLevel first, then
    /// every other entry in the alphabetical order from SetFaction. It returns without touching the
    /// list when there are no entries.
    /// </summary>
    protected void SortCollection()
    {
        if (mCollectionEntries.Count <= 0)
        {
            return;
        }

        // The grid is emptied before re-adding, so repeated calls never duplicate items.
        mList.RemoveItems(false);
        List<FCollectionEntry> listToSort = new List<FCollectionEntry>();
        for (int i = 0; i < mCollectionEntries.Count; i++)
        {
            listToSort.Add(mCollectionEntries[i]);
        }

        {
            List<FCollectionEntry> rewardCardEntries = new List<FCollectionEntry>();
            for (int i = 0; i < listToSort.Count; i++)
            {
                if (listToSort[i] == null)
                {
                    continue;
                }


                // Only entries whose card has a reward definition go to the front group; the rest
                // stay in listToSort.
                FProtoRewardCard card = FMeta.MetaCardManager.GetRewardCard(listToSort[i].SimProtoCard);
                if (card == null)
                {
                    continue;
                }


                rewardCardEntries.Add(listToSort[i]);
            }

            // List.Sort is not stable, so reward cards with equal importance are not guaranteed to
            // keep alphabetical order.
            rewardCardEntries.Sort(EntrySort);
            for (int i = 0; i < rewardCardEntries.Count; i++)
            {
                // Removing each front entry from the working copy leaves only the non-reward
                // entries for the loop below.
                listToSort.Remove(rewardCardEntries[i]);
                mList.AddItem(rewardCardEntries[i]);
            }
        }

        for (int i = 0; i < listToSort.Count; i++)
        {
            mList.AddItem(listToSort[i]);
        }

        // Sizes and layout are reapplied because the item set changed. The scroll then resets to
        // page 0, and callers that want another page must scroll afterwards.
        mList.UpdateSizes(mListSize, mListEntrySize, UnityEngine.Vector2.zero);

        mList.LayoutListContents(true);

        mList.ScrollToPage(0, false);

        mList.MarkDirtyRecursive();
        SyncCommandBar();
    }

    /// <summary>
    /// Comparer used by SortCollection. Entries without a reward card sort after those with one.
    /// Reward cards compare by importance in reverse, so a has 5 and b has 2 gives 2.CompareTo(5) =
    /// -1 and a comes first.
    /// </summary>
    protected int EntrySort(FCollectionEntry a, FCollectionEntry b)
    {
        // A null on either side compares as equal rather than throwing.
        if (a == null || b == null)
        {
            return 0;
        }

        FProtoRewardCard cardA = FMeta.MetaCardManager.GetRewardCard(a.SimProtoCard);
        FProtoRewardCard cardB = FMeta.MetaCardManager.GetRewardCard(b.SimProtoCard);

        if (cardA == null && cardB == null)
        {
            return 0;
        }

        if (cardA == null)
        {
            return 1;
        }

        if (cardB == null)
        {
            return -1;
        }

        return cardB.ImportanceLevel.CompareTo(cardA.ImportanceLevel);
    }

    #endregion // Initialization

    #region Navigation

    /// <summary>
    /// Plays the close sound, starts the transition out, then notifies every handler added through
    /// AddHandleClose.
    /// </summary>
    protected void CloseDialog()
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");

        TransitionOut(mDialog);

        if (HandleCollectionClose != null)
        {
            HandleCollectionClose();
        }
    }

    #endregion // Navigation

    #region Details

    /// <summary>
    /// Loads a faction: title, progress colors and counts, deck icon, and a fresh entry for each of
    /// its cards. Without PlayerMeta it returns before anything changes, including mFaction. A null
    /// faction clears mFaction but leaves the title and the entries as they were.
    /// </summary>
    public void SetFaction(FSimFaction faction)
    {
        if (FApp.PlayerMeta == null)
        {
            // Not much we can / want to do
            return;
        }

        mFaction = faction;
        if (faction == null)
        {
            return;
        }

        mTitleLabel.Text = FLoc.Format("CardCollection.Page.Title", FLocUtil.VisibleName(faction));

        // Color priority: the light progress color, then the plain progress color, then default UI
        // colors. Midground and foreground match in the first two cases but differ in the default.
        if (!String.IsNullOrEmpty(faction.ProgressColorLight))
        {
            mProgressBar.DefaultMidgroundColor = FUtil.FromHex(Color, faction.ProgressColorLight);
            mProgressBar.DefaultForegroundColor = FUtil.FromHex(Color, faction.ProgressColorLight);
        }
        else if (!String.IsNullOrEmpty(faction.ProgressColor))
        {
            mProgressBar.DefaultMidgroundColor = FUtil.FromHex(Color, faction.ProgressColor);
            mProgressBar.DefaultForegroundColor = FUtil.FromHex(Color, faction.ProgressColor);
        }
        else
        {
            mProgressBar.DefaultMidgroundColor = FUI.Colors.UIEmphasis;
            mProgressBar.DefaultForegroundColor = FUI.Colors.UITitle;
        }

        UpdateProgress();

        if (String.IsNullOrEmpty(faction.DeckArt))
        {
            mDeckIcon.SetSprite("DeckCouncil.png");
        }
        else
        {
            mDeckIcon.SetSprite(faction.DeckArt);
        }

        // Old entries are dropped here; the grid itself is emptied and refilled by SortCollection
        // below.
        mCollectionEntries.Clear();

        List<FSimProtoCard> cards = new List<FSimProtoCard>();
        FSimProtoCardManager.GetProtoCardsByFactionDBID(mFaction.DBID, true, cards);
        // Alphabetical by displayed name. The index i after this sort is the id given to each
        // entry.
        cards.Sort((a, b) => { return FLocUtil.VisibleName(a).CompareTo(FLocUtil.VisibleName(b)); });

        for (int i = 0; i < cards.Count; i++)
        {
            if (cards[i] == null)
            {
                continue;
            }

            FCollectionEntry entry = new FCollectionEntry(i, FVisCard.Modes.Collection);
            entry.SetProtoCard(cards[i], FVisCard.Modes.Collection);
            // Pressing an entry calls SetSelected with that entry and its card, which is how the
            // detail panel gets filled.
            entry.AddHandlePressed(SetSelected);

            mCollectionEntries.Add(entry);
            entry.SetParentContainerCollider(mList.Collider);
        }

        SortCollection();
        SyncCommandBar();
    }

    /// <summary>
    /// Updates the faction progress bar, then the selected card's reward progress. The collect
    /// button is always detached first and re-attached only when that progress is full. It returns
    /// at once when no faction is set.
    /// </summary>
    protected void UpdateProgress()
    {
        if (mFaction == null)
        {
            return;
        }

        if (mSelectedRewardCollect != null)
        {
            mSelectedRewardCollect.Unparent();
        }

        // The defaults make the bar read 0 of 1 when PlayerMeta is missing. With 12 of 48 cards
        // slottable, the bar is set to 0.25.
        int total = 1;
        int available = 0;
        if (FApp.PlayerMeta != null)
        {
            FApp.PlayerMeta.GetSlottableCardCount(mFaction, out total, out available);
        }

        float percent = 0;
        if (total > 0)
        {
            percent = (float)available / (float)total;
        }

        mProgressBar.SetPercentage(percent, false);
        mProgressLabel.Text = FLoc.Format("CardCollection.Faction.Progress", available, total);

        // Reward progress is looked up again from the selected card instead of read from
        // mRewardCardLevel.
        FProtoRewardCard protoCard = null;
        if (mSelectedCard != null)
        {
            protoCard = FMeta.MetaCardManager.GetRewardCard(mSelectedCard);
        }

        FProtoRewardCardLevel unlockCardLevel = null;
        if (protoCard != null && FApp.PlayerMeta != null)
        {
            unlockCardLevel = FApp.PlayerMeta.GetCardRewardAvailable(protoCard);
        }

        if (unlockCardLevel != null)
        {
            int current = 0, needed = 0;
            FMetaRequirementData data = new FMetaRequirementData
            {
                PlayerMeta = FApp.PlayerMeta,
                PlayerStats = FApp.MetaManager.GetStatsManager()?.PlayerStatsReadable
            };
            if (unlockCardLevel.GetProgressInfo(data, out current, out needed))
            {
                float percentComplete = 0;
                // A needed count of zero leaves progress at 0%. 3 of 5 gives 0.6; 7 of 5 clamps to
                // 1.0 and switches to the collect button.
                if (needed > 0)
                {
                    percentComplete = (float)current / (float)needed;
                    percentComplete = FMath.Clamp01(percentComplete);
                }

                // This branch re-parents mSelectedRewardCollect, which SetSelected's reward branch
                // creates before calling this method.
                if (percentComplete >= 1.0f)
                {
                    if (mSelectedRewardProgressBar != null)
                    {
                        mSelectedRewardProgressBar.Unparent();
                    }
                    if (mSelectedRewardProgressLabel != null)
                    {
                        mSelectedRewardProgressLabel.Unparent();
                    }
                    mSelectedRewardCollect.SetParent(mSelectionNode);
                }
                else
                {
                    if (mSelectedRewardProgressBar != null)
                    {
                        mSelectedRewardProgressBar.SetParent(mSelectionNode);
                        mSelectedRewardProgressBar.SetPercentage(percentComplete, false);
                    }
                    if (mSelectedRewardProgressLabel != null)
                    {
                        mSelectedRewardProgressLabel.SetParent(mSelectionNode);
                        mSelectedRewardProgressLabel.Text = FLoc.Format("CardCollection.Faction.Progress", current, needed);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only writes mRewardCardLevel when a reward card and PlayerMeta exist. SetSelected clears the
    /// field first; RefreshCollectionStatus does not, so a value from an earlier lookup stays when
    /// this finds nothing.
    /// </summary>
    protected void UpdateRewardCardLevel()
    {
        FProtoRewardCard protoCard = null;
        if (mSelectedCard != null)
        {
            protoCard = FMeta.MetaCardManager.GetRewardCard(mSelectedCard);
        }

        if (protoCard != null && FApp.PlayerMeta != null)
        {
            mRewardCardLevel = FApp.PlayerMeta.GetCardRewardAvailable(protoCard);
        }
    }

    /// <summary>
    /// Entry press handler, also called with nulls to clear the panel and from HandleUpdate to
    /// rebuild after changes. It hides every reward widget, then builds the panel for the card or
    /// the empty state, the pips and buttons, the gold-skin ring, and finally the highlight effect
    /// on the entry.
    /// </summary>
    public void SetSelected(FCollectionEntry entry, FSimProtoCard card)
    {
        mSelectedCard = card;
        mSelectedEntry = entry;
        // Applied only when the card view is first created; later selections keep that scale.
        float scaleTweak = 1.7f;

        // Reward widgets start hidden on every selection. Only the reward branch below parents
        // them again, so a card without reward progress never shows a previous card's bar.
        if (mSelectedRewardProgressBar != null)
        {
            mSelectedRewardProgressBar.Unparent();
        }

        if (mSelectedRewardProgressLabel != null)
        {
            mSelectedRewardProgressLabel.Unparent();
        }

        if (mSelectedRewardCollect != null)
        {
            mSelectedRewardCollect.Unparent();
        }

        // Cleared before the lookup because UpdateRewardCardLevel does not write null for
        // non-reward cards.
        mRewardCardLevel = null;
        UpdateRewardCardLevel();

        // Context button
        if (mSelectedHintButton == null)
        {
            mSelectedHintButton = new FUIButton(Name + ".SelectedHint");
            mSelectedHintButton.SetParent(mSelectionNode);
            mSelectedHintButton.SetBackground("SpindleButtonHint.png");
            mSelectedHintButton.AddHandleRelease(HandleHintButton);
        }

        // Dynamic Hint text
        if (mRewardCardHint == null)
        {
            mRewardCardHint = new FLabel(Name + ".RewardCardHint", "DefaultStyleLight", String.Empty, 48, true, true);
            mRewardCardHint.SetParent(mSelectionNode);
            mRewardCardHint.Wrap = true;
            mRewardCardHint.JustificationY = FNode.Sides.Bottom;
            mRewardCardHint.Color = FColorNames.Get("UIBody");
        }

        SetRewardCardHintText();


        // The large card view is created and docked once, with a different top offset on
        // widescreen. Later selections only swap the card it shows.
        if (mSelectedCardVis == null)
        {
            mSelectedCardVis = new FVisCard(Name + ".SelectedCard", null,
                FVisCard.Modes.Self, FVisCard.DetailModes.Full, false);
            mSelectedCardVis.SetParent(mSelectionNode);
            mSelectedCardVis.SetDetailMode(FVisCard.DetailModes.Full);
            mSelectedCardVis.SetSimProtoCard(null, card);
            mSelectedCardVis.Layout();
            if (Futile.Screen.IsWidescreen)
            {
                mSelectedCardVis.DockInside(mSelectionNode, FNode.InnerDock.Top, mSelectedCardVis.Size, 0, -132);
            }
            else
            {
                mSelectedCardVis.DockInside(mSelectionNode, FNode.InnerDock.Top, mSelectedCardVis.Size, 0, -176);
            }
            mSelectedCardVis.Scale = scaleTweak;
        }
        else
        {
            mSelectedCardVis.SetSimProtoCard(null, card);
        }


        // mSelectedCardVis was created just above, so this block always runs.
        if (mSelectedCardVis != null)
        {
            // Empty state: card view, hint, pips and buttons are detached and the call-to-action
            // text comes back.
            if (card == null)
            {
                mSelectedCardVis.Unparent();
                if (mSelectedHintButton != null)
                {
                    mSelectedHintButton.Unparent();
                }
                if (mRewardCardHint != null)
                {
                    mRewardCardHint.Unparent();
                }

                mCallToActionText.SetParent(mSelectionNode);

                if (mCardSlotStack != null)
                {
                    mCardSlotStack.Unparent();
                }
                if (mVanityButton != null)
                {
                    mVanityButton.Unparent();
                }
                if (mDirectBuyButton != null)
                {
                    mDirectBuyButton.Unparent();
                }
            }
            else
            {
                mCallToActionText.Unparent();

                // Viewing a card clears its new marker on the entry and its new-inventory flags
                // for the player.
                if (entry != null)
                {
                    entry.ClearNew();
                }
                ClearNewFlag(card);

                if (mSelectedHintButton != null)
                {
                    mSelectedHintButton.SetParent(mSelectionNode);
                }
                mSelectedCardVis.SetParent(mSelectionNode);

                // Reward branch: shows the hint, and when progress info is available, builds or
                // reuses the progress bar, label, collect button and badge, docks them under the
                // card, and lets UpdateProgress choose between bar and collect button.
                if (mRewardCardLevel != null)
                {
                    if (mCardSlotStack != null)
                    {
                        mCardSlotStack.Unparent();
                    }
                    if (mRewardCardHint != null)
                    {
                        mRewardCardHint.SetParent(mSelectionNode);
                    }


                    int current = 0, needed = 0;
                    FMetaRequirementData data = new FMetaRequirementData
                    {
                        PlayerMeta = FApp.PlayerMeta,
                        PlayerStats = FApp.MetaManager.GetStatsManager()?.PlayerStatsReadable
                    };
                    // When no progress info is returned, the bar, label and collect button stay
                    // detached from the reset above.
                    if (mRewardCardLevel.GetProgressInfo(data, out current, out needed))
                    {
                        float percentComplete = 0;
                        if (needed > 0)
                        {
                            percentComplete = (float)current / (float)needed;
                            percentComplete = FMath.Clamp01(percentComplete);
                        }

                        // The progress widgets are created once and then reused for later reward
                        // cards.
                        if (mSelectedRewardProgressBar == null)
                        {
                            mSelectedRewardProgressBar = new FUIProgressBar(Name + ".SelectedRewardProgress", "ProgressBack2.png", "Progress2.png", "Progress2.png");
                            mSelectedRewardProgressBar.SetBackgroundColor(FUI.Colors.UITitle);
                        }

                        mSelectedRewardProgressBar.DefaultMidgroundColor = FUI.Colors.UITitle;
                        mSelectedRewardProgressBar.DefaultForegroundColor = FUI.Colors.UITitle;
                        mSelectedRewardProgressBar.SetParent(mSelectionNode);
                        mSelectedRewardProgressBar.SetPercentage(percentComplete, false);

                        if (mSelectedRewardProgressLabel == null)
                        {
                            mSelectedRewardProgressLabel = new FLabel(Name + ".SelectedRewardProgressLabel", "DefaultStyleStroke", String.Empty, 48, true, true);
                            mSelectedRewardProgressLabel.Justify(FNode.Sides.Center, FNode.Sides.Bottom);
                            mSelectedRewardProgressLabel.Color = FUI.Colors.White;
                            mSelectedRewardProgressLabel.JustificationY = FNode.Sides.Middle;
                        }
                        mSelectedRewardProgressLabel.SetParent(mSelectionNode);
                        mSelectedRewardProgressLabel.DockInside(
                            mSelectedRewardProgressBar, FNode.InnerDock.Center,
                            mSelectedCardVis.Size.x * 0.75f, 56, 0, 0);
                        mSelectedRewardProgressLabel.Text = FLoc.Format("CardCollection.Faction.Progress", current, needed);

                        if (mSelectedRewardCollect == null)
                        {
                            mSelectedRewardCollect = new FUIButton(Name + ".RewardCollectButton");
                            mSelectedRewardCollect.SetBackground("SpindleButtonBlue.png");
                            mSelectedRewardCollect.SetForegroundColor(FColorNames.Get("UIBody"));
                            mSelectedRewardCollect.SetParent(mSelectionNode);
                            mSelectedRewardCollect.SetText(FLoc.GetString("CollectCardButtonLowercase"), "DefaultStyleStroke", 36, 14f);
                            mSelectedRewardCollect.AddHandleRelease(HandleRewardCollectButton);
                        }
                        if (mNewBackground == null)
                        {
                            // The new-count badge is allocated once from the HUD, attached to the
                            // collect button and fixed at "1".
                            FApp.HUD.AllocateNewCount(Name + ".New", out mNewText, out mNewBackground);
                            mNewBackground.SetParent(mSelectedRewardCollect);
                            mNewText.Text = "1";
                        }


                        // The bar and the collect button are docked in the same area under the
                        // card; UpdateProgress keeps only one of them parented.
                        mSelectedRewardProgressBar.DockOutside(mSelectedCardVis, OuterDock.Bottom,
                            mSelectedCardVis.Size.x * 0.9f, 60, 0, -172);
                        mSelectedRewardCollect.DockOutside(mSelectedCardVis, OuterDock.Bottom,
                            332, 96, 0, -164);
                        mRewardCardHint.DockOutside(mSelectedRewardCollect, OuterDock.Bottom,
                            mSelectedCardVis.Size.x * mSelectedCardVis.Scale, 120, 0, 13);

                        mNewBackground.DockInside(mSelectedRewardCollect, FNode.InnerDock.TopRight, new UnityEngine.Vector2(48, 48), 0, -4);

                        // Called last so that it sees the widgets just created and decides between
                        // bar and collect button.
                        UpdateProgress();
                    }
                }
                else
                {
                    // Non-reward cards show no hint. The label exists here because it is created
                    // earlier in this method.
                    mRewardCardHint.Unparent();
                }

                // Pips are laid out for every non-null card, in reward and non-reward cases alike.
                LayoutCardSlots(card);

                // The stack is cleared and rebuilt for each card: direct-buy first when eligible,
                // then vanity, each 360 by 96.
                mButtonStack.ClearStack(false);
                if (IsSelectedCardEligibleForDirectBuy())
                {
                    if (mDirectBuyButton == null)
                    {
                        mDirectBuyButton = new FUIButton("DirectBuyButton");
                        mDirectBuyButton.SetBackground("SpindleButtonBlue.png");
                        mDirectBuyButton.AddHandleRelease(HandleDirectBuy);
                    }

                    SetDirectBuyButtonText();

                    mButtonStack.StackChild(mDirectBuyButton, new UnityEngine.Vector2(360, 96));
                    mDirectBuyButton.SetParent(mButtonStack);
                }
                else if (mDirectBuyButton != null)
                {
                    mDirectBuyButton.Unparent();
                }


                // The vanity button appears only for cards listed in VanityCards; otherwise any
                // earlier one is detached.
                if (mSelectedCard != null && FMeta.MetaCardManager.VanityCards != null &&
                    FMeta.MetaCardManager.VanityCards.ContainsKey(mSelectedCard.DBID))
                {
                    if (mVanityButton == null)
                    {
                        mVanityButton = new FUIButton(Name + ".VanityButton");
                        mVanityButton.SetBackground("SpindleButtonBlue.png");
                        mVanityButton.AddHandleRelease(HandleVanityButton);
                        mVanityButton.SetText(FLoc.GetString("VanityButton"), "DefaultStyleStroke", 36, 14f);
                        mVanityButton.SetTextExtents(new UnityEngine.Vector2(240, 96), new UnityEngine.Vector2(46, 0));

                    }

                    mButtonStack.StackChild(mVanityButton, new UnityEngine.Vector2(360, 96));
                    mVanityButton.SetParent(mButtonStack);
                }
                else if (mVanityButton != null)
                {
                    mVanityButton.Unparent();
                }

                mSelectionNode.MarkDirtyRecursive();
            }

            // Moves the hint button above the card view that was just re-parented, so the view
            // does not cover it.
            if (mSelectedHintButton != null)
            {
                mSelectedHintButton.MoveToTop();
            }
        }

        // Gold-skin progress applies only to summon cards that have a vanity option named
        // "GoldSkin". It is shown only when that option reports progress with a needed count above
        // zero.
        bool goldingInProgress = false;
        int goldSkinCount = 0;
        int goldSkinNeeded = 0;
        if (card != null && card.IsTag("SummonCard"))
        {
            FProtoVanityCard protoCard = null;
            if (card != null)
            {
                protoCard = FMeta.MetaCardManager.GetVanityCard(card);
            }


            if (protoCard != null && FApp.PlayerMeta != null)
            {
                int vanityIndex = -1;
                // Takes the first "GoldSkin" option met while enumerating the dictionary;
                // vanityIndex stays -1 if none is found.
                foreach(KeyValuePair<int, FProtoVanityCardOption> p in protoCard.VanityOptions)
                {
                    if (p.Value == null)
                    {
                        continue;
                    }

                    if (p.Value.Name == "GoldSkin")
                    {
                        vanityIndex = p.Key;
                        break;
                    }
                }

                if (vanityIndex >= 0)
                {
                    int current = 0, needed = 0;
                    FMetaRequirementData data = new FMetaRequirementData
                    {
                        PlayerMeta = FApp.PlayerMeta,
                        PlayerStats = FApp.MetaManager.GetStatsManager()?.PlayerStatsReadable
                    };
                    if (protoCard.VanityOptions[vanityIndex].GetProgressInfo(data, out current, out needed))
                    {
                        if (needed > 0)
                        {
                            goldingInProgress = true;
                            goldSkinCount = current;
                            goldSkinNeeded = needed;
                        }
                    }
                }
            }
        }

        // Clamp so the ring never passes full: 12 of 10 becomes 10 of 10 and a ring at 1.0.
        if (goldSkinCount > goldSkinNeeded)
        {
            goldSkinCount = goldSkinNeeded;
        }
        if (goldingInProgress)
        {
            UnityEngine.Vector2 goldSize = new UnityEngine.Vector2(96, 96);

            // The icon and ring are children of the vanity button, so they move with it and leave
            // with it.
            if (mSelectedGoldIcon == null)
            {
                mSelectedGoldIcon = new FSprite(Name + ".GoldSkinIcon", "GoldSkinBG.png");
                mSelectedGoldIcon.SetParent(mVanityButton);
                mSelectedGoldIcon.DockInside(mVanityButton, FNode.InnerDock.Left, goldSize, 8, -4);
            }

            if (mSelectedGoldRing == null)
            {
                mSelectedGoldRing = new FRadialWipeSprite("GoldSkinRing.png", true, 0, 1);
                mSelectedGoldRing.SetParent(mVanityButton);
                mSelectedGoldRing.DockInside(mSelectedGoldIcon, FNode.InnerDock.Center, goldSize, 0, 0);
            }

            mSelectedGoldIcon.SetParent(mVanityButton);
            mSelectedGoldRing.SetParent(mVanityButton);

            float percent = 0;
            if (goldSkinNeeded > 0)
            {
                percent = (float)goldSkinCount / goldSkinNeeded;
            }
            // Example: 4 of 10 gold skins sets the radial wipe to 0.4.
            mSelectedGoldRing.percentage = percent;
        }
        else
        {
            if (mSelectedGoldIcon != null)
            {
                mSelectedGoldIcon.Unparent();
            }

            if (mSelectedGoldRing != null)
            {
                mSelectedGoldRing.Unparent();
            }
        }


        // Docked on every call, even in the empty state, where the hint button is already
        // detached.
        mSelectedHintButton.DockInside(mSelectedCardVis, FNode.InnerDock.BottomRight, 96, 96, 104 , -144);

        // All three effects are detached first, so at most one entry shows a highlight. Power
        // cards reuse the spell effect node, with a different vertical offset from spell cards.
        mSelectedSummonCardFX.Unparent();
        mSelectedSpellCardFX.Unparent();
        mSelectedGearCardFX.Unparent();
        // No effect is placed when nothing is selected or the entry has no card view.
        if (mSelectedCard == null || entry == null || entry.VisCard == null)
        {
            // no harm, no foul
        }
        else if (mSelectedCard.IsTag("SummonCard"))
        {
            mSelectedSummonCardFX.SetParent(entry);
            mSelectedSummonCardFX.MoveToBottom();
            mSelectedSummonCardFX.DockInside(entry.VisCard, FNode.InnerDock.Center, new UnityEngine.Vector2(1f, 1f), 0, 0);
        }
        else if (mSelectedCard.IsTag("SpellCard"))
        {
            mSelectedSpellCardFX.SetParent(entry);
            mSelectedSpellCardFX.MoveToBottom();
            mSelectedSpellCardFX.DockInside(entry.VisCard, FNode.InnerDock.Center, new UnityEngine.Vector2(1f, 1f), 0, -4);
        }
        else if (mSelectedCard.IsTag("PowerCard"))
        {
            mSelectedSpellCardFX.SetParent(entry);
            mSelectedSpellCardFX.MoveToBottom();
            mSelectedSpellCardFX.DockInside(entry.VisCard, FNode.InnerDock.Center, new UnityEngine.Vector2(1f, 1f), 0, 0);
        }
        else if (mSelectedCard.IsTag("GearCard"))
        {
            mSelectedGearCardFX.SetParent(entry);
            mSelectedGearCardFX.MoveToBottom();
            mSelectedGearCardFX.DockInside(entry.VisCard, FNode.InnerDock.Center, new UnityEngine.Vector2(1f, 1f), 0, 0);
        }
    }

    /// <summary>
    /// Sets the direct-buy label from the first active crafting station: no station gives buy, a
    /// complete station gives collect, a station crafting another card gives in-progress, and one
    /// crafting this card gives finish-now with a caption above. HandleUpdate calls it every frame,
    /// so the text follows crafting changes.
    /// </summary>
    private void SetDirectBuyButtonText()
    {
        // The caption is removed on every call and added back only in the last branch, so it never
        // stays up for another state.
        if (mDirectBuyLabel != null && mDirectBuyLabel.HasParent)
        {
            mDirectBuyLabel.Unparent();
        }

        if (FApp.PlayerMeta == null)
        {
            return;
        }

        FCraftingStation firstCraftingStation = FApp.PlayerMeta.GetActiveCraftingStations().FirstOrDefault();
        if (firstCraftingStation == null)
        {
            mDirectBuyButton.SetText(FLoc.GetString("PageDirectBuy.ButtonBuy"),"DefaultStyleStroke", 36f, 14f);
        }
        else if (firstCraftingStation.Complete)
        {
            mDirectBuyButton.SetText(FLoc.Format("CraftingStation.CollectButton"), "DefaultStyleStroke", 36f, 14f);
        }
        else if(firstCraftingStation.CardDBID != mSelectedCard.DBID)
        {
            mDirectBuyButton.SetText(FLoc.GetString("PageDirectBuy.ButtonBuy.CraftingInProgress"), "DefaultStyleStroke", 36f, 14f);
        }
        else
        {
            if (mDirectBuyLabel == null)
            {
                // The caption is created once and reused. It is docked above the button and made
                // its child, so it goes away with the button.
                mDirectBuyLabel = new FLabel("DefaultStyleLightStroke", string.Empty, 36f, false, false);
            }
            mDirectBuyLabel.Text = FLoc.GetString("PageDirectBuy.Detail.SelectedCardInProgress");
            mDirectBuyLabel.DockOutside(mDirectBuyButton, OuterDock.Top, new UnityEngine.Vector2(360, 96), 0, -6);
            mDirectBuyLabel.SetParent(mDirectBuyButton);
            mDirectBuyButton.SetText(FCraftingHelper.GetFinishNowText(), "DefaultStyleStroke", 36f, 14f);
        }
    }

    /// <summary>
    /// A card can be direct-bought when it is not a reward card, its faction is available, and the
    /// player either owns fewer copies than DeckLimit or has a vanity option needing earned cards
    /// that is not yet available.
    /// </summary>
    private bool IsSelectedCardEligibleForDirectBuy()
    {
        if (mSelectedCard == null)
        {
            return false;
        }

        if (FMeta.MetaCardManager.RewardCards.ContainsKey(mSelectedCard.DBID))
        {
            return false;
        }

        if (!FVisPlayerFeatureHelper.GetFactionAvailable(mSelectedCard.FactionID))
        {
            return false;
        }

        FProtoVanityCard vanityCard = null;
        if (FMeta.MetaCardManager.VanityCards.ContainsKey(mSelectedCard.DBID))
        {
            vanityCard = FMeta.MetaCardManager.VanityCards[mSelectedCard.DBID];
        }

        FMetaRequirementData data = new FMetaRequirementData
        {
            PlayerMeta = FApp.PlayerMeta,
            PlayerStats = FApp.MetaManager.GetStatsManager()?.PlayerStatsReadable
        };
        // Owned copies are counted by card name. At or above DeckLimit, buying is allowed only for
        // a vanity option still locked.
        int cardCount = data.PlayerMeta.CardsOwned(mSelectedCard.Name);
        if (cardCount >= mSelectedCard.DeckLimit)
        {
            if (vanityCard == null)
            {
                return false;
            }

            // Keeps only vanity options with at least one cards-earned requirement. Example: with
            // two such options and only one available, All is false and the card stays eligible.
            var vanityOptionsWithEarnedCardReq = vanityCard.VanityOptions.Where(x => x.Value.VanityRequirements.Any(y => y is FMetaRequirementCardsEarned)).ToList();
            if (vanityCard.VanityOptions.Count == 0 || vanityOptionsWithEarnedCardReq.Count == 0)
            {
                return false;
            }

            if (vanityOptionsWithEarnedCardReq.All(x => FApp.PlayerMeta.GetCardVanityOptionAvailable(data, vanityCard, x.Key)))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The same four crafting states as SetDirectBuyButtonText, matched to actions: open the buy
    /// page, collect, confirm a fast-forward of this card, or open crafting for the busy slot.
    /// </summary>
    protected void HandleDirectBuy(FUIButton button, FTouch touch)
    {
        if (mSelectedCard == null)
        {
            return;
        }

        FCraftingStation firstCraftingStation = FApp.PlayerMeta.GetActiveCraftingStations().FirstOrDefault();
        if (firstCraftingStation == null)
        {
            // no crafts in progress
            FPageDirectBuy pageDirectBuy = new FPageDirectBuy("PageDirectBuy", mSelectedCard);          
            FApp.HUD.PushPage(pageDirectBuy);
        }
        else if (firstCraftingStation.Complete)
        {
            // Collect next craft
            FCraftingHelper.CollectCrafting();
        }
        else if (firstCraftingStation.CardDBID == mSelectedCard.DBID)
        {
            // finish current craft
            FApp.HUD.OpenCraftingFFDialog(FLoc.GetString("CraftingStation.FinishNowTitle"), string.Empty, FLoc.GetString("YesButton"), FCraftingHelper.DoFastForward, FLoc.GetString("CancelButton"), null, null, null, firstCraftingStation.StationGUID, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
        }
        else
        {
            // cancel and craft this selection
            FPageCrafting pageCrafting = FApp.HUD.StartPageCrafting(firstCraftingStation.CraftingSlot);
            FApp.HUD.FinishPageCrafting(pageCrafting);
        }
    }

    /// <summary>
    /// Opens the vanity picker only when the selected card has a non-empty vanity entry. The picker
    /// is started, given its data, then finished, in that order.
    /// </summary>
    protected void HandleVanityButton(FUIButton button, FTouch touch)
    {
        if (mSelectedCard == null)
        {
            return;
        }

        if (FMeta.MetaCardManager.VanityCards == null ||
            !FMeta.MetaCardManager.VanityCards.ContainsKey(mSelectedCard.DBID))
        {
            return;
        }

        FProtoVanityCard protoCard = FMeta.MetaCardManager.VanityCards[mSelectedCard.DBID];
        if (protoCard == null)
        {
            return;
        }

        if (protoCard.VanityOptions == null || protoCard.VanityOptions.Count <= 0)
        {
            return;
        }


        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.StartVanityPicker();
        FApp.HUD.PageVanityPicker.SetData(mSelectedCard, protoCard);
        FApp.HUD.FinishVanityPicker();
    }

    /// <summary>
    /// Gathers the card's Card and CardVanity new-inventory flags into one batch, clears the deck
    /// builder's marker directly, and sends a clear request only when at least one flag was found.
    /// </summary>
    protected void ClearNewFlag(FSimProtoCard simProtoCard)
    {
        List<FNewThing> itemsToClear = new List<FNewThing>();
        if (simProtoCard == null)
        {
            return;
        }


        if (FApp.PlayerMeta != null && FApp.PlayerMeta.HasNewInventory(NewThingCategory.Card, simProtoCard.DBID))
        {
            itemsToClear.Add(new FNewThing(NewThingCategory.Card, simProtoCard.DBID));
        }

        if (FApp.PlayerMeta != null && FApp.PlayerMeta.HasNewInventory(NewThingCategory.CardVanity, simProtoCard.DBID))
        {
            itemsToClear.Add(new FNewThing(NewThingCategory.CardVanity, simProtoCard.DBID));
        }

        if (FApp.HUD.PageDeckBuilder != null && FApp.HUD.PageDeckBuilder.Inventory != null)
        {
            FApp.HUD.PageDeckBuilder.Inventory.ClearNewFlag(simProtoCard);
        }


        if (itemsToClear.Count > 0)
        {
            FApp.MetaManager.CallNewThingsClear(itemsToClear);
        }
    }

    /// <summary>
    /// Sends the collect request for the selected card; the result arrives in
    /// CardCollectedCallback. With no selection it only plays a fail sound.
    /// </summary>
    protected void HandleRewardCollectButton(FUIButton button, FTouch touch)
    {
        if (mSelectedCard == null)
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            return;
        }

        FApp.SoundManager.PlaySoundSet("UI.RewardCardCollect");
        FApp.MetaManager.CallRewardCardCollect(mSelectedCard.DBID, CardCollectedCallback);
    }

    /// <summary>
    /// On success it queues the looted rewards on the quick-rewards page and shows it when the
    /// result has the collect type. Either way it sets mCollectionDirty so the next frame refreshes
    /// and reselects. Failures change nothing.
    /// </summary>
    protected void CardCollectedCallback(FMetaCommand command, FMetaCommandResult result)
    {
        if (result.Validity == FMetaCommandValidity.Success)
        {
            FMetaCommandRewardCardCollectResult collectResult = result as FMetaCommandRewardCardCollectResult;
            if (collectResult != null)
            {
                FApp.HUD.PageQuickRewards.AddRewards(collectResult.LootResults, true, mSelectedEntry);
                FApp.HUD.PushPage(FApp.HUD.PageQuickRewards);

                mCollectionDirty = true;
            }


            mCollectionDirty = true;
        }
    }

    /// <summary>
    /// Shows the unit-stats panel above the detail panel. A full-screen collider with unlimited
    /// release distance catches the next release anywhere, and HandleRelease then hides the panel.
    /// The node and collider are attached before the card check, so HandleRelease always finds
    /// both.
    /// </summary>
    protected void HandleHintButton(FUIButton button, FTouch touch)
    {
        if (mUnitStateNode == null)
        {
            mUnitStateNode = new FNode("UnitState");
        }
        mUnitStateNode.SetParent(mSelectionNode);

        if (mUnitStateBackground == null)
        {
            mUnitStateBackground = new FSlicedSprite("HitPointBack.png");
            mUnitStateBackground.SetParent(mUnitStateNode);
        }

        if (mUnitStateStack == null)
        {
            mUnitStateStack = new FLineStackNode(Name + ".UnitStateStack", FNodeStack.Modes.Vbox);
            mUnitStateStack.SetParent(mUnitStateNode);
        }

        if (mHintCollider == null)
        {
            mHintCollider = new FUICollider(Name + ".HintCollider", false);
            mHintCollider.SetParent(this);
            mHintCollider.AddSignalRelease(HandleRelease);
            mHintCollider.ReleaseActivationDistance = float.MaxValue;
            mHintCollider.DockInside(this, FNode.InnerDock.Center, Futile.Screen.Size, 0, 0);
        }
        else
        {
            mHintCollider.SetParent(this);
        }

        if (mSelectedCardVis == null || mSelectedCardVis.SimProtoCard == null)
        {
            return;
        }

        // Row heights and text sizes are set on the card view before SetupUnitState, which uses
        // them to fill the stack.
        float statY = 64;

        mSelectedCardVis.mUnitStateDefaultY = statY;

        mSelectedCardVis.mUnitStateLargeY = statY;
        mSelectedCardVis.mUnitStateSmallY = 42;
        mSelectedCardVis.mUnitStateTextLarge = 48;
        mSelectedCardVis.mUnitStateTextSmall = 36;

        float cardUnitStateX = 512;
        mSelectedCardVis.SetUnitStateX(cardUnitStateX);

        UnityEngine.Vector2 parentSize = new UnityEngine.Vector2(cardUnitStateX, 128);

        mUnitStateStack.DefaultSize = new UnityEngine.Vector2(parentSize.x - 24,42);
        mUnitStateStack.DefaultPointSize = 32;
        mUnitStateStack.DefaultFont = "DefaultStyleLight";

        FSimProtoUnit protoUnit = null;
        // Cards with no summoned unit give a null protoUnit to SetupUnitState.
        string unitString = mSelectedCardVis.SimProtoCard.GetSummonProtoUnit();
        if (!String.IsNullOrEmpty(unitString))
        {
            protoUnit = FSimProtoUnitManager.GetProtoUnit(unitString);
        }

        mSelectedCardVis.SetupUnitState(mUnitStateStack, null, protoUnit);

        // Panel height is the stack height plus 24 padding, at least 64. A 30-high stack gives 54,
        // raised to 64.
        parentSize.y = mUnitStateStack.Size.y + 24;
        if (parentSize.y < 64)
        {
            parentSize.y = 64;
        }

        mUnitStateNode.DockOutside(mSelectionBackground, OuterDock.Top, parentSize, 0, -128);

        mUnitStateBackground.SetParent(mUnitStateNode);
        mUnitStateBackground.MoveToBottom();
        mUnitStateBackground.DockInside(mUnitStateNode, FNode.InnerDock.Center, parentSize, 0, 0);
        mUnitStateStack.DockInside(mUnitStateNode, FNode.InnerDock.Center, new UnityEngine.Vector2(parentSize.x - 24, parentSize.y - 24), 0, 0);

        MarkDirtyRecursive();
    }

    /// <summary>
    /// Sets the reward hint from the needed count, the faction name and the card name. With no
    /// reward level it detaches the label. When either reward string is empty it returns and leaves
    /// the label as it was.
    /// </summary>
    protected void SetRewardCardHintText()
    {
        if (mSelectedCard == null)
        {
            return;
        }

        if (mRewardCardLevel == null)
        {
            mRewardCardHint.Unparent();
            return;
        }

        if (String.IsNullOrEmpty(mRewardCardLevel.CollectString) ||
            String.IsNullOrEmpty(mRewardCardLevel.ProgressString))
        {
            return;
        }

        int current = 0, needed = 0;
        FMetaRequirementData data = new FMetaRequirementData
        {
            PlayerMeta = FApp.PlayerMeta,
            PlayerStats = FApp.MetaManager.GetStatsManager()?.PlayerStatsReadable
        };
        if (mRewardCardLevel.GetProgressInfo(data, out current, out needed))
        {
            FSimFaction faction = FSimFactionManager.GetFactionByDBID(mSelectedCard.FactionID);

            mRewardCardHint.SetParent(mSelectionNode);
            mRewardCardHint.Text = FLoc.Format("PageReward.RewardCard.Progress.Info", needed,
                FLocUtil.VisibleName(faction), FLocUtil.VisibleName(mSelectedCard));
        }
        else
        {
            mRewardCardHint.Unparent();
        }
    }


    /// <summary>
    /// Closes the unit-stats panel opened by HandleHintButton; both are attached again on the next
    /// hint press.
    /// </summary>
    public void HandleRelease(FUICollider collider, FTouch touch)
    {
        mUnitStateNode.Unparent();
        mHintCollider.Unparent();
    }

    /// <summary>
    /// Shows one pip per deck-limit copy, filled for copies owned, up to mCardSlots.Length (4)
    /// slots.
    /// </summary>
    protected void LayoutCardSlots(FSimProtoCard card)
    {
        if (card == null)
        {
            return;
        }

        if (FApp.PlayerMeta == null)
        {
            return;
        }


        if (mCardSlotStack == null)
        {
            mCardSlotStack = new FNodeStack(Name + ".CardSlotStack", FNodeStack.Modes.Hbox, 4);
        }

        // Owned copies are looked up by card name, the same key IsSelectedCardEligibleForDirectBuy
        // uses.
        int owned = FApp.PlayerMeta.CardsOwned(card.Name);


        mCardSlotStack.SetParent(mSelectionNode);

        int limit = card.DeckLimit;


        // DeckLimit 3 shows 3 pips; DeckLimit 6 is capped at 4.
        int count = Mathf.Min(limit, mCardSlots.Length);

        UnityEngine.Vector2 cardSize = new UnityEngine.Vector2(80, 36) * 0.75f;
        // Each pip is 60 by 27. Three pips need a stack 3*60 + 12 = 192 wide and 31 tall.
        UnityEngine.Vector2 stackSize = new UnityEngine.Vector2((cardSize.x * count) + 4 * count, cardSize.y + 4);

        mCardSlotStack.DockOutside(mSelectedCardVis, OuterDock.Bottom, stackSize, 0, -128);
        mCardSlotStack.ClearStack(false);
        for (int i = 0; i < mCardSlots.Length; i++)
        {
            if (i >= count)
            {
                continue;
            }

            if (mCardSlots[i] == null)
            {
                mCardSlots[i] = new FSprite(Name + ".CardSlot_" + i, "BlackSquare.png");
            }

            // Owning 2 of a 3-limit card gives two filled pips and one empty one. Owning more than
            // the pip count fills them all.
            if (i < owned)
            {
                mCardSlots[i].SetSprite("PipsHave.png");
            }
            else
            {
                mCardSlots[i].SetSprite("PipsDontHave.png");
            }

            mCardSlotStack.StackChild(mCardSlots[i], cardSize);
        }
    }

    /// <summary>
    /// Turns the arrows off at either end and shows a 1-based page count: page index 0 of 5 pages
    /// reads as "1" of "5".
    /// </summary>
    public void SyncCommandBar()
    {
        mListLeftButton.Enable(!mList.IsAtFirstPage, false);
        mListRightButton.Enable(!mList.IsAtLastPage, false);
        mPageIndicator.Text = FLoc.Format("DeckBuilder.Inventory.PageCount", (mList.CurrentPage + 1).ToString(), mList.NumberPages.ToString());
    }
    #endregion // Details

    /// <summary>
    /// Runs the deferred refresh once per frame when flagged, then reselects the current card so
    /// the panel is rebuilt. The flag is cleared only after that work.
    /// </summary>
    protected override void HandleUpdate()
    {
        base.HandleUpdate();
        if (mCollectionDirty)
        {
            RefreshCollectionStatus();
            if (mSelectedEntry != null && mSelectedCard != null)
            {
                SetSelected(mSelectedEntry, mSelectedCard);
            }
            mCollectionDirty = false;
        }

        // Kept up every frame because crafting progress can change with no event on this page.
        if (mDirectBuyButton != null && mSelectedCard != null)
        {
            SetDirectBuyButtonText();
        }
    }

    public void HandleNewCardEvent(int cardDBID, int count)
    {
        mCollectionDirty = true;
    }

    public void HandleRemoveCardEvent(string cardName, int count)
    {
        mCollectionDirty = true;
    }

    /// <summary>
    /// Refreshes entries, faction progress, reward hint and pips. The reward level is updated first
    /// because the later steps read mRewardCardLevel.
    /// </summary>
    protected void RefreshCollectionStatus()
    {
        if (mCollectionEntries == null)
        {
            return;
        }


        UpdateRewardCardLevel();


        for (int i = 0; i < mCollectionEntries.Count; i++)
        {
            mCollectionEntries[i].RefreshEntry();
        }

        UpdateProgress();

        SetRewardCardHintText();
        LayoutCardSlots(mSelectedCard);
    }


    /// <summary>
    /// Animated page scroll. The command bar is synced right away; ScrolledEvent syncs it again
    /// when the scroll ends.
    /// </summary>
    public void PageLeft()
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        mList.ScrollToPreviousPage(true);
        SyncCommandBar();
    }

    public void PageRight()
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        mList.ScrollToNextPage(true);
        SyncCommandBar();
    }

    protected void HandleButtonListLeft(FUIButton button, FTouch touch)
    {
        PageLeft();
    }

    protected void HandleButtonListRight(FUIButton button, FTouch touch)
    {
        PageRight();
    }

    /// <summary>
    /// Escape closes the page; returning true marks the input as handled.
    /// </summary>
    public override bool HandleInput()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseDialog();
            return true;
        }
        return false;
    }

    /// <summary>
    /// RewardCardFlow is set up on this page, and if setup fails teaching ends at once, skipping
    /// the base call. DirectedCrafting queues a short delay and a prompt. Any other module goes
    /// straight to the base.
    /// </summary>
    public override void BeginTeaching(string module, Action completeAction = null)
    {
        switch (module)
        {
            case "RewardCardFlow":
                {
                    if (!SetupRewardCardFlow())
                    {
                        CompleteTeaching();
                        return;
                    }
                }

                break;
            case "DirectedCrafting":
                {
                    AddTeachDelay(0.3f);
                    AddTeachDialogue(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
                        FLoc.GetString("DirectedCrafting.Flow.ChooseCard"), null, null,
                        FNode.InnerDock.TopRight);
                }
                break;
        }

        base.BeginTeaching(module, completeAction);
    }

    /// <summary>
    /// Guides the player to a reward card: consumes the flow's reward card, finds its grid entry,
    /// scrolls to that page and queues steps. It returns false when there is no resource or no
    /// matching entry.
    /// </summary>
    protected bool SetupRewardCardFlow()
    {
        FProtoRewardCard card = FPageShell.ConsumeTeachResource<FProtoRewardCard>("RewardCardFlow.RewardCard");
        if (card == null)
        {
            return false;
        }

        FSimProtoCard simProtoCard = FSimProtoCardManager.GetProtoCardByDBID(card.ProtoCardDBID);

        FCollectionEntry entry = null;
        for (int i = 0; i < mList.ListItems.Count; i++)
        {
            FCollectionEntry e = mList.ListItems[i] as FCollectionEntry;
            if (e == null)
            {
                continue;
            }


            if (e.SimProtoCard.DBID == simProtoCard.DBID)
            {
                entry = e;
                break;
            }
        }

        if (entry == null)
        {
            return false;
        }

        // Without animation, the entry is already visible when the click step that points at it
        // starts.
        mList.ScrollToPage(entry.PageNumber, false);

        AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
            FLoc.GetString("FlowProgress.RewardCardFlow.Teach003.Details"), null, null, FNode.InnerDock.BottomRight);
        AddTeachClick(entry, entry.Collider, null, true, true, false);
        AddTeachDelay(0.1f);
        // These steps are queued only when this call runs, after the entry click, when SetSelected
        // has already created mSelectedRewardCollect.
        AddTeachMethodCall(() =>
        {
            AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
                FLoc.GetString("FlowProgress.RewardCardFlow.Teach004.Details"), null, null, FNode.InnerDock.TopRight);
            AddTeachClick(mSelectedRewardCollect, mSelectedRewardCollect.Collider, null, true, true);
            AddTeachDialogueClose();
        });
        AddTeachMethodCall(() =>
        {
            // This queued step is followed by the NextTeachStep that the subscription below sends
            // when the quick-rewards page leaves the stage after a collect.
            AddTeachDelay(-1);
        });
        // Each time this flow is set up, another subscriber is added to the quick-rewards page.
        FApp.HUD.PageQuickRewards.OnRemoveFromStageAction += () => { NextTeachStep(); };
        AddTeachMethodCall(() =>
        {
            AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"),
                FLoc.GetString("FlowProgress.RewardCardFlow.Teach005.Details"), null, null, FNode.InnerDock.TopRight);

            // The blade's teaching check is skipped while the final clicks are open and turned
            // back on in the closing step below.
            AddTeachMethodCall(() =>
            {
                FApp.HUD.PageBlade.SkipTeachingInProgressCheck = true;
            });

            DoAddTeachClicks();

            // Run complete all reward card flow while this page exits
            AddTeachMethodCall(() =>
            {
                FApp.HUD.PageBlade.ResetFlows();
                FApp.HUD.PageBlade.SkipTeachingInProgressCheck = false;
                if (FApp.PlayerMeta != null && FApp.MetaManager != null &&
                !FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.RewardCardFlow))
                {
                    FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.RewardCardFlow);
                }
            });
        });

        return true;
    }

    /// <summary>
    /// Lists the clicks allowed at the end of the flow: every spindle entry, the back button
    /// without pass-through, and both page panels with pass-through. Nothing is added when the HUD
    /// or blade is missing.
    /// </summary>
    void DoAddTeachClicks()
    {
        if (FApp.HUD == null || FApp.HUD.PageBlade == null)
        {
            return;
        }

        List<FTeachingClicks.ClickData> clicks = new List<FTeachingClicks.ClickData>();
        foreach (FSpindleEntry e in FApp.HUD.PageBlade.SpindleEntries)
        {
            clicks.Add(new FTeachingClicks.ClickData(e, e.Collider, true));
        }

        clicks.Add(new FTeachingClicks.ClickData(mBackButton, mBackButton.Collider) { passThrough = false });

        clicks.Add(new FTeachingClicks.ClickData(mCollectionNode) { passThrough = true });
        clicks.Add(new FTeachingClicks.ClickData(mSelectionNode) { passThrough = true });

        AddTeachClicks(clicks, false);
    }

    /// <summary>
    /// Public way to start the directed-crafting prompt through BeginTeaching.
    /// </summary>
    public void SetupDirectedCraftingFlow()
    {
        BeginTeaching("DirectedCrafting");
    }
}
