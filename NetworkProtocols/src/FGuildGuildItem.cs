/*
 * Builds one scroll-list row that shows a guild from leaderboard data, with its rank, tag and
 * name, and its member count against the guild size limit, plus a join or apply button. The
 * constructor creates every node with placeholder text. SetData stores the guild, fills the labels
 * and picks the button's text and colour. Layout places nodes only after a guild is stored.
 * Pressing the button plays a sound and sends an application, asking for confirmation first if the
 * player already has a pending application.
 */
using UnityEngine;

public class FGuildGuildItem : FUIScrollListItem
{
	protected FSlicedSprite mBackground;

	protected FUIButton mButtonJoin;

	protected FLabel mName;

	protected FLabel mRank;

	protected FSprite mRankSprite;

	protected FLabel mMemberCount;

	protected FSprite mMemberCountSprite;

	protected NetworkProtocols.GuildLeaderboardInfoForNetwork mGuildInfo;

	public FGuildGuildItem()
	{
		mBackground = new FSlicedSprite(base.Name + ".Background", "TextBackTitle.png");
		mBackground.ExpandToFill(this);
		mBackground.SetParent(this);
		mBackground.MoveToBottom();
		// The button starts with empty text and a green background, which SetData later replaces.
		mButtonJoin = FUI.Buttons.AllocateStandardButton2(string.Empty, HandleButtonJoin);
		mButtonJoin.SetBackground("SpindleButtonGreen.png");
		mButtonJoin.SetParent(this);
		mRankSprite = new FSprite(base.Name + ".Emblem", "IconArmor.48.png");
		mRankSprite.SetParent(this);
		mRank = new FLabel(base.Name + ".Rank", "DefaultStyleLight", "_GuildRank_", 36f, false, false, false);
		mRank.JustificationX = FNode.Sides.Left;
		mRank.SetParent(this);
		mName = new FLabel(base.Name + ".Name", "DefaultStyleLight", "_GuildName_", 44f, false, false, true);
		mName.SetParent(this);
		mName.JustificationX = FNode.Sides.Left;
		mMemberCountSprite = new FSprite(base.Name + ".Emblem", "MembersIcon.png");
		mMemberCountSprite.SetParent(this);
		mMemberCount = new FLabel(base.Name + ".MemberCount", "DefaultStyleLight", "_MemberCount_", 36f, false, false, false);
		mMemberCount.SetParent(this);
		mMemberCount.JustificationX = FNode.Sides.Right;
		mMemberCount.Wrap = true;
		MarkDirtyRecursive();
	}

	/// <summary>
	/// Left empty, so this row does not attach to the parent container's collider.
	/// </summary>
	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
	}

	public override void Layout()
	{
		// Until SetData has stored a guild, Layout does nothing and the nodes keep their earlier
		// placement.
		if (mGuildInfo != null)
		{
			Vector2 sz = new Vector2(48f, 48f);
			// The name width is what remains after two icon widths and the fixed spans
			// (264+80+60+64+100 = 568) are taken out; for an item 1200 wide that is 1200 - 96 -
			// 568 = 536, and its height is the item height less 24.
			Vector2 sz2 = new Vector2(base.ItemSize.x - 2f * sz.x - 264f - 80f - 60f - 64f - 100f, base.ItemSize.y - 24f);
			mName.DockInside(this, InnerDock.Left, sz2, 30f, 0f);
			mButtonJoin.DockInside(this, InnerDock.Right, new Vector2(264f, 80f), -12f, 0f);
			// The member icon is placed relative to the button, and the rank icon relative to the
			// member icon, so moving the button shifts both. Each count label sits above its icon.
			mMemberCountSprite.DockOutside(mButtonJoin, OuterDock.Left, sz, -150f, 0f);
			mMemberCount.DockOutside(mMemberCountSprite, OuterDock.TopCenter, new Vector2(100f, 60f), 20f, 0f);
			mRankSprite.DockOutside(mMemberCountSprite, OuterDock.Left, sz, -100f, 0f);
			mRank.DockOutside(mRankSprite, OuterDock.TopCenter, new Vector2(60f, 60f), 20f, 0f);
		}
	}

	public void SetData(NetworkProtocols.GuildLeaderboardInfoForNetwork guildInfo)
	{
		// A null guild is ignored, and the previous guild and texts stay as they were.
		if (guildInfo != null)
		{
			mGuildInfo = guildInfo;
			mName.Text = FLoc.Format("Guild.List.Name", mGuildInfo.Tag, mGuildInfo.Name);
			mRank.Text = mGuildInfo.Rank.ToString();
			// The second argument is the guild size limit, shown beside the count.
			mMemberCount.Text = FLoc.Format("Guild.List.MemberCount", mGuildInfo.MemberCount, FGuildManager.cMaxMemberCount);
			// Guilds accepting applications get a blue Apply button. Every other status gets a
			// green Join button.
			if (mGuildInfo.OpenStatus == NetworkProtocols.eGuildOpenStatus.AcceptingApplications)
			{
				mButtonJoin.SetText(FLoc.GetString("Guild.List.ButtonApply"));
				mButtonJoin.SetBackground("SpindleButtonBlue.png");
			}
			else
			{
				mButtonJoin.SetText(FLoc.GetString("Guild.List.ButtonJoin"));
				mButtonJoin.SetBackground("SpindleButtonGreen.png");
			}
		}
	}

	protected void HandleButtonJoin(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		SendApplyMessage();
	}

	/// <summary>
	/// Removes itself from the login-success actions before sending, so one registration triggers
	/// one application.
	/// </summary>
	protected void HandleRegisterSuccess()
	{
		FApp.HUD.PageRegister.RemoveLoginSuccessAction(HandleRegisterSuccess);
		SendApplyMessage();
		FApp.HUD.PageBlade.SetMode(FPageBlade.Modes.Social);
	}

	protected void SendApplyMessage()
	{
		if (mGuildInfo != null)
		{
			// If any application is already pending, the dialog names the guild of the first one.
			// A guild closed to applications uses the join wording, and any other guild uses the
			// apply wording.
			if (FApp.GuildManager.MyGuildApplications != null && FApp.GuildManager.MyGuildApplications.Count > 0)
			{
				NetworkProtocols.GuildApplication guildApp = FCoreUtil.First(FApp.GuildManager.MyGuildApplications);
				string text = (mGuildInfo.OpenStatus == NetworkProtocols.eGuildOpenStatus.ClosedNoApplications) ? FLoc.Format("Guild.PendingApplication.JoinDescription", guildApp.GuildName, mGuildInfo.Name) : FLoc.Format("Guild.PendingApplication.ApplyDescription", guildApp.GuildName, mGuildInfo.Name);
				FApp.HUD.OpenYesNoDialog(FLoc.GetString("Guild.PendingApplication.Title"), text, FLoc.GetString("YesButton"), delegate
				{
					// Runs only on Yes, and reads mGuildInfo at that moment. No passes a null
					// callback, so nothing is sent.
					FApp.GuildManager.SendGuildApplyMessage(mGuildInfo.Name, string.Empty);
				}, FLoc.GetString("NoButton"), null);
			}
			else
			{
				// With no pending applications, the application is sent at once with an empty
				// second argument.
				FApp.GuildManager.SendGuildApplyMessage(mGuildInfo.Name, string.Empty);
			}
		}
	}
}
