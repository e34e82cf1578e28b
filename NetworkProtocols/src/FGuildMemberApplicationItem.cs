/*
 * Shows one guild application as a scroll-list row whose text and buttons depend on whether the
 * local player is in a guild. SetData stores the application and fills the name label, Layout
 * docks the parts and then calls UpdateButton, and UpdateButton attaches or detaches the buttons
 * and icon to suit the guild state. With no guild the row names the guild applied to and offers
 * Cancel; with a guild it names the applying player and offers Accept and Reject. Each button
 * handler sends its request for the stored application's ID through the guild manager, and Layout
 * does nothing until SetData has supplied a non-null application.
 */
using UnityEngine;
using TangoMeta;
using NetworkProtocols;

/// <summary>
/// A container showing a single application item.
/// </summary>
public class FGuildMemberApplicationItem : FUIScrollListItem
{
    protected FSlicedSprite mBackground;
    protected FUIButton mButtonCancel;
    protected FUIButton mButtonAccept;
    protected FUIButton mButtonReject;
    protected FSprite mApplicationIcon;
    protected FLabel mApplicationName;
    protected FLabel mApplicationDesc;

    /// <summary>
    /// The application shown in this row. While it is null, Layout returns early and none of the
    /// handlers send a request.
    /// </summary>
    protected GuildApplication mApplication;
    
    /// <summary>
    /// Creates a new Guild Application Item with uninitialized data.
    /// </summary>
    public FGuildMemberApplicationItem()
    {
        // The background is sized to the whole item and moved to the bottom of the child order, so
        // the other parts sit over it.
        mBackground = new FSlicedSprite(Name + ".Background", "TextBackTitle.png");
        mBackground.ExpandToFill(this);
        mBackground.SetParent(this);
        mBackground.MoveToBottom();

        // The buttons are created here but not parented; UpdateButton attaches only those that fit
        // the current guild state.
        mButtonCancel = FUI.Buttons.AllocateStandardButton2("CancelButton", HandleButtonCancel);
        mButtonCancel.SetBackground("SpindleButtonRed.png");
        mButtonCancel.SetText(FLoc.GetString("Guild.Application.ButtonCancel"));

        mButtonAccept = FUI.Buttons.AllocateStandardButton2("AcceptButton", HandleButtonAccept);
        mButtonAccept.SetBackground("SpindleButtonGreen.png");
        mButtonAccept.SetText(FLoc.GetString("Guild.Application.ButtonAccept"), "DefaultStyleLightStroke", 36f, 14f);

        mButtonReject = FUI.Buttons.AllocateStandardButton2("RejectButton", HandleButtonReject);
        mButtonReject.SetBackground("SpindleButtonRed.png");
        mButtonReject.SetText(FLoc.GetString("Guild.Application.ButtonReject"), "DefaultStyleLightStroke", 36f, 14f);

        // The icon is left unparented too; UpdateButton adds it only for outgoing applications.
        mApplicationIcon = new FSprite("ApplicationIcon", "IconArmor.64.png");
        
        // This is placeholder text that SetData replaces.
        mApplicationName = new FLabel("ApplicationName", "DefaultStyleLightStroke", "_GuildName_");
        mApplicationName.SetParent(this);
        mApplicationName.JustificationX = FNode.Sides.Left;
        mApplicationName.JustificationY = FNode.Sides.Middle;

        mApplicationDesc = new FLabel("ApplicationLabel", "DefaultStyleLightStroke", FLoc.GetString("Guild.Application.Item.Label"));
        mApplicationDesc.SetParent(this);
        mApplicationDesc.Color = FUI.Colors.UIEmphasis;
        mApplicationDesc.JustificationX = FNode.Sides.Left;
        mApplicationDesc.JustificationY = FNode.Sides.Middle;

        MarkDirtyRecursive();
    }

    /// <summary>
    /// The guild application items do not have a parent container.
    /// </summary>
    public override void SetParentContainerCollider(FUICollider parentCollider)
    {
        // no-op
    }

