using System;
using TangoMeta;
using UnityEngine;

/// <summary>Whether a reward video can be launched now, or why not.</summary>
public enum IronSourceVideoStatus
{
	ReadyToLaunch,
	NotAvailable_Error,
	NotAvailable_FeatureLocked,
	NotAvailable_WrongPlatform,
	NotAvailable_InPreGame,
	NotAvailable_AlreadyOnStage,
	NotAvailable_HasVideoToClaim,
	NotAvailable_Cooldown,
}

/// <summary>
/// The dark page behind a reward video while the ad SDK plays it. A rewarded placement is queued on PlayerData
/// for the hub to claim; the page closes when the video closes or fails.
/// </summary>
public class FPageIronSourceVideoBackground : FUIPage
{
	readonly FSprite mBackground;
	readonly FLabel mLabel;

	public FPageIronSourceVideoBackground(string name) : base(name)
	{
		Modal = true;
		mBackground = new FSprite(Name + ".Background", "BlackSquare.png");
		mBackground.Color = Color.black;
		mBackground.SetParent(this);
		mLabel = new FLabel(Name + ".Label", "DefaultStyle", FLoc.GetString("IronSource.LoadingVideo"), 48f);
		mLabel.SetParent(this);
	}

	/// <summary>Why the placement's video cannot be launched now, or ReadyToLaunch (whether the ad SDK has a video is asked at launch).</summary>
	public static IronSourceVideoStatus GetIronSourceVideoStatus(string placementName)
	{
		FPlayerMeta playerMeta = FApp.PlayerMeta;
		if (playerMeta == null || FApp.HUD == null)
			return IronSourceVideoStatus.NotAvailable_Error;
		if (!playerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.GoldVideoReward))
			return IronSourceVideoStatus.NotAvailable_FeatureLocked;
		if (FApp.IsStartingGame)
			return IronSourceVideoStatus.NotAvailable_InPreGame;
		if (FApp.HUD.PageIronSourceVideoBackground.OnStage)
			return IronSourceVideoStatus.NotAvailable_AlreadyOnStage;
		if (FApp.PlayerData != null && !string.IsNullOrEmpty(FApp.PlayerData.GetNextRewardVideoToClaim()))
			return IronSourceVideoStatus.NotAvailable_HasVideoToClaim;
		bool available, readyToShow;
		int rewardsToday;
		DateTime reactivateTime;
		if (!playerMeta.GetRewardVideoStatus(placementName, FApp.UtcNow, out available, out readyToShow, out rewardsToday, out reactivateTime) || !readyToShow)
			return IronSourceVideoStatus.NotAvailable_Cooldown;
		return IronSourceVideoStatus.ReadyToLaunch;
	}

	/// <summary>Plays the placement's video over this page; when none can be launched (or the ad SDK fails to show one), says the videos are unavailable.</summary>
	public static void LaunchIronSourceVideo(string placementName)
	{
		if (GetIronSourceVideoStatus(placementName) != IronSourceVideoStatus.ReadyToLaunch)
		{
			FApp.HUD.OpenOkDialog(FLoc.GetString("IronSource.IronSourceUnavailable.Title"), FLoc.GetString("IronSource.IronSourceUnavailable.Description"));
			return;
		}
		FPageIronSourceVideoBackground page = FApp.HUD.PageIronSourceVideoBackground;
		FApp.HUD.PushPage(page);
		IronSource.Agent.showRewardedVideo(placementName);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		mBackground.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		mLabel.DockInside(this, InnerDock.Center, new Vector2(Futile.Screen.Width, 64f));
		IronSourceEvents.onRewardedVideoAdRewardedEvent += HandleRewarded;
		IronSourceEvents.onRewardedVideoAdClosedEvent += HandleClosed;
		IronSourceEvents.onRewardedVideoAdShowFailedEvent += HandleShowFailed;
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		IronSourceEvents.onRewardedVideoAdRewardedEvent -= HandleRewarded;
		IronSourceEvents.onRewardedVideoAdClosedEvent -= HandleClosed;
		IronSourceEvents.onRewardedVideoAdShowFailedEvent -= HandleShowFailed;
	}

	void HandleRewarded(IronSourcePlacement placement)
	{
		if (FApp.PlayerData != null)
			FApp.PlayerData.AddRewardVideoToClaim(placement.getPlacementName());
	}

	void HandleClosed() { TransitionOut(this); }

	void HandleShowFailed(IronSourceError error)
	{
		FCoreUtil.Warning("Reward video failed: {0}", error.getDescription());
		TransitionOut(this);
		FApp.HUD.OpenOkDialog(FLoc.GetString("IronSource.IronSourceUnavailable.Title"), FLoc.GetString("IronSource.IronSourceUnavailable.Description"));
	}
}
