/*
 * Edits the guild's message of the day and open status, and sends only the values that changed.
 * Each time the page goes on stage it copies both values from GuildManager.Details, so edits left
 * unsaved from an earlier opening are dropped. Save compares the page against Details again, sends
 * one message per field that differs, then closes. Disband closes this page and opens a yes/no
 * dialog, and only Yes sends the disband message. The two static helpers are shared with the guild
 * creation page, so both cycle and label the open status alike.
 */
using NetworkProtocols;
using UnityEngine;

/// <summary>
/// The leader's guild settings: the message of the day, how the guild takes new members, and
/// disbanding it (after a confirmation). Save sends only what changed.
/// </summary>
public class FPageGuildSettings : FPageSocialDialog
{
	protected FLabel mMOTDLabel;
	protected FTextEntry mMOTDEntry;
	protected FUIButton mOpenStatusButton;
	protected FUIButton mSaveButton;
	protected FUIButton mDisbandButton;
	protected eGuildOpenStatus mOpenStatus;

	public FPageGuildSettings(string name) : base(name, "Guild.Settings.Title", new Vector2(900f, 650f))
	{
		mMOTDLabel = AddLabel("MOTDLabel", FLoc.GetString("Guild.Settings.MOTD"));
		// 128 is the entry's length limit for the message of the day.
		mMOTDEntry = AddTextEntry("MOTDEntry", 128);
		mOpenStatusButton = AddButton("Guild.Settings.OpenStatus", HandleOpenStatusButton);
		mSaveButton = AddButton("Guild.Settings.ButtonSave", HandleSaveButton);
		mSaveButton.SetBackground("SpindleButtonGreen.png");
		mDisbandButton = AddButton("Guild.Settings.ButtonDisband", HandleDisbandButton);
		mDisbandButton.SetBackground("SpindleButtonRed.png");
	}

	/// <summary>
	/// The choices the open status button cycles through, in order.
	/// </summary>
	public static eGuildOpenStatus NextOpenStatus(eGuildOpenStatus status)
	{
		switch (status)
		{
			// InvitiationOnly, ClosedNoApplications and any other status fall to the default and
			// move to Open, so cycling never lands on InvitiationOnly.
			case eGuildOpenStatus.Open: return eGuildOpenStatus.AcceptingApplications;
			case eGuildOpenStatus.AcceptingApplications: return eGuildOpenStatus.ClosedNoApplications;
			default: return eGuildOpenStatus.Open;
		}
	}

	/// <summary>
	/// The same texts the guild chat shows for an open status change.
	/// </summary>
	public static string GetOpenStatusText(eGuildOpenStatus status)
	{
		switch (status)
		{
			case eGuildOpenStatus.Open: return FLoc.GetString("Guild.OpenStatus.Open");
			case eGuildOpenStatus.InvitiationOnly: return FLoc.GetString("Guild.OpenStatus.InviteOnly");
			case eGuildOpenStatus.AcceptingApplications: return FLoc.GetString("Guild.OpenStatus.Request");
			// ClosedNoApplications and any status without its own case share the Closed text.
			default: return FLoc.GetString("Guild.OpenStatus.Closed");
		}
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		Vector2 lineSize = new Vector2(mSize.x - 128f, 72f);
		Vector2 buttonSize = new Vector2(280f, 96f);
		mMOTDLabel.DockInside(mDialog, InnerDock.Top, lineSize, 0f, -128f);
		mMOTDEntry.DockOutside(mMOTDLabel, OuterDock.Bottom, lineSize);
		mOpenStatusButton.DockOutside(mMOTDEntry, OuterDock.Bottom, new Vector2(lineSize.x, 96f), 32f);
		// Save and Disband sit 64 in from opposite bottom corners, both 32 up from the bottom
		// edge.
		mSaveButton.DockInside(mDialog, InnerDock.BottomRight, buttonSize, -64f, 32f);
		mDisbandButton.DockInside(mDialog, InnerDock.BottomLeft, buttonSize, 64f, 32f);
	}

	/// <summary>
	/// Starts from the guild as the manager holds it.
	/// </summary>
	public override void HandleAddedToStage()
	{
		GuildDetail details = FApp.GuildManager.Details;
		mMOTDEntry.SetText(details != null ? details.MOTD : string.Empty);
		// With no details the page shows an empty message and Open.
		mOpenStatus = details != null ? details.OpenStatus : eGuildOpenStatus.Open;
		mOpenStatusButton.SetText(GetOpenStatusText(mOpenStatus));
		// The fields are filled before the base staging runs.
		base.HandleAddedToStage();
	}

	protected void HandleOpenStatusButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		mOpenStatus = NextOpenStatus(mOpenStatus);
		mOpenStatusButton.SetText(GetOpenStatusText(mOpenStatus));
	}

	protected void HandleSaveButton(FUIButton button, FTouch touch)
	{
		GuildDetail details = FApp.GuildManager.Details;
		// When Details is null, neither message is sent, yet the dialog still closes below.
		if (details != null && details.MOTD != mMOTDEntry.Text)
		{
			FApp.GuildManager.SendSetGuildMOTD(mMOTDEntry.Text);
		}
		if (details != null && details.OpenStatus != mOpenStatus)
		{
			FApp.GuildManager.SendChangeGuildOpenStatus(mOpenStatus);
		}
		CloseDialog();
	}

	protected void HandleDisbandButton(FUIButton button, FTouch touch)
	{
		// This page closes before the confirmation opens, so choosing No leaves neither open; No
		// passes a null action and sends nothing.
		CloseDialog();
		FApp.HUD.OpenYesNoDialog(FLoc.GetString("Guild.Settings.DisbandVerify.Title"), FLoc.GetString("Guild.Settings.DisbandVerify.Details"), FLoc.GetString("YesButton"), delegate
		{
			FApp.GuildManager.SendGuildDisbandMessage();
		}, FLoc.GetString("NoButton"), null);
	}
}
