/*
 * A configurable modal dialog whose constructor builds only the full-screen collider, the
 * dialog-area collider and the dialog node. Callers then use the Setup methods to describe an
 * optional background, border, title bar, button and key actions, and finally call Finish. The
 * Setup methods only create or store parts; Layout is what parents and docks them, so changes made
 * after Finish appear only when Layout runs again. Each closing path (the button, the title-bar
 * close button, a screen tap when accepted, and Return or Escape with a handler) runs its
 * callbacks and then transitions mDialog out.
 */
using System;
using UnityEngine;

public class FPageMarketingDialog : FUIPage
{
	public FPageMarketingDialog(string name) : base(name)
	{
		// Child names below are built from Name, so an empty name falls back to OkDialog, giving
		// for example OkDialog.ScreenCollider.
		if (string.IsNullOrEmpty(Name))
		{
			Name = "OkDialog";
		}
		Modal = true;
		SepiaUnder = true;
		PlaySounds = true;
		ClipContents = false;

		mScreenCollider = new FUICollider(Name + ".ScreenCollider");
		mScreenCollider.SetParent(this);
		mScreenCollider.AddSignalRelease(HandleScreenColliderTouchRelease);

		mDialogCollider = new FUICollider(Name + ".DialogCollider");
		mDialogCollider.SetParent(this);
		mDialogCollider.AddSignalRelease(HandleDialogColliderTouchRelease);

		mDialog = new FNode(Name + ".Dialog");
		mDialog.SetParent(this);
	}

	protected FUICollider mScreenCollider;
	protected bool mColliderAcceptInput;
	protected FNode mDialog;
	protected FUICollider mDialogCollider;

	protected FSlicedSprite mBackground;
	protected FSlicedSprite mBackgroundBorder;
	protected FUITitleBar mTitleBar;
	protected FUIButton mButton;
	protected FUISpinner mSpinner;
	protected bool mFinalized;
	protected Vector2 mSize = Vector2.zero;
	protected int mBorderMargin = 32;
	protected int mTitlePointSize = 72;
	protected Vector2 mTitleSize = Vector2.zero;
	protected Vector2 mButtonSize = Vector2.zero;
	protected Vector2 mButtonOffset = Vector2.zero;
	protected FNode.InnerDock mButtonDock = FNode.InnerDock.BottomCenter;

	protected event Action mScreenColliderPress;
	/// <summary>
	/// Adding first removes the handler, so subscribing the same handler twice leaves one copy;
	/// SetupScreenCollider adds to the backing event directly and does not de-duplicate.
	/// </summary>
	public event Action ScreenColliderPress
	{
		add { mScreenColliderPress -= value; mScreenColliderPress += value; }
		remove { mScreenColliderPress -= value; }
	}

	protected event Action mCloseButtonPress;
	protected event Action mButtonPress;
	protected event Action mReturnPress;
	protected event Action mEscapePress;

	public FUIButton Button
	{
		get { return mButton; }
	}

	public bool PlaySounds { get; set; }
	public bool ClipContents { get; set; }

	/// <summary>
	/// This only creates the sprites and stores the size; they are parented and docked in Layout,
	/// and a second call replaces the earlier sprites.
	/// </summary>
	public void SetupBackground(Vector2 size, string backgroundName, string borderName, int borderMargin = 32)
	{
		mSize = size;
		mBorderMargin = borderMargin;

		if (!string.IsNullOrEmpty(backgroundName))
		{
			mBackground = new FSlicedSprite(Name + ".Background", backgroundName);
		}

		if (!string.IsNullOrEmpty(borderName))
		{
			mBackgroundBorder = new FSlicedSprite(Name + ".BackgroundBorder", borderName);
		}
	}

	public void SetupTitleBar(string text, Action closeAction, bool showCloseButton = true)
	{
		SetupTitleBar(text, string.Empty, 1f, FUITitleBar.cDefaultExteriorMargin, closeAction, showCloseButton);
	}

