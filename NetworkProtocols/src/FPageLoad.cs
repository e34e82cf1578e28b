/*
 * A full-screen modal loading page shows a black backdrop and key art, with a title, body text and
 * a spinner, plus either a cancel button or rotating tips but never both. Callers set Title and
 * Body, optionally call TurnOnCancelButton, and set CoroutineToWaitFor before the transition in
 * completes. The page then runs that coroutine and pops itself from the HUD when it ends. Adding
 * and removing the page each send an analytics fact carrying the title, body and time on stage.
 * Cancel-button changes and AllowTips both go through SyncTipState, which decides whether the tip
 * cycle runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FPageLoad : FUIPage
{
	/// <summary>
	/// The cancel button starts under mDialog, but UpdateCancelButton later moves it onto the key
	/// art or detaches it, depending on whether a cancel action is set.
	/// </summary>
	public FPageLoad(string name) : base(name)
	{
		SetDefaultTransitionInRight();
		Modal = true;

		mBackgroundCollider = new FUICollider("PageLoadCollider");
		mBackgroundCollider.SetParent(this);

		mDialog = new FNode("PageLoadDialog");
		mDialog.SetParent(this);

		mBackground = new FSprite("BlackSquare.png");
		mBackground.SetParent(mDialog);

		mBackground2 = new FSprite("AppLoadKeyArt.png");
		mBackground2.SetParent(mDialog);

		// mTitle and mBody are still empty here because field initializers run before this body;
		// the Title and Body setters fill the labels in later.
		mTitleLabel = new FLabel("DefaultStyleStroke", mTitle, 72, true, true);
		mTitleLabel.Color = FUI.Colors.UITitle;
		mTitleLabel.Justify(FNode.Sides.Middle, FNode.Sides.Center);
		mTitleLabel.SetParent(mDialog);

		mBodyLabel = new FLabel("DefaultStyleStroke", mBody, 48, true, true);
		mBodyLabel.Color = FColorNames.Get("UIBody");
		mBodyLabel.Justify(FNode.Sides.Middle, FNode.Sides.Center);
		mBodyLabel.SetParent(mDialog);

		mSpinner = new FUISpinner();
		mSpinner.InitializeSpinner();
		mSpinner.Color = FColorNames.Get("UIBody");
		mSpinner.SetParent(mDialog);

		mTipLabel = new FLabel("DefaultStyle", string.Empty, 36, true, true);
		mTipLabel.Color = FColorNames.Get("UIBody");
		mTipLabel.SetParent(mDialog);

		// This must come after mTipLabel exists, because the setter runs SyncTipState, which
		// returns early on a null label; with no cancel action set yet, this starts the tip cycle.
		AllowTips = true;

		mCancelButton = new FUIButton("Cancel");
		mCancelButton.SetBackground("SpindleButtonRed.png");
		mCancelButton.SetForegroundColor(FColorNames.Get("UITitle"));
		mCancelButton.SetText(FLoc.GetString("CancelButton"), "DefaultStyleStroke", 36, 14);
		mCancelButton.SetParent(mDialog);
		mCancelButton.AddHandleRelease(HandleCancelButtonRelease);

		mAddedToStageTime = DateTime.MinValue;
	}

	protected FPageOkDialog mWaitDialog;

	protected FUICollider mBackgroundCollider;
	protected FNode mDialog;
	protected FSprite mBackground;
	protected FSprite mBackground2;
	protected FLabel mTitleLabel;
	protected FLabel mBodyLabel;
	protected FLabel mTipLabel;
	protected FUISpinner mSpinner;
	protected FSlicedSprite mInnerBackground;
	protected FUIButton mCancelButton;
	protected Action mCancelButtonAction;

	/// <summary>
	/// When set, the page starts this coroutine after its transition in and closes itself once the
	/// coroutine finishes (see DoWaitForCoroutine).
	/// </summary>
	public IEnumerator CoroutineToWaitFor;

	protected string mTitle = string.Empty;
	/// <summary>
	/// Setting the title pushes it to the label at once, so it can change while the page is
	/// visible.
	/// </summary>
	public string Title
	{
		get { return mTitle; }
		set
		{
			mTitle = value;
			if (mTitleLabel != null)
			{
				mTitleLabel.Text = mTitle;
			}
		}
	}

	protected string mBody = string.Empty;
	public string Body
	{
		get { return mBody; }
		set
		{
			mBody = value;
			if (mBodyLabel != null)
			{
				mBodyLabel.Text = mBody;
			}
		}
	}

	/// <summary>
	/// Set when the page enters the stage and used to compute time on stage for the removal
	/// analytics fact.
	/// </summary>
	protected DateTime mAddedToStageTime = DateTime.MinValue;

	protected bool mAllowTips = true;
	public bool AllowTips
	{
		get { return mAllowTips; }
		set
		{
			mAllowTips = value;
			SyncTipState();
		}
	}

	public Action OnFullyVisible { get; set; }

	/// <summary>
	/// Sizes are tuned for a 1080-tall screen and factorY scales them, so on a 720-tall screen
	/// factorY is 0.667 and the key art is about 467 units square and sits 85 units below the top.
	/// </summary>
	public override void LayoutPage()
	{
		float factorY = Futile.Screen.Height / 1080f;

		base.LayoutPage();

		// The first step of layout...
		mBackgroundCollider.DockInside(this, FNode.InnerDock.Center, Futile.Screen.Size);
		mDialog.DockInside(this, FNode.InnerDock.Center, Futile.Screen.Size);

		mBackground.DockInside(mDialog, FNode.InnerDock.Center, new Vector2(Futile.Screen.Height * FApp.GetMaxAspectRatio(), Futile.Screen.Height));
		mBackground2.DockInside(mDialog, FNode.InnerDock.TopCenter, new Vector2(700 * factorY, 700 * factorY), 0, -128 * factorY);
		mCancelButton.DockInside(mDialog, FNode.InnerDock.BottomCenter, 200, 96, 0, 16);

		// The body sits 32 units above the cancel button and the title sits directly above the
		// body, so the text block follows the button's docked position.
		mBodyLabel.DockOutside(mCancelButton, FNode.OuterDock.Top, Futile.Screen.Width * 0.75f, 56, 0, 32);
		mTitleLabel.DockOutside(mBodyLabel, FNode.OuterDock.Top, Futile.Screen.Width * 0.75f, 82, 0, 0);

		mSpinner.DockInside(mDialog, FNode.InnerDock.BottomRight, 64, 64, -16, 16);
		mTipLabel.DockInside(mDialog, FNode.InnerDock.BottomCenter, Futile.Screen.Width, 128);

		// This runs last because it may detach or reparent the cancel button that was just docked,
		// and it also refreshes the tip state.
		UpdateCancelButton();
	}

	protected void UpdateCancelButton()
	{
		if (mCancelButtonAction == null)
		{
			mCancelButton.Unparent();
		}
		else
		{
			mCancelButton.SetParent(mBackground2);
			mCancelButton.MarkDirtyRecursive();
		}
		SyncTipState();
	}

	/// <summary>
	/// RemoveAllActions cancels any pending 10-second tip timer first, so repeated calls restart a
	/// single cycle instead of stacking several; it clears every action on the page, not only the
	/// tip timer.
	/// </summary>
	protected void SyncTipState()
	{
		if (mTipLabel == null)
		{
			return;
		}
		RemoveAllActions();
		if (mCancelButtonAction == null && AllowTips)
		{
			mTipLabel.SetParent(mDialog);
			SetupWaitForNextTip();
		}
		else
		{
			mTipLabel.Unparent();
		}
	}

	public void TurnOffCancelButton()
	{
		mCancelButtonAction = null;
		UpdateCancelButton();
	}

	public void TurnOnCancelButton(Action cancelAction)
	{
		mCancelButtonAction = cancelAction;
		UpdateCancelButton();
	}

	/// <summary>
	/// This only runs the caller's callback; the page is not closed here.
	/// </summary>
	protected void HandleCancelButtonRelease(FUIButton button, FTouch touch)
	{
		if (mCancelButtonAction != null)
		{
			mCancelButtonAction();
		}
	}

	public override void HandleAddedToStage()
	{
		DateTime timeTriggered = FApp.UtcNow;
		mAddedToStageTime = timeTriggered;

		TimeSpan timeSpan = timeTriggered - mAddedToStageTime;
		double duration = Math.Max(0d, timeSpan.TotalSeconds);

		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientPageLoad(
			FApp.MetaManager,
			"PageLoadAddedToStage",
			false,
			timeTriggered,
			mAddedToStageTime,
			duration,
			Title,
			Body);

		base.HandleAddedToStage();
		LayoutPage();

		TransitionIn(mDialog);
	}

	public override void HandleRemovedFromStage()
	{
		DateTime timeTriggered = FApp.UtcNow;
		// Math.Max clamps a negative span, for example from the clock stepping backwards, to zero
		// seconds.
		TimeSpan timeSpan = timeTriggered - mAddedToStageTime;
		double duration = Math.Max(0d, timeSpan.TotalSeconds);

		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientPageLoad(
			FApp.MetaManager,
			"PageLoadRemovedFromStage",
			true,
			timeTriggered,
			mAddedToStageTime,
			duration,
			Title,
			Body);

		base.HandleRemovedFromStage();

		if (mWaitDialog != null)
		{
			mWaitDialog = null;
		}
	}

	/// <summary>
	/// OnFullyVisible runs first and the waited-for coroutine starts after it; with no coroutine
	/// set, the page stays up until something else removes it.
	/// </summary>
	protected override void OnCompleteTransitionIn(AbstractGoTween tween)
	{
		base.OnCompleteTransitionIn(tween);
		if (OnFullyVisible != null)
		{
			OnFullyVisible();
		}

		if (CoroutineToWaitFor != null)
		{
			WaitForCoroutine(CoroutineToWaitFor);
		}
	}

	/// <summary>
	/// Shows a random tip, keeping the old text when none is returned, and schedules itself again
	/// after 10 seconds; the early returns end the cycle, and so does SyncTipState clearing
	/// actions.
	/// </summary>
	protected void SetupWaitForNextTip()
	{
		if (mCancelButtonAction != null)
		{
			// Don't show tips if we have a cancel button
			return;
		}

		if (!AllowTips)
		{
			return;
		}

		FTip tip = FTipManager.GetRandomTip();
		if (tip != null)
		{
			mTipLabel.Text = tip.Details;
		}

		FEntityActionSequence entityActionSequence = new FEntityActionSequence(new FEntityAction[] {
			new FEntityActionDelay(10f, false),
			new FEntityActionCallMethod(new Action(this.SetupWaitForNextTip), false)
		});

		AddAction(entityActionSequence);
	}

	/// <summary>
	/// The coroutine runs on this page while the waiter runs through FGameUtil, and the waiter pops
	/// the page once the coroutine finishes.
	/// </summary>
	public void WaitForCoroutine(IEnumerator coroutineToStart)
	{
		Coroutine coroutine = StartCoroutine(coroutineToStart);
		FGameUtil.StartCoroutine(DoWaitForCoroutine(coroutine));
	}

	/// <summary>
	/// Yielding a Coroutine makes Unity resume this routine only after that coroutine has
	/// completed.
	/// </summary>
	protected IEnumerator DoWaitForCoroutine(Coroutine coroutine)
	{
		// Wait for the routine in progress
		yield return coroutine;

		// Clear the flag so that we can be closed
		CoroutineToWaitFor = null;

		// Now let the next thing run in the queue...
		FApp.HUD.PopPage(this, false);
	}
}
