/*
 * Builds the highlighted callout for a top-ranked guild: a trophy, a standing label, the guild
 * name, its member count and its ranked score, drawn over a border chosen by rank. SetData stores
 * the guild, fills the texts and swaps the border sprite. Layout docks each node from the previous
 * one, whether or not data is set. Releasing a touch on the callout opens a guild details page for
 * the stored guild.
 */
using UnityEngine;

public class FGuildLeaderboardCalloutItem : FNode
{
	protected FSlicedSprite mBackground;

	protected FUICollider mCollider;

	protected FSprite mTrophySprite;

	protected FLabel mCalloutPositionLabel;

	protected FLabel mNameLabel;

	protected FLabel mMemberCountLabel;

	protected FSprite mMemberCountSprite;

	protected FLabel mRankedScoreLabel;

	private NetworkProtocols.GuildLeaderboardInfoForNetwork mGuildInfo;

	public FGuildLeaderboardCalloutItem()
	{
		mBackground = new FSlicedSprite("Rank1Border.png");
		mBackground.ExpandToFill(this);
		mBackground.SetParent(this);
		// The collider is sized to the background, so a release anywhere on the callout opens the
		// details page.
		mCollider = new FUICollider("Background");
		mCollider.ExpandToFill(mBackground);
		mCollider.AddSignalRelease(HandleShowGuildDetails);
		mCollider.SetParent(this);
		mTrophySprite = new FSprite(base.Name + ".Trophy", "GuildTrophy.png");
		mTrophySprite.SetParent(this);
		mCalloutPositionLabel = new FLabel(base.Name + ".CalloutPosition", "DefaultStyleStroke", string.Empty, 48f, false, false, true);
		mCalloutPositionLabel.JustificationX = FNode.Sides.Right;
		mCalloutPositionLabel.JustificationY = FNode.Sides.Bottom;
		mCalloutPositionLabel.Color = FUI.Colors.UITitle;
		mCalloutPositionLabel.SetParent(this);
		mNameLabel = new FLabel(base.Name + ".Name", "DefaultStyle", string.Empty, 36f, false, false, true);
		mNameLabel.SetParent(this);
		mMemberCountSprite = new FSprite(base.Name + ".Emblem", "MembersIcon.png");
		mMemberCountSprite.SetParent(this);
		mMemberCountLabel = new FLabel(base.Name + ".MemberCount", "DefaultStyle", string.Empty, 36f, true, false, true);
		mMemberCountLabel.SetParent(this);
		mRankedScoreLabel = new FLabel(base.Name + ".RankedScore", "DefaultStyle", string.Empty, 36f, true, false, true);
		mRankedScoreLabel.SetParent(this);
		MarkDirtyRecursive();
	}

	public void Layout()
	{
		Vector2 sz = new Vector2(48f, 48f);
		Vector2 sz2 = new Vector2(400f, 80f);
		// The trophy is anchored inside on the left. Every other node chains from the position
		// label at the top right: name below it, icon below the name, then the member count and
		// score labels placed from the icon.
		mTrophySprite.DockInside(this, InnerDock.Left, new Vector2(150f, 150f), new Vector2(50f, 0f));
		mCalloutPositionLabel.DockInside(this, InnerDock.TopRight, new Vector2(250f, 80f), 60f, -6f);
		mNameLabel.DockOutside(mCalloutPositionLabel, OuterDock.BottomRight, sz2, new Vector2(0f, 30f));
		mMemberCountSprite.DockOutside(mNameLabel, OuterDock.BottomRight, sz, -120f, 0f);
		mMemberCountLabel.DockOutside(mMemberCountSprite, OuterDock.TopCenter, new Vector2(100f, 60f), 0f, 0f);
		mRankedScoreLabel.DockOutside(mMemberCountLabel, OuterDock.TopCenter, new Vector2(200f, 60f), 50f, 0f);
	}

	public void SetData(NetworkProtocols.GuildLeaderboardInfoForNetwork guildInfo)
	{
		if (guildInfo != null)
		{
			mGuildInfo = guildInfo;
			// The localisation key and the border sprite name are both built from the rank. For
			// rank 2 these are "Guild.Callout.Standing.2" and "Rank2Border.png". The constructor
			// starts with the rank 1 border.
			mCalloutPositionLabel.Text = FLoc.GetString("Guild.Callout.Standing." + mGuildInfo.Rank);
			mNameLabel.Text = FLoc.Format("Guild.List.Name", mGuildInfo.Tag, mGuildInfo.Name);
			mMemberCountLabel.Text = FLoc.Format("Guild.List.MemberCount", mGuildInfo.MemberCount, FGuildManager.cMaxMemberCount);
			mRankedScoreLabel.Text = FLoc.Format("Guild.List.RankedScore", mGuildInfo.RankedScore);
			mBackground.SetSprite("Rank" + mGuildInfo.Rank + "Border.png");
		}
	}

	/// <summary>
	/// Each release creates a new details page, stores it in the HUD's field in place of any
	/// earlier page, gives it this guild and pushes it.
	/// </summary>
	private void HandleShowGuildDetails(FUICollider arg1, FTouch arg2)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PageGuildDetails = new FPageGuildDetails();
		FApp.HUD.PageGuildDetails.SetData(mGuildInfo);
		FApp.HUD.PushPage(FApp.HUD.PageGuildDetails);
	}
}
