/*
 * Builds a plain scroll-list row for one guild, showing its rank, tag and name, its member count
 * against the guild size limit, and its ranked score, placed left to right. The guild is fixed
 * when the row is built. Layout docks each node to the right of the previous one, then calls
 * SetData, so the texts are filled only once Layout runs with a non-null guild.
 */
using UnityEngine;

public class FGuildLeaderboardItem : FUIScrollListItem
{
	protected FLabel mRankLabel;

	protected FLabel mNameLabel;

	protected FSprite mMemberCountSprite;

	protected FLabel mMemberCountLabel;

	protected FLabel mRankedScoreLabel;

	protected NetworkProtocols.GuildLeaderboardInfoForNetwork mGuildInfo;

	public FGuildLeaderboardItem(NetworkProtocols.GuildLeaderboardInfoForNetwork guildLeaderboardInfoForNetwork)
	{
		mGuildInfo = guildLeaderboardInfoForNetwork;
		mRankLabel = new FLabel(base.Name + ".Rank", "DefaultStyle", "_GuildRank_", 36f, false, false, true);
		mRankLabel.JustificationX = FNode.Sides.Left;
		mRankLabel.JustificationY = FNode.Sides.Bottom;
		mRankLabel.SetParent(this);
		mNameLabel = new FLabel(base.Name + ".Name", "DefaultStyle", "_GuildName_", 36f, false, false, true);
		mNameLabel.JustificationX = FNode.Sides.Left;
		mNameLabel.SetParent(this);
		mMemberCountSprite = new FSprite(base.Name + ".MemberCountSprite", "MembersIcon.png");
		mMemberCountSprite.SetParent(this);
		mMemberCountLabel = new FLabel(base.Name + ".MemberCount", "DefaultStyle", "_MemberCount_", 36f, true, false, true);
		mMemberCountLabel.SetParent(this);
		mRankedScoreLabel = new FLabel(base.Name + ".RankedScore", "DefaultStyle", "_MemberCount_", 36f, true, false, true);
		mRankedScoreLabel.SetParent(this);
	}

	public override void Layout()
	{
		if (mGuildInfo != null)
		{
			Vector2 sz = new Vector2(48f, 48f);
			Vector2 sz2 = new Vector2(400f, 80f);
			// Only the rank label is placed against the row itself. Each later node docks to the
			// right of the one before, so resizing one shifts the ones after it.
			mRankLabel.DockInside(this, InnerDock.Left, new Vector2(50f, 60f), 20f, 0f);
			mNameLabel.DockOutside(mRankLabel, OuterDock.Right, sz2, 0f, 0f);
			mMemberCountSprite.DockOutside(mNameLabel, OuterDock.Right, sz, 20f, 0f);
			mMemberCountLabel.DockOutside(mMemberCountSprite, OuterDock.Right, new Vector2(100f, 60f), 0f, 0f);
			mRankedScoreLabel.DockOutside(mMemberCountLabel, OuterDock.Right, new Vector2(200f, 60f), -12f, 0f);
			// The texts are rewritten on every layout pass, so they follow any change to the
			// stored guild's fields.
			SetData();
		}
	}

	/// <summary>
	/// Reads mGuildInfo with no null check. Layout calls it only after its own null check.
	/// </summary>
	public void SetData()
	{
		mRankLabel.Text = mGuildInfo.Rank.ToString();
		mNameLabel.Text = FLoc.Format("Guild.List.Name", mGuildInfo.Tag, mGuildInfo.Name);
		mMemberCountLabel.Text = FLoc.Format("Guild.List.MemberCount", mGuildInfo.MemberCount, FGuildManager.cMaxMemberCount);
		mRankedScoreLabel.Text = FLoc.Format("Guild.List.RankedScore", mGuildInfo.RankedScore);
		mRankLabel.UseRootMotion = false;
		mNameLabel.UseRootMotion = false;
		mRankedScoreLabel.UseRootMotion = false;
		mMemberCountLabel.UseRootMotion = false;
	}

	/// <summary>
	/// Left empty, so this row does not attach to the parent container's collider.
	/// </summary>
	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
	}
}