    /// <summary>
    /// Lays out the GuildApplicationItem
    /// </summary>
    public override void Layout()
    {
        // Docking needs an application, so an empty row is left as it is.
        if (mApplication == null)
        {
            return;
        }

        Vector2 iconMargins = new Vector2(48, 48);
        // The name gets whatever width is left after the icon margins, the button and the fixed
        // gaps. For an ItemSize.x of 1200 this is 1200 - 96 - 264 - 80 - 60 - 64 - 100 = 536.
        Vector2 nameSize = new Vector2(ItemSize.x - (2 * iconMargins.x) - 264f - 80f - 60f - 64f - 100, ItemSize.y - 24);
        // The description column takes a quarter of the row, for example 300 of 1200.
        Vector2 applicationSize = new Vector2(ItemSize.x * 0.25f, ItemSize.y - 24f);
        Vector2 buttonSize = new Vector2(264, 80);

        // These three form a left-to-right chain: the icon docks to the description's right and
        // the name to the icon's right, so moving one moves the rest.
        mApplicationDesc.DockInside(this, InnerDock.kLeft, applicationSize, 50f, 0);
        mApplicationIcon.DockOutside(mApplicationDesc, OuterDock.kRight, iconMargins, 8, 0);
        mApplicationName.DockOutside(mApplicationIcon, OuterDock.kRight, nameSize, 8, 0);

        // Cancel and Reject share the right-hand slot. UpdateButton never leaves both attached,
        // because the guild branch removes Cancel and the no-guild branch removes Reject.
        mButtonCancel.DockInside(this, InnerDock.kRight, buttonSize, -12f, 0f);
        mButtonReject.DockInside(this, InnerDock.kRight, buttonSize, -12f, 0f);
        // Accept is placed relative to Reject, so Reject must be docked first.
        mButtonAccept.DockOutside(mButtonReject, OuterDock.kLeft, buttonSize, -12f, 0f);

        // Buttons are attached or detached only after every part has a position.
        UpdateButton();
        
        MarkDirtyRecursive();
    }

    /// <summary>
    /// Sets the FGuild Application to represent in the UI.
    /// </summary>
    public void SetData(GuildApplication application)
    {
        // The field is assigned before the null check, so passing null clears the row's
        // application.
        mApplication = application;
        if (mApplication == null)
        {
            return;
        }

        // In any state other than NoGuild or HasGuild, the name keeps its earlier text.
        if (FApp.GuildManager.CurrentState == GuildManagerState.NoGuild)
        {
            mApplicationName.Text = FLoc.Format("Guild.Recommended.Name", mApplication.GuildTag, mApplication.GuildName);
        }
        else if (FApp.GuildManager.CurrentState == GuildManagerState.HasGuild)
        {
            mApplicationName.Text = mApplication.PlayerName;
        }   
    }

    /// <summary>
    /// Updates the buttons based on the application.
    /// </summary>
    public void UpdateButton()
    {
        // With a guild, the row shows an incoming request. Cancel and the icon are removed, and
        // Accept and Reject are attached only when there is an application.
        if (FApp.GuildManager.CurrentState == GuildManagerState.HasGuild)
        {
            mButtonCancel.Unparent();
            mApplicationIcon.Unparent();

            if (mApplication != null)
            {
                mButtonAccept.SetParent(this);
                mButtonReject.SetParent(this);
            }
            else
            {
                mButtonAccept.Unparent();
            }

            mApplicationDesc.Text = FLoc.GetString("Guild.Application.Incoming.Label");
        }
        else if (FApp.GuildManager.CurrentState == GuildManagerState.NoGuild)
        {
            // Without a guild, the row shows this player's outgoing request. Cancel and the icon
            // are attached only when an application exists, while Accept and Reject are always
            // removed.
            if (mApplication != null)
            {
                mButtonCancel.SetParent(this);
                mApplicationIcon.SetParent(this);
            }
            
            mButtonAccept.Unparent();
            mButtonReject.Unparent();

            mApplicationDesc.Text = FLoc.GetString("Guild.Application.Outgoing.Label");
        }
    }

    /// <summary>
    /// Build the message to send to the server to cancel the current application.
    /// </summary>
    protected void HandleButtonCancel(FUIButton button, FTouch touch)
    {
        // The click sound plays even when there is no application to act on.
        FApp.SoundManager.PlaySoundSet("UIButton");

        if (mApplication != null)
        {
            FApp.GuildManager.SendCancelGuildApplication(mApplication.ApplicationID);
        }
    }

    /// <summary>
    /// Build the message to send to the server to reject the current application.
    /// </summary>
    protected void HandleButtonReject(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        if (mApplication != null)
        {
            FApp.GuildManager.SendRejectGuildApplication(mApplication.ApplicationID);
        }
    }

    /// <summary>
    /// Builds the message to send to the server to accept the current application.
    /// </summary>
    protected void HandleButtonAccept(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        if (mApplication != null)
        {
            FApp.GuildManager.SendAcceptGuildApplication(mApplication.ApplicationID);
        }
    }
} // FGuildMemberApplicationItem
