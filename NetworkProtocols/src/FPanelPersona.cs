/*
 * Builds and lays out an account panel: localized spindle buttons for account actions, info labels
 * for nickname, version, support ID, server and email, a vanity crystal preview and a set of
 * social-site buttons. The constructor allocates every node once. Layout(size) then positions
 * them, choosing the login/register or logout/password buttons from the player's registration
 * state and a social column or row from the screen ratio. SyncSettings, run each time the panel
 * joins the stage, refreshes the crystal sprite and label texts. Button handlers open other HUD
 * pages or dialogs, and a confirmed logout ends in quitting the application.
 */
using System;
using System.Collections.Generic;
using TangoMeta;
using UnityEngine;

public class FPanelPersona : FNode
{
	/// <summary>
	/// Font size shared by every label and button caption; it is also cast to int for the label
	/// allocators.
	/// </summary>
	public const float				cTextSize							= 36;
	/// <summary>
	/// Width of each of the two button columns; Layout offsets each column by half of this plus
	/// twice the margin.
	/// </summary>
	public const float				cStackWidth							= 500;
	
	public static readonly Vector2 	cMargin								= new Vector2(16,16);
	/// <summary>
	/// Size of each stacked button; its y value also sets the square size of the crystal preview.
	/// </summary>
	public static readonly Vector2 	cTextButtonSize						= new Vector2(400,96);
	private static readonly Vector2 	cFacebookIconSize					= new Vector2(48,96);
	
	/// <summary>
	/// The node fields below are created once in the constructor and only repositioned or re-texted
	/// afterwards.
	/// </summary>
	protected FUIButton 			mVanityCrystalButton				= null;
	protected FSprite				mCrystal							= null;
	
	protected FSprite				mFacebookButtonIcon					= null;
	protected FUIButton 			mFacebookButton						= null;
	
	protected FUIButton 			mNickButton							= null;
	protected FUIButton 			mPasswordButton						= null;
	protected FUIButton 			mRegisterButton						= null;
	protected FUIButton 			mSupportButton						= null;
	protected FUIButton 			mGameCodeButton						= null;
	protected FUIButton 			mLogOutButton						= null;
	protected FUIButton 			mLogInButton						= null;
	protected FLabel				mSupportLabel						= null;
	protected FLabel 				mVersionLabel						= null;
	protected FLabel 				mServerLabel						= null;
	protected FLabel 				mEmailLabel							= null;
	protected FNodeStack 			mLeftStack							= null;
	protected FNodeStack 			mRightStack							= null;

	protected FLabel				mNickNameLabel						= null;
	
	protected FNode					mSocialNode							= null;
	protected FUIButton				mFacebookSocialButton				= null;
	protected FUIButton				mTwitterSocialButton				= null;
	protected FUIButton				mYouTubeSocialButton				= null;
	protected FUIButton				mTwitchSocialButton					= null;
	protected FUIButton				mRedditSocialButton					= null;

	/// <summary>
	/// Wait dialog shown while a logout request is pending; CloseWaitDialog closes it and resets
	/// this field to null.
	/// </summary>
	protected FPageOkDialog			mWaitDialog							= null;

	protected Vector2				mSize								= Vector2.zero;


