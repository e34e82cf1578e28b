using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A modal dialog: a background, a title, a body text, an optional picture and up to four buttons along its
/// foot. A button runs its action and closes the dialog; Return and Escape run the key actions (or press
/// the button the back button stands for). Build it with the Setup calls, then Finish, then push it.
/// </summary>
public class FPageOkDialog : FUIPage
{
	/// <summary>Which button the device's back button (Escape) presses.</summary>
	public enum AndroidBackButtonType { None, Button0, Button1 }

	static readonly Vector2 cButtonSize = new Vector2(300f, 96f);

	readonly FUICollider mScreenCollider;
	readonly FNode mDialog;
	readonly FUICollider mDialogCollider;
	readonly FSlicedSprite mBackground;
	readonly FSlicedSprite mTitleBackground;
	readonly FLabel mTitle;
	readonly FLabel mBody;
	readonly List<FUIButton> mButtons = new List<FUIButton>();
	readonly List<Action> mButtonActions = new List<Action>();
	FSprite mVisual;
	FUIButton mCloseButton;
	FUISpinner mSpinner;
	Vector2 mSize = new Vector2(1100f, 600f);
	float mMargin = 32f;
	Vector2 mVisualSize, mVisualOffset, mTextSize, mTextOffset, mButtonSize = cButtonSize;
	InnerDock mTextDock = InnerDock.Center;
	Vector2? mButton0Size, mButton0Offset;
	InnerDock mButton0Dock;
	Action mEnterAction, mEscapeAction, mScreenAction, mCloseAction;
	bool mClosing;

	public event Action Button0Press;
	public event Action Button1Press;

	public FPageOkDialog(string name) : base(name)
	{
		Modal = true;
		AndroidBackButton = AndroidBackButtonType.Button0;
		mScreenCollider = new FUICollider(name + ".ScreenCollider");
		mScreenCollider.AddSignalRelease((collider, touch) => { if (mScreenAction != null) RunAndClose(mScreenAction); });
		mScreenCollider.SetParent(this);
		mDialog = new FNode(name + ".Dialog");
		mDialog.SetParent(this);
		mBackground = new FSlicedSprite(name + ".Background", "DialogBackground004.png");
		mBackground.SetParent(mDialog);
		mDialogCollider = new FUICollider(name + ".DialogCollider");
		mDialogCollider.SetParent(mDialog);
		mTitleBackground = new FSlicedSprite(name + ".TitleBackground", "TextBackTitle.png");
		mTitleBackground.SetParent(mDialog);
		mTitle = new FLabel(name + ".Title", "DefaultStyleStroke", string.Empty, 48f);
		mTitle.Color = FUI.Colors.UITitle;
		mTitle.SetParent(mDialog);
		mBody = new FLabel(name + ".Body", "DefaultStyleLight", string.Empty, 36f);
		mBody.SetParent(mDialog);
	}

	public AndroidBackButtonType AndroidBackButton { get; set; }
	public bool ClipContents { get { return mDialog.ClipToExtents; } set { mDialog.ClipToExtents = value; } }
	public FUIButton Button0 { get { return GetButton(0); } }
	public FUIButton Button1 { get { return GetButton(1); } }
	public FUIButton Button2 { get { return GetButton(2); } }
	public FUIButton Button3 { get { return GetButton(3); } }

	FUIButton GetButton(int index) { return index < mButtons.Count ? mButtons[index] : null; }

	/// <summary>The dialog's size and background image; titleImage (when given) backs the title; margin keeps the contents off the edge.</summary>
	public void SetupBackground(Vector2 size, string image, string titleImage, int margin)
	{
		mSize = size;
		mMargin = margin;
		mBackground.SetSprite(image);
		if (!string.IsNullOrEmpty(titleImage))
			mTitleBackground.SetSprite(titleImage);
	}

	public void SetupVisual(FSprite visual, Vector2 size, Vector2 offset)
	{
		mVisual = visual;
		mVisualSize = size;
		mVisualOffset = offset;
		mVisual.SetParent(mDialog);
		mVisual.MoveToBottom();
		mBackground.MoveToBottom();
	}

