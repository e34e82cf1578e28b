/*
 * Extends the social player details page with promote, demote, kick and leave buttons for guild
 * members. SetData replaces the details text with the member's rank name. UpdateButtons picks
 * which buttons are shown and which are greyed from the viewed member's rank and the viewer's own
 * rank. Each handler re-checks the same ranks and either shows a timed error or sends a guild
 * manager request and closes the page. When a leader promotes an officer, a confirmation dialog
 * comes first, and HandleConfirmLeaderSwitch sends the leader assignment.
 */
using UnityEngine;

using Net = NetworkProtocols;

public class FPageGuildMemberDetails : FPageSocialPlayerDetails
{
	/// <summary>
	/// Promote, demote and kick start parented to mBackground; UpdateButtons unparents them when
	/// they don't apply.
	/// </summary>
	protected FUIButton mButtonPromote;
	protected FUIButton mButtonDemote;
	protected FUIButton mButtonKick;
	/// <summary>
	/// Not parented in the constructor; only the own-entry branch of UpdateButtons adds it.
	/// </summary>
	protected FUIButton mLeaveButton;

	public FPageGuildMemberDetails() : base("GuildMemberDetails")
	{
		mLeaveButton = FUI.Buttons.AllocateStandardButton2("Guild.ButtonLeave", HandleButtonLeave);
		mLeaveButton.SetBackground("SpindleButtonRed.png");

		mButtonPromote = FUI.Buttons.AllocateStandardButton2("GuildMemberDetails.ButtonPromote", HandleButtonPromote);
		mButtonPromote.SetBackground("SpindleButtonGreen.png");
		mButtonPromote.NonFocusBackgroundSprite = "SpindleButtonGreen.png";
		mButtonPromote.SetParent(mBackground);

		mButtonDemote = FUI.Buttons.AllocateStandardButton2("GuildMemberDetails.ButtonDemote", HandleButtonDemote);
		mButtonDemote.SetBackground("SpindleButtonBlue.png");
		mButtonDemote.SetParent(mBackground);

		mButtonKick = FUI.Buttons.AllocateStandardButton2("GuildMemberDetails.ButtonKick", HandleButtonKick);
		mButtonKick.SetBackground("SpindleButtonRed.png");
		mButtonKick.SetParent(mBackground);

		mTitleBar.Title = FLoc.GetString("GuildMemberDetails.Title", false);
	}

	public override void LayoutPage()
	{
		base.LayoutPage();

		// Leave and demote share the same bottom-centre slot. They are never shown together,
		// because the branch that adds leave unparents demote. Promote sits 16 units to demote's
		// right and kick 16 units to its left.
		mLeaveButton.DockInside(mBackground, FNode.InnerDock.BottomCenter, cDefaultButtonSize, 0, 32.0f);
		mButtonDemote.DockInside(mBackground, FNode.InnerDock.BottomCenter, cDefaultButtonSize, 0, 32.0f);
		mButtonPromote.DockOutside(mButtonDemote, FNode.OuterDock.Right, cDefaultButtonSize, 16.0f, 0);
		mButtonKick.DockOutside(mButtonDemote, FNode.OuterDock.Left, cDefaultButtonSize, -16.0f, 0);
	}

	public override void SetData(SocialPlayerData entry)
	{
		base.SetData(entry);

		// After the base call, this returns early when there is no entry or no guild details,
		// leaving the base text in place.
		if(mSocialEntry == null || FApp.GuildManager.Details == null)
		{
			return;
		}

		string rankStr = mSocialEntry.MemberRank.ToString();
		// The localization key is built from the enum name, for example "Guild.Member.Rank."
		// followed by "Officer".
		mPlayerDetails.Text = FLoc.GetString("Guild.Member.Rank." + rankStr, false);
	}