	public FPanelPersona(string name) : base(name)
	{
		// The crystal sprite is parented to this button, and Layout docks it just west of the
		// button.
		mVanityCrystalButton = AllocateButton("Persona.ChangeVanityCrystal", HandleVanityCrystalButton);
		
		mCrystal = new FSprite("BlackSquare.png");
		mCrystal.SetParent(mVanityCrystalButton);
		
		mFacebookButton	= AllocateButton("Friends.ConnectFacebookButton", HandleFacebookButton);
		mFacebookButtonIcon	= new FSprite(Name + ".FacebookButtonIcon", "FacebookButtonIcon.png");
		mFacebookButtonIcon.SetParent(mFacebookButton);
		mFacebookButtonIcon.DockInside(mFacebookButton, FNode.InnerDock.WestCenter, cFacebookIconSize, 25f, 0f);
		// Relabels the Facebook button whenever the social manager reports a Facebook state
		// change, not only during Layout.
		FApp.SocialManager.AddOnFacebookStateChanged(UpdateFacebookButtonLabel);
		
		mNickButton = AllocateButton("Persona.ChangeNick", HandleNickButton);
		mPasswordButton = AllocateButton("Persona.ChangePassword", HandlePasswordButton);
		mRegisterButton = AllocateButton("Persona.RegisterNow", HandleRegisterButton);
		mSupportButton = AllocateButton("Persona.SupportButton", HandleSupportButton);
		mGameCodeButton = AllocateButton("Persona.GameCodeButton", HandleGameCodeButton);
		mLogOutButton = AllocateButton("Persona.LogOutButton", HandleLogOutButton);
		mLogInButton = AllocateButton("Persona.LogInButton", HandleLogInButton);

		mVersionLabel = AllocateVersionLabel((int)cTextSize);
		mSupportLabel = AllocateSupportLabel("Persona.SupportID", FApp.PlayerData.GetUniqueIdentifier(), (int)cTextSize);
		mServerLabel = AllocateServerLabel((int)cTextSize);
		mNickNameLabel = AllocateNickName();
		mEmailLabel = AllocateEmail((int)cTextSize);

		// Both columns use Even mode with the vertical margin (16) as spacing; buttons are added
		// to them only in Layout.
		mLeftStack = new FNodeStack("LeftStack", FNodeStack.Modes.Even, cMargin.y);
		mLeftStack.SetParent(this);
		
		mRightStack = new FNodeStack("RightStack", FNodeStack.Modes.Even, cMargin.y);
		mRightStack.SetParent(this);
		
		// Parent for the five social-site buttons, so Layout can place the group as a whole and
		// dock the icons relative to it.
		mSocialNode = new FNode("SocialNode");
		mSocialNode.SetParent(this);
		
		mFacebookSocialButton = new FUIButton("FacebookSocialButton");
		mFacebookSocialButton.SetBackground("FBLogo.png");
		mFacebookSocialButton.AddHandleRelease(HandleFaceBookSocialButton);
		mFacebookSocialButton.SetParent(mSocialNode);
		
		mTwitterSocialButton = new FUIButton("TwitterSocialButton");
		mTwitterSocialButton.SetBackground("TwitterLogo.png");
		mTwitterSocialButton.AddHandleRelease(HandleTwitterSocialButton);
		mTwitterSocialButton.SetParent(mSocialNode);
		
		mYouTubeSocialButton = new FUIButton("YouTubeSocialButton");
		mYouTubeSocialButton.SetBackground("YouTubeLogo.png");
		mYouTubeSocialButton.AddHandleRelease(HandleYouTubeSocialButton);
		mYouTubeSocialButton.SetParent(mSocialNode);
		
		mTwitchSocialButton = new FUIButton("TwitchSocialButton");
		mTwitchSocialButton.SetBackground("TwitchLogo.png");
		mTwitchSocialButton.AddHandleRelease(HandleTwitchSocialButton);
		mTwitchSocialButton.SetParent(mSocialNode);
		
		mRedditSocialButton = new FUIButton("RedditSocialButton");
		mRedditSocialButton.SetBackground("RedditLogo.png");
		mRedditSocialButton.AddHandleRelease(HandleRedditSocialButton);
		mRedditSocialButton.SetParent(mSocialNode);
	}
	
	/// <summary>
	/// Shows the player's full name at construction, or an empty label when there is no player meta
	/// or the name is empty; SyncSettings later replaces the text with UserName.
	/// </summary>
	public FLabel AllocateNickName()
	{
		string nickName = string.Empty;
		
		if(FApp.PlayerMeta != null && string.IsNullOrEmpty(FApp.PlayerMeta.UserFullName) == false)
		{
			nickName = FApp.PlayerMeta.UserFullName;
		}
		
		FLabel label = new FLabel("DefaultStyle", nickName, cTextSize, true, true, false);
		label.SetParent(this);
		label.Color = FUI.Colors.UIEmphasis;
		return label;
	}
	
	public FLabel AllocateVersionLabel(int size)
	{
		string versionText = FVersionLabel.GetVersionString();

		FLabel label = new FLabel("DefaultStyleLight", versionText, (float)size);
		label.SetParent(this);
		return label;
	}
	
	/// <summary>
	/// Builds "Title: identifier"; if the title id has no localized text, the raw id is used as the
	/// title.
	/// </summary>
	public FLabel AllocateSupportLabel(string titleId, string identifier, int size)
	{
		string localizedText = FLoc.GetString(titleId);
		string localizedLabel = string.IsNullOrEmpty(localizedText) ? titleId : localizedText;
		FLabel label = new FLabel("DefaultStyleLight", localizedLabel + ": " + identifier, (float)size);
		label.SetParent(this);
		return label;
	}

