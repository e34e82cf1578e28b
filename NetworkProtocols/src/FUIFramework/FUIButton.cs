using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A touchable area. With no size of its own it covers its parent. A touch (FTouchManager.Tap) on the
/// topmost enabled collider under the point raises its press, then its release signals.
/// </summary>
public class FUICollider : FNode
{
	event Action<FUICollider, FTouch> mPress;
	event Action<FUICollider, FTouch> mRelease;
	event Action<FUICollider, FTouch> mCancel;

	public FUICollider(string name, bool showDebug = true) : base(name) { }

	public bool Enabled { get; set; } = true;
	/// <summary>A pass-through collider takes the touch and lets the colliders below take it too.</summary>
	public bool PassThrough { get; set; }
	public float ReleaseActivationDistance { get; set; } = float.MaxValue;
	public FUICollider ParentContainerCollider { get; private set; }

	/// <summary>The touchable rectangle in the parent's space.</summary>
	public Rect ColliderRect { get { return LocalRect.size == Vector2.zero && HasParent ? Parent.LocalRect : Extents; } }

	/// <summary>The touchable rectangle in the global space.</summary>
	public Rect HitRect { get { return LocalRect.size == Vector2.zero && HasParent ? Parent.RectIn(null) : RectIn(null); } }

	/// <summary>Whether a point of the stage's space (a touch's position) lies on the collider.</summary>
	public bool ContainsPoint(Vector2 position) { return HitRect.Contains(position); }

	public void SetSize(Vector2 size) { SetExtents(Position.x - size.x / 2f, Position.y - size.y / 2f, size.x, size.y); }

	public void SetParentContainerCollider(FUICollider parent) { ParentContainerCollider = parent; }

	public void AddSignalPress(Action<FUICollider, FTouch> handler) { mPress += handler; }
	public void RemoveSignalPress(Action<FUICollider, FTouch> handler) { mPress -= handler; }
	public void AddSignalRelease(Action<FUICollider, FTouch> handler) { mRelease += handler; }
	public void RemoveSignalRelease(Action<FUICollider, FTouch> handler) { mRelease -= handler; }
	public void AddSignalCancel(Action<FUICollider, FTouch> handler) { mCancel += handler; }

	/// <summary>The tooltip's text lines, shown beside the collider on the TooltipDock side while it is hovered.</summary>
	public List<string> TooltipLines { get; } = new List<string>();
	public OuterDock TooltipDock { get; set; } = OuterDock.Top;
	public bool TooltipFlippedX { get; set; }

	public void ClearTooltip() { TooltipLines.Clear(); }
	public void AddTooltipTextLine(string text, bool localize, Color color) { TooltipLines.Add(localize ? FLoc.GetString(text) : text); }

	internal void Press(FTouch touch)
	{
		mPressPosition = touch.Position;
		if (mPress != null)
			mPress(this, touch);
	}

	/// <summary>A release farther than ReleaseActivationDistance from the press cancels instead.</summary>
	internal void Release(FTouch touch)
	{
		Action<FUICollider, FTouch> signal = Vector2.Distance(mPressPosition, touch.Position) <= ReleaseActivationDistance ? mRelease : mCancel;
		if (signal != null)
			signal(this, touch);
	}

	/// <summary>The touch was taken away (a scroll list took its move): the cancel handlers run.</summary>
	internal void Cancel(FTouch touch)
	{
		if (mCancel != null)
			mCancel(this, touch);
	}

	Vector2 mPressPosition;
}

/// <summary>A button: background and foreground sprites, a label, and a collider covering it; its release handlers run when it is tapped while enabled.</summary>
public class FUIButton : FNode
{
	public static readonly Vector2 DefaultSize = new Vector2(256f, 96f);

	readonly FUICollider mCollider;
	readonly FSlicedSprite mBackground;
	readonly FSprite mForeground;
	FLabel mLabel;
	event Action<FUIButton, FTouch> mRelease;

	public FUIButton(string name) : base(name)
	{
		mBackground = new FSlicedSprite(name + ".Background", string.Empty);
		mBackground.SetParent(this);
		mForeground = new FSprite(name + ".Foreground", string.Empty);
		mForeground.SetParent(this);
		mCollider = new FUICollider(name + ".Collider");
		mCollider.SetParent(this);
		mCollider.AddSignalRelease((collider, touch) => HandleRelease(touch));
	}

