using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A dialog's title strip: a background, the title label and an optional close button at its right end.</summary>
public class FUITitleBar : FNode
{
	public const float cDefaultHeight = 96f;
	public const float cDefaultExteriorMargin = 16f;

	readonly FSlicedSprite mBackground;
	readonly FLabel mTitle;
	FUIButton mCloseButton;

	public FUITitleBar(string name) : base(name)
	{
		mBackground = new FSlicedSprite(name + ".Background", "TitleBar.png");
		mBackground.SetParent(this);
		mTitle = new FLabel(name + ".Title", "DefaultStyleStroke", string.Empty, 48f);
		mTitle.SetParent(this);
	}

	/// <summary>How far the bar sticks out of the dialog it is docked to.</summary>
	public float ExteriorMargin { get; set; } = cDefaultExteriorMargin;
	public string Title { get { return mTitle.Text; } set { mTitle.Text = value; } }
	public FUIButton CloseButton { get { return mCloseButton; } }

	public void SetTitle(string title) { Title = title; }

	public void SetBackground(string element, float alpha)
	{
		mBackground.SetSprite(element);
		mBackground.Alpha = alpha;
	}

	/// <summary>A close button that runs the action when tapped.</summary>
	public void SetCloseButton(Action action, bool show = true)
	{
		if (mCloseButton == null)
		{
			mCloseButton = new FUIButton(Name + ".CloseButton");
			mCloseButton.SetBackground("SpindleButtonClose.png");
		}
		mCloseButton.ClearHandleRelease();
		mCloseButton.AddHandleRelease((button, touch) => action());
		ShowCloseButton(show);
	}

	public void ShowCloseButton(bool show)
	{
		if (show)
			mCloseButton.SetParent(this);
		else
			mCloseButton.Unparent();
	}

	public void SetCloseButtonAsBack() { mCloseButton.SetBackground("SpindleButtonBack.png"); }

	public void Layout(Vector2 size)
	{
		SetExtents(Position.x - size.x / 2f, Position.y - size.y / 2f, size.x, size.y);
		mBackground.ExpandToFill(this);
		mTitle.ExpandToFill(this, size.y, 0f);
		if (mCloseButton != null)
			mCloseButton.DockInside(this, InnerDock.Right, new Vector2(size.y, size.y));
	}
}

/// <summary>A turning wait indicator.</summary>
public class FUISpinner : FSprite
{
	public FUISpinner() : base("Spinner", "Spinner.png") { }

	/// <summary>Starts turning, a full turn a second.</summary>
	public void InitializeSpinner()
	{
		RemoveAllActions();
		AddAction(new FEntityActionRepeat(-1, new FEntityActionTweenPropertyByFloat(1f, "Rotation", -360f)));
	}
}

/// <summary>A bar filled to a percentage, with a back sprite, the fill and a mid fill that follows it.</summary>
public class FUIProgressBar : FNode
{
	readonly FSlicedSprite mBackground;
	readonly FSlicedSprite mForeground;
	readonly FSlicedSprite mMidground;

	public FUIProgressBar(string name, string background, string foreground, string midground) : base(name)
	{
		mBackground = new FSlicedSprite(name + ".Background", background);
		mBackground.SetParent(this);
		mMidground = new FSlicedSprite(name + ".Midground", midground);
		mMidground.SetParent(this);
		mForeground = new FSlicedSprite(name + ".Foreground", foreground);
		mForeground.SetParent(this);
	}

	public float Percentage { get; private set; }
	public Color DefaultForegroundColor { get { return mForeground.Color; } set { mForeground.Color = value; } }
	public Color DefaultMidgroundColor { get { return mMidground.Color; } set { mMidground.Color = value; } }

	public void SetBackgroundColor(Color color) { mBackground.Color = color; }
	public void SetForegroundColor(Color color) { mForeground.Color = color; }

	/// <summary>Fills the bar to a fraction 0..1; animate grows the fill over half a second.</summary>
	public void SetPercentage(float percentage, bool animate, bool midgroundOnly = false)
	{
		Percentage = Mathf.Clamp01(percentage);
		SelfResizeExtents();
		if (animate && !midgroundOnly)
		{
			float width = mForeground.ScaleX;
			mForeground.ScaleX = 0f;
			mForeground.AddAction(new FEntityActionTweenPropertyToFloat(0.5f, "ScaleX", width));
		}
	}