	public FLabel AllocateServerLabel(int size)
	{
		// Starts with a placeholder text; UpdateServerLabel fills in the real server string during
		// SyncSettings.
		FLabel label = new FLabel("DefaultStyleLight", "/", (float)size);
		label.SetParent(this);
		return label;
	}
	
	public FLabel AllocateEmail(int size)
	{
		string emailAddressText = string.Empty;
		
		emailAddressText = FApp.PlayerData.EmailAddress ?? string.Empty;

		if(FApp.PlayerData != null && string.IsNullOrEmpty(FApp.PlayerData.EmailAddress) == false)
		{
			emailAddressText = FApp.PlayerData.EmailAddress;
		}
		
		FLabel label = new FLabel("DefaultStyleLight", emailAddressText, (float)size);
		label.SetParent(this);
		return label;
	}

	/// <summary>
	/// Creates a blue spindle button named "Button_" plus the id. The caption is the localized
	/// string, or the id itself when the lookup returns null or empty, so a missing key such as
	/// "Persona.LogOutButton" shows as that literal text.
	/// </summary>
	public FUIButton AllocateButton(string stringId, Action<FUIButton, FTouch> handler)
	{
		FUIButton button = new FUIButton("Button_"+stringId);
		button.SetBackground("SpindleButtonBlue.png");
		button.SetForegroundColor(FUI.Colors.UIBody);
		button.AddHandleRelease(handler);
		string localizedText = FLoc.GetString(stringId);
		string localizedLabel = string.IsNullOrEmpty(localizedText) ? stringId : localizedText;
		button.SetText(localizedLabel, "DefaultStyleStroke", cTextSize, 14);
		
		return button;
	}

