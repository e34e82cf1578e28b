using TangoMeta;
using UnityEngine;

/// <summary>
/// A punch card chest: its art, whether today's reward is ready or how long until it is, and Claim. A claimed
/// reward pack opens on the rewards page; the first claim also marks the hub's daily chest tour done.
/// </summary>
public class FPagePunchCardChest : FUIPage
{
	static readonly Vector2 cDialogSize = new Vector2(900f, 700f);

	readonly FNode mDialog;
	readonly FSlicedSprite mBackground;
	readonly FUITitleBar mTitleBar;
	readonly FSprite mChestArt;
	readonly FLabel mStatusLabel;
	readonly FUIButton mClaimButton;

	public FPagePunchCardChest(string name) : base(name)
	{
		Modal = true;
		TransitionStyle = TransitionStyles.Scale;
		mDialog = new FNode(Name + ".Dialog");
		mDialog.SetParent(this);
		mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png");
		mBackground.SetParent(mDialog);
		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetCloseButton(Close, true);
		mTitleBar.SetParent(mDialog);
		mChestArt = new FSprite(Name + ".ChestArt", "BlackSquare.png");
		mChestArt.SetParent(mDialog);
		mStatusLabel = new FLabel(Name + ".Status", "DefaultStyle", string.Empty, 48f);
		mStatusLabel.SetParent(mDialog);
		mClaimButton = FUI.Buttons.AllocateStandardButton2(Name + ".ButtonClaim", HandleClaimButton);
		mClaimButton.SetText(FLoc.GetString("Store.ClaimButton"));
		mClaimButton.SetParent(mDialog);
	}

	public string PunchCardChestID { get; private set; }

	/// <summary>Shows that chest; fromStore tells a store item's opening from the hub button's (the daily chest tour leads through the latter), which changes nothing here.</summary>
	public void SetPunchCardChest(string punchCardChestID, bool fromStore = true)
	{
		PunchCardChestID = punchCardChestID;
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		mDialog.DockInside(this, InnerDock.Center, cDialogSize);
		mBackground.ExpandToFill(mDialog);
		Vector2 titleSize = new Vector2(cDialogSize.x, FUITitleBar.cDefaultHeight);
		mTitleBar.Layout(titleSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleSize, 0f, -mTitleBar.ExteriorMargin);
		mChestArt.DockInside(mDialog, InnerDock.Center, new Vector2(320f, 320f), 0f, 40f);
		mStatusLabel.DockInside(mDialog, InnerDock.Bottom, new Vector2(cDialogSize.x, 64f), 0f, 150f);
		mClaimButton.DockInside(mDialog, InnerDock.Bottom, new Vector2(300f, 96f), 0f, 32f);
		Refresh();
		TransitionIn(mDialog);
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		Refresh();
	}

	/// <summary>Follows the chest's state: ready to claim, or the time until it is.</summary>
	void Refresh()
	{
		FPunchCardChest chest = FMeta.RewardChestManager.GetPunchCardChest(PunchCardChestID);
		if (chest == null || FApp.PlayerMeta == null)
		{
			mClaimButton.Enable(false);
			return;
		}
		mTitleBar.Title = FLoc.GetString(chest.StoreName);
		mChestArt.SetSprite(chest.StoreImage);
		int secondsToReward, patternIndex;
		bool ready = chest.DeterminePunchStatus(FApp.UtcNow, FApp.PlayerMeta, out secondsToReward, out patternIndex);
		mStatusLabel.Text = ready ? FLoc.GetString("PunchCard.RewardReady") : FGameUtil.LocalizedTimeIntervalToShortString(secondsToReward, 2);
		mClaimButton.Enable(ready && !IsTransitioning);
	}

	protected void HandleClaimButton(FUIButton button, FTouch touch)
	{
		if (IsTransitioning || FApp.MetaManager.TryConcernBlock())
			return;
		FApp.SoundManager.PlaySoundSet("UIButton");
		string chestID = PunchCardChestID;
		FApp.MetaManager.CallClaimPunchCardChest(chestID, (command, result) =>
		{
			if (!result.WasSuccessful())
			{
				FApp.HUD.OpenOkDialog(FLoc.GetString("PunchCard.ClaimFailure.Title"), FLoc.GetString("PunchCard.ClaimFailure.Details"));
				return;
			}
			FApp.HUD.PageMultiplayer.RefreshOpenPackButton();
			FApp.HUD.PageMultiplayer.HandleOpenPack();
			// The first claim ends the daily chest tour, which has left the screen by the time the player claims.
			if (!FApp.PlayerMeta.IsFlowProgressComplete(FlowProgress.DailyChestAnnounce))
				FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.DailyChestAnnounce);
			if (FApp.HUD.PageBlade.CurrentFlow == FlowProgress.DailyChestAnnounce)
				FApp.HUD.PageBlade.FinishFlow();
		});
		TransitionOut(mDialog);
	}

	void Close()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		TransitionOut(mDialog);
	}
}