	public override void SelfResizeExtents()
	{
		base.SelfResizeExtents();
		mBackground.ExpandToFill(this);
		foreach (FSlicedSprite fill in new[] { mMidground, mForeground })
			fill.DockInside(this, InnerDock.Left, new Vector2(Size.x * Percentage, Size.y));
	}
}

/// <summary>Settings for the on-screen keyboard of a text entry.</summary>
public class FKeyboardOptions
{
	public static readonly FKeyboardOptions DefaultEmail = new FKeyboardOptions { Email = true };
	public static readonly FKeyboardOptions DefaultPassword = new FKeyboardOptions { Password = true };

	public bool Email;
	public bool Password;
}

/// <summary>
/// A one-line text input. Tapping it asks for focus; the focused entry takes typed text (HandleKeyInput),
/// Backspace deletes, Return finishes (the keyboard-finished handlers run).
/// </summary>
public class FTextEntry : FNode
{
	readonly FLabel mLabel;
	readonly FUICollider mCollider;
	readonly int mMaxLength;
	event Action<FNode, string> mKeyboardFinished;
	event Action<FNode> mWantFocus;

	public FTextEntry(string name, string font, float pointSize, HorizSide justificationX, VertSide justificationY, int maxLength, bool multiLine = false, bool autocorrect = true) : base(name)
	{
		mMaxLength = maxLength;
		Autocorrect = autocorrect;
		mLabel = new FLabel(name + ".Label", font, string.Empty, pointSize);
		mLabel.Justify((Sides)justificationX, (Sides)justificationY);
		mLabel.SetParent(this);
		mCollider = new FUICollider(name + ".Collider");
		mCollider.SetParent(this);
		mCollider.AddSignalRelease((collider, touch) => RequestFocus());
	}

	public string Text { get { return mLabel.Text; } set { mLabel.Text = value; } }
	public bool Autocorrect { get; private set; }
	public FKeyboardOptions KeyboardOptions { get; set; }
	public bool HasFocus { get { return Futile.Instance.FocusNode == this; } }

	public override bool CanGainFocus() { return true; }

	public void SetKeyboardAutocorrect(bool autocorrect) { Autocorrect = autocorrect; }

	/// <summary>Sets the text (cut to the maximum length); focus also gives the entry focus.</summary>
	public void SetText(string text, bool focus = false)
	{
		Text = text.Length > mMaxLength ? text.Substring(0, mMaxLength) : text;
		if (focus)
			Futile.Instance.AddFocusNode(this);
	}

	public void AddHandleAppKeyboardFinished(Action<FNode, string> handler) { mKeyboardFinished += handler; }
	public void AddHandleWantFocus(Action<FNode> handler) { mWantFocus += handler; }

	/// <summary>The want-focus handlers decide; with none the entry takes focus itself.</summary>
	void RequestFocus()
	{
		if (mWantFocus != null)
			mWantFocus(this);
		else
			Futile.Instance.AddFocusNode(this);
	}

	/// <summary>Typed text: added at the end, up to the maximum length.</summary>
	public virtual void HandleKeyInput(string input)
	{
		SetText(Text + input, false);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		Futile.Instance.AddSignalUpdate(HandleUpdate);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		Futile.Instance.RemoveFocusNode(this);
	}

	public override bool HandleInput()
	{
		if (!HasFocus)
			return false;
		if (Input.GetKeyDown(KeyCode.Backspace) && Text.Length > 0)
		{
			Text = Text.Substring(0, Text.Length - 1);
			return true;
		}
		if (Input.GetKeyDown(KeyCode.Return) && mKeyboardFinished != null)
		{
			mKeyboardFinished(this, Text);
			return true;
		}
		return false;
	}

	public override void SelfResizeExtents()
	{
		base.SelfResizeExtents();
		mLabel.ExpandToFill(this);
	}
}

/// <summary>Lays out its children one after another (StackChild) with a margin between them: in a row for the horizontal modes (DownLeft too, left to right), else in a column.</summary>
public class FNodeStack : FNode
{
	public enum Modes { Horizontal, Hbox, Vertical, Vbox, DownLeft, SideTop, RightToLeft, BottomToTopButtonsAtBottom, Even }