	protected override void UpdateButtons()
	{
		if (mSocialEntry == null)
		{
			return;
		}

		// Leave is removed every time and re-added only for the viewer's own non-leader entry.
		mLeaveButton.Unparent();

		// Member can leave their own guild.
		if(mSocialEntry.IsMe && mSocialEntry.MemberRank < Net.eGuildMemberRank.Leader)
		{
			// The viewer's own entry below leader rank shows only the leave button and overwrites
			// the rank text SetData wrote. A leader viewing their own entry falls through to the
			// next branch.
			mButtonPromote.Unparent();
			mButtonDemote.Unparent();
			mButtonKick.Unparent();
			mPlayerDetails.Text = FLoc.GetString("Guild.Member.Details.Me", false);
			mLeaveButton.SetParent(mBackground);
		}
		// No promote/demote/kick buttons for guild leader info dialog.
		else if(mSocialEntry.MemberRank == Net.eGuildMemberRank.Leader)
		{
			mButtonPromote.Unparent();
			mButtonDemote.Unparent();
			mButtonKick.Unparent();
		}
		else if (FApp.GuildManager.MyMemberInfo.MemberRank == Net.eGuildMemberRank.Leader)
		{
			// A leader sees all three buttons. Demote is greyed for a plain member, but greying
			// only changes colour: the handler still runs and shows the error.
			mButtonPromote.SetParent(mBackground);
			mButtonDemote.SetParent(mBackground);
			mButtonKick.SetParent(mBackground);

			if(mSocialEntry.MemberRank == Net.eGuildMemberRank.Member)
			{
				mButtonPromote.Color = Color.white;
				mButtonDemote.Color = Color.grey;
				mButtonKick.Color = Color.white;
			}
			else // (mSocialEntry.MemberRank == Net.eGuildMemberRank.Officer)
			{
				// For an officer target, promote opens the leader-switch confirmation in
				// HandleButtonPromote.
				mButtonPromote.Color = Color.white;
				mButtonDemote.Color = Color.white;
				mButtonKick.Color = Color.white;
			}
		}
		else if(FApp.GuildManager.MyMemberInfo.MemberRank == Net.eGuildMemberRank.Officer)
		{
			mButtonPromote.SetParent(mBackground);
			mButtonDemote.SetParent(mBackground);
			mButtonKick.SetParent(mBackground);

			if(mSocialEntry.MemberRank == Net.eGuildMemberRank.Member)
			{
				mButtonPromote.Color = Color.white;
				mButtonDemote.Color = Color.grey;
				mButtonKick.Color = Color.white;
			}
			else if(mSocialEntry.MemberRank == Net.eGuildMemberRank.Officer)
			{
				// An officer can't promote another officer, so promote is greyed and its handler
				// reports an error.
				mButtonPromote.Color = Color.grey;
				mButtonDemote.Color = Color.white;
				mButtonKick.Color = Color.white;
			}
			else // (mSocialEntry.MemberRank == Net.eGuildMemberRank.Leader)
			{
				// Handles any rank other than Member and Officer; Leader targets are caught by an
				// earlier branch.
				mButtonPromote.Color = Color.white;
				mButtonDemote.Color = Color.white;
				mButtonKick.Color = Color.white;
			}
		}
		else if(FApp.GuildManager.MyMemberInfo.MemberRank == Net.eGuildMemberRank.Member)
		{
			// Plain members get no management buttons for others.
			mButtonPromote.Unparent();
			mButtonDemote.Unparent();
			mButtonKick.Unparent();
		}
	}

	//
	//	Handlers
	//
	protected void HandleButtonLeave(FUIButton button, FTouch touch)
	{
		// The details page closes first. The leave request is sent only on Yes, and No passes no
		// action.
		CloseDialog();

		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.OpenYesNoDialog(FLoc.GetString("GuildDetails.LeaveVerify.Title", false), FLoc.GetString("GuildDetails.LeaveVerify.Details", false), FLoc.GetString("YesButton", false), delegate
		{
			FApp.GuildManager.SendGuildLeaveMessage();
		}, FLoc.GetString("NoButton", false), null);
	}

