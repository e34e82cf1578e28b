/*
 * Shows a modal guild leaderboard dialog. The constructor builds the node tree and routes
 * leaderboard responses to LeaderboardChanged, which stores the guild list and calls
 * RebuildLeaderboard. RebuildLeaderboard puts the first three guilds into callouts and the rest
 * into scroll-grid rows. LayoutPage sizes everything, clears the grid and rebuilds it from the
 * stored list, so data that arrives before the first layout is kept and shown once sizes exist.
 * HandleAddedToStage lays out first, then fills the season and my-guild labels.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Net = NetworkProtocols;

public class FPageGuildLeaderboard : FUIPage
{
	/// <summary>
	/// Full-area touch catcher; releasing on it closes the dialog through HandleBackgroundRelease,
	/// and it is sized to mBackgroundSize rather than the whole dialog.
	/// </summary>
	protected FUICollider mBackground;
	protected FSlicedSprite mDialogBackground;
	/// <summary>
	/// mDialogSize is the fixed dialog node size; mBackgroundSize is the drawn and touchable area,
	/// which LayoutPage shrinks when the player has no guild.
	/// </summary>
	protected Vector2 mDialogSize;
	protected Vector2 mBackgroundSize;

	protected FNode mDialog;

	protected FUITitleBar mTitleBar;
	protected FLabel mSeasonEndLabel;

	protected FNode mGuildListNode;
	protected FLabel mGuildListNodeLabel;
	protected FSlicedSprite mGuildListBackground;
	protected FUIScrollListGrid mGuildsListGrid;
	/// <summary>
	/// Null until the first LeaderboardChanged; kept so that every relayout can rebuild rows from
	/// it.
	/// </summary>
	protected List<Net.GuildLeaderboardInfoForNetwork> mGuildListGuilds;
	protected Vector2 mGuildListItemSize = Vector2.zero;

	/// <summary>
	/// The three callouts take list entries 0, 1 and 2 in that order; any that get no entry are
	/// unparented.
	/// </summary>
	protected FGuildLeaderboardCalloutItem mFirstPlaceGuildCallout;
	protected FGuildLeaderboardCalloutItem mSecondPlaceGuildCallout;
	protected FGuildLeaderboardCalloutItem mThirdPlaceGuildCallout;

	protected FNode mNodeMyGuild;
	/// <summary>
	/// Also used to trim the background height when the my-guild panel is hidden.
	/// </summary>
	protected Vector2 mNodeMyGuildSize = Vector2.zero;
	protected FLabel mMyGuildNodeLabel;
	protected FSlicedSprite mMyGuildBackground;
	protected FLabel mMyGuildRankLabel;
	protected FLabel mMyGuildNameLabel;
	protected FSprite mMyGuildMemberCountSprite;
	protected FLabel mMyGuildMemberCountLabel;
	protected FLabel mMyGuildRankedScoreLabel;

	public FPageGuildLeaderboard(string name)
		: base(name)
	{
		TransitionStyle = TransitionStyles.Scale;
		Modal = true;
		SepiaUnder = true;

		mDialogSize = new Vector2(1600, 1000);
		mBackgroundSize = new Vector2(1600, 1000);
		mBackground = new FUICollider("Background", false);
		mBackground.SetParent(this);
		mBackground.AddSignalRelease(HandleBackgroundRelease);

		mDialog = new FNode("GuildLeaderboardDialog");
		mDialog.SetParent(this);

		// Left unparented here; LayoutPage parents it and moves it to the bottom so it draws
		// behind its siblings.
		mDialogBackground = new FSlicedSprite("DialogBackground004.png");

		mTitleBar = new FUITitleBar(Name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString("Social.GuildLeaderboard.Title", false));
		mTitleBar.SetCloseButton(CloseDialog, true);
		mTitleBar.SetParent(mDialog);

		mSeasonEndLabel = new FLabel("DefaultStyle", string.Empty, 48f);
		mSeasonEndLabel.Color = FColorNames.Get("UIBody");
		mSeasonEndLabel.SetParent(mDialog);

		mGuildListNode = new FNode(Name + ".TopGuildList");
		mGuildListNode.SetParent(mDialog);
		mGuildListBackground = new FSlicedSprite("DialogBackground004.png");
		mGuildListBackground.SetParent(mDialog);
		mGuildListNodeLabel = new FLabel(Name + ".GuildListNodeLabel", "DefaultStyleStroke", FLoc.GetString("Social.GuildLeaderboard.Top20", false), 48f);
		mGuildListNodeLabel.Color = FUI.Colors.UITitle;
		mGuildListNodeLabel.SetParent(mDialog);

		mGuildsListGrid = new FUIScrollListGrid(Name + ".GuildsList");
		mGuildsListGrid.SetParent(mDialog);
		mGuildListGuilds = null;
		mGuildListItemSize = Vector2.zero;

		mFirstPlaceGuildCallout = new FGuildLeaderboardCalloutItem();
		mFirstPlaceGuildCallout.SetParent(mDialog);
		mSecondPlaceGuildCallout = new FGuildLeaderboardCalloutItem();
		mSecondPlaceGuildCallout.SetParent(mDialog);
		mThirdPlaceGuildCallout = new FGuildLeaderboardCalloutItem();
		mThirdPlaceGuildCallout.SetParent(mDialog);

		mNodeMyGuildSize = new Vector2(800, 135);

		mNodeMyGuild = new FNode();
		mNodeMyGuild.SetParent(mDialog);
		mMyGuildBackground = new FSlicedSprite("DialogBackground004.png");
		mMyGuildBackground.SetParent(mNodeMyGuild);
		mMyGuildNodeLabel = new FLabel(Name + ".MyGuildNodeLabel", "DefaultStyleStroke", FLoc.GetString("Social.GuildLeaderboard.MyGuild", false), 36f, false, false, true);
		mMyGuildNodeLabel.Color = FUI.Colors.UITitle;
		mMyGuildNodeLabel.SetParent(mNodeMyGuild);

		mMyGuildRankLabel = new FLabel(Name + ".MyGuildRank", "DefaultStyle", string.Empty, 36f, false, false, true);
		mMyGuildRankLabel.SetParent(mNodeMyGuild);

		mMyGuildNameLabel = new FLabel(Name + ".MyGuildName", "DefaultStyle", string.Empty, 36f, false, false, true);
		mMyGuildNameLabel.JustificationX = FNode.Sides.Left;
		mMyGuildNameLabel.SetParent(mNodeMyGuild);

		mMyGuildMemberCountSprite = new FSprite("MembersIcon.png");
		mMyGuildMemberCountSprite.SetParent(mNodeMyGuild);
		mMyGuildMemberCountLabel = new FLabel(Name + ".MyGuildMemberCount", "DefaultStyle", string.Empty, 36f, false, false, false);
		mMyGuildMemberCountLabel.SetParent(mNodeMyGuild);

		mMyGuildRankedScoreLabel = new FLabel(Name + ".MyGuildRankedScore", "DefaultStyle", string.Empty, 36f, false, false, true);
		mMyGuildRankedScoreLabel.SetParent(mNodeMyGuild);

		// From here on, each leaderboard response reaches LeaderboardChanged.
		FApp.LeaderboardManager.AddOnLeaderboardInfoReceived(LeaderboardChanged);
	}

	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		TransitionOut(mDialog);
	}

	public override void LayoutPage()
	{
		base.LayoutPage();

		if (FApp.GuildManager.CurrentState == GuildManagerState.HasGuild)
		{
			mNodeMyGuild.SetParent(mDialog);
			mNodeMyGuild.DockInside(mDialog, FNode.InnerDock.BottomCenter, mNodeMyGuildSize, new Vector2(0, 24));
			mMyGuildBackground.ExpandToFill(mNodeMyGuild);
			mMyGuildNodeLabel.DockInside(mNodeMyGuild, FNode.InnerDock.TopCenter, new Vector2(200, 80), new Vector2(0, -8));
			mMyGuildRankLabel.DockInside(mNodeMyGuild, FNode.InnerDock.BottomLeft, new Vector2(50, 60), new Vector2(30, 12));
			mMyGuildNameLabel.DockOutside(mMyGuildRankLabel, FNode.OuterDock.Right, new Vector2(300, 80), new Vector2(6, 0));
			mMyGuildRankedScoreLabel.DockInside(mNodeMyGuild, FNode.InnerDock.BottomRight, new Vector2(200, 60), new Vector2(-10, 12));
			mMyGuildMemberCountLabel.DockOutside(mMyGuildRankedScoreLabel, FNode.OuterDock.Left, new Vector2(100, 60), new Vector2(0, 0));
			mMyGuildMemberCountSprite.DockOutside(mMyGuildMemberCountLabel, FNode.OuterDock.Left, new Vector2(48, 48), new Vector2(0, 0));

			// With a guild, the background covers the full dialog, including the bottom panel.
			mBackgroundSize = mDialogSize;
		}
		else
		{
			mNodeMyGuild.Unparent();
			// Without a guild the height drops by the panel height: 1000 - 135 = 865. The area is
			// top-docked, so the strip where the panel would sit is left uncovered. The width
			// stays as set, and the HasGuild branch restores the full size on a later layout.
			mBackgroundSize.y = mDialogSize.y - mNodeMyGuildSize.y;
		}

		mDialog.DockInside(this, FNode.InnerDock.Center, mDialogSize);

		mBackground.SetSize(mBackgroundSize);
		mBackground.DockInside(mDialog, FNode.InnerDock.TopCenter, mBackgroundSize);

		mDialogBackground.DockInside(mDialog, FNode.InnerDock.TopCenter, mBackgroundSize);
		mDialogBackground.SetParent(mDialog);
		// Must follow SetParent, because the reorder only applies among its siblings.
		mDialogBackground.MoveToBottom();

		Vector2 titleBarSize = new Vector2(mDialogSize.x, FUITitleBar.cDefaultHeight);
		mTitleBar.Layout(titleBarSize);
		mTitleBar.DockInside(mDialog, FNode.InnerDock.TopCenter, titleBarSize, 0, -mTitleBar.ExteriorMargin);
		// The label hangs below the title bar, 40 units lower.
		mSeasonEndLabel.DockOutside(mTitleBar, FNode.OuterDock.BottomCenter, 750, 100, 0, 40); // Only customize the Y location of this node because sometimes its text can vary greatly, so leave the X-Axis flexible.

		// The list panel is 55% by 65% of the dialog, 880 x 650, docked to the right edge with a
		// 24-unit inset.
		Vector2 listNodeSize = new Vector2(mDialogSize.x * 0.55f, mDialogSize.y * 0.65f);
		mGuildListNode.DockInside(mDialog, FNode.InnerDock.CenterRight, listNodeSize, new Vector2(-24, 0));
		mGuildListBackground.DockInside(mGuildListNode, FNode.InnerDock.Center, listNodeSize);
		mGuildListNodeLabel.DockInside(mGuildListNode, FNode.InnerDock.TopCenter, new Vector2(200, 100), new Vector2(0, 0));

		// The grid is 832 x 530. Each row is the grid width less the 32-unit scroll bar and 8
		// units of spacing: 832 - 32 - 8 = 792 wide, 60 tall.
		Vector2 guildListGridSize = new Vector2(mDialogSize.x * 0.52f, mDialogSize.y * 0.53f);
		mGuildsListGrid.DockInside(mGuildListNode, FNode.InnerDock.Center, guildListGridSize, new Vector2(0, -20));
		Vector2 guildScrollBarSize = new Vector2(32, guildListGridSize.y);
		mGuildListItemSize = new Vector2(guildListGridSize.x - guildScrollBarSize.x - 8, 60);

		// Layout clears the grid, so rows are rebuilt from the stored list once the sizes are
		// set.
		mGuildsListGrid.RemoveItems();
		mGuildsListGrid.UpdateSizes(guildListGridSize, mGuildListItemSize, guildScrollBarSize);
		mGuildsListGrid.ItemMargin = new Vector2(0, 4);
		// Before any data has arrived, the grid is only sized and left empty.
		if (mGuildListGuilds != null)
		{
			RebuildLeaderboard();
		}

		// The callouts stack down the left side at vertical offsets +225, 0 and -225, first place
		// on top.
		mFirstPlaceGuildCallout.DockInside(mDialog, FNode.InnerDock.CenterLeft, new Vector2(650, 200), new Vector2(32, 225));
		mSecondPlaceGuildCallout.DockInside(mDialog, FNode.InnerDock.CenterLeft, new Vector2(650, 200), new Vector2(32, 0));
		mThirdPlaceGuildCallout.DockInside(mDialog, FNode.InnerDock.CenterLeft, new Vector2(650, 200), new Vector2(32, -225));
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// Layout runs before the labels are filled, and it also sets the grid sizes that
		// RebuildLeaderboard checks.
		LayoutPage();

		// The labels are filled after LayoutPage, so their text is set on already positioned
		// nodes.
		mSeasonEndLabel.Text = FApp.SeasonManager.GetSeasonEndNotificationString();

		if (FApp.GuildManager.CurrentState == GuildManagerState.HasGuild)
		{
			mMyGuildRankLabel.Text = FApp.GuildManager.Details.Rank.ToString();
			// In the HasGuild state these reads use FApp.GuildManager.Details directly.
			mMyGuildNameLabel.Text = FLoc.Format("Guild.List.Name", FApp.GuildManager.Details.Tag, FApp.GuildManager.Details.Name);
			mMyGuildRankedScoreLabel.Text = FLoc.Format("Guild.List.RankedScore", FApp.GuildManager.Details.RankedScore);
			// The member count is shown out of the guild size limit.
			mMyGuildMemberCountLabel.Text = FLoc.Format("Guild.List.MemberCount", FApp.GuildManager.Details.MemberCount, FGuildManager.cMaxMemberCount);
		}

		TransitionIn(mDialog);

		MarkDirtyRecursive();
	}

	public void LeaderboardChanged(Net.ResponseGuildLeaderboardInfo info)
	{
		// RebuildLeaderboard only appends rows, so old rows are cleared before the list is
		// replaced.
		mGuildsListGrid.RemoveItems();

		mGuildListGuilds = info.GuildList;
		RebuildLeaderboard();
	}

	private void RebuildLeaderboard()
	{
		// Before the first layout the grid has no sizes. The stored list then waits, and
		// LayoutPage rebuilds from it once the sizes are set.
		if (!mGuildsListGrid.SizesSet)
		{
			return;
		}

		// A fresh list on each rebuild; callouts are taken from its front and removed as they are
		// filled.
		List<FGuildLeaderboardCalloutItem> calloutList = new List<FGuildLeaderboardCalloutItem>
		{
			mFirstPlaceGuildCallout,
			mSecondPlaceGuildCallout,
			mThirdPlaceGuildCallout
		};

		if (mGuildListGuilds != null)
		{
			for (int i = 0; i < mGuildListGuilds.Count; i++)
			{
				Net.GuildLeaderboardInfoForNetwork infoPacket = mGuildListGuilds[i];

				// FirstOrDefault gives null once all three callouts are used. Example: 20 guilds
				// fill the three callouts and 17 grid rows; 2 guilds fill the first two callouts
				// and leave the third unused.
				FGuildLeaderboardCalloutItem callout = calloutList.FirstOrDefault();
				if (callout != null)
				{
					// Re-parenting is needed because an earlier rebuild with fewer guilds may have
					// unparented this callout.
					callout.SetParent(mDialog);
					callout.SetData(infoPacket);
					callout.Layout();
					calloutList.Remove(callout);
				}
				else
				{
					FGuildLeaderboardItem item = new FGuildLeaderboardItem(infoPacket);
					item.Layout();
					mGuildsListGrid.AddItem(item);
				}
			}
			// The grid is laid out once after all rows are added, then scrolled back to the first
			// row.
			mGuildsListGrid.LayoutListContents();
			mGuildsListGrid.ScrollToTop();
		}

		// Any callout left unfilled is removed from the dialog; with no list, all three are
		// removed.
		for (int i = 0; i < calloutList.Count; i++)
		{
			calloutList[i].Unparent();
		}
	}

	//
	//	Handlers
	//
	protected void HandleBackgroundRelease(FUICollider collider, FTouch touch)
	{
		CloseDialog();
	}
}
