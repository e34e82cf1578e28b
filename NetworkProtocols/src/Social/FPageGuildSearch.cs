using UnityEngine;

/// <summary>
/// Looks for guilds by name. The social page shows the matches when the guild manager's reply comes.
/// </summary>
public class FPageGuildSearch : FPageSocialDialog
{
	protected FLabel mInstructions;
	protected FTextEntry mNameEntry;
	protected FUIButton mSearchButton;

	public FPageGuildSearch(string name) : base(name, "Guild.Search.Title", new Vector2(800f, 500f))
	{
		mInstructions = AddLabel("Instructions", FLoc.GetString("Guild.Search.Instructions"));
		mNameEntry = AddTextEntry("NameEntry", 32);
		mNameEntry.AddHandleAppKeyboardFinished((node, text) => DoSearch());
		mSearchButton = AddButton("Guild.ButtonSearch", (button, touch) => DoSearch());
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		Vector2 lineSize = new Vector2(mSize.x - 128f, 80f);
		mInstructions.DockInside(mDialog, InnerDock.Top, lineSize, 0f, -128f);
		mNameEntry.DockOutside(mInstructions, OuterDock.Bottom, lineSize, 16f);
		mSearchButton.DockInside(mDialog, InnerDock.Bottom, new Vector2(280f, 96f), 0f, 32f);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		mNameEntry.SetText(string.Empty, true);
	}

	/// <summary>
	/// An empty name asks for nothing and keeps the dialog open.
	/// </summary>
	protected void DoSearch()
	{
		if (string.IsNullOrEmpty(mNameEntry.Text))
		{
			return;
		}

		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.GuildManager.SendFindGuildsByName(mNameEntry.Text);
		CloseDialog();
	}
}