	readonly Modes mMode;
	readonly List<FNode> mStacked = new List<FNode>();
	readonly List<Vector2> mSizes = new List<Vector2>();
	readonly List<Vector2> mMargins = new List<Vector2>();

	public FNodeStack(string name, Modes mode, float margin = 0f) : base(name)
	{
		mMode = mode;
		BetweenItemDefaultMargin = margin;
	}

	public float BetweenItemDefaultMargin { get; set; }

	/// <summary>Adds a child of a size (and an extra margin) to the end of the stack; a child stacked already keeps its place and takes the new size.</summary>
	public void StackChild(FNode node, Vector2 size, Vector2 margin = default(Vector2))
	{
		node.SetParent(this);
		int index = mStacked.IndexOf(node);
		if (index < 0)
		{
			mStacked.Add(node);
			mSizes.Add(size);
			mMargins.Add(margin);
		}
		else
		{
			mSizes[index] = size;
			mMargins[index] = margin;
		}
		Restack();
	}

	public void ClearStack(bool cleanup = false)
	{
		foreach (FNode node in mStacked)
			if (cleanup)
				Cleanup(node);
			else
				node.Unparent();
		mStacked.Clear();
		mSizes.Clear();
		mMargins.Clear();
		Restack();
	}

	bool Horizontal { get { return mMode == Modes.Horizontal || mMode == Modes.Hbox || mMode == Modes.RightToLeft || mMode == Modes.DownLeft; } }

	/// <summary>Places the children along the stack's axis and sizes the stack around them, keeping its centre, or its dock where it was docked inside a node.</summary>
	void Restack()
	{
		bool horizontal = Horizontal;
		float length = 0f, across = 0f;
		for (int i = 0; i < mStacked.Count; i++)
		{
			length += (horizontal ? mSizes[i].x + mMargins[i].x : mSizes[i].y + mMargins[i].y) + (i > 0 ? BetweenItemDefaultMargin : 0f);
			across = Mathf.Max(across, horizontal ? mSizes[i].y : mSizes[i].x);
		}
		Vector2 size = horizontal ? new Vector2(length, across) : new Vector2(across, length);
		if (Redock != null)
			Redock(size);
		else
			SetExtents(Extents.center.x - size.x / 2f, Extents.center.y - size.y / 2f, size.x, size.y);
		float sign = mMode == Modes.RightToLeft || mMode == Modes.Vertical || mMode == Modes.Vbox || mMode == Modes.SideTop || mMode == Modes.Even ? -1f : 1f;
		float at = -length / 2f;
		for (int i = 0; i < mStacked.Count; i++)
		{
			float step = horizontal ? mSizes[i].x + mMargins[i].x : mSizes[i].y + mMargins[i].y;
			float middle = sign * (at + step / 2f);
			mStacked[i].DockInside(this, InnerDock.Center, mSizes[i], horizontal ? middle : 0f, horizontal ? 0f : middle);
			at += step + BetweenItemDefaultMargin;
		}
	}
}

/// <summary>A stack of text lines; lines added without their own size, font or point size take these.</summary>
public class FLineStackNode : FNodeStack
{
	public FLineStackNode(string name, Modes mode) : base(name, mode) { }

	public Vector2 DefaultSize { get; set; }
	public float DefaultPointSize { get; set; } = 36f;
	public string DefaultFont { get; set; } = "DefaultStyle";
}

/// <summary>An item of a scroll list: its list sizes it (ItemSize) and places it; Layout arranges its own nodes.</summary>
public class FUIScrollListItem : FNode
{
	public FUIScrollListItem() { }
	public FUIScrollListItem(string name) : base(name) { }

	public virtual Vector2 ItemSize { get; set; }
	public int PageNumber { get; set; }
	public FUIScrollListGrid List { get; set; }
	public virtual bool IsAllocated { get { return true; } }

	/// <summary>Builds the item's nodes; lists allocate an item before laying it out.</summary>
	public virtual void Allocate() { }
	public virtual void Layout() { }
	public virtual void SetParentContainerCollider(FUICollider parentCollider) { }
}

/// <summary>A list item that is a button.</summary>
public class FUIScrollListItemButton : FUIScrollListItem
{
	public FUIScrollListItemButton(string name) : base(name) { }
}

/// <summary>A list item holding a button that fills it.</summary>
public class FUIScrollListItemButton2 : FUIScrollListItem
{
	readonly FUIButton mButton;

