/*
 * Shows the player's gem pass and lets them claim the current day. HandleUpdate reruns the pass's
 * claim check on every update, rewriting the day label and enabling Claim only while a day is
 * claimable. A claim checks the same condition again and sends the claim command through
 * MetaManager. On a successful result that carries a player delta, it passes the delta's resource
 * changes to the rewards page and pushes that page. The dialog starts its exit as soon as the
 * command is sent.
 */
using System.Collections.Generic;
using System.Linq;
using TangoMeta;
using UnityEngine;

/// <summary>
/// The gem pass: which day of the pass it is, whether that day's gems are claimed, and Claim. A claim runs the
/// claim command and shows the day's gems on the rewards page.
/// </summary>
public class FPageGemPass : FUIPage
{
	static readonly Vector2 cDialogSize = new Vector2(900f, 600f);

	readonly FNode mDialog;
	readonly FSlicedSprite mBackground;
	readonly FUITitleBar mTitleBar;
	readonly FLabel mDayLabel;
	readonly FUIButton mClaimButton;

	public FPageGemPass(string name) : base(name)
	{
		Modal = true;
		TransitionStyle = TransitionStyles.Scale;
		mDialog = new FNode(Name + ".Dialog");
		mDialog.SetParent(this);
		mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png");
		mBackground.SetParent(mDialog);
		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("GemPass.VisibleName"));
		mTitleBar.SetCloseButton(Close, true);
		mTitleBar.SetParent(mDialog);
		mDayLabel = new FLabel(Name + ".Day", "DefaultStyle", string.Empty, 48f);
		mDayLabel.SetParent(mDialog);
		mClaimButton = FUI.Buttons.AllocateStandardButton2(Name + ".ButtonClaim", (button, touch) => HandleProcessClaimGemPassDay());
		mClaimButton.SetText(FLoc.GetString("Store.ClaimButton"));
		mClaimButton.SetParent(mDialog);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// Layout runs on every staging, against the page as it is then, and ends by starting the
		// dialog's entry transition.
		mDialog.DockInside(this, InnerDock.Center, cDialogSize);
		mBackground.ExpandToFill(mDialog);
		Vector2 titleSize = new Vector2(cDialogSize.x, FUITitleBar.cDefaultHeight);
		mTitleBar.Layout(titleSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleSize, 0f, -mTitleBar.ExteriorMargin);
		mDayLabel.DockInside(mDialog, InnerDock.Center, new Vector2(cDialogSize.x, 64f));
		mClaimButton.DockInside(mDialog, InnerDock.Bottom, new Vector2(300f, 96f), 0f, 32f);
		TransitionIn(mDialog);
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		FPlayerMeta playerMeta = FApp.PlayerMeta;
		// day starts at -1 so that when the && chain stops before DetermineClaimStatus, the label
		// takes the Expired branch and never touches playerMeta.GemPass.
		int period, day = -1;
		bool claimable = playerMeta != null && playerMeta.HasGemPass() && playerMeta.GemPass.DetermineClaimStatus(FApp.UtcNow, out period, out day);
		// day is zero-based: day 0 shows as day 1, day 6 as day 7.
		mDayLabel.Text = day < 0 ? FLoc.GetString("GemPass.Expired") : FLoc.Format("GemPass.ActiveClaimDay", day + 1, playerMeta.GemPass.PassType);
		mClaimButton.Enable(claimable);
	}

	/// <summary>Claims today's gems when the pass has a claimable day, and shows them; otherwise says why not.</summary>
	public void HandleProcessClaimGemPassDay()
	{
		FPlayerMeta playerMeta = FApp.PlayerMeta;
		int period, day;
		// Checked again at the moment of the press, since the button state comes from the last
		// update.
		if (playerMeta == null || !playerMeta.HasGemPass() || !playerMeta.GemPass.DetermineClaimStatus(FApp.UtcNow, out period, out day))
		{
			FApp.HUD.OpenOkDialog(FLoc.GetString("GemPass.NothingToClaim.Title"), FLoc.GetString("GemPass.NothingToClaim.Details"));
			return;
		}
		// A true from TryConcernBlock ends the claim before the sound or the command.
		if (FApp.MetaManager.TryConcernBlock())
			return;
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.MetaManager.CallClaimGemPassDay((command, result) =>
		{
			if (!result.WasSuccessful() || result.PlayerDelta == null)
			{
				FApp.HUD.OpenOkDialog(FLoc.GetString("GemPass.ClaimFailure.Title"), FLoc.GetString("GemPass.ClaimFailure.Details"));
				return;
			}
			// Only resource changes are kept; a delta holding a resource change and a gem pass
			// change passes just the resource one. Cast widens them to the base type that
			// AddRewards takes.
			List<FMetaChange> gems = result.PlayerDelta.Changes.OfType<FMetaChangeResource>().Cast<FMetaChange>().ToList();
			FApp.HUD.PageRewards.AddRewards(gems, true);
			FApp.HUD.PageRewards.SetupDisplay(FLoc.GetString("GemPass.VisibleName"), "Good");
			FApp.HUD.PageRewards.ShowStats = false;
			FApp.HUD.PushPage(FApp.HUD.PageRewards);
		});
		// Started outside the callback, so the dialog leaves whatever the result turns out to be;
		// the OnStage test skips it when the page is no longer shown.
		if (OnStage)
			TransitionOut(mDialog);
	}

	void Close()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		TransitionOut(mDialog);
	}
}
