/*
 * Builds and drives a four-mode social page: friends, guild, guild chat and global chat. The
 * constructor creates every widget once and hooks the guild and social managers. Switching modes
 * runs OnSetMode, which calls LayoutContent. LayoutContent sizes the content background and
 * attaches exactly one of the friends, chat or guild nodes. It then picks a sub-layout from
 * feature availability, Facebook and friend state, or the guild manager's state. While the page is
 * on stage, HandleUpdate runs each frame to keep the friendly-game button in step with the guild
 * manager, and further guild and chat events refresh lists and tab counts. Sizes computed in
 * LayoutContent and the list layouts are stored in fields that later fills rely on.
 * RefreshGuildList therefore does nothing until LayoutGuildList has sized the guild list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.Linq;
using TangoMeta;
using TangoSim;

using NetworkProtocols;


public class FPageSocial : FPageTabbed
{
	protected FSlicedSprite mContentsBackground;
	/// <summary>
	/// Mode indices stay -1 until AddTabs assigns them, so comparisons against mMode only match
	/// after the tabs exist.
	/// </summary>
	protected int mModeFriends = -1;
	protected int mModeGlobalChat = -1;
	protected int mModeGuildChat = -1;	
	protected int mModeGuild = -1;
	protected int mModeLeaderboard = -1;
	protected FUIButton mLeaderboardButton;

	protected FNode mNodeFriends;
	protected FNode mNodeMakeFriends;
	protected FSprite mMakeFriendsSprite;
	protected FLabel mMakeFriendsTitle;
	protected FLabel mMakeFriendsDetails;
	protected FUIButton mFacebookHintButton;

	protected FNode mNodeMyFriends;
    protected FLabel mFriendsTitle;
	protected FNode mFriendsManagementNode;
	protected FSlicedSprite mFriendsManagementBackground;
    protected FSprite mFacebookInviteButtonFacebookIcon;
    protected FUIButton mFacebookInviteButton;
	protected FLabel mFacebookInviteDetailsLabel;
    protected FUIButton mFriendRewardsButton;
    protected FSprite mNewSocialRewardHintBackground;
    protected FLabel mNewSocialRewardHintText;
    protected FSprite mConnectButtonFacebookIcon;
    protected FUIButton mConnectFacebookButton;
	protected FUIButton mAddFriendsButton;
	protected FPageTabbedTab mFriendsTab;
	
	protected FNode mFriendsListNode;
	protected FUIScrollListGrid mFriendsListGrid;
	protected FSlicedSprite mFriendsGridBackground;
	protected FUIButton mFriendlyGameButton;
	/// <summary>
	/// Tracks which label the friendly-game button shows: host when true, cancel when false. It
	/// starts true because the button is created with the host text key.
	/// </summary>
	protected bool mFriendlyGameButtonHostMode = true;
	protected FPageHostingFriendlyGame mHostingFriendlyGameDialog;

	protected FNode mNodeChat;
	protected FLabel mChatFeatureLockedLabel = null;
	protected FPanelChat mChatPanel;
	protected FLabel mChatExplanation = null;
	protected FPageTabbedTab mGuildInfoTab;
	protected FPageTabbedTab mGlobalChatTab;
	protected FPageTabbedTab mGuildChatTab;

	protected FNode mNodeGuild;
	protected FLabel mGuildFeatureLockedLabel = null;

	protected FNode mGuildNodeDetails;
	protected FLabel mGuildDetailsTitle = null;
	protected FLabel mGuildDetails = null;

	protected FNode mGuildListNode;
	protected FSprite mGuildListSprite;
	protected FLabel mGuildListTitle;
	protected FUIScrollListGrid mGuildsList;
	protected FUIButton mBackButton;
	/// <summary>
	/// Last guild list received from a recommended-guilds or find-guilds response.
	/// GuildStateChangedEvent sets it to null, and RefreshGuildList skips it while it is null.
	/// </summary>
	protected List<GuildLeaderboardInfoForNetwork> mGuildListGuilds;

	protected FNode mMyGuildNode;
	protected FSprite mMyGuildBackground;
	protected FLabel mMyGuildTitle;
	protected FUIScrollListGrid mRosterList;
	protected FUIButton mSettingsButton;

	protected FNode mNodeJoinAGuild;
	protected FSprite mJoinAGuildSprite;
	protected FLabel mJoinAGuildTitle;
	protected FLabel mJoinAGuildDetails;
	protected FUIButton mSearchButton;
	protected FUIButton mCreateButton;
	protected FUIButton mRecommendedGuildsButton;

	private readonly Vector2 cDefaultButtonSize = new Vector2(280.0f, 96.0f);

	private readonly Vector2 cFacebookButtonSize = new Vector2(280.0f, 140.0f);
	private readonly Vector2 cFacebookIconSize = new Vector2(48.0f, 96.0f);

	/// <summary>
	/// Set by LayoutContent on every layout, and read by LayoutFriends, LayoutChat and
	/// LayoutMyGuild to derive their sizes, so those must run after it.
	/// </summary>
	protected Vector2 mContentsBackgroundSize = Vector2.zero;

	protected Vector2 mFriendsManagementNodeSize = Vector2.zero;
	protected Vector2 mFriendsListItemSize = Vector2.zero;

	/// <summary>
	/// Row size for guild entries, derived in LayoutGuildList from the guild node's extents.
	/// </summary>
	protected Vector2 mGuildListItemSize = Vector2.zero;

	protected FUIButton mLeaderboardHintButton;

	/// <summary>
	/// Builds every widget up front. Most group nodes are left unparented here and are attached or
	/// detached later by the layout methods, depending on mode and state.
	/// </summary>
	public FPageSocial() : base( "Social", false )
	{
		// create the content background
		mContentsBackground = new FSlicedSprite( base.Name + ".Background", "DialogBackground004.png", -1.0f );
		// Every mode's node hangs under this background, so hiding a mode only means unparenting
		// its node from here.
		mContentsBackground.SetParent( this.mContents );	

		// the nodes
		// my friends node
		mNodeFriends = new FNode( base.Name + ".NodeFriends" );
		mNodeFriends.SetParent( mContentsBackground );
		mNodeFriends.ExpandToFill( mContentsBackground, 0.0f, 0.0f );

		mNodeMyFriends = new FNode( base.Name + ".NodeMyFriends" );
		// Sized to fill the friends node but not parented yet. LayoutFriends attaches it, and
		// LayoutFacebookPrecursor swaps it out for the make-friends node.
		mNodeMyFriends.ExpandToFill( mNodeFriends, 0.0f, 0.0f );

        mFriendsTitle = new FLabel( base.Name + ".FriendsTitle", "DefaultStyle", string.Empty, 72, false, false, false );
		mFriendsTitle.Color = FColorNames.Get( "UITitle" );
        mFriendsTitle.Text = FLoc.GetString("Friends.Title");
		
		mFriendsManagementNode = new FNode( base.Name + ".FriendsManagementNode" );

		mFriendsManagementBackground = new FSlicedSprite( "DialogBackground004.png", -1.0f );

        mConnectFacebookButton = FUI.Buttons.AllocateStandardButton2("Friends.ConnectFacebookButton", HandleConnectFacebookButton);
        // Text area is the button size minus 64 by 32, shifted 32 right, which leaves room on the
        // left for the Facebook icon docked there later.
        mConnectFacebookButton.SetTextExtents(new Vector2(cFacebookButtonSize.x - 64.0f, cFacebookButtonSize.y - 32.0f), new Vector2(32.0f, 0.0f));

        mConnectButtonFacebookIcon = new FSprite(base.Name + ".FacebookButtonIcon", "FacebookButtonIcon.png");
        mConnectButtonFacebookIcon.SetParent(mConnectFacebookButton);

		mAddFriendsButton = FUI.Buttons.AllocateStandardButton2("Friends.AddFriendsButton", HandleAddFriendsButton);

		mFacebookInviteDetailsLabel = new FLabel(base.Name + ".FacebookInviteDetailsLabel", "DefaultStyle", FLoc.GetString("Friends.FacebookInvite.Detail"), 36, false, true, false);
        mFacebookInviteDetailsLabel.Color = FColorNames.Get("UIBody");
        mFacebookInviteDetailsLabel.SetParent(mNodeMyFriends);

        mFacebookInviteButton = FUI.Buttons.AllocateStandardButton2("Friends.FacebookInviteButton", HandleFacebookAppInviteButton);
        mFacebookInviteButton.SetTextExtents(new Vector2(cDefaultButtonSize.x - 64.0f, cDefaultButtonSize.y - 32.0f), new Vector2(16.0f, 0.0f));
        mFacebookInviteButton.SetParent(mNodeMyFriends);

        mFacebookInviteButtonFacebookIcon = new FSprite(base.Name + ".FacebookButtonIcon", "FacebookButtonIcon.png");
        mFacebookInviteButtonFacebookIcon.SetParent(mFacebookInviteButton);

        mFriendRewardsButton = FUI.Buttons.AllocateStandardButton2("Friends.FriendRewardsButton", HandleSocialRewardsClaimButton);
		mFriendRewardsButton.SetParent(mNodeMyFriends);
		// Hidden and disabled until OnPlayerSocialRewardAvailable reports at least one reward.
		mFriendRewardsButton.Visible = false;
		mFriendRewardsButton.Enable(false);

        // Allocates a count badge whose text UpdateSocialRewardCounts sets to the number of
        // pending rewards. Its background rides on the rewards button.
        FApp.HUD.AllocateNewCount(Name+".FriendRewardsButton.New", out mNewSocialRewardHintText, out mNewSocialRewardHintBackground);
        mNewSocialRewardHintBackground.SetParent(mFriendRewardsButton);

		mFriendsListNode = new FNode( base.Name + ".FriendsListNode" );
		mFriendsListNode.ExpandToFill( mNodeFriends, 0.0f, 0.0f );
		mFriendsGridBackground = new FSlicedSprite( "DialogBackground004.png", -1.0f );

		mFriendsListGrid = new FUIScrollListGrid( base.Name + ".FriendsList", FUIScrollListGrid.Orientations.Vertical, true );

		// my make friends node
		mNodeMakeFriends = new FNode( base.Name + ".NodeMakeFriends" );
		mNodeMakeFriends.ExpandToFill( mNodeFriends, 0.0f, 0.0f );

		mMakeFriendsSprite = new FSprite( base.Name + ".MakeFriendsSprite", "PregameTeamFaction000.png" );
		mMakeFriendsSprite.SetParent( mNodeMakeFriends );

		mMakeFriendsTitle = new FLabel( base.Name + ".MakeFriendsTitle", "DefaultStyle", string.Empty, 72, false, false, false );
		mMakeFriendsTitle.Color = FUI.Colors.UITitle;
		mMakeFriendsTitle.SetParent( mNodeMakeFriends );

		mMakeFriendsDetails = new FLabel( base.Name + ".MakeFriendsDetails", "DefaultStyle", string.Empty, 36, false, true, false );
		mMakeFriendsDetails.Color = FUI.Colors.UIBody;
		mMakeFriendsDetails.SetParent( mNodeMakeFriends );

		mFacebookHintButton = new FUIButton( "FriendsHint" );
        mFacebookHintButton.SetBackground("SpindleButtonHint.png");
        mFacebookHintButton.AddHandleRelease(HandleFriendsHintButton);
		mFacebookHintButton.SetParent(mNodeMakeFriends);

		// chat node
		mNodeChat = new FNode( base.Name + ".NodeChat" );
		mNodeChat.SetParent( mContentsBackground );
		mNodeChat.ExpandToFill( mContentsBackground, 0.0f, 0.0f );

		mChatFeatureLockedLabel = new FLabel( base.Name + ".ChatFeatureLockedLabel", "DefaultStyle", FLoc.GetString( "DeckBuilder.FeatureUnavailable" ), 48, true, true, false );
		mChatFeatureLockedLabel.Color = FColorNames.Get( "UIBody" );
		mChatFeatureLockedLabel.SetParent( mNodeChat);
		mChatFeatureLockedLabel.ExpandToFill( mNodeChat, 0.0f, 0.0f );

		mChatPanel = new FPanelChat( base.Name + ".ChatPanel");
		// Any change of chat channel re-evaluates the unread counts on the chat tabs.
		mChatPanel.AddChannelChangeAction(HandleChatChannelChange);

		mChatExplanation = new FLabel( base.Name + ".ChatExplanation", "DefaultStyleLight", string.Empty, 36, true, true, false);
		mChatExplanation.Color = Color.gray;

		// guild node
		mNodeGuild = new FNode( base.Name + ".NodeGuild" );
		mNodeGuild.SetParent (mContentsBackground);
		mNodeGuild.ExpandToFill( mContentsBackground, 0.0f, 0.0f );

		mGuildFeatureLockedLabel = new FLabel( base.Name + ".GuildFeatureLockedLabel", "DefaultStyleStroke", string.Empty, 48, true, true, false );
		mGuildFeatureLockedLabel.Color = FColorNames.Get( "UIEmphasis" );

		// Recommneded guilds node - no guild node
		mGuildListNode = new FNode( base.Name + ".RecommendedGuildsNode" );
		mGuildListNode.ExpandToFill( mNodeGuild, 0.0f, 0.0f );
		mGuildListSprite = new FSprite( base.Name + ".GuildListSprite", "LeaderboardBaldricBG.png" );
		mGuildListSprite.SetParent( mGuildListNode );

		mGuildListTitle = new FLabel( base.Name + ".GuildListLabel", "DefaultStyle", string.Empty, 72, false, false, false );
		mGuildListTitle.Color = FUI.Colors.UITitle;

		mGuildsList = new FUIScrollListGrid( base.Name + ".GuildsList", FUIScrollListGrid.Orientations.Vertical, true );

		mNodeJoinAGuild = new FNode( base.Name + ".NodeJoinAGuild" );
		mNodeJoinAGuild.ExpandToFill( mNodeGuild, 0.0f, 0.0f );

		mJoinAGuildTitle = new FLabel( base.Name + ".JoinAGuildTitle", "DefaultStyle", string.Empty, 72, false, false, false );
		mJoinAGuildTitle.Color = FUI.Colors.UITitle;

		mJoinAGuildDetails = new FLabel( base.Name + ".JoinAGuildDetails", "DefaultStyle", string.Empty, 36, false, false, false );
		mJoinAGuildDetails.Color = FUI.Colors.UIBody;

		mJoinAGuildSprite = new FSprite( base.Name + ".JoinAGuildSprite", "GuildIntroBG.png" );
		mJoinAGuildSprite.SetParent( mNodeJoinAGuild );

		mSearchButton = FUI.Buttons.AllocateStandardButton2( "Guild.ButtonSearch", HandleButtonSearch);

		mRecommendedGuildsButton = FUI.Buttons.AllocateStandardButton2("Guild.ButtonRecommended", HandleButtonRecommendedGuilds);

		mLeaderboardButton = new FUIButton( "LeaderboardButton" );
        mLeaderboardButton.SetBackground("ButtonRanking.png");
		mLeaderboardButton.AddHandleRelease(HandleLeaderboardButton);

		mBackButton = new FUIButton( "BackButton" );
        mBackButton.SetBackground("ButtonBack.png");
		mBackButton.AddHandleRelease( HandleBackButton );

		// create guild button in the join a guild node
		mCreateButton = FUI.Buttons.AllocateStandardButton2( "Guild.ButtonCreate", HandleButtonCreate );
		// The create button gets the green spindle background in place of the standard one.
		mCreateButton.SetBackground( "SpindleButtonGreen.png" );


		// My guild node
		mMyGuildNode = new FNode( base.Name + ".MyGuildNode" );
		mMyGuildNode.ExpandToFill( mNodeGuild, 0.0f, 0.0f );

		mMyGuildTitle = new FLabel( base.Name + ".MyGuildTitle", "DefaultStyle", string.Empty, 72, false, false, false );
		mMyGuildTitle.Color = FUI.Colors.UITitle;
		mMyGuildTitle.SetParent( mMyGuildNode );

		mMyGuildBackground = new FSprite( base.Name + ".MyGuildBackground", "BlackSquare.png" );
		mMyGuildBackground.SetParent( mMyGuildNode );

		mRosterList = new FUIScrollListGrid( base.Name + ".RosterList", FUIScrollListGrid.Orientations.Vertical, true );
		mRosterList.SetParent( mMyGuildNode );

		mFriendlyGameButton = FUI.Buttons.AllocateStandardButton2( "Guild.RequestHostFriendlyGame", HandleButtonFriendlyGame );
		mFriendlyGameButton.SetBackground( "SpindleButtonGreen.png" );
		// Keeps the flag in step with the host text the button was allocated with, so
		// SetFriendlyGameButtonMode only retitles on a real change.
		mFriendlyGameButtonHostMode = true;

		// settings button
		mSettingsButton = FUI.Buttons.AllocateStandardButton2( "Guild.ButtonSettings", HandleButtonSettings );


		// Guild details pulled from roster node
		mGuildNodeDetails = new FNode( base.Name + ".CenterNodeDetails" );

		mGuildDetailsTitle = new FLabel( base.Name + ".CenterNodeDetails.Title", "DefaultStyle", "Title", 48, false, false, false );
		mGuildDetailsTitle.SetParent( mGuildNodeDetails );
		mGuildDetailsTitle.Color = FColorNames.Get( "SpindleText" );

		mGuildDetails = new FLabel( base.Name + ".CenterNodeDetails.Details", "DefaultStyleLight", "Details go here.", 36, false, false, false );
		mGuildDetails.SetParent( mGuildNodeDetails );
		mGuildDetails.Color = FColorNames.Get( "White" );
		mGuildDetails.Wrap = true;

		// The hosting dialog gets DoCancelHostingFriendlyGame as its cancel action, so cancelling
		// from the dialog and from the button share one path.
		mHostingFriendlyGameDialog = new FPageHostingFriendlyGame("HostingFriendlyGameDialog",DoCancelHostingFriendlyGame);

        // Unlike the subscriptions in HandleAddedToStage, these are made once at construction and
        // are not paired with removals in HandleRemovedFromStage.
        FApp.GuildManager.AddOnResponseApplyToGuild(HandleAttemptToJoinGuild);
        FApp.GuildManager.AddOnFriendlyGamesUpdated(FriendlyGamesUpdated);
        FApp.GuildManager.AddOnGuildPresenceChanged(PresenceChanged);
        FApp.GuildManager.AddOnDonationsReceived(DonationReceived);
        FApp.GuildManager.AddOnDonationsUpdated(DonationUpdated);
		// Details, roster and application changes all route to GuildDetailsChanged, which rebuilds
		// whichever guild sub-view matches the current state.
		FApp.GuildManager.AddGuildDetailsChangedEvent(GuildDetailsChanged);
		FApp.GuildManager.AddGuildRosterChangedEvent(GuildDetailsChanged);
		FApp.GuildManager.AddGuildApplicationsChangedEvent(GuildDetailsChanged);

        FApp.GuildManager.AddFoundGuildsEvent(FoundGuildEvent);

        FApp.SocialManager.AddOnFriendsChanged(HandleFriendsChanged);
		FApp.SocialManager.AddOnSocialRewardsChanged(OnPlayerSocialRewardAvailable);
			
	}

	/// <summary>
	/// A null text leaves the current explanation in place. An empty string still replaces it.
	/// </summary>
	public void SetChatExplanation(string explanationText)
	{
		if (explanationText != null)
		{
			mChatExplanation.Text = explanationText;
		}
	}

	/// <summary>
	/// HandleUpdate calls this every frame. The text is only rewritten when the requested mode
	/// differs from the stored one, so a steady state costs no text updates.
	/// </summary>
	public void SetFriendlyGameButtonMode(bool setToHostMode, bool buttonEnabled, bool buttonVisible)
	{
		if (setToHostMode && !mFriendlyGameButtonHostMode)
		{
			mFriendlyGameButtonHostMode = setToHostMode;
			mFriendlyGameButton.SetText(FLoc.GetString("Guild.RequestHostFriendlyGame")); // To Host
		}
		else if (!setToHostMode && mFriendlyGameButtonHostMode)
		{
			mFriendlyGameButtonHostMode = setToHostMode;
			mFriendlyGameButton.SetText(FLoc.GetString("Guild.RequestCancelFriendlyGame")); // To Cancel
		}

		// An invisible button is always disabled, whatever enable state the caller asked for.
		if (!buttonVisible)
		{
			buttonEnabled = false;
		}

		mFriendlyGameButton.Enable(buttonEnabled);
		mFriendlyGameButton.Visible = buttonVisible;
	}

	#region FPageTabbed Overrides

	/// <summary>
	/// Registers the four modes in the order friends, guild, guild chat, global chat, and makes
	/// friends the default mode. Each tab button is tied to its mode index and handler.
	/// </summary>
	protected override void AddTabs()
	{
		mModeFriends = AddMode( "Friends" );
		mModeGuild = AddMode( "Guild" );
		mModeGuildChat = AddMode( "GuildChat" );
		mModeGlobalChat = AddMode( "GlobalChat" );

		mDefaultMode = mModeFriends;
			
		mFriendsTab = AllocateTabButton( "Social.ButtonFriends", mModeFriends, HandleButtonFriends );
		mButtonTabs.Add( mFriendsTab );
			
		mGuildInfoTab = AllocateTabButton( "Social.ButtonJoinAGuild", mModeGuild, HandleButtonGuild );
        SetGuildInfoTabText();
		mButtonTabs.Add( mGuildInfoTab );

		// Canno't start guild chat until the user has a guild.
		mGuildChatTab = AllocateTabButton( "Social.ButtonGuildChat", mModeGuildChat, HandleButtonGuildChat);
		mButtonTabs.Add( mGuildChatTab );

		mGlobalChatTab = AllocateTabButton( "Social.ButtonGlobalChat", mModeGlobalChat, HandleButtonGlobalChat );
		mButtonTabs.Add( mGlobalChatTab );

		// Guild chat is selectable only while the guild manager reports a guild. LayoutGuildNode
		// re-applies this rule each time the guild node is laid out.
		mGuildChatTab.SetEnabled(FApp.GuildManager.CurrentState == GuildManagerState.HasGuild);


		// Must come after all tab buttons are added to mButtonTabs, since it finishes the tab row
		// from that list.
		FinishAddTabs( null, 256.0f, 96.0f );
	}

    /// <summary>
    /// Reads the guild manager's state. No guild or an uninitialized manager gives the join-a-guild
    /// label, and having a guild gives the plain guild label.
    /// </summary>
    private void SetGuildInfoTabText()
    {
        string locText = string.Empty;

        if (FApp.GuildManager.CurrentState == GuildManagerState.NoGuild || FApp.GuildManager.CurrentState == GuildManagerState.Uninitialized)
        {
            locText = "Social.ButtonJoinAGuild";
        }
        else if (FApp.GuildManager.CurrentState == GuildManagerState.HasGuild)
        {
            locText = "Social.ButtonGuild";
        }

        mGuildInfoTab.SetText(locText);
    }

	/// <summary>
	/// New player meta state drops the chat panel's cached history before the base class handles
	/// the update.
	/// </summary>
	protected override void OnPlayerMetaStateReceived()
	{
		if (mChatPanel != null)
		{
			mChatPanel.ClearHistory();
		}

		base.OnPlayerMetaStateReceived();
	}

	/// <summary>
	/// The background is 64 narrower and 200 shorter than the contents, docked 32 below the top.
	/// For 1920 by 1080 contents that gives 1856 by 880, which the sub-layouts then subdivide. One
	/// top-level node is attached per mode.
	/// </summary>
	protected override void LayoutContent()
	{
		mContentsBackgroundSize = new Vector2(mContentsSize.x - 64, mContentsSize.y - 200);
		mContentsBackground.DockInside(mContents, InnerDock.North, mContentsBackgroundSize, 0.0f, -32.0f);

		if (mMode == mModeFriends)
		{
			mNodeFriends.SetParent(mContentsBackground);

			mNodeGuild.Unparent();
			mNodeChat.Unparent();

			LayoutFriendContent();
		}
		else if (mMode == mModeGlobalChat || mMode == mModeGuildChat)
		{
			mNodeFriends.Unparent();
			mNodeGuild.Unparent();
			mNodeChat.SetParent(mContentsBackground);

			// remove the friendly game button from the guild node while in chat mode.
			mFriendlyGameButton.Unparent();

			// Feature lock takes precedence over the guild manager's state. An uninitialized
			// manager shows a waiting text instead of the panel.
			if (!FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.ChatEnabled))
			{
				LayoutChatLocked();
			}
			else if (FApp.GuildManager.CurrentState == GuildManagerState.Uninitialized)
			{
				LayoutChatUninitialized();
			}
			else
			{
				LayoutChat();
			}
		}
		else if (mMode == mModeGuild)
		{
			mNodeFriends.Unparent();
			mNodeGuild.SetParent(mContentsBackground);
			mNodeChat.Unparent();

			if (!FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.GuildsEnabled))
			{
				LayoutGuildsLocked();
			}
			else
			{
				LayoutGuildNode();
			}
		}
	}

	/// <summary>
	/// The friend list shows while Facebook is logged in or there are friends or requests to list (GetFriends
	/// keeps the friends made in the game when logged out); otherwise the Facebook and add-friend offer.
	/// </summary>
	private void LayoutFriendContent()
	{
		if (FApp.SocialManager.IsFacebookLoggedIn || FApp.SocialManager.HasFriends || FApp.SocialManager.HasFriendRequests)
		{
			LayoutFriends();
		}
		else
		{
			LayoutFacebookPrecursor();
		}
	}

	/// <summary>
	/// Swaps the friend list out for the offer view, then docks the portrait sprite on the left and
	/// the title, details and buttons to its right.
	/// </summary>
	public void LayoutFacebookPrecursor() 
	{
		mNodeMyFriends.Unparent();
		mNodeMakeFriends.SetParent(mNodeFriends);
		mMakeFriendsSprite.DockInside(mNodeMakeFriends, InnerDock.West, new Vector2(500.0f, 700.0f), new Vector2(13.0f, 0.0f));

		mMakeFriendsTitle.Text = FLoc.GetString("Social.MakeFriends.Title");
		mMakeFriendsTitle.DockInside(mNodeMakeFriends, InnerDock.North, new Vector2(500.0f, 100.0f), new Vector2(300.0f, -50.0f));

		mMakeFriendsDetails.Text = FLoc.GetString("Social.MakeFriends.Details");
		mMakeFriendsDetails.DockOutside(mMakeFriendsTitle, OuterDock.South, new Vector2(800.0f, 500.0f), new Vector2(0.0f, 72.0f));
		mMakeFriendsDetails.JustificationX = FNode.Sides.West;
		mMakeFriendsDetails.Wrap = true;

		// The connect button is only attached when Facebook is not logged in. If a Facebook ID
		// already exists the button asks to log in again; otherwise it asks to connect.
		if (!FApp.SocialManager.IsFacebookLoggedIn)
		{
            mConnectFacebookButton.SetParent(mNodeMakeFriends);
            mConnectFacebookButton.DockInside(mNodeMakeFriends, InnerDock.South, cFacebookButtonSize, new Vector2(288.0f, 80.0f));

            mConnectButtonFacebookIcon.DockInside(mConnectFacebookButton, InnerDock.West, cFacebookIconSize, 25.0f, 0.0f);

            if (FApp.SocialManager.HasFacebookID)
            {
                mConnectFacebookButton.SetText(FLoc.GetString("Friends.LoginFacebookButton"));
            }
            else
            {
                mConnectFacebookButton.SetText(FLoc.GetString("Friends.ConnectFacebookButton"));
            }
		}

		mFacebookHintButton.DockInside(mNodeMakeFriends, InnerDock.NorthEast, FUI.Buttons.BackButtonSize, new Vector2(-FUI.Buttons.BackButtonOffset.x, FUI.Buttons.BackButtonOffset.y));

		mAddFriendsButton.SetParent(mNodeMakeFriends);
		// Mirrors the connect button: both sit 80 above the bottom, one 288 right of center and
		// this one 288 left.
		mAddFriendsButton.DockInside(mNodeMakeFriends, InnerDock.South, cDefaultButtonSize, new Vector2(-288.0f, 80.0f));

		ShowTabs( true );
	}
		
	/// <summary>
	/// Derives nested sizes from the background. With an 1856 by 880 background: group 1760 by 600
	/// (96 and 160+120 removed), grid 1696 by 568, and friend rows 1648 wide by 90 tall.
	/// </summary>
	private void LayoutFriends() 
	{
		mNodeMakeFriends.Unparent();
		mNodeMyFriends.SetParent(mNodeFriends);

		mFriendsManagementNodeSize = new Vector2(1600.0f, 120.0f);

		Vector2 groupSize = new Vector2(mContentsBackgroundSize.x - 64 - 32, mContentsBackgroundSize.y - 160.0f - mFriendsManagementNodeSize.y);
		Vector2 gridSize = new Vector2(groupSize.x - 32.0f - 32.0f, groupSize.y - 32.0f);
		Vector2 indicatorPos = new Vector2(32.0f, gridSize.y);
        Vector2 friendListSize = new Vector2(gridSize.x - 16.0f - 32.0f, 90.0f);
		Vector2 friendListIndicatorSize = new Vector2(mContentsBackgroundSize.x, 96.0f);

        mFriendsTitle.SetParent(mNodeMyFriends);
		mFriendsTitle.DockInside(mNodeMyFriends, InnerDock.North, friendListIndicatorSize, 0.0f, -20.0f);
		
		mFriendsManagementNode.SetParent(mNodeMyFriends);
		mFriendsManagementNode.DockInside(mNodeMyFriends, InnerDock.South, mFriendsManagementNodeSize, 0.0f, 60.0f);

        mFacebookInviteButton.DockInside(mFriendsManagementNode, InnerDock.East, cDefaultButtonSize, -32.0f, 0.0f);
        mFacebookInviteButtonFacebookIcon.DockInside(mFacebookInviteButton, InnerDock.West, new Vector2(32.0f, 64.0f), 25.0f, 0.0f);
		mFacebookInviteDetailsLabel.DockOutside(mFacebookInviteButton, OuterDock.West, new Vector2(600.0f, 50.0f), 64.0f, 0.0f);
        // The rewards button docks at the same spot west of the invite button as the details
        // label. OnPlayerSocialRewardAvailable shows only one of the two at a time.
        mFriendRewardsButton.DockOutside(mFacebookInviteButton, OuterDock.West, cDefaultButtonSize, -32.0f, 0.0f);
        mNewSocialRewardHintBackground.DockInside(mFriendRewardsButton, InnerDock.NorthEast, new Vector2(48.0f, 48.0f), 6.0f, 4.0f);
		mAddFriendsButton.SetParent(mFriendsManagementNode);
		mAddFriendsButton.DockInside(mFriendsManagementNode, InnerDock.West, cDefaultButtonSize, 32.0f, 0.0f);
		
		mFriendsListNode.SetParent( mNodeMyFriends );
		mFriendsListGrid.SetParent(mNodeMyFriends);
		// Sizes must be set before items are added and laid out in FillWithFriendData.
		mFriendsListGrid.UpdateSizes( gridSize, friendListSize, indicatorPos );
		mFriendsListGrid.ItemMargin = new Vector2( 0.0f, 4.0f );
		mFriendsListGrid.DockInside(mNodeMyFriends, InnerDock.North, gridSize, 0.0f, -120.0f );
		
		FillWithFriendData();

		ShowTabs( true );
	}

	/// <summary>
	/// Rebuilds the grid from scratch. Pending friend requests come first, then friends plus the
	/// player's own entry, ranked together.
	/// </summary>
	private void FillWithFriendData()
	{
		mFriendsListGrid.RemoveItems( true );

		List<FriendRequestItem> friendRequestItems = FApp.SocialManager.GetFriendRequests();
		// Each row is laid out before its data is set, and the same order is used for every list
		// item on this page.
		for (int i = 0; i < friendRequestItems.Count(); i++)
		{
			FFriendsFriendRequestItem friendItem = new FFriendsFriendRequestItem("Friends.FriendRequest");
			friendItem.Layout();
			friendItem.SetData(friendRequestItems[i]);
			mFriendsListGrid.AddItem(friendItem);
		}

		List<FriendItem> friendItems = FApp.SocialManager.GetFriends().ToList();

		// Without player meta the player's own entry is left out, and only real friends are
		// ranked.
		if (FApp.PlayerMeta != null)
		{
			var playerMeta = FApp.PlayerMeta;
			FriendItem myFriendItem = new FriendItem
			{
				AccountSUID = FApp.MetaConnection.GetAccountId(),
				PlayerName = playerMeta.UserFriendlyName,
				Level = playerMeta.PlayerLevel,
				RankedScore = playerMeta.RankedScore,
				AvatarDBID = playerMeta.GetCurrentAvatarDBID(),
				Presence = ePlayerPresence.PlayerPresence_Online
			};

			if(FApp.GuildManager.CurrentState == GuildManagerState.HasGuild)
			{
				myFriendItem.GuildName = FApp.GuildManager.Details.Name;
				myFriendItem.GuildTag = FApp.GuildManager.Details.Tag;
			}

			friendItems.Add( myFriendItem );
		}

		// Ranking is ranked score descending, then level descending, then name ascending. For
		// example, two players on 1500 are ordered level 12 before level 10, and equal levels fall
		// back to alphabetical order.
		List<FriendItem> sortedFriends = friendItems.OrderByDescending(x => x.RankedScore).ThenByDescending(x => x.Level).ThenBy(x => x.PlayerName).ToList();

		for (int i = 0; i < sortedFriends.Count; i++)
		{
			FFriendsFriendItem friendItem = new FFriendsFriendItem("Friends.Friend");

			SocialPlayerData socialData = null;
			// The player's own entry is matched by account id and takes its social data from the
			// player's own record. Every other entry is looked up by Facebook ID.
			if (sortedFriends[i].AccountSUID == FApp.MetaConnection.GetAccountId())
			{
				socialData = FApp.SocialManager.GetMySocialPlayerData();
			}
			else
			{
				socialData = FApp.SocialManager.GetFacebookDataFor(sortedFriends[i].FacebookID);
			}


			// Rank counts only the sorted friends, so friend requests listed above do not shift
			// the numbers. The top friend is rank 1.
			int currentRank = i + 1;
			friendItem.Layout();
			friendItem.SetData(currentRank, sortedFriends[i], socialData);			
			mFriendsListGrid.AddItem( friendItem );
		}
	
		mFriendsListGrid.LayoutListContents(true, false);
		mFriendsListGrid.ScrollToTop();
	}

    /// <summary>
    /// Shown while a Facebook login is in progress. It reuses the make-friends node with waiting
    /// texts and removes the connect button so it cannot be pressed twice.
    /// </summary>
    internal void LayoutConnectingToFacebook() 
	{
		mNodeMyFriends.Unparent();
		mNodeMakeFriends.SetParent(mNodeFriends);

		mMakeFriendsTitle.Text = FLoc.GetString("Friends.ConnectFacebook.Wait.Title");		
		mMakeFriendsDetails.Text = FLoc.GetString("Friends.ConnectFacebook.Wait.Body");

        mConnectFacebookButton.Unparent();

		mFacebookHintButton.DockInside(mNodeMakeFriends, InnerDock.NorthEast, FUI.Buttons.BackButtonSize, new Vector2(-FUI.Buttons.BackButtonOffset.x, FUI.Buttons.BackButtonOffset.y));

		ShowTabs(true);
	}


    /// <summary>
    /// Appends rows without clearing, so callers must empty the roster first, as LayoutMyGuild
    /// does. Applications are listed before members, and members are sorted by rank and then by
    /// level, highest first.
    /// </summary>
    private void FillWithGuildMemberData()
    {
        if (FApp.GuildManager.MyGuildApplications != null)
        {
            for (int i = 0; i < FApp.GuildManager.MyGuildApplications.Count; i++)
            {
                FGuildMemberApplicationItem rosterItem = new FGuildMemberApplicationItem();
                rosterItem.Layout();
                rosterItem.SetData(FApp.GuildManager.MyGuildApplications[i]);
                mRosterList.AddItem(rosterItem);
            }
        }

        if (FApp.GuildManager.Roster != null && FApp.GuildManager.Roster.Count > 0)
        {
            IEnumerable<GuildMemberEntry> guildRoster = FApp.GuildManager.Roster.OrderByDescending(r => r.MemberRank).ThenByDescending(r => r.PlayerLevel);
            foreach (GuildMemberEntry r in guildRoster)
            {
                FGuildMemberItem rosterItem = new FGuildMemberItem("Guild.Member");
                rosterItem.Layout();
                rosterItem.SetData(r);
                mRosterList.AddItem(rosterItem);
            }
        }
    }
	#endregion

	#region Chat Page layout	
	/// <summary>
	/// Hides the chat panel and explanation and leaves the locked label showing. A negative
	/// required level leaves the label's current text unchanged. Tabs are hidden while locked.
	/// </summary>
	protected void LayoutChatLocked()
	{
		mChatPanel.Unparent();
		mChatExplanation.Unparent();

		int playerLevelRequired = FVisPlayerFeatureHelper.GetFeatureLockedLevel( PlayerFeatures.ChatEnabled );
		if (playerLevelRequired >= 0)
		{
			// A required level above the top player level means the feature is not reachable by
			// levelling, so the release text is shown instead of a level.
			if( playerLevelRequired > FMetaProtoPlayerLevelManager.MaxLevel )
			{
				mChatFeatureLockedLabel.Text = FLoc.Format( "PageBlade.FeatureLockedRelease" );
			}
			else
			{
				mChatFeatureLockedLabel.Text = FLoc.Format( "PageBlade.FeatureLockedUntilLevel", playerLevelRequired );
			}
		}
	
		ShowTabs(false);
	}

	protected void LayoutChat()
	{
		// The panel is 64 narrower and 72 shorter than the background. An 1856 by 880 background
		// gives a 1792 by 808 panel, with the explanation strip docked along the bottom.
		Vector2 chatPanelSize = new Vector2( mContentsBackgroundSize.x - 32 - 32, mContentsBackgroundSize.y - 72 );

		mChatExplanation.DockInside(mNodeChat, InnerDock.South, new Vector2(chatPanelSize.x, 128), 0, 0);
		mChatPanel.SetParent(mNodeChat);
		mChatPanel.Layout( chatPanelSize );
		mChatPanel.DockInside(mNodeChat, InnerDock.North, chatPanelSize, 0.0f, -32.0f);

		// move the friendly game request button into the chat panel
		if (mMode == mModeGuildChat)
		{
			mFriendlyGameButton.DockInside(mChatPanel, InnerDock.SouthEast, cDefaultButtonSize, -28, 10 );
			mFriendlyGameButton.SetParent(mChatPanel);
		}

		ShowTabs(true);
	}		

	/// <summary>
	/// Used while the guild manager is uninitialized. The locked label doubles as the waiting
	/// message.
	/// </summary>
	protected void LayoutChatUninitialized()
	{
		string explanationString = FLoc.GetString("Social.Initialize.Wait.Body");

		mChatPanel.Unparent();
		mChatExplanation.Unparent();
		mChatFeatureLockedLabel.Text = explanationString;

		ShowTabs(true);
	}

	protected void LayoutChatNoGuild()
	{
		string explanationString = FLoc.GetString("Social.Chat.MustBeInGuild");

		mChatPanel.Unparent();
		mChatExplanation.Unparent();
		mChatFeatureLockedLabel.Text = explanationString;

		ShowTabs(true);
	}
	#endregion

	#region Guild Page Layout

	/// <summary>
	/// Shows the locked label only when a required level is known, and removes it otherwise. The
	/// guild list, my-guild view and details panel are cleared either way, and the tabs are hidden.
	/// </summary>
	protected void LayoutGuildsLocked()
	{
		int playerLevelRequired = FVisPlayerFeatureHelper.GetFeatureLockedLevel( PlayerFeatures.GuildsEnabled );
		if (playerLevelRequired >= 0)
		{
			if( playerLevelRequired > FMetaProtoPlayerLevelManager.MaxLevel )
			{
				mGuildFeatureLockedLabel.Text = FLoc.Format( "PageBlade.FeatureLockedRelease" );
			}
			else
			{
				mGuildFeatureLockedLabel.Text = FLoc.Format( "PageBlade.FeatureLockedUntilLevel", playerLevelRequired );
			}

			mGuildFeatureLockedLabel.DockInside( mNodeGuild,
				InnerDock.Center,
				1024.0f,
				128,
				0.0f,
				0.0f );
			mGuildFeatureLockedLabel.SetParent( mNodeGuild );
		}
		else
		{
			mGuildFeatureLockedLabel.Unparent();
		}
		mGuildListNode.Unparent();
		mMyGuildNode.Unparent();
		TurnOffGuildDetails();

		ShowTabs(false);
	}

    /// <summary>
    /// Reuses the locked label, centered, as a waiting message, and keeps the tabs visible so the
    /// player can leave.
    /// </summary>
    protected void LayoutGuildsUninitialized()
    {
		string explanationString = FLoc.GetString("Social.Initialize.Wait.Body");

		mGuildFeatureLockedLabel.Text = explanationString;
		mGuildFeatureLockedLabel.DockInside(mNodeGuild,
			InnerDock.Center,
			1024.0f,
			128,
			0.0f,
			0.0f);

		mGuildFeatureLockedLabel.SetParent( mNodeGuild );
        mGuildListNode.Unparent();
        mMyGuildNode.Unparent();
        TurnOffGuildDetails();

        ShowTabs(true);
    }
	
	/// <summary>
	/// Builds the no-guild view: intro art on the left, title and details, a wide
	/// recommended-guilds button, and search and create buttons placed below it on either side.
	/// </summary>
	private void LayoutJoinAGuild()
	{
		mGuildFeatureLockedLabel.Unparent();
		mGuildListNode.Unparent();
		mMyGuildNode.Unparent();
		
		mNodeJoinAGuild.SetParent (mNodeGuild);

		mJoinAGuildSprite.DockInside( mNodeJoinAGuild, InnerDock.West, new Vector2( 700.0f, 730.0f ), new Vector2( 5.0f, 10.0f ) );		
		mJoinAGuildSprite.SetParent( mNodeJoinAGuild );

		mJoinAGuildTitle.Text = FLoc.GetString( "Social.JoinAGuild.Title" );
		mJoinAGuildTitle.DockInside( mMyGuildNode, InnerDock.North, new Vector2( 500.0f, 100.0f ), new Vector2( 300.0f, -50.0f ) );
		mJoinAGuildTitle.SetParent( mNodeJoinAGuild );

		mJoinAGuildDetails.Text = FLoc.GetString( "Social.JoinAGuild.Details" );
		mJoinAGuildDetails.DockOutside( mJoinAGuildTitle, OuterDock.South, new Vector2( 800.0f, 500.0f ), new Vector2( 0.0f, 75.0f ) );
		mJoinAGuildDetails.JustificationX = FNode.Sides.West;
		mJoinAGuildDetails.Wrap = true;
		mJoinAGuildDetails.SetParent( mNodeJoinAGuild );

		mRecommendedGuildsButton.SetParent( mNodeJoinAGuild );
		// Twice-plus the default width (280 × 2.15 = 602), so the search and create buttons below
		// fit under its two ends.
		mRecommendedGuildsButton.DockOutside(mJoinAGuildDetails, OuterDock.South, new Vector2(cDefaultButtonSize.x * 2.15f, cDefaultButtonSize.y), new Vector2(0.0f, 65 ) );
		
		mSearchButton.SetParent( mNodeJoinAGuild );
		mSearchButton.DockOutside( mRecommendedGuildsButton, OuterDock.SouthWest, cDefaultButtonSize, new Vector2(cDefaultButtonSize.x, -10) );

		mCreateButton.SetParent( mNodeJoinAGuild );
		mCreateButton.DockOutside( mRecommendedGuildsButton, OuterDock.SouthEast, cDefaultButtonSize, new Vector2(-cDefaultButtonSize.x, -10) );

		// The leaderboard button is shared by the join, list and my-guild views. It is detached
		// from whichever view held it before joining this one.
		mLeaderboardButton.Unparent();
		mLeaderboardButton.SetParent( mNodeJoinAGuild );
		mLeaderboardButton.DockInside( mNodeJoinAGuild, InnerDock.NorthEast, FUI.Buttons.BackButtonSize, new Vector2( -FUI.Buttons.BackButtonOffset.x, FUI.Buttons.BackButtonOffset.y ) );

		ShowTabs( true );
		TurnOffGuildDetails();
	}

	/// <summary>
	/// Sizes the guild list from the guild node's extents. With a 1856 by 880 node, the list is
	/// 1422 by 720 (434 and 160 removed) and rows are 1382 wide. It only lays out; callers set the
	/// title and call RefreshGuildList.
	/// </summary>
	private void LayoutGuildList()
	{
		mGuildFeatureLockedLabel.Unparent();
		mMyGuildNode.Unparent();
		mNodeJoinAGuild.Unparent();

		mGuildListNode.SetParent( mNodeGuild );

		Vector2 guildListSize = new Vector2( mNodeGuild.Extents.width - cDefaultButtonSize.x * 1.55f, Mathf.Floor( mNodeGuild.Extents.height - 128.0f - 32.0f ) );
		Vector2 guildIndicatorSize = new Vector2( 32.0f, guildListSize.y );
		mGuildListItemSize = new Vector2( guildListSize.x - guildIndicatorSize.x - 8.0f, 96.0f );

		// UpdateSizes marks the list as sized, and RefreshGuildList refuses to fill it before
		// that.
		mGuildsList.RemoveItems( true );
		mGuildsList.UpdateSizes( guildListSize, mGuildListItemSize, guildIndicatorSize );
		mGuildsList.ItemMargin = new Vector2( 0.0f, 4.0f );
		mGuildsList.SetParent(mGuildListNode);

		mBackButton.SetParent( mGuildListNode);
		mBackButton.DockInside( mGuildListNode, InnerDock.NorthWest, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset );

		mLeaderboardButton.Unparent();
		mLeaderboardButton.SetParent( mGuildListNode);
		mLeaderboardButton.DockInside( mGuildListNode, InnerDock.NorthEast, FUI.Buttons.BackButtonSize, new Vector2( -FUI.Buttons.BackButtonOffset.x, FUI.Buttons.BackButtonOffset.y ) );


		mGuildListTitle.SetParent( mGuildListNode);
		// The y offset uses the node's lower edge so the title lands near the top of the list
		// area.
		mGuildListTitle.DockInside( mGuildListNode, InnerDock.Center, new Vector2( guildListSize.x, 300.0f ), 0.0f, -mNodeGuild.Extents.yMin - 64.0f );

		mGuildsList.DockInside( mGuildListNode, InnerDock.NorthWest, guildListSize, 32.0f, -128.0f );

		mGuildListSprite.DockInside( mGuildListNode, InnerDock.East, new Vector2( 400.0f, 550.0f ), new Vector2( -5.0f, -40.0f ) );
    }

	/// <summary>
	/// Dispatches on the guild manager's state. Any state other than uninitialized, no guild or has
	/// guild leaves the guild node as it is.
	/// </summary>
	public void LayoutGuildNode() 
	{
		mGuildChatTab.SetEnabled(FApp.GuildManager.CurrentState == GuildManagerState.HasGuild);

        if (FApp.GuildManager.CurrentState == GuildManagerState.Uninitialized)
        {
            LayoutGuildsUninitialized();
        }
        else if (FApp.GuildManager.CurrentState == GuildManagerState.NoGuild)
		{
			LayoutJoinAGuild();
		}
        else if (FApp.GuildManager.CurrentState == GuildManagerState.HasGuild)
		{
			LayoutMyGuild();
		}
	}

	/// <summary>
	/// Same size scheme as the friend list, but with 332 removed from the height and floored. An
	/// 880 tall background gives a 548 tall group and a 516 tall roster grid.
	/// </summary>
	private void LayoutMyGuild()
	{
		mGuildFeatureLockedLabel.Unparent();
		mGuildListNode.Unparent();
		mNodeJoinAGuild.Unparent();

		mMyGuildNode.SetParent(mNodeGuild);

        Vector2 groupSize = new Vector2(mContentsBackgroundSize.x - 64 - 32, Mathf.Floor(mContentsBackgroundSize.y - 332.0f));
        Vector2 gridSize = new Vector2(groupSize.x - 32.0f - 32.0f, groupSize.y - 32.0f);
        Vector2 indicatorPos = new Vector2(32.0f, gridSize.y);
        Vector2 rosterListSize = new Vector2(gridSize.x - 16.0f - 32.0f, 90.0f);
        Vector2 rosterListIndicatorSize = new Vector2(mContentsBackgroundSize.x, 96.0f);

		// Without guild details the generic title is shown and the details panel is removed. An
		// empty message of the day falls back to a default text.
		if (FApp.GuildManager.Details != null)
		{
			mMyGuildTitle.Text = FApp.GuildManager.Details.Name;

			if (string.IsNullOrEmpty(FApp.GuildManager.Details.MOTD))
			{
				TurnOnGuildDetails(FLoc.GetString("Guild.Mine.Details.Title"), FLoc.GetString("Guild.Mine.DefaultMOTD"));
			}
			else
			{
				TurnOnGuildDetails(FLoc.GetString("Guild.Mine.Details.Title"), FApp.GuildManager.Details.MOTD);
			}
		}
		else
		{
			mMyGuildTitle.Text = FLoc.GetString("Guild.Mine.Title");
			TurnOffGuildDetails();
		}
		
		mMyGuildTitle.DockInside(mMyGuildNode, InnerDock.North, rosterListIndicatorSize, 0.0f, -20.0f);
        mMyGuildBackground.DockInside(mMyGuildNode, InnerDock.North, groupSize, 0.0f, -rosterListIndicatorSize.y - 32.0f);
		mMyGuildBackground.Unparent();
        
		// The roster is cleared and resized before FillWithGuildMemberData, which only appends.
		mRosterList.RemoveItems(true);
        mRosterList.UpdateSizes(gridSize, rosterListSize, indicatorPos);
		mRosterList.ItemMargin = new Vector2(0.0f, 4.0f);
		mRosterList.DockInside( mMyGuildBackground, InnerDock.Center, gridSize, 0.0f, 24.0f );

		FillWithGuildMemberData();

		mRosterList.LayoutListContents(true, false);

		mRosterList.ScrollToTop();



		mSettingsButton.DockInside( mMyGuildNode, InnerDock.SouthEast, cDefaultButtonSize, -(cDefaultButtonSize.x / 2.0f), 70.0f );
		var myMemberInfo = FApp.GuildManager.MyMemberInfo;
		// Only the guild leader gets the settings button. HandleButtonSettings checks the rank
		// again before opening settings.
		if (myMemberInfo != null && myMemberInfo.MemberRank == eGuildMemberRank.Leader)
		{
			mSettingsButton.SetParent( mMyGuildNode );
		}
		else
		{
			mSettingsButton.Unparent();
		}


		mLeaderboardButton.Unparent();
		mLeaderboardButton.SetParent( mMyGuildNode);
		mLeaderboardButton.DockInside( mMyGuildNode, InnerDock.NorthEast, FUI.Buttons.BackButtonSize, new Vector2( -FUI.Buttons.BackButtonOffset.x, FUI.Buttons.BackButtonOffset.y ) );

		ShowTabs( true );
	}

	/// <summary>
	/// Attaches the details panel if needed and scales its width to the screen against a 1920
	/// reference. On a 1280 wide screen the panel is about 683 wide, and the text areas are about
	/// 619.
	/// </summary>
	public void TurnOnGuildDetails(string title, string details)
	{
		if( !mGuildNodeDetails.OnStage )
		{
			mGuildNodeDetails.SetParent( mNodeGuild );
		}

		mGuildDetailsTitle.Text = title;
        mGuildDetails.Text = details;

        float scale = Futile.Screen.Width / 1920f;
        mGuildNodeDetails.DockInside(mNodeGuild, InnerDock.SouthWest, new Vector2(1024 * scale, 180), 32, 32);
        mGuildDetailsTitle.DockInside(mGuildNodeDetails, InnerDock.North, new Vector2(928 * scale, 48), 0, -10);
        mGuildDetails.DockInside(mGuildNodeDetails, InnerDock.South, new Vector2(928 * scale, 150), 0, 0);
	}

	public void TurnOffGuildDetails()
	{
		if( mGuildNodeDetails.OnStage )
		{
			mGuildNodeDetails.Unparent();
		}
	}

	/// <summary>
	/// Lays out the list first so its sizes are set, then fills it from whatever guilds are cached.
	/// A newer response refreshes it again through RecommendedGuildsChangedEvent.
	/// </summary>
	protected void FillRecommendedGuilds()
	{
		LayoutGuildList();

		mGuildListTitle.Text = FLoc.GetString( "Guild.Search.RecommendedList.Title" );

		RefreshGuildList();
	}

	public void FillWithMatchingGuilds()
	{
		LayoutGuildList();

		mGuildListTitle.Text = FLoc.GetString( "Guild.Search.MatchingList.Title" );

		RefreshGuildList();
	}

	#endregion

	/// <summary>
	/// Any game-server state other than None counts as busy, which blocks hosting a friendly game.
	/// </summary>
	protected bool IsServerBusy()
	{
		return (FApp.ServerGameManager.CurrentState != GameServerState.None);
	}

	/// <summary>
	/// False when there is no player meta or no current deck. Hosting a friendly game requires this
	/// to be true.
	/// </summary>
	protected bool IsDeckFull()
	{
		bool isDeckFull = false;
		if (FApp.PlayerMeta != null)
		{
			FSimDeck deck = FApp.PlayerMeta.GetCurrentSimDeck();
			if (deck != null && deck.GetIsDeckFull())
			{
				isDeckFull = true;
			}
		}
		return isDeckFull;
	}

	/// <summary>
	/// Registered for every frame while on stage. A pending cancel takes precedence over hosting,
	/// and without a guild the button is hidden and disabled.
	/// </summary>
	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		if (FApp.GuildManager.CurrentState == GuildManagerState.HasGuild)
		{
			if (FApp.GuildManager.CanSendRequestToCancelFriendlyGame())
			{
				SetFriendlyGameButtonMode(false, true, true);
			}
			else
			{
				bool buttonEnabled = FApp.GuildManager.CanSendRequestToHostFriendlyGame();
				SetFriendlyGameButtonMode(true, buttonEnabled, true);
			}
		}
		else
		{
			SetFriendlyGameButtonMode(true, false, false);
		}

	}

	#region Overrides

	/// <summary>
	/// Adds the per-frame update and the events that only matter while visible.
	/// HandleRemovedFromStage removes each of them.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		Futile.Instance.AddSignalUpdate( HandleUpdate );

		FApp.GuildManager.AddCurrentStateChangedEvent(GuildStateChangedEvent);
		FApp.GuildManager.AddRecommendedGuildsChangedEvent(RecommendedGuildsChangedEvent);
		FApp.GuildManager.AddGuildRosterChangedEvent(RosterChangedEvent);
		FApp.GuildManager.AddGuildApplicationsChangedEvent(GuildApplicationChangedEvent);

		FApp.ChatManager.AddChatChannelUpdatedEvent(HandleChatAdded);
		
		if( FApp.PlayerMeta != null )
		{
			// Removing before adding keeps a single subscription even if the page is added to
			// stage again without being removed first.
			FApp.PlayerMeta.XpChangedEvent -= HandlePlayerLevelChanged;
			FApp.PlayerMeta.XpChangedEvent += HandlePlayerLevelChanged;
		}
		
		// Reports the page as viewed only when that quest is still marked and at least one of chat
		// or guilds is available.
		if( FApp.PlayerMeta != null && FApp.PlayerMeta.HasUIViewedQuest( "PageSocial" ) )
		{
			if( FVisPlayerFeatureHelper.GetFeatureAvailable( PlayerFeatures.ChatEnabled ) 
				|| FVisPlayerFeatureHelper.GetFeatureAvailable( PlayerFeatures.GuildsEnabled ) )
			{
				FApp.MetaManager.CallUIViewed( "PageSocial" );
			}
		}

        SetGuildInfoTabText();
    }



	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		Futile.Instance.RemoveSignalUpdate( HandleUpdate );

		FApp.GuildManager.RemoveCurrentStateChangedEvent(GuildStateChangedEvent);
		FApp.GuildManager.RemoveRecommendedGuildsChangedEvent(RecommendedGuildsChangedEvent);
		FApp.GuildManager.RemoveGuildRosterChangedEvent(RosterChangedEvent);
		FApp.GuildManager.RemoveGuildApplicationsChangedEvent(GuildApplicationChangedEvent);

		FApp.ChatManager.RemoveChatChannelUpdatedEvent(HandleChatAdded);

		if( FApp.PlayerMeta != null )
		{
			FApp.PlayerMeta.XpChangedEvent -= HandlePlayerLevelChanged;
		}
	}

	#endregion

	#region Button Handlers

	protected void HandleBackButton( FUIButton button, FTouch touch )
	{
		FApp.SoundManager.PlaySoundSet( "UIButtonSpindleTab" );
		LayoutJoinAGuild();
	}

	protected void HandleLeaderboardButton( FUIButton button, FTouch touch )
	{
		// Always request
		FApp.LeaderboardManager.SendRequestGuildLeaderboardInfo();
			
		FApp.SoundManager.PlaySoundSet( "UIButton" );
		FApp.HUD.PushPage( FApp.HUD.PageGuildLeaderboard );
	}


	// Chat buttons
	protected void HandleButtonGlobalChat( FUIButton button, FTouch touch )
	{
		FApp.SoundManager.PlaySoundSet("UIButtonSpindleTab");

		mChatPanel.HandleGlobalChatButtonPress();

		SetMode( mModeGlobalChat );
	}

	protected void HandleButtonGuildChat( FUIButton button, FTouch touch )
	{
		FApp.SoundManager.PlaySoundSet("UIButtonSpindleTab");

		// The chat panel is told about the press even without a guild, but the mode only changes
		// when a guild exists.
		mChatPanel.HandleGuildChatButtonPress();

		if( FApp.GuildManager.CurrentState == GuildManagerState.HasGuild )
		{
			SetMode( mModeGuildChat );
		}
	}

	// Social Tab Buttons
	
	protected void HandleButtonFriends( FUIButton button, FTouch touch )
	{
		FApp.SoundManager.PlaySoundSet("UIButtonSpindleTab");

		SetMode( mModeFriends );
	}

	protected void HandleButtonGuild( FUIButton button, FTouch touch )
	{
		FApp.SoundManager.PlaySoundSet("UIButtonSpindleTab");

		SetMode( mModeGuild );
	}

    private void HandleFacebookAppInviteButton( FUIButton arg1, FTouch arg2 )
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.SocialManager.ShowAppRequestDialog();
	}


	/// <summary>
	/// Entering the guild or guild chat modes without a guild clears the chat history, so no stale
	/// guild chat remains. Tabs and content are then laid out again for the new mode.
	/// </summary>
	protected override void OnSetMode( int oldMode, int currentMode )
	{
		if (currentMode == mModeGuild)
		{
			if (FApp.GuildManager.CurrentState != GuildManagerState.HasGuild )
			{
				mChatPanel.ClearHistory();
			}
		}
		else if (currentMode == mModeGuildChat && FApp.GuildManager.CurrentState != GuildManagerState.HasGuild)
		{
			// if in guildchat mode and no guild go ahead and clear the chat cache
			mChatPanel.ClearHistory();
		}

		LayoutTabs();
		LayoutContent();
	}
	
	private void HandleFriendsHintButton( FUIButton arg1, FTouch arg2 )
    {
        FApp.HUD.OpenOkDialog( FLoc.GetString( "Social.FacebookHint.Title" ), FLoc.GetString( "Social.FacebookHint.Body" ), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0 );
	}

	private void HandleConnectFacebookButton( FUIButton arg1, FTouch arg2 ) 
	{
		FApp.SoundManager.PlaySoundSet( "UIButton" );

		FApp.SocialManager.LogIntoFacebook();	
	}

	private void HandleAddFriendsButton( FUIButton arg1, FTouch arg2 ) 
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageAddFriend);
	}

	private void HandleSocialRewardsClaimButton( FUIButton arg1, FTouch arg2 ) 
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.SocialManager.ShowSocialRewardsPage();
    }

	protected void HandleButtonSearch( FUIButton button, FTouch touch )
	{
		FApp.SoundManager.PlaySoundSet( "UIButton" );
		FApp.HUD.PushPage( FApp.HUD.PageGuildSearch );
	}

	protected void HandleButtonCreate( FUIButton button, FTouch touch )
	{
		FApp.SoundManager.PlaySoundSet( "UIButton" );
		FApp.HUD.PushPage( FApp.HUD.PageGuildCreate );
	}

	protected void HandleButtonRecommendedGuilds(FUIButton button, FTouch touch)
	{
		FApp.GuildManager.SendGetRecommendedGuilds();
		FApp.SoundManager.PlaySoundSet( "UIButton" );
		FillRecommendedGuilds();
	}

	/// <summary>
	/// Checks run in order: downloads finished, then, when hosting, a full deck, an idle game
	/// server, and the guild manager's permission. A failed check just does nothing, except the
	/// deck and download checks, which explain themselves in a dialog. In cancel mode it delegates
	/// to DoCancelHostingFriendlyGame.
	/// </summary>
	protected void HandleButtonFriendlyGame(FUIButton button, FTouch touch)
	{
		if (!FAssetBundleManager.IsFinishedDownloading)
		{
			FApp.HUD.OpenOkDialog(FLoc.GetString("BackgroundDownload.StillDownloading.Title"), FLoc.GetString("BackgroundDownload.StillDownloading.Details"), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
		}
		else if(mFriendlyGameButtonHostMode)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			if (!IsDeckFull())
			{
				FApp.HUD.OpenOkDialog(FLoc.GetString("PlayDeck.InvalidDeck.Title"), FLoc.GetString("PlayDeck.InvalidDeck.Body"), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
			}
			else
			{
				if (!IsServerBusy())
				{
					if (FApp.GuildManager.CanSendRequestToHostFriendlyGame())
					{
						FApp.GuildManager.SendRequestHostFriendlyGame();
					}
				}

			}
		}
		else
		{
			DoCancelHostingFriendlyGame();
		}
	}

	/// <summary>
	/// Pushes the hosting dialog only if it is not already open, so repeated calls do not stack
	/// copies.
	/// </summary>
	public void ShowFriendlyHostStuff()
	{
		if (!FApp.HUD.PageOpen(mHostingFriendlyGameDialog))
		{
			FApp.HUD.PushPage(mHostingFriendlyGameDialog);
		}
	}

	public void HideFriendlyHostStuff()
	{
		FApp.HUD.RemovePage(mHostingFriendlyGameDialog);
	}

	/// <summary>
	/// Sends a cancel only while actually hosting and while the guild manager allows it. Otherwise
	/// only the sound plays.
	/// </summary>
	protected void DoCancelHostingFriendlyGame()
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		if ( FApp.ServerGameManager.CurrentState == GameServerState.HostingFriendlyGame
			&& FApp.GuildManager.CanSendRequestToCancelFriendlyGame() )
		{
			FApp.GuildManager.SendRequestCancelFriendlyGame();
		}
	}

	protected void HandleButtonSettings(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet( "UIButton" );

		var myMemberInfo = FApp.GuildManager.MyMemberInfo;
		if (myMemberInfo == null || myMemberInfo.MemberRank != eGuildMemberRank.Leader)
		{
			return;
		}

		FApp.HUD.PushPage(FApp.HUD.PageGuildSettings);
	}

	#endregion

	#region Event Handlers

	/// <summary>
	/// A null or empty list is ignored, so the previous guild list stays on screen.
	/// </summary>
	protected void RecommendedGuildsChangedEvent( List<GuildLeaderboardInfoForNetwork> guilds )
	{
		if( guilds != null && guilds.Count > 0 )
		{
			mGuildListGuilds = guilds;
			RefreshGuildList();
		}
	}

	/// <summary>
	/// Also reached from HandlePlayerLevelChanged, so a level-up refreshes the guild leaderboard
	/// too.
	/// </summary>
	protected void RosterChangedEvent()
	{
		// I'm in a new guild...refresh the leaderboard to see self.
		FApp.LeaderboardManager.SendRequestGuildLeaderboardInfo();
	}

	protected void GuildApplicationChangedEvent()
	{
		RefreshGuildList();
	}

	/// <summary>
	/// Repeated notifications for the same state are ignored. A real change drops the cached guild
	/// list, may close the wait dialog, re-requests the leaderboard and relabels the guild tab.
	/// </summary>
	protected void GuildStateChangedEvent( GuildManagerState from, GuildManagerState to )
	{
		if( from == to )
		{
			return;
		}

		mGuildListGuilds = null;

		CheckForWaitDialogClear();

		FApp.LeaderboardManager.SendRequestGuildLeaderboardInfo();

        SetGuildInfoTabText();
    }

	/// <summary>
	/// The wait dialog stays while the manager is uninitialized, or while a guild is reported but
	/// its details or roster have not arrived. Every other case clears it.
	/// </summary>
	protected void CheckForWaitDialogClear()
	{
		if (mWaitDialog == null)
		{
			return;
		}
		if ( FApp.GuildManager.CurrentState == GuildManagerState.Uninitialized )
		{
			return;
		}
		if ( FApp.GuildManager.CurrentState == GuildManagerState.HasGuild )
		{
			if (FApp.GuildManager.Details == null)
			{
				return;
			}
			if (FApp.GuildManager.Roster == null)
			{
				return;
			}
		}

		this.ClearWaitDialog();
	}

	protected void CancelWaitForInit()
	{
		// get rid of the guild node and kick back to none for the wait message;
		FApp.HUD.PageBlade.SetMode( FPageBlade.Modes.None );

		ClearWaitDialog();

		TransitionOut( mDialog );
	}

	/// <summary>
	/// Asks the guild manager for the player's guild after a half-second delay, run as an action on
	/// this page.
	/// </summary>
	public void DelayAskForGuild()
	{
		FEntityActionSequence sequence = new FEntityActionSequence(new FEntityActionDelay(0.5f), new FEntityActionCallMethod(() =>
			{
				FApp.GuildManager.SendGetMyGuild();
			}));

		AddAction(sequence);

	}

	/// <summary>
	/// Reports only whether the page is currently on stage.
	/// </summary>
	public bool IsTextEntryOn()
	{
		return OnStage;
	}

	#endregion


	/// <summary>
	/// Only successful searches replace the cached list and switch to the matching-guilds view.
	/// Failures leave the screen unchanged.
	/// </summary>
	protected void FoundGuildEvent( ResponseFindGuilds response )
	{
		if( response.Status == eGuildOperationStatus.Success )
		{
			mGuildListGuilds = response.GuildList;
			FillWithMatchingGuilds();
		}
	}

	/// <summary>
	/// Friend changes only rebuild the view while the friends tab is active. Switching to it later
	/// lays it out anyway.
	/// </summary>
	private void HandleFriendsChanged()
	{
		if (mMode == mModeFriends)
		{
			LayoutFriendContent();
		}
	}

	/// <summary>
	/// Only the unknown-guild status is handled: an error is shown and the list is redrawn.
	/// </summary>
	protected void HandleAttemptToJoinGuild(eGuildOperationStatus status)
	{
		if (status == eGuildOperationStatus.UnknownGuild)
		{
			var errorStr = FLoc.GetString("Guild.Application.NoGuildFound");
			FApp.HUD.PageGenericError.TurnOnError(errorStr, true);

			RefreshGuildList();
		}
	}

	/// <summary>
	/// Returns until LayoutGuildList has sized the list. It lists the player's pending applications
	/// first, then cached guilds by rank and member count ascending, skipping guilds already
	/// applied to. For example, guilds ranked 3, 1, 1 with 20 and 5 members are listed as rank 1
	/// with 5 members, rank 1 with 20, then rank 3.
	/// </summary>
	private void RefreshGuildList()
	{
		if (!mGuildsList.SizesSet)
		{
			return;

		}

		mGuildsList.RemoveItems(true);

		if (FApp.GuildManager.MyGuildApplications != null)
		{
			for (int i = 0; i < FApp.GuildManager.MyGuildApplications.Count; i++)
			{
				FGuildMemberApplicationItem rosterItem = new FGuildMemberApplicationItem();
				rosterItem.Layout();
				rosterItem.SetData(FApp.GuildManager.MyGuildApplications[i]);
				mGuildsList.AddItem(rosterItem);
			}
		}

		if (mGuildListGuilds != null)
		{
			List<GuildLeaderboardInfoForNetwork> sortedGuildList = mGuildListGuilds.OrderBy(x => x.Rank).ThenBy(x => x.MemberCount).ToList();
			for (int i = 0; i < sortedGuildList.Count; i++)
			{
					if (FApp.GuildManager.MyGuildApplications != null && FApp.GuildManager.MyGuildApplications.Any(x => x.GuildID == sortedGuildList[i].GuildID))
					{
						continue;
					}

				FGuildGuildItem guildItem = new FGuildGuildItem();
				guildItem.Layout();
				guildItem.SetData(sortedGuildList[i]);
				mGuildsList.AddItem(guildItem);
			}
		}


		mGuildsList.LayoutListContents();
		mGuildsList.ScrollToTop();

	}

	/// <summary>
	/// A channel id of 0 means no guild channel was found, and nothing is marked. Otherwise the
	/// guild channel is flagged dirty so the chat panel redraws it. The two handlers below do the
	/// same.
	/// </summary>
	protected void DonationReceived()
	{
		var guildChannel = FApp.ChatManager.GetChatChannelOfType(eChatRoomType.Guild);
		if (guildChannel != 0)
		{
			mChatPanel.MarkChatChannelDirtyFlag(guildChannel);
		}
	}

	protected void DonationUpdated(ulong donationID, bool shouldDelete)
	{
		var guildChannel = FApp.ChatManager.GetChatChannelOfType(eChatRoomType.Guild);
		if (guildChannel != 0)
		{
			mChatPanel.MarkChatChannelDirtyFlag(guildChannel);
		}
	}

	protected void FriendlyGamesUpdated()
	{
		var guildChannel = FApp.ChatManager.GetChatChannelOfType(eChatRoomType.Guild);
		if (guildChannel != 0)
		{
			mChatPanel.MarkChatChannelDirtyFlag(guildChannel);
		}
	}

	public void GuildDetailsChanged()
	{		
		LayoutGuildNode();
	}

	/// <summary>
	/// Updates the matching roster row in place without relaying out the list. Entries not on
	/// screen are ignored.
	/// </summary>
	public void PresenceChanged(GuildMemberEntry entry)
	{
		if (entry == null)
		{
			return;
		}

		FGuildMemberItem item = GetGuildMemberItem(entry);
		if (item != null)
		{
			item.SetData(entry);
		}

	}

    /// <summary>
    /// The rewards button and the invite details label share a spot. Only one of the two is visible
    /// at a time, depending on whether any rewards are pending.
    /// </summary>
    public void OnPlayerSocialRewardAvailable()
	{
		bool visible = FApp.SocialManager.SocialRewards.Count > 0;

		mFriendRewardsButton.Visible = visible;
		mFriendRewardsButton.Enable(visible);
		mFacebookInviteDetailsLabel.Visible = !visible;
	}

	protected void DonationCreated(eGuildOperationStatus status)
	{
	}

	protected void DonationContributedTo(eGuildOperationStatus status)
	{
	}

	public void Reset()
	{
		
	}

	#region Tiem Finding

	/// <summary>
	/// Linear scan that skips rows of other types, such as application rows, and matches on account
	/// id. Returns null when no row matches.
	/// </summary>
	protected FGuildMemberItem GetGuildMemberItem(GuildMemberEntry entry)
	{
		for (int i = 0; i < mRosterList.NumberItems; i++ )
		{
			FGuildMemberItem item = mRosterList.GetItem(i) as FGuildMemberItem;
			if (item == null)
			{
				continue;
			}
			if (item.AccountSUID != entry.AccountSUID)
			{
				continue;
			}

			return item;
		}

		return null;
	}

	protected FFriendsFriendItem GetFriendItem( ulong accountSUID )
	{
		for (int i = 0; i < mFriendsListGrid.NumberItems; i++)
		{
			FFriendsFriendItem item = mFriendsListGrid.GetItem(i) as FFriendsFriendItem;
			if (item == null)
			{
				continue;
			}
			if (item.GetAccountSUID() != accountSUID)
			{
				continue;
			}

			return item;
		}

		return null;
	}

	#endregion

	public void HandleChatChannelChange(ulong channel)
	{
		UpdateTabNewCounts();
	}

	/// <summary>
	/// Counts are refreshed unless the player is in a chat mode and already viewing the updated
	/// channel.
	/// </summary>
	public void HandleChatAdded(ulong channel)
	{
		var currentmode = mMode;
		if ((currentmode != mModeGuildChat && currentmode != mModeGlobalChat) || mChatPanel.GetChatChannel() != channel)
		{ 
			UpdateTabNewCounts();
		}
	}	

	public void HandlePlayerLevelChanged( object obj, PlayerXpChangedEvent change )
	{
		if( change.LevelChanged )
		{
			RosterChangedEvent();
		}
	}

	/// <summary>
	/// Sets the guild tab's badge and the global tab's text count from each channel's unread
	/// entries. Only guild unread entries go into the returned total. A channel type with no entry
	/// resets its tab to zero.
	/// </summary>
	private int UpdateChannelNewCounts()
	{
		if (FApp.ChatManager == null)
		{
			return 0;
		}

		bool guildChannelFound = false;
		bool globalChannelFound = false;

		int unreadCount = 0;

		foreach (FChatChannel channel in FApp.ChatManager.ChatHistory.Values)
		{
			switch(channel.ChatRoomType)
			{
				case eChatRoomType.Guild:
					unreadCount += channel.NumUnreadEntries;
					mGuildChatTab.SetNewCount( channel.NumUnreadEntries );
					guildChannelFound = true;
					break;

				case eChatRoomType.Global:
					mGlobalChatTab.SetTextWithCount(channel.NumUnreadEntries);
					globalChannelFound = true;
					break;
			}
		}

		if (!guildChannelFound)
		{
			mGuildChatTab.SetNewCount(0);
		}
		if (!globalChannelFound)
		{
			mGlobalChatTab.SetTextWithCount(0);			
		}

		return unreadCount;
	}
	
	/// <summary>
	/// When Facebook is not logged in, the friends tab count is cleared and 0 is returned, and the
	/// rewards button and badge are left untouched. Otherwise the button flashes while rewards are
	/// pending and the badge and tab show the count.
	/// </summary>
	private int UpdateSocialRewardCounts()
	{
    	if (!FApp.SocialManager.IsFacebookLoggedIn)
		{
			mFriendsTab.SetNewCount(0);
			return 0;
		}

		int rewardCount = FApp.SocialManager.SocialRewards.Count;
		
		if(rewardCount > 0)
		{
			mFriendRewardsButton.Flash();
		}
		else
		{
			mFriendRewardsButton.ClearFlash();
		}
		
		mNewSocialRewardHintText.Text = rewardCount.ToString();

		mFriendsTab.SetNewCount(rewardCount);

		return rewardCount;
	}

	/// <summary>
	/// Updates the tab counts as a side effect and returns guild unread entries plus rewards,
	/// capped at 99. For example, 120 unread plus 3 rewards returns 99. Without player meta it
	/// returns 0 and nothing is updated.
	/// </summary>
	public override int GetNewStuffCount()
	{
		if (FApp.PlayerMeta == null)
		{
			return 0;
		}

		int unreadCount = UpdateChannelNewCounts();
		int rewardCount = UpdateSocialRewardCounts();
		
		return Mathf.Min( 99, unreadCount + rewardCount );
	}
}
