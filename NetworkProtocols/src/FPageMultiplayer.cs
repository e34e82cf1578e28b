/*
 * Runs the multiplayer home page: a play-deck panel, a bottom row of reward buttons (open pack,
 * gem pass, punch-card chest, snack box, offer), a watch-video button and a crafting panel.
 * HandleUpdate refreshes each chest's state and text every frame and calls LayoutContent only when
 * the offer button's visibility flips. LayoutContent stacks the buttons for unlocked features and
 * lays the play deck over them. HandleOpenPack queues a pack name and sends the open command, and
 * HandleOpenPackResult takes the front name to title the rewards page. Server state events show or
 * hide the matchmaking UI, and a self-rescheduling action animates pooled avatars behind the
 * contents.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using TangoSim;
using TangoMeta;
using Assets.Scripts;

public class FPageMultiplayer : FPageGameMode
{
	// MULTIPLAYER
	protected enum OfferStates
	{
		None,
		Debug,
		StarterPack,
		SaleItem,
	}

	/// <summary>
	/// Mode index returned by AddMode in AddTabs. It stays -1 until then, so IsInPVP and the other
	/// mMode comparisons are false before the PVP tab exists.
	/// </summary>
	protected int mModePVP = -1;

	protected const int cContentsYOffset = 40;

	protected FSlicedSprite mFeatureLockedBackground;
	protected FLabel mFeatureLockedLabel;
	protected FLabel mFeatureUnavailableLabel;
	
	protected FPanelPlayDeck mPlayDeck;
	protected Vector2 mPlayDeckSize = Vector2.zero;
	/// <summary>
	/// Set in LayoutPlayDeck: false unless the game mode is solo skirmish and
	/// CalculatePlayDeckLocal returns true. It selects the local variants of the play-button label.
	/// </summary>
	protected bool mPlayDeckLocal;

	protected FPanelCraftingSimple mCraftingSimple;
	protected FGameObjectNode mCraftingCollectHighlight;

	protected FNode mNodeDebug;
	protected FUIButton mSlideButton;
	protected FSlicedSprite mNodeDebugBackground;
	protected FUIScrollListGrid mDebugButtonList;
	protected FUIButton mSkirmishMapButton;
	protected FUIButton mManualServerButton;
	protected FUIButton mButtonHost;
	protected FUIButton mButtonJoin;
	protected FUIButton mButtonMatchmake;
	protected FPageMatchmaking mMatchmakingDialog;
	protected bool mSlideOpen = true;
	/// <summary>
	/// float.MinValue is a sentinel meaning the debug panel's resting y has not been captured yet;
	/// HandleSlideRelease records the real value on its first press and slides relative to it
	/// afterwards.
	/// </summary>
	protected float mSlideInitialY = float.MinValue;

	protected FRandom mAvatarEventRandom;
	protected List<FNode> mAvatarEventItems = new List<FNode>();
	/// <summary>
	/// Avatar animation pool. A spawned node moves from the inactive list to the active list, and
	/// back again when its fly-out sequence ends, so nodes are reused by later spawns instead of
	/// being rebuilt.
	/// </summary>
	protected List<FMatchmakingAvatarEventNode> mActiveAvatarEvents = new List<FMatchmakingAvatarEventNode>();
	protected List<FMatchmakingAvatarEventNode> mInactiveAvatarEvents = new List<FMatchmakingAvatarEventNode>();

	public bool ShowOfferButtonDebug;
	/// <summary>
	/// The offer-button visibility that LayoutContent last ran with. HandleUpdate compares it with
	/// ShouldShowOfferButton every frame and relays out the page only when the two differ.
	/// </summary>
	protected bool mShowOfferButton = false;
	protected OfferStates mOfferState = OfferStates.None;
	protected FUIButton mOfferButton;
	protected FGameObjectNode mOfferButtonHighlight;
	protected FSprite mOfferButtonForeground;
	protected FLabel mOfferButtonText;

	public const string cHomePageHighlightFX = "Prefabs/UI/FXHomeBoxGlow";
	public const string cHomePageChestHighlightFX = "Prefabs/UI/FXChestsHighlight";
	protected FUIButton mWatchVideoButton;
	protected FSprite mWatchVideoCountBackground;
	protected FLabel mWatchVideoCountText;
	protected FSprite mWatchVideoIcon;
	protected FLabel mWatchVideoText;
	/// <summary>
	/// Seconds until the next gold-video claim. RefreshWatchVideoButton writes it only when no
	/// reward is pending; it is -1 until then. HandleWatchGoldVideoButton reads it to choose
	/// between the limit dialog and the unavailable dialog.
	/// </summary>
	protected float mSecUntilNextClaim = -1;
	
	protected FUIButton mOpenPackButton;
	protected FGameObjectNode mOpenPackHighlight;
	protected FSprite mOpenPackIcon;
	protected FSprite mOpenPackCountBackground;
	protected FLabel mOpenPackCountText;
	protected FLabel mOpenPackText;
	protected FLabel mOpenPackNoPacksText;
	/// <summary>
	/// Names of packs sent to the server for opening, in send order. HandleOpenPack appends to the
	/// end and the two-argument HandleOpenPackResult reads and removes index 0, so results are
	/// titled first in, first out.
	/// </summary>
	protected List<string> mOpeningPackNames = new List<string>();
	public bool HasOpeningPackNames { get { return mOpeningPackNames.Count > 0; } }
	public bool OpenMostRecentPack { get; set; }

	protected FUIButton mPunchCardButton;
	protected FGameObjectNode mPunchCardHighlight;
	protected FSprite mPunchCardIcon;
	protected FLabel mPunchCardButtonTitle;
	protected FLabel mPunchCardText;
	protected FSprite mPunchCardCountBackground;
	protected FLabel mPunchCardCountText;
	/// <summary>
	/// Name of the first punch-card chest known to the reward chest manager, set in the
	/// constructor. It stays empty when the manager lists no punch-card chests.
	/// </summary>
	protected string mPunchCardID = string.Empty;
	
	protected FUIButton mSnackBoxButton;
	protected FGameObjectNode mSnackBoxHighlight;
	protected FSprite mSnackBoxIcon;
	protected FLabel mSnackBoxTitle;
	protected FLabel mSnackBoxText;
	/// <summary>
	/// Written by UpdateSnackBox from the chest's cooldown and read by HandleSnackBoxButton to
	/// decide between claiming and showing the cooldown dialog. The hidden-button paths of
	/// UpdateSnackBox leave it at its last value.
	/// </summary>
	protected bool mCanClaimSnackBox;
	protected FSprite mSnackBoxCountBackground;
	protected FLabel mSnackBoxCountText;
	protected string mSnackBoxID = string.Empty;

	protected FUIButton mGemPassButton;
	protected FGameObjectNode mGemPassClaimHighlight;
	protected FSprite mGemPassIcon;
	protected FLabel mGemPassButtonTitle;
	protected FUIProgressBar mGemPassClaimProgress;
	protected FLabel mGemPassText;

	protected FNodeStack mBottomButtons;
	
	/// <summary>
	/// Last visual state applied to a chest button. NotSet differs from both computed states, so
	/// the first update after construction, or after the button was hidden, always reapplies its
	/// background, glow and badge.
	/// </summary>
	private enum UIChestState
	{
		NotSet,
		Ready,
		NotReady,
	}
	
	private UIChestState mPunchCardUIState = UIChestState.NotSet;
	private UIChestState mSnackBoxUIState = UIChestState.NotSet;
	private UIChestState mGemClaimUIState = UIChestState.NotSet;
	
	/// <summary>
	/// Builds every widget once and wires its handlers; positions come later from LayoutContent. It
	/// also subscribes to the server game manager's state and cancel events, so the matchmaking UI
	/// follows the server state from construction on.
	/// </summary>
	public FPageMultiplayer(string name) : base(name, false)
	{
		mFeatureLockedBackground = new FSlicedSprite(name + ".FeatureLockedBackground",
													 "DialogBackground004.png");

		mFeatureLockedLabel = new FLabel(name + ".FeatureLockedLabel",
										 "DefaultStyle",
										 string.Empty,
										 48,
										 true,
										 true,
										 false);
		mFeatureLockedLabel.Color = FColorNames.Get("UIBody");

		mFeatureUnavailableLabel = new FLabel(name + ".FeatureUnavailableLabel",
											  "DefaultStyle",
											  FLoc.GetString("DeckBuilder.FeatureUnavailable"),
											  48,
											  true,
											  true,
											  false);
		mFeatureUnavailableLabel.Color = FColorNames.Get("UIBody");
		
		mPlayDeck = new FPanelPlayDeck(name + ".PlayDeck", true, "FrameLight3.png");
		// The play deck reports deck changes, play presses, presses while play is disabled, and
		// cancel presses back to this page through these four handlers.
		mPlayDeck.AddDeckChangedEvent(HandleDeckChangedEvent);
		mPlayDeck.AddPlayEvent(HandlePlayEvent);
		mPlayDeck.AddPlayDisabledEvent(HandlePlayDisabledEvent);
		mPlayDeck.AddCancelEvent(HandleCancelMatchmaking);

		mNodeDebug = new FNode(name + ".Debug");
		
		mSlideButton = new FUIButton(name + ".SlideButton");
		mSlideButton.SetBackground("SpindleButtonNext.png");
		mSlideButton.AddHandleRelease(HandleSlideRelease);
		mSlideButton.SetParent(mNodeDebug);
		mSlideButton.Rotation = 90.0f;
		
		mNodeDebugBackground = new FSlicedSprite(name + ".DebugBackground", "BlackSquare.png");
		// The black background and the scroll grid both fill the debug node, and the grid is added
		// after the background.
		mNodeDebugBackground.ExpandToFill(mNodeDebug);
		mNodeDebugBackground.SetParent(mNodeDebug);
		
		mDebugButtonList = new FUIScrollListGrid(name + ".DebugButtons",
												 FUIScrollListGrid.Orientations.Vertical);
		mDebugButtonList.ExpandToFill(mNodeDebug);
		mDebugButtonList.SetParent(mNodeDebug);

		mSkirmishMapButton = FUI.Buttons.AllocateStandardButton2("Multiplayer.ButtonMap"
			, delegate(FUIButton button, FTouch touch)
			{
				HandleButtonMap(button, touch);
			}
		);

		mManualServerButton = FUI.Buttons.AllocateStandardButton2("SimLobby.StartGame"
			, delegate(FUIButton button, FTouch touch)
			{
				HandleStartGameManualServerButton(button, touch);
			}
		);

		mButtonHost = FUI.Buttons.AllocateStandardButton2("HostButton"
			, delegate(FUIButton button, FTouch touch)
			{
				HandleHostGamesListGame(button, touch); 
			}
		);

		mButtonJoin = FUI.Buttons.AllocateStandardButton2("JoinButton"
			, delegate(FUIButton button, FTouch touch)
			{
				HandleJoinGameButton(button, touch);
			}
		);

		mButtonMatchmake = FUI.Buttons.AllocateStandardButton2("DuelButton"
			, delegate(FUIButton button, FTouch touch)
			{
				HandleStartGameSpitfireButton(button, touch);
			}
		);

		// The five debug buttons are added to the scroll grid in this order; each button's
		// delegate only forwards to the matching handler.
		mDebugButtonList.AddItem(new FUIScrollListItemButton2(mSkirmishMapButton));
		mDebugButtonList.AddItem(new FUIScrollListItemButton2(mManualServerButton));
		mDebugButtonList.AddItem(new FUIScrollListItemButton2(mButtonHost));
		mDebugButtonList.AddItem(new FUIScrollListItemButton2(mButtonJoin));
		mDebugButtonList.AddItem(new FUIScrollListItemButton2(mButtonMatchmake));
		
		mOfferButton = new FUIButton(name + ".OfferButton");
		mOfferButton.SetBackground("OpenPackBorder.png");
		mOfferButton.AddHandleRelease(HandleOfferButton);
		mOfferButton.ClearTooltip();
		mOfferButton.AddSmartTooltipLine("OfferButton.Rollover.Title");
		mOfferButton.AddSmartTooltipLine("OfferButton.Rollover.Details");
		mOfferButton.TooltipDock = OuterDock.Top;

		// The offer button's glow is parented here at construction; LayoutContent only docks it
		// and moves it to the bottom.
		mOfferButtonHighlight = new FGameObjectNode(cHomePageChestHighlightFX);
		mOfferButtonHighlight.SetParent(mOfferButton);

		mOfferButtonForeground = new FSprite("StarterPack001.png");
		mOfferButtonForeground.SetParent(mOfferButton);

		mOfferButtonText = new FLabel(name + ".OfferText",
									  "DefaultStyleStroke",
									  string.Empty,
									  36,
									  true,
									  true,
									  false);
		mOfferButtonText.Color = FColorNames.Get("UITitle");
		mOfferButtonText.SetParent(mOfferButton);
		
		mWatchVideoButton = new FUIButton(name + ".WatchVideoButton");
		mWatchVideoButton.SetBackground("VideoButtonBG.png");
		mWatchVideoButton.SetForeground("OpenPackBorder3.png");
		mWatchVideoButton.AddHandleRelease(HandleWatchGoldVideoButton);

		mWatchVideoIcon = new FSprite(name + ".WatchVideoForeground",
										  "VideoButtonFG.png");
		mWatchVideoIcon.SetParent(mWatchVideoButton);

		mWatchVideoText = new FLabel(name + ".WatchVideoText",
									  "DefaultStyleStroke",
									  string.Empty,
									  36,
									  true,
									  true,
									  false);
		mWatchVideoText.Color = FColorNames.Get("UIBody");
		mWatchVideoText.SetParent(mWatchVideoButton);

		// AllocateNewCount hands back a count label and its background through out parameters; the
		// background is the node this page attaches or detaches to show or hide the badge.
		FApp.HUD.AllocateNewCount(name + ".WatchVideoButtonCount",
								  out mWatchVideoCountText,
								  out mWatchVideoCountBackground);
		mWatchVideoCountBackground.SetParent(mWatchVideoButton);
		mWatchVideoCountBackground.DockInside(mWatchVideoButton,
											  InnerDock.TopRight,
											  48,
											  48);
		
		//Open Pack button
		mOpenPackButton = new FUIButton(name + ".OpenPackButton");
		mOpenPackButton.SetBackground("InkCrateBG.png");
		mOpenPackButton.SetForeground("OpenPackBorder2.png");
		mOpenPackButton.AddHandleRelease(HandleOpenPackButton);

		// Left unparented here: RefreshOpenPackButton attaches this glow only while the player has
		// at least one pack.
		mOpenPackHighlight = new FGameObjectNode(cHomePageChestHighlightFX);
		
		mOpenPackIcon = new FSprite(name + ".OpenPackIcon", "CardPack001.png");
		mOpenPackIcon.SetParent(mOpenPackButton);

		mOpenPackText = new FLabel(name + ".OpenPackText",
								   "DefaultStyleStroke",
								   FLoc.GetString("Multiplayer.OpenPackButton.OpenPack"),
								   36,
								   true,
								   true,
								   false);
		mOpenPackText.Color = FColorNames.Get("UITitle");
		mOpenPackText.SetParent(mOpenPackButton);

		FApp.HUD.AllocateNewCount(name + ".OpenPackNew",
								  out mOpenPackCountText,
								  out mOpenPackCountBackground);
		mOpenPackCountBackground.SetParent(mOpenPackButton);

		mOpenPackNoPacksText = new FLabel(name + ".OpenPackNoPacksText",
										  "DefaultStyleStroke",
										  FLoc.GetString("Multiplayer.OpenPackButton.NoPacks"),
										  24,
										  true,
										  true,
										  false);
		mOpenPackNoPacksText.Color = FColorNames.Get("Grey");
		mOpenPackNoPacksText.SetParent(mOpenPackButton);

		// Set up chest cards 
		List<FPunchCardChest> punchChests = FMeta.RewardChestManager.PunchCardChests;
		// Only the first punch-card chest in the manager's list is tracked by this page; with no
		// chests mPunchCardID keeps its empty default.
		if (punchChests != null && punchChests.Count > 0)
		{
			mPunchCardID = punchChests[0].Name;

		}

		mPunchCardButton = new FUIButton(name + ".PunchCardButton");
		mPunchCardButton.SetBackground("InkCrateBG.png");
		mPunchCardButton.SetForeground("OpenPackBorder3.png");
		mPunchCardButton.AddHandleRelease(HandlePunchCardButton);
		mPunchCardButton.ClearTooltip();
		mPunchCardButton.AddTooltipTextLine("DailyChestButton.Rollover.Title",
											 true,
											 FUI.Colors.UITitle);
		mPunchCardButton.AddTooltipTextLine("DailyChestButton.Rollover.Details",
											 true,
											 FUI.Colors.UIBody);
		mPunchCardButton.TooltipDock = OuterDock.Top;

		mPunchCardHighlight = new FGameObjectNode(cHomePageChestHighlightFX);
		
		mPunchCardIcon = new FSprite(name + ".PunchCardForeground",
										 "DailyChest0.Closed.png");
		mPunchCardIcon.SetParent(mPunchCardButton);
		// A negative X scale mirrors the chest art horizontally.
		mPunchCardIcon.ScaleX = -1.0f;
		
		mPunchCardButtonTitle = new FLabel(name + ".RewardChestTitle",
											 "DefaultStyleStroke",
											 FLoc.GetString("Store.VisibleName.DailyChest01"),
											 36,
											 true,
											 true,
											 false);
		mPunchCardButtonTitle.Color = FColorNames.Get("UITitle");
		mPunchCardButtonTitle.SetParent(mPunchCardButton);
		
		mPunchCardText = new FLabel(name + ".RewardChestText",
										"DefaultStyleStroke",
										string.Empty,
										36,
										true,
										true,
										false);
		mPunchCardText.Color = FColorNames.Get("UIBody");
		mPunchCardText.SetParent(mPunchCardButton);
		
		FApp.HUD.AllocateNewCount(name + ".PunchCardNotif",
								  out mPunchCardCountText,
								  out mPunchCardCountBackground);
		mPunchCardCountBackground.SetParent(mPunchCardButton);

		// Set up Gem Pass button
		mGemPassButton = new FUIButton(name + ".GemPassClaimButton");
		mGemPassButton.SetBackground("InkCrateBG.png");
		mGemPassButton.SetForeground("OpenPackBorder3.png");
		mGemPassButton.AddHandleRelease(HandleGemPassClaim);
		mGemPassButton.ClearTooltip();
		mGemPassButton.AddTooltipTextLine("ClaimGemPassButton.Rollover.Title",
		                                  true,
		                                  FUI.Colors.UITitle);
		mGemPassButton.AddTooltipTextLine("ClaimGemPassButton.Rollover.Details",
		                                  true,
		                                  FUI.Colors.UIBody);
		mGemPassButton.TooltipDock = OuterDock.Top;
		
		// Like the other chest glows, this one starts unparented; UpdateGemPass attaches it when
		// the pass can be claimed and detaches it otherwise.
		mGemPassClaimHighlight = new FGameObjectNode(cHomePageChestHighlightFX);

		mGemPassIcon = new FSprite(name + ".GemPassClaimForeground", "StoreGemPass.png");
		mGemPassIcon.SetParent(mGemPassButton);

		mGemPassButtonTitle = new FLabel(name + ".GemPassClaimTitle",
		                                 "DefaultStyleStroke",
		                                 FLoc.GetString("GemPass.Claim.VisibleName"),
		                                 36,
		                                 true,
		                                 true,
		                                 false);
		mGemPassButtonTitle.Color = FColorNames.Get("UITitle");
		mGemPassButtonTitle.SetParent(mGemPassButton);

		mGemPassText = new FLabel(name + ".GemPassClaimText",
		                          "DefaultStyleStroke",
		                          string.Empty,
		                          36,
		                          true,
		                          true,
		                          false);
		mGemPassText.Color = FColorNames.Get("UIBody");
		mGemPassText.SetParent(mGemPassButton);
		
		// Set up Rewards card
		List<FRewardChest> rewardChests = FMeta.RewardChestManager.RewardChests;
		// Only the first reward chest in the manager's list backs the snack box button; with none,
		// mSnackBoxID keeps its empty default.
		if (rewardChests != null && rewardChests.Count > 0)
		{
			mSnackBoxID = rewardChests[0].Name;
		}
		
		mSnackBoxButton = new FUIButton(name + ".SnackBoxButton");
		mSnackBoxButton.SetBackground("InkCrateBG.png");
		mSnackBoxButton.SetForeground("OpenPackBorder3.png");
		mSnackBoxButton.AddHandleRelease(HandleSnackBoxButton);
		mSnackBoxButton.SetText(string.Empty, "DefaultStyleLight", 24, 14);
		mSnackBoxButton.JustifyText(FNode.Sides.Center, FNode.Sides.Bottom);
		mSnackBoxButton.ClearTooltip();
		mSnackBoxButton.AddTooltipTextLine("FreeChestButton.Rollover.Title",
										   true,
										   FUI.Colors.UITitle);
		mSnackBoxButton.AddTooltipTextLine("FreeChestButton.Rollover.Details",
										   true,
										   FUI.Colors.UIBody);
		mSnackBoxButton.TooltipDock = OuterDock.Top;
		
		mSnackBoxHighlight = new FGameObjectNode(cHomePageChestHighlightFX);
		
		mSnackBoxIcon = new FSprite(name + ".SnackBoxForeground",
										"InkCrate.png");
		mSnackBoxIcon.SetParent(mSnackBoxButton);
		
		mSnackBoxTitle = new FLabel(name + ".SnackBoxTitle",
				 					"DefaultStyleStroke",
				 					FLoc.GetString("Store.VisibleName.RewardChest01.Split"),
				 					36,
				 					true,
				 					true,
				 					false);
		mSnackBoxTitle.Color = FColorNames.Get("UITitle");
		mSnackBoxTitle.SetParent(mSnackBoxButton);

		mSnackBoxText = new FLabel(name + ".SnackBoxText",
									"DefaultStyleStroke",
									string.Empty,
									24,
									true,
									true,
									false);
		mSnackBoxText.Color = FColorNames.Get("UIBody");
		mSnackBoxText.SetParent(mSnackBoxButton);

		FApp.HUD.AllocateNewCount(name + ".SnackBoxNotif",
								  out mSnackBoxCountText,
								  out mSnackBoxCountBackground);
		mSnackBoxCountBackground.SetParent(mSnackBoxButton);
		
		// The bottom row of reward buttons. LayoutContent clears and refills this stack on every
		// layout.
		mBottomButtons = new FNodeStack(name + ".BottomButtons",
			FNodeStack.Modes.DownLeft, 16);
		mBottomButtons.SetParent(mWholeNode);

		mCraftingSimple = new FPanelCraftingSimple(mWholeNode, name + ".CraftingSimple", 1);

		mCraftingCollectHighlight = new FGameObjectNode(cHomePageChestHighlightFX);
		
		// All avatar-event randomness below comes from this one generator: avatar choice,
		// position, spawn interval, drift time and tint.
		mAvatarEventRandom = FRandom.Generic;
		mMatchmakingDialog = new FPageMatchmaking("MatchmakingDialog", HandleCancelMatchmaking);
		
		// These two subscriptions drive ShowMatchmakingStuff and HideMatchmakingStuff and the
		// cancel-button enable state, whichever page is showing at the time the event fires.
		FApp.ServerGameManager.CurrentStateChangedEvent +=
				OnServerGameManagerCurrentStateChangedEvent;
		FApp.ServerGameManager.AllowCancelChangedEvent +=
				OnServerGameManagerAllowCancelChangedEvent;

		// Starts empty; QueueUnopenedIAPPacks rebuilds it from the player's packs.
		UnopenedIAPPacks = new List<FPlayerPack>();
	}
	
	/// <summary>
	/// True only after AddTabs has assigned mModePVP and the PVP tab is the current mode.
	/// </summary>
	public bool IsInPVP { get { return mMode == mModePVP; } }
	public bool IsInSoloSkirmish
	{
		get { return mGameMode == GameModes.SoloSkirmish; }
	}
	/// <summary>
	/// Reads the server manager's live state rather than a cached flag, so it changes as soon as
	/// matchmaking starts or ends.
	/// </summary>
	public bool IsInServerMatchmaking
	{
		get { return FApp.ServerGameManager.CurrentState == GameServerState.Matchmaking; }
	}

	public List<FPlayerPack> UnopenedIAPPacks { get; set; }
	public FPanelPlayDeck PlayDeck { get { return mPlayDeck; } }

	public FUIButton PunchCardButton { get { return mPunchCardButton; } }
	public FUIButton WatchVideoButton { get { return mWatchVideoButton; } }
	public FUIButton OpenPackButton { get { return mOpenPackButton; } }
	public FUIButton OfferButton { get { return mOfferButton; } }
	public FPanelCraftingSimple CraftingPanel { get { return mCraftingSimple; } }

	/// <summary>
	/// Returns a new, unparented toggle with on and off foreground art, the given release handler,
	/// a label and the starting checked state; the caller is responsible for placing it.
	/// </summary>
	public FUIToggleButton AllocateToggle(string name, string text,
		bool initialValue, Action<FUIButton, FTouch> handler)
	{
		FUIToggleButton toggleButton = new FUIToggleButton(name);
		toggleButton.SetForeground("ButtonOn.png");
		toggleButton.SetForegroundUnchecked("ButtonOff.png");
		toggleButton.AddHandleRelease(handler);
		toggleButton.SetText(text, "DefaultStyleLight", 36, 300);
		toggleButton.Checked = initialValue;

		return toggleButton;
	}
	
	/// <summary>
	/// Registers the single PVP tab and keeps its index for the mode comparisons used throughout
	/// the page.
	/// </summary>
	protected override void AddTabs()
	{
		mModePVP = AddMode("PVP");
	}

	/// <summary>
	/// Plays the click, then launches the gold video if the ad service reports it ready. Otherwise
	/// a positive mSecUntilNextClaim means the claim limit is the reason, so the dialog shows the
	/// wait, for example 90 seconds formatted as a short interval; any other case gets the generic
	/// unavailable dialog.
	/// </summary>
	protected void HandleWatchGoldVideoButton(FUIButton button,
											  FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		IronSourceVideoStatus vidStatus = 
			FPageIronSourceVideoBackground.GetIronSourceVideoStatus("GoldVideo");

		if (vidStatus == IronSourceVideoStatus.ReadyToLaunch)
		{
			FPageIronSourceVideoBackground.LaunchIronSourceVideo("GoldVideo");
		}
		else if (mSecUntilNextClaim > 0.0f)
		{
			FApp.HUD.OpenOkDialog(FLoc.GetString("IronSource.VideoLimitExceeded"),
								  FLoc.Format("IronSource.NextVideoAvailableIn.Format",
											  FGameUtil.LocalizedTimeIntervalToShortString(
												  mSecUntilNextClaim,
												  highPrecision: 1)),
								  null,
								  null,
								  null);
		}
		else
		{
			FApp.HUD.OpenOkDialog(FLoc.GetString("IronSource.IronSourceUnavailable.Title"),
								  FLoc.GetString("IronSource.IronSourceUnavailable.Description"),
								  null,
								  null,
								  null);
		}
	}
		
	/// <summary>
	/// Only the PVP tab can show a new marker, and only while the PlayQueueMain feature is flagged
	/// as new for the player; missing player data gives false.
	/// </summary>
	protected override bool TabHasNewThing(int modeID)
	{
		if (FApp.PlayerMeta == null) return false;

		if (modeID == mModePVP)
		{
			return FApp.PlayerMeta.HasNewFeature(PlayerFeatures.PlayQueueMain);
		}

		return false;
	}
	
    /// <summary>
    /// Sums the items the player can act on: every unopened pack, every reward chest whose cooldown
    /// time is now or past, every punch-card chest ready to claim, one for a completed duel chest,
    /// and every crafting station ready to collect. Chest groups and crafting count only while
    /// their feature is available. Example: 2 packs, one chest off cooldown and a complete duel
    /// chest give 4.
    /// </summary>
    public override int GetNewStuffCount()
    {
        int count = 0;
        
        // Quick out
        if (FApp.PlayerMeta == null) return count;

        if (FApp.PlayerMeta.Packs != null)
        {
            count += FApp.PlayerMeta.Packs.Count;
        }
        
        if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.RewardChests1))
        {
            for (int i = 0; i < FMeta.RewardChestManager.RewardChests.Count; i++)
            {
                FRewardChest rewardChest = FMeta.RewardChestManager.RewardChests[i];
                // A cooldown time at or before the current UTC time means the chest can be claimed
                // now, which is what gets counted here.
                bool isCoolDownActive =
                    FApp.PlayerMeta.GetCooldown(rewardChest.Name) <= DateTime.UtcNow;
                
                if (isCoolDownActive)
                {
                    count++;
                }
            }
        }

        if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.PunchCardChests))
        {
            for (int i = 0; i < FMeta.RewardChestManager.PunchCardChests.Count; i++)
            {
                int secUntilClaim = 0;
                // Only DeterminePunchStatus's ready result feeds the count; the out values are not
                // read here.
                int numChecked = 1;
                bool ready = FMeta.RewardChestManager.PunchCardChests[i].DeterminePunchStatus(
                    FApp.UtcNow, FApp.PlayerMeta,
                    out secUntilClaim, out numChecked);

                if (ready)
                {
                    count++;
                }
            }
        }
        
        if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.DuelChests))
        {
            FDuelChest firstReadyChest;
            // Only the Complete state adds one to the count; the out chest is not read here.
            FPlayerMeta.DuelChestState chestState =
                FApp.PlayerMeta.GetDuelChestState(out firstReadyChest);

            if (chestState == FPlayerMeta.DuelChestState.Complete)
            {
                count++;
            }
        }

        if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.RandomCrafting))
        {
            // Get the completed crafting stations that have items
            int completeStations = FApp.PlayerMeta.GetActiveCraftingStations().Count(x => x.IsReadyForCollect);
            count += completeStations;
        }

        return count;
    }
	
	/// <summary>
	/// Places the debug panel in the bottom-left of parentNode and returns whether it is shown.
	/// When display is false the panel is detached and the method returns false before any layout.
	/// </summary>
	protected bool LayoutDebugPregameButtons(FNode parentNode)
	{
		bool manualServerAllowed = false;
		bool display = manualServerAllowed;
		
		if (!display)
		{
			mNodeDebug.Unparent();
			return false;
		}
		
		// The panel is moved only when its parent differs, so repeated layouts with the same
		// parent leave it attached.
		if (mNodeDebug.Parent != parentNode)
		{
			mNodeDebug.Unparent();
			mNodeDebug.SetParent(parentNode);
		}
		
		mDebugButtonList.UpdateSizes(new Vector2(200, 500),
									 new Vector2(200, 96),
									 Vector2.zero);
		
		mDebugButtonList.ItemMargin = new Vector2(0, 0);
		
		mNodeDebug.DockInside(parentNode, InnerDock.BottomLeft, new Vector2(200, 500), 0, 16f);

		mSlideButton.DockOutside(mNodeDebug, OuterDock.Right, 64, 64);

		mSkirmishMapButton.SetText(FLoc.Format("Solo.ButtonMap", GetSkirmishMapVisibleName()));
		
		// Layout, stopping movement and scrolling to the top run only when the grid has items.
		if (mDebugButtonList.NumberItems > 0)
		{
			mDebugButtonList.LayoutListContents(true, false);
			mDebugButtonList.StopMovement();
			mDebugButtonList.ScrollToTop();
		}

		return true;
	}
	
	/// <summary>
	/// Sizes the play deck to 1100 by 600, centres it in parentNode shifted by offset, fills it
	/// with a deck and sets the play-button label.
	/// </summary>
	protected void LayoutPlayDeck(FNode parentNode, Vector2 offset)
	{
		mPlayDeckSize = new Vector2(1100, 600);
		mPlayDeck.LayoutHomePage(mPlayDeckSize);

		if (mPlayDeck.Parent != parentNode)
		{
			mPlayDeck.Unparent();
			mPlayDeck.SetParent(parentNode);
		}
		
		mPlayDeck.DockInside(parentNode, InnerDock.Center, mPlayDeck.Size, offset);
		
		bool current = false;

		// While matchmaking, the deck shown is the one committed to the server, looked up by name,
		// instead of the current selection. A deck is shown only if it is full; with no player
		// data, no deck or an incomplete deck the panel is filled with null.
		if (FApp.PlayerMeta != null)
		{
			FSimDeck simDeck = FApp.PlayerMeta.GetCurrentSimDeck();

			if (FApp.ServerGameManager != null)
			{
				string matchedDeckName = FApp.ServerGameManager.CommittedDeckName;
				if (IsMatchmaking(false))
				{
					simDeck = FApp.PlayerMeta.GetSimDeck(matchedDeckName);
				}
			}

			if (simDeck != null && simDeck.GetIsDeckFull())
			{
				mPlayDeck.Fill(simDeck, fillCache: true);
				current = true;
			}
		}

		if (!current)
		{
			mPlayDeck.Fill(null, fillCache: true);
		}

		mPlayDeckLocal = false;
		if (mGameMode == GameModes.SoloSkirmish)
		{
			mPlayDeckLocal = CalculatePlayDeckLocal();
		}

		// The label depends on two switches: while FApp.FakePVPsDone() is false the practice
		// labels are used, and mPlayDeckLocal selects the local variant. Example: a solo skirmish
		// with a local deck after FakePVPsDone is true gives DuelButtonLocal.
		if (!FApp.FakePVPsDone())
		{
			if (mPlayDeckLocal)
			{
				mPlayDeck.SetPlayButtonString(FLoc.GetString("DuelButtonPracticeLocal"));
			}
			else
			{
				mPlayDeck.SetPlayButtonString(FLoc.GetString("DuelButtonPractice"));
			}
		}
		else if (mPlayDeckLocal)
		{
			mPlayDeck.SetPlayButtonString(FLoc.GetString("DuelButtonLocal"));
		}
		else
		{
			mPlayDeck.SetPlayButtonString(FLoc.GetString("DuelButton"));
		}
	}

	/// <summary>
	/// Shows the locked background with a level message in the page contents. A lock level above
	/// the highest player level gets the release message instead of a level number. The unavailable
	/// label is detached so only one message shows at a time.
	/// </summary>
	protected void TurnOnFeatureLockedLabel(int lockedUntilLevel)
	{
		mFeatureLockedBackground.DockInside(mContents, InnerDock.Center, 1024, 256);
		mFeatureLockedBackground.SetParent(mContents);

		if (lockedUntilLevel > FMetaProtoPlayerLevelManager.MaxLevel)
		{
			mFeatureLockedLabel.Text = FLoc.Format("PageBlade.FeatureLockedRelease");
		}
		else
		{
			mFeatureLockedLabel.Text = FLoc.Format("PageBlade.FeatureLockedUntilLevel",
												   lockedUntilLevel);
		}
			
		mFeatureLockedLabel.DockInside(mFeatureLockedBackground,
									   InnerDock.Center,
									   1024, 128);
		mFeatureLockedLabel.SetParent(mFeatureLockedBackground);

		mFeatureUnavailableLabel.Unparent();
	}

	/// <summary>
	/// Shows the same background as the locked message but with the unavailable text, detaching the
	/// locked label so the two never overlap.
	/// </summary>
	public void TurnOnFeatureUnavailableLabel()
	{
		mFeatureLockedBackground.DockInside(mContents, InnerDock.Center, 1024, 256);
		mFeatureLockedBackground.SetParent(mContents);

		mFeatureLockedLabel.Unparent();

		mFeatureUnavailableLabel.DockInside(mFeatureLockedBackground,
											InnerDock.Center,
											1024, 128);
		mFeatureUnavailableLabel.SetParent(mFeatureLockedBackground);
	}

	/// <summary>
	/// Each time the page enters the stage it spawns one avatar event and starts the
	/// self-rescheduling spawn loop; HandleRemovedFromStage stops it with RemoveAllActions.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		SetupWaitForNextAvatarItem();
		
		// The debug panel is moved above the page's other children when it is shown.
		if (mNodeDebug.OnStage)
		{
			mNodeDebug.MoveToTop();
		}
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		
		// Removing the page's actions ends the avatar spawn loop, so no further spawns are
		// scheduled while the page is off stage.
		RemoveAllActions();
		
		foreach (FNode item in mAvatarEventItems)
		{
			FNode.Cleanup(item);
		}
		mAvatarEventItems.Clear();
	}
	
	/// <summary>
	/// Runs every frame with player data present: starts the starter-pack timer once it unlocks,
	/// refreshes each chest, crafting and the video button, rewrites the starter-pack countdown,
	/// and relays out only when the offer button's visibility flips, since LayoutContent rebuilds
	/// the whole bottom row.
	/// </summary>
	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		FPlayerMeta meta = FApp.PlayerMeta;
		if (meta == null) return;

		// Set up the starter pack offer button
		if (meta.IsPlayerFeatureUnlocked(PlayerFeatures.StarterPack) &&
			meta.StarterPackExpiration == DateTime.MinValue)
		{
			// An expiration still at DateTime.MinValue means the starter-pack timer was never set;
			// once the feature is unlocked this is called with the current time.
			FApp.MetaManager.CallInitStarterPack(FApp.UtcNow);
		}

		// Snackbox timer, yo!
		UpdateSnackBox();
		
		// Punch Card Chest
		UpdatePunchChest();
		
		// Gem pass
		UpdateGemPass();
		
		// Crafting
		UpdateCrafting();

		// Video Button Reward Update
		RefreshWatchVideoButton();
       
		//Offer Button
		bool shouldShowOfferButton = ShouldShowOfferButton();
		
		//countdown
		if (shouldShowOfferButton && mOfferState == OfferStates.StarterPack)
		{
			// ShouldShowOfferButton has already run SetupStarterPack this frame; the text is
			// rebuilt here with the same rules. The largest whole unit is shown: 3 days 2 hours
			// gives the plural days text with 3, 1 day 5 hours the singular form, 4 hours 59
			// minutes gives 4 hours, 40 seconds gives 40, and under one second shows 0 seconds.
			TimeSpan StarterPackRemaining = meta.StarterPackExpiration - DateTime.UtcNow;
			string TimeRemainingString = ""; 
			
			if (StarterPackRemaining.Days >= 1)
			{
				if (StarterPackRemaining.Days > 1)
				{
					TimeRemainingString = FLoc.Format("Countdown.DaysLeft",
													  StarterPackRemaining.Days);
				}
				else
				{
					TimeRemainingString = FLoc.Format("Countdown.DaysLeft.Singular",
													  StarterPackRemaining.Days);
				}
			}
			else if (StarterPackRemaining.Hours >=1)
			{
				TimeRemainingString = FLoc.Format("Countdown.HoursLeft",
												  StarterPackRemaining.Hours);
			}
			else if (StarterPackRemaining.Minutes >= 1)
			{
				TimeRemainingString = FLoc.Format("Countdown.MinutesLeft",
												  StarterPackRemaining.Minutes);
			}
			// if less than a minute left show seconds. 
			else if (StarterPackRemaining.Seconds >= 1)
			{
				TimeRemainingString = FLoc.Format("Countdown.SecondsLeft",
												  StarterPackRemaining.Seconds);
			}
			else
			{
				TimeRemainingString = FLoc.Format("Countdown.SecondsLeft", 0);
			}
			
			string OfferButtonText = FLoc.Format("HomePage.StarterPack.Button",
												 TimeRemainingString);
			
			mOfferButtonText.Text = OfferButtonText;
		}
		
        // mShowOfferButton is what LayoutContent reads to include the offer button, so it is set
        // before the relayout in both directions.
        if (!mShowOfferButton && shouldShowOfferButton)
        {
            mShowOfferButton = true;
            LayoutContent();
        }
        else if (mShowOfferButton && !shouldShowOfferButton)
        {
            mShowOfferButton = false;
            LayoutContent();
        }
	}
	
	/// <summary>
	/// Reads the gem pass claim status every frame. Not ready: grey background, glow detached and
	/// the remaining seconds shown as a short interval. Ready: normal background, ready text and
	/// the glow attached beneath the button's other children. mGemClaimUIState records the result
	/// for HandleGemPassClaim.
	/// </summary>
	private void UpdateGemPass()
	{
		FPlayerMeta meta = FApp.PlayerMeta;
		if (meta == null || mGemPassButton == null) return;
		
		int secToPass;
		int numDaysPassed;
		bool ready = meta.GemPass.DetermineClaimStatus(FApp.UtcNow, out secToPass, out numDaysPassed);

		if (!ready)
		{
			mGemClaimUIState = UIChestState.NotReady;
			mGemPassClaimHighlight.Unparent();
            mGemPassButton.SetBackground("InkCrateBG.Grey.png");

			// Not ready, print time left
			TimeSpan remainingFloatingPointPrecisionlessTimeSpan = new TimeSpan(0, 0, secToPass);
			float time1 = Mathf.Ceil((float) remainingFloatingPointPrecisionlessTimeSpan.TotalSeconds);
			string timeString = FGameUtil.LocalizedTimeIntervalToShortString(time1);
			
			mGemPassText.Text = timeString;
		}
		else
		{
			mGemClaimUIState = UIChestState.Ready;
			
			// Ready!
			mGemPassButton.SetBackground("InkCrateBG.png");
			mGemPassText.Text = FLoc.GetString("GemPass.ClaimReady");

			mGemPassClaimHighlight.SetParent(mGemPassButton);
			// MoveToBottom puts the glow first in the button's child order, beneath the icon and
			// labels.
			mGemPassClaimHighlight.MoveToBottom();
		}
	}

	/// <summary>
	/// Glows the crafting panel when the first active crafting station is complete, and detaches
	/// the glow otherwise if it is attached. Only the first station in the list is checked.
	/// </summary>
	private void UpdateCrafting()
	{
		FPlayerMeta meta = FApp.PlayerMeta;
		if (meta == null || mCraftingSimple == null) return;

		// Glow when the first station is complete
		FCraftingStation completeStation = meta.GetActiveCraftingStations().FirstOrDefault();

		if (completeStation != null && completeStation.Complete)
		{
			mCraftingCollectHighlight.SetParent(mCraftingSimple);
			mCraftingCollectHighlight.MoveToBottom();
		}
		else if (mCraftingCollectHighlight.HasParent)
		{
			mCraftingCollectHighlight.Unparent();
		}
	}
	
	/// <summary>
	/// Per frame: hides the button and resets its state to NotSet when the feature is off or the
	/// chest is unavailable. Otherwise it writes the claim text or the time left every frame, and
	/// reapplies background, glow, icon and the "1" badge only when the ready state changes. A
	/// missing chest leaves everything unchanged.
	/// </summary>
	private void UpdateSnackBox()
	{
		FPlayerMeta meta = FApp.PlayerMeta;
		if (meta == null) return;

		if (mSnackBoxButton != null)
		{
			if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.RewardChests1))
			{
				FRewardChest snackBox = FMeta.RewardChestManager.GetRewardChest(mSnackBoxID);
				
				if (snackBox != null)
				{					
					bool isAvailable = FRewardChest.GetIsAvailable(meta, mSnackBoxID);
					
					if (isAvailable)
					{
						// Claimable when the stored cooldown time is now or past, the same test
						// GetNewStuffCount uses for counting.
						mCanClaimSnackBox = FApp.PlayerMeta.GetCooldown(snackBox.Name) <= DateTime.UtcNow;
						
						if (mCanClaimSnackBox)
						{
							mSnackBoxText.Text = FLoc.GetString("Store.ClaimButton");
						}
						else
						{
							mSnackBoxText.Text = FApp.PlayerMeta.GetCooldown(snackBox.Name).GetTimeLeft();
						}
						
						UIChestState uiState = mCanClaimSnackBox ? UIChestState.Ready : UIChestState.NotReady;
						// Comparing against the cached state limits sprite swaps and reparenting
						// to one per transition instead of one per frame.
						if (uiState != mSnackBoxUIState)
						{
							if (mCanClaimSnackBox)
							{
								mSnackBoxButton.SetBackground("InkCrateBG.png");
								mSnackBoxHighlight.SetParent(mSnackBoxButton);
								mSnackBoxHighlight.MoveToBottom();
								
								mSnackBoxIcon.SetSprite("InkCrate.png");
								
								mSnackBoxCountBackground.SetParent(mSnackBoxButton);
								mSnackBoxCountText.Text = "1";
								
								mSnackBoxUIState = uiState;
							}
							else
							{
								mSnackBoxHighlight.Unparent();
								mSnackBoxButton.SetBackground("InkCrateBG.Grey.png");

								mSnackBoxIcon.SetSprite("InkCrate.Grey.png");
								
								mSnackBoxCountBackground.Unparent();
								
								mSnackBoxUIState = uiState;
							}
						}
					}
					else
					{
						// Resetting to NotSet makes the next frame in which the chest is available
						// reapply its visuals.
						mSnackBoxButton.Unparent();
						mSnackBoxUIState = UIChestState.NotSet;
					}
				}
			}
			else
			{
				mSnackBoxButton.Unparent();
				mSnackBoxUIState = UIChestState.NotSet;
			}
		}
	}

	/// <summary>
	/// Same pattern as UpdateSnackBox for the tracked punch-card chest. DeterminePunchStatus gives
	/// readiness, the seconds left and a day count. The countdown text is written every frame while
	/// not ready, the ready text only on the transition to Ready, and the chest art every frame
	/// from the day count.
	/// </summary>
	private void UpdatePunchChest()
	{
		FPlayerMeta meta = FApp.PlayerMeta;
		if (meta == null) return;
		
		if (mPunchCardButton != null)
		{
			if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.PunchCardChests))
			{
				FPunchCardChest punchCard = FMeta.RewardChestManager.GetPunchCardChest(mPunchCardID);
				
				if (punchCard != null)
				{
					bool isAvailable = FPunchCardChest.GetIsAvailable(meta, mPunchCardID);
					
					if (isAvailable)
					{
						int secUntilClaim = 0;
						// The starting value is replaced by DeterminePunchStatus through the out
						// parameter.
						int numDaysPassed = 1;
						bool ready = punchCard.DeterminePunchStatus(FApp.UtcNow,
									   								FApp.PlayerMeta,
									   								out secUntilClaim,
									   								out numDaysPassed);

						if (!ready)
						{
							TimeSpan remainingFloatingPointPrecisionlessTimeSpan = new TimeSpan(0, 0, secUntilClaim);
							float time1 = Mathf.Ceil((float) remainingFloatingPointPrecisionlessTimeSpan.TotalSeconds);
							string timeString = FGameUtil.LocalizedTimeIntervalToShortString(time1);
							
							mPunchCardText.Text = timeString;
						}
						
						// The art name for the day count gets a ".Closed.png" suffix, so a name
						// "DailyChest3" becomes "DailyChest3.Closed.png"; an empty name falls back
						// to the day-0 closed art.
						string artName = punchCard.GetArtNameForLevel(numDaysPassed);
						if (string.IsNullOrEmpty(artName))
						{
							artName = "DailyChest0.Closed.png";
						}
						else
						{
							artName = artName + ".Closed.png";
						}
						mPunchCardIcon.SetSprite(artName);
						
						UIChestState uiState = ready ? UIChestState.Ready : UIChestState.NotReady;
						if (uiState != mPunchCardUIState)
						{
							// The new state is stored before the branch, so later frames in the
							// same state skip this block.
							mPunchCardUIState = uiState;
							if (uiState == UIChestState.Ready)
							{
								mPunchCardButton.SetBackground("InkCrateBG.png");
								mPunchCardText.Text = FLoc.GetString("PunchCard.RewardReady");
								
								mPunchCardHighlight.SetParent(mPunchCardButton);
								mPunchCardHighlight.MoveToBottom();
								
								mPunchCardCountBackground.SetParent(mPunchCardButton);
								mPunchCardCountText.Text = "1";
							}
							else
							{
								mPunchCardHighlight.Unparent();
								mPunchCardButton.SetBackground("InkCrateBG.Grey.png");
							
								mPunchCardCountBackground.Unparent();
							}
						}
					}
					else
					{
						mPunchCardButton.Unparent();
						mPunchCardUIState = UIChestState.NotSet;
					}
				}
			}
			else
			{
				mPunchCardButton.Unparent();
				mPunchCardUIState = UIChestState.NotSet;
			}
		}
	}

	/// <summary>
	/// Only the starter pack is checked. SetupStarterPack also sets the offer state, sprite and
	/// text when it succeeds, so this call changes the button as well as answering the question.
	/// </summary>
	protected bool ShouldShowOfferButton()
	{
		FPlayerMeta meta = FApp.PlayerMeta;
		if (meta == null) return false;

		// Check for an offer
			// Starter pack Check
			if (SetupStarterPack(meta))
			{
				return true;
			}

		return false;
	}
	
	/// <summary>
	/// Returns true and sets up the offer button only when the starter pack is unlocked, its
	/// expiration has been set, it has not expired and the stats show no "StarterPack01" bought.
	/// Any failed check returns false before the button is touched.
	/// </summary>
	protected bool SetupStarterPack(FPlayerMeta playerMeta)
	{
		if (playerMeta == null) return false;		
		FMetaManager metaManager = playerMeta.MetaManager;
		if (metaManager == null) return false;		

		// Feature unlocked?
		if (!playerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.StarterPack)) return false;

		// Starter pack expiration?
		if (playerMeta.StarterPackExpiration == DateTime.MinValue) return false;
		
		// Already expired?
		if (DateTime.UtcNow > playerMeta.StarterPackExpiration) return false;

		// player bought it yet
		Dictionary<string, ulong> cardPacksBought = metaManager.GetStatsManager().PlayerStatsReadable.CardPacksBought;
		// The ContainsKey test guards the lookup for a pack never bought; a bought count of one or
		// more ends the offer.
		if(cardPacksBought.ContainsKey("StarterPack01") && cardPacksBought["StarterPack01"] >= 1)
		{
			return false;
		}
		
		mOfferState = OfferStates.StarterPack;
		mOfferButtonForeground.SetSprite("StarterPack001.png");
		
		// The countdown follows the same largest-whole-unit rules as the text rebuilt in
		// HandleUpdate.
		TimeSpan timeRemaining = playerMeta.StarterPackExpiration - DateTime.UtcNow;
		string timeRemainingText = "";
		if (timeRemaining.Days >= 1)
		{
			if (timeRemaining.Days > 1)
			{
				timeRemainingText = FLoc.Format("Countdown.DaysLeft",
												timeRemaining.Days);
			}
			else
			{
				timeRemainingText = FLoc.Format("Countdown.DaysLeft.Singular",
												timeRemaining.Days);
			}
		}
		else if (timeRemaining.Hours >=1)
		{
			timeRemainingText = FLoc.Format("Countdown.HoursLeft",
											timeRemaining.Hours);
		}
		else if (timeRemaining.Minutes >= 1)
		{
			timeRemainingText = FLoc.Format("Countdown.MinutesLeft",
											timeRemaining.Minutes);
		}
		// if less than a minute left show seconds. 
		else if (timeRemaining.Seconds >= 1)
		{
			timeRemainingText = FLoc.Format("Countdown.SecondsLeft",
											timeRemaining.Seconds);
		}
		else
		{
			timeRemainingText = FLoc.Format("Countdown.SecondsLeft", 0);
		}
		
		string offerButtonText = FLoc.Format("HomePage.StarterPack.Button",
											 timeRemainingText);
		mOfferButtonText.Text = offerButtonText;
		
		return true;
	}
	
	/// <summary>
	/// Scans the soft-currency items in list order, skipping nulls, and stops at the first one with
	/// a running sale: it sets the SaleItem state, the item's store image and a discount text.
	/// Returns false when player data or its manager is missing, the feature is locked, the list is
	/// null, or no sale runs.
	/// </summary>
	protected bool SetupSaleItem(FPlayerMeta playerMeta)
	{
		if (playerMeta == null) return false;
		
		FMetaManager metaManager = playerMeta.MetaManager;
		if (metaManager == null) return false;		
		
		// Feature unlocked?
		if (!playerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.SaleItems)) return false;
		
		List<FMetaProtoPack> protoPackList = FMetaProtoPackManager.SoftCurrencyItems;
		if (protoPackList == null) return false;
		
		for (int i = 0, iCount = protoPackList.Count; i < iCount; i++)
		{
			FMetaProtoPack protoPack = protoPackList[i];
			if (protoPack == null) continue;
			
			// Is it being sold right now?
			int baseCost;
			int saleCost;
			ResourceType resourceType;
			bool isSaleRunning =
					FMetaProtoPackManager.GetItemSaleInfo(metaManager,
														  protoPack.Name,
														  out baseCost,
														  out saleCost,
														  out resourceType);
			if (isSaleRunning)
			{
				mOfferState = OfferStates.SaleItem;
				mOfferButtonForeground.SetSprite(protoPack.StoreImage);
				
				// The discount is the share taken off the base cost, rounded up: base 200 and sale
				// 150 give 25.0, shown as 25; base 300 and sale 199 give 33.67, shown as 34.
				float offerRate = ((float)baseCost - (float)saleCost) / (float)baseCost * 100.0f;
				int roundedOfferRate = (int)Math.Ceiling(offerRate);

				mOfferButtonText.Text = FLoc.Format("OfferButton.Sale",
													FLoc.GetString(protoPack.StoreName),
													roundedOfferRate);

				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Passes the new page depth on to the play deck so it follows the page.
	/// </summary>
	public override void SetPageDepth(int depth)
	{
		base.SetPageDepth(depth);
		
		mPlayDeck.SetPageDepth(PageDepth);
	}

	/// <summary>
	/// Rebuilds the layout between StartLayoutContentNode and FinishLayoutContentNode. The SimLobby
	/// and None modes show only the debug panel. Other modes place the crafting panel on the right
	/// and refill the bottom row in order with the enabled buttons: open pack, gem pass, punch
	/// card, snack box, offer. The play deck is then laid out over them.
	/// </summary>
	protected override void LayoutContent()
	{
		StartLayoutContentNode();

		// Every chest button is 276 by 200; the offer button uses the wider 416 by 200 frame.
		Vector2 offerButtonSize = new Vector2(276.0f, 200);
		Vector2 offerButtonFrameSize = new Vector2(416.0f, 200);
		Vector2 modeButtonSize = new Vector2(180, 180);
		bool layoutPlayDeck = true;

		switch (mGameMode)
		{
			case GameModes.SimLobby:
				mFeatureLockedBackground.Unparent();
				mFeatureLockedLabel.Unparent();
				mFeatureUnavailableLabel.Unparent();

				LayoutDebugPregameButtons(mWholeNode);
				break;

			case GameModes.None:
				mFeatureLockedBackground.Unparent();
				mFeatureLockedLabel.Unparent();
				mFeatureUnavailableLabel.Unparent();

				LayoutDebugPregameButtons(mWholeNode);
				break;
		
			default:
				bool featureUnavailable = false;
				bool featureLocked = false;
				int lockedUntilLevel = -1;

				if (featureUnavailable)
				{
					TurnOnFeatureUnavailableLabel();

					layoutPlayDeck = false;
				}
				else if (featureLocked)
				{
					TurnOnFeatureLockedLabel(lockedUntilLevel);

					layoutPlayDeck = false;

					mBottomButtons.Unparent();
					mCraftingSimple.Unparent();
				}
				else
				{
					mFeatureLockedBackground.Unparent();
					mFeatureUnavailableLabel.Unparent();
					mFeatureLockedLabel.Unparent();

					LayoutDebugPregameButtons(mWholeNode);
					
					// Leave some space on the side for the chest menu items + crafting panel
					Vector2 craftPanelSize = new Vector2((FApp.HUD.PageBlade.SpindleSize.x + 112.0f),
														  mPlayDeck.Size.y - 200);

					// Add the crafting panel if unlocked
					if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.RandomCrafting))
					{
						// The crafting panel is the spindle width plus 112 wide and 200 shorter
						// than the play deck, docked right. Its collect glow is scaled by the
						// panel-to-button ratio: with a 200-wide spindle and a 600-high deck the
						// panel is 312 by 400, giving about 1.13 by 2, where the chest glows use 1
						// by 1.
						mCraftingSimple.SetParent(mWholeNode);
						mCraftingSimple.DockInside(mWholeNode, InnerDock.Right, craftPanelSize, 16, 108);
						mCraftingCollectHighlight.DockInside(mCraftingSimple, InnerDock.Center, new Vector2(craftPanelSize.x / offerButtonSize.x, craftPanelSize.y / offerButtonSize.y));
						mCraftingSimple.Layout(craftPanelSize);
					}
					else
					{
						mCraftingSimple.Unparent();
						mCraftingCollectHighlight.Unparent();
					}
					
					mBottomButtons.SetParent(mWholeNode);
					// The row spans the width left of the crafting panel and is shifted left by
					// half the spindle width; on iPhone X it gets a vertical offset of 16 instead
					// of 4.
					if (FApp.OnIPhoneX())
					{
						mBottomButtons.DockInside(mWholeNode,
													InnerDock.Bottom,
													new Vector2(mWholeNodeSize.x - craftPanelSize.x,
																offerButtonSize.y),
													-FApp.HUD.PageBlade.SpindleSize.x / 2,
													16);
					}
					else
					{
						mBottomButtons.DockInside(mWholeNode,
													InnerDock.Bottom,
													new Vector2(mWholeNodeSize.x - craftPanelSize.x,
																offerButtonSize.y),
													-FApp.HUD.PageBlade.SpindleSize.x / 2,
													4);
					}
                    
                    // The stack is emptied before refilling so it holds only the buttons stacked
                    // in this pass.
                    mBottomButtons.ClearStack();
					
					mOpenPackHighlight.DockInside(mOpenPackButton, InnerDock.Center, new Vector2(1.0f, 1.0f));

					mOpenPackIcon.DockInside(mOpenPackButton,
											 InnerDock.Left, 
											 modeButtonSize,
											 -32, 12);
					mOpenPackIcon.Rotation = -10;

					mOpenPackText.DockInside(mOpenPackButton,
											 InnerDock.Right,
											 new Vector2(offerButtonSize.x - 64, 96));

					mOpenPackCountBackground.DockInside(mOpenPackButton,
														InnerDock.TopRight,
														new Vector2(48, 48));

					mOpenPackNoPacksText.DockInside(mOpenPackButton,
													InnerDock.Right,
													new Vector2(offerButtonSize.x - 128, offerButtonSize.y - 32),
													-16,
													0);

					// RefreshOpenPackButton runs before stacking so the glow, labels, badge and
					// icon match the current pack count when the button is placed.
					RefreshOpenPackButton();
					mBottomButtons.StackChild(mOpenPackButton,
											  offerButtonSize,
											  new Vector2());
				
					// Gem Pass
					// If player doesn't have a gem pass, don't spawn the chest.
					if (FApp.PlayerMeta != null && FApp.PlayerMeta.HasGemPass())
					{
						// The gem pass button joins the row only when the player owns a pass;
						// otherwise it is detached.
						mGemPassClaimHighlight.DockInside(mGemPassButton, InnerDock.Center, new Vector2(1.0f, 1.0f));
						mGemPassButtonTitle.DockInside(mGemPassButton, InnerDock.TopLeft, offerButtonSize.x - 128, 96, 24, -24);

						mGemPassIcon.DockInside(mGemPassButton, InnerDock.Right, 136, 114, 16, 12);
                    
						mGemPassText.DockInside(mGemPassButton,
								InnerDock.Bottom,
								offerButtonSize.x - 32,
								36,
								0,
								15);

						mBottomButtons.StackChild(mGemPassButton,
								offerButtonSize,
								new Vector2());
					}
					else
					{
						mGemPassButton.Unparent();
					}

					// Punch Card Chest
					if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.PunchCardChests))
					{
						mPunchCardHighlight.DockInside(mPunchCardButton, InnerDock.Center, new Vector2(1.0f, 1.0f));
						mPunchCardButtonTitle.DockInside(mPunchCardButton, InnerDock.TopLeft, offerButtonSize.x - 128, 96, 24, -24);

						mPunchCardIcon.DockInside(mPunchCardButton, InnerDock.Right, 187, 140, 48, 16);
                    
						mPunchCardText.DockInside(mPunchCardButton,
												  InnerDock.Bottom,
												  offerButtonSize.x - 32,
												  36,
												  0,
												  15);
                    
						mPunchCardCountBackground.DockInside(mPunchCardButton,
															 InnerDock.TopRight,
															 new Vector2(48, 48));

						mBottomButtons.StackChild(mPunchCardButton,
												  offerButtonSize,
												  new Vector2());
					}
					else
					{
						mPunchCardButton.Unparent();
					}
					
					// Snack Box
					if (FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.RewardChests1))
					{
						mSnackBoxHighlight.DockInside(mSnackBoxButton, InnerDock.Center, new Vector2(1.0f, 1.0f));
						mSnackBoxTitle.DockInside(mSnackBoxButton, InnerDock.TopLeft, offerButtonSize.x - 128, 96, 24, -24);

						mSnackBoxIcon.DockInside(mSnackBoxButton, InnerDock.Right, 136, 148, 16, 24);
                    
						mSnackBoxText.DockInside(mSnackBoxButton,
												 InnerDock.Bottom,
												 offerButtonSize.x - 32,
												 36,
												 0,
												 15);
                    
						mSnackBoxCountBackground.DockInside(mSnackBoxButton,
															InnerDock.TopRight,
															new Vector2(48, 48));

						mBottomButtons.StackChild(mSnackBoxButton,
												  offerButtonSize,
												  new Vector2());
					}
					else
					{
						mSnackBoxButton.Unparent();
					}

					// Offer button
					bool startedTutorial = true;
					if (startedTutorial && mShowOfferButton)
					{
						mOfferButtonHighlight.DockInside(mOfferButton, InnerDock.Center, new Vector2(1.4f, 1.0f));
						mOfferButtonHighlight.MoveToBottom();
						
						mOfferButtonText.DockInside(mOfferButton, InnerDock.Left, new Vector2(offerButtonFrameSize.x - 200, 140), 24, 0);

						mOfferButtonForeground.DockInside(mOfferButton,
														   InnerDock.BottomRight,
														   200,
														   200);

						// The offer button is stacked with the wider frame size, after all the
						// chest buttons.
						mBottomButtons.StackChild(mOfferButton,
												   offerButtonFrameSize,
												   new Vector2());
					}
					else
					{
						mOfferButton.Unparent();
					}
				}
				break;
		}

		// Layout these ontop of other page controls
		if (layoutPlayDeck)
		{
			// Laid out after the bottom row and shifted left by half the spindle width, the same
			// shift the row uses.
			Vector2 spindleBuffer = FApp.HUD.PageBlade.SpindleSize;
			LayoutPlayDeck(mWholeNode, new Vector2((-spindleBuffer.x) / 2, 0));
			mPlayDeck.SetDeckButtonState(true);

			// While server matchmaking is running, a relayout keeps the cancel button in place of
			// play.
			if (IsInServerMatchmaking)
			{
				mPlayDeck.SwitchToCancelButton();
			}
			else
			{
				mPlayDeck.SwitchToPlayButton();
			}

			bool duelUnlocked = FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.PlayQueueMain);
			if (!duelUnlocked)
			{
				mPlayDeck.SetPlayButtonState(true, false, false, true);

			}
			else
			{
				mPlayDeck.SetPlayButtonState(true, false, true, false);
			}

			// These MoveToTop calls set the final order: play deck, then the debug panel when
			// shown, then the tab buttons last so they sit above everything else.
			mPlayDeck.MoveToTop();
			
			if (mNodeDebug.OnStage)
			{
				mNodeDebug.MoveToTop();
			}
		}
		else
		{
			mPlayDeck.Unparent();
		}

		mButtonTabNode.MoveToTop();

		FinishLayoutContentNode();
	}

	/// <summary>
	/// Hides the button for the error, locked-feature and wrong-platform video states, and when the
	/// player's reward-video status can't be read. Otherwise it docks the button above-left of the
	/// crafting panel when that panel is on stage, or inside the right edge, disables it for three
	/// waiting states, and shows the pending count or a countdown.
	/// </summary>
	public void RefreshWatchVideoButton()
	{
		IronSourceVideoStatus vidStatus = 
			FPageIronSourceVideoBackground.GetIronSourceVideoStatus("GoldVideo");

		if (vidStatus == IronSourceVideoStatus.NotAvailable_Error ||
			vidStatus == IronSourceVideoStatus.NotAvailable_FeatureLocked ||
			vidStatus == IronSourceVideoStatus.NotAvailable_WrongPlatform)
		{
			mWatchVideoButton.Unparent();
			return;
		}

		bool calculationSucceeded = false;
		bool canClaimNow = false;
		int rewardsPending = 0;
		DateTime nextClaimTime = DateTime.MinValue;
		// This method reads the return value, rewardsPending and nextClaimTime from this call.
		bool retVal =
			FApp.PlayerMeta.GetRewardVideoStatus("GoldVideo",
												 FApp.UtcNow,
												 out calculationSucceeded,
												 out canClaimNow,
												 out rewardsPending,
												 out nextClaimTime);

		if (retVal == false)
		{
			mWatchVideoButton.Unparent();
			return;
		}

		if (mWatchVideoButton.Parent != this)
		{
			Vector2 videoButtonSize = new Vector2(FApp.HUD.PageBlade.SpindleSize.x + 80.0f, 200);
			mWatchVideoButton.SetParent(mWholeNode);
            if (mCraftingSimple.OnStage)
            {
                mWatchVideoButton.DockOutside(mCraftingSimple, OuterDock.TopLeft, videoButtonSize);
            }
            else
            {
			    mWatchVideoButton.DockInside(mWholeNode,
											 InnerDock.Right, videoButtonSize,
											 -8, 0);
            }

			mWatchVideoIcon.DockInside(mWatchVideoButton,
									   InnerDock.Top,
									   150, 150,
									   0, -8);

			mWatchVideoText.DockInside(mWatchVideoButton,
									   InnerDock.Bottom,
									   videoButtonSize.x - 32, 36,
									   0, 15);
		}

		// In these three states the button stays visible but does not react to presses.
		if (vidStatus == IronSourceVideoStatus.NotAvailable_InPreGame ||
			vidStatus == IronSourceVideoStatus.NotAvailable_AlreadyOnStage ||
			vidStatus == IronSourceVideoStatus.NotAvailable_HasVideoToClaim)
		{
			mWatchVideoButton.Enable(false, false);
		}
		else
		{
			mWatchVideoButton.Enable(true, false);
		}

		// A pending reward shows its count in the badge. Otherwise the seconds to nextClaimTime go
		// into mSecUntilNextClaim and are shown while positive, for example 125 formatted as a
		// short interval; at zero or below the watch text returns.
		if (rewardsPending > 0)
		{
			mWatchVideoCountText.Text = rewardsPending.ToString();
			
			if (mWatchVideoCountBackground.Parent != mWatchVideoButton)
			{
				mWatchVideoCountBackground.SetParent(mWatchVideoButton);
			}
			
			mWatchVideoText.Text = FLoc.GetString("HomePage.WatchVideoReward");
		}
		else
		{
			mWatchVideoCountBackground.Unparent();
			
			mSecUntilNextClaim = (float) (nextClaimTime - FApp.UtcNow).TotalSeconds;
			if (mSecUntilNextClaim > 0.0f)
			{
				mWatchVideoText.Text =
					FGameUtil.LocalizedTimeIntervalToShortString(mSecUntilNextClaim);
			}
			else
			{
				mWatchVideoText.Text = FLoc.GetString("HomePage.WatchVideoReward");
			}
		}
	}

	/// <summary>
	/// With no packs: grey background and icon, no glow, badge or open text, and the no-packs label
	/// and tooltip. With packs: normal background, glow, badge with the count, singular or plural
	/// open text and the open tooltip. The icon comes from scanning the packs from the end, the
	/// same end HandleOpenPack opens from.
	/// </summary>
	public void RefreshOpenPackButton()
	{
		if (FApp.PlayerMeta == null) return;

		int numPacks = 0;
		string openPackMachineName = "CardPack001.png";
		
		if (FApp.PlayerMeta != null)
		{
			numPacks = FApp.PlayerMeta.Packs.Count;
		}

		if (numPacks <= 0)
		{
			mOpenPackButton.SetBackground("InkCrateBG.Grey.png");
			mOpenPackHighlight.Unparent();
			
			openPackMachineName = "CardPack001.Grey.png";

			mOpenPackCountBackground.Unparent();
			mOpenPackText.Unparent();
			mOpenPackNoPacksText.SetParent(mOpenPackButton);

			mOpenPackButton.ClearTooltip();
			mOpenPackButton.AddTooltipTextLine("Multiplayer.OpenPackButton.NoPacks.Rollover.Title",
											   true,
											   FUI.Colors.UITitle);
			mOpenPackButton.AddTooltipTextLine("Multiplayer.OpenPackButton.NoPacks.Rollover.Details",
											   true,
											   FUI.Colors.UIBody);
			mOpenPackButton.TooltipDock = OuterDock.Top;
		}
		else
		{
			mOpenPackButton.SetBackground("InkCrateBG.png");
			mOpenPackNoPacksText.Unparent();
			
			mOpenPackHighlight.SetParent(mOpenPackButton);
			mOpenPackHighlight.MoveToBottom();

			mOpenPackIcon.SetParent(mOpenPackButton);

			mOpenPackCountBackground.SetParent(mOpenPackButton);
			mOpenPackCountText.Text = numPacks.ToString();

			if (numPacks == 1)
			{
				mOpenPackText.Text = FLoc.GetString("Multiplayer.OpenPackButton.OpenPack");
			}
			else
			{
				mOpenPackText.Text = FLoc.GetString("Multiplayer.OpenPackButton.OpenPacks");
			}
			mOpenPackText.SetParent(mOpenPackButton);

			mOpenPackButton.ClearTooltip();
			mOpenPackButton.AddTooltipTextLine("Multiplayer.OpenPackButton.OpenPack.Rollover.Title",
											   true,
											   FUI.Colors.UITitle);
			mOpenPackButton.AddTooltipTextLine("Multiplayer.OpenPackButton.OpenPack.Rollover.Details",
											   true,
											   FUI.Colors.UIBody);
			mOpenPackButton.TooltipDock = OuterDock.Top;

			// Packs with no proto or no open image are skipped; if none qualifies, the default
			// pack art chosen above stays.
			for (int i = numPacks - 1; i >=0; i--)
			{
				FPlayerPack playerPack = FApp.PlayerMeta.Packs[i];
				if (playerPack == null) continue;
				
				FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(playerPack.Name);
				if (protoPack == null) continue;

				if (string.IsNullOrEmpty(protoPack.OpenPackImage)) continue;

				openPackMachineName = protoPack.OpenPackImage;
				break;
			}
		}

		mOpenPackIcon.SetSprite(openPackMachineName);
	}

	/// <summary>
	/// Shows a newly bought gem pass as a single reward: one create change is built from the
	/// player's current pass, the rewards page is filled, and that page is pushed one frame later
	/// through an action on the page blade. Unregistered players who may change account settings
	/// also get a register prompt when they press Continue.
	/// </summary>
	internal void HandleBuyGemPass()
	{
		if (FApp.PlayerMeta == null)
		{
			return;
		}
				
		// populate rewards
		List<FMetaChange> changes = new List<FMetaChange>();
				changes
						.Add(FMetaChangeGemPass.CreateCreate(FApp.PlayerMeta.GemPass.PassType,
																 FApp.PlayerMeta.GemPass.StartTime,
																 FApp.PlayerMeta.GemPass.PassID));
		FApp.HUD.PageRewards.AddRewards(changes,
										true);
		FApp.HUD.PageRewards.SetupDisplay(FLoc.GetString("GemPass.VisibleName"), "Good");
		FApp.HUD.PageRewards.ShowStats = false;
		
		FEntityActionSequence action = new FEntityActionSequence(new FEntityAction[] 
		{
				new FEntityActionDelayFrame(1),
				new FEntityActionCallMethod(delegate()
				{
						FApp.HUD.PushPage(FApp.HUD.PageRewards, true);
				}),
		});
		
		FApp.HUD.PageBlade.AddAction(action);
		// The same yes and no actions are passed twice to the dialog; yes opens the register
		// picker and no does nothing.
		if (FApp.HUD.CanModifyAccountSettings(true) && !FApp.PlayerMeta.IsRegistered)
		{
			FApp.HUD.PageRewards.ContinuePressAction += delegate()
			{
				Action yesAction = delegate()
				{
					FApp.HUD.PushPage(FApp.HUD.PageRegisterPicker, true);
				};
				Action noAction = delegate()
				{
				};
                
				string registerTitle = FLoc.GetString("Store.RegisterNag.Title");
				string registerDetails = FLoc.GetString("Store.RegisterNag.Details");
				string nowButton = FLoc.GetString("Store.RegisterNag.NowButton");
				string laterButton = FLoc.GetString("Store.RegisterNag.LaterButton");
            
				FApp.HUD.OpenYesNoDialog(registerTitle, registerDetails, nowButton, yesAction, laterButton, noAction, yesAction, noAction);
			};
		}
	}

	/// <summary>
	/// Returns true only when the meta connection is Connected; otherwise it shows the
	/// connection-required dialog and returns false, so callers can simply return.
	/// </summary>
	public bool CheckIsConnected()
	{
		if (FApp.MetaConnection.ConnectionState != MetaConnectionState.Connected)
		{
			FApp.HUD.OpenOkDialog(FLoc.GetString("HomePage.ConnectionRequired.Title"),
								  FLoc.GetString("HomePage.ConnectionRequired.Body"),
								  null,
								  null,
								  null);
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// Stops after the dialog when disconnected, when TryConcernBlock returns true, or with no
	/// player data. The order matters: the connection check runs first, so a disconnected player
	/// never reaches the concern check.
	/// </summary>
	protected void HandleGemPassClaim(FUIButton button, FTouch touch)
	{
		if ((!CheckIsConnected()) ||
			(FApp.MetaManager.TryConcernBlock(true)) ||
			FApp.PlayerMeta == null)
		{
			return;
		}
		
		// A claim goes through only when the pass can be redeemed and the last UpdateGemPass found
		// it ready; any other press opens the gem pass page instead.
		if (FApp.PlayerMeta.CanRedeemGemPass() && mGemClaimUIState == UIChestState.Ready)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			FApp.HUD.PageGemPass.HandleProcessClaimGemPassDay();
		}
		else
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			FApp.HUD.PushPage(FApp.HUD.PageGemPass, true);
		}
	}

	/// <summary>
	/// Acts only for the StarterPack state, which goes to the chest store, and the Debug state,
	/// which shows a placeholder dialog.
	/// </summary>
	protected void HandleOfferButton(FUIButton button,
									 FTouch touch)
	{
		switch (mOfferState)
		{
			case OfferStates.StarterPack:
				FApp.HUD.PageBlade.GoToBuyChestPage();
				break;

			case OfferStates.Debug:
				FApp.HUD.OpenOkDialog("Debug Button",
									  "just have the button up to test location and such",
									  null,
									  null,
									  null);
				break;
		}
	}

	/// <summary>
	/// Opens the last pack in the list with the default result handler, queueing its name for the
	/// rewards title.
	/// </summary>
	protected void HandleOpenPackButton(FUIButton button,
										FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		HandleOpenPack(null, null, true);
	}
	
	/// <summary>
	/// With no packs it offers a trip to the pack store and rebuilds the IAP list. Otherwise,
	/// unless TryConcernBlock returns true, it picks the pack, records its name if addName is set,
	/// finishes a pending first-pack flow, clears special rewards, prepares card progress on the
	/// rewards page, and sends the open command with openCallback or HandleOpenPackResult.
	/// </summary>
	public void HandleOpenPack(FPlayerPack requestedPack = null,
							   MetaCommandCallback openCallback = null,
							   bool addName = true)
	{
		if (FApp.PlayerMeta == null) return;

		if (FApp.PlayerMeta.Packs.Count <= 0)
		{
			FApp.HUD.OpenYesNoDialog(FLoc
							.GetString("PageBlade.OpenPack.NoPacks.Title"),
					FLoc
							.GetString("PageBlade.OpenPack.NoPacks.Details"),
					FLoc.GetString("YesButton"),
					HandleGoToPackStore,
					FLoc.GetString("NoButton"));
			QueueUnopenedIAPPacks();
			return;
		}
		
		if (FApp.MetaManager.TryConcernBlock(true)) return;
		
		// Get the Pack to open
		FPlayerPack playerPackToOpen = null;
		// Both DBID and Seed must match; a requested pack that is no longer in the list gives
		// null, which rebuilds the IAP list and returns.
		if (requestedPack != null)
		{
			// Try to find this exact copy
			playerPackToOpen = FApp.PlayerMeta.Packs.Find(x => x.DBID == requestedPack.DBID && x.Seed == requestedPack.Seed);
		}
		else
		{
			// Next pack in line is the last one in the list
			playerPackToOpen = FApp.PlayerMeta.Packs.LastOrDefault();
		}

		if (playerPackToOpen == null)
		{
			// Error, couldn't find the Pack in the pack list!
			QueueUnopenedIAPPacks();
			return;
		}
		
		string mCurrentlyOpeningPack = playerPackToOpen.Name;

		// With addName false nothing is queued, so the two-argument result handler finds no name
		// of its own for this result and uses whatever is at the front of the queue, or the
		// generic title if it is empty.
		if(addName)
		{
			mOpeningPackNames.Add(mCurrentlyOpeningPack);
		}
        
		// When the current flow is OpenedFirstPack and not yet complete, a store focus item is
		// cleared, then the flow is completed and finished before the open command goes out.
		if (FApp.HUD.PageBlade.CurrentFlow == FlowProgress.OpenedFirstPack &&
			!FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.OpenedFirstPack))
		{
			if (!string.IsNullOrEmpty(FApp.HUD.PageStore.FocusItem))
			{
				FApp.HUD.PageStore.SetFocusItem(string.Empty);
			}
			
			FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.OpenedFirstPack);
			FApp.HUD.PageBlade.FinishFlow();
		}

		FApp.PlayerMeta.SpecialRewards.Clear();
		
		MetaCommandCallback callback = HandleOpenPackResult;
		if (openCallback != null)
		{
			callback = openCallback;
		}

		// warm up cards in progress
		FApp.HUD.PageRewards.SetupCardProgressPre();
		
		FApp.MetaManager.CallOpenPack(playerPackToOpen.DBID,
			playerPackToOpen.Seed, callback);
	}

	/// <summary>
	/// Result handler that takes a name. On failure it logs a warning, rebuilds the IAP list and
	/// shows the error dialog. On success it optionally shows the loot on the quick rewards page,
	/// saves player data and notifies an on-stage deck builder. It does not read or change
	/// mOpeningPackNames.
	/// </summary>
	public void HandleOpenPackResult(string name,
									 FMetaCommand command,
									 FMetaCommandResult result,
									 bool showRewardPage = true)
	{
		FMetaCommandOpenPackResult openPackResult = result as FMetaCommandOpenPackResult;
		if (openPackResult == null ||
			openPackResult.WasSuccessful() == false)
		{
			FCoreUtil.Warning("Error opening pack. Validity={0}, Detail={1}",
							  result?.Validity,
							  result?.Detail);
			FApp.HUD.PageMultiplayer.QueueUnopenedIAPPacks();
			FApp.HUD.OpenOkDialog(FLoc.GetString("PageBlade.OpenPack.Error.Title"),
							 	  FLoc.GetString("PageBlade.OpenPack.Error.Details"),
							 	  null,
							 	  null,
							 	  null);
			
			return;
		}

		if (openPackResult.LootResults != null)
		{
			for (int i = 0; i < openPackResult.LootResults.Count; ++i)
			{
				FRewardRevealNode rewardNode =
						new FRewardRevealNode(name.ToString() + i.ToString());
				
				rewardNode.Setup(openPackResult.LootResults[i],
									FRewardRevealNode.cDefaultRewardNodeSize,
									false,
									false);

				if (rewardNode.Mode == FRewardRevealNode.Modes.Card)
				{
					continue;
				}
			}
		}
		
		if (showRewardPage)
		{
			FApp.HUD.PageQuickRewards.AddRewards(openPackResult.LootResults, 
										  		 true, null);
			FApp.HUD.PushPage(FApp.HUD.PageQuickRewards, true);
		}

		FApp.PlayerData.Save();
        
        if (FApp.HUD.PageDeckBuilder != null && FApp.HUD.PageDeckBuilder.OnStage)
        {
            FApp.HUD.PageDeckBuilder.HandleNewItems();
        }
	}

	// no flows etc.
	protected void HandlePunchCardButton(FUIButton button,
										 FTouch touch)
	{
		FPunchCardChest punchChest = FMeta.RewardChestManager.GetPunchCardChest(mPunchCardID);
		if (punchChest == null)
		{
			FApp.SoundManager.PlaySoundSet("UIFail");
			return;
		}

		if (FApp.PlayerMeta == null) return;
		
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PagePunchCardChest.SetPunchCardChest(mPunchCardID, false);
		FApp.HUD.PushPage(FApp.HUD.PagePunchCardChest, true);
	}
	
	/// <summary>
	/// Ignored while the rewards page is on stage. When claimable it checks the connection and the
	/// concern block, disables the button and sends the claim; when not, it plays the fail sound
	/// and shows the cooldown dialog with the time left.
	/// </summary>
	protected void HandleSnackBoxButton(FUIButton button,
										 FTouch touch)
	{
		if (FApp.HUD.PageRewards.OnStage)
		{
			// Disable claim button on 2nd press until we are switched back
			return;
		}
		
		if (mCanClaimSnackBox)
		{
			if (!CheckIsConnected()) return;

			if (FApp.MetaManager.TryConcernBlock(true)) return;
			
			FRewardChest snackBox = FMeta.RewardChestManager.GetRewardChest(mSnackBoxID);
			if (snackBox == null)
			{
				FApp.SoundManager.PlaySoundSet("UIFail");
				return;
			}
			FApp.SoundManager.PlaySoundSet("UIButton");

			// The button stays disabled until the rewards page Continue or a failed claim
			// re-enables it.
			mSnackBoxButton.Enable(false, false);
			
			FApp.MetaManager.CallClaimRewardChest(mSnackBoxID,
								  (returnedCommand, result) =>
								  {
								  		// On success
								  		if (result.WasSuccessful())
										{
											// On success the open-pack button is refreshed and the
											// last pack in the list is opened straight away
											// through HandleOpenPack.
											FApp.HUD.PageMultiplayer.
														RefreshOpenPackButton();
											FApp.HUD.PageMultiplayer.
														HandleOpenPack(null, null, true);
									  
											
											// The button comes back only when Continue is pressed
											// on the rewards page; that hook also clears the
											// store's in-use flag and, with RewardChests2
											// unlocked, asks the page blade for a local
											// notification update.
											FApp.HUD.PageRewards
												.ContinuePressAction += delegate ()
											{
												mSnackBoxButton.Enable(true, false);
												FApp.HUD.PageStore.ItemInUse = false;
												
												// On Success, try to do a local notifs update
												if (FApp.PlayerMeta != null && 
													FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.RewardChests2))
												{
													FApp.HUD.PageBlade.RequestLocalNotifs = true;
												}
											};
										}
								  		else if (result.Validity ==
												  FMetaCommandValidity.InvalidRewardChest)
										{
											// An invalid chest and an invalid claim time each
											// re-enable the button, show a dialog naming the chest
											// and clear the store's in-use flag; any other failure
											// only re-enables the button.
											mSnackBoxButton.Enable(true, false);
											
											// Show a dialog
											string dialogTitle = FLoc.GetString("Store.InvalidRewardChest.Title");
											string dialogDetails = FLoc.Format("Store.InvalidRewardChest.Description", FLoc.GetString(snackBox.StoreName));
											
											FApp.HUD.OpenOkDialog(dialogTitle,
																  dialogDetails,
																  null,
																  null,
																  null);
											
											FApp.HUD.PageStore.ItemInUse = false;
										}
								  		else if (result.Validity ==
												  FMetaCommandValidity.InvalidRewardChestClaimTime)
										{
											mSnackBoxButton.Enable(true, false);
											
											// Show a dialog
											string dialogTitle = FLoc.GetString("Store.InvalidClaimTime.Title");
											string dialogDetails = FLoc.Format("Store.InvalidClaimTime.Description", FLoc.GetString(snackBox.StoreName));
											
											FApp.HUD.OpenOkDialog(dialogTitle,
																  dialogDetails,
																  null,
																  null,
																  null);
											
											FApp.HUD.PageStore.ItemInUse = false;
										}
										else
										{
											mSnackBoxButton.Enable(true, false);
										}
								  });
		}
		else
		{
			FApp.SoundManager.PlaySoundSet("UIFail");
			
			// not out of cooldown, fail
			FRewardChest rewardChest = FMeta.RewardChestManager.GetRewardChest(mSnackBoxID);
			
			// Show a dialog
			string dialogTitle = FLoc.GetString("SnackBox.Cooldown.Title");
			string dialogDetails = FLoc.GetString("SnackBox.Cooldown.Body");
			
			FApp.HUD.OpenSnackBoxDialog(dialogTitle,
								  dialogDetails,
								  (FApp.PlayerMeta.GetCooldown(rewardChest.Name).GetTimeLeft()));
		}
	}

	protected void HandleGoToPackStore()
	{
		FApp.HUD.PageBlade.GoToBuyChestPage();
	}

	/// <summary>
	/// Rebuilds UnopenedIAPPacks from scratch with the player's packs whose proto is marked IAP.
	/// The list is cleared first, so with no player data or a null pack list it ends empty. Null
	/// packs and packs with no proto are skipped.
	/// </summary>
	public void QueueUnopenedIAPPacks()
	{
		UnopenedIAPPacks.Clear();
		FPlayerMeta meta = FApp.PlayerMeta;
		if(meta == null)
		{
			return;
		}
		List<FPlayerPack> playerPacks = meta.Packs;
		if(playerPacks == null)
		{
			return;
		}
		for (int i = 0; i < playerPacks.Count; i++)
		{
			FPlayerPack pack = playerPacks[i];
			if (pack == null) continue;
			
			FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(pack.DBID);
			if (protoPack == null) continue;
			
			if (!protoPack.IsIAP) continue;
			
			UnopenedIAPPacks.Add(pack);
		}
	}
	
	/// <summary>
	/// Default open-pack callback. On failure it returns quietly when the manager already showed a
	/// block dialog, otherwise logs a warning, rebuilds the IAP list and shows the error dialog. On
	/// success it clears and fills the rewards page, titled from the front queued name, adds the
	/// register prompt for IAP packs and the flow hook, then saves and refreshes.
	/// </summary>
	protected void HandleOpenPackResult(FMetaCommand command,
									    FMetaCommandResult result)
	{
		FMetaCommandOpenPackResult openPackResult = result as FMetaCommandOpenPackResult;
		// On failure, result itself may be null; it then goes on to the error dialog.
		if (result == null ||
			result.WasSuccessful() == false)
		{
			if(result != null && FMetaManagerClient.WasBlockDialogShown(result))
			{
				return; // concern block behaviour.
			}
			
			FCoreUtil.Warning("Error opening pack. Validity={0}, Detail={1}",
							  result?.Validity,
							  result?.Detail);
			QueueUnopenedIAPPacks();
			FApp.HUD.OpenOkDialog(FLoc.GetString("PageBlade.OpenPack.Error.Title"),
							 	  FLoc.GetString("PageBlade.OpenPack.Error.Details"),
							 	  null,
							 	  null,
							 	  null);
			return;
		}

		FApp.HUD.PageRewards.ClearRewards();

		// The Name can be in the array list or not depending on the command.
		// Use the array list version if it's got a name
		// Get the pack that was just opened to put the name at the reward page
		string openingName = string.Empty;
		string packRewardStyle = "GenericPack";
		string title = FLoc.GetString("OpenPack.OpeningPack.Generic");
		bool isIap = false;
		FMetaProtoPack protoPack = null;
		// Title lookup for a front name such as "Pack01": try "Store.RewardsTitle.Pack01", fall
		// back to "Store.VisibleName.Pack01", and use the specific format if either gives text;
		// otherwise the generic title stays. The name is removed afterwards so the next result
		// reads the next name.
		if (mOpeningPackNames.Count > 0)
		{
			protoPack = FMetaProtoPackManager.GetProtoPack(mOpeningPackNames[0]);
			if(protoPack != null)
			{
				isIap = protoPack.IsIAP;
				// A pack's own reward style replaces GenericPack only when it is set.
				if(!string.IsNullOrEmpty(protoPack.RewardStyle))
				{
					// use the pack's reward style
					packRewardStyle = protoPack.RewardStyle;
				}
			}
			
			openingName = FLoc.GetString("Store.RewardsTitle." + mOpeningPackNames[0], true);
			if(string.IsNullOrEmpty(openingName))
			{
				// formerly the "Store.VisibleName." entry. 
				openingName = FLoc.GetString("Store.VisibleName." + mOpeningPackNames[0]);
			}
			if(!string.IsNullOrEmpty(openingName))
			{
				title = FLoc.Format("OpenPack.OpeningPack.Specific", openingName);
			}
			mOpeningPackNames.RemoveAt(0);
		}
			
		FApp.HUD.PageRewards.SetupDisplay(title, packRewardStyle);
		FApp.HUD.PageRewards.AddRewards(openPackResult.LootResults,
										true);

		FApp.HUD.PageRewards.ShowStats = false;
		FApp.HUD.PageRewards.SetPackToOpen(protoPack); // used for logging
		
		FApp.HUD.PushPage(FApp.HUD.PageRewards, true);
		if(isIap)
		{
			// show register user nag only for iap packs.
			if (FApp.HUD.CanModifyAccountSettings(true) &&
				FApp.PlayerMeta != null &&
				!FApp.PlayerMeta.IsRegistered)
			{
				FApp.HUD.PageRewards.ContinuePressAction += delegate()
				{
					Action yesAction =
					delegate()
					{
						FApp.HUD.PushPage(FApp.HUD.PageRegisterPicker, true);
					};
					Action noAction
							= delegate() {};
				
					string registerTitle =
							FLoc.GetString("Store.RegisterNag.Title");
					string registerDetails =
							FLoc.GetString("Store.RegisterNag.Details");
					string nowButton =
							FLoc.GetString("Store.RegisterNag.NowButton");
					string laterButton =
							FLoc.GetString("Store.RegisterNag.LaterButton");
				
					FApp.HUD.OpenYesNoDialog(registerTitle, registerDetails,
							nowButton, yesAction,
							laterButton, noAction,
							yesAction, noAction);
				};
			}
		}
			
		// During the OpenFirstPack flow, pressing Continue on the rewards page also calls
		// DailyChestAnnounceFlowComplete on the page blade.
		if (FApp.HUD.PageBlade.CurrentFlow == FlowProgress.OpenFirstPack)
		{
			FApp.HUD.PageRewards.ContinuePressAction +=
									FApp.HUD.PageBlade.DailyChestAnnounceFlowComplete;
		}

		FApp.PlayerData.Save();
        
        if (FApp.HUD.PageDeckBuilder != null && FApp.HUD.PageDeckBuilder.OnStage)
        {
            FApp.HUD.PageDeckBuilder.HandleNewItems();
        }

        // The button and the IAP list are refreshed after saving, from the player's current pack
        // list.
        RefreshOpenPackButton();
        QueueUnopenedIAPPacks();
	}
	
	/// <summary>
	/// Switching into the PVP mode sets the networked skirmish game mode and the duel game type;
	/// every mode change relays out the page.
	/// </summary>
	protected override void OnSetMode(int oldMode, int currentMode)
	{
		if (mMode == mModePVP)
		{
			mGameMode = GameModes.NetworkedSkirmish;
			mGameType = GameTypes.Duel;
		}
		
		LayoutContent();
	}

	protected void HandleButtonPVP(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButtonSpindleTab");
		SetMode(mModePVP);
	}

	/// <summary>
	/// Opens a string picker with Normal and Hard and no random choice, preselecting
	/// mPVPDifficulty; the pick comes back through HandleSkirmishDifficultyChanged.
	/// </summary>
	protected void HandleButtonSkirmishDifficulty(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FPageStringPicker picker = FApp.HUD.StartStringPicker();
		picker.AddRandomChoice = false;
		picker.AddChoiceChangedEvent(HandleSkirmishDifficultyChanged);
		picker.SetTitle(FLoc.GetString("Solo.SkirmishDifficulties", true));
		picker.CurrentChoice = mPVPDifficulty;

		picker.ClearChoices();
		picker.AddChoice("Normal",
						 FLoc.GetString("Solo.SkirmishDifficulty.Normal"),
						 FLoc.GetString("Solo.SkirmishDifficulty.Normal.Details"));
		picker.AddChoice("Hard",
						 FLoc.GetString("Solo.SkirmishDifficulty.Hard"),
						 FLoc.GetString("Solo.SkirmishDifficulty.Hard.Details"));

		FApp.HUD.FinishStringPicker(picker);
	}
	
	/// <summary>
	/// Empty names and the current difficulty are ignored, so only a real change is stored.
	/// </summary>
	protected void HandleSkirmishDifficultyChanged(string name)
	{
		// skim duplicates
		if(!string.IsNullOrEmpty(name) &&
		   name != mPVPDifficulty)
		{
			mPVPDifficulty = name;
		}
	}
	
	/// <summary>
	/// On top of the base checks, start also needs a non-empty resolved map name and, in the PVP
	/// mode, the PlayQueueMain feature.
	/// </summary>
	protected override bool IsOkToStart(bool showDialog)
	{
		if (!base.IsOkToStart(showDialog)) return false;

		string mapName = GetResolvedMapName();
		if (string.IsNullOrEmpty(mapName)) return false;
		
		if (mMode == mModePVP &&
			!FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.PlayQueueMain)) return false;

		return true;
	}
	
	/// <summary>
	/// A deck change can alter the deck shown and the button labels, so the whole page is relaid
	/// out and marked dirty.
	/// </summary>
	public void HandleDeckChangedEvent()
	{
		LayoutContent();
		
		MarkDirtyRecursive();
	}
	
	/// <summary>
	/// Restores the play button, closes the matchmaking dialog and relays out the page.
	/// </summary>
	protected override void MatchmakeFail()
	{
		HideMatchmakingStuff();
		LayoutContent();
	}

	/// <summary>
	/// Sets the networked skirmish game mode, then completes the Duel1 flow before anything starts
	/// if it is the current flow, turning forced flows off.
	/// </summary>
	public void HandlePlayEvent()
	{
		mGameMode = GameModes.NetworkedSkirmish;
		
        if (FApp.HUD.PageBlade.CurrentFlow == FlowProgress.Duel1)
        {
			// Flow complete BEFORE the duel starts in the multiplayer funnel
			FApp.HUD.PageBlade.AllowForcedFlows = false;
			FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.Duel1);
        }
		
		// An embedded meta connection starts the game locally without matchmaking; otherwise
		// CheckOkToStart runs the start checks and StartMatchmaking is called from its callback.
		if(FApp.MetaConnection.IsEmbedded)
		{
			DoStartGameLocal();
			return;
		}
		CheckOkToStart(delegate
		{
			StartMatchmaking();
		});
	}

	/// <summary>
	/// Only in PVP with PlayQueueMain unavailable: shows a 3-second error with the unlock level, or
	/// the release message when that level is above the highest player level. Other cases show
	/// nothing.
	/// </summary>
	public void HandlePlayDisabledEvent()
	{
		if (mMode == mModePVP &&
		    !FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.PlayQueueMain))
		{
			// Feature is disabled.
			string featureLockedMessage = string.Empty;
			int lockedUntilLevel =
					FVisPlayerFeatureHelper.GetFeatureLockedLevel(PlayerFeatures.PlayQueueMain);
			
			if (lockedUntilLevel > FMetaProtoPlayerLevelManager.MaxLevel)
			{
				featureLockedMessage =
						FLoc.Format("PageBlade.FeatureLockedRelease");
			}
			else
			{
				featureLockedMessage =
						FLoc.Format("PageBlade.FeatureLockedUntilLevel",
									lockedUntilLevel);
			}
			FApp.HUD.PageGenericError.TurnOnError(featureLockedMessage, true, 3.0f);
		}
    }

	protected void StartMatchmaking()
	{
		HandleMatchmakeButton();
	}
	
	/// <summary>
	/// Swaps play for cancel and pushes the matchmaking dialog only if it isn't already open, so
	/// repeated Matchmaking state events don't push it twice.
	/// </summary>
	public void ShowMatchmakingStuff()
	{
		mPlayDeck.SetPlayButtonState(false, false, false, false);
		mPlayDeck.SwitchToCancelButton();
		
		if (!FApp.HUD.PageOpen(mMatchmakingDialog))
		{
			FApp.HUD.PushPage(mMatchmakingDialog, true);
		}
	}
	
	protected void ShowFriendlyGameStuff()
	{
		mPlayDeck.SetPlayButtonState(false, true, false, false);
	}
		
	protected void HideFriendlyGameStuff()
	{
		mPlayDeck.SetPlayButtonState(true, false, true, false);
	}
		
	/// <summary>
	/// Reverses ShowMatchmakingStuff: play button back with the normal play state, and the
	/// matchmaking dialog removed.
	/// </summary>
	protected void HideMatchmakingStuff()
	{
		mPlayDeck.SwitchToPlayButton();
		mPlayDeck.SetPlayButtonState(true, false, true, false);
		
		FApp.HUD.RemovePage(mMatchmakingDialog);
	}

	// Avatar event, the spawn thats happening above the ui in the multiplayer page
	protected FMetaProtoAvatar GetAvatar()
	{
		// Picks an avatar proto at a random index between 0 and Count - 1; the list needs at least
		// one entry for the index to be valid.
		List<FMetaProtoAvatar> avatarList = FMeta.AvatarManager.AvatarList;
		return avatarList[(int)mAvatarEventRandom.RangeInt(0, avatarList.Count - 1)];
	}

	/// <summary>
	/// Keeps the whole event inside the contents: the half-range is half the contents size minus
	/// half the event size. Example: contents 1920 by 1080 and an event 200 by 100 give x in ±860
	/// and y in ±490.
	/// </summary>
	protected Vector2 GetLegalAvatarEventLocation(Vector2 avatarEventSize, FNode avatarEventNode)
	{
		Vector2 maxPosFromCenter = (mContents.Extents.size / 2) - (avatarEventSize / 2);

		return new Vector2(mAvatarEventRandom.RangeFloat(-maxPosFromCenter.x, maxPosFromCenter.x), 
		                  mAvatarEventRandom.RangeFloat(-maxPosFromCenter.y, maxPosFromCenter.y));
	}

	/// <summary>
	/// Spawns one event, a single searching avatar during server matchmaking or a duel pair
	/// otherwise, then schedules itself again after a random 0.5 to 3 seconds. The loop runs until
	/// the page's actions are removed; with no avatar manager it returns before scheduling, which
	/// also ends it.
	/// </summary>
	protected void SetupWaitForNextAvatarItem()
	{
		if( FMeta.AvatarManager == null )
		{
			return;
		}

		if (IsInServerMatchmaking)
		{
			SpawnSearchingEvent();
		}
		else
		{
			SpawnDuelEvent(); // Duel, Horde, etc. Server Matchmaking
		}

		float timeUntilNextAvatarItem = mAvatarEventRandom.RangeFloat(.5f, 3);
		
		FEntityActionSequence waitAndSetupNextAvatarItem = new FEntityActionSequence(
				new FEntityAction[] 
				{
						new FEntityActionDelay(timeUntilNextAvatarItem, false),
						new FEntityActionCallMethod(SetupWaitForNextAvatarItem),
				});
		AddAction(waitAndSetupNextAvatarItem);
	}

	/// <summary>
	/// Drops the node from mAvatarEventItems and cleans it up.
	/// </summary>
	public void HandleAvatarEventUnparented(FNode node)
	{
		mAvatarEventItems.Remove(node);
		
		FNode.Cleanup(node);
	}

	// Every spawn is reset! Adding margins, avoiding overlap, tracking stuff, is not even attempted.
	// Each item moves independently with inertia, and then disappears when they reach there screen edge.
	protected void SpawnSearchingEvent()
	{
		FMetaProtoAvatar selectedAvatar = GetAvatar();

		// Reuses the first pooled avatar holder, reinitialised with the new icon, or creates one
		// when the pool has none; either way it moves to the active list and gets a random
		// position inside the contents.
		FMatchmakingAvatarHolder currEvent = 
				mInactiveAvatarEvents.FirstOrDefault(a => a is FMatchmakingAvatarHolder) as FMatchmakingAvatarHolder;

		if (currEvent == null)
		{
			currEvent = new FMatchmakingAvatarHolder(Name + ".Avatar." + selectedAvatar.Name, selectedAvatar.Icon, true);
		}
		else
		{
			currEvent.Init(selectedAvatar.Icon, true);
			mInactiveAvatarEvents.Remove(currEvent);
		}
		
		mActiveAvatarEvents.Add(currEvent);

		Vector2 size = FMatchmakingAvatarHolder.cTotalSize;
		Vector2 pos = GetLegalAvatarEventLocation(size, currEvent);

		FinishAvatarEvent(currEvent, size, pos);
	}
	
	protected void SpawnDuelEvent()
	{
		FMetaProtoAvatar avatar1 = GetAvatar();
		FMetaProtoAvatar avatar2 = GetAvatar();
		
		// Same as SpawnSearchingEvent for a duel pair; the two avatars are drawn independently and
		// can be the same one.
		FMatchmakingDuelHolder currEvent = 
				mInactiveAvatarEvents.FirstOrDefault(a => a is FMatchmakingDuelHolder) as FMatchmakingDuelHolder;

		if (currEvent == null)
		{
			currEvent = new FMatchmakingDuelHolder(Name + ".AvatarDuel." + avatar1.Name + avatar2.Name, avatar1.Icon, avatar2.Icon);
		}
		else
		{
			currEvent.Init(avatar1.Icon, avatar2.Icon);
			mInactiveAvatarEvents.Remove(currEvent);
		}
		
		mActiveAvatarEvents.Add(currEvent);

		Vector2 size = FMatchmakingDuelHolder.cSize;
		Vector2 pos = GetLegalAvatarEventLocation(size, currEvent);

		FinishAvatarEvent(currEvent, size, pos);
	}

	/// <summary>
	/// One random factor between 0.5 and 1 sets brightness, depth sort and a scale of half that
	/// factor, so dimmer avatars are also smaller. The sequence moves the node in from 1200 off its
	/// target's side over 0.5 s, plays the spawn animation, drifts 500 back across over 2 to 5 s,
	/// then exits the far side over 0.5 s.
	/// </summary>
	protected void FinishAvatarEvent(FMatchmakingAvatarEventNode currAvatarEvent, Vector2 size, Vector2 pos)
	{
		float colorSortScale = mAvatarEventRandom.RangeFloat(.5f, 1f);
		currAvatarEvent.Color = new Color(1 * colorSortScale,
		                                    1 * colorSortScale,
		                                    1 * colorSortScale);
		currAvatarEvent.sortZ = colorSortScale;
		currAvatarEvent.Scale = colorSortScale * .5f;

		currAvatarEvent.SetParent(mContents);

		// set the event off the side of the screen depending on its x start position
		float xOffscreenPos = Mathf.Sign(pos.x) * 1200;

		// end position, still has inertia
		float xOffsetPos = -Mathf.Sign(pos.x) * 500 + pos.x;
		// Example: a target x of 300 gives a start of 1200, a drift end of -200 and an exit at
		// -1200; a target of -300 mirrors this. Mathf.Sign returns 1 for 0, so a target at x 0
		// enters from the right.
		float xOuterPos = -xOffscreenPos;

		currAvatarEvent.DockInside(mContents, InnerDock.Center, size, xOffscreenPos, pos.y);
		FEntityActionSequence avatarEventSequence = new FEntityActionSequence(
				new FEntityAction[]
				{
						// Fly in
						new FEntityActionSpawn(new FEntityAction[]
						{
								new FEntityActionTweenPropertyToFloat(0.5f, "x", xOffscreenPos, pos.x, GoEaseType.QuadOut),
						}),
						new FEntityActionCallMethod(currAvatarEvent.DoSpawnAnim),
						// Pan Away
						new FEntityActionSpawn(new FEntityAction[]
						{
								new FEntityActionTweenPropertyToFloat(mAvatarEventRandom.RangeFloat(2, 5), "x",
								                                      pos.x, xOffsetPos, GoEaseType.Linear),
						}),
						// disappear faster as it leaves
						new FEntityActionSpawn(new FEntityAction[]
						{
								new FEntityActionTweenPropertyToFloat(.5f, "x",
								                                      xOffsetPos, xOuterPos, GoEaseType.QuadIn),
						}),
						
						new FEntityActionCallMethod(delegate()
						{
							// At the end the node is detached and returned to the inactive pool,
							// where the next spawn of its type picks it up.
							currAvatarEvent.Unparent();
							mActiveAvatarEvents.Remove(currAvatarEvent);
							mInactiveAvatarEvents.Add(currAvatarEvent);
						}),
				});
		
		currAvatarEvent.AddAction(avatarEventSequence);
	}
	
	/// <summary>
	/// Cancel from the play deck or the matchmaking dialog asks the server game manager to cancel,
	/// when it exists.
	/// </summary>
	protected void HandleCancelMatchmaking()
	{
		if (FApp.ServerGameManager != null)
		{
			FApp.ServerGameManager.Cancel();
		}
	}

	/// <summary>
	/// Ignored unless the page blade is on stage. Creating and InLobby change nothing; Matchmaking
	/// shows the matchmaking UI; HostingFriendlyGame hides it and shows the friendly-game state;
	/// any other state hides the matchmaking UI.
	/// </summary>
	protected void OnServerGameManagerCurrentStateChangedEvent(GameServerState oldState,
															   GameServerState newState)
	{
		if (!FApp.HUD.PageBlade.OnStage) return;
		
		switch (newState)
		{
			case GameServerState.Creating:
			case GameServerState.InLobby:
				break;

			case GameServerState.Matchmaking:
				ShowMatchmakingStuff();
				break;
			
			case GameServerState.HostingFriendlyGame:
				HideMatchmakingStuff();
				ShowFriendlyGameStuff();
				break;

			default:
				HideMatchmakingStuff();
				break;
		}
	}

	/// <summary>
	/// Changes to whether cancel is allowed apply only while matchmaking, and go to both the play
	/// deck and the matchmaking dialog.
	/// </summary>
	protected void OnServerGameManagerAllowCancelChangedEvent(bool allow)
	{
		if (!IsInServerMatchmaking) return;
		
		mPlayDeck.EnableCancelButton(allow);
		mMatchmakingDialog.EnableCancelButton(allow);
	}
	
	protected override void TransitionIn(FNode dialog)
	{
		base.TransitionIn(dialog);
		
		// Make sure dev menu stuff is on top so we can actually find it
		if (mNodeDebug.OnStage)
		{
			mNodeDebug.MoveToTop();
		}
	}
	
	/// <summary>
	/// Toggles the debug panel: any running slide is stopped, the resting y is captured on the
	/// first press, then the panel tweens over 0.1 s to 500 below rest when open or back to rest
	/// when closed, and the arrow turns 180 degrees each way.
	/// </summary>
	protected void HandleSlideRelease(FUIButton button,
									  FTouch touch)
	{
		mNodeDebug.StopAllActions();

		FEntityActionTweenPropertyToFloat slideAction = null;

		if (mSlideInitialY <= float.MinValue)
		{
			mSlideInitialY = mNodeDebug.y;
		}
		
		if (mSlideOpen == true)
		{
			slideAction =
					new FEntityActionTweenPropertyToFloat(0.1f,
														  "y",
														  mSlideInitialY - 500.0f);

			mSlideButton.Rotation += 180;
		}
		else
		{
			slideAction =
					new FEntityActionTweenPropertyToFloat(0.1f,
														  "y",
														  mSlideInitialY);


			mSlideButton.Rotation -= 180;
		}

		mNodeDebug.AddAction(slideAction);
		
		mSlideOpen = !mSlideOpen;
	}

	/// <summary>
	/// Routes known modules to their setup methods; a setup returning false completes the teaching
	/// at once instead of starting it, and for most modules also calls completeAction. Successful
	/// setups and unknown modules go on to the base BeginTeaching. A teaching already in progress
	/// makes the call do nothing.
	/// </summary>
	public override void BeginTeaching(string module, Action completeAction = null)
	{
		if (mIsTeaching) return;
		

		if (module.CompareTo(FMeta.TeachingModuleNames.VideoAdAnnounce) == 0)
		{
			module = FMeta.TeachingModuleNames.VideoAdAnnounce;
			if(!SetUpVideoAdAnnounce())
			{
				CompleteTeaching();
				if (completeAction!=null) completeAction();
				return;
			}
		}
		else if (module.CompareTo(FMeta.TeachingModuleNames.CraftingAnnounce) == 0)
		{
			module = FMeta.TeachingModuleNames.CraftingAnnounce;
			if(!SetupCraftingAnnounceFlow())
			{
				CompleteTeaching();
				if (completeAction!=null) completeAction();
				return;
			}
		}
		else if (module.CompareTo(FMeta.TeachingModuleNames.FirstPackOpen) == 0)
		{
			if (!SetupFirstPackOpenTeaching())
			{
				CompleteTeaching();
				return;
			}
		}
		else if (module.CompareTo(FMeta.TeachingModuleNames.DailyChestTeachFlow) == 0)
		{
			if (!SetupDailyChestFlowTeaching())
			{
				CompleteTeaching();
				return;
			}
		}
		else if (module.CompareTo(FMeta.TeachingModuleNames.OpenPack) == 0)
		{
			if(!SetupOpenPackFlow())
			{
				CompleteTeaching();
				if (completeAction!=null) completeAction();
				return;
			}
		}
		else if (module.CompareTo(FMeta.TeachingModuleNames.OpenPack1) == 0)
		{
			if(!SetupOpenPackFlow())
			{
				CompleteTeaching();
				if (completeAction!=null) completeAction();
				return;
			}
		}
		else if (module.CompareTo(FMeta.TeachingModuleNames.DuelChestAnnounce) == 0)
		{
			// Poor man's support for a bool param
			bool unused = false;
			bool.TryParse(module.Substring(FMeta.TeachingModuleNames.DuelChestAnnounce.Length), out unused);

			module = FMeta.TeachingModuleNames.DuelChestAnnounce;
			if (!SetupDuelChestAnnounceFlow())
			{
				CompleteTeaching();
				if (completeAction!=null) completeAction();
				return;
			}
		}
		
		base.BeginTeaching(module, completeAction);
	}

	/// <summary>
	/// Queues a short delay, a non-modal dialogue docked right, a required click on the punch-card
	/// button and the dialogue close.
	/// </summary>
	private bool SetupDailyChestFlowTeaching()
	{
		AddTeachDelay(0.3f, true);

		// Dialog
		AddTeachDialogueNonModal(FPageBlade.cTeachAvatar,
								 FLoc.GetString("FlowProgress.PunchCardAnnounce.Title"),
								 FLoc.GetString("FlowProgress.PunchCardAnnounce.Details"),
								 null,
								 null,
								 InnerDock.Right);

		AddTeachClick(mPunchCardButton, mPunchCardButton.Collider);
		AddTeachDialogueClose();
		
		return true;
	}

	/// <summary>
	/// Queues a short delay, a dialogue docked left, a required click on the open-pack button, the
	/// dialogue close and a step that completes the FirstPackOpenAnnounceComplete flow.
	/// </summary>
	private bool SetupFirstPackOpenTeaching()
	{
		AddTeachDelay(0.3f, true);

		// Dialog
		AddTeachDialogueNonModal(FPageBlade.cTeachAvatar,
								 FLoc.GetString("FTUE.Headmaster"),
								 FLoc.GetString("FlowProgress.OpenFirstPack.Teach001.Details"),
								 null,
								 null, InnerDock.Left);

		// Click open pack
		AddTeachClick(mOpenPackButton, mOpenPackButton.Collider);
		AddTeachDialogueClose();
		AddTeachMethodCall(delegate()
						   {
							   FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress
																						.FirstPackOpenAnnounceComplete);
						   });
		
		return true;
	}

	/// <summary>
	/// Fails without the HUD, the page blade or the video button. The steps are queued from inside
	/// a method-call step, so the dimming dialogue aimed at the watch-video button is created only
	/// when that step runs, followed by completing the VideoAdAnnounce flow.
	/// </summary>
	private bool SetUpVideoAdAnnounce()
	{
		if (FApp.HUD == null|| FApp.HUD.PageBlade == null)
		{
			return false;
		}

		if (mWatchVideoButton == null)
		{
			return false;
		}

		AddTeachMethodCall(delegate()
		{
			FTeachingDialogue dialog =
					AddTeachDialogue(FPageBlade.cTeachAvatar,
									 FLoc.GetString("FTUE.Headmaster"),
									 FLoc.GetString("FlowProgress.VideoAdAnnounce.TeachDialog"),
									 null,
									 mWatchVideoButton,
									 InnerDock.Left,
									 null,
									 true, true, 170, 180,
									 FLoc.GetString("OkButton"));
			dialog.DimPage = true;

			AddTeachMethodCall(delegate()
							   {
								   FApp.MetaManager
										.CallCompleteForcedFlowProgress(FlowProgress.VideoAdAnnounce);
							   });
		});

		return true;
	}
	
	/// <summary>
	/// Adapter with the button-handler signature that only advances the teaching.
	/// </summary>
	private void NextTeachStep(FUIButton arg1, FTouch arg2)
	{
		NextTeachStep();
	}
	
	/// <summary>
	/// Fails without the HUD, the page blade or the crafting panel. Queues a dimming intro
	/// dialogue, a click on the panel's teaching slot and the close, then a step that hands
	/// teaching to the crafting page with NextTeachStep as its completion action.
	/// </summary>
	private bool SetupCraftingAnnounceFlow()
	{
		if (FApp.HUD == null|| FApp.HUD.PageBlade == null)
		{
			return false;
		}
		
		if (mCraftingSimple == null)
		{
			return false;
		}
		
		FPanelCraftingSimpleItem teachSlot = mCraftingSimple.GetTeachingItem();

		// Intro
		AddTeachDialogueNonModal(FPageBlade.cTeachAvatar,
								 FLoc.GetString("FlowProgress.RandomCrafting.Title"),
								 FLoc.GetString("FlowProgress.RandomCrafting.Teach001"),
								 null,
								 null,
								 InnerDock.Right,
								 null,
								 0, -300).DimPage = true;

		// Highlight the slot we will craft with
		AddTeachClick(teachSlot, teachSlot.Collider);
		AddTeachDialogueClose();
		
		AddTeachMethodCall(delegate ()
		{
			FApp.HUD.PageCrafting.MakeHeadmasterInvisible();
			AddTeachDelay(0.1f, false);
			FApp.HUD.PageCrafting.BeginTeaching(FMeta.TeachingModuleNames.CraftingAnnounce, NextTeachStep);
		});
		// A delay of -1 follows; NextTeachStep, passed as the crafting page's completion action,
		// advances past it.
		AddTeachDelay(-1.0f, false);
		
		return true;
	}

	/// <summary>
	/// Fails with no player data or no packs. The dialogue text depends on which store module the
	/// page blade is running; with neither module, only the click on the open-pack button is
	/// queued.
	/// </summary>
	private bool SetupOpenPackFlow()
	{

		if (FApp.PlayerMeta == null)
		{
			return false;
		}

		if (FApp.PlayerMeta.Packs.Count == 0)
		{
			return false;
		}
				
		AddTeachDelay(0.2f, true);
		
		if(FApp.HUD.PageBlade.CurrentModule == FMeta.TeachingModuleNames.StoreAnnounce1)
		{
		// Dialog
		AddTeachDialogueNonModal(FPageBlade.cTeachAvatar,
								 FLoc.GetString("FTUE.Headmaster"),
								 FLoc.GetString("Store.FTUEBuyChest.Teach004.Dialogue"),
								 null,
								 null,
								 InnerDock.Left);
		}
		else if(FApp.HUD.PageBlade.CurrentModule == FMeta.TeachingModuleNames.SecondStoreAnnounce1)
		{
		AddTeachDialogueNonModal(FPageBlade.cTeachAvatar,
								 FLoc.GetString("FTUE.Headmaster"),
								 FLoc.GetString("Store.FTUESecondBuyChest.Teach004.Dialogue"),
								 null,
								 null,
								 InnerDock.Left);
		}

		// Click open pack
		AddTeachClick(mOpenPackButton, mOpenPackButton.Collider);

		return true;
	}

	/// <summary>
	/// ConsumeTeachResource reports whether the first duel-chest hint was already displayed; if so
	/// the extra tease sentence is left off the dialogue pointing at the play deck's duel chest
	/// button.
	/// </summary>
	private bool SetupDuelChestAnnounceFlow()
	{
		if (FApp.HUD == null|| FApp.HUD.PageBlade == null)
		{
			return false;
		}

		// Don't show rewards details after refreshing the App
		bool hintDisplayed = FPageShell.ConsumeTeachResource<bool>("DuelChest.Teach000Displayed");
		string optionalTease = hintDisplayed ? string.Empty : FLoc.GetString("FlowProgress.DuelChest.Teach000.Details") + " ";
		
		// Dialog
		AddTeachDialogueNonModal(FPageBlade.cTeachAvatar,
								 FLoc.GetString("FTUE.Headmaster"),
								 optionalTease + FLoc.GetString("FlowProgress.DuelChest.Teach001.Details"),
								 null,
								 mPlayDeck.DuelChestButton,
								 InnerDock.TopLeft);

		AddTeachClick(mPlayDeck.DuelChestButton, mPlayDeck.DuelChestButton.Collider);
		AddTeachDialogueClose();
		
		// Wait until any feature unlock pages are dismissed
		AddTeachMethodCall(delegate()
		{
			// Assume the feature unlock page is on screen
			FPageOkDialog dialog = FApp.HUD.TopPage as FPageOkDialog;
			// If the top page is an OK dialog, either of its buttons advances the teaching, and a
			// -1 delay is queued so the teaching waits for that press; otherwise no wait is added.
			if(dialog!=null)
			{
				dialog.Button0Press += delegate()
				{
					NextTeachStep();
				};
				dialog.Button1Press += delegate()
				{
					NextTeachStep();
				};
				AddTeachDelay(-1, false);
			}
		});

		return true;
	}
}
