using System;
using UnityEngine;

/// <summary>
/// Shown while the player hosts a friendly match in the guild: the deck it is hosted with, and a
/// button that cancels the hosting.
/// </summary>
public class FPageHostingFriendlyGame : FPageSocialDialog
{
	protected FLabel mDetails;
	protected FUIButton mCancelButton;
	protected Action mCancelAction;

	public FPageHostingFriendlyGame(string name, Action cancelAction) : base(name, "Guild.HostingFriendlyGame.Title", new Vector2(800f, 450f))
	{
		mCancelAction = cancelAction;
		mDetails = AddLabel("Details", string.Empty);
		mCancelButton = AddButton("Guild.RequestCancelFriendlyGame", HandleCancelButton);
		mCancelButton.SetBackground("SpindleButtonRed.png");
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		mDetails.DockInside(mDialog, InnerDock.Center, new Vector2(mSize.x - 64f, 160f), 0f, 24f);
		mCancelButton.DockInside(mDialog, InnerDock.Bottom, new Vector2(280f, 96f), 0f, 32f);
	}

	public override void HandleAddedToStage()
	{
		mDetails.Text = FLoc.Format("Guild.HostingFriendlyGame.Details", FApp.GuildManager.MyHostDeckName);
		base.HandleAddedToStage();
	}

	protected void HandleCancelButton(FUIButton button, FTouch touch)
	{
		mCancelAction();
	}
}