	protected void HandleButtonPromote(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// These checks mirror UpdateButtons, so a greyed button still explains why it can't act.
		if (mSocialEntry.IsMe)
		{
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Member.Promote.Error.Self", false), true, 2f);
		}
		else if (mSocialEntry.MemberRank == Net.eGuildMemberRank.Leader)
		{
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Member.Promote.Error.Leader", false), true, 2f);
		}
		else if (FApp.GuildManager.MyMemberInfo.MemberRank == Net.eGuildMemberRank.Leader)
		{
			if (mSocialEntry.MemberRank == Net.eGuildMemberRank.Officer)
			{
				// When a leader promotes an officer, leadership is transferred only after
				// confirmation. The page closes right away, and the later callback still reads
				// mSocialEntry.
				string title = FLoc.GetString("Guild.Member.LeaderSwitch.Title", false);
				string body = FLoc.Format("Guild.Member.LeaderSwitch.Body", mSocialEntry.PlayerName);
				FApp.HUD.OpenYesNoDialog(title, body, FLoc.GetString("YesButton", false), HandleConfirmLeaderSwitch, FLoc.GetString("NoButton", false), null);
				CloseDialog();
			}
			else
			{
				FApp.GuildManager.SendPromoteGuildMember(mSocialEntry.AccountSUID);
				CloseDialog();
			}
		}
		else if (FApp.GuildManager.MyMemberInfo.MemberRank == Net.eGuildMemberRank.Officer)
		{
			// Officers may promote members but not other officers.
			if (mSocialEntry.MemberRank == Net.eGuildMemberRank.Officer)
			{
				FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Member.Promote.Error.Officer", false), true, 2f);
			}
			else
			{
				FApp.GuildManager.SendPromoteGuildMember(mSocialEntry.AccountSUID);
				CloseDialog();
			}
		}
	}

	protected void HandleButtonDemote(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// Self-demotion gets a different message for a leader than for anyone else.
		if (mSocialEntry.IsMe)
		{
			if (FApp.GuildManager.MyMemberInfo.MemberRank == Net.eGuildMemberRank.Leader)
			{
				FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Member.Demote.Error.Self.Leader", false), true, 2f);
			}
			else
			{
				FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Member.Demote.Error.Self", false), true, 2f);
			}
		}
		else if (mSocialEntry.MemberRank == Net.eGuildMemberRank.Leader)
		{
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Member.Demote.Error.Leader", false), true, 2f);
		}
		else if (FApp.GuildManager.MyMemberInfo.MemberRank == Net.eGuildMemberRank.Leader)
		{
			if (mSocialEntry.MemberRank == Net.eGuildMemberRank.Member)
			{
				FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Member.Demote.Error.Member", false), true, 2f);
			}
			else
			{
				FApp.GuildManager.SendDemoteGuildMember(mSocialEntry.AccountSUID);
				CloseDialog();
			}
		}
		else if (FApp.GuildManager.MyMemberInfo.MemberRank == Net.eGuildMemberRank.Officer)
		{
			if (mSocialEntry.MemberRank == Net.eGuildMemberRank.Member)
			{
				FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Member.Demote.Error.Member", false), true, 2f);
			}
			else
			{
				FApp.GuildManager.SendDemoteGuildMember(mSocialEntry.AccountSUID);
				CloseDialog();
			}
		}
	}

	protected void HandleButtonKick(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		if (mSocialEntry.IsMe)
		{
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Member.Kick.Error.Self", false), true, 2f);
		}
		else if (mSocialEntry.MemberRank == Net.eGuildMemberRank.Leader)
		{
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Member.Kick.Error.Leader", false), true, 2f);
		}
		else if (FApp.GuildManager.MyMemberInfo.MemberRank == Net.eGuildMemberRank.Leader)
		{
			// Kicking is open to both leaders and officers for any target that is neither the
			// viewer nor the leader, including an officer kicking another officer.
			FApp.GuildManager.SendRemoveGuildMember(mSocialEntry.AccountSUID);
			CloseDialog();
		}
		else if (FApp.GuildManager.MyMemberInfo.MemberRank == Net.eGuildMemberRank.Officer)
		{
			FApp.GuildManager.SendRemoveGuildMember(mSocialEntry.AccountSUID);
			CloseDialog();
		}
	}

	protected void HandleConfirmLeaderSwitch()
	{
		// Reads mSocialEntry when Yes is pressed, after the page has already been closed.
		FApp.GuildManager.SendAssignGuildLeader(mSocialEntry.AccountSUID);
	}
}