	public FUIScrollListItemButton2(FUIButton button) : base(button.Name + ".Item")
	{
		mButton = button;
		mButton.SetParent(this);
	}

	public override void SelfResizeExtents() { mButton.ExpandToFill(this); }
}

/// <summary>
/// A clipped list of items laid out in a grid that scrolls along one axis: rows down the list (Vertical)
/// or columns across it (Horizontal); a page is one list length.
/// </summary>
public class FUIScrollListGrid : FNode
{
	public enum Orientations { Horizontal, Vertical }

	readonly Orientations mOrientation;
	readonly FNode mScrollNode;
	readonly FUICollider mCollider;
	Vector2 mItemSize;
	float mScroll;
	float mContentLength;

	public FUIScrollListGrid(string name, Orientations orientation = Orientations.Vertical, bool showScrollbar = true) : base(name)
	{
		mOrientation = orientation;
		ClipToExtents = true;
		mCollider = new FUICollider(name + ".Collider");
		mCollider.SetParent(this);
		mScrollNode = new FNode(name + ".ScrollNode");
		mScrollNode.SetParent(this);
	}

	public FUICollider Collider { get { return mCollider; } }
	public FNode NodeToScroll { get { return mScrollNode; } }
	public List<FUIScrollListItem> ListItems { get; } = new List<FUIScrollListItem>();
	public int NumberItems { get { return ListItems.Count; } }
	public Vector2 ItemMargin { get; set; }
	public Vector2 ItemInitPositionOffset { get; set; }
	public float DefaultAnimationSpeed { get; set; } = 1f;
	public bool AllowDragging { get; set; } = true;
	public bool CanScrollX { get; set; } = true;
	public bool CanScrollY { get; set; } = true;
	public bool Paginated { get; set; }
	public bool ItemsUseScrollNodeAsRootMotionParent { get; set; }
	public bool SizesSet { get; private set; }
	public float ExtendClippingMarginTop { get; set; }
	public float ExtendClippingMarginBottom { get; set; }
	public float ExtendClippingMarginLeft { get; set; }
	public float ExtendClippingMarginRight { get; set; }
	public Action ScrollCompleteAction { get; set; }
	public event Action ScrolledEvent;

	bool Vertical { get { return mOrientation == Orientations.Vertical; } }
	float PageLength { get { return Mathf.Max(1f, Vertical ? Size.y : Size.x); } }
	public int NumberPages { get { return Mathf.Max(1, Mathf.CeilToInt(mContentLength / PageLength - 0.001f)); } }
	public int CurrentPage { get { return Mathf.RoundToInt(mScroll / PageLength); } }
	public bool IsAtFirstPage { get { return CurrentPage <= 0; } }
	public bool IsAtLastPage { get { return CurrentPage >= NumberPages - 1; } }

	public FUIScrollListItem GetItem(int index) { return ListItems[index]; }

	public void AddItem(FUIScrollListItem item)
	{
		ListItems.Add(item);
		item.List = this;
		item.SetParent(mScrollNode);
		item.SetParentContainerCollider(mCollider);
	}

	public void RemoveItems(bool cleanup = true)
	{
		foreach (FUIScrollListItem item in ListItems)
			if (cleanup)
				Cleanup(item);
			else
				item.Unparent();
		ListItems.Clear();
		mContentLength = 0f;
		mScroll = 0f;
	}

	/// <summary>The list's size, the default item size and the scroll bar's size.</summary>
	public void UpdateSizes(Vector2 listSize, Vector2 itemSize, Vector2 scrollbarSize)
	{
		SetExtents(Position.x - listSize.x / 2f, Position.y - listSize.y / 2f, listSize.x, listSize.y);
		mCollider.ExpandToFill(this);
		mItemSize = itemSize;
		SizesSet = true;
	}

	/// <summary>The largest size up to listSize that holds a whole number of items (with their margins) each way.</summary>
	public Vector2 CreateSize(Vector2 listSize, Vector2 itemSize, Vector2 scrollbarSize)
	{
		int columns = Mathf.Max(1, (int)((listSize.x + ItemMargin.x) / (itemSize.x + ItemMargin.x)));
		int rows = Mathf.Max(1, (int)((listSize.y + ItemMargin.y) / (itemSize.y + ItemMargin.y)));
		return new Vector2(columns * (itemSize.x + ItemMargin.x) - ItemMargin.x, rows * (itemSize.y + ItemMargin.y) - ItemMargin.y);
	}

