/*
 * A modal end-of-season dialog page. When the season manager pushes a rollover message, the page
 * stores the old season's ID, score, peak score, reward eligibility and the new season ID, and
 * fills its title, label and rank icon from them. Pressing the button closes the dialog and sends
 * the stored values to the meta manager. The result's loot list is then handed to the rewards
 * page, which gets pushed. Static flags on FSeasonManager track the rollover: they are marked
 * pending on push and set to shown once the rewards page is pushed.
 */
using System.Collections.Generic;
using System.Linq;
using NetworkProtocols;
using UnityEngine;
using System;
using TangoMeta;

public class FPageSeasonRollOver : FUIPage
{

	protected FUICollider mBackground = null;
	protected FNode mDialog = null;
	protected FSlicedSprite mDialogBackground = null;
	protected FUITitleBar mTitleBar = null;
	protected UnityEngine.Vector2 mDialogSize = UnityEngine.Vector2.zero;
	protected FLabel mHighestRankAchieved = null;
	protected FLabel mRankLabel = null;
	protected FSprite mRankIcon = null;
	protected FUIButton mRewardsButton = null;
	/// <summary>
	/// This list is replaced by the result's LootResults list in SetUpSeasonRewards, not appended
	/// to.
	/// </summary>
	private List<FMetaChange> mAwardedLoot = new List<FMetaChange>();
	private uint mOldSeasonID = 0;
	private int mOldSeasonScore = 0;
	private int mOldSeasonPeakScore = 0;
	private uint mNewSeasonID = 0;
	private bool mEligibleForRewards = false;
	/// <summary>
	/// Starts at MinValue, so the missing-player-data clause in HandleUpdate never holds the button
	/// disabled until a transition-in has completed and set a real deadline.
	/// </summary>
	protected DateTime mTimeoutTime = DateTime.MinValue;

	public FPageSeasonRollOver(string name) : base(name)
	{
		TransitionDialogInEaseType = GoEaseType.BackOut;
		TransitionDialogOutEaseType = GoEaseType.BackIn;
		TransitionDialogInTime = 0.15f;
		TransitionDialogOutTime = 0.15f;
		TransitionFadeInTime = 0.1f;
		TransitionFadeOutTime = 0.1f;
		TransitionStyle = TransitionStyles.ScalePosition;
		Modal = true;
		SepiaUnder = true;

		mBackground = new FUICollider(this.Name + ".Collider", false);
		mBackground.SetParent(this);

		mDialog = new FNode(this.Name + ".Dialog");
		mDialog.SetParent(this);

		mDialogBackground = new FSlicedSprite(this.Name + ".DialogBackground", "DialogBackground004.png", -1);
		mDialogBackground.SetParent(mDialog);

		mRewardsButton = FUI.Buttons.AllocateStandardButton2(this.Name + ".ButtonRewards", HandleNextButton);
		mRewardsButton.SetParent(mDialog);

		mTitleBar = new FUITitleBar(this.Name + ".TitleBar");
		mTitleBar.SetParent(mDialog);

		mHighestRankAchieved = new FLabel(this.Name + ".HighestRankAchieved", "DefaultStyle", string.Empty, 48, true, true, false);
		mHighestRankAchieved.Color = FColorNames.Get("UIBody");
		mHighestRankAchieved.SetParent(mDialog);

		mRankIcon = new FSprite(this.Name + ".RankIcon", "RankIcon.png");
		mRankIcon.SetParent(mDialog);

		mRankLabel = new FLabel(this.Name + ".Rank", "DefaultStyleStroke", string.Empty, 48, true, true, false);
		mRankLabel.Color = FColorNames.Get("UIBody");
		mRankLabel.SetParent(mDialog);

		// Registered in the constructor, so rollover data and text can be filled in before the
		// page is ever shown.
		FApp.SeasonManager.AddOnPushSeasonRollOver(OnSeasonRollOver);
	}

	override public void LayoutPage()
	{
		base.LayoutPage();

		// All child offsets are relative to this fixed 750x550 box: the heading sits 160 below the
		// top, the icon 225 below the top, and the button 50 above the bottom.
		Vector2 sizeOfDialog = new Vector2(750, 550 );

		mBackground.SetSize(Futile.Screen.Size);
		mBackground.DockInside(this, InnerDock.C, Futile.Screen.Size, 0, 0);
		mDialog.DockInside(this, InnerDock.C, sizeOfDialog, 0, 0);
		mDialogBackground.DockInside(mDialog, InnerDock.C, sizeOfDialog, 0, 0);

		Vector2 sizeOfTitle = new Vector2(sizeOfDialog.x, FUITitleBar.cDefaultHeight);
		mTitleBar.Layout(sizeOfTitle);
		mTitleBar.DockInside(mDialog, InnerDock.T, sizeOfTitle, 0, -mTitleBar.ExteriorMargin);

		mHighestRankAchieved.DockInside(mDialog, InnerDock.T, new Vector2(sizeOfDialog.x, 48), 0, -160);
		mRankIcon.DockInside(mDialog, InnerDock.T, new Vector2(192, 150), 0, -225);
		// Same size as the icon and docked inside it, so the rank number is drawn over the icon.
		mRankLabel.DockInside(mRankIcon, InnerDock.T, new Vector2(192, 150), 0, 0);

		mRewardsButton.DockInside(mDialog, InnerDock.B, new Vector2(300, 96), 0, 50);
	}

