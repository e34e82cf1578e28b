using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A hub page with named modes shown as tabs along its top and a contents area beside the hub's spindle.
/// Subclasses register their modes in AddTabs (asked once, when the page is made), lay out the current mode in
/// LayoutContent and react to a change in OnSetMode.
/// </summary>
public class FPageTabbed : FPageShell
{
	/// <summary>The share of the contents height a page's grid takes.</summary>
	public const float cGridScale = 0.75f;
	/// <summary>The contents height on a 1080 high screen, for scaling offsets.</summary>
	public const float cDefaultContentsHeight = 880f;
	const float cBottomMargin = 104f;

	readonly List<string> mModes = new List<string>();
	readonly bool mFullWidth;
	bool mTabsAdded;
	Vector2 mTabSize = new Vector2(256f, 96f);

	protected FNode mContents;
	/// <summary>The contents area: the screen less the tab strip, the bottom margin and (unless full width) the hub's spindle; known before the first layout, as SetFocusItem-style callers lay out contents early.</summary>
	protected Vector2 mContentsSize { get { return new Vector2(Futile.Screen.Width - (mFullWidth || FApp.HUD == null ? 0f : FApp.HUD.PageBlade.SpindleSize.x), Futile.Screen.Height - TabHeight - cBottomMargin); } }
	protected FNode mButtonTabNode;
	protected FSlicedSprite mButtonTabBackground;
	protected List<FPageTabbedTab> mButtonTabs = new List<FPageTabbedTab>();
	protected int mMode = -1;
	protected int mDefaultMode = -1;
	protected FPageOkDialog mWaitDialog;

	/// <summary>A page whose contents take the whole screen width (fullWidth) or leave room for the hub's spindle.</summary>
	public FPageTabbed(string name, bool fullWidth = false) : base(name, null, false)
	{
		Modal = false;
		mFullWidth = fullWidth;
		mContents = new FNode(name + ".Contents");
		mContents.SetParent(mDialog);
		mButtonTabNode = new FNode(name + ".Tabs");
		mButtonTabNode.SetParent(mDialog);
		mButtonTabBackground = new FSlicedSprite(name + ".TabsBackground", string.Empty);
		EnsureTabs();
	}

	public int Mode { get { return mMode; } }
	float TabHeight { get { return mButtonTabs.Count > 0 ? mTabSize.y : 0f; } }
	public string ModeName { get { return mMode >= 0 && mMode < mModes.Count ? mModes[mMode] : string.Empty; } }

	/// <summary>Registers the page's modes and tabs.</summary>
	protected virtual void AddTabs() { }

	void EnsureTabs()
	{
		if (mTabsAdded)
			return;
		mTabsAdded = true;
		AddTabs();
	}

	/// <summary>A new mode; the answer is its id.</summary>
	protected int AddMode(string name)
	{
		mModes.Add(name);
		return mModes.Count - 1;
	}

	protected FPageTabbedTab AllocateTabButton(string textKey, int mode, Action<FUIButton, FTouch> handler)
	{
		return new FPageTabbedTab(Name + ".Tab." + textKey, textKey, mode, handler);
	}

	/// <summary>Ends the tab set: the strip's background image (or none) and each tab's size.</summary>
	protected void FinishAddTabs(string background, float width, float height)
	{
		mTabSize = new Vector2(width, height);
		if (!string.IsNullOrEmpty(background))
		{
			mButtonTabBackground.SetSprite(background);
			mButtonTabBackground.SetParent(mButtonTabNode);
			mButtonTabBackground.MoveToBottom();
		}
		foreach (FPageTabbedTab tab in mButtonTabs)
			tab.SetParent(mButtonTabNode);
	}

	/// <summary>Switches to a mode by name; an empty or unknown name keeps the current mode (or takes the default).</summary>
	public void SetMode(string modeName, bool force)
	{
		EnsureTabs();
		int mode = mModes.IndexOf(modeName);
		SetMode(mode >= 0 ? mode : mMode >= 0 ? mMode : Math.Max(mDefaultMode, 0), force);
	}

	public void SetMode(int mode, bool force = false)
	{
		EnsureTabs();
		if (mode == mMode && !force)
			return;
		int oldMode = mMode;
		mMode = mode;
		OnSetMode(oldMode, mode);
	}

	/// <summary>The mode changed: the tabs and the contents are laid out again.</summary>
	protected virtual void OnSetMode(int oldMode, int currentMode)
	{
		LayoutTabs();
		LayoutContent();
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		EnsureTabs();
		mContents.DockInside(mDialog, InnerDock.TopRight, mContentsSize, 0f, -TabHeight);
		mButtonTabNode.DockInside(mDialog, InnerDock.TopRight, mContentsSize.x, TabHeight);
		LayoutTabs();
		LayoutContent();
	}

