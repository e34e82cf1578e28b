using System;
using System.Collections.Generic;
using System.Linq;
using TangoMeta;
using UnityEngine;

/// <summary>
/// The solo page: the player's campaigns and challenges (the groups of the levels unlocked), a group's
/// levels, and the deck and Play button for the chosen level, played against the AI.
/// </summary>
public class FPageSolo : FPageGameMode
{
	protected int mModeCampaign = -1;
	protected int mModeChallenge = -1;
	protected FPanelPlayDeck mPlayDeck;
	protected FUIButton mCampaignCloseButton;
	protected FUIButton mChallengeCloseButton;
	protected FNodeStack mPosters;
	protected FNodeStack mLevels;
	protected string mCampaignName;
	protected string mChallengeName;
	protected string mDifficulty = "Normal";

	public FPageSolo(string name) : base(name, false)
	{
		mPlayDeck = new FPanelPlayDeck(name + ".PlayDeck", false, "FrameLight3.png");
		mPlayDeck.AddPlayEvent(HandlePlayEvent);
		mPlayDeck.AddDeckChangedEvent(LayoutContent);
		mCampaignCloseButton = FUI.Buttons.AllocateStandardButton2("Solo.CampaignClose", (button, touch) => ResetToCampaignSelect());
		mChallengeCloseButton = FUI.Buttons.AllocateStandardButton2("Solo.ChallengeClose", (button, touch) => ResetToCampaignSelect());
		mPosters = new FNodeStack(name + ".Posters", FNodeStack.Modes.Hbox, 32f);
		mLevels = new FNodeStack(name + ".Levels", FNodeStack.Modes.Vbox, 16f);
	}

	public FPanelPlayDeck PlayDeck { get { return mPlayDeck; } }
	public FUIButton CampaignCloseButton { get { return mCampaignCloseButton; } }
	public FUIButton ChallengeCloseButton { get { return mChallengeCloseButton; } }
	/// <summary>The level chosen to play.</summary>
	public string SelectedMapName { get; protected set; }
	public string SelectedDifficulty { get { return mDifficulty; } }
	protected bool InCampaigns { get { return mMode != mModeChallenge; } }

	/// <summary>Story (the first-time levels), Campaign and Challenge; the story and campaign modes show campaigns.</summary>
	protected override void AddTabs()
	{
		AddMode("Story");
		mModeCampaign = AddMode("Campaign");
		mModeChallenge = AddMode("Challenge");
	}

	protected override void OnSetMode(int oldMode, int currentMode)
	{
		mGameMode = GameModes.SoloSkirmish;
		LayoutContent();
	}

	/// <summary>The campaign levels that are new.</summary>
	public override int GetNewStuffCount() { return FApp.PlayerMeta == null ? 0 : FApp.PlayerMeta.GetNewThingCount(NewThingCategory.Campaign); }

	public void SelectCampaign(string campaignName)
	{
		mCampaignName = campaignName;
		mChallengeName = null;
		SetMode(mModeCampaign, false);
		LayoutContent();
	}

	public void SelectChallenge(string challengeName)
	{
		mChallengeName = challengeName;
		mCampaignName = null;
		SetMode(mModeChallenge, false);
		LayoutContent();
	}

	/// <summary>Back to the list of campaigns (or challenges).</summary>
	public void ResetToCampaignSelect()
	{
		mCampaignName = mChallengeName = null;
		SelectedMapName = null;
		LayoutContent();
	}

	/// <summary>Sets the campaign, level and difficulty to play without going through the page.</summary>
	public void HackStuffCampaignMode(string campaignName, string mapName, string difficulty)
	{
		mGameMode = GameModes.SoloSkirmish;
		mCampaignName = campaignName;
		mChallengeName = null;
		SelectedMapName = mapName;
		mDifficulty = difficulty;
	}

	public void HackStuffChallengeMode(string challengeName, string levelSetName, string difficulty)
	{
		mGameMode = GameModes.SoloSkirmish;
		mChallengeName = challengeName;
		mCampaignName = null;
		SelectedMapName = levelSetName;
		mDifficulty = difficulty;
	}

	public void HackStuffTriggerLayout() { LayoutContent(); }

	/// <summary>Chooses the campaign's level unlocked last.</summary>
	public void PickLatestUnlockCampaignLevel()
	{
		FLevelInfo latest = FApp.PlayerMeta.GetUnlockedLevels(true).LastOrDefault(l => l.Group == mCampaignName);
		if (latest != null)
			SelectedMapName = latest.LevelName;
	}

	/// <summary>The download phase of the chosen map: maps are not downloaded apart here, so it is the general one (-1).</summary>
	public int SelectedMapDownloadPhase() { return -1; }

	public void TeachNavigateToCampaign(string campaignName, Action doneAction)
	{
		SelectCampaign(campaignName);
		doneAction();
	}

	public void TeachNavigateToChallenge(string challengeName, Action doneAction)
	{
		SelectChallenge(challengeName);
		doneAction();
	}

	/// <summary>The chosen level.</summary>
	public override string GetResolvedMapName() { return SelectedMapName; }