	/// <summary>
	/// Must run after the constructor; it can be called again with a new size. Labels are chained
	/// top to bottom from the nickname, each docked below the previous one in a strip 48 high.
	/// </summary>
	public void Layout( Vector2 size)
	{
		mSize = size;

		mNickNameLabel.DockInside(this, FNode.InnerDock.North, new Vector2(mSize.x, 48), 0, -32);
		mVersionLabel.DockOutside(mNickNameLabel, FNode.OuterDock.South, new Vector2(mSize.x, 48), 0, 0);
		mSupportLabel.DockOutside(mVersionLabel, FNode.OuterDock.South, new Vector2(mSize.x, 48), 0, 0);
		mServerLabel.DockOutside(mSupportLabel, FNode.OuterDock.South, new Vector2(mSize.x, 48), 0, 0);
		// The email row is docked only when text exists at layout time; a text set later by
		// SyncSettings does not re-dock it.
		if(mEmailLabel.Text.Length > 0)
		{
			mEmailLabel.DockOutside(mServerLabel, FNode.OuterDock.South, new Vector2(mSize.x, 48), 0, 0);
		}
		
		// Stack two columns of buttons in the center
		mLeftStack.DockInside(this, FNode.InnerDock.Center, cStackWidth, size.y - 256.0f, -(cStackWidth / 2f) - cMargin.x * 2, +cMargin.y * 2);
		// Each stack is emptied before it is restacked, so the buttons shown reflect the
		// registration state at this call. With width 500 and margin 16, the columns sit at x
		// offsets of -282 and +282, each size.y - 256 tall.
		mLeftStack.ClearStack (false);
		
		mRightStack.DockInside(this, FNode.InnerDock.Center, cStackWidth, size.y - 256.0f, +(cStackWidth / 2f) + cMargin.x * 2, +cMargin.y * 2);
		mRightStack.ClearStack (false);

		// Vanity Crystals
		{
			mCrystal.DockOutside (mVanityCrystalButton, OuterDock.West, new Vector2 (cTextButtonSize.y, cTextButtonSize.y), -cMargin.x, 0);
		}

		// Sets the Facebook caption before stacking so the button shows the current
		// connect/login/disconnect wording.
		UpdateFacebookButtonLabel();
		LayoutAndStackButton(mFacebookButton, mLeftStack, cTextButtonSize);
		LayoutAndStackButton(mNickButton, mLeftStack, cTextButtonSize);
		LayoutAndStackButton(mVanityCrystalButton, mLeftStack, cTextButtonSize);
		
		// If we are alredy logged in, show the logout button, otherwise show the login button
		LayoutAndStackButton(mSupportButton, mRightStack, cTextButtonSize);
		LayoutAndStackButton(mGameCodeButton, mRightStack, cTextButtonSize);
		// A null PlayerMeta counts as unregistered, so that case gets the login and register
		// buttons.
		if(FApp.PlayerMeta != null && FApp.PlayerMeta.IsRegistered == true)
		{
			LayoutAndStackButton(mLogOutButton, mLeftStack, cTextButtonSize);
			LayoutAndStackButton(mPasswordButton, mRightStack, cTextButtonSize);
		}
		else				
		{
			LayoutAndStackButton(mLogInButton, mLeftStack, cTextButtonSize);
			LayoutAndStackButton(mRegisterButton, mRightStack, cTextButtonSize);
		}

		// Website
		{
			const float cSpacing = 48, cControlSize = 96, cControlSizeLow = 96 - 28;

			// Width-to-height ratio threshold: a 16:9 screen (about 1.78) puts the icons in a
			// right-hand column, while 4:3 (about 1.33) falls back to the row below the labels.
			const float kScreenTooNarrowForRightSideSocial = 1.58f;

			if (Futile.Screen.WidescreenRatio >= kScreenTooNarrowForRightSideSocial) 
			{
				// Icon Vertical In A Column On Right Hand Side
				mSocialNode.DockInside(this, FNode.InnerDock.EastCenter, new Vector2(cSpacing * 6.25f, mSize.y), 0.0f, 0.0f);
				mYouTubeSocialButton.DockInside(mSocialNode, FNode.InnerDock.NorthCenter, new Vector2(96.0f, 68.0f), 0.0f, -24f);
				mTwitterSocialButton.DockOutside(mYouTubeSocialButton, FNode.OuterDock.North, new Vector2(96.0f, 96.0f), 0.0f, cSpacing);
				mFacebookSocialButton.DockOutside(mTwitterSocialButton, FNode.OuterDock.North, new Vector2(96.0f, 96.0f), 0.0f, cSpacing);
				
				mTwitchSocialButton.DockOutside (mYouTubeSocialButton, FNode.OuterDock.South, new Vector2 (200.0f, 68.0f), 0.0f, -cSpacing - 28.0f);
				mRedditSocialButton.DockOutside (mTwitchSocialButton, FNode.OuterDock.South, new Vector2 (133.0f, 34.0f), 0.0f, -cSpacing - 16.0f);
			} 
			else
			{
				// normal widescreen, use the bar underneath
				mSocialNode.DockOutside(mServerLabel, FNode.OuterDock.South, new Vector2(mSize.x, 156), 0, -48);

				// Icons horizontal in a row across the bottom
				const float cRowSpacing = 96, cTwitchWidth = 200, cRedditWidth = 133;
				// 200 + 133 - 2 × 96 = 141, so YouTube is shifted left by 70.5. This offsets the
				// row for the extra width of the Twitch and Reddit logos to its right compared
				// with the two square icons to its left.
				float rowOffset = cTwitchWidth + cRedditWidth - cControlSize * 2f;

				mYouTubeSocialButton.DockInside(mSocialNode, FNode.InnerDock.NorthCenter, new Vector2(cControlSize, cControlSizeLow), -(rowOffset * 0.5f), 0);
				// A negative x offset of 96 pushes each west-docked icon further left, and a
				// positive offset pushes each east-docked logo further right.
				mTwitterSocialButton.DockOutside(mYouTubeSocialButton, FNode.OuterDock.West, new Vector2(cControlSize, cControlSize), -cRowSpacing, 0);
				mFacebookSocialButton.DockOutside(mTwitterSocialButton, FNode.OuterDock.West, new Vector2(cControlSize, cControlSize), -cRowSpacing, 0);
				
				mTwitchSocialButton.DockOutside (mYouTubeSocialButton, FNode.OuterDock.East, new Vector2(cTwitchWidth, cControlSizeLow), cRowSpacing, 0);
				mRedditSocialButton.DockOutside (mTwitchSocialButton, FNode.OuterDock.East, new Vector2(cRedditWidth, 34), cRowSpacing, 0);
			}
		}
	}

