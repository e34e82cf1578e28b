using UnityEngine;

/// <summary>
/// The frame the social dialogs share: a dimmed screen that closes the dialog when tapped, the dialog
/// with its background, and a title bar with a close button. Subclasses lay out their content below
/// the title bar in LayoutPage.
/// </summary>
public abstract class FPageSocialDialog : FUIPage
{
	protected FUICollider mBackgroundCollider;
	protected FNode mDialog;
	protected FSlicedSprite mBackground;
	protected FUICollider mDialogCollider;
	protected FUITitleBar mTitleBar;
	protected Vector2 mSize;

	protected FPageSocialDialog(string name, string titleKey, Vector2 size) : base(name)
	{
		Modal = true;
		mSize = size;

		mBackgroundCollider = new FUICollider(Name + ".BackgroundCollider", false);
		mBackgroundCollider.SetParent(this);
		mBackgroundCollider.AddSignalRelease((collider, touch) => CloseDialog());

		mDialog = new FNode(Name + ".Dialog");
		mDialog.SetParent(this);
		mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png");
		mBackground.SetParent(mDialog);
		// Takes the taps on the dialog itself, so they never reach the background collider.
		mDialogCollider = new FUICollider(Name + ".DialogCollider", false);
		mDialogCollider.SetParent(mDialog);

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString(titleKey));
		mTitleBar.SetCloseButton(CloseDialog);
		mTitleBar.SetParent(mDialog);
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		Vector2 titleBarSize = new Vector2(mSize.x, FUITitleBar.cDefaultHeight);
		mDialog.DockInside(this, InnerDock.Center, mSize);
		mBackground.ExpandToFill(mDialog);
		mTitleBar.Layout(titleBarSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleBarSize, 0f, -mTitleBar.ExteriorMargin);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		LayoutPage();
		TransitionIn(mDialog);
	}

	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		TransitionOut(mDialog);
	}

	/// <summary>
	/// A label of the dialog; the subclass docks it in LayoutPage.
	/// </summary>
	protected FLabel AddLabel(string name, string text)
	{
		FLabel label = new FLabel(Name + "." + name, "DefaultStyleLight", text, 36f, true, true, false);
		label.Wrap = true;
		label.SetParent(mDialog);
		return label;
	}

	protected FUIButton AddButton(string key, System.Action<FUIButton, FTouch> onRelease)
	{
		FUIButton button = FUI.Buttons.AllocateStandardButton2(key, onRelease);
		button.SetParent(mDialog);
		return button;
	}

	/// <summary>
	/// A one-line text entry of the dialog; tapping it gives it the keyboard.
	/// </summary>
	protected FTextEntry AddTextEntry(string name, int maxLength)
	{
		FTextEntry entry = new FTextEntry(Name + "." + name, "DefaultStyleLight", 48f, HorizSide.Left, VertSide.Middle, maxLength, false, false);
		entry.SetParent(mDialog);
		return entry;
	}
}