	/// <summary>A level against the AI needs no deck: only no other server game under way.</summary>
	protected override bool IsOkToStart(bool showDialog) { return !IsMatchmaking(true); }

	/// <summary>Plays the chosen level against the AI: here with an embedded meta server, else on the game server.</summary>
	public void HandlePlayEvent()
	{
		mGameMode = GameModes.SoloSkirmish;
		if (string.IsNullOrEmpty(SelectedMapName))
		{
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Solo.NoLevel"), true, 2f);
			return;
		}
		if (FApp.MetaConnection.IsEmbedded)
			DoStartGameLocal();
		else
			HandleStartGameButtonSpitfireLobby(false);
	}

	/// <summary>Starts the game once the start checks pass (on a listed game server with listedServer).</summary>
	public void HandleStartGameButtonConfirm(bool listedServer)
	{
		CheckOkToStart(() => DoStartGame(true, listedServer));
	}

	/// <summary>Starts the game in a game-server lobby (a friendly one when asked).</summary>
	public void HandleStartGameButtonSpitfireLobby(bool friendly)
	{
		CheckOkToStart(() => DoStartGame(true, friendly));
	}

	protected override void LayoutContent()
	{
		StartLayoutContentNode();
		mPosters.ClearStack(true);
		mLevels.ClearStack(true);
		mPosters.Unparent();
		mLevels.Unparent();
		mPlayDeck.Unparent();
		mCampaignCloseButton.Unparent();
		mChallengeCloseButton.Unparent();
		string group = InCampaigns ? mCampaignName : mChallengeName;
		List<FLevelInfo> levels = FApp.PlayerMeta == null ? new List<FLevelInfo>() : FApp.PlayerMeta.GetUnlockedLevels(InCampaigns);
		if (string.IsNullOrEmpty(group))
		{
			foreach (string name in levels.Select(l => l.Group).Distinct())
			{
				string groupName = name;
				mPosters.StackChild(new FPageSoloCampaignPoster(Name + ".Poster." + groupName, groupName, () => { if (InCampaigns) SelectCampaign(groupName); else SelectChallenge(groupName); }), new Vector2(320f, 440f));
			}
			mPosters.SetParent(mContents);
			mPosters.DockInside(mContents, InnerDock.Center, mPosters.Size);
		}
		else
		{
			foreach (FLevelInfo level in levels.Where(l => l.Group == group))
			{
				string mapName = level.LevelName;
				FUIButton button = FUI.Buttons.AllocateStandardButton2(mapName + ".VisibleName", (b, touch) => { SelectedMapName = mapName; LayoutContent(); });
				button.Enable(mapName != SelectedMapName);
				mLevels.StackChild(button, new Vector2(480f, 96f));
			}
			mLevels.SetParent(mContents);
			mLevels.DockInside(mContents, InnerDock.Left, mLevels.Size, 64f, 0f);
			FUIButton closeButton = InCampaigns ? mCampaignCloseButton : mChallengeCloseButton;
			closeButton.SetParent(mContents);
			closeButton.DockInside(mContents, InnerDock.TopLeft, FUIButton.DefaultSize, 16f, -16f);
			mPlayDeck.SetParent(mContents);
			mPlayDeck.LayoutHomePage(new Vector2(900f, 500f));
			mPlayDeck.DockInside(mContents, InnerDock.Right, mPlayDeck.Size, -64f, 0f);
			mPlayDeck.Fill(FApp.PlayerMeta == null ? null : FApp.PlayerMeta.GetCurrentSimDeck(), true);
			mPlayDeck.SetPlayButtonString(FLoc.GetString(string.IsNullOrEmpty(SelectedMapName) ? "Solo.PickLevel" : "Solo.Play"));
			mPlayDeck.SetPlayButtonState(!string.IsNullOrEmpty(SelectedMapName), false, true, false);
		}
		FinishLayoutContentNode();
	}
}

/// <summary>A campaign's (or challenge's) poster on the solo page; a tap opens it.</summary>
public class FPageSoloCampaignPoster : FNode
{
	readonly FSprite mPoster;
	readonly FLabel mTitle;
	readonly FUICollider mCollider;

	public FPageSoloCampaignPoster(string name, string groupName, Action selectAction) : base(name)
	{
		mPoster = new FSprite(name + ".Image", "Poster" + groupName + ".png");
		mPoster.SetParent(this);
		mTitle = new FLabel(name + ".Title", "DefaultStyleStroke", FLoc.GetString(groupName + ".VisibleName"), 36f);
		mTitle.SetParent(this);
		mCollider = new FUICollider(name + ".Collider");
		mCollider.SetParent(this);
		mCollider.AddSignalRelease((collider, touch) => selectAction());
	}

	public FUICollider Collider { get { return mCollider; } }

	public override void SelfResizeExtents()
	{
		base.SelfResizeExtents();
		mPoster.ExpandToFill(this);
		mCollider.ExpandToFill(this);
		mTitle.DockInside(this, InnerDock.Bottom, new Vector2(Size.x, 56f), 0f, 16f);
	}
}
