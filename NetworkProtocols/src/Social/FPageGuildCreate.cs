/*
 * Lets a player found a guild from a dialog with two text entries, an open-status cycler and a
 * Create button. When an entry's check event fires, it sends its current text to GuildManager for
 * checking. The manager's check responses then rewrite the status label above that entry with a
 * localized result. Create sends the name, tag and chosen open status together. The create
 * response either closes the dialog or raises the generic error page, leaving this dialog open
 * with its entries as typed.
 */
using NetworkProtocols;
using UnityEngine;

/// <summary>
/// Founds a guild: its name and tag are checked with the server a moment after typing stops, the
/// open status cycles through the choices, and Create asks for the guild; a refusal stays on the page.
/// </summary>
public class FPageGuildCreate : FPageSocialDialog
{
	/// <summary>
	/// Passed to the name entry as its length limit; the tag entry gets cMaxTagLength the same way.
	/// </summary>
	public const int cMaxNameLength = 24;
	public const int cMaxTagLength = 3;

	protected FGuildTextEntry mNameEntry;
	protected FGuildTextEntry mTagEntry;
	protected FLabel mNameStatus;
	protected FLabel mTagStatus;
	protected FUIButton mOpenStatusButton;
	protected FUIButton mCreateButton;
	/// <summary>
	/// The starting choice, put on the status button by LayoutPage before any click.
	/// </summary>
	protected eGuildOpenStatus mOpenStatus = eGuildOpenStatus.AcceptingApplications;

	public FPageGuildCreate(string name) : base(name, "Guild.Create.Title", new Vector2(900f, 700f))
	{
		mNameEntry = new FGuildTextEntry(Name + ".NameEntry", "DefaultStyleLight", 48f, HorizSide.Left, VertSide.Middle, cMaxNameLength);
		mNameEntry.SetParent(mDialog);
		// The lambda reads Text when the check fires, so the server checks the text as it stands
		// then, not as it was at construction.
		mNameEntry.AddCheckEvent(() => FApp.GuildManager.SendGuildCheckName(mNameEntry.Text));
		mNameStatus = AddLabel("NameStatus", FLoc.GetString("Guild.Create.NameInstructions"));

		mTagEntry = new FGuildTextEntry(Name + ".TagEntry", "DefaultStyleLight", 48f, HorizSide.Left, VertSide.Middle, cMaxTagLength);
		mTagEntry.SetParent(mDialog);
		mTagEntry.AddCheckEvent(() => FApp.GuildManager.SendGuildCheckTag(mTagEntry.Text));
		mTagStatus = AddLabel("TagStatus", FLoc.GetString("Guild.Create.TagInstructions"));

		mOpenStatusButton = AddButton("Guild.Create.OpenStatus", HandleOpenStatusButton);
		mCreateButton = AddButton("Guild.ButtonCreate", HandleCreateButton);
		mCreateButton.SetBackground("SpindleButtonGreen.png");

		// The status is joined to the key as text, so each status value needs its own
		// "Guild.Create.Name." string, and likewise for tags below.
		FApp.GuildManager.AddOnResponseCheckGuildName(status => mNameStatus.Text = FLoc.GetString("Guild.Create.Name." + status));
		FApp.GuildManager.AddOnResponseCheckGuildTag(status => mTagStatus.Text = FLoc.GetString("Guild.Create.Tag." + status));
		FApp.GuildManager.AddOnResponseCreateGuild(HandleResponseCreateGuild);
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		Vector2 lineSize = new Vector2(mSize.x - 128f, 72f);
		// Each line docks below the one before it, so changing a size or gap here moves everything
		// beneath it; only Create docks to the dialog's bottom on its own.
		mNameStatus.DockInside(mDialog, InnerDock.Top, lineSize, 0f, -128f);
		mNameEntry.DockOutside(mNameStatus, OuterDock.Bottom, lineSize);
		mTagStatus.DockOutside(mNameEntry, OuterDock.Bottom, lineSize, 24f);
		mTagEntry.DockOutside(mTagStatus, OuterDock.Bottom, lineSize);
		mOpenStatusButton.DockOutside(mTagEntry, OuterDock.Bottom, new Vector2(lineSize.x, 96f), 24f);
		mCreateButton.DockInside(mDialog, InnerDock.Bottom, new Vector2(280f, 96f), 0f, 32f);
		mOpenStatusButton.SetText(FPageGuildSettings.GetOpenStatusText(mOpenStatus));
	}

	protected void HandleOpenStatusButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// Starting from AcceptingApplications, clicks go to ClosedNoApplications, then Open, then
		// back to AcceptingApplications.
		mOpenStatus = FPageGuildSettings.NextOpenStatus(mOpenStatus);
		mOpenStatusButton.SetText(FPageGuildSettings.GetOpenStatusText(mOpenStatus));
	}

	protected void HandleCreateButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.GuildManager.SendGuildCreateMessage(mNameEntry.Text, mTagEntry.Text, mOpenStatus);
	}

	protected void HandleResponseCreateGuild(eGuildOperationStatus status)
	{
		if (status == eGuildOperationStatus.Success)
		{
			CloseDialog();
		}
		else
		{
			// The error text is keyed by status, as the check responses are; nothing here closes
			// the dialog, so the entries can be changed and Create pressed again.
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Guild.Create.Error." + status), true);
		}
	}
}