	/// <summary>The title and the body text, the body in its point size and colour, placed at dock in a box of size moved by offset.</summary>
	public void SetupText(string title, string body, float pointSize, Color bodyColor, bool wrap, Vector2 size, Vector2 offset, InnerDock dock)
	{
		mTitle.Text = title;
		mBody.Text = body;
		mBody.PointSize = pointSize;
		mBody.Color = bodyColor;
		mBody.Wrap = wrap;
		mTextSize = size;
		mTextOffset = offset;
		mTextDock = dock;
	}

	public void SetBodyJustification(FNode.Sides x, FNode.Sides y) { mBody.Justify(x, y); }
	public void ShowTitleBarBackground(bool show) { mTitleBackground.Visible = show; }
	public void HideDetails() { mBody.Visible = false; }

	public void SetupSingleButton(string text, Action action)
	{
		AddButton(text, action, FColorNames.Get("UIBody"), "SpindleButtonGreen.png");
	}

	public void SetupSingleButton(string text, Color color, string background, Vector2 size, Action action, Action enterAction, Action escapeAction)
	{
		mButtonSize = size;
		AddButton(text, action, color, background);
		SetupKeyActions(enterAction, escapeAction);
	}

	/// <summary>Two buttons: yes (green) and no (red).</summary>
	public void SetupDoubleButton(string yesText, Action yesAction, string noText, Action noAction)
	{
		AddButton(yesText, yesAction, FColorNames.Get("UIBody"), "SpindleButtonGreen.png");
		AddButton(noText, noAction, FColorNames.Get("UIBody"), "SpindleButtonRed.png");
	}

	public void SetupQuadButton(string text0, Action action0, string text1, Action action1, string text2, Action action2, string text3, Action action3,
		Color color, string background, Vector2 size, Action enterAction, Action escapeAction)
	{
		mButtonSize = size;
		AddButton(text0, action0, color, background);
		AddButton(text1, action1, color, background);
		AddButton(text2, action2, color, background);
		AddButton(text3, action3, color, background);
		SetupKeyActions(enterAction, escapeAction);
	}

	void AddButton(string text, Action action, Color color, string background)
	{
		int index = mButtons.Count;
		FUIButton button = new FUIButton(Name + ".Button" + index);
		button.SetBackground(background);
		button.SetForegroundColor(color);
		button.SetText(text, "DefaultStyleStroke", 36f, 14f);
		button.AddHandleRelease((b, touch) => Press(index));
		button.SetParent(mDialog);
		mButtons.Add(button);
		mButtonActions.Add(action);
	}

	/// <summary>Moves the first button: its size, offset and the place of the dialog it docks to.</summary>
	public void SetButton0Aligment(Vector2 size, Vector2 offset, InnerDock dock)
	{
		mButton0Size = size;
		mButton0Offset = offset;
		mButton0Dock = dock;
	}

	public void SetButton0Visible(bool visible)
	{
		if (Button0 != null)
			Button0.Visible = visible;
	}

	public void SetButton0Text(string text)
	{
		if (Button0 != null)
			Button0.SetText(text);
	}

	/// <summary>A close button in the top right corner: it runs closeAction and closes.</summary>
	public void TurnOnCloseButton(bool on, Action closeAction)
	{
		mCloseAction = closeAction;
		if (mCloseButton == null)
		{
			mCloseButton = new FUIButton(Name + ".CloseButton");
			mCloseButton.SetBackground("SpindleButtonClose.png");
			mCloseButton.AddHandleRelease((b, touch) => RunAndClose(mCloseAction));
		}
		if (on)
			mCloseButton.SetParent(mDialog);
		else
			mCloseButton.Unparent();
	}

	/// <summary>With on, a tap outside the dialog runs the action and closes it.</summary>
	public void SetupScreenCollider(bool on, Action action)
	{
		mScreenAction = on ? (action ?? delegate { }) : null;
	}

	public void SetupKeyActions(Action enterAction, Action escapeAction)
	{
		mEnterAction = enterAction;
		mEscapeAction = escapeAction;
	}

	public void TurnOnSpinner()
	{
		if (mSpinner == null)
		{
			mSpinner = new FUISpinner();
			mSpinner.InitializeSpinner();
		}
		mSpinner.SetParent(mDialog);
	}

	public void TurnOffSpinner()
	{
		if (mSpinner != null)
			mSpinner.Unparent();
	}