	/// <summary>
	/// Three states: logged in gives the disconnect text, a known Facebook ID without a login gives
	/// the login text, otherwise the connect text.
	/// </summary>
	private void UpdateFacebookButtonLabel()
	{
		if(FApp.SocialManager.IsFacebookLoggedIn)
		{
			mFacebookButton.SetText(FLoc.GetString("Friends.DisconnectFacebookButton"));
		}
		else
		{
			if(FApp.SocialManager.HasFacebookID)
			{
				mFacebookButton.SetText(FLoc.GetString("Friends.LoginFacebookButton"));
			}
			else
			{
				mFacebookButton.SetText(FLoc.GetString("Friends.ConnectFacebookButton"));
			}
		}
	}

	public void LayoutAndStackButton(FUIButton button, FNodeStack stack, Vector2 size)
	{
		// Passes a zero offset, so the stack's Even mode alone decides where the button lands.
		stack.StackChild(button, size, Vector2.zero);
	}

    /// <summary>
    /// Re-syncs the displayed data each time the panel is added to the stage, so changes made
    /// elsewhere show when it reappears.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

		SyncSettings();
    }
	
	public void SyncSettings()
	{
		// Vanity Crystal Lookup
		{
			// A null icon, meaning no player meta, no vanity manager or no matching crystal, falls
			// back to the default square sprite.
			string icon = CurrentVanityCrystalIcon ();

			if (icon != null) 
			{
				mCrystal.SetSprite (icon);
			}
			else
			{
				mCrystal.SetSprite ("BlackSquare.png");
			}
		}

		string nickName = string.Empty;

		if(FApp.PlayerMeta != null && string.IsNullOrEmpty(FApp.PlayerMeta.UserName) == false)
		{
			nickName = FApp.PlayerMeta.UserName;
		}

		mNickNameLabel.Text = nickName;
		// Email is shown verbatim, with null mapped to empty.
		mEmailLabel.Text = FApp.PlayerData.EmailAddress ?? string.Empty;

		UpdateServerLabel();
	}
	
	protected void UpdateServerLabel()
	{
		string localizedServerText = FLoc.GetString("Persona.Server");
		string localizedServerLabel = string.IsNullOrEmpty(localizedServerText) ? "Persona.Server" : localizedServerText;
		// Produces "Label: router string", using the raw key "Persona.Server" as the label when no
		// localization exists.
		mServerLabel.Text = string.Format("{0}: {1}", localizedServerLabel, FApp.MetaConnection.RouterServerString);
	}

	// VANITY CRYSTALS
	protected void HandleVanityCrystalButton (FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		// The button sound plays even when the picker is refused because meta data is missing or
		// account changes are blocked.
		if(FApp.PlayerMeta == null || FMeta.VanityManager == null)
			return;
		
		if(FApp.HUD.CanModifyAccountSettings() == false)
			return;
		
		FPageCrystalPicker page = FApp.HUD.StartCrystalPicker();
		// The choice handler is attached between starting and finishing the picker, so it is
		// registered before the page is finalized.
		page.AddChoiceChangedEvent(VanityCrystalChanged);
		FApp.HUD.FinishCrystalPicker(page);
	}
	
	/// <summary>
	/// Linear search of the vanity list for the crystal whose DBID equals the player's current one;
	/// it returns the first match's icon.
	/// </summary>
	protected string CurrentVanityCrystalIcon()
	{
		if(FApp.PlayerMeta == null || FMeta.VanityManager == null)
			return null;
		
		for(int i = 0; i < FMeta.VanityManager.VanityCrystalList.Count; ++i)
		{
			FMetaProtoVanityCrystal crystal = FMeta.VanityManager.VanityCrystalList[i];
			
			if(crystal.DBID == FApp.PlayerMeta.CurrentVanityCrystalDBID)
			{			
				return crystal.Icon; // the last equipped crystal icon
			}
		}
		return null;
	}
	
	protected void VanityCrystalChanged(int vanityCrystalDBID)
	{
		FMetaProtoVanityCrystal proto = FMeta.VanityManager.GetProtoVanityCrystal(vanityCrystalDBID);
		
		if(proto == null)
			return;
		
		// A true result from TryConcernBlock stops the change here, so no server call or refresh
		// happens.
		if(FApp.MetaManager.TryConcernBlock(true))
			return;
		
		if(FApp.MetaManager != null)
		{
			// Sends the new crystal to the server with no completion callback, then re-syncs the
			// panel immediately.
			FApp.MetaManager.CallSetCurrentVanityCrystal(proto.DBID, null);
		}
		
		SyncSettings();
	}
	
	protected void HandleLoginButton(FUIButton button, FTouch touch)
	{
		if(FApp.HUD.CanModifyAccountSettings() == false)
			return;

		FApp.SoundManager.PlaySoundSet("UIButton");

		// Keeps local progress when entering the email page.
		FApp.HUD.PageEmail.ThrowawayLocalProgress = false;
		FApp.HUD.PushPage(FApp.HUD.PageEmail,true,false);
	}
	
	protected void HandleFacebookButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		if(FApp.SocialManager.IsFacebookLoggedIn)
		{
			FApp.SocialManager.DisconnectFacebookAccount();
		}
		else
		{
			FApp.SocialManager.LogIntoFacebook();
		}
	}

	protected void HandleNickButton(FUIButton button, FTouch touch)
	{
		if(FApp.HUD.CanModifyAccountSettings() == false)
			return;

		FApp.SoundManager.PlaySoundSet("UIButton");
		var page = FApp.HUD.PageNick;
		// Registers NickNameChanged so the nickname label refreshes after the nick page reports a
		// change.
		page.AddNameChangedEvent(NickNameChanged);
		FApp.HUD.PushPage(FApp.HUD.PageNick,true,false);
	}
	
	protected void HandleLogOutButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		// The confirmation dialog opens only when the meta connection is registered; otherwise the
		// press only plays a sound.
		if (FApp.MetaConnection.IsRegistered)
		{
			FApp.HUD.OpenYesNoDialog(FLoc.GetString("Persona.LogOut.Confirm.Title"), FLoc.GetString("Persona.LogOut.Confirm.Details"), FLoc.GetString("YesButton"), HandleConfirmLogOut, FLoc.GetString("NoButton"), null, HandleConfirmLogOut, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
		}
	}
	
	/// <summary>
	/// One-shot handler: after sending its analytics event it removes itself from the email page's
	/// login-success actions.
	/// </summary>
	protected void OnLogInSuccess()
	{
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PagePersonaLogInSuccess");
		
		FApp.HUD.PageEmail.RemoveLoginSuccessAction(OnLogInSuccess);
	}
	
	/// <summary>
	/// Blocks account changes while matchmaking or hosting a friendly game. Both states show the
	/// same error for 2 seconds plus a fail sound, unless showDialog is false.
	/// </summary>
	protected bool CanModifyAccountSettings(bool showDialog = true)
	{
		if (FApp.ServerGameManager.CurrentState == GameServerState.Matchmaking)
		{
			if (showDialog)
			{
				FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Persona.Error.Matchmaking"), false, 2f);
				FApp.SoundManager.PlaySoundSet("UIFail");
			}
			
			return false;
		}

		if (FApp.ServerGameManager.CurrentState == GameServerState.HostingFriendlyGame)
		{
			if (showDialog)
			{
				FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Persona.Error.Matchmaking"), false, 2f);
				FApp.SoundManager.PlaySoundSet("UIFail");
			}
			
			return false;
		}
		
		return true;
	}

	protected void HandleLogInButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		// Acts only for unregistered players or when there is no player meta; for a registered
		// player the press only plays the sound.
		if (FApp.PlayerMeta == null || FApp.PlayerMeta.IsRegistered == false)
		{
			if (CanModifyAccountSettings() == false)
			{
				return;
			}
			
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PagePersonaLogInButton");
			FApp.SoundManager.PlaySoundSet("UIButton");
			
			FApp.HUD.PageEmail.ThrowawayLocalProgress = false;
			// Registers OnLogInSuccess before pushing the page, so a successful login sends the
			// success analytics event once.
			FApp.HUD.PageEmail.AddLoginSuccessAction(OnLogInSuccess);
			FApp.HUD.PushPage(FApp.HUD.PageEmail,true,false);
		}
	}
	
	protected void HandleConfirmLogOut()
	{
		// Logs out of the social manager first, then starts the auth logout.
		FApp.SocialManager.LogOut();
		
		// Removing the handler before adding it keeps exactly one subscription even if a logout is
		// confirmed more than once.
		FApp.AuthManager.LogOutResultEvent -= this.OnLogOutResult;
		FApp.AuthManager.LogOutResultEvent += this.OnLogOutResult;
		// A false return means the request could not start; the handler is detached again and a
		// no-connection dialog appears instead of the wait dialog.
		if (FApp.AuthManager.LogOut())
		{	
			mWaitDialog = FApp.HUD.OpenWaitDialog(FLoc.GetString("Persona.LogOut.Occurring.Title"), FLoc.GetString("Persona.LogOut.Occurring.Details"), null, null, null, FUIPage.TransitionStyles.Fade, false, true);
		}
		else
		{
			FApp.AuthManager.LogOutResultEvent -= this.OnLogOutResult;
			FApp.HUD.OpenOkDialog(FLoc.GetString("Persona.LogOut.NoConnection.Title"), FLoc.GetString("Persona.LogOut.NoConnection.Details"), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
		}
	}
	
	protected void OnLogOutResult(LogoutOutcome outcome)
	{
		// Closes the pending wait dialog before showing either result dialog.
		CloseWaitDialog();
		
		if (outcome == LogoutOutcome.Success)
		{
			// Only a successful logout attaches HandleLogOutAck, which leads to the application
			// quitting; a failure just shows a message.
			FApp.HUD.OpenOkDialog(FLoc.GetString("Persona.LogOut.Complete.Title"), FLoc.GetString("Persona.LogOut.Complete.Details"), HandleLogOutAck, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
		}
		else
		{
			FApp.HUD.OpenOkDialog(FLoc.GetString("Persona.LogOut.Failed.Title"), FLoc.GetString("Persona.LogOut.Failed.Details"), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
		}
	}
	
	private void HandleLogOutAck()
	{
		var loginTransition = FUIPage.TransitionStyles.None;
		FPageOkDialog dlg = FApp.HUD.OpenWaitDialog(
			FLoc.GetString("Persona.LogOut.Restart.Title"),
			FLoc.GetString("Persona.LogOut.Restart.Details"),
			null,
			null,
			null,
			loginTransition,
			false,
			false);
		
		// Forces the restart dialog's transition to finish so it is fully shown before
		// Application.Quit is called.
		dlg.ForceTransitionComplete();
		// Quit
		Application.Quit();
	}
	
	private void CloseWaitDialog()
	{
		// The null check makes repeated calls harmless, and resetting the field keeps a closed
		// dialog from being closed again.
		if(mWaitDialog != null)
		{
			mWaitDialog.Close();
			mWaitDialog = null;
		}
	}

	protected void NickNameChanged()
	{
		SyncSettings(); // Refresh our player name
	}

	protected void HandlePasswordButton(FUIButton button, FTouch touch)
	{
		if(FApp.HUD.CanModifyAccountSettings() == false)
			return;

		FApp.SoundManager.PlaySoundSet("UIButton");
		// Starts the email page's forgot-password flow directly instead of pushing a page from
		// here.
		FApp.HUD.PageEmail.ForgotPassword();
	}
	
	protected void HandleRegisterButton(FUIButton button, FTouch touch)
	{
		if(FApp.HUD.CanModifyAccountSettings() == false)
			return;

		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageRegisterPicker, true, false);
	}

	protected void HandleSupportButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageSupport,true,false);
	}

	protected void HandleGameCodeButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FPageGameCode gameCodePage = FApp.HUD.PageGameCode;
		// Clears any previous game code before the page is shown.
		gameCodePage.SetGameCode(string.Empty);
		FApp.HUD.PushPage(gameCodePage,true,false);
	}

	protected void HandleFaceBookSocialButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// Each social button plays the button sound, then opens its configured address through
		// Unity's Application.OpenURL.
		Application.OpenURL(FConfig.FacebookSocialURL);
	}
	
	protected void HandleTwitterSocialButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		Application.OpenURL(FConfig.TwitterSocialURL);
	}
	
	protected void HandleYouTubeSocialButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		Application.OpenURL(FConfig.YouTubeSocialURL);
	}
	
	protected void HandleTwitchSocialButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		Application.OpenURL(FConfig.TwitchSocialURL);
	}
	
	protected void HandleRedditSocialButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		Application.OpenURL(FConfig.RedditSocialURL);
	}
}
