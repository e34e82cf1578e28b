/*
 * Runs the main menu shell: a spindle of mode buttons switches between mode pages pushed under
 * this page, alongside resource counters, a clock, a download label, a reconnect button and a
 * connecting dialog. SetNextMode and SetMode own mMode and mLastEnteredMode, and the Modes enum
 * order decides which way pages slide. HandleUpdate is registered on stage entry and, every frame,
 * polls resources, connection, quests, stations, downloads and pending packs. Announce flows are
 * registered in SetupFlowManager. CheckForcedFlows runs them only while this page is top,
 * AllowForcedFlows is true and no tracked mCurrentFlow is incomplete. BeginTeaching maps each
 * started module to a Setup method that queues teach steps, usually ending in ResetFlows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts;
using RobotAnalyticsUnitySDK;
using TangoMeta;
using TangoSim;
using UnityEngine;
using BXPCoreUtil;

public class FPageBlade : FPageShell
{
    /// <summary>
    /// Avatar key passed to the teach dialogues this class queues through AddTeachDialogue and
    /// AddTeachDialogueNonModal; changing it changes the portrait on all of them.
    /// </summary>
    public static readonly string cTeachAvatar = "HeadmasterTeachIngame";
    public static readonly float cScreenMargin = 8f;
    public static readonly Vector2 cSpindleMargin = new Vector2(16, 16);
    // Quest flow will delay some minutes before showing the announce
    protected static readonly int cQuestFlowDelayTime = 15;
    
    //Use of ID's should be limited to attaching events, and not functionality.
    public enum Modes
    {
        /// <summary>
        /// Declaration order matters: SetMode and TransitionOutCurrentMode compare modes with &lt;
        /// and &gt; to choose slide directions, so reordering or inserting members changes how
        /// pages animate. Uninitialized is the state before any SetMode and also LockMode's "no
        /// lock" value; None means no mode page is shown.
        /// </summary>
        Uninitialized,
        None,
        Multiplayer,
        DailyQuests,
        Solo,
        Social,
        /// <summary>
        /// Cards and CardCollection share the switch cases in GetCurrentPage, SetSubMode, SetMode,
        /// SyncSpindleEntryNew and TransitionOutCurrentMode, but GetCurrentModePage handles only
        /// CardCollection, and only CardCollection has a spindle entry.
        /// </summary>
        Cards,
        CardCollection,
        Store,
        /// <summary>
        /// PregameOptions has no spindle entry; it is entered through the options button, so
        /// GetSpindleEntry returns null for it and SetupChangeMode switches to it directly.
        /// </summary>
        PregameOptions
    }
    
    /// <summary>
    /// mMode is the mode whose page is currently pushed under this page; it starts Uninitialized
    /// and becomes None when HandleAddedToStage or ClosePages clears it.
    /// </summary>
    protected Modes mMode, mPrevMode;
    /// <summary>
    /// Sub mode to apply when mLastEnteredMode is restored; OnCompleteTransitionIn consumes it and
    /// resets it to empty so it applies once.
    /// </summary>
    protected string mLastEnteredSubMode = string.Empty;
    /// <summary>
    /// Last real mode entered: SetMode records every mode except None and Uninitialized here, so it
    /// survives ClosePages and is what UpdateConnection and OnCompleteTransitionIn restore.
    /// </summary>
    protected Modes mLastEnteredMode;
    protected FNode mSpindle;
    protected FSlicedSprite mSpindleBackground;
    protected FNodeStack mSpindleStack;
    /// <summary>
    /// Spindle buttons in the order the constructor adds them; LayoutPage stacks them in this order
    /// and DoAddTeachClicks offers all of them as click targets.
    /// </summary>
    protected List<FSpindleEntry> mSpindleEntries = new List<FSpindleEntry>();
    /// <summary>
    /// Both sizes are computed by LayoutPage and stay zero until the first layout, so SpindleSize
    /// reads zero before then.
    /// </summary>
    protected Vector2 mSpindleSize = Vector2.zero;
    protected Vector2 mSpindleButtonSize = Vector2.zero;
    protected FResourceNode mResourceNode;
    protected FNode mTimeDisplay;
    protected FSlicedSprite mTimeDisplayBackground;
    protected FLabel mTimeDisplayLabel;
    /// <summary>
    /// Background download status label; parented to this page rather than mDialog, and
    /// UpdateBackgroundDL adds or removes it each frame depending on the download state.
    /// </summary>
    protected FMatchmakingPlayerCount mBackgroundDL;
    /// <summary>
    /// Non-null while a connecting or forced-offline dialog opened by this page is up;
    /// CreateConnectingDialog refuses to open a second one and CloseConnectingDialog closes it and
    /// logs how long it was open.
    /// </summary>
    protected FPageOkDialog mConnectingDialog;
    /// <summary>
    /// When mConnectingDialog was opened, used for the duration sent to analytics; MinValue while
    /// no dialog is open.
    /// </summary>
    protected DateTime mConnectingDialogOpenedTime = DateTime.MinValue;
    /// <summary>
    /// Router notice dialog; while it is non-null CreateConnectingDialog does not open a connecting
    /// dialog on top of it.
    /// </summary>
    protected FPageOkDialog mRouterDialog;
    /// <summary>
    /// Set by CheckWelcomeFlow_Internal and consumed by HandleUpdate, which opens the welcome page
    /// on the next frame this page is the top page.
    /// </summary>
    protected bool mNeedToShowWelcomeDialog;
    /// <summary>
    /// Stops CreateWelcomeDialog from pushing the welcome page twice unless forced;
    /// OnPlayerMetaStateReceived clears it when the welcome page is not on stage.
    /// </summary>
    protected bool mWelcomeDialogShown;
    /// <summary>
    /// Allocated by the HUD but not parented in the constructor; UpdateConnection parents it when
    /// the connection is down and removes it once connectivity is Online again.
    /// </summary>
    protected FUIButton mButtonReconnect;
    protected FUIButton mButtonOption;
    /// <summary>
    /// CheckForcedFlows holds all further flows while player meta reports this value incomplete,
    /// then clears it back to None.
    /// </summary>
    protected FlowProgress mCurrentFlow = FlowProgress.None; // flow, currently playing, should not be changed and called on AlwaysAvailable flow
    protected bool mPunchCardFlowShown = false;
    protected bool mTrackForcedFlows = false;
    /// <summary>
    /// Holds the registered startup and normal flows; built once by SetupFlowManager and ticked by
    /// CheckForcedFlows.
    /// </summary>
    protected FFlowManager mFlowManager;
    /// <summary>
    /// Session flag: once true, CheckShowDailyQuest returns FF_Remove and the daily quest announce
    /// flow fails, so the quest tab is not auto-opened again.
    /// </summary>
    protected bool mDailyQuestsShown = false;
    protected int mDeckEditAnnounceStep = -1;
    protected int mPunchCardIndex = -1;
    /// <summary>
    /// Ranked score last seen by CheckChampionRankAnnounce_Internal; -1 means no baseline yet, and
    /// the first unforced check only records one.
    /// </summary>
    protected int mLastRankedScore = -1;
    
    public bool mQuitGameCoroutineTestFlag;
    
    /// <summary>
    /// Time.time before which UpdateVersionAndAuthData returns at once; each full pass pushes it 2
    /// seconds ahead.
    /// </summary>
    private float mNextVersionAuthUpdate = 0f;
    /// <summary>
    /// When true, TeachInProgress reports false whatever the pages say, which lets spindle presses
    /// and the mode restore in UpdateConnection proceed during teaching.
    /// </summary>
    public bool SkipTeachingInProgressCheck = false;

    /// <summary>
    /// One-shot callbacks: HandleSpindlePress invokes the combined delegate once and then sets it
    /// to null.
    /// </summary>
    protected event Action mSpindlePressAction;
    public event Action SpindlePressAction
    {
        // Removing before adding means subscribing the same delegate twice still leaves a single
        // copy, so it is not invoked twice on the next press.
        add { mSpindlePressAction -= value; mSpindlePressAction += value; }
        remove { mSpindlePressAction -= value; }
    }

    /// <summary>
    /// Spinner shown over the reconnect button while a manual reconnect is pending; created on the
    /// first press and dropped (set to null) on timeout, refusal, Online status or relayout.
    /// </summary>
    protected FUISpinner mReconnectSpinner;
    /// <summary>
    /// Seconds the reconnect button has been on stage while the connection is neither up nor
    /// connecting, summed from Time.deltaTime; reaching FConfig.MetaClientReconnectTimeoutSeconds
    /// forces a disconnect and resets it.
    /// </summary>
    protected float mReconnectingTime = 0;

    /// <summary>
    /// Builds the node tree under mDialog, creates the six spindle entries in fixed order, wires
    /// authentication, connection, player-meta and router events, and registers all flows. Nothing
    /// is sized or docked here; LayoutPage does that when the page reaches the stage.
    /// </summary>
    public FPageBlade(string name) : base(name, null, false)
    {
        Modal = false;
        mBackgroundImage = string.Empty;
        mTitleText = string.Empty;
        mTitleDetailsText = string.Empty;
        PregameAreaValid = true;
        // PregameArea starts as MainMenu; SetPregameArea(string) switches areas only while this is
        // non-null.
        PregameArea = "MainMenu";
        RequestLocalNotifs = false;

        mDestroyWorldOnTransitionInComplete = false;

        // Both modes start Uninitialized, which UpdateConnection treats like None when deciding
        // whether to pick a first mode; LockMode Uninitialized means no mode is locked.
        mPrevMode = Modes.Uninitialized;
        mMode = Modes.Uninitialized;
        LockMode = Modes.Uninitialized;

        // The spindle and its children hang off mDialog, so they take part in the dialog's
        // transition in.
        mSpindle = new FNode(Name + ".Spindle");
        mSpindle.SetParent(mDialog);

        mSpindleBackground = new FSlicedSprite(Name + ".SpindleBackground", "FrameRoundedCorners.png");
        mSpindleBackground.SetParent(mSpindle);

        mSpindleStack = new FNodeStack(Name + ".SpindleStack", FNodeStack.Modes.SideTop);
        mSpindleStack.SetParent(mSpindle);
        mSpindleStack.ExpandToFill(mSpindle);
        
        mTimeDisplay = new FNode(Name + ".TimeDisplay");
        mTimeDisplay.SetParent(mDialog);

        mTimeDisplayBackground = new FSlicedSprite(Name + ".TimeDisplayBackground", "TextBackTitle.png");
        mTimeDisplayBackground.SetParent(mTimeDisplay);
        mTimeDisplayBackground.ExpandToFill(mTimeDisplay);

        mTimeDisplayLabel = new FLabel(Name + ".TimeDisplayLabel", "DefaultStyle", string.Empty, 24f, true);
        mTimeDisplayLabel.Color = FColorNames.Get("UIDetail");
        mTimeDisplayLabel.SetParent(mTimeDisplay);
        mTimeDisplayLabel.ExpandToFill(mTimeDisplay);

        // Parented on this page rather than mDialog; the initial text shows 0 percent until
        // UpdateBackgroundDL replaces it on the first frame.
        mBackgroundDL = new FMatchmakingPlayerCount(Name + ".BackgroundDL");
        mBackgroundDL.sortZ = 1.2f;
        mBackgroundDL.SetParent(this);
        mBackgroundDL.SetText(FLoc.Format("BackgroundDownload.Ongoing", 0));

        // Entry order here is the stacking order and must agree with numSpindleButtons in
        // LayoutPage; each entry reports its Modes value to HandleSpindlePress.
        FSpindleEntry spindleEntry = new FSpindleEntry("PageBlade.ButtonMultiplayer", "PageBlade.ButtonMultiplayer.Rollover.Title", "PageBlade.ButtonMultiplayer.Rollover.Details",
            Modes.Multiplayer, HandleSpindlePress);
        mSpindleEntries.Add(spindleEntry);

        spindleEntry = new FSpindleEntry("PageBlade.DailyQuests", "PageBlade.ButtonQuests.Rollover.Title", "PageBlade.ButtonQuests.Rollover.Details",
            Modes.DailyQuests, HandleSpindlePress);
        mSpindleEntries.Add(spindleEntry);

        spindleEntry = new FSpindleEntry("PageBlade.ButtonSolo", "PageBlade.ButtonSolo.Rollover.Title", "PageBlade.ButtonSolo.Rollover.Details",
        Modes.Solo, HandleSpindlePress);
        mSpindleEntries.Add(spindleEntry);

        spindleEntry = new FSpindleEntry("PageBlade.ButtonSocial", "PageBlade.ButtonSocial.Rollover.Title", "PageBlade.ButtonSocial.Rollover.Details",
            Modes.Social, HandleSpindlePress);
        mSpindleEntries.Add(spindleEntry);

        spindleEntry = new FSpindleEntry("PageBlade.ButtonCardCollection", "PageBlade.ButtonCardCollection.Rollover.Title", "PageBlade.ButtonCardCollection.Rollover.Details",
            Modes.CardCollection, HandleSpindlePress);
        mSpindleEntries.Add(spindleEntry);
        
        spindleEntry = new FSpindleEntry("PageBlade.ButtonStore",
              "PageBlade.ButtonStore.Rollover.Title", "PageBlade.ButtonStore.Rollover.Details", Modes.Store, HandleSpindlePress);
        mSpindleEntries.Add(spindleEntry);

        mResourceNode = new FResourceNode(Name + ".ResourceNode");
        mResourceNode.SetParent(mDialog);

        // The options button is not a spindle entry; its release handler routes through
        // HandleSpindlePress with Modes.PregameOptions, so the lock, teaching and transition
        // checks apply to it too.
        mButtonOption = new FUIButton(Name + ".ButtonOptions");
        mButtonOption.AddHandleRelease(HandleButtonOptions);
        mButtonOption.SetBackground("ButtonOptions.png");
        mButtonOption.SetParent(mDialog);

        mButtonOption.AddTooltipTextLine("PageBlade.ButtonOptions.Rollover.Title", true, FUI.Colors.UITitle);
        mButtonOption.AddTooltipTextLine("PageBlade.ButtonOptions.Rollover.Details", true, FUI.Colors.UIBody);
        mButtonOption.TooltipDock = OuterDock.UpRight;

        // Only allocated here; UpdateConnection decides when it is on stage, and LayoutPage only
        // sets its dock.
        mButtonReconnect = FApp.HUD.AllocateTextButton("PageBlade.ButtonReconnect", HandleButtonReconnect);

        // OnAuthenticated is both subscribed to future authentication events and passed to
        // CheckAuthentication as its callback.
        FApp.AuthManager.AuthenticatedEvent += OnAuthenticated;
        FApp.AuthManager.CheckAuthentication(OnAuthenticated);
        FApp.MetaConnection.ConnectedEvent += OnConnected;

        mDailyQuestsShown = false;
        FMetaManagerClient.PlayerMetaStateReceivedEvent += OnPlayerMetaStateReceived;
        FApp.RouterManager.RouterMessageEvent += OnRouterMessage;

        // Registers every startup and normal flow; the manager does nothing until CheckForcedFlows
        // calls its Update.
        SetupFlowManager();
    }

    
    public Modes Mode { get { return mMode; } }
    public Modes PrevMode { get { return mPrevMode; } }

    /// <summary>
    /// Uninitialized means unlocked; any other value makes HandleSpindlePress refuse switches to
    /// every other mode with an error sound and a dialog.
    /// </summary>
    public Modes LockMode { get; set; }

    /// <summary>
    /// Restore values for returning to this page: SetLastEnteredMode and SetLastEnteredDialog fill
    /// them, and OnCompleteTransitionIn applies and clears them.
    /// </summary>
    public Modes LastEnteredMode { get { return mLastEnteredMode; } }
    public string LastEnteredSubMode { get { return mLastEnteredSubMode; } }
    public string LastEnteredModeDialogTitle { get; protected set; }
    public string LastEnteredModeDialogDetails { get; protected set; }

    public Vector2 SpindleSize { get { return mSpindleSize; } }
    /// <summary>
    /// Returns the live list, not a copy; callers that add or remove entries change what LayoutPage
    /// stacks and what SyncSpindleEntryNew updates.
    /// </summary>
    public List<FSpindleEntry> SpindleEntries { get { return mSpindleEntries; } }

    public FResourceNode ResourceNode { get { return mResourceNode; } }

    public FlowProgress CurrentFlow { get { return mCurrentFlow; } }
    /// <summary>
    /// Auto-property, so false until ResetFlows (called from HandleAddedToStage) sets it; while
    /// false CheckForcedFlows does not tick the flow manager. Most flows clear it when they start
    /// and ResetFlows sets it again when they finish.
    /// </summary>
    public bool AllowForcedFlows { get; set; }
    public FFlowManager FlowManager { get { return mFlowManager; } }

    public bool RequestLocalNotifs { get; set; }
 
    /// <summary>
    /// Recomputes sizes, docks every child, re-subscribes the connectivity and authentication
    /// handlers, and puts the resource node and reconnect button back into their starting state.
    /// HandleAddedToStage calls it on every stage entry, so each step has to be safe to repeat.
    /// </summary>
    public override void LayoutPage()
    {
        base.LayoutPage();

        // Spindle
        int numSpindleButtons = 6;
        Vector2 spindleIconSize = new Vector2(128f, 128f);

        mSpindleButtonSize = new Vector2(spindleIconSize.x + 8, spindleIconSize.y);

        // Worked sizes: the 128x128 icon gives a 136x128 button, so the spindle is 136+16 = 152
        // wide and (128+16)*6+16 = 880 tall; the background is 32 wider, 184 x 880, plus the notch
        // width when the notch is on the left.
        mSpindleSize = new Vector2(mSpindleButtonSize.x + 16f, ((mSpindleButtonSize.y) + 16f) * numSpindleButtons + 16f);
        Vector2 spindleBackgroundSize = new Vector2(mSpindleSize.x + 32, mSpindleSize.y);
        // With the notch on the left, the spindle is docked with the notch width as an offset and
        // the background is widened by the same amount.
        if (FApp.OnIPhoneX() && FApp.GetIPhoneXNotchOnLeft())
        {
            mSpindle.DockInside(mDialog, InnerDock.DownLeft, mSpindleSize, FApp.cIPhoneXNotchSize.x);
            spindleBackgroundSize.x += FApp.cIPhoneXNotchSize.x;
        }
        else
        {
            mSpindle.DockInside(mDialog, InnerDock.DownLeft, mSpindleSize);
        }

        mSpindleBackground.DockInside(mSpindle, InnerDock.Middle, spindleBackgroundSize);

        // ClearStack(false) empties the stack before re-stacking, so repeated layouts do not add
        // each entry again.
        mSpindleStack.ClearStack(false);
        for (int i = 0; i < mSpindleEntries.Count; i++)
        {
            FSpindleEntry entry = mSpindleEntries[i];
            entry.SetSizes(mSpindleButtonSize, spindleIconSize);
            mSpindleStack.StackChild(entry, mSpindleButtonSize, new Vector2());
        }

        // Option buttons
        if (FApp.OnIPhoneX())
            mButtonOption.DockInside(mDialog, InnerDock.DownRight, new Vector2(64, 64), -64);
        else
            mButtonOption.DockInside(mDialog, InnerDock.DownRight, new Vector2(64, 64), -4);

        // Large buttons on mobile
        if (FApp.OnMobile())
        {
            mButtonOption.ColliderScale = new Vector2(1.5f, 1.5f);
        }
        else
        {
            mButtonOption.ColliderScale = Vector2.one;
        }

        // The clock is docked outside the options button on its left, so moving the options button
        // moves the clock too.
        mTimeDisplay.DockOutside(mButtonOption, OuterDock.Left, new Vector2(120, 48), -8);

        mBackgroundDL.ClearPosition();
        // ClearPosition before docking drops the position left by the previous layout; the corner
        // offset pushes the label further in from the right edge.
        mBackgroundDL.DockInside(mDialog, InnerDock.DownRight, FMatchmakingPlayerCount.cDefaultSize, 8 + FApp.GetIPhoneXCornerOffset(), 8);
        mBackgroundDL.Layout();

        mResourceNode.DockInside(mDialog, InnerDock.DownCenter, FResourceNode.cResourceNodeSize);
        mResourceNode.Layout();
        // Docking does not parent the reconnect button; the dock only shows once UpdateConnection
        // puts it on stage.
        mButtonReconnect.DockInside(mDialog, InnerDock.Center, new Vector2(300, 128));

        // Remove-then-add keeps exactly one subscription of each handler, although LayoutPage runs
        // on every stage entry.
        FMetaManagerClient.ConnectivityStatusChangedEvent -= OnConnectivityStatusChanged;
        FMetaManagerClient.ConnectivityStatusChangedEvent += OnConnectivityStatusChanged;

        FApp.AuthManager.AuthenticationStateChangedEvent -= OnAuthenticationStatusChanged;
        FApp.AuthManager.AuthenticationStateChangedEvent += OnAuthenticationStatusChanged;

        // OnStage is sampled before MarkDirtyRecursive; a null node counts as on stage so nothing
        // below touches it.
        bool wasResourceNodeOnStage = true;
        if (mResourceNode != null)
        {
            wasResourceNodeOnStage = mResourceNode.OnStage;
        }

        bool wasReconnectButtonOnStage = true;
        if (mButtonReconnect != null)
        {
            wasReconnectButtonOnStage = mButtonReconnect.OnStage;
        }

        MarkDirtyRecursive();

        // This needs to happen after LU (it is looked at by FApp.IsMultiplayerGame() through TouchManager).  Since
        // these nodes were previously parented on TB's, their parentage was no longer valid.  The node will get re-parented
        // if/when it is shown again.
        if (!wasResourceNodeOnStage && mResourceNode != null)
        {
            mResourceNode.Unparent();
        }

        // Similar to the above.  Because this node can be manually shown/hidden (see UpdateConnection()), we want to make sure this
        // is all back in the state we want.  Which is simply, not on stage to start out.
        if (!wasReconnectButtonOnStage && mButtonReconnect != null)
        {
            mButtonReconnect.Unparent();
            // Re-enabling undoes the disable done by HandleButtonReconnect, and zeroing
            // mReconnectingTime restarts the timeout for the next time the button appears.
            mButtonReconnect.Enable(true, false);
            mReconnectingTime = 0;
            if (mReconnectSpinner != null)
            {
                mReconnectSpinner.Unparent();
                mReconnectSpinner = null;
            }
        }

        mQuitGameCoroutineTestFlag = true;
    }

    public void ToggleBladeDebug()
    {
    }

    /// <summary>
    /// Called every frame from HandleUpdate and directly from OnConnectivityStatusChanged. It
    /// enables or disables navigation by connection state, picks a first mode when none has been
    /// entered, and runs the reconnect UI: a connecting dialog while an attempt is in progress, a
    /// reconnect button with a timeout while the connection is down, and a restore of the last mode
    /// once it is back.
    /// </summary>
    public void UpdateConnection()
    {
        bool connected = true;
        // Offline means no MetaManager or one that is not available; mode pages are closed then,
        // but None and Uninitialized are left alone so ClosePages is not repeated every frame.
        if (FApp.MetaManager == null || FApp.MetaManager.IsAvailable == false)
        {
            connected = false;

            if (mMode != Modes.None && mMode != Modes.Uninitialized)
            {
                ClosePages();
            }
        }

        // Spindle entries and resource counters follow the connection every frame, so the entries
        // that SetMode enables are disabled again on the next offline frame.
        EnableSpindleButtons(connected);

        if (mResourceNode != null)
        {
            mResourceNode.Enable(connected);
        }

        // First entry only: neither a current nor a remembered mode, and player meta loaded.
        if ((mMode == Modes.None || mMode == Modes.Uninitialized) &&
            (mLastEnteredMode == Modes.None || mLastEnteredMode == Modes.Uninitialized) &&
            FApp.PlayerMeta != null)
        {
            // CheckSealConversionFlow is run directly here, outside the flow manager; if it does
            // not start or continue a conversion, the daily quest tab may be opened instead.
            if (CheckSealConversionFlow() != FFlowDesc.FlowFuncReturnValue.FF_Success)
            {
                CheckShowDailyQuest();
            }
            else
            {
                // Force seal conversion flow, announces will be handled later
                mDailyQuestsShown = true;
            }

            // mMode is tested again because CheckShowDailyQuest may already have switched to
            // DailyQuests through HandleSpindlePress; only a player who finished the FTUE defaults
            // to Multiplayer here.
            if (FApp.PlayerMeta.FTUEDone)
            {
                if (mMode == Modes.None || mMode == Modes.Uninitialized)
                {
                    SetNextMode(Modes.Multiplayer, string.Empty);
                }

            }
        }

        // Players who have not finished the FTUE are sent to the Solo page's Campaign sub mode on
        // any frame where no mode page is showing.
        if (FApp.MetaManager != null && FApp.MetaManager.IsAvailable &&
            FApp.PlayerMeta != null && !FApp.PlayerMeta.FTUEDone)
        {
            bool setMode = false;
            if (mMode == Modes.None || mMode == Modes.Uninitialized)
            {
                setMode = true;
            }

            if (setMode)
            {
                SetNextMode(Modes.Solo, "Campaign");
            }
        }
        
        if (FApp.MetaManager != null)
        {
            if (!FApp.MetaManager.IsAvailable)
            {
                // Still waiting for the first connection while the session is disconnected or
                // failed: the connecting dialog is closed and forced flows are checked, provided
                // no page is transitioning and this page is on stage.
                if(FMetaManagerClient.ConnectivityStatus == ConnectivityStatus.AwaitingInitialConnection
                    && (FApp.MetaConnection.ConnectionState == MetaConnectionState.Disconnected || FApp.MetaConnection.ConnectionState == MetaConnectionState.SessionFailed))
                {
                    if (!ArePagesInTransition() && OnStage) 
                    {
                        CloseConnectingDialog();
                        CheckForcedFlows();
                    }
                }
                else if (!FApp.MetaManager.IsConnecting && !FApp.MetaConnection.IsPermanentlyRefused)
                {
                    if (!mButtonReconnect.OnStage)
                    {
                        mButtonReconnect.SetParent(mDialog);
                    }
                    else
                    {
                        // Limit how long this shows
                        mReconnectingTime += Time.deltaTime;
                    }

                    if (mReconnectingTime >= FConfig.MetaClientReconnectTimeoutSeconds)
                    {
                        mReconnectingTime = 0;
                        // Disconnect ends the stalled attempt; re-enabling the button lets the
                        // player try again, and the spinner from the last press is removed.
                        FApp.MetaConnection.Disconnect();
                        mButtonReconnect.Enable(true, false);
                        if (mReconnectSpinner != null)
                        {
                            mReconnectSpinner.Unparent();
                            mReconnectSpinner = null;
                        }
                    }

                    CloseConnectingDialog();
                }
                else if (!FApp.MetaManager.IsConnecting && FApp.MetaConnection.IsPermanentlyRefused)
                {
                    if (!mButtonReconnect.OnStage)
                    {
                        mButtonReconnect.SetParent(mDialog);
                    }

                    mButtonReconnect.Enable(true, false);
                    if (mReconnectSpinner != null)
                    {
                        mReconnectSpinner.Unparent();
                        mReconnectSpinner = null;
                    }

                    CloseConnectingDialog();
                }
                else if (mConnectingDialog == null)
                {
                    CreateConnectingDialog();
                }
            }
            else if (FApp.MetaManager.IsAvailable)
            {
                if (mButtonReconnect.OnStage && FMetaManagerClient.ConnectivityStatus == ConnectivityStatus.Online)
                {
                    mReconnectingTime = 0;

                    mButtonReconnect.Enable(true, false);
                    mButtonReconnect.Unparent();

                    if (mReconnectSpinner != null)
                    {
                        mReconnectSpinner.Unparent();
                        mReconnectSpinner = null;
                    }
                }

                if (!ArePagesInTransition() && OnStage) 
                {
                    CheckForcedFlows();
                }

                // If we've flowed out, restore us back to what we were doing
                if (Mode == Modes.None || Mode == Modes.Uninitialized)
                {
                    // The restore waits for any tracked flow, any teaching, any page transition
                    // and for this page to be on stage, so a flow that closed the mode pages is
                    // not undone while it runs.
                    if(mCurrentFlow == FlowProgress.None && TeachInProgress() == false
                        && !ArePagesInTransition() && OnStage)
                    {
                        SetNextMode(LastEnteredMode, LastEnteredSubMode);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True if any of the multiplayer, quest, solo, deck builder, store or social pages is on
    /// stage; false when the HUD does not exist yet.
    /// </summary>
    public bool IsAnyModeScreenOnStage()
    {
        if (FApp.HUD == null) { return false; }

        if (FApp.HUD.PageMultiplayer != null && FApp.HUD.PageMultiplayer.OnStage) { return true; }
        if (FApp.HUD.PageQuest != null && FApp.HUD.PageQuest.OnStage) { return true; }
        if (FApp.HUD.PageSolo != null && FApp.HUD.PageSolo.OnStage) { return true; }
        if (FApp.HUD.PageDeckBuilder != null && FApp.HUD.PageDeckBuilder.OnStage) { return true; }
        if (FApp.HUD.PageStore != null && FApp.HUD.PageStore.OnStage) { return true; }
        if (FApp.HUD.PageSocial != null && FApp.HUD.PageSocial.OnStage) { return true; }
        return false;
    }

    /// <summary>
    /// Finishes teaching on every listed mode page that reports IsTeaching, then on this page last;
    /// pages that are null are skipped.
    /// </summary>
    public void CompleteTeachingInAllPages()
    {
        if (FApp.HUD.PageMultiplayer != null && FApp.HUD.PageMultiplayer.IsTeaching)
        {
            FApp.HUD.PageMultiplayer.CompleteTeaching();
        }
        if (FApp.HUD.PagePregameOptions != null && FApp.HUD.PagePregameOptions.IsTeaching)
        {
            FApp.HUD.PagePregameOptions.CompleteTeaching();
        }
        if (FApp.HUD.PageSocial != null && FApp.HUD.PageSocial.IsTeaching)
        {
            FApp.HUD.PageSocial.CompleteTeaching();
        }
        if (FApp.HUD.PageSolo != null && FApp.HUD.PageSolo.IsTeaching)
        {
            FApp.HUD.PageSolo.CompleteTeaching();
        }
        if (FApp.HUD.PageQuest != null && FApp.HUD.PageQuest.IsTeaching)
        {
            FApp.HUD.PageQuest.CompleteTeaching();
        }
        if (FApp.HUD.PageStore != null && FApp.HUD.PageStore.IsTeaching)
        {
            FApp.HUD.PageStore.CompleteTeaching();
        }
        if (FApp.HUD.PageCollection != null && FApp.HUD.PageCollection.IsTeaching)
        {
            FApp.HUD.PageCollection.CompleteTeaching();
        }
        if (FApp.HUD.PageDeckBuilder != null && FApp.HUD.PageDeckBuilder.IsTeaching)
        {
            FApp.HUD.PageDeckBuilder.CompleteTeaching();
        }
        if (FApp.HUD.PageDeckEditorPicker != null && FApp.HUD.PageDeckEditorPicker.IsTeaching)
        {
            FApp.HUD.PageDeckEditorPicker.CompleteTeaching();
        }


        if (this.IsTeaching)
        {
            this.CompleteTeaching();
        }
    }

    /// <summary>
    /// HandleSpindlePress passes includePageBlade=false, so this page's own teaching, such as a
    /// teach click asking the player to press a spindle entry, does not block the very press it is
    /// waiting for.
    /// </summary>
    public bool TeachInProgress(bool includePageBlade = true)
    {
        if (SkipTeachingInProgressCheck)
        {
            return false;
        }
        FPageTabbed page = GetCurrentPage();
        return ((page != null && page.IsTeaching) // Normal Case, a page self reports it's teaching
            || (includePageBlade && this.IsTeaching)); // Either us, blade, is teaching
    }

    /// <summary>
    /// Maps mMode to the page a teaching check should look at; for Cards and CardCollection that is
    /// whichever of collection, deck builder or deck editor picker is on stage, in that priority,
    /// and null if none is.
    /// </summary>
    protected FPageTabbed GetCurrentPage()
    {
        FPageTabbed currentPage = null;
        if (mMode != Modes.None && mMode != Modes.Uninitialized)
        {
            switch (mMode)
            {
                case Modes.Multiplayer:
                    currentPage = FApp.HUD.PageMultiplayer;
                    break;
                case Modes.PregameOptions:
                    currentPage = FApp.HUD.PagePregameOptions;
                    break;
                case Modes.Social:
                    currentPage = FApp.HUD.PageSocial;
                    break;
                case Modes.Solo:
                    currentPage = FApp.HUD.PageSolo;
                    break;
                case Modes.DailyQuests:
                    currentPage = FApp.HUD.PageQuest;
                    break;
                case Modes.Store:
                    currentPage = FApp.HUD.PageStore;
                    break;
                case Modes.Cards:
                case Modes.CardCollection:
                    if (FApp.HUD.PageCollection.OnStage)
                    {
                        currentPage = FApp.HUD.PageCollection;
                    }
                    else if (FApp.HUD.PageDeckBuilder.OnStage)
                    {
                        currentPage = FApp.HUD.PageDeckBuilder;
                    }
                    else if (FApp.HUD.PageDeckEditorPicker.OnStage)
                    {
                        currentPage = FApp.HUD.PageDeckEditorPicker;
                    }
                    break;
            }
        }

        return currentPage;
    }

    /// <summary>
    /// Lets the page that is teaching react when a spindle press was refused because of its
    /// teaching.
    /// </summary>
    public void TellCurrentPageToHandleFailedTeachClick()
    {
        FPageTabbed page = GetCurrentPage();
        if (page != null && page.IsTeaching)
        {
            page.HandleTeachSignalFromAnotherPage();
        }
    }
    
    /// <summary>
    /// True while this page or any of the solo, multiplayer, social, deck builder, store or pregame
    /// options pages is transitioning.
    /// </summary>
    public bool ArePagesInTransition()
    {
        if(IsTransitioning) { return true; }
        if(FApp.HUD.PageSolo.IsTransitioning ||
            FApp.HUD.PageMultiplayer.IsTransitioning ||
            FApp.HUD.PageSocial.IsTransitioning ||
            FApp.HUD.PageDeckBuilder.IsTransitioning ||
            FApp.HUD.PageStore.IsTransitioning ||
            FApp.HUD.PagePregameOptions.IsTransitioning)
        { return true; }
        return false;
    }

    /// <summary>
    /// Store switch followed by an action sequence on the blade: one frame of delay before
    /// scrolling to and flashing the gem pass item, then the flash is cleared 5 seconds later.
    /// </summary>
    private void TakeMeToTheGemPass()
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PageBlade.SetNextMode(Modes.Store, null);
        FEntityActionSequence sequence = new FEntityActionSequence(
            new FEntityActionDelayFrame(1),
            new FEntityActionCallMethod(CenterStoreOnGemPass),
            new FEntityActionDelay(5f),
            new FEntityActionCallMethod(ClearGemPassFlash)
            );
        FApp.HUD.PageBlade.AddAction(sequence);
    }

    private void CenterStoreOnGemPass()
    {
        // The store item name is GemPass followed by the pass type's integer value, so a PassType
        // whose value is 2 gives GemPass2; ClearGemPassFlash builds the same name.
        string gemPassName = "GemPass" + (int)FApp.PlayerMeta.GemPass.PassType;
        FApp.HUD.PageStore.ScrollToStoreItem(gemPassName);
        FPageStoreItem flashItem = FApp.HUD.PageStore.GetItem(gemPassName);
        flashItem.Flash();
    }

    private void ClearGemPassFlash()
    {
        string gemPassName = "GemPass" + (int)FApp.PlayerMeta.GemPass.PassType;
        FPageStoreItem flashItem = FApp.HUD.PageStore.GetItem(gemPassName);
        flashItem.ClearFlash();
    }

    /// <summary>
    /// Builds a one-button dialog on the fly and pushes it; buttonAction runs when the player
    /// presses the button, and the Android back button acts as that button.
    /// </summary>
    public void OpenRetconDialog(Action buttonAction)
    {
        FSprite icon = new FSprite("PreviousDetentionPurchaseDialog.Sprite", "PregameTeamFaction000.png");

        FPageOkDialog dialog = new FPageOkDialog("PreviousDetentionPurchaseDialog");
        dialog.SetupBackground(new Vector2(1100, 700), "DialogBackground004.png", string.Empty, 32);
        dialog.SetupVisual(icon, new Vector2(370, 512), new Vector2(-360, 0));
        dialog.SetupText(FLoc.GetString("FlowProgress.PreviousDetentionCampaign.Title"),
            FLoc.GetString("FlowProgress.PreviousDetentionCampaign.Details"),
            36, FColorNames.Get("UIBody"), true, new Vector2(700, 500), new Vector2(-32, 0), InnerDock.UpRight);
        dialog.SetupSingleButton(FLoc.GetString("FlowProgress.PreviousDetentionCampaign.Button"), buttonAction);

        dialog.ClipContents = true;
        dialog.Finish();
        dialog.TransitionStyle = TransitionStyles.Fade;
        dialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;

        FApp.HUD.PushPage(dialog, true, false);
    }

    /// <summary>
    /// The index is stored in Data so one release handler can serve several banner buttons and read
    /// which one was pressed; text is added only when stringID is non-empty.
    /// </summary>
    public FUIButton AllocateBannerButton(string stringID, int index, Action<FUIButton, FTouch> onRelease)
    {
        FUIButton startGameButton = new FUIButton(Name + ".Button." + stringID);
        startGameButton.SetBackground("BlackSquare.png");
        startGameButton.SetForegroundColor(FUI.Colors.SpindleText);
        if (!string.IsNullOrEmpty(stringID))
        {
            startGameButton.SetText(FLoc.GetString(stringID), "DefaultStyleLightStroke", 36);
        }
        startGameButton.AddHandleRelease(onRelease);
        startGameButton.ScalePressed = Vector2.one;
        startGameButton.BackgroundColorPressed = Color.white;
        startGameButton.ForegroundColorPressed = Color.white;
        startGameButton.Data = index;
        return startGameButton;
    }

    public void LayoutAndStackSpindleButton(FNodeStack stack, FUIButton button, Vector2 buttonSize)
    {
        stack.StackChild(button, buttonSize, new Vector2());
    }

    /// <summary>
    /// Puts the resource node, clock and options button back on mDialog, checking OnStage first so
    /// nodes already shown are not re-parented.
    /// </summary>
    public void TurnOnResources()
    {
        if (mResourceNode != null && !mResourceNode.OnStage)
        {
            mResourceNode.SetParent(mDialog);
        }
        if (mTimeDisplay != null && !mTimeDisplay.OnStage)
        {
            mTimeDisplay.SetParent(mDialog);
        }

        if (mButtonOption != null && !mButtonOption.OnStage)
        {
            mButtonOption.SetParent(mDialog);
        }
    }

    /// <summary>
    /// Counterpart of TurnOnResources: removes each of the three nodes only if it is currently on
    /// stage.
    /// </summary>
    public void TurnOffResources()
    {
        if (mResourceNode != null && mResourceNode.OnStage)
        {
            mResourceNode.Unparent();
        }

        if (mTimeDisplay != null && mTimeDisplay.OnStage)
        {
            mTimeDisplay.Unparent();
        }

        if (mButtonOption != null && mButtonOption.OnStage)
        {
            mButtonOption.Unparent();
        }
    }

    /// <summary>
    /// PlayerMetaSet handler: reads FApp.PlayerMeta rather than its argument, re-registers the deck
    /// builder's new-card and new-shard events on it, and refreshes the open-pack button and
    /// spindle badges.
    /// </summary>
    public void RefreshPlayerMeta(FPlayerMeta playerMeta)
    {
        if (FApp.HUD.PageMultiplayer != null)
        {
            FApp.HUD.PageMultiplayer.RefreshOpenPackButton();
        }

        if (FApp.PlayerMeta != null)
        {
            FApp.PlayerMeta.AddNewCardEvent(FApp.HUD.PageDeckBuilder.NewCardEvent);
            FApp.PlayerMeta.AddNewShardEvent(FApp.HUD.PageDeckBuilder.NewShardEvent);
        }

        SyncSpindleEntryNew();
    }

    /// <summary>
    /// True only when the QuestsTab feature flag is set and the quest manager either does not
    /// require the FTUE or the player has finished it. Example: RequireFTUEDone true and FTUEDone
    /// false gives false even with the tab unlocked.
    /// </summary>
    public bool GetDailyQuestsAvailable()
    {
        if (FApp.PlayerMeta == null) { return false; }
        bool unlocked = false;
        bool questUnlock = FApp.PlayerMeta.UnlockedPlayerFeatures.HasFlag(PlayerFeatures.QuestsTab);
        bool requireFTUEDone = false;
        if (FMeta.QuestManager.RequireFTUEDone && FApp.PlayerMeta.FTUEDone) { requireFTUEDone = true; }
        else if (FMeta.QuestManager.RequireFTUEDone == false) { requireFTUEDone = true; }
        return (unlocked || requireFTUEDone && questUnlock);
    }

    public void SyncResourcesAndDebug()
    {
        TurnOnResources();
    }

    /// <summary>
    /// Download-phase callback: starts the main menu music if none is playing and the phase is
    /// positive or -1 (phase 0 does not start it), and lets the prefab pool try to initialise after
    /// each phase.
    /// </summary>
    protected void BackgroundDownloadPhaseComplete(int phase)
    {
        if (FApp.SoundManager.IsMusicPlaying() == false)
        {
            if (phase > 0 || phase == -1)
            {
                FApp.SoundManager.PlayMusic("MainMenuTheme");
            }
        }

        if (FApp.PrefabPool != null)
        {
            FApp.PrefabPool.TryInitializingPools();
        }
    }

    /// <summary>
    /// Stage entry sets up everything per visit: background page under this page, download and
    /// player-meta subscriptions, layout, music, a mode reset to None, per-frame updates, and a
    /// fresh flow state before the dialog transitions in.
    /// </summary>
    public override void HandleAddedToStage()
    {
        mTrackForcedFlows = true;

        if (FApp.HUD.PageBackground.OnStage == false)
        {
            FApp.HUD.PushPageUnder(FApp.HUD.PageBackground, this, false);
        }

        // Remove-then-add leaves one download-phase subscription however often the page enters the
        // stage; HandleRemovedFromStage removes it.
        FAssetBundleManager.OnDownloadPhaseComplete -= this.BackgroundDownloadPhaseComplete;
        FAssetBundleManager.OnDownloadPhaseComplete += this.BackgroundDownloadPhaseComplete;

        LayoutPage();

        FApp.SoundManager.PlayMusic("MainMenuTheme");
        // force=true makes SetMode run even when mMode is already None, so spindle selection,
        // badges and the MainMenu pregame area are reset on every stage entry.
        SetMode(Modes.None, true, string.Empty);
        base.HandleAddedToStage();

        FApp.MetaManager.PlayerMetaSet -= RefreshPlayerMeta;
        FApp.MetaManager.PlayerMetaSet += RefreshPlayerMeta;
 
        if (FApp.PlayerMeta != null)
        {
            FApp.PlayerMeta.AddNewCardEvent(FApp.HUD.PageDeckBuilder.NewCardEvent);
            FApp.PlayerMeta.AddNewShardEvent(FApp.HUD.PageDeckBuilder.NewShardEvent);

            if(FApp.PlayerMeta.Quests != null)
            {
                for (int indx = 0; indx < FApp.PlayerMeta.Quests.Count; ++indx)
                {
                    // One sound, delayed 0.5 seconds, is queued for the first complete quest
                    // found; the break keeps several complete quests from stacking sounds.
                    if(FApp.PlayerMeta.Quests[indx].Complete)
                    {
                        // Play the quest ready sound in case we left this off..
                        FEntityActionSequence sequence = new FEntityActionSequence(
                            new FEntityActionDelay(0.5f),
                            new FEntityActionCallMethod(
                            () =>
                            {
                                FApp.SoundManager.PlaySoundSet("UI.QuestReadyToCollect");
                            }
                            )
                        );
                        AddAction(sequence);
                        break;
                    }
                }
            }
        }
        
        // Remove-then-add leaves exactly one per-frame HandleUpdate registration across repeated
        // stage entries; HandleRemovedFromStage removes it.
        Futile.Instance.RemoveSignalUpdate(this.HandleUpdate);
        Futile.Instance.AddSignalUpdate(this.HandleUpdate);

        FApp.AddClearDataEvent(DataCleared);

        SyncResourcesAndDebug();
        SyncSpindleEntryNew();
        CheckBadHash();

        // ResetFlows is what sets AllowForcedFlows, so forced flows stay off until the page is on
        // stage; CheckCampaignFlow then decides whether the solo page should go back to campaign
        // select.
        ResetFlows();
        CheckCampaignFlow();

        if (mDialog != null)
        {
            TransitionIn(mDialog);
        }

        Futile.AtlasManager.ResetUseCount3d();
    }

    /// <summary>
    /// Undoes the per-visit subscriptions, so HandleUpdate and everything it drives (connection UI,
    /// flows, pack opening) stops while this page is off stage; the handlers added in the
    /// constructor and LayoutPage stay subscribed.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        FAssetBundleManager.OnDownloadPhaseComplete -= this.BackgroundDownloadPhaseComplete;

        FApp.MetaManager.PlayerMetaSet -= RefreshPlayerMeta;
        Futile.Instance.RemoveSignalUpdate(this.HandleUpdate);
        FApp.RemoveClearDataEvent(DataCleared);
    }

    /// <summary>
    /// Per-frame driver: refreshes the counters, runs the update helpers in fixed order, and only
    /// while this page is the top page handles the welcome dialog, welcome-week completion, and one
    /// pending pack or reward claim per frame.
    /// </summary>
    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // Counters are left alone while the rewards page is on stage.
        if (mResourceNode != null && FApp.PlayerMeta != null && FApp.HUD.PageRewards.OnStage == false)
        {
            SetDisplayGold(FApp.PlayerMeta.Gold);
            SetDisplayGems(FApp.PlayerMeta.Gems);
            SetDisplayInks(FApp.PlayerMeta.Ink);

            mResourceNode.SetPlayerLevel(FApp.PlayerMeta.PlayerLevel);
        }

        UpdateTimeDisplay();
        UpdateVersionAndAuthData();
        UpdateConnection();
        UpdateQuestCooldownTimers();
        UpdateStations();
        UpdateChat();
        UpdateBackgroundDL();

        // Cleared every frame while the menu runs.
        Futile.IsInAGame = false;

        if (FApp.HUD.TopPage == this)
        {
            // Consumed once: the flag is cleared before CreateWelcomeDialog so the welcome page is
            // pushed a single time; for the FTUE0to1 flow the page's states are first reset to
            // just GetNickname.
            if (mNeedToShowWelcomeDialog)
            {
                ClosePages();
                if (mCurrentFlow == FlowProgress.FTUE0to1)
                {
                    FApp.HUD.PageWelcome.ClearFlowStates();
                    FApp.HUD.PageWelcome.AddFlowState(FPageWelcome.States.GetNickname);
                }

                mNeedToShowWelcomeDialog = false;
                CreateWelcomeDialog(false, true);
            }

            // Welcome week ends as soon as the player has a name that passes IsValidUsername:
            // progress is marked on the server, the tracked flow is cleared and forced flows are
            // allowed again.
            if (mCurrentFlow == FlowProgress.WelcomeWeek && FApp.PlayerMeta != null && !String.IsNullOrEmpty(FApp.PlayerMeta.UserFriendlyName))
            {
                String invalidReason;
                if (FPlayerMeta.IsValidUsername(FApp.PlayerMeta.UserFriendlyName, out invalidReason))
                {
                    FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.WelcomeWeek);
                    mCurrentFlow = FlowProgress.None;
                    AllowForcedFlows = true;
                }
            }

            // At most one branch runs per frame, in priority order: a requested most-recent pack
            // (flag cleared first so it opens once), an unopened IAP pack while none is opening,
            // the next auto-open pack, then a pending reward video claim.
            if (FApp.HUD.PageMultiplayer != null && FApp.PlayerMeta != null && FApp.HUD.PageMultiplayer.OpenMostRecentPack && FApp.PlayerMeta.Packs.Count > 0)
            {
                FApp.HUD.PageMultiplayer.OpenMostRecentPack = false;
                FApp.HUD.PageMultiplayer.HandleOpenPack();
            }
            else if (FApp.HUD.PageMultiplayer.HasOpeningPackNames == false && FApp.HUD.PageMultiplayer.UnopenedIAPPacks.Count > 0)
            {
                FApp.HUD.PageMultiplayer.HandleOpenPack(FApp.HUD.PageMultiplayer.UnopenedIAPPacks[0]);
            }
            else
            {
                FPlayerPack pack = null;
                if (FApp.PlayerMeta != null)
                {
                    pack = FApp.PlayerMeta.GetNextAutoOpenPack();
                }

                if (pack != null)
                {
                    FApp.HUD.PageMultiplayer.HandleOpenPack(pack);
                }
                else if (FApp.PlayerData != null && FApp.IronSourceClaimingReward == false && FApp.HUD.PageIronSourceVideoBackground.OnStage == false)
                {
                    string nextRewardVideoToClaim = FApp.PlayerData.GetNextRewardVideoToClaim();

                    if(string.IsNullOrEmpty(nextRewardVideoToClaim) == false)
                    {
                        FApp.IronSourceClaimingReward = true;
                        FApp.MetaManager.CallClaimVideoReward(nextRewardVideoToClaim, FApp.UtcNow,
                        delegate(FMetaCommand returnedCommand, FMetaCommandResult result)
                        {
                            FApp.IronSourceClaimingReward = false;
                            FApp.PlayerData.RemoveRewardVideoToClaim(nextRewardVideoToClaim);
                        });
                    }
                }
            }
        }
    }

    protected void CheckBadHash()
    {
    }

    /// <summary>
    /// Fresh player state from the server: refresh version data, allow the welcome page again
    /// unless it is showing, and clear the in-flight reward claim flag so HandleUpdate can retry.
    /// </summary>
    protected void OnPlayerMetaStateReceived()
    {
        UpdateVersionAndAuthData();
        if (FApp.HUD.PageWelcome.OnStage == false)
        {
            mWelcomeDialogShown = false;
        }

        mPunchCardFlowShown = false;
        FApp.IronSourceClaimingReward = false;
    }

    /// <summary>
    /// Maps the router result to a title and body and opens a dialog: a dismissable OK dialog when
    /// the client may still connect, otherwise a wait dialog. If no text was chosen, for an
    /// unlisted code or no custom message in the UI language, nothing opens.
    /// </summary>
    private void OnRouterMessage()
    { 
        RoutingResultCode resultCode = FApp.RouterManager.ResultCode;
        List<FRouterManager.CustomMessage> customMessages = FApp.RouterManager.Custom;
        bool canCantinue = FApp.RouterManager.CanConnect;

        String title = null;
        String body = null;

        switch (resultCode)
        {
            case RoutingResultCode.Custom:
            {
                String thisLang = FLoc.UILanguage;

                if(customMessages != null)
                {
                    for(int indx = 0; indx < customMessages.Count; ++indx)
                    {
                        FRouterManager.CustomMessage message = customMessages[indx];
                        // There is no break, so if several custom messages share the UI language
                        // the last one wins.
                        if(message.Lang == thisLang)
                        {
                            title = message.Title;
                            body = message.Body;
                        }
                    }
                }
            }
            break;

            // Error shows the same maintenance strings as Maintenance.
            case RoutingResultCode.Error:
            {
                title = FLoc.GetString("Router.Maintenance.Title");
                body = FLoc.GetString("Router.Maintenance.Body");
            }
            break;

            case RoutingResultCode.Maintenance:
            {
                title = FLoc.GetString("Router.Maintenance.Title");
                body = FLoc.GetString("Router.Maintenance.Body");
            }
            break;

            case RoutingResultCode.Upgrade:
            {
                // CanConnect picks the soft upgrade text, where the player may continue, or the
                // hard one.
                if (canCantinue)
                {
                    title = FLoc.GetString("Router.Upgrade.Soft.Title");
                    body = FLoc.GetString("Router.Upgrade.Soft.Body");
                }
                else
                {
                    title = FLoc.GetString("Router.Upgrade.Hard.Title");
                    body = FLoc.GetString("Router.Upgrade.Hard.Body");
                }
            }
            break;
        }

        if (title != null || body != null)
        {
            if (canCantinue)
            {
                // mRouterDialog stays set after this, which keeps CreateConnectingDialog from
                // opening over the notice.
                mRouterDialog = FApp.HUD.OpenOkDialog(title, body, null, null, null, TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
            }
            else
            {
                mRouterDialog = FApp.HUD.OpenWaitDialog(title, body, null, null, null, TransitionStyles.Fade, false, false, -1);
            }
        }
    }

    /// <summary>
    /// Each display setter forwards to the resource node and does nothing before the node exists.
    /// </summary>
    public void SetDisplayGold(int gold)
    {
        if (mResourceNode == null) return;
        mResourceNode.SetDisplayGold(gold);
    }

    public void SetDisplayGems(int gems)
    {
        if (mResourceNode == null) return;
        mResourceNode.SetDisplayGems(gems);
    }

    public void SetDisplayInks(int inks)
    {
        if (mResourceNode == null) return;
        mResourceNode.SetDisplayInks(inks);
    }

    /// <summary>
    /// Returns to no mode: SetNextMode transitions the current mode page out, and mLastEnteredMode
    /// is kept for a later restore.
    /// </summary>
    public void ClosePages()
    {
        SetNextMode(Modes.None, string.Empty);
    }

    /// <summary>
    /// Already in the store: switch the store's sub mode in place, only if it is not already on
    /// Gems. Otherwise enter the store with Gems as the sub mode so it opens there.
    /// </summary>
    public void GoToBuyGemsPage()
    {
        if (mMode == Modes.Store)
        {
            if (FApp.HUD.PageStore.IsInGems == false)
            {
                FApp.HUD.PageStore.SetMode("Gems", true);
            }
        }
        else
        {
            SetNextMode(Modes.Store, "Gems");
        }
    }

    /// <summary>
    /// Same pattern as GoToBuyGemsPage for the Gold sub mode.
    /// </summary>
    public void GoToBuyGoldPage()
    {
        if (mMode == Modes.Store)
        {
            if (FApp.HUD.PageStore.IsInGold == false)
            {
                FApp.HUD.PageStore.SetMode("Gold", true);
            }
        }
        else
        {
            SetNextMode(Modes.Store, "Gold");
        }
    }

    /// <summary>
    /// Same pattern as GoToBuyGemsPage for the Chests sub mode.
    /// </summary>
    public void GoToBuyChestPage()
    {
        if (mMode == Modes.Store)
        {
            if (FApp.HUD.PageStore.IsInChests == false)
            {
                FApp.HUD.PageStore.SetMode("Chests", true);
            }
        }
        else
        {
            SetNextMode(Modes.Store, "Chests");
        }
    }

    /// <summary>
    /// Parses the mode name; on failure both remembered values are left unchanged and false is
    /// returned, so a bad string cannot clear the restore target.
    /// </summary>
    public bool SetLastEnteredMode(string modeString, string subModeString)
    {
        Modes mode = Modes.Uninitialized;
        if (!FEnum.TryParse<FPageBlade.Modes>(modeString, ref mode))
        {
            return false;
        }

        mLastEnteredMode = mode;
        mLastEnteredSubMode = subModeString;
        return true;
    }
    
    /// <summary>
    /// Stores a dialog to show once when this page next completes its transition in; always returns
    /// true.
    /// </summary>
    public bool SetLastEnteredDialog(string dialogTitle, string dialogDetails)
    {
        LastEnteredModeDialogTitle = dialogTitle;
        LastEnteredModeDialogDetails = dialogDetails;
        return true;
    }

    /// <summary>
    /// Refreshes each spindle badge from its page's new-stuff count, and runs every frame through
    /// UpdateChat. Multiplayer keeps its previous count while the quest or store page is on stage,
    /// and the card entry reads the collection selector.
    /// </summary>
    public void SyncSpindleEntryNew()
    {
        for (int i = 0; i < mSpindleEntries.Count; ++i)
        {
            switch (mSpindleEntries[i].Mode)
            {
                case Modes.Multiplayer:
                    {
                        if (FApp.HUD.PageQuest.OnStage == false &&
                            FApp.HUD.PageStore.OnStage == false
                            )
                        {
                            mSpindleEntries[i].SetNewCount(FApp.HUD.PageMultiplayer.GetNewStuffCount());
                        }
                    }
                    break;

                case Modes.DailyQuests:
                    {
                        mSpindleEntries[i].SetNewCount(FApp.HUD.PageQuest.GetNewStuffCount());
                    }
                    break;

                case Modes.Solo:
                    {
                        mSpindleEntries[i].SetNewCount(FApp.HUD.PageSolo.GetNewStuffCount());
                    }
                    break;

                case Modes.Store:
                    {
                        mSpindleEntries[i].SetNewCount(FApp.HUD.PageStore.GetNewStuffCount());
                    }
                    break;

                case Modes.Social:
                    {
                        mSpindleEntries[i].SetNewCount(FApp.HUD.PageSocial.GetNewStuffCount());
                    }
                    break;

                case Modes.Cards:
                case Modes.CardCollection:
                    {
                        mSpindleEntries[i].SetNewCount(FApp.HUD.PageCollectionSelector.GetNewStuffCount());
                    }
                    break;
                default:
                    {
                        mSpindleEntries[i].SetNewCount(0);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Same mode: only the page's sub mode changes, with no page transition. Different mode: a full
    /// SetNextMode with the sub mode passed along. Modes with no page here change nothing.
    /// </summary>
    public void SetSubMode(Modes newMode, string subModeString)
    {
        if (mMode != newMode)
        {
            SetNextMode(newMode, subModeString);
            return;
        }
        FPageTabbed page = null;
        switch (mMode)
        {
            case Modes.Solo:
                {
                    page = FApp.HUD.PageSolo;
                }
                break;

            case Modes.DailyQuests:
                {
                    page = FApp.HUD.PageQuest;
                }
                break;

            case Modes.Multiplayer:
                {
                    page = FApp.HUD.PageMultiplayer;
                }
                break;

            case Modes.Social:
                {
                    page = FApp.HUD.PageSocial;
                }
                break;

            case Modes.Store:
                {
                    page = FApp.HUD.PageStore;
                }
                break;

            case Modes.PregameOptions:
                {
                    page = FApp.HUD.PagePregameOptions;
                }
                break;

            case Modes.Cards:
            case Modes.CardCollection:
                {
                    page = FApp.HUD.PageCollectionSelector;
                }
                break;
        }

        if (page != null)
        {
            page.SetMode(subModeString, false);
        }
    }

    /// <summary>
    /// Like GetCurrentPage, but for CardCollection it follows the collection selector's
    /// CollectionMode instead of OnStage; Cards, None and Uninitialized return null.
    /// </summary>
    public FUIPage GetCurrentModePage()
    {
        FUIPage page = null;
        switch (mMode)
        {
            case Modes.Solo:
                {
                    page = FApp.HUD.PageSolo;
                }
                break;

            case Modes.DailyQuests:
                {
                    page = FApp.HUD.PageQuest;
                }
                break;

            case Modes.Multiplayer:
                {
                    page = FApp.HUD.PageMultiplayer;
                }
                break;

            case Modes.Social:
                {
                    page = FApp.HUD.PageSocial;
                }
                break;

            case Modes.Store:
                {
                    page = FApp.HUD.PageStore;
                }
                break;

            case Modes.PregameOptions:
                {
                    page = FApp.HUD.PagePregameOptions;
                }
                break;

            case Modes.CardCollection:
                {
                    if (FApp.HUD.PageCollectionSelector.CollectionMode == FPageCollectionSelector.CollectionModes.Selector)
                    {
                        page = FApp.HUD.PageCollectionSelector;
                    }
                    else if (FApp.HUD.PageCollectionSelector.CollectionMode == FPageCollectionSelector.CollectionModes.DeckEditor)
                    {
                        page = FApp.HUD.PageDeckBuilder;
                    }
                    else if (FApp.HUD.PageCollectionSelector.CollectionMode == FPageCollectionSelector.CollectionModes.DeckEditorPicker)
                    {
                        page = FApp.HUD.PageDeckEditorPicker;
                    }
                    else if (FApp.HUD.PageCollectionSelector.CollectionMode == FPageCollectionSelector.CollectionModes.SpecificCollection)
                    {
                        page = FApp.HUD.PageCollection;
                    }
                }
                break;

        }

        return page;
    }

    /// <summary>
    /// Switches mMode and pushes the new page under this page; it does not transition the old page
    /// out, which is SetNextMode's job. Returns early for the same mode unless forced.
    /// </summary>
    public void SetMode(Modes newMode, bool force = false, string subModeString = "")
    {
        if (newMode == mMode && force == false)
        {
            return;
        }

        FUIPage.TransitionStyles styles = TransitionStyles.Bottom;
        // Direction comes from enum order: going to an earlier mode slides in from the top, going
        // to a later one from the bottom. Example: Store to Solo has mMode 8 > 4, so Top; Solo to
        // Store gives Bottom.
        if (mMode > newMode)
        {
            styles = TransitionStyles.Top;
        }
        mMode = newMode;
        if (newMode != Modes.Uninitialized && newMode != Modes.None)
        {
            mLastEnteredMode = newMode;
        }

        // All entries are enabled and only the new mode's entry is selected; UpdateConnection
        // disables them again on the next frame if offline.
        for (int i = 0; i < mSpindleEntries.Count; ++i)
        {
            mSpindleEntries[i].Enable(true);
            if (mSpindleEntries[i].Mode == mMode)
            {
                mSpindleEntries[i].Select(true);
            }
            else
            {
                mSpindleEntries[i].Select(false);
            }
        }
        SyncSpindleEntryNew();
        
        switch (mMode)
        {
            case Modes.None:
                {
                    SyncResourcesAndDebug();
                }
                break;

            // Each mode page gets an analytics visit event, the computed slide style and its sub
            // mode where it takes one, and is then pushed under this page. Multiplayer and Social
            // ignore subModeString.
            case Modes.Solo:
                {
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "VisitStoryTab");

                    FApp.HUD.PageSolo.TransitionInStyle = styles;
                    FApp.HUD.PageSolo.SetMode(subModeString, false);
                    FApp.HUD.PushPageUnder(FApp.HUD.PageSolo, this, true);
                   
                }
                break;

            case Modes.DailyQuests:
                {
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "VisitQuestTab");

                    FApp.HUD.PageQuest.TransitionInStyle = styles;
                    FApp.HUD.PageQuest.SetMode(subModeString, false);
                    FApp.HUD.PushPageUnder(FApp.HUD.PageQuest, this, true);
                }
                break;

            case Modes.Multiplayer:
                {
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "VisitPVPTab");

                    FApp.HUD.PageMultiplayer.TransitionInStyle = styles;
                    FApp.HUD.PushPageUnder(FApp.HUD.PageMultiplayer, this, true);
                }
                break;

            case Modes.Social:
                {
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "VisitSocialTab");

                    FApp.HUD.PageSocial.TransitionInStyle = styles;
                    FApp.HUD.PushPageUnder(FApp.HUD.PageSocial, this, true);
                }
                break;

            case Modes.Store:
                {
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "VisitStoreTab");

                    FApp.HUD.PageStore.TransitionInStyle = styles;
                    FApp.HUD.PageStore.SetMode(subModeString, false);
                    FApp.HUD.PushPageUnder(FApp.HUD.PageStore, this, true);
                }
                break;

            case Modes.PregameOptions:
                {
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "VisitOptionsTab");

                    FApp.HUD.PagePregameOptions.TransitionInStyle = styles;
                    FApp.HUD.PagePregameOptions.SetMode(subModeString, false);
                    FApp.HUD.PushPageUnder(FApp.HUD.PagePregameOptions, this, true);
                }
                break;

            case Modes.Cards:
            case Modes.CardCollection:
                {
                    AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "VisitCardCollectionTab");

                    // The collection pages are opened through the selector, which receives the
                    // slide style, the sub mode and this page.
                    FApp.HUD.PageCollectionSelector.OpenCollection(styles, subModeString, this);
                }
                break;
        }

        // Only Modes.None changes the pregame area; other modes leave the current one active.
        SetPregameArea(mMode);
    }

    protected void SetPregameArea(Modes mode)
    {
        switch (mode)
        {
            case Modes.None:
                SetPregameArea("MainMenu");
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Switches to and activates the named area when PregameArea is already set (the constructor
    /// sets it to MainMenu); otherwise every area is deactivated.
    /// </summary>
    public void SetPregameArea(string newPregameArea)
    {
        bool valid = true;

        if (valid && PregameArea != null)
        {
            PregameArea = newPregameArea;
            FPregameSceneManager.ActivateArea(PregameArea);
        }
        else
        {
            TurnOffPregameAreas();
        }
    }

    public void TurnOffPregameAreas()
    {
        FPregameSceneManager.DeactivateAll();
    }

    /// <summary>
    /// Ordered change: the same mode does nothing, and from None there is nothing to close, so
    /// SetMode runs alone. Otherwise TransitionOutCurrentMode must run before SetMode, because it
    /// switches on mMode, which SetMode overwrites.
    /// </summary>
    public void SetNextMode(Modes mode, string subModeString)
    {
        if (mMode == mode)
        {
            return;
        }

        if (mMode == Modes.None)
        {
            SetMode(mode, false, subModeString);
            return;
        }

        for (int i = 0; i < mSpindleEntries.Count; ++i)
        {
            if (mSpindleEntries[i].Mode == mMode)
            {
                mSpindleEntries[i].Select(true);
            }
            else
            {
                mSpindleEntries[i].Select(false);
            }
        }
        TransitionOutCurrentMode(mode);
        SetMode(mode, false, subModeString);
    }

    /// <summary>
    /// The outgoing direction mirrors SetMode: moving to a later mode sends the old page out the
    /// top while the new one enters from the bottom. Example: Multiplayer (2) to Store (8) goes out
    /// Top and in Bottom. None and Uninitialized have no page to close.
    /// </summary>
    protected void TransitionOutCurrentMode(FPageBlade.Modes newMode)
    {
        FUIPage.TransitionStyles styles = TransitionStyles.Bottom;
        if (mMode < newMode)
        {
            styles = TransitionStyles.Top;
        }
        switch (mMode)
        {
            case Modes.Solo:
                {
                    FApp.HUD.PageSolo.TransitionOutStyle = styles;
                    FApp.HUD.PageSolo.TransitionOut();
                }
                break;

            case Modes.DailyQuests:
                {
                    FApp.HUD.PageQuest.TransitionOutStyle = styles;
                    FApp.HUD.PageQuest.TransitionOut();
                }
                break;

            case Modes.Multiplayer:
                {
                    FApp.HUD.PageMultiplayer.TransitionOutStyle = styles;
                    FApp.HUD.PageMultiplayer.TransitionOut();
                }
                break;

            case Modes.Social:
                {
                    FApp.HUD.PageSocial.TransitionOutStyle = styles;
                    FApp.HUD.PageSocial.TransitionOut();
                }
                break;

            case Modes.Store:
                {
                    FApp.HUD.PageStore.TransitionOutStyle = styles;
                    FApp.HUD.PageStore.TransitionOut();
                }
                break;

            case Modes.PregameOptions:
                {
                    FApp.HUD.PagePregameOptions.TransitionOutStyle = styles;
                    FApp.HUD.PagePregameOptions.TransitionOut();
                }
                break;

            case Modes.Cards:
            case Modes.CardCollection:
                {
                    FApp.HUD.PageCollectionSelector.CloseCollection(styles);
                }
                break;
        }
    }

    /// <summary>
    /// True while any of the seven mode pages, quests included, is transitioning; unlike
    /// ArePagesInTransition it does not look at this page.
    /// </summary>
    protected bool DoingAnyPageTransitions()
    {
        if (FApp.HUD.PageSolo.IsTransitioning ||
            FApp.HUD.PageMultiplayer.IsTransitioning ||
            FApp.HUD.PageSocial.IsTransitioning ||
            FApp.HUD.PageDeckBuilder.IsTransitioning ||
            FApp.HUD.PageStore.IsTransitioning ||
            FApp.HUD.PagePregameOptions.IsTransitioning ||
            FApp.HUD.PageQuest.IsTransitioning)
        { return true; }
        return false;
    }

    /// <summary>
    /// A press on another mode is dropped while any mode page is transitioning or teaching (the
    /// teaching page is told). It is refused with a sound and dialog when another mode is locked,
    /// and otherwise plays the tab sound and switches. The one-shot spindle action then runs and is
    /// cleared, except when the press was dropped.
    /// </summary>
    protected void HandleSpindlePress(Modes mode)
    {
        if (mMode != mode)
        {
            if (DoingAnyPageTransitions())
            {
                return;
            }

            if (TeachInProgress(false))
            {
                TellCurrentPageToHandleFailedTeachClick();
                return;
            }

            if (LockMode != Modes.Uninitialized && mode != LockMode)
            {
                // The mode we are entering is locked, so play the error sound and inform the player
                FApp.SoundManager.PlaySoundSet("UIError");
                FApp.HUD.OpenOkDialog(FLoc.GetString("PageBlade.ModeLocked.Title"), FLoc.GetString("PageBlade.ModeLocked.Details"), null, null, null, TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
            }
            else
            {
                // The mode we are entering is not locked, so play the appropriate tab sound and go to the desired mode
                FApp.SoundManager.PlaySoundSet("UI.SelectTab." + mode.ToString());
                SetNextMode(mode, string.Empty);
            }
        }

        if (mSpindlePressAction != null)
        {
            mSpindlePressAction();
            mSpindlePressAction = null;
        }
    }

    /// <summary>
    /// Plays the options tab sound first; if the switch goes ahead, HandleSpindlePress also plays
    /// UI.SelectTab.PregameOptions.
    /// </summary>
    protected void HandleButtonOptions(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UI.SelectTab.Options");
        HandleSpindlePress(Modes.PregameOptions);
    }

    protected void HandleButtonBug(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FPluginRelay.ReportBug();
    }

    public void PromptQuitApp()
    {
        string title = FLoc.GetString("PageBlade.Quit.Title");
        string body = FLoc.GetString("PageBlade.Quit.Details");
        string button0Text = FLoc.GetString("YesButton");
        string button1Text = FLoc.GetString("NoButton");

        // Yes quits, and No has no handler, so it only closes the dialog; the Android back button
        // acts as button 1, the No button.
        FApp.HUD.OpenYesNoDialog(title, body, button0Text, DoQuitApp, button1Text, null, DoQuitApp, null, TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
    }

    /// <summary>
    /// With a MetaManager, queued commands are flushed first and the app quits in the flush
    /// callback; without one it quits at once.
    /// </summary>
    private void DoQuitApp()
    {
        if (FApp.MetaManager != null)
        {
            Action quitAction = delegate
            {
                Application.Quit();
            };

            FApp.MetaManager.FlushQueuedCommands(quitAction);
        }
        else
        {
            Application.Quit();
        }
    }

    /// <summary>
    /// Lists *.TangoRecord files from the savegame folder, newest first. The key is the file name
    /// without extension, and the detail line shows the creation time and the size in whole KB;
    /// integer division makes 5000 bytes show as 4KB.
    /// </summary>
    protected void HandleButtonRecordGames(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FPageStringPicker picker = FApp.HUD.StartStringPicker();
        picker.AddChoiceChangedEvent(SelectedRecordGame);
        picker.SetTitle(FLoc.GetString("Hub.ButtonRecordGame", true));
        picker.AddRandomChoice = false;
        picker.ClearChoices();

        FileInfo[] fi = FCoreUtil.GetFilesSortedByDateDescending(FApp.SavegamePath, "*.TangoRecord");
        if (fi != null)
        {
            foreach (FileInfo file in fi)
            {
                string buttonKey = Path.GetFileNameWithoutExtension(file.Name);
                string details = file.CreationTime.ToString("ddd dd-MMM-yyyy hh:mmtt") + " " + file.Length / 1024 + "KB";
                picker.AddChoice(buttonKey, buttonKey, details, null);
            }
        }

        FApp.HUD.FinishStringPicker(picker);
    }

    /// <summary>
    /// A null or empty choice means nothing was picked.
    /// </summary>
    protected void SelectedRecordGame(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        FApp.PlayRecordGame(name);
    }

    protected void HandleButtonConsole(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PageDebug.ToggleConsole();
    }

    public void OnAuthenticated(FTangoAuth auth)
    {
        UpdateVersionAndAuthData();
    }

    public void OnConnected(FTangoSession session)
    {
        UpdateVersionAndAuthData();
    }

    /// <summary>
    /// Local time in the system culture's short time pattern, refreshed every frame.
    /// </summary>
    public void UpdateTimeDisplay()
    {
        System.Globalization.CultureInfo culture = FLoc.SystemCulture;
        string timeDisplay = System.DateTime.Now.ToString(culture.DateTimeFormat.ShortTimePattern);
        mTimeDisplayLabel.Text = timeDisplay;
    }

    /// <summary>
    /// Throttled to one pass per 2 seconds of Time.time; calls in between return at once.
    /// </summary>
    public void UpdateVersionAndAuthData()
    {
        if (mNextVersionAuthUpdate > Time.time)
        {
            return;
        }
        mNextVersionAuthUpdate = Time.time + 2.0f;
    }

    /// <summary>
    /// Per-frame cooldown check: every quest whose refresh time has passed and that has not been
    /// reported is marked, and one CallUpdateQuests covers them all. SetSentCoolDownDone keeps the
    /// same quest from triggering a request every frame.
    /// </summary>
    protected void UpdateQuestCooldownTimers()
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        bool needsServerUpdate = false;
        for (int i = 0; i < FApp.PlayerMeta.Quests.Count; ++i)
        {
            FQuest quest = FApp.PlayerMeta.Quests[i];
            if (quest == null)
            {
                continue;
            }
            DateTime dtNow = System.DateTime.UtcNow.ToUniversalTime();

            if (quest.OnCooldown && quest.QuestRefreshTime <= dtNow && !quest.SentCoolDownDone)
            {
                needsServerUpdate = true;
                quest.SetSentCoolDownDone();
            }
        }

        if (needsServerUpdate)
        {
            FApp.MetaManager.CallUpdateQuests(null);
        }
    }

    /// <summary>
    /// Badges are resynced when either station list reports a change; because of ||,
    /// UpdateCraftingStations is skipped on a frame where UpdateFusionStations already returned
    /// true.
    /// </summary>
    protected void UpdateStations()
    {
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        if (FApp.PlayerMeta.UpdateFusionStations() ||
            FApp.PlayerMeta.UpdateCraftingStations())
        {
            SyncSpindleEntryNew();
        }
    }

    /// <summary>
    /// Badge resync on every frame.
    /// </summary>
    protected void UpdateChat()
    {
        SyncSpindleEntryNew();
    }

    /// <summary>
    /// Picks one status per frame in priority order: download error, bundle introspection, ongoing
    /// download, finished. During a download the phase is the solo page's selected map phase, or -1
    /// when the solo page is off stage; the label hides only when a real phase has reached 100
    /// percent.
    /// </summary>
    protected void UpdateBackgroundDL()
    {
        if (FAssetBundleManager.IsDownloadError)
        {
            if (!mBackgroundDL.HasParent)
            {
                mBackgroundDL.SetParent(this);
            }
            mBackgroundDL.SetText(FLoc.GetString("BackgroundDownload.Error"));
            mBackgroundDL.UseDots(false);
        }
        else if (FAssetBundleManager.IntrospectingBundles)
        {
            if (!mBackgroundDL.HasParent)
            {
                mBackgroundDL.SetParent(this);
            }

            mBackgroundDL.SetText(FLoc.GetString("BackgroundDownload.Introspecting"));
            mBackgroundDL.UseDots(true);
        }
        else if (FAssetBundleManager.IsFinishedDownloading == false)
        {
            int phase = FApp.HUD.PageSolo.SelectedMapDownloadPhase();
            if (FApp.HUD.PageSolo.OnStage == false)            
            {
                phase = -1;
            }

            // The percent is truncated: 0.999 gives 99 and keeps the label up; 1.0 gives 100 and,
            // for phase 0 or above, hides it. With phase -1 the label stays up even at 100.
            int percent = (int)(FAssetBundleManager.GetPhaseDownloadedPercent(phase) * 100f);
            if ((phase >= 0 && percent == 100) == false)
            {
                if (!mBackgroundDL.HasParent)
                {
                    mBackgroundDL.SetParent(this);
                }
                mBackgroundDL.SetText(FLoc.Format("BackgroundDownload.Ongoing", percent));
                mBackgroundDL.UseDots(false);
            }
            else
            {
                if (mBackgroundDL.HasParent)
                {
                    mBackgroundDL.Unparent();
                }
            }
        }
        else
        {
            if (mBackgroundDL.HasParent)
            {
                mBackgroundDL.Unparent();
            }
        }
    }

    /// <summary>
    /// Starts a reconnect and disables the button until UpdateConnection re-enables it on timeout,
    /// refusal or Online. It shows an 80x80 spinner centred on the button, parented to mDialog but
    /// docked relative to the button.
    /// </summary>
    protected void HandleButtonReconnect(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.MetaConnection.Connect(true);
        mButtonReconnect.Enable(false, false);

        if (mReconnectSpinner == null)
        {
            mReconnectSpinner = new FUISpinner(); 
        }

        if (mReconnectSpinner != null)
        {

            mReconnectSpinner.InitializeSpinner(); 
            mReconnectSpinner.SetParent(mDialog);

            mReconnectSpinner.DockInside(mButtonReconnect, InnerDock.Center, new Vector2(80, 80));
        }
    }

    /// <summary>
    /// Opens a wait dialog in place of the connecting dialog, with English fallbacks for a null
    /// title or body, both escaped for XML. It is stored in mConnectingDialog, so
    /// CloseConnectingDialog closes it later and CreateConnectingDialog will not open another
    /// meanwhile.
    /// </summary>
    public void ShowForcedOfflineMessage(string title, string body)
    {
        CloseConnectingDialog();

        string invalidNetworkingTitle = "Unable To Connect";
        if (title != null)
        {
            invalidNetworkingTitle = title;
        }

        string invalidNetworkingBody = "Please try again later.";
        if (body != null)
        {
            invalidNetworkingBody = body;
        }

        invalidNetworkingTitle = FCoreUtil.EscapeXML(invalidNetworkingTitle);
        invalidNetworkingBody = FCoreUtil.EscapeXML(invalidNetworkingBody);

        mConnectingDialog = FApp.HUD.OpenWaitDialog(invalidNetworkingTitle, invalidNetworkingBody, null, null, null);
        mConnectingDialogOpenedTime = FApp.UtcNow;
    }

    /// <summary>
    /// This either:
    /// 1. Happens almost immediately when our connection is terminated, in which case, we're going to show the indefinite waiting dialog
    /// 2. Or we didn't have a connection to begin with, in which case, it gets sent with an error result right away... but we now have no connection as a consequence
    /// CloseWaitDialog is called if it succeeds
    /// </summary>
    protected void OnConnectivityStatusChanged()
    {
        if (FApp.MetaManager == null)
        {
            return;
        }

        // Closes the dialog when the connection is usable or the session was invalidated, then
        // runs UpdateConnection at once instead of waiting for the next frame.
        if (FApp.MetaManager.IsAvailable || FApp.MetaConnection.ConnectionState == MetaConnectionState.SessionInvalidated)
        {
            CloseConnectingDialog();
            UpdateConnection();
        }
    }

    /// <summary> Not having the client be able to verify that the user was authenticated 
    /// (provisionally or otherwise, either locally or on the front door) would require UX 
    /// changes so fall back to timeouts as in OnConnectivityStatusChanged().
    /// This also may run into problems where they can't authenticate, and the user is
    /// waiting for them to do so in the case of Facebook.
    /// </summary>
    /// <param name="newState">New state.</param>
    protected void OnAuthenticationStatusChanged(AuthState newState)
    {
        // Only the Provisional state acts here; other states leave the dialog to the connectivity
        // handler and UpdateConnection.
        if (newState == AuthState.Provisional)
        {
            CloseConnectingDialog();
            CheckForcedFlows();
        }
    }

    // Here, we won't change the visual state, as we might need defer all this until we successfully connect
    protected override void OnCompleteTransitionIn(AbstractGoTween tween)
    {
        // Restores the remembered mode once the transition in finishes. A player past the FTUE
        // whose daily quest announce is still pending is sent to Multiplayer instead, with the
        // solo page reset to campaign select. The sub mode is cleared after use so it applies
        // once.
        base.OnCompleteTransitionIn(tween);

        //reopen last page at correct transition
        if (LastEnteredMode != Modes.None && LastEnteredMode != Modes.Uninitialized) 
        {
            if (FApp.PlayerMeta != null && FApp.PlayerMeta.FTUEDone &&
                FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DailyQuestAnnounce) == false)
            {
                mLastEnteredMode = FPageBlade.Modes.Multiplayer;
                mLastEnteredSubMode = string.Empty;
                FApp.HUD.PageSolo.ResetToCampaignSelect();
            }
            SetMode(LastEnteredMode, false, mLastEnteredSubMode);
            mLastEnteredSubMode = string.Empty;
        }
        else
        {
            // With no remembered mode, the vis and sim worlds are destroyed.
            FApp.DestroyVisWorld(true);
            FApp.DestroySimWorld();
        }

        // A remembered dialog is shown once and then cleared.
        if (!string.IsNullOrEmpty(LastEnteredModeDialogTitle) || !string.IsNullOrEmpty(LastEnteredModeDialogDetails))
        {
            FApp.HUD.OpenOkDialog(LastEnteredModeDialogTitle, LastEnteredModeDialogDetails, null, null, null, TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
            LastEnteredModeDialogTitle = string.Empty;
            LastEnteredModeDialogDetails = string.Empty;
        }

    }

    /// <summary>
    /// Show only one ConnectingDialog, and it is automatically closed in OnConnectivityStatusChanged().
    /// </summary>
    protected void CreateConnectingDialog(string title = null, string body = null)
    {
        // Declined while one is already open, while a game is starting or the game server is
        // creating or in a lobby, while a router notice is up, while authentication waits for the
        // user, or when the connection is permanently refused.
        if (mConnectingDialog != null)
        {
            return;
        }

        if (FApp.IsStartingGame ||
            FApp.ServerGameManager.CurrentState == GameServerState.Creating ||
            FApp.ServerGameManager.CurrentState == GameServerState.InLobby)
        {
            return;
        }

        if (mRouterDialog != null)
        {
            return;
        }

        if (FApp.AuthManager.State == AuthState.WaitingForUser)
        {
            return;
        }

        if (FApp.MetaConnection.IsPermanentlyRefused)
        {
            return;
        }

        // A null title or body falls back to the localized connecting strings.
        title = title ?? FLoc.GetString("GameServer.Connecting.Title");
        body = body ?? FLoc.GetString("GameServer.Connecting.Details");
        DateTime utcNow = FApp.UtcNow;
        mConnectingDialogOpenedTime = utcNow;
        TimeSpan timeSpan = utcNow - mConnectingDialogOpenedTime;
        double durationSeconds = Math.Max(0, timeSpan.TotalSeconds);
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientConnectingDialog(FApp.MetaManager, "CreateConnectingDialog",
            false, utcNow, mConnectingDialogOpenedTime, durationSeconds, title, body );

        // NOTE: we want to be able to close the dialog at any time without explicitly knowing about it, and smartly, so don't cache out the instance
        mConnectingDialog = FApp.HUD.OpenConnectingDialog(title, body);
    }

    /// <summary>
    /// Reads the dialog text before closing so it can go into the analytics event. The duration is
    /// clamped at zero, so a dialog opened 7.5 seconds ago reports 7.5, and the open time goes back
    /// to MinValue.
    /// </summary>
    protected void CloseConnectingDialog()
    {
        if (mConnectingDialog != null)
        {
            string title = mConnectingDialog.GetTitleText();
            string body = mConnectingDialog.GetBodyText();

            mConnectingDialog.Close();
            mConnectingDialog = null;
            DateTime utcNow = FApp.UtcNow;

            TimeSpan timeSpan = utcNow - mConnectingDialogOpenedTime;
            double durationSeconds = Math.Max(0, timeSpan.TotalSeconds);
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientConnectingDialog(FApp.MetaManager, "CloseConnectingDialog",
                true, utcNow, mConnectingDialogOpenedTime, durationSeconds, title, body);
            mConnectingDialogOpenedTime = DateTime.MinValue;
        }

    }

    // Yes, we're overwriting only if already open...
    public void UpdateConnectingDialogText(string title, string body)
    {
        if (mConnectingDialog == null)
        {
            return;
        }

        mConnectingDialog.SetTitleText(title);
        mConnectingDialog.SetBodyText(body);
    }

    /// <summary>
    /// Pushes the welcome page once, as tracked by mWelcomeDialogShown, unless forced. The
    /// completion handler is removed and then re-added only when launchIntoFirstMission is set, so
    /// at most one copy is registered.
    /// </summary>
    public void CreateWelcomeDialog(bool force, bool launchIntoFirstMission)
    {
        if (mWelcomeDialogShown && !force)
        {
            return;
        }
        mWelcomeDialogShown = true;
        FApp.HUD.PageWelcome.RemoveCompleteEvent(WelcomeDialogComplete);

        if (launchIntoFirstMission)
            FApp.HUD.PageWelcome.AddCompleteEvent(WelcomeDialogComplete);

        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "PushWelcomePage");
        FApp.HUD.PushPage(FApp.HUD.PageWelcome, true, false);
    }

    /// <summary>
    /// After the welcome page: remembers Solo/Story as the mode to return to, marks a game as
    /// starting (which also blocks CreateConnectingDialog) and shows the load screen unless the
    /// connection is embedded. It then sets the FTUE campaign and first map, and starts locally for
    /// an embedded connection or through the solo page's start path otherwise.
    /// </summary>
    protected void WelcomeDialogComplete()
    {
        bool wasAlreadyAssigned = false;

        mLastEnteredMode = Modes.Solo;
        mLastEnteredSubMode = "Story";
        FApp.IsStartingGame = true;
        if (!FApp.MetaConnection.IsEmbedded)
        {
            FApp.HUD.ShowLoadScreen(string.Empty, string.Empty);
        }

        FApp.HUD.PageSolo.HackStuffCampaignMode("FTUECampaign", "MapStoryFTUE001", "Normal");

        if (wasAlreadyAssigned || FApp.MetaConnection is FMetaConnectionEmbedded)
        {
            FApp.HUD.PageSolo.DoStartGameLocal();
        }
        else if (FApp.MetaConnection != null)
        {
            // SupportsHackMetaGameList chooses between the solo page's confirm path and its lobby
            // path.
            if (FApp.MetaConnection.SupportsHackMetaGameList)
            {
                FApp.HUD.PageSolo.HandleStartGameButtonConfirm(true);
            }
            else
            {
                FApp.HUD.PageSolo.HandleStartGameButtonSpitfireLobby(false);
            }
        }
    }

    /// <summary>
    /// Builds a spindle-style icon button with justified text and a tooltip docked on the left; the
    /// title and detail tooltip lines are added only for non-empty IDs.
    /// </summary>
    public FUIButton AllocateIconButton(string stringID, string background, string rolloverTitleID, string rolloverDetailsID,
        Action<FUIButton, FTouch> onRelease)
    {        
        FUIButton button = new FUIButton(Name + ".Button." + stringID);
        button.SetBackground(background);
        button.SetForegroundColor(FUI.Colors.SpindleText);
        if (!string.IsNullOrEmpty(stringID))
        {
            button.SetText(FLoc.GetString(stringID), "DefaultStyleStroke", 36);
            button.JustifyText(FNode.Sides.RIGHT, FNode.Sides.LEFT);
        }
        button.AddHandleRelease(onRelease);

        button.TooltipDock = OuterDock.Left;
        if (!string.IsNullOrEmpty(rolloverTitleID))
        {
            button.AddTooltipTextLine(rolloverTitleID, true, FUI.Colors.UITitle);
        }
        if (!string.IsNullOrEmpty(rolloverDetailsID))
        {
            button.AddTooltipTextLine(rolloverDetailsID, true, FColorNames.Get("UIBody"));
        }
        return button;
    }

    public void EnableSpindleButtons(bool enable)
    {
        foreach(FSpindleEntry spindle in mSpindleEntries)
        {
            spindle.Enable(enable);
        }
    }

    /// <summary>
    /// Target mode and optional dialogue key for the ForceToPage teaching module; CompleteTeaching
    /// clears mTeachText.
    /// </summary>
    protected Modes mForceToMode = Modes.None;
    protected string mTeachText;
    /// <summary>
    /// Teaches the player to press the spindle entry for mode. If already in that mode,
    /// completeAction runs immediately and no teaching starts.
    /// </summary>
    public void ForceToChangePage(Modes mode, Action completeAction = null, string teachtext = null)
    {
        if (mMode == mode)
        {
            if (completeAction != null)
            {
                completeAction();
            }
            return;
        }

        mForceToMode = mode;
        mTeachText = teachtext;
        BeginTeaching("ForceToPage", completeAction);
    }

    /// <summary>
    /// First entry for mode, or null; Cards and PregameOptions have no entry, which makes
    /// SetupChangeMode fall back to a direct switch.
    /// </summary>
    public FSpindleEntry GetSpindleEntry(Modes mode)
    {
        foreach(FSpindleEntry entry in mSpindleEntries)
        {
            if(entry.Mode == mode)
            {
                return entry;
            }
        }
        return null;
    }

    /// <summary>
    /// Change CheckForcedFlows()'s behavior to manage forced flows.
    /// </summary>
    protected void SetupFlowManager()
    {
        // Every flag local below is false, so each name only labels the argument it is passed as;
        // changing one changes every flow registered with it.
        mFlowManager = new FFlowManager();

        // announce state
        bool alwaysAvailable = false;
        bool hide = false;
        bool hidden = false;
        bool fired = false;
        bool session = false;
        bool daily = false;
        bool specialRequirements = false;


        // startup flows
        mFlowManager.AddStartupFlow(CheckNewsAnnounceFlow, alwaysAvailable);
        mFlowManager.AddStartupFlow(CheckCouncilCampaignReminder, false);
        // CheckShowDailyQuest is also reached from UpdateConnection on first entry, where
        // mDailyQuestsShown keeps it from opening the tab twice.
        mFlowManager.AddStartupFlow(CheckShowDailyQuest, daily);

        // normal flows
        mFlowManager.AddFlow(CheckWelcomeFlow, FlowProgress.None, specialRequirements, false);
        mFlowManager.AddFlow(CheckDailyChestAnnounce, FlowProgress.DailyChestAnnounce, daily, false);
        mFlowManager.IncrementPriorityLevel(() => { return FApp.PlayerMeta != null && FApp.PlayerMeta.FTUEDone;});
        // Seal conversion is registered here and also run directly by UpdateConnection; its own
        // mCurrentFlow check keeps the server request to one.
        mFlowManager.AddFlow(CheckSealConversionFlow, FlowProgress.SealConversion, session, true);
        mFlowManager.AddFlow(CheckSeasonRollOverFlow, FlowProgress.None, session, true);
        mFlowManager.AddFlow(CheckDailyChestAnnounce, FlowProgress.DailyChestAnnounce, daily, false);       // yes, check it again, after the seal conversion.
        mFlowManager.AddFlow(CheckCardReplaceFlow, FlowProgress.CardReplace, specialRequirements, true);
        mFlowManager.AddFlow(CheckDeckEditReminder, FlowProgress.DeckEditReminder, specialRequirements, true);
        mFlowManager.AddFlow(CheckDuelChestAnnounceFlow, FlowProgress.DuelChestAnnounce, daily, false);
        mFlowManager.AddFlow(CheckDailyQuestAnnounceFlow, FlowProgress.DailyQuestAnnounce, daily, true);
        mFlowManager.AddFlow(CheckDailyQuestRedemptionFlow, FlowProgress.DailyQuestRedemption, daily, true);
        mFlowManager.AddFlow(CheckTeachingQuestRedemptionFlow, FlowProgress.TeachingQuestRedemption, daily, true);
        mFlowManager.AddFlow(CheckCraftingAnnounceFlow, FlowProgress.CraftingAnnounce, hidden, false);
        mFlowManager.AddFlow(CheckStoreAnnounceFlow, FlowProgress.StoreAnnounceOne, hide, false);
        mFlowManager.AddFlow(CheckStoreAnnounceFlow1, FlowProgress.StoreAnnounceOption2, hide, false);
        mFlowManager.AddFlow(CheckSecondStoreAnnounceFlow, FlowProgress.SecondStoreAnnounceOne, hide, false);
        mFlowManager.AddFlow(CheckSecondStoreAnnounceFlow1, FlowProgress.SecondStoreAnnounceOption2, hide, false);
        mFlowManager.AddFlow(CheckFirstPackOpenAnnounce, FlowProgress.OpenFirstPack, hide, false);
        mFlowManager.AddFlow(CheckDarkElvesAnnounceFlow, FlowProgress.DarkElvesAnnounceFlow, alwaysAvailable, true);
        mFlowManager.AddFlow(CheckWardenAnnounceFlow, FlowProgress.WardenAnnounceFlow, alwaysAvailable, true);
        mFlowManager.AddFlow(CheckRatingFlow, FlowProgress.Rating, hide, false);
        mFlowManager.AddFlow(CheckChampionRankAnnounce, FlowProgress.None, fired, false);
        mFlowManager.AddFlow(CheckIfDetentionCampaignPurchased, FlowProgress.PreviousDetentionCampaign, false, false);
        mFlowManager.AddFlow(CheckGemPassRepurchaseFlow, FlowProgress.None, false, false);
        mFlowManager.AddFlow(CheckRewardCardFlow, FlowProgress.RewardCardFlow, hide, true);
        
        // onetime campaign announce
        mFlowManager.AddFlow(CheckCouncilCampaignAnnounce, FlowProgress.CouncilCampaignAnnounce, alwaysAvailable, true);
        // Rewards flow, for individual map.
        mFlowManager.AddFlow(CheckCouncilCampaignAnnounce1, FlowProgress.CouncilCampaignOption2, alwaysAvailable, true);
        mFlowManager.AddFlow(CheckDuelAnnounceFlow, FlowProgress.DuelAnnounce, alwaysAvailable, true);
        mFlowManager.AddFlow(CheckChallengesAnnounceFlow, FlowProgress.ChallengeAnnounce, alwaysAvailable, true);
    }

    /// <summary>
    /// Forced-flow tick, called from UpdateConnection and on provisional authentication. A tracked
    /// flow blocks everything until player meta reports it complete, then it is cleared; the
    /// manager is updated only while this page is the top page and AllowForcedFlows is true.
    /// </summary>
    protected void CheckForcedFlows()
    {
        // Check for populated player meta and ForcedFlows flag first
        if (FApp.PlayerMeta != null && mCurrentFlow != FlowProgress.None)
        {
            // If we're still in a forced flow, we can't continue on...
            if (FApp.PlayerMeta.IsFlowProgressComplete(mCurrentFlow) == false)
            {
                return;
            }

            // The last flow we were in is completed, so clear the flow state and see if we have any more forced flows to do
            mCurrentFlow = FlowProgress.None;
        }

        // initial check
        if (FApp.HUD.TopPage != this || AllowForcedFlows == false)
        {
            return;
        }

        mFlowManager.Update();
    }

    /// <summary>
    /// Console entry point that starts a flow by name with force=true, skipping most eligibility
    /// checks. The input is lowercased and tested as a substring of each key in order, so
    /// "announce" starts the council campaign announce, while "councilcampaignannounce1" must be
    /// typed in full. Unknown input prints the help text.
    /// </summary>
    public void StartFlow(string flowName)
    {
        FFlowDesc.FlowFuncReturnValue retValue = FFlowDesc.FlowFuncReturnValue.FF_Fail;
        flowName = flowName.ToLower();
        if ("welcome".Contains(flowName))
        {
            retValue = CheckWelcomeFlow_Internal(1);
        }
        else if ("councilcampaignannounce".Contains(flowName))
        {
            retValue = CheckCouncilCampaignAnnounce_Internal(true);
        }
        else if ("councilcampaignannounce1".Contains(flowName))
        {
            retValue = CheckCouncilCampaignAnnounce1_Internal(true);
        }
        else if ("gamemodeannounce".Contains(flowName))
        {
            retValue = CheckGameModeAnnounce_Internal(true);
        }
        else if ("cardreplace".Contains(flowName))
        {
            // The forced card replace needs its teach resource, so a candidate card is looked up
            // first.
            CheckForCardToReplace();
            retValue = CheckCardReplaceFlow_Internal(true);
        }
        else if ("craftingannounce".Contains(flowName))
        {
            retValue = CheckCraftingAnnounceFlow_Internal(true);
        }
        else if ("storeannounce".Contains(flowName))
        {
            retValue = CheckStoreAnnounceFlow_Internal(true);
        }
        else if ("darkelvesannounce".Contains(flowName))
        {
            retValue = CheckDarkElvesAnnounceFlow_Internal(true);
        }
        else if ("wardenannounce".Contains(flowName))
        {
            retValue = CheckWardenAnnounceFlow_Internal(true);
        }
        else if ("rating".Contains(flowName))
        {
            retValue = CheckRatingFlow_Internal(true);
        }
        else if ("dailychestannounce".Contains(flowName))
        {
            retValue = CheckDailyChestAnnounce_Internal(true);
        }
        else if ("packopenannounce".Contains(flowName))
        {
            retValue = CheckFirstPackOpenAnnounce_Internal(true);
        }
        else if ("duelchestannounce".Contains(flowName))
        {
            retValue = CheckDuelChestAnnounceFlow_Internal(true);
        }
        else if ("dailyquestannounce".Contains(flowName))
        {
            retValue = CheckDailyQuestAnnounceFlow_Internal(true);
        }
        else if ("dailyquestredemption".Contains(flowName))
        {
            retValue = CheckDailyQuestRedemptionFlow_Internal(true);
        }
        else if ("councilcampaignreminder".Contains(flowName))
        {
            retValue = CheckCouncilCampaignReminder_Internal(true);
        }
        else if ("deckeditreminder".Contains(flowName))
        {
            retValue = CheckDeckEditReminder_Internal(true);
        }
        else if ("rewardcardflow".Contains(flowName))
        {
            retValue = CheckRewardCardFlow_Internal(true);
        }
        else if ("championrankannounce".Contains(flowName))
        {
            retValue = CheckChampionRankAnnounce_Internal(true);
        }
        else if ("secondstoreannounce".Contains(flowName))
        {
            retValue = CheckSecondStoreAnnounceFlow_Internal(true);
        }
        else if ("teachingquestredemption".Contains(flowName))
        {
            retValue = CheckTeachingQuestRedemptionFlow_Internal(true);
        }
        else if ("duelannounce".Contains(flowName))
        {
            retValue = CheckDuelAnnounceFlow_Internal(true);
        }
        else if ("challengesannounce".Contains(flowName))
        {
            retValue = CheckChallengesAnnounceFlow_Internal(true);
        }
        else if("videoadannounce".Contains(flowName))
        {
            retValue = CheckVideoAdAnnounceFlow_Internal(true);
        }       
        else
        {
            FConsoleCore.Error("unable to start flow:   substrings are ok, check FPageBlade:StartFlow, you may need to add support there");
            FConsoleCore.Output(" available flows: welcome, councilcampaignannounce, teachingquestredemption, duelannounce, challengesannounce, gamemodeannounce, cardreplace, craftingannounce, duelchestannounce, storeannounce, darkelvesannounce, wardenannounce, rating, dailychestannounce, packopenannounce, dailyquestannounce, dailyquestredemption, councilcampaignreminder, deckeditreminder, secondstoreannounce");
            return;
        }

        FConsoleCore.Output("Trying to start flow. result = " + retValue);
    }

    /// <summary>
    /// Picks a card for the card replace flow, once: with the first sim deck as reference, the
    /// first owned Legendary card of Faction000 that this deck lacks, in dictionary order. Nothing
    /// is stored if there is no deck or no such card.
    /// </summary>
    public void CheckForCardToReplace()
    {
        if (FPageShell.HasTeachResource("CardReplaceFlow.CardDBID") == false)
        {
            // Find our best card
            FSimDeck bestDeck = null;
            if(FApp.PlayerMeta.SimDecks != null && FApp.PlayerMeta.SimDecks.Decks != null && FApp.PlayerMeta.SimDecks.Decks.Count > 0)
            {
                bestDeck = FApp.PlayerMeta.SimDecks.Decks[0];
            }
            
            FSimProtoCard bestCard = null;
            FSimProtoCardRarity bestRarity = FSimProtoCardManager.GetCardRarity("Legendary");
            FSimFaction bestFaction = FSimFactionManager.GetFaction("Faction000");
            foreach (KeyValuePair<string, int> cardPair in FApp.PlayerMeta.Cards)
            {
                FSimProtoCard card = FSimProtoCardManager.GetProtoCard(cardPair.Key);
                if (card != null)
                {
                    FSimFaction faction = FSimFactionManager.GetFactionByDBID(card.FactionID);
                    FSimProtoCardRarity rarity = FSimProtoCardManager.GetCardRarity(card.Rarity);
                    if (rarity == bestRarity && faction == bestFaction && bestDeck != null && bestDeck.GetCardCount(card.Name) == 0)
                    {
                        bestCard = card;
                        break;
                    }
                }
            }

            if (bestCard != null)
            {
                FPageShell.AddTeachResource("CardReplaceFlow.CardDBID", bestCard.DBID);
            }
        }
    }

    /// <summary>
    /// Abandons the current teaching through the base class's failure handling.
    /// </summary>
    public void ExitFlow()
    {
        HandleFailedTeaching();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckWelcomeFlow()
    {
        return CheckWelcomeFlow_Internal(0);
    }

    /// <summary>
    /// force 0 respects eligibility and 1 forces the welcome branch. New players either go straight
    /// into the first FTUE mission, if they already have a username, or get the welcome page queued
    /// for HandleUpdate. Otherwise the FTUE0to1 bit is repaired if needed and, if no mode was ever
    /// entered, Solo/Story opens when mostRecentlyCompleteMission is below privateMissionsFinished.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckWelcomeFlow_Internal(int force = 0)
    {
        bool playerMetaPopulated = FApp.PlayerMeta != null;
        if (force == 0)
        {
            bool performNewPlayerFlow = true;
            if (performNewPlayerFlow == false || (playerMetaPopulated && FApp.PlayerMeta.FTUEDone))
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        int privateMissionsFinished = 0;
        // -1 stands for no FTUE mission finished, and is also used when player meta is missing.
        int mostRecentlyCompleteMission = playerMetaPopulated ? FApp.GetLastFTUEFinished(out privateMissionsFinished) : -1;
        bool FTU0to1Complete = false;
        if (playerMetaPopulated)
        {
            FTU0to1Complete = FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.FTUE0to1);
        }

        if (force == 1 || (mostRecentlyCompleteMission < 0 && !mWelcomeDialogShown && false == FTU0to1Complete))
        {
            bool analyticsRecorded = true;
            // A player with a username gets FTUE0to1 completed and the first mission started.
            // Otherwise HandleUpdate shows the welcome page, and mCurrentFlow holds other flows
            // until FTUE0to1 completes.
            if (playerMetaPopulated && !String.IsNullOrEmpty(FApp.PlayerMeta.UserName))
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.FTUE0to1);
                WelcomeDialogComplete();
                analyticsRecorded = false;
            }
            else
            {
                mNeedToShowWelcomeDialog = true;
                mCurrentFlow = FlowProgress.FTUE0to1;
                analyticsRecorded = true;
            }

            // FillData gets true when the welcome page was queued and false when the player went
            // straight to the mission.
            RobotAnalyticsClient analyticsClient = FApp.AnalyticsClient;
            if (analyticsClient != null)
            {
                AnalyticsFactTangoClientWelcomeFlowInfo analytics = new AnalyticsFactTangoClientWelcomeFlowInfo();
                if ((analytics != null) && analytics.FillData(analyticsRecorded))
                {
                    analyticsClient.EnqueueEvent(analytics);
                }
            }

            return FFlowDesc.FlowFuncReturnValue.FF_Success;
        }

        // Repairs progress for a player who finished an FTUE mission without the FTUE0to1 bit.
        if (mostRecentlyCompleteMission >= 0 && playerMetaPopulated && !FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.FTUE0to1))
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.FTUE0to1);
        }

        // If we're coming here from quit/start and the bit wasn't properly set for some reason...
        if (mMode == Modes.None)
        {
            if (mLastEnteredMode == Modes.None || mLastEnteredMode == Modes.Uninitialized)
            {
                // Example: mostRecentlyCompleteMission 0 and privateMissionsFinished 2 opens
                // Solo/Story and tracks FTUE1; equal values fall through to FF_Fail.
                if (mostRecentlyCompleteMission < privateMissionsFinished)
                {
                    SetSubMode(Modes.Solo, "Story");
                    mCurrentFlow = FlowProgress.FTUE1;
                    return FFlowDesc.FlowFuncReturnValue.FF_Success;
                }
            }
        }
        return FFlowDesc.FlowFuncReturnValue.FF_Fail;
    }

    /// <summary>
    /// Shows the news page at most once until FNewsManager.mShowedNews is cleared; the flag is set
    /// before the push.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckNewsAnnounceFlow()
    {
        if (FApp.PlayerMeta == null || !FNewsManager.mHasNews || FNewsManager.mShowedNews)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTeachFlow(FApp.MetaManager, "TeachFlowEvent", "NewAnnounce", TangoMeta.eTeachFlowState.FLOW_STATUS_FINISHED, (int)TangoMeta.eTeachFlowSatisfied.FLOW_SATISFIED_YES, (int)TangoMeta.eTeachFlowCompleted.FLOW_COMPLETED_YES);
        FNewsManager.mShowedNews = true;
        FApp.HUD.PushPage(FApp.HUD.PageNews, true, false);
        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    /// <summary>
    /// Pushes the season rollover page and tracks SeasonTopLegendsRollOver, so CheckForcedFlows
    /// holds other flows until that progress is complete.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckSeasonRollOverFlow()
    {
        if (!FSeasonManager.mHasRollOver || FSeasonManager.mShowedRollOver)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        FApp.HUD.PushPage(FApp.HUD.PageSeasonRollOver, true, false);
        mCurrentFlow = FlowProgress.SeasonTopLegendsRollOver;
        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    /// <summary>
    /// Moves an FTUE player from the first to the second mission, only when FTUE1to2 is not done
    /// and the last finished FTUE mission is 0. A player who already finished a Council level just
    /// gets FTUE1to2 marked and no flow.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckFTUE1toFTUE2()
    {
        if (FApp.PlayerMeta == null)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        if(FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.FTUE1to2))
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        // If we are not at the mission we are on, this flow doesn't make sense...
        int noPrivateCampaignCompleteCount = 0;
        int mostRecentlyCompleteMission = FApp.GetLastFTUEFinished(out noPrivateCampaignCompleteCount);
        if(mostRecentlyCompleteMission != 0)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        // If we have already played the Council Campaign, this flow doesn't make sense...
        int ignorePrivateLevelsFinished = 0;
        int LevelsFinished = FApp.GetLastLevelFinished("CouncilCampaign", out ignorePrivateLevelsFinished);
        if(LevelsFinished > 0)
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.FTUE1to2);
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        // Marks a game as starting, sets the second FTUE map on the solo page and clears the
        // campaign new-thing before starting.
        FApp.IsStartingGame = true;
        if (!FApp.MetaConnection.IsEmbedded)
        {
            FApp.HUD.ShowLoadScreen(string.Empty, string.Empty);
        }

        FApp.HUD.PageSolo.HackStuffCampaignMode("FTUECampaign", "MapStoryFTUE002", "Normal");
        FApp.MetaManager.CallNewThingsClear(new FNewThing(NewThingCategory.Campaign, 1));
        FApp.HUD.PageSolo.PickLatestUnlockCampaignLevel();
        SetSubMode(Modes.Solo, "Campaign");

        CouncilFTUE1toFTUE2Complete_Yes();

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckCouncilCampaignReminder()
    {
        return CheckCouncilCampaignReminder_Internal();
    }

    /// <summary>
    /// Needs player meta and finished downloads even when forced. Unforced, it needs the quest with
    /// DBID 34 to exist, be incomplete and off cooldown, and fires 40 hours after that quest was
    /// created unless the reminder is already complete.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckCouncilCampaignReminder_Internal(bool force = false)
    {
        if (force == false)
        {
            if(FApp.PlayerMeta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
        }

        // If no PlayerMeta, this flow doesn't make any sense, share this check by all logic here
        if (FApp.PlayerMeta == null)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        // If asset bundle is not accessible, we can't get started yet.
        if (!FAssetBundleManager.IsFinishedDownloading)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        FQuest CouncilCampaignQuest = null;
        for (int i = 0; i < FApp.PlayerMeta.Quests.Count; ++i)
        {
            if (FApp.PlayerMeta.Quests[i].Quest.DBID == 34)
            {
                CouncilCampaignQuest = FApp.PlayerMeta.Quests[i];
                break;
            }
        }

        if (force == false)
        {
            // If 'Complete Council Campaign Quest' exists but not complete yet, this flow doesn't make any sense
            // If 'Complete Council Campaign Quest' does not exist, this flow doesn't make any sense
            if (CouncilCampaignQuest == null || CouncilCampaignQuest.Complete || CouncilCampaignQuest.OnCooldown)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        // QuestCreatedOnUTC is the instance when user admit accept. Trigger flow after 40h.
        if (force || (CouncilCampaignQuest.QuestCreatedOnUTC.AddHours(40) < DateTime.UtcNow && !FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.CouncilCampaignReminder)))
        {
            mCurrentFlow = FlowProgress.CouncilCampaignReminder;
            AllowForcedFlows = false;
            BeginTeaching("CouncilCampaignReminder", null);
            return FFlowDesc.FlowFuncReturnValue.FF_Success;
        }
        return FFlowDesc.FlowFuncReturnValue.FF_Fail;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckDailyChestAnnounce()
    {
        return CheckDailyChestAnnounce_Internal();
    }

    /// <summary>
    /// Unforced gates: not done, multiplayer tab available, no pending restart, and for a player
    /// past the FTUE, level 3 or above (level 2 fails). Always needed: the punch card button on
    /// stage, no redeemable gem pass, and at least one punch card chest active now.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckDailyChestAnnounce_Internal(bool force = false)
    {
        if (force == false)
        {
            if (FApp.PlayerMeta == null)
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DailyChestAnnounce))
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            if (!FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.MultiplayerTab))
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // Show only once the player has completed training and reached level 3.
            if (FApp.PlayerMeta != null && FApp.PlayerMeta.FTUEDone && FApp.PlayerMeta.PlayerLevel < 3)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.ServerGameManager.RestartRequested)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        if (FApp.HUD.PageMultiplayer.PunchCardButton == null || FApp.HUD.PageMultiplayer.PunchCardButton.OnStage == false)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        if (FApp.PlayerMeta.CanRedeemGemPass())   //gem pass is more important then a daily chest
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        bool isCardGameActive = false;

        // Stops at the first active chest; the match counts it reports are discarded.
        for (int i = 0; i < FMeta.RewardChestManager.PunchCardChests.Count; ++i)
        {
            int ignoreSetMatchesD = 0;
            int ignoreSetMatchesK = 0;
            bool isActive = FMeta.RewardChestManager.PunchCardChests[i].DeterminePunchStatus(FApp.UtcNow, FApp.PlayerMeta, out ignoreSetMatchesD, out ignoreSetMatchesK);
            if (isActive)
            {
                mPunchCardFlowShown = true;
                isCardGameActive = true;
                break;
            }
        }

        if (isCardGameActive == false)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        // Progress is not marked here; the teach flow's last step calls ResetFlows.
        AllowForcedFlows = false;
        mCurrentFlow = FlowProgress.DailyChestAnnounce;
        BeginTeaching("DailyChestTeachFlow", null);

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    /// <summary>
    /// Switches to Multiplayer at once, hands teaching to the multiplayer page, and waits with a -1
    /// delay until that page calls NextTeachStep.
    /// </summary>
    protected void SetupDailyChestTeachFlow()
    {
        SetNextMode(Modes.Multiplayer, String.Empty);

        FApp.HUD.PageMultiplayer.BeginTeaching("DailyChestTeachFlow", NextTeachStep);

        // add a delay that completes when the multiplayer page finishes its teaching
        AddTeachDelay(-1.0f, false);

        /*
         * Finalize
         */

        // by finalizing, we have set the value so we can't repeat this announce. Clear our allowForceFlow flag so we can go back to normal flow when we reconnect later
        AddTeachMethodCall(() =>
        {
            ResetFlows();
        });
    }

    protected FFlowDesc.FlowFuncReturnValue CheckFirstPackOpenAnnounce()
    {
        return CheckFirstPackOpenAnnounce_Internal();
    }

    /// <summary>
    /// Unforced, a completed flow is removed from the manager; even when forced it fails unless the
    /// player has a pack that is not auto-opened.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckFirstPackOpenAnnounce_Internal(bool force = false)
    {
        if (FApp.PlayerMeta == null)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        if (!force && FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.OpenFirstPack))
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        // We need at least one pack that has to be opened by hand
        if (FApp.PlayerMeta.Packs.Count(x => x.GetProtoPack().AutoOpen == false) == 0)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        mCurrentFlow = FlowProgress.OpenFirstPack;
        BeginTeaching("OpenFirstPack", null);
        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    /// <summary>
    /// The message switches to the _Alt string when the newest pack's DBID is 66. The hand-off to
    /// the multiplayer page has no completion callback and no delay follows it, so this page's
    /// steps end with that call.
    /// </summary>
    protected void SetupFirstPackOpenFlow()
    {
        // if we are not on the multiplayer page, change modes.
        if (mMode != Modes.Multiplayer)
        {
            string message = FLoc.GetString("FlowProgress.OpenFirstPack.Teach000.Details");

            FPlayerPack firstPack = FApp.PlayerMeta.Packs.LastOrDefault();
            if (firstPack != null)
            {
                if (firstPack.DBID == 66u)
                {
                    message = FLoc.GetString("FlowProgress.OpenFirstPack.Teach000.Details_Alt");
                }
            }
            SetupChangeMode(Modes.Multiplayer, message, string.Empty);
        }

        AddTeachMethodCall(() =>
        {
            FApp.HUD.PageMultiplayer.BeginTeaching("FirstPackOpen", null);
        });
    }

    protected FFlowDesc.FlowFuncReturnValue CheckCouncilCampaignAnnounce1()
    {
        return CheckCouncilCampaignAnnounce1_Internal();
    }

    /// <summary>
    /// Unforced, it needs the first council announce and the daily quest announce done, this one
    /// not done, FTUE mission 2 reached and exactly one Council level finished; 0 levels fails, and
    /// 2 or more marks it done and fails. Progress is marked before teaching starts.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckCouncilCampaignAnnounce1_Internal(bool force = false)
    {
        if (!force)
        {
            if (FApp.PlayerMeta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // Then make sure we've skipped our onetime announce 
            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.CouncilCampaignAnnounce) == false)
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // We want to wait until the daily quests have been announced before we pop this dialog... 
            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DailyQuestAnnounce) == false)
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.CouncilCampaignOption2))
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            int ignorePrivate = 0;
            int mostRecentlyCompleteMission = FApp.GetLastFTUEFinished(out ignorePrivate);
            if (mostRecentlyCompleteMission < 2)
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            int ignorePrivate1 = 0;
            int levelsFinished = FApp.GetLastLevelFinished("CouncilCampaign", out ignorePrivate1);

            if (levelsFinished < 1)
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            if (levelsFinished >= 2)
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CouncilCampaignOption2);
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CouncilCampaignOption2);
        mCurrentFlow = FlowProgress.CouncilCampaignOption2;
        AllowForcedFlows = false;
        BeginTeaching("CouncilCampaignAnnounce1", null);

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckCouncilCampaignAnnounce()
    {
        return CheckCouncilCampaignAnnounce_Internal();
    }

    /// <summary>
    /// Unforced, it needs the daily quest announce done, FTUE mission 2 reached and no Council
    /// level played (else it is marked done and skipped). Even when forced, the quest with DBID 34
    /// must be active. Progress is marked by the setup's last step or by TeachNavigateToCampaign.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckCouncilCampaignAnnounce_Internal(bool force = false)
    {
        if (!force)
        {
            if (FApp.PlayerMeta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // Make sure we haven't been here
            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.CouncilCampaignAnnounce))
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // We want to wait until the daily quests have been announced before we pop this dialog... 
            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DailyQuestAnnounce) == false)
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // We need to have finished the training missions
            int ignore_private = 0;
            int mostRecentlyCompleteMission = FApp.GetLastFTUEFinished(out ignore_private);
            if (mostRecentlyCompleteMission < 2)
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            //We shouldn't have done this if the player already has played Council campaign.
            int ignorePrivateLevelsFinished = 0;
            int LevelsFinished = FApp.GetLastLevelFinished("CouncilCampaign", out ignorePrivateLevelsFinished);
            if (LevelsFinished > 0)
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CouncilCampaignAnnounce);
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }
        
        // If no 'Complete Council Campaign' in Active Quests, this flow doesn't make any sense.
        bool IsCouncilQuestFound = false;
        foreach (FQuest questItem in FApp.PlayerMeta.Quests)
        {
            if(questItem != null &&
                questItem.Quest != null &&
                questItem.Quest.DBID == 34)
            {
                IsCouncilQuestFound = true;
                break;
            }
        }

        if(IsCouncilQuestFound == false)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        // Mark flow progress
        mCurrentFlow = FlowProgress.CouncilCampaignAnnounce;
        AllowForcedFlows = false;
        BeginTeaching("CouncilCampaignAnnounce", null);

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    /// <summary>
    /// Marks FTUE1to2, then plays the second FTUE map if its assets can start, otherwise only asks
    /// the solo page to lay out.
    /// </summary>
    protected void CouncilFTUE1toFTUE2Complete_Yes()
    {
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.FTUE1to2);
        if (FAssetBundleManager.CanStartMap("MapStoryFTUE002"))
        {
            FApp.HUD.PageSolo.HandlePlayEvent();
        }
        else
        {
            FApp.HUD.PageSolo.HackStuffTriggerLayout();
        }
    }

    /// <summary>
    /// Retcon dialog button: marks PreviousDetentionCampaign complete and clears a new-thing entry.
    /// </summary>
    protected void PreviousDetentionPurchaseDialogComplete_Yes()
    {
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.PreviousDetentionCampaign);
        FApp.MetaManager.CallNewThingsClear(new FNewThing(NewThingCategory.Dev, 62));
    }
    
    protected FFlowDesc.FlowFuncReturnValue CheckGameModeAnnounce()
    {
        return CheckGameModeAnnounce_Internal();
    }

    /// <summary>
    /// Unforced gates: not done, level 2 or more, and not the case where FTUE005 has been won while
    /// the last campaign level set played is another one. Pushes the game mode picker and tracks
    /// GameModeAnnounce.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckGameModeAnnounce_Internal(bool force = false)
    {
        if (!force)
        {
            if (FApp.PlayerMeta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.GameModeAnnounce))
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            if (FApp.PlayerMeta.PlayerLevel < 2)
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            if (FApp.PlayerData.LastCampaignLevelSetName != "MapStoryFTUE005" &&
                FApp.MetaManager.GetStatsManager().PlayerStatsReadable.GamesWon.ContainsKey("MapStoryFTUE005"))
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
        }

        FApp.HUD.PushPage(FApp.HUD.PageGameModePicker, true, false);
        mCurrentFlow = FlowProgress.GameModeAnnounce;
        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    /// <summary>
    /// From Solo, the solo page first teaches ForceToChallenges and calls GameModeAnnounceComplete2
    /// when done; from any other mode it completes at once.
    /// </summary>
    public void GameModeAnnounceComplete1()
    {
        if (mMode == Modes.Solo)
        {
            FApp.HUD.PageSolo.BeginTeaching("ForceToChallenges", GameModeAnnounceComplete2);
            return;
        }

        GameModeAnnounceComplete2();
    }

    public void GameModeAnnounceComplete2()
    {
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.GameModeAnnounce);
        mCurrentFlow = FlowProgress.None;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckRatingFlow()
    {
        return CheckRatingFlow_Internal();
    }

    /// <summary>
    /// Rating prompt from level 4 up, asked once: a completed flow or an earlier ask removes it.
    /// The asked flag is saved with RealSave before the page is pushed, so the prompt is not
    /// repeated even if the app stops while it is up.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckRatingFlow_Internal(bool force = false)
    {
        if (!force)
        {
            if (FApp.PlayerMeta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.Rating)) { return FFlowDesc.FlowFuncReturnValue.FF_Remove; }
            if (FApp.PlayerMeta.PlayerLevel < 4) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
            if (FApp.PlayerData == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
            if (FApp.PlayerData.HasBeenAskedForRating) { return FFlowDesc.FlowFuncReturnValue.FF_Remove; }
        }

        FApp.PlayerData.HasBeenAskedForRating = true;
        FApp.PlayerData.RealSave();
        FApp.HUD.PushPage(FApp.HUD.PageRating, true, false);
        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckChampionRankAnnounce()
    {
        return CheckChampionRankAnnounce_Internal();
    }

    /// <summary>
    /// The first unforced call only records the ranked score as a baseline. Later, if the score is
    /// now champion and the baseline was not, the first-time dialog (which marks progress) or the
    /// normal one opens and the flow is removed; otherwise the baseline is updated.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckChampionRankAnnounce_Internal(bool force = false)
    {
        if (!force)
        {
            if (FApp.PlayerMeta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
            if (FApp.PlayerData == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
            if (mLastRankedScore == -1)
            {
                mLastRankedScore = FApp.PlayerMeta.RankedScore;
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        if (FApp.PlayerMeta != null && FMeta.IsChampionRank(FApp.PlayerMeta.RankedScore) && !FMeta.IsChampionRank(mLastRankedScore))
        {
            if (!FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.ChampionRankAnnounce))
            {
                FApp.HUD.OpenChampionRankFirstTimeAnnounceDialog();
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.ChampionRankAnnounce);
            }
            else
            {
                FApp.HUD.OpenChampionRankNormalAnnounceDialog();
            }
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        if (FApp.PlayerMeta != null)
        {
            mLastRankedScore = FApp.PlayerMeta.RankedScore;
        }

        return FFlowDesc.FlowFuncReturnValue.FF_Fail;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckIfDetentionCampaignPurchased()
    {
        // If it's a clean install, we don't want to present this
        if (FApp.PlayerMeta == null)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }
        else if (FApp.PlayerMeta.IsNewThing(NewThingCategory.Misc, 62))
        {
            OpenRetconDialog(PreviousDetentionPurchaseDialogComplete_Yes);
            return FFlowDesc.FlowFuncReturnValue.FF_Success;
        }

        return FFlowDesc.FlowFuncReturnValue.FF_Fail;
    }

    /// <summary>
    /// Offered once: the server-side shown flag is set as soon as the yes/no dialog opens, whatever
    /// the answer; Yes leads to TakeMeToTheGemPass.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckGemPassRepurchaseFlow()
    {
        if (FApp.PlayerMeta != null && 
            FApp.PlayerMeta.HasExpiredGemPass() && 
            FApp.PlayerMeta.GemPass.HasShownRepurchaseFlow == false)
        {
            FApp.HUD.OpenYesNoDialog(FLoc.GetString("GemPass.RepurchaseFlow.Title"),
                                     FLoc.GetString("GemPass.RepurchaseFlow.Details"),
                                     FLoc.GetString("GemPass.RepurchaseFlow.GoToGemPassButton"),
                                     TakeMeToTheGemPass,
                                     FLoc.GetString("GemPass.RepurchaseFlow.NoButton"),
                                     null,
                                     null,
                                     null,
                                     TransitionStyles.Fade,
                                     FPageOkDialog.AndroidBackButtonType.Button1);

            FApp.MetaManager.CallSetGemPassHasShownRepurchaseFlow(true);

            return FFlowDesc.FlowFuncReturnValue.FF_Success;
        }

        return FFlowDesc.FlowFuncReturnValue.FF_Fail;
    }

    /// <summary>
    /// Public end hook for the daily chest announce: clears its state and allows forced flows
    /// again.
    /// </summary>
    public void DailyChestAnnounceFlowComplete()
    {
        mPunchCardIndex = -1;
        mCurrentFlow = FlowProgress.None;
        AllowForcedFlows = true;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckChallengesAnnounceFlow()
    {
        return CheckChallengesAnnounceFlow_Internal();
    }

    /// <summary>
    /// Unforced, it needs the announce not done and the challenges tab available; always needs
    /// finished downloads and the quest with DBID 39.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckChallengesAnnounceFlow_Internal(bool force = false)
    {
        if (force == false)
        {
            if (FApp.PlayerMeta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.ChallengeAnnounce))
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }


            if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.ChallengesTab) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        // If asset bundle is not accessible, these flows don't make any sense
        if (!FAssetBundleManager.IsFinishedDownloading)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        FQuest ChallengesQuest = null;
        for (int i = 0; i < FApp.PlayerMeta.Quests.Count; ++i)
        {
            if (FApp.PlayerMeta.Quests[i].Quest.DBID == 39)
            {
                ChallengesQuest = FApp.PlayerMeta.Quests[i];
                break;
            }
        }

        if (ChallengesQuest == null)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        mCurrentFlow = FlowProgress.ChallengeAnnounce;
        AllowForcedFlows = false;
        BeginTeaching("ChallengesAnnounce", null);
        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    /// <summary>
    /// The quest lookup runs inside a method call step, so it happens after the mode-change steps
    /// have run. If quest 39 is listed, a 0.4 second delay and then a click on its GoTo button
    /// follow the dialogue; otherwise only the dialogue is added.
    /// </summary>
    protected void SetupChallengesAnnounceFlow()
    {
        if (mMode != Modes.DailyQuests)
        {
            SetupChangeMode(Modes.DailyQuests, FLoc.GetString("FlowProgress.ChallengesAnnounce.Teach001.Details"));
        }

        AddTeachMethodCall(() =>
        {
            AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.ChallengesAnnounce.Teach002.Details"),
                                    null, null, InnerDock.Middle, null);

            FQuestItem quest = FApp.HUD.PageQuest.GetQuestItem(39);
            if (quest != null)
            {
                AddTeachDelay(0.4f);

                AddTeachClick(quest.GoToButton, quest.GoToButton.Collider,
                                null, true, true, false, false, 1f);
            }
        });
    }

    protected FFlowDesc.FlowFuncReturnValue CheckDeckEditReminder()
    {
        return CheckDeckEditReminder_Internal();
    }

    /// <summary>
    /// Unforced, it needs at least 8 new cards (7 fails), this flow not done and the card replace
    /// flow done. Progress is marked before teaching starts.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckDeckEditReminder_Internal(bool force = false)
    {
        if (force == false)
        {
            // Clean installs go through the CardReplace flow
            if (FApp.PlayerMeta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            int newCardNumber = FApp.PlayerMeta.NumNewCards;
            if (newCardNumber < 8)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            bool deckEditReminderFlowCompleted = FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DeckEditReminder);
            if (deckEditReminderFlowCompleted)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            // We want to make sure the CardReplace flow has already completed.
            bool didCardReplaceFlow = FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.CardReplace);
            if(!didCardReplaceFlow)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        //mark complete, because we can set it true 
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DeckEditReminder);
        BeginTeaching("DeckEditReminder", null);

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckRewardCardFlow()
    {
        return CheckRewardCardFlow_Internal();
    }

    /// <summary>
    /// Needs at least one reward card ready. It picks the first ready one in RewardCards order,
    /// stores it as the RewardCardFlow.RewardCard teach resource for SetupRewardCardFlow, marks
    /// progress and starts teaching.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckRewardCardFlow_Internal(bool force = false)
    {
        if (force == false)
        {
            if (FApp.PlayerMeta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
            if (FMeta.MetaCardManager == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
            if (FApp.MetaManager == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.RewardCardFlow))
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        FStatsManager stats = FApp.MetaManager.GetStatsManager();
        FMetaRequirementData requirementData = new FMetaRequirementData()
        {
            PlayerMeta = FApp.PlayerMeta,
            PlayerStats = stats != null ? stats.PlayerStatsReadable : null,
        };

        if (FApp.PlayerMeta.GetNumRewardCardsReady(requirementData) <= 0)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        FProtoRewardCard rewardCard = null;
        foreach (var pair in FMeta.MetaCardManager.RewardCards)
        {
            if (pair.Value != null)
            {
                FProtoRewardCardLevel level = FApp.PlayerMeta.GetCardRewardAvailable(pair.Value);
                if (level != null && level.IsReadyToCollect(requirementData))
                {
                    rewardCard = pair.Value;
                    break;
                }
            }
        }

        if(rewardCard == null)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        FPageShell.AddTeachResource("RewardCardFlow.RewardCard", rewardCard);
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.RewardCardFlow);
        BeginTeaching("RewardCardFlow", null);
        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckCardReplaceFlow()
    {
        return CheckCardReplaceFlow_Internal();
    }

    /// <summary>
    /// Unforced, it needs the CardReplaceFlow.CardDBID teach resource, which CheckForCardToReplace
    /// sets, and the flow not done; progress is marked before teaching.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckCardReplaceFlow_Internal(bool force = false)
    {
        if (force == false)
        {
            // This flow never happens for clean installs
            if (FApp.PlayerMeta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
            // Check if another flow found a spent card for us to replace
            if (FPageShell.HasTeachResource("CardReplaceFlow.CardDBID") == false) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.CardReplace))
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        //mark complete, because we can set it true 
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CardReplace);
        BeginTeaching("CardReplaceFlow", null);

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckDuelAnnounceFlow()
    {
        return CheckDuelAnnounceFlow_Internal();
    }

    /// <summary>
    /// Same shape as the challenges announce, but keyed on the quest with DBID 70, and progress is
    /// marked here before teaching.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckDuelAnnounceFlow_Internal(bool force = false)
    {
        if (force == false)
        {
            if (FApp.PlayerMeta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DuelAnnounce))
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // if player unable to access challenges, we don't show the duel announce flow
            if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.ChallengesTab) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        // If asset bundle is not accessible, these flows don't make any sense
        if (!FAssetBundleManager.IsFinishedDownloading)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        FQuest duelQuest = null;
        for (int i = 0; i < FApp.PlayerMeta.Quests.Count; ++i)
        {
            if (FApp.PlayerMeta.Quests[i].Quest.DBID == 70)
            {
                duelQuest = FApp.PlayerMeta.Quests[i];
                break;
            }
        }

        if (duelQuest == null)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DuelAnnounce);
        mCurrentFlow = FlowProgress.DuelAnnounce;
        BeginTeaching("DuelAnnounce", null);

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    /// <summary>
    /// Same step pattern as SetupChallengesAnnounceFlow, for quest 70.
    /// </summary>
    protected void SetupDuelAnnounceFlow()
    {
        if (mMode != Modes.DailyQuests)
        {
            SetupChangeMode(Modes.DailyQuests, FLoc.GetString("FlowProgress.DuelAnnounce.Teach001.Details"));
        }

        AddTeachMethodCall(() =>
        {
            AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.DuelAnnounce.Teach002.Details"),
                                    null, null, InnerDock.Middle, null);

            FQuestItem quest = FApp.HUD.PageQuest.GetQuestItem(70);
            if (quest != null)
            {
                AddTeachDelay(0.4f);

                AddTeachClick(quest.GoToButton, quest.GoToButton.Collider,
                                null, true, true, false, false, 1f);
            }
        });
    }

    protected FFlowDesc.FlowFuncReturnValue CheckDuelChestAnnounceFlow()
    {
        return CheckDuelChestAnnounceFlow_Internal();
    }

    protected FFlowDesc.FlowFuncReturnValue CheckTeachingQuestRedemptionFlow()
    {
        return CheckTeachingQuestRedemptionFlow_Internal();
    }

    /// <summary>
    /// No progress bit guards this flow, so it can recur whenever a completed teaching-type quest
    /// exists.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckTeachingQuestRedemptionFlow_Internal(bool force = false)
    {
        if (force == false)
        {
            if (FApp.PlayerMeta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.QuestsTab) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            bool foundQuestToRedeem = false;
            for(int i = 0; i < FApp.PlayerMeta.Quests.Count; ++i)
            {
                if(FApp.PlayerMeta.Quests[i].Complete &&
                    FApp.PlayerMeta.Quests[i].Quest.QuestType == FProtoQuest.QuestTypes.TeachingQuest)
                {
                    foundQuestToRedeem = true;
                    break;
                }
            }

            if(foundQuestToRedeem == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        mCurrentFlow = FlowProgress.TeachingQuestRedemption;
        AllowForcedFlows = false;
        BeginTeaching("TeachingQuestRedemption", null);
        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckDailyQuestRedemptionFlow()
    {
        return CheckDailyQuestRedemptionFlow_Internal();
    }

    /// <summary>
    /// Any completed quest triggers it; progress is marked by the setup's last step, after the
    /// quest page's teaching.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckDailyQuestRedemptionFlow_Internal(bool force = false)
    {
        if (force == false)
        {
            if (FApp.PlayerMeta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DailyQuestRedemption))
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.QuestsTab) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            bool foundQuestToRedeem = false;
            for (int i = 0; i < FApp.PlayerMeta.Quests.Count; ++i)
            {
                if (FApp.PlayerMeta.Quests[i].Complete)
                {
                    foundQuestToRedeem = true;
                    break;
                }
            }

            if (foundQuestToRedeem == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        mCurrentFlow = FlowProgress.DailyQuestRedemption;
        AllowForcedFlows = false;
        BeginTeaching("DailyQuestRedemption", null);
        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    /// <summary>
    /// Unforced, it needs duel chest points, the flow not done and the DuelChests feature; progress
    /// is marked before teaching.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckDuelChestAnnounceFlow_Internal(bool force = false)
    {
        if (force == false)
        {
            if (FApp.PlayerMeta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            if (FApp.PlayerMeta.DuelChestPoints == 0)
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DuelChestAnnounce))
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.DuelChests) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DuelChestAnnounce);

        // Mark flow progress, ShowDuelChestFlow
        mCurrentFlow = FlowProgress.DuelChestAnnounce;
        AllowForcedFlows = false;
        BeginTeaching("DuelChestAnnounce", null);

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckDailyQuestAnnounceFlow()
    {
        return CheckDailyQuestAnnounceFlow_Internal();
    }

    /// <summary>
    /// Unforced, it fails if the quest tab was already auto-opened this session, if the announce is
    /// done, or if there are no quests. Progress is marked before teaching.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckDailyQuestAnnounceFlow_Internal(bool force = false)
    {
        if (force == false)
        {
            if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.QuestsTab) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            // Not if the daily quests have already been shown
            if (mDailyQuestsShown)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.PlayerMeta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DailyQuestAnnounce))
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            if (FApp.PlayerMeta.Quests.Count == 0)
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
        }

        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DailyQuestAnnounce);

        mCurrentFlow = FlowProgress.DailyQuestAnnounce;
        BeginTeaching("DailyQuestAnnounce", null);

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckCraftingAnnounceFlow()
    {
        return CheckCraftingAnnounceFlow_Internal();
    }

    /// <summary>
    /// Unforced, it needs the NormalCampaign feature and the flow not done. Players who crafted a
    /// recipe or have any station crafting get it marked done and removed instead.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckCraftingAnnounceFlow_Internal(bool force = false)
    {
        if (force == false)
        {
            if(FApp.PlayerMeta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            if (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.NormalCampaign) == false ||
                FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.CraftingAnnounce))
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FMeta.CraftingManager == null)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if(FApp.MetaManager == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
            IPlayerStats stats = FApp.MetaManager.GetStatsManager().PlayerStatsReadable;
            
            // CraftingAnnounce should be ignored for players who have already started a recipe
            if (stats.RecipesCrafted.Count > 0)
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CraftingAnnounce);
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            // Crafting is station activity based, so if any is going on, we've kicked this off
            bool anyStationCrafting = FApp.PlayerMeta.OwnedCraftingStations.Any(x => x.Value.IsCrafting);
            if (anyStationCrafting)
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CraftingAnnounce);
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }
        }

        mCurrentFlow = FlowProgress.CraftingAnnounce;
        AllowForcedFlows = false;
        BeginTeaching("CraftingAnnounce", null);

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    /// <summary>
    /// Also called directly from UpdateConnection. Work exists when a station has a started recipe
    /// transaction or any seal count is above zero; otherwise the flow is marked done and removed.
    /// The conversion request goes out only on the first call; later calls while mCurrentFlow is
    /// SealConversion just report success until the response resets flows.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckSealConversionFlow()
    {
        if(FApp.PlayerMeta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

        if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.SealConversion))
        { return FFlowDesc.FlowFuncReturnValue.FF_Remove; }
    
        bool stationCrafting = FApp.PlayerMeta.OwnedCraftingStations.Any(x => x.Value.RecipeStartedTransactionID.HasValue);
        foreach(var x in FApp.PlayerMeta.Seals)
        {
            if(x.Value > 0)
            {
                stationCrafting = true;
            }
        }

        if(stationCrafting == false)
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.SealConversion);
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        // alreadyConverting must be read before mCurrentFlow is overwritten; swapping the two
        // lines would send a new request on every call.
        bool alreadyConverting = mCurrentFlow == FlowProgress.SealConversion;
        mCurrentFlow = FlowProgress.SealConversion;
        AllowForcedFlows = false;

        if(!alreadyConverting)
        {
            FApp.MetaManager.CallConvertSealsToInk(HandleSealConversionResponse);
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTeachFlow(FApp.MetaManager, "TeachFlowEvent", "ShowSealConversion", 
                TangoMeta.eTeachFlowState.FLOW_STATUS_FINISHED, (int)TangoMeta.eTeachFlowSatisfied.FLOW_SATISFIED_YES, (int)TangoMeta.eTeachFlowCompleted.FLOW_COMPLETED_YES);
        }

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    /// <summary>
    /// A result of the wrong type resets flows and stops. Otherwise a dialog explains the
    /// conversion; its button reads Next when the only result is a positive Ink change for
    /// convertTargetInk, else OK. Every dismissal path runs the same action, which hands the result
    /// to FCraftingHelper and finishes with FinishSealConversionFlow.
    /// </summary>
    protected void HandleSealConversionResponse(FMetaCommand command, FMetaCommandResult result)
    {
        const int convertTargetInk = 10001;

        FMetaCommandConvertExtraCardsResult convertResult = result as FMetaCommandConvertExtraCardsResult;
        if(convertResult == null)
        {
            ResetFlows();
            return;
        }

        String firstConvertResult = FLoc.GetString("OkButton");
        if(convertResult.ConvertResults != null && convertResult.ConvertResults.Count == 1 &&
            (int)convertResult.ConvertResults[0].Entity == convertTargetInk)
        {
            FMetaChangeResource resourceToInk = convertResult.ConvertResults[0] as FMetaChangeResource;
            if(resourceToInk.GetResourceType() == ResourceType.Ink && resourceToInk.Quantity > 0)
            {
                firstConvertResult = FLoc.GetString("NextButton");
            }
        }

        Action action = delegate { FCraftingHelper.HandleConvertCardsResult(command, result, FinishSealConversionFlow); };

        FApp.HUD.OpenOkDialog(FLoc.GetString("Crafting.ConvertSealsToInk.Title"), FLoc.GetString("Crafting.ConvertSealsToInk.Details"),
            action, action, action, TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0).Button0.SetText(firstConvertResult);
    }

    /// <summary>
    /// Resets flows and marks SealConversion done, so the next check returns FF_Remove.
    /// </summary>
    protected void FinishSealConversionFlow()
    {
        ResetFlows();
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.SealConversion);
    }

    protected FFlowDesc.FlowFuncReturnValue CheckVideoAdAnnounceFlow()
    {
        return CheckVideoAdAnnounceFlow_Internal();
    }

    /// <summary>
    /// Unforced, it needs the VideoAdButton feature and at least one Council level finished. Even
    /// when forced, a completed flow returns FF_Remove.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckVideoAdAnnounceFlow_Internal(bool force = false)
    {
        if (force == false)
        {
            if(FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.VideoAdAnnounce)) { return FFlowDesc.FlowFuncReturnValue.FF_Remove; }
            if (FApp.PlayerMeta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            if (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.VideoAdButton) == false)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }

            if (FApp.MetaManager == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
            int ignorePrivateLevelsFinished = 0;
            int requiredCouncilLevels = 1;
            int LevelsFinished = FApp.GetLastLevelFinished("CouncilCampaign", out ignorePrivateLevelsFinished);
            if (LevelsFinished < requiredCouncilLevels)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        if(FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.VideoAdAnnounce)) { return FFlowDesc.FlowFuncReturnValue.FF_Remove; }
        mCurrentFlow = FlowProgress.VideoAdAnnounce;
        AllowForcedFlows = false;
        BeginTeaching("VideoAdAnnounce", null);

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    /// <summary>
    /// Switches to Multiplayer if needed, hands teaching to the multiplayer page inside a method
    /// call step, waits for NextTeachStep, then resets flows.
    /// </summary>
    protected void SetupVideoAdAnnounceFlow()
    {
        // if we are not on the multiplayer page, change modes.
        if (mMode != Modes.Multiplayer)
        {
            string message = FLoc.GetString("FlowProgress.VideoAdAnnounce.ChangeMode");
            SetupChangeMode(Modes.Multiplayer, message, string.Empty);
        }

        AddTeachMethodCall(() =>
        {
            FApp.HUD.PageMultiplayer.BeginTeaching("VideoAdAnnounce", NextTeachStep);
        });

        // add a delay that completes when we click on the watchvideo button or close the page.
        AddTeachDelay(-1.0f);
        /*
         * Finalize
         */

        // by finalizing, we have set the value so we can't repeat this announce. Clear our allowForceFlow flag so we can go back to normal flow when we reconnect later
        AddTeachMethodCall(() =>
        {
            ResetFlows();
        });
    }

    /// <summary>
    /// Pushes the detention announcement poster when the feature is unlocked and the Normal
    /// detention campaign is open, unless already done, and returns whether it did. The OK button
    /// calls DetentionFlowComplete.
    /// </summary>
    protected bool CheckDetentionAnnounceFlow()
    {
        if (FApp.PlayerMeta == null) { return false; }

        if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DetentionAnnounceFlow))
        { return false; }

        if (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.DetentionMissions) == false)
        {
            return false;
        }

        if(FApp.PlayerMeta.GetCampaignUnlocked("DetentionCampaign", "Normal") == false)
        {
            return false;
        }

        FPageOkDialog dialog = new FPageOkDialog("DetentionAnnounce");
        dialog.SetupBackground(new Vector2(800, 800), "PosterDetention.png", string.Empty, 16);
        dialog.SetupText(FLoc.GetString("FlowProgress.DetentionAnnounce.Title"),
            FLoc.GetString("FlowProgress.DetentionAnnounce.Details"),
            36, FColorNames.Get("UIBody"), true, new Vector2(570, 310), new Vector2(16, 16), InnerDock.UpLeft);
        dialog.SetBodyJustification(Sides.LEFT, Sides.CENTER);
        dialog.SetupSingleButton(FLoc.GetString("OkButton"), DetentionFlowComplete);
        dialog.SetButton0Aligment(new Vector2(200f, 96f), new Vector2(-16, 16), InnerDock.DownRight);

        dialog.Finish();
        dialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
        dialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;

        FApp.HUD.PushPage(dialog, true, false);
        mCurrentFlow = FlowProgress.DetentionAnnounceFlow;
        return true;
    }

    /// <summary>
    /// Clears the solo page's campaign mode, switches to its Campaign sub mode and marks progress.
    /// AllowForcedFlows stays false until something calls ResetFlows.
    /// </summary>
    protected void DetentionFlowComplete()
    {
        FApp.HUD.PageSolo.HackStuffCampaignMode(string.Empty, string.Empty, string.Empty);
        SetSubMode(Modes.Solo, "Campaign");
        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DetentionAnnounceFlow);

        AllowForcedFlows = false;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckDarkElvesAnnounceFlow()
    {
        return CheckDarkElvesAnnounceFlow_Internal();
    }

    /// <summary>
    /// Runs in two steps: this shows an image dialog and tracks DarkElvesAnnounceFlow, and pressing
    /// its OK button starts the teaching module. Unforced, it needs the MapUnlocksTab feature and
    /// the flow not done; downloads must be finished either way.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckDarkElvesAnnounceFlow_Internal(bool force = false)
    {
        if (force == false)
        {
            if (FApp.PlayerMeta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
        }

        // If no PlayerMeta, this flow doesn't make any sense
        if (FApp.PlayerMeta == null)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        // If asset bundle is not accessible, we can't get started yet.
        if (!FAssetBundleManager.IsFinishedDownloading)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        if ((force == true) ||
            (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.MapUnlocksTab) &&
            (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DarkElvesAnnounceFlow) == false)))
        {
            FSprite icon = new FSprite("DarkElfAnnounceDialog.Sprite", "DarkElvesUnlock.png");

            FPageOkDialog dialog = new FPageOkDialog("DarkElfAnnounceDialog");
            dialog.SetupBackground(new Vector2(1680, 850), "DialogBackground004.png", string.Empty, 32);
            dialog.SetupVisual(icon, new Vector2(1680, 850), Vector2.zero);
            dialog.SetupText(FLoc.GetString("FlowProgress.DarkElvesAnnounce.Title"), string.Empty, 72,
                FColorNames.Get("UIBody"), true, new Vector2(1680, 128), Vector2.zero, InnerDock.UpCenter);
            dialog.ShowTitleBarBackground(false);
            dialog.HideDetails();
            dialog.SetupSingleButton(FLoc.GetString("OkButton"), () => { BeginTeaching("DarkElvesAnnounceFlow", null); });
            dialog.ClipContents = true;
            dialog.Finish();

            dialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
            dialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;
            FApp.HUD.PushPage(dialog, true, false);

            AllowForcedFlows = false;
            mCurrentFlow = FlowProgress.DarkElvesAnnounceFlow;

            return FFlowDesc.FlowFuncReturnValue.FF_Success;
        }

        return FFlowDesc.FlowFuncReturnValue.FF_Fail;
    }
    /// <summary>
    /// Solo-page hand-off: switch to Solo if needed, let the solo page teach DarkElvesFlow, wait
    /// for its NextTeachStep, then reset flows.
    /// </summary>
    protected void SetupDarkElvesAnnounceFlow()
    {
        // if we are not on the solo page, change modes.
        if (mMode != Modes.Solo)
        {
            SetupChangeMode(Modes.Solo, FLoc.GetString("FlowProgress.DarkElvesAnnounce.Teach001.Details"));
        }

        AddTeachMethodCall(() =>
        {
            FApp.HUD.PageSolo.BeginTeaching("DarkElvesFlow", NextTeachStep);
        });

        AddTeachDelay(-1.0f);

        AddTeachMethodCall(() =>
        {
            ResetFlows();
        });
    }

    protected FFlowDesc.FlowFuncReturnValue CheckWardenAnnounceFlow()
    {
        return CheckWardenAnnounceFlow_Internal();
    }

    /// <summary>
    /// Same two-step shape as the dark elves announce, gated on WardensCampaign; it does not clear
    /// AllowForcedFlows, so only the tracked mCurrentFlow holds other flows while the dialog is up.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckWardenAnnounceFlow_Internal(bool force = false)
    {
        if (force == false)
        {
            if (FApp.PlayerMeta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
        }

        // If no PlayerMeta, this flow doesn't make any sense
        if (FApp.PlayerMeta == null)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        // If asset bundle is not accessible, we can't get started yet.
        if (!FAssetBundleManager.IsFinishedDownloading)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        if ((force == true) ||
            (FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.WardensCampaign) &&
            (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.WardenAnnounceFlow) == false)))
        {
            FSprite icon = new FSprite("WardenAnnounceDialog.Sprite", "WardenUnlock.png");

            FPageOkDialog dialog = new FPageOkDialog("WardenAnnounceDialog");
            dialog.SetupBackground(new Vector2(1680, 850), "DialogBackground004.png", string.Empty, 32);
            dialog.SetupVisual(icon, new Vector2(1680, 850), Vector2.zero);
            dialog.SetupText(FLoc.GetString("FlowProgress.WardenAnnounce.Title"), string.Empty, 72,
                FColorNames.Get("UIBody"), true, new Vector2(1680, 128), Vector2.zero, InnerDock.UpCenter);
            dialog.ShowTitleBarBackground(false);
            dialog.HideDetails();
            dialog.SetupSingleButton(FLoc.GetString("OkButton"), () => { BeginTeaching("WardenAnnounceFlow", null); });
            dialog.ClipContents = true;
            dialog.Finish();

            dialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
            dialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;
            FApp.HUD.PushPage(dialog, true, false);

            mCurrentFlow = FlowProgress.WardenAnnounceFlow;

            return FFlowDesc.FlowFuncReturnValue.FF_Success;
        }

        return FFlowDesc.FlowFuncReturnValue.FF_Fail;
    }

    /// <summary>
    /// Same shape as SetupDarkElvesAnnounceFlow, with the solo page's WardenFlow.
    /// </summary>
    protected void SetupWardenAnnounceFlow()
    {
        // if we are not on the solo page, change modes.
        if (mMode != Modes.Solo)
        {
            SetupChangeMode(Modes.Solo, FLoc.GetString("FlowProgress.WardenAnnounce.Teach001.Details"));
        }

        AddTeachMethodCall(() =>
        {
            FApp.HUD.PageSolo.BeginTeaching("WardenFlow", NextTeachStep);
        });

        AddTeachDelay(-1.0f);

        AddTeachMethodCall(() =>
        {
            ResetFlows();
        });
    }

    protected FFlowDesc.FlowFuncReturnValue CheckSecondStoreAnnounceFlow()
    {
        return CheckSecondStoreAnnounceFlow_Internal(false);
    }

    /// <summary>
    /// Unforced, it needs the store page, this page on stage, the StoreOffers feature, the first
    /// store announce fully done, this one not done, 2500 gold (2499 fails), the stats manager, and
    /// no pack waiting to be opened by hand. The store focus is set before teaching and progress is
    /// marked at once.
    /// </summary>
    private FFlowDesc.FlowFuncReturnValue CheckSecondStoreAnnounceFlow_Internal(bool force)
    {
        if (force == false)
        {
            // If there is no store, this flow doesn't make any sense
            if (FApp.HUD.PageStore == null || !OnStage) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            FPlayerMeta meta = FApp.PlayerMeta;
            if (meta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // If this feature is locked, like in the ftue, we shouldn't do anything here.
            if (!meta.IsPlayerFeatureUnlocked(PlayerFeatures.StoreOffers))
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // This flow requires the first store announce to be fully completed
            if (!meta.IsFlowProgressComplete(FlowProgress.StoreAnnounceOption2))
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // Don't restart this flow, no need really to clear the StoreAnnounceProgress bit here, but just to be safe, do it...
            if (meta.IsFlowProgressComplete(FlowProgress.SecondStoreAnnounceOne))
            { return FFlowDesc.FlowFuncReturnValue.FF_Remove; }

            // we need to be able to buy the chest
            if (meta.Gold < 2500)
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // Make sure we don't have any over-riding announce work to do first!
            if (FApp.MetaManager == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
            FStatsManager stats = FApp.MetaManager.GetStatsManager();
            if (stats == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // Don't stack this announce with the Duel chest announce
            if (FApp.PlayerMeta.Packs.Where(x => x.GetProtoPack().AutoOpen == false).Count() > 0)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        // We just display the focus item, because this is more natural
        if (FApp.HUD.PageStore.FocusItem != "BasicChestPurchase01")
        {
            FApp.HUD.PageStore.SetFocusItem("BasicChestPurchase01");
        }

        mCurrentFlow = FlowProgress.SecondStoreAnnounceOne;
        AllowForcedFlows = false;

        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.SecondStoreAnnounceOne);
        BeginTeaching("SecondStoreAnnounce", null);

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckSecondStoreAnnounceFlow1()
    {
        return CheckSecondStoreAnnounceFlow1_Internal(false);
    }

    /// <summary>
    /// Follow-up to the second store announce: needs that one done, no store item in use, and at
    /// least one pack that must be opened by hand.
    /// </summary>
    private FFlowDesc.FlowFuncReturnValue CheckSecondStoreAnnounceFlow1_Internal(bool force)
    {
        if (force == false)
        {
            // If there is no store, this flow doesn't make any sense
            if (FApp.HUD.PageStore == null || !OnStage) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
            // If we are already doing something, this flow doesn't make any sense
            if (FApp.HUD.PageStore.ItemInUse) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            FPlayerMeta meta = FApp.PlayerMeta;
            if (meta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // If this feature is locked, like in the ftue, we shouldn't do anything here.
            if (!meta.IsPlayerFeatureUnlocked(PlayerFeatures.StoreOffers))
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // This flow requires the second storeAnnounce to be completed
            if (!meta.IsFlowProgressComplete(FlowProgress.SecondStoreAnnounceOne))
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // Don't restart this flow, no need really to clear the StoreAnnounceProgress bit here, but just to be safe, do it...
            if (meta.IsFlowProgressComplete(FlowProgress.SecondStoreAnnounceOption2))
            { return FFlowDesc.FlowFuncReturnValue.FF_Remove; }

            // Make sure we don't have any over-riding announce work to do first!
            if (FApp.MetaManager == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
            FStatsManager stats = FApp.MetaManager.GetStatsManager();
            if (stats == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            //  Don't do the Duel chest announce more than once and only if player owns the chest from story store
            if (FApp.PlayerMeta.Packs.Where(x => x.GetProtoPack().AutoOpen == false).Count() == 0)
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
        }

        mCurrentFlow = FlowProgress.SecondStoreAnnounceOption2;
        AllowForcedFlows = false;

        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.SecondStoreAnnounceOption2);
        BeginTeaching("SecondStoreAnnounce1", null);

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckStoreAnnounceFlow1()
    {
        return CheckStoreAnnounceFlow1_Internal();
    }

    /// <summary>
    /// Follow-up to the first store announce, with the same gates as the second follow-up but keyed
    /// on StoreAnnounceOne.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckStoreAnnounceFlow1_Internal(bool force = false)
    {
        if (force == false)
        {
            // If there is no store, this flow doesn't make any sense
            if (FApp.HUD.PageStore == null || !OnStage) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
            // If we are already doing something, this flow doesn't make any sense
            if (FApp.HUD.PageStore.ItemInUse) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            FPlayerMeta meta = FApp.PlayerMeta;
            if (meta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // If this feature is locked, like in the ftue, we shouldn't do anything here.
            if (!meta.IsPlayerFeatureUnlocked(PlayerFeatures.StoreOffers))
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // This flow requires the first storeAnnounce to be completed
            if (!meta.IsFlowProgressComplete(FlowProgress.StoreAnnounceOne))
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // Don't restart this flow, no need really to clear the StoreAnnounceProgress bit here, but just to be safe, do it...
            if (meta.IsFlowProgressComplete(FlowProgress.StoreAnnounceOption2))
            { return FFlowDesc.FlowFuncReturnValue.FF_Remove; }

            // Make sure we don't have any over-riding announce work to do first!
            if (FApp.MetaManager == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
            FStatsManager stats = FApp.MetaManager.GetStatsManager();
            if (stats == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            //  Don't do the Duel chest announce more than once and only if player owns the chest from story store
            if (FApp.PlayerMeta.Packs.Where(x => x.GetProtoPack().AutoOpen == false).Count() == 0)
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
        }

        mCurrentFlow = FlowProgress.StoreAnnounceOption2;
        AllowForcedFlows = false;

        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.StoreAnnounceOption2);
        BeginTeaching("StoreAnnounce1", null);

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    protected FFlowDesc.FlowFuncReturnValue CheckStoreAnnounceFlow()
    {
        return CheckStoreAnnounceFlow_Internal();
    }

    /// <summary>
    /// The first store announce needs 1500 gold. A player who already bought any pack is marked
    /// done locally and removed; one who already owns any pack fails for now.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckStoreAnnounceFlow_Internal(bool force = false)
    {
        if (force == false)
        {
            // If there is no store, this flow doesn't make any sense
            if (FApp.HUD.PageStore == null || !OnStage) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // If not FTUE.. - not yet unlocked
            FPlayerMeta meta = FApp.PlayerMeta;
            if (meta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // If this feature is locked, like in the ftue, we shouldn't do anything here.
            if (!meta.IsPlayerFeatureUnlocked(PlayerFeatures.StoreOffers))
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // Don't restart this flow, no need really to clear the StoreAnnounceProgress bit here, but just to be safe, do it...
            if (meta.IsFlowProgressComplete(FlowProgress.StoreAnnounceOne))
            { return FFlowDesc.FlowFuncReturnValue.FF_Remove; }

            // we need to be able to buy the chest
            if (meta.Gold < 1500)
            { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // Make sure we don't have any over-riding announce work to do first!
            if (FApp.MetaManager == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }
            FStatsManager stats = FApp.MetaManager.GetStatsManager();
            if (stats == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

            // ContainsKey is tested first, so the indexer is never read for a missing key.
            if (stats.PlayerStatsReadable.CardPacksBought.ContainsKey("Any") &&
                stats.PlayerStatsReadable.CardPacksBought["Any"] > 0)
            {
                FApp.PlayerMeta.CompleteForcedFlowProgress(FlowProgress.StoreAnnounceOne);
                return FFlowDesc.FlowFuncReturnValue.FF_Remove;
            }

            if (FApp.PlayerMeta.Packs.Count > 0)
            {
                return FFlowDesc.FlowFuncReturnValue.FF_Fail;
            }
        }

        // We just display the focus item, because this is more natural
        if (FApp.HUD.PageStore.FocusItem != "BasicChestPurchase01")
        {
            FApp.HUD.PageStore.SetFocusItem("BasicChestPurchase01");
        }

        mCurrentFlow = FlowProgress.StoreAnnounceOne;
        AllowForcedFlows = false;

        FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.StoreAnnounceOne);
        BeginTeaching("StoreAnnounce", null);

        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    /// <summary>
    /// Auto-opens the daily quest tab at most once per session (mDailyQuestsShown), and not again
    /// before a persisted time 15 minutes later: shown at time T, the next allowed time is T plus
    /// 15 minutes.
    /// </summary>
    protected FFlowDesc.FlowFuncReturnValue CheckShowDailyQuest()
    {
        if (mDailyQuestsShown)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        if (FApp.PlayerMeta == null) { return FFlowDesc.FlowFuncReturnValue.FF_Fail; }

        // Not yet ready to flow quests out
        if (FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DailyQuestAnnounce) == false)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.QuestsTab) == false)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        if (FApp.UtcNow < FApp.PlayerData.NextQuestAnnounceFlowTime)
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Remove;
        }

        if (FApp.PlayerMeta.Quests.Count == 0 || FApp.PlayerMeta.Quests.All(x => x.Quest.QuestType != FProtoQuest.QuestTypes.DailyQuest))
        {
            return FFlowDesc.FlowFuncReturnValue.FF_Fail;
        }

        SyncSpindleEntryNew();
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTeachFlow(FApp.MetaManager, "TeachFlowEvent", "ShowDailyQuest", 
            TangoMeta.eTeachFlowState.FLOW_STATUS_FINISHED, (int)TangoMeta.eTeachFlowSatisfied.FLOW_SATISFIED_YES, (int)TangoMeta.eTeachFlowCompleted.FLOW_COMPLETED_YES);

        FApp.PlayerData.NextQuestAnnounceFlowTime = FApp.UtcNow.AddMinutes(cQuestFlowDelayTime);
        FApp.PlayerData.Save();

        // Uses HandleSpindlePress, so the transition, teaching and lock checks apply and the
        // one-shot spindle action fires; mDailyQuestsShown is set even if the press was dropped.
        HandleSpindlePress(Modes.DailyQuests);
        mDailyQuestsShown = true;
        return FFlowDesc.FlowFuncReturnValue.FF_Success;
    }

    /// <summary>
    /// Ends the current flow: no tracked flow, forced flows allowed, and the manager refreshed.
    /// Most Setup methods queue this as their final step.
    /// </summary>
    public void ResetFlows()
    {
        mCurrentFlow = FlowProgress.None;
        AllowForcedFlows = true;
        mFlowManager.Refresh();
    }

    /// <summary>
    /// After the last level set of a campaign group has been finished exactly once (count 1, not
    /// 2), the solo page is reset to its campaign select.
    /// </summary>
    public void CheckCampaignFlow()
    {
        if (FApp.PlayerMeta == null || FApp.PlayerData == null)
        { return; }

        string mapName = FApp.PlayerData.LastCampaignLevelSetName;
        int mapDBID = FMeta.GetMapDBIDFromMapName(mapName);

        FMetaProtoLevelDefTuple levelTuple = FMeta.LevelDefManager.GetLevelTuple(mapDBID);
        if (levelTuple == null)
        { return; }

        if (levelTuple.Group == null)
        { return; }

        if (levelTuple.LevelSet == null)
        { return; }

        if (levelTuple.Type != "Campaign")
        { return; }

        if (levelTuple.Group.LastLevelSetDBID == levelTuple.LevelSet.DBID)
        {
            IPlayerStats stats = FApp.MetaManager.GetStatsManager().PlayerStatsReadable;
            string mapGroupName = levelTuple.Group.DBID.ToString();
            ulong count = 0;
            if (stats.LevelGroupFinishCount.TryGetValue(mapGroupName, out count) && count == 1)
            {
                FApp.HUD.PageSolo.ResetToCampaignSelect();
            }
        }
    }

    /// <summary>
    /// Module names map to Setup methods that queue this page's teach steps, and the base then
    /// starts teaching the module. HackAllPageDepths(true) is undone in CompleteTeaching. Unknown
    /// names only reach the base.
    /// </summary>
    public override void BeginTeaching(string module, Action completeAction = null)
    {
        switch (module)
        {
            // ForceToPage: an optional dialogue pointing at the entry when mTeachText is set, then
            // a required click on it; no steps are queued when the mode has no entry.
            case "ForceToPage":
                FSpindleEntry entry = GetSpindleEntry(mForceToMode);
                if (entry != null)
                {
                    if (mTeachText != null)
                    {
                        AddTeachDialogue(FPageBlade.cTeachAvatar, FLoc.GetString("PageBlade.ForceToChangePage.Title"), FLoc.GetString(mTeachText),
                            null, entry, InnerDock.DownRight, null, true, true);
                    }
                    AddTeachClick(entry, entry.Collider, null, true, true, false, true);
                }
                break;

            case "VideoAdAnnounce":
                SetupVideoAdAnnounceFlow();
                break;

            case "OpenFirstPack":
                SetupFirstPackOpenFlow();
                break;

            case "CardReplaceFlow":
                SetupCardReplaceFlow();
                break;

            case "CardReplaceFlow1":
                SetupCardReplaceFlow1();
                break;

            case "CraftingAnnounce":
                SetupCraftingAnnounceFlow();
                break;

            case "StoreAnnounce":
                SetupStoreAnnounceFlow();
                break;

            case "StoreAnnounce1":
                SetupStoreAnnounceFlow1();
                break;

            case "SecondStoreAnnounce":
                SetupSecondStoreAnnounceFlow();
                break;
            
            case "SecondStoreAnnounce1":
                SetupSecondStoreAnnounceFlow1();
                break;

            case "DuelChestAnnounce":
                SetupDuelChestAnnounceFlow();
                break;

            case "RewardCardFlow":
                SetupRewardCardFlow();
                break;

            case "DailyQuestAnnounce":
                SetupDailyQuestAnnounceFlow();
                break;

            case "DailyQuestRedemption":
                SetupDailyQuestRedemptionFlow();
                break;

            case "TeachingQuestRedemption":
                SetupTeachingQuestRedemptionFlow();
                break;

            case "CouncilCampaignReminder":
                SetupCouncilCampaignReminderFlow();
                break;

            case "DeckEditReminder":
                SetupDeckEditReminderFlow();
                break;

            case "DeckEditReminder1":
                SetupDeckEditReminderFlow1();
                break;

            case "CouncilCampaignAnnounce":
                SetupCouncilCampaignAnnounceFlow();
                break;

            case "CouncilCampaignAnnounce1":
                SetupCouncilCampaignAnnounceFlow1();
                break;

            case "DuelAnnounce":
                SetupDuelAnnounceFlow();
                break;

            case "ChallengesAnnounce":
                SetupChallengesAnnounceFlow();
                break;

            case "DailyChestTeachFlow":
                SetupDailyChestTeachFlow();
                break;

            case "DarkElvesAnnounceFlow":
                SetupDarkElvesAnnounceFlow();
                break;

            case "WardenAnnounceFlow":
                SetupWardenAnnounceFlow();
                break;
        }

        base.BeginTeaching(module, completeAction);
        FApp.HUD.HackAllPageDepths(true);
    }

    public void FinishFlow()
    {
        mCurrentFlow = FlowProgress.None;
    }
    
    /// <summary>
    /// Queues the steps that move the player to mode. With a spindle entry: a dialogue pointing at
    /// it, a click on it (which runs HandleSpindlePress) and a close; without one, a direct
    /// SetNextMode. A 0.25 second delay follows either way.
    /// </summary>
    protected void SetupChangeMode(Modes mode, string preDialogMessage = "", string postDialogMessage = "")
    {
        FSpindleEntry entry = GetSpindleEntry(mode);
        if (entry != null)
        {
            // Spacing: a pre message such as "Look here." becomes "Look here. " before the
            // formatted switch text, and a post message gets a leading space and is appended to
            // the entry's flow name inside the format argument.
            if (!string.IsNullOrEmpty(preDialogMessage))
            {
                preDialogMessage += " ";
            }

            if (!string.IsNullOrEmpty(postDialogMessage))
            {
                postDialogMessage = postDialogMessage.Insert(0, " ");
            }
            AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), preDialogMessage + FLoc.Format("Generic.SwitchPage", entry.GetFlowName() + postDialogMessage),
                null, entry, InnerDock.DownLeft, null).OffsetX = 170.0f;
            AddTeachClick(entry, entry.Collider, null, true, true, false, true);
            AddTeachDialogueClose();
        }
        else
        {
            AddTeachMethodCall(() => { SetNextMode(mode, string.Empty); });
        }

        AddTeachDelay(0.25f, true);
    }

    /// <summary>
    /// Navigates to the Council campaign on the solo page, waits, then queues a dialogue, free
    /// clicks and a close. ResetFlows runs when that method call step runs, before the steps it
    /// queued.
    /// </summary>
    protected void SetupCouncilCampaignAnnounceFlow1()
    {
        if (mMode != Modes.Solo)
        {
            SetupChangeMode(Modes.Solo, FLoc.GetString("FlowProgress.CouncilCampaignAnnounce1.Teach001.Details"));
        }

        AddTeachMethodCall(() =>
        {
            FApp.HUD.PageSolo.TeachNavigateToCampaign("CouncilCampaign", NextTeachStep);
        });
        AddTeachDelay(-1f);

        AddTeachMethodCall(() =>
        {
            AddTeachDelay(0.1f);

            AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.CouncilCampaignAnnounce1.Teach002.Details"),
                                null, null, InnerDock.UpRight, null);

            DoAddTeachClicks();
            AddTeachDialogueClose();

            ResetFlows();
        });
    }

    /// <summary>
    /// Quest-page hand-off; progress is marked and flows are reset after the quest page calls
    /// NextTeachStep.
    /// </summary>
    protected void SetupCouncilCampaignAnnounceFlow()
    {
        if (mMode != Modes.DailyQuests)
        {
            SetupChangeMode(Modes.DailyQuests, FLoc.GetString("FlowProgress.CouncilCampaignAnnounce.Teach001.Details"));
        }
        AddTeachMethodCall(() =>
        {
            FApp.HUD.PageQuest.BeginTeaching("CouncilCampaignAnnounce", NextTeachStep);
        });

        AddTeachDelay(-1f);

        AddTeachMethodCall(() =>
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CouncilCampaignAnnounce);
            ResetFlows();
        });
    }

    /// <summary>
    /// Helper for other pages' teaching: switches to Multiplayer if needed and then points at the
    /// play deck's Play button.
    /// </summary>
    public void TeachNavigateToMultiplayerPage()
    {
        if (mMode != Modes.Multiplayer)
        {
            SetupChangeMode(Modes.Multiplayer, FLoc.GetString("FlowProgress.DuelAnnounce.Teach003.Details"));
        }
        
        AddTeachMethodCall(() =>
        {
            // Move the point down a bit to the teach instead of the entry
            AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.DuelAnnounce.Teach004.Details"),
                                null, null, InnerDock.DownCenter, null);

            AddTeachClick(FApp.HUD.PageMultiplayer.PlayDeck.ButtonPlay, FApp.HUD.PageMultiplayer.PlayDeck.ButtonPlay.Collider,
                        null, true, true, false, false);

            AddTeachDialogueClose();
        });
    }

    /// <summary>
    /// An empty name ends any running teaching. Otherwise the solo page navigates to the campaign,
    /// and the last step marks CouncilCampaignAnnounce, only when that is the tracked flow, before
    /// resetting flows.
    /// </summary>
    public void TeachNavigateToCampaign(string campaignName)
    {
        if (string.IsNullOrEmpty(campaignName))
        {
            if (IsTeaching)
            {
                CompleteTeaching();
            }
            return;
        }

        if (mMode != Modes.Solo)
        {
            SetupChangeMode(Modes.Solo, FLoc.GetString("FlowProgress.CampaignAnnounce"));
        }

        AddTeachMethodCall(() =>
        {
            FApp.HUD.PageSolo.TeachNavigateToCampaign(campaignName, NextTeachStep);
        });
        AddTeachDelay(-1f);

        AddTeachMethodCall(() =>
        {
            if (this.CurrentFlow == FlowProgress.CouncilCampaignAnnounce)
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CouncilCampaignAnnounce);
            }
            ResetFlows();
        });

    }

    /// <summary>
    /// Challenge counterpart of TeachNavigateToCampaign, marking ChallengeAnnounce when that is the
    /// tracked flow.
    /// </summary>
    public void TeachNagivateToChallenge(string challengeName)
    {
        if (string.IsNullOrEmpty(challengeName))
        {
            if (IsTeaching)
            {
                CompleteTeaching();
            }
            return;
        }

        if (mMode != Modes.Solo)
        {
            SetupChangeMode(Modes.Solo, FLoc.GetString("FlowProgress.ChallengesAnnounce"));
        }

        AddTeachMethodCall(() =>
        {
            FApp.HUD.PageSolo.TeachNavigateToChallenge(challengeName, NextTeachStep);
        });
        AddTeachDelay(-1f);

        AddTeachMethodCall(() =>
        {
            if (this.CurrentFlow == FlowProgress.ChallengeAnnounce)
            {
                FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.ChallengeAnnounce);
            }
            ResetFlows();
        });
    }

    /// <summary>
    /// Walks the player back to the collection selector and into the reward card's faction: close
    /// the deck builder or deck editor picker if up, leave a collection page of another faction,
    /// scroll to and click the faction entry, then hand off to PageCollection. A missing resource,
    /// card, faction or entry ends teaching early; click targets are lambdas, so they are looked up
    /// when the step runs.
    /// </summary>
    protected void SetupRewardCardFlow()
    {
        if (mMode != Modes.CardCollection)
        {
            SetupChangeMode(Modes.CardCollection, FLoc.GetString("FlowProgress.RewardCardFlow.Teach001.Details"));
        }

        AddTeachMethodCall(() =>
        {
            if (FApp.HUD.PageDeckBuilder.OnStage)
            {
                AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.RewardCardFlow.Teach001.Details"),
                                null, null, InnerDock.DownLeft, null).OffsetX = 170.0f;

                AddTeachClick(() => {return FApp.HUD.PageDeckBuilder.BackButton;}, () => {return FApp.HUD.PageDeckBuilder.BackButton.Collider;}, null, false);
            }

            AddTeachMethodCall(() =>
            {
                if (FApp.HUD.PageDeckEditorPicker.OnStage)
                {
                    AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.RewardCardFlow.Teach001.Details"),
                                    null, null, InnerDock.DownLeft, null).OffsetX = 170.0f;

                    AddTeachClick(() => { return FApp.HUD.PageDeckEditorPicker.TitleBar.CloseButton; },
                        () => { return FApp.HUD.PageDeckEditorPicker.TitleBar.CloseButton.Collider; }, null, false);
                }
            });

            FProtoRewardCard card = FPageShell.GetTeachResource<FProtoRewardCard>("RewardCardFlow.RewardCard");
            if (card == null)
            {
                CompleteTeaching();
                return;
            }

            FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCardByDBID(card.ProtoCardDBID);
            if (protoCard == null)
            {
                CompleteTeaching();
                return;
            }

            FSimFaction faction = FSimFactionManager.GetFactionByDBID(protoCard.FactionID);
            if (faction == null)
            {
                CompleteTeaching();
                return;
            }

            // Now, select the proper faction, the rest of the flow should happen on the DeckBuilder's teach
            if (FApp.HUD.PageCollection.OnStage)
            {
                // Already on the right faction's collection: hand off straight away and skip the
                // selector steps.
                if (FApp.HUD.PageCollection.Faction != faction)
                {
                    AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.RewardCardFlow.Teach001.Details"),
                                null, null, InnerDock.DownLeft, null).OffsetX = 170.0f;

                    AddTeachClick(() => { return FApp.HUD.PageCollection.CollectionBackButton; },
                        () => { return FApp.HUD.PageCollection.CollectionBackButton.Collider; }, null, false);
                }
                else
                {
                    AddTeachMethodCall(() =>
                    {
                        FApp.HUD.PageCollection.BeginTeaching("RewardCardFlow", NextTeachStep);
                    });
                    return;
                }
            }


            AddTeachMethodCall(() =>
            {
                FCollectionSelectorEntry entry = FApp.HUD.PageCollectionSelector.GetCollectionEntryByFaction(faction);
                if (entry == null)
                {
                    CompleteTeaching();
                    return;
                }

                // Do the actual work for getting to the pane..
                FApp.HUD.PageCollectionSelector.CollectionEntryGrid.AllowDragging = false;
                FApp.HUD.PageCollectionSelector.ScrollToEntry(entry);
                // Add in a delay, to make sure the scroll action finishes.
                AddTeachDelay(0.1f);

                AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.RewardCardFlow.Teach002.Details"),
                                null, null, InnerDock.UpRight, null);

                AddTeachClick(entry, entry.Collider, null, true, true, false, false);

                AddTeachMethodCall(() =>
                {
                    // Re-enable any dragging as the dialogue in question might not have any exit path based on page interactivity
                    FApp.HUD.PageCollectionSelector.CollectionEntryGrid.AllowDragging = true;

                    // Now we hand off the teaching component to our partner in crime, FPageCollection!
                    FApp.HUD.PageCollection.BeginTeaching("RewardCardFlow", NextTeachStep);
                });
            });
        });
    }

    /// <summary>
    /// Steps are queued only if the player has a current sim deck with FactionID 1 and both the
    /// CardCollection and Multiplayer entries exist. The deferred step checks which collection page
    /// is up and adds only the steps still needed before selecting the deck and handing off to the
    /// deck builder.
    /// </summary>
    protected void SetupCardReplaceFlow()
    {
        if (FApp.PlayerMeta == null) { return; }
        if (FApp.PlayerMeta.SimDecks.Decks.Count == 0) { return; }
        if (FApp.PlayerMeta.GetCurrentSimDeck() == null) { return; }
        if (FApp.PlayerMeta.GetCurrentSimDeck().FactionID != 1)
        {
            return;
        }

        // Cross our fingers, we should be clean..
        FSpindleEntry entry = GetSpindleEntry(Modes.CardCollection);
        FSpindleEntry MPEntry = GetSpindleEntry(Modes.Multiplayer);

        if(MPEntry == null || entry == null)
        {
            return;
        }

        if (mMode != Modes.CardCollection)
        {
            SetupChangeMode(Modes.CardCollection, FLoc.GetString("FlowProgress.CardReplace.Teach001.Details"));
        }

        // Ok, first things first, we gotta trigger the faction collection entry on the Main Collection Page
        AddTeachMethodCall(() =>
        {
            if(FApp.HUD.PageCollection.OnStage)
            {
                AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.CardReplace.Teach002.Details"),
                                null, null, InnerDock.UpRight, null);

                AddTeachClick(() => { return FApp.HUD.PageCollection.CollectionBackButton; },
                    () => { return FApp.HUD.PageCollection.CollectionBackButton.Collider; }, null, false);

                FApp.HUD.PageCollectionSelector.ScrollToEntry(FApp.HUD.PageCollectionSelector.DeckEditorEntry);
                AddTeachDialogueClose();
            }

            // We still need to process...
            if(FApp.HUD.PageDeckEditorPicker.OnStage == false &&
                FApp.HUD.PageDeckBuilder.OnStage == false)
            {
                AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.CardReplace.Teach003.Details"),
                                null, null, InnerDock.UpRight, null);
            
                FApp.HUD.PageCollectionSelector.CollectionEntryGrid.AllowDragging = false;
                AddTeachClick(() => { return FApp.HUD.PageCollectionSelector.DeckEditorEntry; },
                    () => { return FApp.HUD.PageCollectionSelector.DeckEditorEntry.Collider; }, null, false);
                AddTeachDialogueClose();

                AddTeachMethodCall(() => 
                {
                    FApp.HUD.PageCollectionSelector.CollectionEntryGrid.AllowDragging = true;
                });
            }

            // OR
            // We're on the DeckEditor Picker
            if (FApp.HUD.PageDeckBuilder.OnStage == false)
            {
                AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.CardReplace.Teach004.Details"),
                              null, null, InnerDock.UpRight, null);

                FApp.HUD.PageDeckEditorPicker.DeckList.AllowDragging = false;
                AddTeachClick(FApp.HUD.PageDeckEditorPicker.DeckSelectionForCardReplaceFlow, GetDeckPickerEntryCollider, null, false);

                AddTeachDialogueClose();

                AddTeachMethodCall(() =>
                {
                    FApp.HUD.PageDeckEditorPicker.DeckList.AllowDragging = true;
                });
            }

            AddTeachMethodCall(() =>
            {
                // Sets our picker state, so that the proper starting hand is there for the FTUE
                FApp.HUD.PageCollectionSelector.SelectDeckToEdit();

                // OK, we've gotten ourselves to the right sim deck then... hand off teaching to the pageDeckBuilder
                FApp.HUD.PageDeckBuilder.BeginTeaching("CardReplaceFlow", NextTeachStep);
            });
        });
    }

    protected void SetupCraftingAnnounceFlow()
    {
        // if we are not on the multiplayer page, change modes.
        if (mMode != Modes.Multiplayer)
        {
            SetupChangeMode(Modes.Multiplayer, FLoc.GetString("FlowProgress.RandomCrafting.ChangeMode"));
        }

        AddTeachMethodCall(() =>
        {
            FApp.HUD.PageMultiplayer.BeginTeaching("CraftingAnnounce", NextTeachStep);
        });

        // add a delay that completes when the multiplayer page finishes its teaching
        AddTeachDelay(-1.0f);

        // by finalizing, we have set the value so we can't repeat this announce. Clear our allowForceFlow flag so we can go back to normal flow when we reconnect later
        AddTeachMethodCall(() =>
        {
            ResetFlows();
        });
    }

    /// <summary>
    /// Click-target resolver for the deck picker: the collider of the entry
    /// DeckSelectionForCardReplaceFlow returns, or null when there is none.
    /// </summary>
    protected FUICollider GetDeckPickerEntryCollider()
    {
        FDeckPickerEntry2 entry = FApp.HUD.PageDeckEditorPicker.DeckSelectionForCardReplaceFlow();
        FUICollider ret = null;
        if (entry != null)
        {
            ret = entry.Collider;
        }
        return ret;
    }

    /// <summary>
    /// Runs after the deck builder's card replace: wait for NextTeachStep, end teaching if the
    /// replacement did not succeed, then branch. The branch is chosen when these steps are queued:
    /// with a Council level finished, CouncilCampaignOption2 is marked and the player goes to
    /// Multiplayer; otherwise the solo page navigates to the Council campaign.
    /// </summary>
    protected void SetupCardReplaceFlow1()
    {
        // we need to get back from the FTUE deck selection & card collection page1
        AddTeachDelay(-1.0f);
        AddTeachMethodCall(() =>
        {
            if(FApp.HUD.PageDeckBuilder.CardReplaceSucceed == false)
            {
                CompleteTeaching();
            }
        });

        int ignorePrivateMissions = 0;
        int finishedCouncilLevels = FApp.GetLastLevelFinished("CouncilCampaign", out ignorePrivateMissions);
        if(finishedCouncilLevels >= 1)
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CouncilCampaignOption2);

            // Props to the user for knowning this already
            SetupChangeMode(Modes.Multiplayer, FLoc.GetString("FlowProgress.CardReplace.Teach007.Details_Alt"));

            // now we're at right place, we need to notify user to wait for rest of FTUE by clicking the multiplayer button.
            AddTeachMethodCall(() =>
            {
                AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.CardReplace.Teach008.Details_Alt"),
                                null, null, InnerDock.UpRight, null);

                DoAddTeachClicks();
                AddTeachDialogueClose();
                
                ResetFlows();
            });
        }
        else
        {
            SetupChangeMode(Modes.Solo, FLoc.GetString("FlowProgress.CardReplace.Teach007.Details"));

            AddTeachMethodCall(() =>
            {
                FApp.HUD.PageSolo.TeachNavigateToCampaign("CouncilCampaign", NextTeachStep);
            });
            AddTeachDelay(-1f);

            // by finalizing, we have set the value so we can't repeat this announce. Clear our allowForceFlow flag so we can go back to normal flow when we reconnect later
            AddTeachMethodCall(() =>
            {
                AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.CardReplace.Teach009.Details"),
                                null, null, InnerDock.UpRight, null);
            
                DoAddTeachClicks();
                AddTeachDialogueClose();

                ResetFlows();
            });
        }
    }

    /// <summary>
    /// Gathers every spindle entry plus the controls currently on stage on the options button and
    /// the multiplayer, quest and solo pages, then hands them to AddTeachClicks with the solo Play
    /// button in the extra node list. Callers run it inside method call steps, so it sees the pages
    /// as they are at that point.
    /// </summary>
    private void DoAddTeachClicks(bool ignoreDialogOverlapCheck = false)
    {
        if (FApp.HUD == null || FApp.HUD.PageMultiplayer == null) { return; }

        List<FTeachingClicks.ClickData> clickData = new List<FTeachingClicks.ClickData>();

        foreach (FSpindleEntry entry in mSpindleEntries)
        {
            clickData.Add(new FTeachingClicks.ClickData(entry, entry.Collider, true));
        }
        if (mButtonOption != null && mButtonOption.OnStage)
        {
            clickData.Add(new FTeachingClicks.ClickData(mButtonOption, mButtonOption.Collider, false));
        }

        if (FApp.HUD.PageMultiplayer.OnStage)
        {
            if (FApp.HUD.PageMultiplayer.PlayDeck.SelectDeckEntry.OnStage)
            {
                clickData.Add(new FTeachingClicks.ClickData(FApp.HUD.PageMultiplayer.PlayDeck.SelectDeckEntry,
                                                 FApp.HUD.PageMultiplayer.PlayDeck.SelectDeckEntry.Collider, false));
            }
            if (FApp.HUD.PageMultiplayer.PlayDeck.ButtonSelectDeck.OnStage)
            {
                clickData.Add(new FTeachingClicks.ClickData(FApp.HUD.PageMultiplayer.PlayDeck.ButtonSelectDeck,
                                                 FApp.HUD.PageMultiplayer.PlayDeck.ButtonSelectDeck.Collider, false));
            }
            if (FApp.HUD.PageMultiplayer.PlayDeck.ButtonPlay.OnStage)
            {
                clickData.Add(new FTeachingClicks.ClickData(FApp.HUD.PageMultiplayer.PlayDeck.ButtonPlay,
                                                 FApp.HUD.PageMultiplayer.PlayDeck.ButtonPlay.Collider, false));
            }
            if (FApp.HUD.PageMultiplayer.PlayDeck.DuelChestButton.OnStage)
            {
                clickData.Add(new FTeachingClicks.ClickData(FApp.HUD.PageMultiplayer.PlayDeck.DuelChestButton,
                                                FApp.HUD.PageMultiplayer.PlayDeck.DuelChestButton.Collider, false));
            }
            if (FApp.HUD.PageMultiplayer.OpenPackButton.OnStage)
            {
                clickData.Add(new FTeachingClicks.ClickData(FApp.HUD.PageMultiplayer.OpenPackButton,
                                                            FApp.HUD.PageMultiplayer.OpenPackButton.Collider, false));
            }

            if (FApp.HUD.PageMultiplayer.PunchCardButton.OnStage)
            {
                clickData.Add(new FTeachingClicks.ClickData(FApp.HUD.PageMultiplayer.PunchCardButton,
                                                            FApp.HUD.PageMultiplayer.PunchCardButton.Collider, false));
            }

            if (FApp.HUD.PageMultiplayer.OfferButton.OnStage)
            {
                clickData.Add(new FTeachingClicks.ClickData(FApp.HUD.PageMultiplayer.OfferButton,
                                                            FApp.HUD.PageMultiplayer.OfferButton.Collider, false));
            }
        }

        if (FApp.HUD.PageQuest.OnStage)
        {
            foreach (FQuestItem item in FApp.HUD.PageQuest.QuestItems)
            {
                // Quest items go in with a null collider.
                clickData.Add(new FTeachingClicks.ClickData(item, null, true));
            }
        }

        if (FApp.HUD.PageSolo.OnStage)
        {
            if (FApp.HUD.PageSolo.PlayDeck.OnStage)
            {
                clickData.Add(new FTeachingClicks.ClickData(FApp.HUD.PageSolo.PlayDeck.ButtonPlay, FApp.HUD.PageSolo.PlayDeck.ButtonPlay.Collider, false));
                if (FApp.HUD.PageSolo.PlayDeck.SelectDeckEntry.OnStage)
                {
                    clickData.Add(new FTeachingClicks.ClickData(FApp.HUD.PageSolo.PlayDeck.SelectDeckEntry, FApp.HUD.PageSolo.PlayDeck.SelectDeckEntry.Collider, false));
                }
                if (FApp.HUD.PageSolo.PlayDeck.ButtonSelectDeck.OnStage)
                {
                    clickData.Add(new FTeachingClicks.ClickData(FApp.HUD.PageSolo.PlayDeck.ButtonSelectDeck, FApp.HUD.PageSolo.PlayDeck.ButtonSelectDeck.Collider, false));
                }
            }
            if (FApp.HUD.PageSolo.CampaignCloseButton.OnStage)
            {
                clickData.Add(new FTeachingClicks.ClickData(FApp.HUD.PageSolo.CampaignCloseButton, FApp.HUD.PageSolo.CampaignCloseButton.Collider, false));
            }
            if (FApp.HUD.PageSolo.ChallengeCloseButton.OnStage)
            {
                clickData.Add(new FTeachingClicks.ClickData(FApp.HUD.PageSolo.ChallengeCloseButton, FApp.HUD.PageSolo.ChallengeCloseButton.Collider, false));
            }
        }

        AddTeachClicks(clickData, ignoreDialogOverlapCheck, null, null, new List<FNode> { FApp.HUD.PageSolo.PlayDeck.ButtonPlay });
    }

    /// <summary>
    /// Store hand-off: switch to Store if needed, let the store page teach FTUEBuyChest, wait for
    /// NextTeachStep, then reset flows.
    /// </summary>
    protected void SetupStoreAnnounceFlow()
    {
        // if we are not on the store page, change modes.
        if (mMode != Modes.Store)
        {
            SetupChangeMode(Modes.Store, FLoc.GetString("Store.FTUEBuyChest.Teach000.Dialogue"));
        }

        AddTeachMethodCall(() =>
        {
            FApp.HUD.PageStore.BeginTeaching("FTUEBuyChest", NextTeachStep);
        });

        // add a delay that completes when the store page finishes its teaching
        AddTeachDelay(-1f);
        /*
         * Finalize
         */

        // by finalizing, we have set the value so we can't repeat this announce. Clear our allowForceFlow flag so we can go back to normal flow when we reconnect later
        AddTeachMethodCall(() =>
        {
            ResetFlows();
        });
    }

    /// <summary>
    /// Multiplayer hand-off for the OpenPack teaching, with the same wait and final reset.
    /// </summary>
    protected void SetupStoreAnnounceFlow1()
    {
        // if we are not on the multiplayer page, change modes.
        if (mMode != Modes.Multiplayer)
        {
            SetupChangeMode(Modes.Multiplayer, FLoc.GetString("Store.FTUEBuyChest.Teach003.Dialogue"));
        }

        AddTeachMethodCall(() =>
        {
            FApp.HUD.PageMultiplayer.BeginTeaching("OpenPack", NextTeachStep);
        });

        // add a delay that completes when the multiplayer page finishes its teaching
        AddTeachDelay(-1f);

        /*
         * Finalize
         */

        // by finalizing, we have set the value so we can't repeat this announce. Clear our allowForceFlow flag so we can go back to normal flow when we reconnect later
        AddTeachMethodCall(() =>
        {
            ResetFlows();
        });
    }

    /// <summary>
    /// Store hand-off for FTUESecondBuyChest, with the same wait and final reset.
    /// </summary>
    protected void SetupSecondStoreAnnounceFlow()
    {
        // if we are not on the store page, change modes.
        if (mMode != Modes.Store)
        {
            SetupChangeMode(Modes.Store, FLoc.GetString("Store.FTUESecondBuyChest.Teach000.Dialogue"));
        }

        AddTeachMethodCall(() =>
        {
            FApp.HUD.PageStore.BeginTeaching("FTUESecondBuyChest", NextTeachStep);
        });

        // add a delay that completes when the store page finishes its teaching
        AddTeachDelay(-1f);
        /*
         * Finalize
         */

        // by finalizing, we have set the value so we can't repeat this announce. Clear our allowForceFlow flag so we can go back to normal flow when we reconnect later
        AddTeachMethodCall(() =>
        {
            ResetFlows();
        });
    }
    /// <summary>
    /// Multiplayer hand-off for OpenPack1, with the same wait and final reset.
    /// </summary>
    protected void SetupSecondStoreAnnounceFlow1()
    {
        // if we are not on the multiplayer page, change modes.
        if (mMode != Modes.Multiplayer)
        {
            SetupChangeMode(Modes.Multiplayer, FLoc.GetString("Store.FTUESecondBuyChest.Teach003.Dialogue"));
        }

        AddTeachMethodCall(() =>
        {
            FApp.HUD.PageMultiplayer.BeginTeaching("OpenPack1", NextTeachStep);
        });

        // add a delay that completes when the multiplayer page finishes its teaching
        AddTeachDelay(-1f);

        /*
         * Finalize
         */

        // by finalizing, we have set the value so we can't repeat this announce. Clear our allowForceFlow flag so we can go back to normal flow when we reconnect later
        AddTeachMethodCall(() =>
        {
            ResetFlows();
        });
    }

    /// <summary>
    /// Switches to quests, waits 0.3 seconds, then shows a dialogue anchored on the quest item with
    /// DBID 50 (null if not listed) and resets flows after it.
    /// </summary>
    protected void SetupDailyQuestAnnounceFlow()
    {
        // if we are not on the daily quests page, change modes.
        if (mMode != Modes.DailyQuests)
        {
            SetupChangeMode(Modes.DailyQuests, FLoc.GetString("FlowProgress.Quests.Teach001.Details"));
        }

        AddTeachDelay(0.3f);
        AddTeachMethodCall(() =>
        {
            FQuestItem quest = FApp.HUD.PageQuest.GetQuestItem(50);
            // Move the Y position up higher than the quest
            AddTeachDialogue(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.Quests.Teach002.Details"),
                                null, quest, InnerDock.UpCenter, null, false, false);

            AddTeachMethodCall(() =>
            {
                ResetFlows();
            });
        });
    }

    /// <summary>
    /// Every way out of this dialog (close button, screen tap, keys, OK) calls ResetFlows.
    /// </summary>
    protected void SetupAndPushWelcomWeekDialog()
    {
        Action buttonAction = () =>
        {
            ResetFlows();
        };

        Vector2 avatarSize = new Vector2(340, 512);
        Vector2 avatarOffset = new Vector2(-350, 0);

        FSprite avatar = new FSprite("HeadmasterTeachIngame.png");
        string title = FLoc.GetString("FlowProgress.Quests.Teach002.Title");
        string details = FLoc.GetString("FlowProgress.Quests.Teach002.Details");
        FPageOkDialog dialog = new FPageOkDialog("WelcomeWeekDialog");
        dialog.SetupBackground(new Vector2(1100, 832), "DialogBackground004.png", string.Empty, 32);
        dialog.TurnOnCloseButton(true, buttonAction);
        dialog.SetupScreenCollider(true, buttonAction);
        dialog.SetupVisual(avatar, avatarSize, avatarOffset);
        dialog.SetupText(title, details,
            48, FColorNames.Get("UIBody"), true, new Vector2(688, 500), new Vector2(176, 0), InnerDock.UpCenter);
        dialog.SetupKeyActions(buttonAction, buttonAction);
        dialog.SetupSingleButton(FLoc.GetString("OkButton"), buttonAction);
        dialog.Finish();
        dialog.TransitionStyle = FUIPage.TransitionStyles.Fade;
        FApp.HUD.PushPage(dialog, true, false);
    }

    /// <summary>
    /// Nothing is queued when there is no collection entry or the player has no decks. Like the
    /// card replace flow, it leaves a collection page if one is up, clicks the deck editor entry
    /// and a deck in the picker as needed, then hands off to the deck builder's DeckEditFlow.
    /// </summary>
    protected void SetupDeckEditReminderFlow()
    {
        // Announce works if they haven't been to the Deck Editor yet and have seen cards.
        // User should be unlikely to hit this...
        FSpindleEntry entry = GetSpindleEntry(Modes.CardCollection);
        if (entry == null)
        {
            return;
        }

        // Empty account...?
        if (FApp.PlayerMeta.SimDecks.Decks.Count == 0)
        {
            return;
        }

        if (mMode != Modes.CardCollection)
        {
            SetupChangeMode(Modes.CardCollection, FLoc.GetString("FlowProgress.DeckEditReminder.Teach001.Details"));
        }
        
        AddTeachMethodCall(() =>
        {
            if (FApp.HUD.PageCollection.OnStage)
            {
                AddTeachClick(() => {return FApp.HUD.PageCollection.CollectionBackButton;}, () => {return FApp.HUD.PageCollection.CollectionBackButton.Collider;}, null, false);
                FApp.HUD.PageCollectionSelector.ScrollToEntry(FApp.HUD.PageCollectionSelector.DeckEditorEntry);
            }

            // We still need to process...
            if (FApp.HUD.PageDeckEditorPicker.OnStage == false &&
                FApp.HUD.PageDeckBuilder.OnStage == false)
            {
                AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.DeckEditReminder.Teach002.Details"),
                                null, null, InnerDock.Top, null);
                AddTeachClick(() => { return FApp.HUD.PageCollectionSelector.DeckEditorEntry; }, () => { return FApp.HUD.PageCollectionSelector.DeckEditorEntry.Collider; }, null, false);
            }

            // OR
            // We're on the DeckEditor Picker
            if (FApp.HUD.PageDeckBuilder.OnStage == false)
            {
                AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.DeckEditReminder.Teach002.Details"),
                                null, null, InnerDock.Top, null);
                AddTeachClick(() => { return FApp.HUD.PageDeckEditorPicker.DeckSelectionForDeckEditFlow(); }, () => { return FApp.HUD.PageDeckEditorPicker.DeckSelectionForDeckEditFlow().Collider; }, null, false);
            }

            AddTeachMethodCall(() =>
            {
                // Sets our picker state, so that the proper starting hand is there for the FTUE
                FApp.HUD.PageCollectionSelector.SelectDeckToEdit();

                // OK, we've gotten ourselves to the right sim deck then... hand off teaching to the pageDeckBuilder
                FApp.HUD.PageDeckBuilder.BeginTeaching("DeckEditFlow", NextTeachStep);
            });
        });
    }

    /// <summary>
    /// Runs after the deck builder's deck edit: wait for NextTeachStep, end teaching if the edit
    /// did not succeed, switch to Multiplayer, show the dialogue, then offer free clicks and reset
    /// flows.
    /// </summary>
    protected void SetupDeckEditReminderFlow1()
    {
        // we need to get back from the FTUE deck selection & card collection page
        AddTeachDelay(-1.0f);
        AddTeachMethodCall(() =>
        {
            if(FApp.HUD.PageDeckBuilder.DeckEditSucceed == false)
            {
                CompleteTeaching();
            }
        });

        // User should be ready to go for MP now, as they've built up a deck
        SetupChangeMode(Modes.Multiplayer, FLoc.GetString("FlowProgress.DeckEditReminder.Teach004.Details"));
        // now we're at right place, we need to notify user to wait for rest of FTUE by clicking the multiplayer button.
        AddTeachDialogueNonModal(cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.DeckEditReminder.Teach005.Details"),
                        null, null, InnerDock.UpRight, null);

        AddTeachMethodCall(() =>
        {
            DoAddTeachClicks();
            AddTeachDialogueClose();

            ResetFlows();
        });
    }

    /// <summary>
    /// Solo hand-off for CouncilReminderFlow; progress is marked only after the solo page finishes.
    /// </summary>
    protected void SetupCouncilCampaignReminderFlow()
    {
        if (mMode != Modes.Solo)
        {
            SetupChangeMode(Modes.Solo, FLoc.GetString("Solo.CouncilReminderFlow.Dialogue"));
        }

        AddTeachMethodCall(() =>
        {
            FApp.HUD.PageSolo.BeginTeaching("CouncilReminderFlow", NextTeachStep);
        });

        // add a delay that completes when the solo page finishes its teaching
        AddTeachDelay(-1f);

        // by finalizing, we have set the value so we can't repeat this announce. Clear our allowForceFlow flag so we can go back to normal flow when we reconnect later
        AddTeachMethodCall(() =>
        {
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.CouncilCampaignReminder);
            ResetFlows();
        });
    }

    /// <summary>
    /// Quest-page hand-off for RedeemTeachingQuest; no progress bit is marked.
    /// </summary>
    protected void SetupTeachingQuestRedemptionFlow()
    {
        if (mMode != Modes.DailyQuests)
        {
            SetupChangeMode(Modes.DailyQuests, FLoc.GetString("FlowProgress.TeachingQuestRedemption.Teach001.Details"));
        }

        AddTeachMethodCall(() =>
        {
            FApp.HUD.PageQuest.BeginTeaching("RedeemTeachingQuest", NextTeachStep);
        });

        // add a delay that completes when the quest page finishes its teaching
        AddTeachDelay(-1f);

        /*
         * Finalize
         */

        // by finalizing, we have set the value so we can't repeat this announce. Clear our allowForceFlow flag so we can go back to normal flow when we reconnect later
        AddTeachMethodCall(() =>
        {
            ResetFlows();
        });
    }

    protected void SetupDailyQuestRedemptionFlow()
    {
        // if we are not on the daily quests page, change modes.
        if (mMode != Modes.DailyQuests)
        {
            SetupChangeMode(Modes.DailyQuests, FLoc.GetString("FlowProgress.QuestRedemption.Teach001.Details"));
        }

        AddTeachMethodCall(() =>
        {
            FApp.HUD.PageQuest.BeginTeaching("RedeemQuest", NextTeachStep);
        });

        // add a delay that completes when the quest page finishes its teaching
        AddTeachDelay(-1f);
            
        /*
         * Finalize
         */

        // by finalizing, we have set the value so we can't repeat this announce. Clear our allowForceFlow flag so we can go back to normal flow when we reconnect later
        AddTeachMethodCall(() =>
        {
            // Mark it completed now... feels more proper than at the very top.
            FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DailyQuestRedemption);
            ResetFlows();
        });
    }

    /// <summary>
    /// Multiplayer hand-off; the DuelChest.Teach000Displayed teach resource is set only when the
    /// mode-change steps were queued. ResetFlows is queued as a further step when the outer step
    /// runs.
    /// </summary>
    protected void SetupDuelChestAnnounceFlow()
    {
        // if we are not on the multiplayer page, change modes.
        if (mMode != Modes.Multiplayer)
        {
            SetupChangeMode(Modes.Multiplayer, FLoc.GetString("FlowProgress.DuelChest.Teach000.Details"));
            FPageShell.AddTeachResource("DuelChest.Teach000Displayed", true);
        }

        AddTeachMethodCall(() =>
        {
            FApp.HUD.PageMultiplayer.BeginTeaching("DuelChestAnnounce", NextTeachStep);
        });

        // add a delay that completes when the multiplayer page finishes its teaching
        AddTeachDelay(-1f);

        AddTeachMethodCall(() =>
        {
            AddTeachMethodCall(() =>
            {
                ResetFlows();
            });
        });
    }

    /// <summary>
    /// Undoes BeginTeaching's depth change, resyncs page depths and clears mTeachText.
    /// </summary>
    public override void CompleteTeaching()
    {
        base.CompleteTeaching();

        FApp.HUD.HackAllPageDepths(false);
        FApp.HUD.SyncPageDepths();
        mTeachText = null;
    }
}