	public FUICollider Collider { get { return mCollider; } }
	public FLabel Label { get { return mLabel; } }
	public string Text { get { return mLabel != null ? mLabel.Text : string.Empty; } }
	public bool Enabled { get; private set; } = true;
	public bool WantsFocus { get; set; }
	public string FocusBackgroundSprite { get; set; }
	public string NonFocusBackgroundSprite { get; set; }
	public Color ForegroundColor { get; private set; } = Color.white;
	public Color AdditiveTintColor { get; set; }
	public Color BackgroundColorPressed { get; set; } = Color.white;
	public Color ForegroundColorPressed { get; set; } = Color.white;
	public Vector2 ColliderScale { get; set; } = Vector2.one;
	public Vector2 ScaleNormal { get; set; } = Vector2.one;
	public Vector2 ScalePressed { get; set; } = Vector2.one;
	public bool Flashing { get; private set; }
	public OuterDock TooltipDock { get { return mCollider.TooltipDock; } set { mCollider.TooltipDock = value; } }

	public override bool CanGainFocus() { return WantsFocus && Enabled; }

	public void SetBackground(string element) { mBackground.SetSprite(element); }
	public void SetForeground(string element) { mForeground.SetSprite(element); }

	public void SetForegroundColor(Color color)
	{
		ForegroundColor = color;
		if (mLabel != null)
			mLabel.Color = color;
	}

	public void SetText(string text)
	{
		if (mLabel == null)
			SetText(text, "DefaultStyle", 36f);
		mLabel.Text = text;
	}

	/// <summary>Sets the label's text and font; the label fills the button less the margin on each side.</summary>
	public void SetText(string text, string font, float pointSize = 36f, float margin = 0f)
	{
		if (mLabel == null)
		{
			mLabel = new FLabel(Name + ".Label", font, text, pointSize);
			mLabel.SetParent(this);
		}
		mLabel.Text = text;
		mLabel.PointSize = pointSize;
		mLabel.Color = ForegroundColor;
		mTextMargin = margin;
		SelfResizeExtents();
	}

	public void SetTextWrap(bool wrap) { mLabel.Wrap = wrap; }
	public void JustifyText(Sides x, Sides y) { mLabel.Justify(x, y); }

	public void SetTextExtents(Vector2 size, Vector2 offset)
	{
		mTextSize = size;
		mTextOffset = offset;
		SelfResizeExtents();
	}

	/// <summary>Keeps the sprites over the whole button and the label in its place when the button is resized.</summary>
	public override void SelfResizeExtents()
	{
		base.SelfResizeExtents();
		mBackground.ExpandToFill(this);
		mForeground.ExpandToFill(this);
		if (mLabel != null && mTextSize != Vector2.zero)
			mLabel.DockInside(this, InnerDock.Center, mTextSize, mTextOffset);
		else if (mLabel != null)
			mLabel.ExpandToFill(this, mTextMargin, 0f);
	}

	float mTextMargin;
	Vector2 mTextSize;
	Vector2 mTextOffset;

	public void AddHandleRelease(Action<FUIButton, FTouch> handler) { mRelease += handler; }
	public void RemoveHandleRelease(Action<FUIButton, FTouch> handler) { mRelease -= handler; }
	public void ClearHandleRelease() { mRelease = null; }

	/// <summary>A disabled button still takes touches (nothing below gets them) but runs no handler.</summary>
	public void Enable(bool enable, bool showState = true) { Enabled = enable; }
	public void Disable(bool disable, bool showState = true) { Enabled = !disable; }

	public void Flash() { Flashing = true; }
	public void ClearFlash() { Flashing = false; }

	public void ClearTooltip() { mCollider.ClearTooltip(); }
	public void AddTooltipTextLine(string text, bool localize, Color color) { mCollider.AddTooltipTextLine(text, localize, color); }
	public void AddSmartTooltipLine(string key) { mCollider.AddTooltipTextLine(key, true, Color.white); }
	public void SetTooltipFlippedX(bool flipped) { mCollider.TooltipFlippedX = flipped; }

	protected virtual void HandleRelease(FTouch touch)
	{
		if (Enabled && mRelease != null)
			mRelease(this, touch);
	}
}

/// <summary>A button with a checked state, flipped by each tap before the handlers run.</summary>
public class FUIToggleButton : FUIButton
{
	string mChecked;
	string mUnchecked;
	bool mIsChecked;

	public FUIToggleButton(string name) : base(name) { }

	public bool Checked
	{
		get { return mIsChecked; }
		set { mIsChecked = value; base.SetForeground(value ? mChecked : mUnchecked); }
	}

	public new void SetForeground(string element) { mChecked = element; Checked = mIsChecked; }
	public void SetForegroundUnchecked(string element) { mUnchecked = element; Checked = mIsChecked; }

	/// <summary>Sets the text beside the check box: width wide, moved along x by offset, wrapped when asked.</summary>
	public void SetText(string text, string font, float pointSize, float width, bool wrap, float offset)
	{
		SetText(text, font, pointSize);
		SetTextExtents(new Vector2(width, pointSize), new Vector2(offset, 0f));
		SetTextWrap(wrap);
	}

	protected override void HandleRelease(FTouch touch)
	{
		if (Enabled)
			Checked = !Checked;
		base.HandleRelease(touch);
	}
}
