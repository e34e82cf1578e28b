using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The marketing dialog of a campaign pack: the campaign's map with a title over it and the rewards the
/// campaign gives, each an icon (repeated and fanned out for several) with its title and details.
/// </summary>
public class FPageCampaignMarketingDialog : FPageMarketingDialog
{
	const float cRewardHeight = 160f;

	readonly FNodeStack mRewardStack;
	readonly List<FNode> mRewards = new List<FNode>();
	FSprite mLevelMap;
	FLabel mLevelMapTitle;
	Vector2 mLevelMapTitleOffset;

	public FPageCampaignMarketingDialog(string name) : base(name)
	{
		mRewardStack = new FNodeStack(Name + ".Rewards", FNodeStack.Modes.Vertical, 16f);
	}

	public void SetupLevelMapSprite(string levelMapName)
	{
		mLevelMap = new FSprite(Name + ".LevelMap", levelMapName);
	}

	/// <summary>The title over the map; a second call replaces it (e.g. with the level lock text).</summary>
	public void SetupLevelMapTitleLabel(string text, string font, float pointSize, Color color, bool wrap, Vector2 offset)
	{
		FNode.Cleanup(mLevelMapTitle);
		mLevelMapTitle = new FLabel(Name + ".LevelMapTitle", font, text, pointSize);
		mLevelMapTitle.Color = color;
		mLevelMapTitle.Wrap = wrap;
		mLevelMapTitleOffset = offset;
	}

	/// <summary>A reward row: iconCount copies of the icon, each shifted by the offset; the icon goes above the text, or beside it.</summary>
	public void AddReward(string title, string details, string icon, int iconCount, float iconOffsetX, float iconOffsetY, bool iconAbove)
	{
		FNode reward = new FNode(Name + ".Reward" + mRewards.Count);
		Vector2 iconSize = new Vector2(cRewardHeight - 32f, cRewardHeight - 32f);
		for (int i = 0; i < iconCount; i++)
		{
			FSprite copy = new FSprite(reward.Name + ".Icon" + i, icon);
			copy.SetParent(reward);
			copy.DockInside(reward, iconAbove ? InnerDock.Top : InnerDock.Left, iconSize, iconOffsetX * i, iconOffsetY * i);
		}
		FLabel titleLabel = new FLabel(reward.Name + ".Title", "DefaultStyle", title, 40f, false);
		titleLabel.Color = FColorNames.Get("UITitle");
		titleLabel.SetParent(reward);
		titleLabel.DockInside(reward, iconAbove ? InnerDock.Bottom : InnerDock.TopRight, new Vector2(420f, 48f), 0f, iconAbove ? 48f : 0f);
		FLabel detailsLabel = new FLabel(reward.Name + ".Details", "DefaultStyleLight", details, 32f, false);
		detailsLabel.Color = FColorNames.Get("UIBody");
		detailsLabel.Wrap = true;
		detailsLabel.SetParent(reward);
		detailsLabel.DockInside(reward, iconAbove ? InnerDock.Bottom : InnerDock.BottomRight, new Vector2(420f, 48f));
		mRewards.Add(reward);
	}

	public override void Layout()
	{
		base.Layout();
		Vector2 half = new Vector2(mSize.x / 2f - mBorderMargin, mSize.y - FUITitleBar.cDefaultHeight - 2f * mBorderMargin);
		if (mLevelMap != null)
		{
			mLevelMap.SetParent(mDialog);
			mLevelMap.DockInside(mDialog, InnerDock.Left, half, mBorderMargin, -FUITitleBar.cDefaultHeight / 2f);
		}
		if (mLevelMapTitle != null)
		{
			mLevelMapTitle.SetParent(mDialog);
			mLevelMapTitle.DockInside(mDialog, InnerDock.TopLeft, new Vector2(half.x, 64f), mBorderMargin + mLevelMapTitleOffset.x, -FUITitleBar.cDefaultHeight - mBorderMargin + mLevelMapTitleOffset.y);
		}
		mRewardStack.SetParent(mDialog);
		mRewardStack.DockInside(mDialog, InnerDock.Right, half, -mBorderMargin, 0f);
		mRewardStack.ClearStack();
		foreach (FNode reward in mRewards)
			mRewardStack.StackChild(reward, new Vector2(half.x, cRewardHeight));
	}
}
