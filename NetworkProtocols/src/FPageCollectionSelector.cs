/*
 * Shows a horizontally scrolling grid with a deck-editor tile followed by one tile per collection
 * faction, and routes the player from it to the deck editor picker, the deck builder or a single
 * faction's collection page. mCollectionMode records which of these is current: selection handlers
 * set it, detach the selector node and push the sub-page under the blade page, while close
 * handlers registered in the constructor bring the selector back or step from deck builder to
 * picker. OpenCollection and CloseCollection read the same mode to decide which page to show or
 * transition out. Card add and remove events only raise a dirty flag, and the next update
 * refreshes every tile's status. A "DirectedCrafting" teaching module advances its steps when a
 * tile is chosen and when the page leaves the stage.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TangoMeta;
using TangoSim;

/// <summary>
///   Page which displays a list of collections avaialble for the player to select, as well as options for deckbuilding.
///   Also handles naviation and page transitions to the appropriate sub-page.
/// </summary>
public class FPageCollectionSelector : FPageGameMode
{
    /// <summary>
    /// Selector means this page's own tile grid is shown; each other value means the selector node
    /// is detached and the matching HUD page has been pushed under the blade page.
    /// </summary>
    public enum CollectionModes
    {
        Selector,
        DeckEditor,
        DeckEditorPicker,
        SpecificCollection
    }

    /// <summary>
    /// LayoutContent re-parents this frame under mNodeSelections on every layout and docks the grid
    /// inside it.
    /// </summary>
    protected FSlicedSprite mNodeCollectionEntryBackground;
    /// <summary>
    /// Holds the frame and the grid; detaching it hides the whole selector while a sub-page is up,
    /// and EnsureCollectionSelectorOnScreen re-attaches it to mContents.
    /// </summary>
    protected FNode mNodeSelections;
    protected FUIScrollListGrid mCollectionEntryGrid;
    /// <summary>
    /// Kept in the same order as the grid's items, with the deck-editor tile at index 0, so an
    /// entry's list index is also its grid index for ScrollToEntry.
    /// </summary>
    protected List<FCollectionSelectorEntry> mCollectionEntries = new List<FCollectionSelectorEntry>();

    /// <summary>
    /// Both sizes are recomputed in LayoutContent; the item size is square, with its side equal to
    /// the grid height.
    /// </summary>
    protected Vector2 mCollectionEntryGridSize = Vector2.zero;
    protected Vector2 mCollectionEntryGridItemSize = Vector2.zero;

    protected Vector2 cToggleButtonSize = new Vector2(64, 64);
    protected Vector2 cTextButtonSize = new Vector2(400, 96);
    protected const float cToggleButtonTextOffset = 10.0f;
    protected const float cTextSize = 36.0f;
    protected Vector2 cTitleSize = new Vector2(700, 72);
    protected const float cTitleOffset = -16.0f;

    /// <summary>
    /// Card events only set this, and HandleUpdate clears it after one refresh, so several card
    /// events in a frame cost a single refresh.
    /// </summary>
    protected bool mCollectionDirty = false;

    /// <summary>
    /// Name passed to BeginTeaching; only the value "DirectedCrafting" changes behaviour in this
    /// class.
    /// </summary>
    protected string mTeachingModule = null;
    protected bool mTeachingMode = false;
    /// <summary>
    /// mSelectorPosition is captured the first time TransitionInSelector runs and then serves as
    /// the resting point for every later slide in or out.
    /// </summary>
    protected bool mSelectorPositionSet = false;

    protected CollectionModes mCollectionMode = CollectionModes.Selector;
    protected Vector2 mSelectorPosition = Vector2.zero;

    /// <summary>
    /// Registers close handlers so that closing the collection page or the deck editor picker
    /// returns to the selector, while closing the deck builder steps back to the picker.
    /// </summary>
    public FPageCollectionSelector(string name) : base(name, false)
    {
        mNodeCollectionEntryBackground = new FSlicedSprite(Name + ".NodeCollectionEntryBackground", "FrameLight3.png");

        mNodeSelections = new FNode(Name + ".NodeCampaign");
        mNodeSelections.SetParent(mContents);
        mNodeSelections.ExpandToFill(mContents);

        mCollectionEntryGrid = new FUIScrollListGrid(Name + ".CollectionEntryGrid", FUIScrollListGrid.Orientations.Horizontal, false);
        mCollectionEntryGrid.ClipToExtents = true;
        mCollectionEntryGrid.ItemMargin = new Vector2(0, 0);

        FApp.HUD.PageCollection.AddHandleClose(HandleCollectionBackButton);
        FApp.HUD.PageDeckBuilder.AddHandleClose(HandleDeckBuilderBackButton);
        FApp.HUD.PageDeckEditorPicker.AddHandleClose(HandleCollectionBackButton);

        // Card add and remove handlers need a player meta object, so they are attached later in
        // OnPlayerMetaStateReceived rather than here.
        FMetaManagerClient.PlayerMetaStateReceivedEvent += OnPlayerMetaStateReceived;
    }

    public CollectionModes CollectionMode
    {
        get { return mCollectionMode; }
    }

    public FCollectionSelectorEntry DeckEditorEntry
    {
        get; protected set;
    }

    public FUIScrollListGrid CollectionEntryGrid
    {
        get { return mCollectionEntryGrid; }
    }

    public void ScrollToEntry(
        FCollectionSelectorEntry entry,
        bool animate = false,
        System.Action scrollCompletedAction = null
    )
    {
        // IndexOf returns -1 when the entry is not in the list, and that value is passed to the
        // grid unchanged. The completion action is set before the scroll call, so a scroll that
        // ends at once still runs it.
        int entryIndex = mCollectionEntries.IndexOf(entry);
        mCollectionEntryGrid.ScrollCompleteAction = scrollCompletedAction;
        mCollectionEntryGrid.ScrollToIndex(entryIndex, animate);
    }

    protected override void OnPlayerMetaStateReceived()
    {
        // With no player meta nothing is attached, and the tiles are then never marked dirty by
        // card changes.
        if (FApp.PlayerMeta != null)
        {
            FApp.PlayerMeta.AddNewCardEvent(HandleNewCardEvent);
            FApp.PlayerMeta.AddRemoveCardEvent(HandleRemoveCardEvent);
        }
    }

    protected override void LayoutContent()
    {
        StartLayoutContentNode();

        // Tile height is the contents height times cGridScale, floored. For example, with contents
        // of 1000 x 600 and a scale of 0.5, entryHeight is 300, selectionsSize is 928 x 300, the
        // grid is 924 x 296 and each tile is 296 x 296.
        int entryHeight = Mathf.FloorToInt(mContentsSize.y * FPageTabbed.cGridScale);
        Vector2 selectionsSize = new Vector2(mContentsSize.x - 72, entryHeight);

        mCollectionEntryGridSize = new Vector2(selectionsSize.x - 4, selectionsSize.y - 4);
        mCollectionEntryGridItemSize = new Vector2(mCollectionEntryGridSize.y, mCollectionEntryGridSize.y);

        // Only a parent other than mNodeSelections is detached; when the frame already sits under
        // mNodeSelections it goes straight to SetParent.
        if (mNodeCollectionEntryBackground.Parent != null && mNodeCollectionEntryBackground.Parent != mNodeSelections)
        {
            mNodeCollectionEntryBackground.Unparent();
        }
        mNodeCollectionEntryBackground.SetParent(mNodeSelections);
        // The vertical offset scales 72 by how tall the contents are relative to the default
        // height, floored: at the default height it is 72, at half that height it is 36.
        mNodeCollectionEntryBackground.DockInside(
            mNodeSelections, 
            InnerDock.Center,
            selectionsSize, 0, Mathf.Floor(72.0f * mContentsSize.y / FPageTabbed.cDefaultContentsHeight)
        );

        mCollectionEntryGrid.SetParent(mNodeSelections);
        mCollectionEntryGrid.UpdateSizes(mCollectionEntryGridSize, mCollectionEntryGridItemSize, Vector2.zero);
        mCollectionEntryGrid.DockInside(mNodeCollectionEntryBackground, InnerDock.Center, mCollectionEntryGridSize, 0, 0);

        // Tiles are rebuilt from scratch on every layout pass, so any change to the faction list
        // shows up after the next layout.
        FillCollectionEntries();

        FinishLayoutContentNode();
    }

    /// <summary>
    /// Scans every entry and keeps the last one whose faction DBID matches, skipping entries with
    /// no faction such as the deck-editor tile; returns null when none match.
    /// </summary>
    public FCollectionSelectorEntry GetCollectionEntryByFaction(FSimFaction faction)
    {
        FCollectionSelectorEntry collectionEntry = null;

        foreach (FCollectionSelectorEntry entry in mCollectionEntries)
        {
            if (entry == null || entry.Faction == null)
            {
                continue;
            }

            if (entry.Faction.DBID == faction.DBID)
            {
                collectionEntry = entry;
            }
        }

        return collectionEntry;
    }

    protected void FillCollectionEntries()
    {
        // The grid and mCollectionEntries are cleared together so the two stay index-aligned.
        mCollectionEntryGrid.RemoveItems(false);
        mCollectionEntries.Clear();

        // Fill collection packs
        FCollectionSelectorEntry selectorEntry = new FCollectionSelectorEntry("Deck Editor", SelectDeckEditorPicker);
        selectorEntry.List = mCollectionEntryGrid;
        selectorEntry.SetData("PosterDeckBuilder.png", FLoc.GetString("PlayerFeature.DeckEditing"));
        mCollectionEntryGrid.AddItem(selectorEntry);
        mCollectionEntries.Add(selectorEntry);
        DeckEditorEntry = selectorEntry;

        // Keyed by DBID, so factions sharing a DBID produce one tile; the one with the lowest
        // manager index wins, and factions not flagged ShowInCollection are left out.
        Dictionary<int, FSimFaction> validFactions = new Dictionary<int, FSimFaction>();
        for (int ii = 0; ii < FSimFactionManager.NumberFactions; ++ii)
        {
            FSimFaction faction = FSimFactionManager.GetFactionByIndex(ii);
            if (faction != null && faction.ShowInCollection)
            {
                if (!validFactions.ContainsKey(faction.DBID))
                {
                    validFactions.Add(faction.DBID, faction);
                }
            }
        }
            
        // OrderBy is stable, so factions with equal PosterOrder keep the order in which the
        // dictionary enumerates them.
        var sortedCollections = validFactions.OrderBy(pair => pair.Value.PosterOrder);
        foreach (var factionKVP in sortedCollections)
        {
            selectorEntry = new FCollectionSelectorEntry(factionKVP.Value.Name, SelectFaction);
            selectorEntry.List = mCollectionEntryGrid;
            selectorEntry.SetData(factionKVP.Value);
            mCollectionEntryGrid.AddItem(selectorEntry);
            mCollectionEntries.Add(selectorEntry);
        }

        // Lays out and marks the grid dirty once all tiles are added, then resets scrolling so the
        // deck-editor tile is the first one visible.
        mCollectionEntryGrid.LayoutListContents();
        mCollectionEntryGrid.MarkDirtyRecursive();
        mCollectionEntryGrid.ScrollToLeft();
    }

    protected void SelectDeckEditorPicker(FSimFaction faction)
    {
        // While teaching, DirectedCrafting advances a step and then falls through to the picker;
        // any other module skips the picker and returns after opening the deck builder directly.
        if (mIsTeaching) 
        { 
            // If we're in the Directed Crafting flow, advance the teaching step
            if(mTeachingModule == "DirectedCrafting" )
            {
                NextTeachStep();
            }
            else
            {
                // Otherwise, go straight to deckbuilder
                SelectDeckToEdit();
                return;
            }            
        }

        // Otherwise, head to deck editor picker
        mCollectionMode = CollectionModes.DeckEditorPicker;

        // Both sub-pages inherit this page's in-style because the picker can lead on to the deck
        // builder.
        FApp.HUD.PageDeckBuilder.TransitionInStyle = TransitionInStyle;
        FApp.HUD.PageDeckEditorPicker.TransitionInStyle = TransitionInStyle;

        mNodeSelections.Unparent();
        // Pushing under the blade page keeps the blade above the sub-page.
        FApp.HUD.PushPageUnder(FApp.HUD.PageDeckEditorPicker, FApp.HUD.PageBlade);
    }

    public void SelectDeckToEdit()
    {
        mCollectionMode = CollectionModes.DeckEditor;

        FApp.HUD.PageDeckBuilder.TransitionInStyle = TransitionInStyle;
        FApp.HUD.PageDeckEditorPicker.TransitionInStyle = TransitionInStyle;

        mNodeSelections.Unparent();
        // The deck builder is pushed only when it is not already on stage; otherwise only the mode
        // and transition styles change.
        if (!FApp.HUD.PageDeckBuilder.OnStage)
        {
            FApp.HUD.PushPageUnder(FApp.HUD.PageDeckBuilder, FApp.HUD.PageBlade);
        }
    }

    protected void SelectFaction(FSimFaction faction)
    {
        bool handledInFlow = false;
        // handledInFlow records that the teaching step was advanced, so the collection page can
        // start its own directed-crafting steps once its faction is set.
        if(mIsTeaching && mTeachingModule == "DirectedCrafting")
        {
            NextTeachStep();
            handledInFlow = true;
        }

        // A null faction changes no page, though in DirectedCrafting the teaching step has already
        // advanced.
        if (faction != null)
        {
            mCollectionMode = CollectionModes.SpecificCollection;
            
            mNodeSelections.Unparent();

            FApp.HUD.PageCollection.TransitionInStyle = TransitionInStyle;
            FApp.HUD.PushPageUnder(FApp.HUD.PageCollection, FApp.HUD.PageBlade);

            FApp.HUD.PageCollection.SetFaction(faction);

            if(handledInFlow)
            {
                FApp.HUD.PageCollection.SetupDirectedCraftingFlow();
            }
        }
    }

    protected void TransitionInSelector()
    {
        // Constraints are resolved first so that Position and Extents read below reflect the
        // current layout.
        if (mNodeSelections.Dirty)
        {
            mNodeSelections.ResizeConstraintsInGraph();
        }

        // The resting position is recorded only once; later calls reuse it even if the node has
        // been left partway through a slide.
        if(!mSelectorPositionSet)
        {
            mSelectorPosition = mNodeSelections.Position;
            mSelectorPositionSet = true;
        }
        mNodeSelections.Position = mSelectorPosition;

        // Set the tween state
        TransitionInInProgress = true;
        Vector2 outsidePosition = mSelectorPosition;
        // The start point sits just off screen: one pixel past a full screen height above for Top
        // or below for Bottom, and otherwise one pixel past the node's own width to the left. For
        // example, with rest at (0, 0) and a screen height of 768, Top starts at (0, 769).
        switch (mTransitionInStyle)
        {
            case TransitionStyles.Top:
                outsidePosition = new Vector2(mSelectorPosition.x, mSelectorPosition.y + Futile.Screen.Height + 1);
                break;
            case TransitionStyles.Bottom:
                outsidePosition = new Vector2(mSelectorPosition.x, mSelectorPosition.y - Futile.Screen.Height - 1);
                break;
            default:
                outsidePosition = new Vector2(mSelectorPosition.x - mNodeSelections.Extents.width - 1, mSelectorPosition.y);
                break;
        }

        mNodeSelections.Position = outsidePosition;

        // Tween
        float transitionTime = 0.2f;
        // The slide back to rest waits for a delay equal to its 0.2 s duration, and BackOut eases
        // past the target before settling.
        Go.to(mNodeSelections, transitionTime,
                new GoTweenConfig().setDelay(transitionTime)
                    .vector2Prop("Position", mSelectorPosition)
                    .setEaseType(GoEaseType.BackOut)
                    .onComplete(OnCompleteTransitionIn));

        FApp.SoundManager.PlaySoundSet("UI.PanelSlide");
    }

    protected void TransitionOutSelector()
    {
        if (mNodeSelections.Dirty)
        {
            mNodeSelections.ResizeConstraintsInGraph();
        }

        // Set the tween state
        TransitionOutInProgress = true;
        float transitionTime = 0.2f;
        // Uses the same off-screen points as the slide in but the out-style, a linear ease and no
        // delay, starting from wherever the node currently sits.
        Vector2 outsidePosition = mSelectorPosition;

        switch (mTransitionOutStyle)
        {
            case TransitionStyles.Top:
                outsidePosition = new Vector2(mSelectorPosition.x, mSelectorPosition.y + Futile.Screen.Height + 1);
                break;
            case TransitionStyles.Bottom:
                outsidePosition = new Vector2(mSelectorPosition.x, mSelectorPosition.y - Futile.Screen.Height - 1);
                break;
            default:
                outsidePosition = new Vector2(mSelectorPosition.x - mNodeSelections.Extents.width - 1, mSelectorPosition.y);
                break;
        }

        Go.to(mNodeSelections, transitionTime, new GoTweenConfig()
            .vector2Prop("Position", outsidePosition).setEaseType(GoEaseType.Linear)
            .onComplete(OnCompleteTransitionOut));
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // If crafting page is on stage, remove it
        if (FApp.HUD.PageCrafting.OnStage)
        {
            FApp.HUD.RemovePage(FApp.HUD.PageCrafting);
        }
    }

    /// <summary>
    /// Gives this page and all three sub-pages the same out-style, so whichever one is showing
    /// leaves in the requested direction.
    /// </summary>
    public void SetTransitionOutStyle(TransitionStyles style)
    {
        TransitionOutStyle = style;
        FApp.HUD.PageCollection.TransitionOutStyle = style;
        FApp.HUD.PageDeckBuilder.TransitionOutStyle = style;
        FApp.HUD.PageDeckEditorPicker.TransitionOutStyle = style;
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        // If we're in the Directed Crafting flow and we're leaving the flow, call Next to exit the flow
        if (mIsTeaching && mTeachingModule == "DirectedCrafting")
        {
            NextTeachStep();
        }

        // Whenever we're removed from the stage, force the collection, deck builder and deck editor picker off stage
        if (FApp.HUD.PageCollection.OnStage)
        {
            FApp.HUD.PageCollection.TransitionOut();
        }
        if (FApp.HUD.PageDeckBuilder.OnStage)
        {
            FApp.HUD.PageDeckBuilder.TransitionOut();
        }
        if (FApp.HUD.PageDeckEditorPicker.OnStage)
        {
            FApp.HUD.PageDeckEditorPicker.TransitionOut();
        }
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // Runs at most one refresh per update, however many card events arrived since the last
        // one.
        if (mCollectionDirty)
        {
            RefreshCollectionStatus();
            mCollectionDirty = false;
        }
    }

    #region // Navigate to Selector or specific collections

    /// <summary>
    /// Go directly to one of the collection pages
    /// </summary>
    /// <param name="inDirection">The direction the page transitions in from</param>
    /// <param name="subModeString">The page to go to, can be: Selector, DeckEditor, DeckEditorPicker, SpecificCollection</param>
    /// <param name="underPage">The page to push the selector under when showing the selector</param>
    public void OpenCollection(TransitionStyles inDirection, string subModeString, FUIPage underPage)
    {
        // First determine mode from mode string if defined -- mode string always takes precedence!
        if (!string.IsNullOrEmpty(subModeString))
        {
            if (subModeString == "Selector") { mCollectionMode = CollectionModes.Selector; }
            else if (subModeString == "DeckEditor") { mCollectionMode = CollectionModes.DeckEditor; }
            else if (subModeString == "DeckEditorPicker") { mCollectionMode = CollectionModes.DeckEditorPicker; }
            else if (subModeString == "SpecificCollection") { mCollectionMode = CollectionModes.SpecificCollection; }
        }

        // Only the Selector branch passes on subModeString, sets this page's in-style and uses
        // underPage; the other branches apply inDirection to the sub-page and push it under the
        // blade page.
        if(mCollectionMode == CollectionModes.Selector)
        {
            TransitionInStyle = inDirection;
            SetMode(subModeString, false);

            EnsureCollectionSelectorOnScreen(underPage);
        }
        else if (mCollectionMode == CollectionModes.DeckEditor)
        {
            mNodeSelections.Unparent();

            FApp.HUD.PageDeckBuilder.TransitionInStyle = inDirection;
            FApp.HUD.PushPageUnder(FApp.HUD.PageDeckBuilder, FApp.HUD.PageBlade);
        }
        else if (mCollectionMode == CollectionModes.DeckEditorPicker)
        {
            mNodeSelections.Unparent();

            FApp.HUD.PageDeckEditorPicker.TransitionInStyle = inDirection;
            FApp.HUD.PushPageUnder(FApp.HUD.PageDeckEditorPicker, FApp.HUD.PageBlade);
        }
        else if (mCollectionMode == CollectionModes.SpecificCollection)
        {
            mNodeSelections.Unparent();

            FApp.HUD.PageCollection.TransitionInStyle = inDirection;
            FApp.HUD.PushPageUnder(FApp.HUD.PageCollection, FApp.HUD.PageBlade);
        }
    }

    public void CloseCollection(TransitionStyles outDir)
    {
        SetTransitionOutStyle(outDir);

        // Selector mode transitions this page itself; each other mode transitions out only the
        // sub-page it names.
        if (mCollectionMode == CollectionModes.Selector)
        {            
            TransitionOut();
        }
        else if (mCollectionMode == CollectionModes.DeckEditor)
        {
            FApp.HUD.PageDeckBuilder.TransitionOut();
        }
        else if (mCollectionMode == CollectionModes.DeckEditorPicker)
        {
            FApp.HUD.PageDeckEditorPicker.TransitionOut();
        }
        else if (mCollectionMode == CollectionModes.SpecificCollection)
        {
            FApp.HUD.PageCollection.TransitionOut();
        }
    }
    
    /// <summary>
    /// Called when Deck Builder back button is clicked aand the action performed is to back out to Deck Editor Picker
    /// </summary>
    public void HandleDeckBuilderBackButton()
    {
        // Switches the mode to the picker and pushes the picker with this page's in-style.
        mCollectionMode = CollectionModes.DeckEditorPicker;

        FApp.HUD.PageDeckEditorPicker.TransitionInStyle = TransitionInStyle;
        FApp.HUD.PushPageUnder(FApp.HUD.PageDeckEditorPicker, FApp.HUD.PageBlade);
    }

    /// <summary>
    /// Called when deck picker or specific collection page is canceled/finished 
    /// </summary>
    public void HandleCollectionBackButton()
    {
        // Serves both the picker's and the collection page's close, always returning under the
        // blade page.
        EnsureCollectionSelectorOnScreen(FApp.HUD.PageBlade);
    }

    protected void EnsureCollectionSelectorOnScreen(FUIPage underPage)
    {
        // Re-attaches the node that the sub-page handlers detached; the page itself is pushed only
        // when it is not already on stage.
        mNodeSelections.SetParent(mContents);

        if (!OnStage)
        {
            FApp.HUD.PushPageUnder(this, underPage);
        }

        // The mode is reset to Selector on every call, and the blade's resources are turned on
        // each time as well.
        mCollectionMode = CollectionModes.Selector;
        FApp.HUD.PageBlade.TurnOnResources();
    }

    #endregion

    public void HandleNewCardEvent(int cardDBID, int count)
    {
        // The count is ignored; any card change marks every tile for a refresh on the next update.
        mCollectionDirty = true;
    }

    public void HandleRemoveCardEvent(string cardName, int count)
    {
        mCollectionDirty = true;
    }

    protected void RefreshCollectionStatus()
    {
        if (mCollectionEntries == null) {
            return;
        }

        for (int i = 0; i < mCollectionEntries.Count; i++)
        {
            // Each tile recomputes its own status from the current collection.
            mCollectionEntries[i].UpdateStatus();
        }
    }

    public override int GetNewStuffCount()
    {
        // Returns the number of reward cards ready for the current player, filtered by meta and
        // readable stats; stats are null when there is no stats manager, and the count is 0 when
        // there is no player meta.
        if (FApp.PlayerMeta != null)
        {
            FStatsManager statsManager = FApp.MetaManager.GetStatsManager();
            FMetaRequirementData filterData = new FMetaRequirementData { 
                PlayerMeta = FApp.PlayerMeta, 
                PlayerStats = statsManager != null ? statsManager.PlayerStatsReadable : null 
            };
            return FApp.PlayerMeta.GetNumRewardCardsReady(filterData);
        }

        return 0;
    }

    // Start a Teaching Module
    public override void BeginTeaching(string module, System.Action completeAction = null)
    {
        // A call made while teaching is already active is ignored and leaves mTeachingModule
        // unchanged.
        if (mIsTeaching)
        {
            return;
        }

        // The module name is stored before steps are queued, so handlers such as SelectFaction can
        // check it for as long as teaching is active.
        mTeachingModule = module;

        switch (module)
        {
            // Directed Crafting
            case "DirectedCrafting": {
                // DirectedCrafting queues a 0.3 s delay, a non-modal dialogue docked top right,
                // and then a further delay step with -1.0f; any other module queues no steps here.
                AddTeachDelay(0.3f);
                AddTeachDialogueNonModal(
                    FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("DirectedCrafting.Flow.ChooseFaction"),
                    null, null, InnerDock.TopRight
                );

                AddTeachDelay(-1.0f);
                break;
            }
            default:
                break;
        }

        // Finally, call the base to set state
        base.BeginTeaching(module, completeAction);
    }

    public override void CompleteTeaching()
    {
        base.CompleteTeaching();

        // Directed Crafting
        mTeachingMode = false;
    }

    public void SetupDirectedCraftingFlow()
    {
        // Starts DirectedCrafting with no completion action.
        BeginTeaching("DirectedCrafting");
    }

    private void DoAddTeachClicks()
    {
        // Returns without adding clicks when the HUD or its blade page is missing.
        if ((FApp.HUD == null) || (FApp.HUD.PageBlade == null))
        {
            return;
        }

        List<FTeachingClicks.ClickData> teachClicks = new List<FTeachingClicks.ClickData>();

        // Only faction tiles become click targets; the deck-editor tile has no faction and is
        // skipped.
        foreach (FCollectionSelectorEntry selectorEntry in mCollectionEntries)
        {
            if (selectorEntry == null) { continue; }
            if (selectorEntry.Faction == null) { continue; }

            teachClicks.Add(new FTeachingClicks.ClickData(selectorEntry, selectorEntry.Collider));
        }

        AddTeachClicks(teachClicks);
    }
}