	public string GetTitleText() { return mTitle.Text; }
	public void SetTitleText(string text) { mTitle.Text = text; }
	public string GetBodyText() { return mBody.Text; }
	public void SetBodyText(string text) { mBody.Text = text; }

	/// <summary>Forgets every action, so closing runs nothing.</summary>
	public void ClearActions()
	{
		for (int i = 0; i < mButtonActions.Count; i++)
			mButtonActions[i] = null;
		mEnterAction = mEscapeAction = mCloseAction = null;
		mScreenAction = mScreenAction != null ? delegate { } : null;
		Button0Press = Button1Press = null;
	}

	/// <summary>Lays the dialog out once it is built.</summary>
	public void Finish() { LayoutPage(); }

	public override void LayoutPage()
	{
		base.LayoutPage();
		mScreenCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		mDialog.DockInside(this, InnerDock.Center, mSize);
		mBackground.ExpandToFill(mDialog);
		mDialogCollider.ExpandToFill(mDialog);
		Vector2 titleSize = new Vector2(mSize.x - mMargin * 2f, FUITitleBar.cDefaultHeight);
		mTitleBackground.DockInside(mDialog, InnerDock.Top, titleSize, 0f, -mMargin);
		mTitle.DockInside(mDialog, InnerDock.Top, titleSize, 0f, -mMargin);
		if (mVisual != null)
			mVisual.DockInside(mDialog, InnerDock.Center, mVisualSize, mVisualOffset);
		Vector2 textSize = mTextSize == Vector2.zero ? new Vector2(mSize.x - mMargin * 2f, mSize.y / 2f) : mTextSize;
		mBody.DockInside(mDialog, mTextDock, textSize, mTextOffset);
		mBody.ClipWidth = textSize.x;
		if (mCloseButton != null)
			mCloseButton.DockInside(mDialog, InnerDock.TopRight, new Vector2(72f, 72f), -mMargin / 2f, -mMargin / 2f);
		float step = mSize.x / (mButtons.Count + 1);
		for (int i = 0; i < mButtons.Count; i++)
			mButtons[i].DockInside(mDialog, InnerDock.Bottom, mButtonSize, step * (i + 1) - mSize.x / 2f, mMargin);
		if (Button0 != null && mButton0Size.HasValue)
			Button0.DockInside(mDialog, mButton0Dock, mButton0Size.Value, mButton0Offset.Value);
		if (mSpinner != null)
			mSpinner.DockInside(mDialog, InnerDock.Bottom, new Vector2(96f, 96f), 0f, mMargin * 2f + mButtonSize.y);
		MarkDirtyRecursive();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		mClosing = false;
		LayoutPage();
		TransitionIn(mDialog);
	}

	public override void TransitionOut() { TransitionOut(mDialog); }

	/// <summary>Ends the way in at once (for a dialog shown just before the app stops updating).</summary>
	public void ForceTransitionComplete()
	{
		Go.killAllTweensWithTarget(mDialog);
		mDialog.Alpha = 1f;
		mDialog.Scale = 1f;
		OnCompleteTransitionIn(null);
	}

	/// <summary>Takes the dialog away; it leaves the stack when its transition out ends.</summary>
	public void Close()
	{
		if (mClosing)
			return;
		mClosing = true;
		if (OnStage)
			TransitionOut(mDialog);
	}

	void Press(int index)
	{
		if (mClosing || index >= mButtons.Count || !mButtons[index].Visible)
			return;
		RunAndClose(mButtonActions[index]);
		Action pressed = index == 0 ? Button0Press : index == 1 ? Button1Press : null;
		if (pressed != null)
			pressed();
	}

	void RunAndClose(Action action)
	{
		if (mClosing)
			return;
		Close();
		if (action != null)
			action();
	}

	/// <summary>Return runs the enter action (or presses the first button), Escape the escape action (or the back button's).</summary>
	public override bool HandleInput()
	{
		if (Input.GetKeyDown(KeyCode.Return))
		{
			if (mEnterAction != null)
				RunAndClose(mEnterAction);
			else
				Press(0);
			return true;
		}
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (mEscapeAction != null)
				RunAndClose(mEscapeAction);
			else if (AndroidBackButton != AndroidBackButtonType.None)
				Press(AndroidBackButton == AndroidBackButtonType.Button0 ? 0 : 1);
			return true;
		}
		return false;
	}
}
