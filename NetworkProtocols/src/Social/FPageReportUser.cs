using System;
using NetworkProtocols;
using UnityEngine;

/// <summary>
/// Reports a player of the chat room the panel shows: the player's name, then one button per reason.
/// The server's answer is shown on the page; a report it took closes the page.
/// </summary>
public class FPageReportUser : FPageSocialDialog
{
	protected FLabel mInstructions;
	protected FTextEntry mNameEntry;
	protected FNodeStack mReasonButtons;
	protected ulong mChannelID;

	public FPageReportUser(string name) : base(name, "ReportUser.Title", new Vector2(1000f, 600f))
	{
		mInstructions = AddLabel("Instructions", FLoc.GetString("ReportUser.Instructions"));
		mNameEntry = AddTextEntry("NameEntry", 64);
		mReasonButtons = new FNodeStack(Name + ".ReasonButtons", FNodeStack.Modes.Hbox, 16f);
		mReasonButtons.SetParent(mDialog);
		foreach (eChatReportReason reason in Enum.GetValues(typeof(eChatReportReason)))
		{
			mReasonButtons.StackChild(FUI.Buttons.AllocateStandardButton2("ReportUser.Reason." + reason, (button, touch) => SendReport(reason)), new Vector2(280f, 96f));
		}
		FApp.ChatManager.AddChatReportResponseEvent(HandleReportResponse);
	}

	public void SetChannelID(ulong channelID)
	{
		mChannelID = channelID;
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		Vector2 lineSize = new Vector2(mSize.x - 128f, 80f);
		mInstructions.DockInside(mDialog, InnerDock.Top, lineSize, 0f, -128f);
		mNameEntry.DockOutside(mInstructions, OuterDock.Bottom, lineSize, 16f);
		mReasonButtons.DockInside(mDialog, InnerDock.Bottom, mReasonButtons.Size, 0f, 32f);
	}

	public override void HandleAddedToStage()
	{
		mInstructions.Text = FLoc.GetString("ReportUser.Instructions");
		mNameEntry.SetText(string.Empty, true);
		base.HandleAddedToStage();
	}

	/// <summary>
	/// Without a name nothing is sent.
	/// </summary>
	protected void SendReport(eChatReportReason reason)
	{
		if (!FCoreUtil.Valid(mNameEntry.Text))
		{
			return;
		}

		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.ChatManager.SendChatReport(mChannelID, mNameEntry.Text, reason);
	}

	protected void HandleReportResponse(eChatReportStatus status)
	{
		mInstructions.Text = FLoc.GetString("ReportUser.Status." + status);
		if (status == eChatReportStatus.Success)
		{
			CloseDialog();
		}
	}
}
