using System;
using System.Text;

using UnityEngine;

using NetworkProtocols;
using TangoMeta;

/// <summary>
/// A sub panel belonging to the guild chat panel
/// Shows friendly game proposals and allows the user to accept the game.
/// </summary>
public class FPanelFriendlyGameRequestItem : FPanelChatItem
{
	/// <summary>
	/// Chat entry for a friendly game proposal; the host sees a tinted notice, others get an accept
	/// button.
	/// </summary>
	protected FUIButton mAcceptGameButton;
	protected Guid mFriendlyGameInfo = Guid.Empty;

	protected bool mAmITheHost;

	public FPanelFriendlyGameRequestItem(Guid fgiGuid, string text, DateTime timeStamp) : base(text, timeStamp)
	{
		mFriendlyGameInfo = fgiGuid;

		// Use the root button class with these custom settings
		mAcceptGameButton = new FUIButton("DonationButton");
		mAcceptGameButton.SetBackground("SpindleButtonGreen.png");
		mAcceptGameButton.SetText(FLoc.GetString("Guild.RequestAcceptFriendlyGame"), "DefaultStyleLight", 48f, 0f);
		mAcceptGameButton.AddHandleRelease(HandleButtonAcceptFriendlyGame);
		mAcceptGameButton.SetParent(this);

		if (mTextLabel != null)
		{
			mTextLabel.JustificationY = Sides.Top;
		}
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// The accept button state is refreshed every frame while the item is on stage.
		Futile.Instance.AddSignalUpdate(HandleUpdate);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
	}

	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
	}


	public override void Layout()
	{
		base.Layout();
		mTextLabel.DockInside(this, InnerDock.Left, ItemSize, 64f, 0f);
		// Height starts at 128 and only grows when wrapped text is taller than the current item
		// height.
		float height = 128f;
		if (!String.IsNullOrEmpty(mTextLabel.Text))
		{
			if (mTextLabel.TextHeight > ItemSize.y)
			{
				height = mTextLabel.TextHeight;
			}
		}
		ItemSize = new Vector2(ItemSize.x, height);
	}
	
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		UpdateAcceptButton();
	}

	protected void UpdateAcceptButton()
	{
        if (!mAmITheHost)
		{
            if (mTextLabel != null)
            {
                mTextLabel.Color = Color.white;
            }
			// Docked and reparented every frame because the host branch may have unparented it.
			mAcceptGameButton.DockInside(this, InnerDock.Right, 200f, 96f, -64f, 0f);
            mAcceptGameButton.SetParent(this); // Could have been taken away by player removed
            // Enable/disable instead of compare to reduce per frame object churn
            bool canAccept = FApp.GuildManager.CanSendRequestToGuestFriendlyGame();
            if (canAccept)
            {   // Enable this button
                // Enable is only called on a state change, so the per-frame update does no
                // redundant work.
                if (!mAcceptGameButton.Enabled)
                {
                    mAcceptGameButton.Enable(true, false);
                }
            }
            else
            {
                if (mAcceptGameButton.Enabled)
                {
                    // Disable this button
                    mAcceptGameButton.Enable(false, false);
                }
            }
        }
        else // Don't show the button if we created it
        {
            mAcceptGameButton.Unparent();
            if (mTextLabel != null) // Tint the button text to match other header texts
            {
                mTextLabel.Color = FColorNames.Get("UIEmphasis");
            }
        }
    }
	
	/// <summary>
	/// Returns false when the game is unknown, no session exists, the host left the guild, or a
	/// named guest left; a GuestSUID of 0 means no guest yet and is allowed.
	/// </summary>
	public bool UpdatePanel(Guid fgiGuid)
	{
		if (fgiGuid == Guid.Empty)
		{
			return false;
		}

		FTangoSession session = FApp.MetaManager.GetSession();
		if (session == null)
		{
			return false;
		}
		
		// The guid is stored before the lookups, so a failed update still leaves this item
		// pointing at the new game.
		mFriendlyGameInfo = fgiGuid;
		
		FriendlyGameInfo fgi = FApp.GuildManager.FriendlyGames.Find(fg => fg.DocID == fgiGuid);
		if (fgi == null)
		{
			return false;
		}

		// The game host must still be in the guild
		GuildMemberEntry hostMember = FApp.GuildManager.GetGuildMember(fgi.HostSUID);
		if (hostMember == null)
		{
			return false;
		}

		GuildMemberEntry guestMember = FApp.GuildManager.GetGuildMember(fgi.GuestSUID);
		if (guestMember == null && fgi.GuestSUID != 0)
		{
			return false;
		}
		
		// Must be set before UpdateAcceptButton, which hides the button for the host.
		mAmITheHost = fgi.HostSUID == session.AccountId;
		
		if (mAmITheHost)
		{
			string panelTextYou = FLoc.Format("Social.GuildChat.FriendlyGame.YouAreHosting");
			this.SetText(panelTextYou);
		}
		else
		{
			// An opponent hosting the game info
			string panelText = FLoc.Format("Social.GuildChat.FriendlyGame.Hosted", FPlayerMeta.GetUserFriendlyName(hostMember.Name));
			this.SetText(panelText);
		}


		UpdateAcceptButton();
		
		return true;
	}

	public void HandleButtonAcceptFriendlyGame(FUIButton button, FTouch touch)
	{
		// Accepting is blocked until the asset download finishes.
		if (!FAssetBundleManager.IsFinishedDownloading)
		{
			FApp.HUD.OpenOkDialog(FLoc.GetString("BackgroundDownload.StillDownloading.Title"), 
				FLoc.GetString("BackgroundDownload.StillDownloading.Details"));
			return;
		}
		
		// The checks repeat the button state because a tap can come in between frame updates.
		if (mAmITheHost)
		{
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Social.GuildChat.FriendlyGame.AcceptOwnGameError"), true);
			return;
		}
		
		// Check info valid
		if (mFriendlyGameInfo == Guid.Empty)
		{
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Social.GuildChat.FriendlyGame.InvalidFriendlyGameError"), true);
			return;
		}

		// Check connection to opponent (or not in initial setup form)
		bool canAccept = FApp.GuildManager.CanSendRequestToGuestFriendlyGame();
		if (!canAccept)
		{
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Social.GuildChat.FriendlyGame.CannotJoin"), true);
			return;
		}

		if (FApp.PlayerMeta == null || !FApp.PlayerMeta.HasValidDeck())
		{
			FApp.HUD.OpenOkDialog(FLoc.GetString("PlayDeck.InvalidDeck.Title"),
				FLoc.GetString("PlayDeck.InvalidDeck.Body"));
			return;
		}
		
		// Go ahead and send the acceptance. The game will be busy, awaiting a response, until the request is issued.
		FApp.GuildManager.SendRequestAcceptFriendlyGame(mFriendlyGameInfo);
	}
}