	/// <summary>Places the tabs from the left of the strip and marks the current one.</summary>
	protected void LayoutTabs()
	{
		mButtonTabBackground.ExpandToFill(mButtonTabNode);
		for (int i = 0; i < mButtonTabs.Count; i++)
		{
			mButtonTabs[i].DockInside(mButtonTabNode, InnerDock.Left, mTabSize, i * mTabSize.x, 0f);
			mButtonTabs[i].Select(mButtonTabs[i].Mode == mMode);
		}
		UpdateTabNewCounts();
	}

	protected virtual void LayoutContent() { }

	public void ShowTabs(bool show)
	{
		if (show)
			mButtonTabNode.SetParent(mDialog);
		else
			mButtonTabNode.Unparent();
	}

	/// <summary>Whether a mode holds something new (its tab shows a badge).</summary>
	protected virtual bool TabHasNewThing(int mode) { return false; }

	protected void UpdateTabNewCounts()
	{
		foreach (FPageTabbedTab tab in mButtonTabs)
			tab.SetNewCount(TabHasNewThing(tab.Mode) ? 1 : 0);
	}

	/// <summary>A new profile arrived from the meta server.</summary>
	protected virtual void OnPlayerMetaStateReceived() { UpdateTabNewCounts(); }

	public virtual void Refresh() { UpdateTabNewCounts(); }

	protected void ClearWaitDialog()
	{
		if (mWaitDialog == null)
			return;
		mWaitDialog.Close();
		mWaitDialog = null;
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		EnsureTabs();
		if (mMode < 0 && mModes.Count > 0)
			SetMode(Math.Max(mDefaultMode, 0), true);
		LayoutPage();
		FMetaManagerClient.PlayerMetaStateReceivedEvent -= OnPlayerMetaStateReceived;
		FMetaManagerClient.PlayerMetaStateReceivedEvent += OnPlayerMetaStateReceived;
		TransitionIn();
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		FMetaManagerClient.PlayerMetaStateReceivedEvent -= OnPlayerMetaStateReceived;
	}
}

/// <summary>A tab of a tabbed page: a button with a text (a string key), an optional icon and a "new" badge.</summary>
public class FPageTabbedTab : FNode
{
	readonly FUIButton mButton;
	readonly FSprite mIcon;
	readonly FSprite mCountBackground;
	readonly FLabel mCountLabel;
	string mTextKey;
	Vector2 mIconSize, mIconOffset;
	bool mIconLeft;

	public FPageTabbedTab(string name, string textKey, int mode, Action<FUIButton, FTouch> handler) : base(name)
	{
		Mode = mode;
		mButton = new FUIButton(name + ".Button");
		mButton.SetBackground("SpindleButtonTab.png");
		mButton.AddHandleRelease(handler);
		mButton.SetParent(this);
		mIcon = new FSprite(name + ".Icon", string.Empty);
		FApp.HUD.AllocateNewCount(name + ".New", out mCountLabel, out mCountBackground);
		SetText(textKey);
	}

	public int Mode { get; private set; }
	public FUIButton Button { get { return mButton; } }
	public FUICollider Collider { get { return mButton.Collider; } }

	/// <summary>Sets the tab's text from a string key.</summary>
	public void SetText(string textKey)
	{
		mTextKey = textKey;
		mButton.SetText(FLoc.GetString(textKey), "DefaultStyleStroke", 36f, 14f);
	}

	/// <summary>The text followed by a count in brackets (none when zero).</summary>
	public void SetTextWithCount(int count)
	{
		mButton.SetText(count > 0 ? FLoc.GetString(mTextKey) + " (" + count + ")" : FLoc.GetString(mTextKey));
	}

	public void SetTextJustify(Sides x, Sides y) { mButton.JustifyText(x, y); }
	public void SetTextOffset(float x, float y) { mButton.SetTextExtents(Size, new Vector2(x, y)); }

	/// <summary>An icon of a size at the left end of the tab (moved by x, y), or at the right end when not left.</summary>
	public void SetSprite(string image, Vector2 size, float x, float y, bool left)
	{
		mIcon.SetSprite(image);
		mIcon.SetParent(this);
		mIconSize = size;
		mIconOffset = new Vector2(left ? x : -x, y);
		mIconLeft = left;
		SelfResizeExtents();
	}

	public void SetEnabled(bool enabled) { mButton.Enable(enabled); }

	/// <summary>Marks the tab of the current mode.</summary>
	public void Select(bool selected) { mButton.SetBackground(selected ? "SpindleButtonTabSelected.png" : "SpindleButtonTab.png"); }

	/// <summary>The badge with the count of new things (hidden when zero).</summary>
	public void SetNewCount(int count)
	{
		mCountLabel.Text = count.ToString();
		if (count > 0)
			mCountBackground.SetParent(this);
		else
			mCountBackground.Unparent();
	}

	public override void SelfResizeExtents()
	{
		base.SelfResizeExtents();
		mButton.ExpandToFill(this);
		if (mIcon.HasParent)
			mIcon.DockInside(this, mIconLeft ? InnerDock.Left : InnerDock.Right, mIconSize, mIconOffset);
		mCountBackground.DockInside(this, InnerDock.TopRight, new Vector2(48f, 48f));
	}
}
