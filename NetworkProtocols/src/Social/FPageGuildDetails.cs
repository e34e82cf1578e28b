using NetworkProtocols;
using UnityEngine;

/// <summary>
/// A guild's public details, as the leaderboard lists it: name and tag, rank, members, ranked score
/// and how it takes new members.
/// </summary>
public class FPageGuildDetails : FPageSocialDialog
{
	protected FLabel mDetails;

	public FPageGuildDetails() : base("PageGuildDetails", "GuildDetails.Title", new Vector2(800f, 500f))
	{
		mDetails = AddLabel("Details", string.Empty);
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		mDetails.DockInside(mDialog, InnerDock.Center, new Vector2(mSize.x - 64f, mSize.y - 160f), 0f, -32f);
	}

	/// <summary>
	/// A null guild leaves the page as it was.
	/// </summary>
	public void SetData(GuildLeaderboardInfoForNetwork guildInfo)
	{
		if (guildInfo == null)
		{
			return;
		}

		mTitleBar.Title = FLoc.Format("Guild.List.Name", guildInfo.Tag, guildInfo.Name);
		mDetails.Text = FLoc.Format("GuildDetails.Details", guildInfo.Rank, FLoc.Format("Guild.List.MemberCount", guildInfo.MemberCount, FGuildManager.cMaxMemberCount),
			guildInfo.RankedScore, FPageGuildSettings.GetOpenStatusText(guildInfo.OpenStatus));
	}
}