	/// <summary>
	/// The title bar is created once and reused on later calls; its close button goes through
	/// CloseButtonPress, and closeAction is removed before being added so repeated setup does not
	/// invoke it twice.
	/// </summary>
	public void SetupTitleBar(string text, string titleBarSprite, float titleBarAlpha, float titleBarExteriorMargin, Action closeAction, bool showCloseButton = true)
	{
		if (mTitleBar == null)
		{
			mTitleBar = new FUITitleBar(Name + ".TitleBar");
		}

		if (!string.IsNullOrEmpty(titleBarSprite))
		{
			mTitleBar.SetBackground(titleBarSprite, titleBarAlpha);
		}

		mTitleBar.SetTitle(text);
		mTitleBar.SetCloseButton(CloseButtonPress, showCloseButton);
		mTitleBar.ExteriorMargin = titleBarExteriorMargin;

		if (closeAction != null)
		{
			mCloseButtonPress -= closeAction;
			mCloseButtonPress += closeAction;
		}
	}

	/// <summary>
	/// When acceptInput is false, screen taps do nothing; press handlers accumulate across calls.
	/// </summary>
	public void SetupScreenCollider(bool acceptInput, Action press)
	{
		mColliderAcceptInput = acceptInput;
		if (press != null)
		{
			mScreenColliderPress += press;
		}
	}

	/// <summary>
	/// Each call builds a new button that is parented only in Layout; press handlers accumulate,
	/// while the Return and Escape handlers replace the earlier ones.
	/// </summary>
	public void SetupButton(string buttonText, Color buttonForegroundColor, string buttonBackgroundName, Vector2 buttonSize, FNode.InnerDock buttonDock, Vector2 buttonOffset,
		Action press, Action returnPress, Action escapePress)
	{
		mButton = new FUIButton(Name + ".Button");
		mButton.SetBackground(buttonBackgroundName);
		mButton.SetForegroundColor(buttonForegroundColor);
		mButton.SetText(buttonText, "DefaultStyleStroke", 36, 14);
		mButton.AddHandleRelease(HandleButtonRelease);

		mButtonSize = buttonSize;
		mButtonDock = buttonDock;
		mButtonOffset = buttonOffset;

		if (press != null)
		{
			mButtonPress += press;
		}

		mReturnPress = returnPress;
		mEscapePress = escapePress;
	}

	protected void HandleButtonRelease(FUIButton button, FTouch touch)
	{
		// Presses during a transition are ignored, so a tap while the dialog is already closing
		// does not fire the callbacks again.
		if (IsTransitioning)
		{
			return;
		}

		if (PlaySounds)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
		}

		if (mButtonPress != null)
		{
			mButtonPress();
		}