	override protected void HandleUpdate()
	{
		base.HandleUpdate();

		// The button stays disabled while a transition runs. Missing player data keeps it disabled
		// only until five seconds after the dialog finished appearing.
		if(TransitionInInProgress || TransitionOutInProgress || (FApp.PlayerMeta == null && DateTime.UtcNow < mTimeoutTime))
	 	{
            mRewardsButton.Enable(false, false);
	 	}
        else
        {
            mRewardsButton.Enable(true, false);
        }
	}

	override public void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		LayoutPage();
		TransitionIn(mDialog);

		this.MarkDirtyRecursive();
	}

	protected override void OnCompleteTransitionIn(AbstractGoTween tween)
	{
		base.OnCompleteTransitionIn(tween);

		// Sets the five-second deadline that HandleUpdate compares against while player data is
		// missing.
		mTimeoutTime = DateTime.UtcNow.AddSeconds(5);
	}

	private void OnSeasonRollOver(PushSeasonRollOver response)
	{
		FSeasonManager.mHasRollOver = true;
		FSeasonManager.mShowedRollOver = false;

		mOldSeasonID = response.OldSeasonID;
		// Kept as ints and passed back unchanged to the meta manager in HandleNextButton.
		mOldSeasonScore = (int) response.OldScore;
		mOldSeasonPeakScore = (int) response.PeakScore;
		mNewSeasonID = response.NewSeasonID;
		mEligibleForRewards = response.EligibleForRewards;
		SetUpSeasonRolloverText();
	}

	protected void HandleNextButton(FUIButton button, FTouch touch)
	{
		// The dialog closes before the call is made; the rewards page appears only from the
		// callback.
		CloseDialog();
		FApp.MetaManager.CallApplySeasonRolloverChanges(mOldSeasonID, mOldSeasonScore, mOldSeasonPeakScore, mEligibleForRewards, mNewSeasonID, ShowRewards);
	}

	private void ShowRewards(FMetaCommand command, FMetaCommandResult result)
	{
		var rewardsResult = result as FMetaCommandApplySeasonRolloverChangesResult;
		// For any other result type, no rewards page is shown and mShowedRollOver stays false.
		if (rewardsResult == null)
			return;
		
		SetUpSeasonRewards(rewardsResult);
		
		FApp.HUD.PageRewards.AddRewards(mAwardedLoot, true);
		FApp.HUD.PageRewards.SetupDisplay(FLoc.Format("PageSeasonRollOver.SeasonRewards", mOldSeasonID), "Good");
		FApp.HUD.PageRewards.ShowStats = false;
		FApp.HUD.PageRewards.IsSeasonReward = true;
		FApp.HUD.PushPage(FApp.HUD.PageRewards);
		FSeasonManager.mShowedRollOver = true;
	}

	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UI.EndOfSeason");
		TransitionOut(mDialog);
	}

	internal void SetUpSeasonRolloverText()
	{
		int rank;

		// The rank and icon come from the peak score, not the final score of the old season.
		string iconPath = TangoMeta.FMeta.GetPregameRankIconForRankedScore(mOldSeasonPeakScore, out rank);
		mRankIcon.SetSprite(iconPath);
		mRankLabel.Text = rank.ToString();
		mHighestRankAchieved.Text = FLoc.GetString(this.Name + ".HighestRankAchieved");
		mTitleBar.Title = FLoc.Format(this.Name + ".SeasonOver", mOldSeasonID);
	}

	protected void SetUpSeasonRewards(FMetaCommandApplySeasonRolloverChangesResult results)
	{
		mAwardedLoot = results.LootResults;
		// Only the first ranked-score change is applied to player data. The loot is still shown
		// when there is none or player data is missing.
		var lootResultsRankedScore = results.LootResults.FirstOrDefault(x => x is FMetaChangeRankedScore);
		if (lootResultsRankedScore == null || FApp.PlayerMeta == null)
		{
			return;
		}
		FApp.PlayerMeta.HandleChangeSetRankedScore(lootResultsRankedScore as FMetaChangeRankedScore);
	}


}
