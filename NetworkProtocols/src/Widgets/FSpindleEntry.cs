using System;
using UnityEngine;

/// <summary>
/// A button of the hub's spindle: an icon for one of the hub's modes with a rollover, a selected state and
/// a badge counting new things. A tap hands the mode to the hub. Its node name is its string key.
/// </summary>
public class FSpindleEntry : FNode
{
	readonly string mNameKey;
	readonly FUIButton mButton;
	readonly FSprite mIcon;
	readonly FSprite mCountBackground;
	readonly FLabel mCountLabel;
	Vector2 mIconSize;

	public FSpindleEntry(string nameKey, string rolloverTitleKey, string rolloverDetailsKey, FPageBlade.Modes mode, Action<FPageBlade.Modes> pressAction) : base(nameKey)
	{
		mNameKey = nameKey;
		Mode = mode;
		mButton = new FUIButton(nameKey + ".Button");
		mButton.SetBackground("SpindleButton.png");
		mButton.AddTooltipTextLine(rolloverTitleKey, true, FUI.Colors.UITitle);
		mButton.AddTooltipTextLine(rolloverDetailsKey, true, FUI.Colors.UIBody);
		mButton.TooltipDock = OuterDock.Right;
		mButton.AddHandleRelease((button, touch) => pressAction(Mode));
		mButton.SetParent(this);
		mIcon = new FSprite(nameKey + ".Icon", "Spindle" + mode + ".png");
		mIcon.SetParent(this);
		FApp.HUD.AllocateNewCount(nameKey + ".New", out mCountLabel, out mCountBackground);
	}

	public FPageBlade.Modes Mode { get; private set; }
	public FUICollider Collider { get { return mButton.Collider; } }
	public bool Selected { get; private set; }
	public int NewCount { get; private set; }

	/// <summary>The mode's name as the tours say it.</summary>
	public string GetFlowName() { return FLoc.GetString(mNameKey); }

	public void SetSizes(Vector2 buttonSize, Vector2 iconSize)
	{
		mIconSize = iconSize;
		SetExtents(Position.x - buttonSize.x / 2f, Position.y - buttonSize.y / 2f, buttonSize.x, buttonSize.y);
	}

	public void Enable(bool enable) { mButton.Enable(enable); }

	public void Select(bool selected)
	{
		Selected = selected;
		mButton.SetBackground(selected ? "SpindleButtonSelected.png" : "SpindleButton.png");
	}

	/// <summary>The badge with the count of new things (hidden when zero).</summary>
	public void SetNewCount(int count)
	{
		NewCount = count;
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
		mIcon.DockInside(this, InnerDock.Center, mIconSize);
		mCountBackground.DockInside(this, InnerDock.TopRight, new Vector2(48f, 48f));
	}
}

/// <summary>A small panel in a screen corner with a line of text (with the players online), optionally followed by dots that count up each second.</summary>
public class FMatchmakingPlayerCount : FNode
{
	public static readonly Vector2 cDefaultSize = new Vector2(480f, 96f);

	readonly FSlicedSprite mBackground;
	readonly FLabel mLabel;
	string mText = string.Empty;
	bool mUseDots;

	public FMatchmakingPlayerCount(string name) : base(name)
	{
		mBackground = new FSlicedSprite(name + ".Background", "TextBackTitle.png");
		mBackground.SetParent(this);
		mLabel = new FLabel(name + ".Label", "DefaultStyleLight", string.Empty, 32f);
		mLabel.Color = FUI.Colors.UIBody;
		mLabel.SetParent(this);
	}

	public string Text { get { return mLabel.Text; } }

	public void SetText(string text)
	{
		mText = text;
		UpdateLabel();
	}

	public void UseDots(bool useDots)
	{
		mUseDots = useDots;
		UpdateLabel();
	}

	/// <summary>The text with the players online (FServerGameManager) in its place, and the dots.</summary>
	void UpdateLabel()
	{
		string text = FLoc.FormatRaw(mText, FApp.ServerGameManager.PlayersOnline);
		mLabel.Text = mUseDots ? text + new string('.', 1 + (int)Time.time % 3) : text;
	}

	public void Layout()
	{
		mBackground.ExpandToFill(this);
		mLabel.ExpandToFill(this, 16f, 0f);
	}
}