		TransitionOut(mDialog);
	}

	/// <summary>
	/// The handlers are replaced rather than added, and only when mDialog exists.
	/// </summary>
	public void SetupKeyActions(Action returnPress, Action escapePress)
	{
		if (mDialog != null)
		{
			mReturnPress = returnPress;
			mEscapePress = escapePress;
		}
	}

	/// <summary>
	/// The title bar always uses the default height and the dialog width, and it is pushed down by
	/// its exterior margin from the top edge.
	/// </summary>
	public virtual void Layout()
	{
		Vector2 titleBarSize = new Vector2(mSize.x, FUITitleBar.cDefaultHeight);

		mScreenCollider.DockInside(this, FNode.InnerDock.Center, Futile.Screen.Size);
		mDialogCollider.DockInside(this, FNode.InnerDock.Center, mSize);

		mDialog.DockInside(this, FNode.InnerDock.Center, mSize);
		mDialog.ClipToExtents = ClipContents;

		if (mBackground != null)
		{
			mBackground.SetParent(mDialog);
			mBackground.DockInside(mDialog, FNode.InnerDock.Center, mSize);
		}

		if (mTitleBar != null)
		{
			mTitleBar.SetParent(mDialog);
			mTitleBar.Layout(titleBarSize);
			mTitleBar.DockInside(mDialog, FNode.InnerDock.TopCenter, titleBarSize, 0, -mTitleBar.ExteriorMargin);
		}

		if (mBackgroundBorder != null)
		{
			mBackgroundBorder.SetParent(mDialog);
			mBackgroundBorder.DockInside(mBackground, FNode.InnerDock.Center, mSize);
		}

		if (mButton != null)
		{
			mButton.SetParent(mDialog);
			mButton.DockInside(mDialog, mButtonDock, mButtonSize, mButtonOffset);
		}
	}

	public void Finish()
	{
		Layout();
		MarkDirtyRecursive();
		mFinalized = true;
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		TransitionIn(mDialog);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
	}

	protected void HandleDialogColliderTouchRelease(FUICollider collider, FTouch touch)
	{
	}

	/// <summary>
	/// With input accepted, a tap anywhere on the screen collider fires the handlers and closes the
	/// dialog.
	/// </summary>
	protected void HandleScreenColliderTouchRelease(FUICollider collider, FTouch touch)
	{
		if (mColliderAcceptInput)
		{
			if (mScreenColliderPress != null)
			{
				mScreenColliderPress();
			}

			TransitionOut(mDialog);
		}
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
	}

	/// <summary>
	/// Return is checked before Escape; the method returns false when neither key was pressed or
	/// the pressed key has no handler.
	/// </summary>
	public override bool HandleInput()
	{
		if (Input.GetKeyDown(KeyCode.Return))
		{
			return HandleReturnKeyPress();
		}
		else if (Input.GetKeyDown(KeyCode.Escape))
		{
			return HandleEscapeKeyPress();
		}

		return false;
	}

	public void Close()
	{
		TransitionOut(mDialog);
	}

	protected void CloseButtonPress()
	{
		if (PlaySounds)
		{
			FApp.SoundManager.PlaySoundSet("UIButtonClose");
		}

		if (mCloseButtonPress != null)
		{
			mCloseButtonPress();
		}

		TransitionOut(mDialog);
	}

	/// <summary>
	/// Returns true only when a handler exists, after playing the sound, running the handler and
	/// starting the close transition.
	/// </summary>
	protected bool HandleReturnKeyPress()
	{
		if (mReturnPress != null)
		{
			if (PlaySounds)
			{
				FApp.SoundManager.PlaySoundSet("UIButton");
			}
			mReturnPress();
			TransitionOut(mDialog);
			return true;
		}
		return false;
	}

	protected bool HandleEscapeKeyPress()
	{
		if (mEscapePress != null)
		{
			if (PlaySounds)
			{
				FApp.SoundManager.PlaySoundSet("UIButton");
			}
			mEscapePress();
			TransitionOut(mDialog);
			return true;
		}
		return false;
	}

	/// <summary>
	/// The spinner is created only once, so repeated calls do nothing until TurnOffSpinner clears
	/// it.
	/// </summary>
	public void TurnOnSpinner()
	{
		if (mSpinner == null)
		{
			mSpinner = new FUISpinner();

			if (mSpinner != null)
			{
				// Spinner
				mSpinner.InitializeSpinner();
				mSpinner.SetParent(mDialog);
				mSpinner.DockCustom(
						mDialog, FNode.HorizSide.Right, -32,
						mDialog, FNode.HorizSide.Right, 32,
						mDialog, FNode.VertSide.Top, 32,
						mDialog, FNode.VertSide.Top, -32
					);
			}
		}
	}

	/// <summary>
	/// Clearing the reference lets a later TurnOnSpinner build a fresh spinner.
	/// </summary>
	public void TurnOffSpinner()
	{
		FNode.Cleanup(mSpinner);
		mSpinner = null;
	}

	/// <summary>
	/// Clears only the button, Return and Escape handlers; close and screen-collider handlers stay,
	/// and afterwards Return and Escape report unhandled.
	/// </summary>
	public void ClearActions()
	{
		mButtonPress = null;
		mReturnPress = null;
		mEscapePress = null;
	}
}