	/// <summary>Sizes (an item with no size of its own takes the list's item size), allocates and lays out the items in rows (or columns) from the top left; an item may change its ItemSize in Layout.</summary>
	public void LayoutListContents(bool resetScroll = true, bool animate = false)
	{
		Vector2 size = Size;
		float cellAcross = Vertical ? mItemSize.x + ItemMargin.x : mItemSize.y + ItemMargin.y;
		int perLine = Mathf.Max(1, (int)(((Vertical ? size.x : size.y) + (Vertical ? ItemMargin.x : ItemMargin.y)) / Mathf.Max(1f, cellAcross)));
		float along = 0f, lineLength = 0f;
		for (int i = 0; i < ListItems.Count; i++)
		{
			FUIScrollListItem item = ListItems[i];
			if (item.ItemSize.x <= 0f || item.ItemSize.y <= 0f)
				item.ItemSize = mItemSize;
			if (!item.IsAllocated)
				item.Allocate();
			Vector2 laidOut = item.ItemSize;
			item.DockInside(mScrollNode, InnerDock.Center, laidOut);
			item.Layout();
			int slot = i % perLine;
			if (slot == 0 && i > 0)
			{
				along += lineLength + (Vertical ? ItemMargin.y : ItemMargin.x);
				lineLength = 0f;
			}
			Vector2 itemSize = item.ItemSize;
			lineLength = Mathf.Max(lineLength, Vertical ? itemSize.y : itemSize.x);
			item.PageNumber = (int)(along / PageLength);
			Vector2 topLeft = new Vector2(-size.x / 2f, size.y / 2f) + ItemInitPositionOffset + (Vertical ? new Vector2(slot * cellAcross, -along) : new Vector2(along, -slot * cellAcross));
			item.DockInside(mScrollNode, InnerDock.Center, itemSize, topLeft.x + itemSize.x / 2f, topLeft.y - itemSize.y / 2f);
			if (itemSize != laidOut)
				item.Layout();
		}
		mContentLength = along + lineLength;
		if (resetScroll)
			SetScroll(0f);
	}

	void SetScroll(float scroll)
	{
		mScroll = Mathf.Clamp(scroll, 0f, Mathf.Max(0f, mContentLength - PageLength));
		mScrollNode.Position = Vertical ? new Vector2(0f, mScroll) : new Vector2(-mScroll, 0f);
		if (ScrolledEvent != null)
			ScrolledEvent();
		if (ScrollCompleteAction != null)
			ScrollCompleteAction();
	}

	/// <summary>A touch dragged across the list by delta (x right, y up) scrolls it along its axis, within its items.</summary>
	public void Drag(Vector2 delta) { SetScroll(mScroll + (Vertical ? delta.y : -delta.x)); }

	public float GetMaxScrollY() { return Vertical ? Mathf.Max(0f, mContentLength - PageLength) : 0f; }
	public void SetScrollPosition(Vector2 scroll) { SetScroll(Vertical ? scroll.y : scroll.x); }
	public void StopMovement() { }
	public void ScrollToTop() { SetScroll(0f); }
	public void ScrollToLeft() { SetScroll(0f); }
	public void ScrollToBottom() { SetScroll(mContentLength); }
	public void ScrollToPage(int page, bool animate = true) { SetScroll(page * PageLength); }
	public void ScrollToPreviousPage(bool animate = true) { ScrollToPage(CurrentPage - 1, animate); }
	public void ScrollToNextPage(bool animate = true) { ScrollToPage(CurrentPage + 1, animate); }

	/// <summary>Scrolls so the item's line starts the visible part of the list.</summary>
	public void ScrollToIndex(int index, bool animate = true)
	{
		if (index >= 0 && index < ListItems.Count)
		{
			Rect r = ListItems[index].Extents;
			SetScroll(Vertical ? Size.y / 2f - ItemInitPositionOffset.y - r.yMax : r.xMin + Size.x / 2f - ItemInitPositionOffset.x);
		}
	}

	public void ScrollIndexToLeft(int index) { ScrollToIndex(index, false); }

	public void SetRootMotionRecursiveThisAsRoot() { ItemsUseScrollNodeAsRootMotionParent = true; }
}
