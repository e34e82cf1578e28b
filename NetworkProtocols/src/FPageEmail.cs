/*
 * Runs a modal dialog that collects an email address and, unless it is hidden, a password,
 * validates them, and then drives sign-in or account linking through the app's auth manager and
 * meta connection. Submit runs CheckFields and then either asks the server whether the account can
 * be used (the CanAuth round trip, whose OnCanAuthResult handler may call Submit again) or starts
 * auth according to the current connection state. Results come back through subscribed events:
 * OnEmailSuccess, HandleNicknameResult and OnConnectionFailed each clear the waiting state, and
 * the success dialog's OnEmailSuccessOK closes the page and fires the registered login-success
 * actions. The mWaitingForAuth flag, set while a request is in flight, blocks closing, Escape,
 * Return and resubmission.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using UnityEngine;

public class FPageEmail : FUIPage
{
    /// <summary>
    /// Inset used on both sides of the dialog: rows are 1200 - 4 * 32 = 1072 units wide, and the
    /// submit button sits 32 units in from the bottom-right corner.
    /// </summary>
    public static readonly float cMargin = 32f;
    public static readonly float cTitleBarHeight = 96f;
    /// <summary>
    /// Height of both the email row and the password row in LayoutPage.
    /// </summary>
    public static readonly float cNameNodeHeight = 96f;

    protected FUICollider mCollider = null;
    protected FNode mDialog = null;
    protected FSlicedSprite mBackground = null;
    protected FUITitleBar mTitleBar = null;
    protected FLabel mDescription = null;
    protected FNode mEmailNode = null;
    protected FLabel mEmailLabel = null;
    protected FSlicedSprite mEmailTextBackground = null;
    protected FTextEntry mEmailTextEntry = null;
    protected FNode mPasswordNode = null;
    protected FLabel mPasswordLabel = null;
    protected FSlicedSprite mPasswordTextBackground = null;
    protected FTextEntry mPasswordTextEntry = null;
    /// <summary>
    /// Tab cycles through these nodes in the order they are added in the constructor, and
    /// HandleChildWantFocus only grants focus to nodes in this list.
    /// </summary>
    protected List<FNode> mTabNodes = new List<FNode>();
    protected FUIButton mSubmitButton = null;
    /// <summary>
    /// Node that currently holds keyboard focus; null makes HandleUpdate move focus back to the
    /// email entry on the next update.
    /// </summary>
    protected FNode mFocusNode = null;
    /// <summary>
    /// True from SetWaitingForAuth until ClearWaitingForAuth; while set, CheckFields refuses to
    /// submit and CloseDialog, Escape and Return do nothing.
    /// </summary>
    protected bool mWaitingForAuth = false;
    protected FUISpinner mSpinner = null;
    /// <summary>
    /// Set by BadAccountCredentials so that a later OnEmailSuccess saves the address but skips the
    /// success dialog; Submit clears it at the start of every attempt.
    /// </summary>
    protected bool mBadCredentials = false;
    /// <summary>
    /// Multicast callback that OnEmailSuccessOK invokes after the dialog closes; it is managed only
    /// through AddLoginSuccessAction and RemoveLoginSuccessAction.
    /// </summary>
    protected Action mLoginSuccess = null;
    protected FUIButton mForgotPasswordButton = null;
    /// <summary>
    /// Once true, Submit skips the CanAuth pre-check and goes straight to the connection-state
    /// branches; ClearWaitingForAuth resets it to false.
    /// </summary>
    protected bool mCanAuthComplete = false;

    /// <summary>
    /// Mirrors the title bar close button; when false, Escape is swallowed without closing the
    /// page.
    /// </summary>
    protected bool mCanCancel = true;
    protected bool mShowPasswordEntry = true;
    
    public FPageEmail( string name )
        : base( name )
    {
        Modal = true;
        SepiaUnder = true;
        // Defaulting to true means Submit never takes the CanAuth linking path unless a caller
        // sets this to false before submitting.
        ThrowawayLocalProgress = true;
        IsWelcomePageOnStage = false;
        
        TransitionStyle = TransitionStyles.Scale;
        
        mCollider = new FUICollider(Name + ".Collider");
        mCollider.SetParent( this );

        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent( this );

        mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png");
        mBackground.SetParent( mDialog );

        mTitleBar = new FUITitleBar( Name + ".TitleBar" );
        mTitleBar.SetTitle(FLoc.GetString(Name + ".TitleLabel"));
        mTitleBar.SetCloseButton( CloseDialog, true );
        mTitleBar.SetParent( mDialog );

        mDescription = new FLabel( Name + ".Description", "DefaultStyleLight", "");
        mDescription.SetParent(mTitleBar);
        mDescription.Text = FLoc.GetString(Name + ".Description");
        mDescription.Wrap = true;
        mDescription.Color = FColorNames.Get("UIBody");

        mEmailNode = new FNode(Name + ".EmailNode");
        mEmailNode.SetParent( mDialog );

        mEmailLabel = new FLabel( Name + ".EmailNode.Label", "DefaultStyleLight", "");
        mEmailLabel.SetParent( mEmailNode );

        mEmailLabel.Justify(FNode.Sides.Left, FNode.Sides.Bottom);

        mEmailLabel.Text = FLoc.GetString(Name + ".EmailLabel");
        mEmailLabel.Color = FUI.Colors.UITitle;
        mEmailTextBackground = new FSlicedSprite( Name + ".EmailNode.TextBackground", "BlackSquare.png");
        mEmailTextBackground.SetParent( mEmailNode );

        mEmailTextEntry = new FTextEntry( Name + ".EmailNode.TextEntry", "DefaultStyleLight", 48, HorizSide.Center, VertSide.Center, 128);
        mEmailTextEntry.SetParent( mEmailNode );
        // Tapping the entry routes its focus request through HandleChildWantFocus, so the focus
        // node and Tab position stay in step with touch input.
        mEmailTextEntry.AddHandleWantFocus( HandleChildWantFocus );
        mEmailTextEntry.KeyboardOptions = FKeyboardOptions.DefaultEmail;

        mPasswordNode = new FNode(Name + ".PasswordNode");
        mPasswordNode.SetParent( mDialog );

        mPasswordLabel = new FLabel( Name + ".PasswordNode.PasswordLabel", "DefaultStyleLight", "");
        mPasswordLabel.Justify(FNode.Sides.Left, FNode.Sides.Bottom);
        mPasswordLabel.SetParent( mPasswordNode );

        mPasswordLabel.Text = FLoc.GetString(Name + ".PasswordLabel");
        mPasswordLabel.Color = FUI.Colors.UITitle;
        mPasswordTextBackground = new FSlicedSprite(Name + ".PasswordNode.TextBackground", "BlackSquare.png");
        mPasswordTextBackground.SetParent( mPasswordNode );

        mPasswordTextEntry = new FTextEntry(Name + ".PasswordNode.TextEntry", "DefaultStyleLight", 48, HorizSide.Center, VertSide.Center, 512);
        mPasswordTextEntry.SetParent( mPasswordNode );
        mPasswordTextEntry.AddHandleWantFocus( HandleChildWantFocus );
        mPasswordTextEntry.KeyboardOptions = FKeyboardOptions.DefaultPassword;

        mSubmitButton = new FUIButton( "PauseMainMenuButton" );
        mSubmitButton.SetBackground( "SpindleButtonGreen.png" );
        mSubmitButton.SetForegroundColor( FUI.Colors.UIBody );
        mSubmitButton.SetText( FLoc.GetString(Name + ".SubmitButton"), "DefaultStyleStroke", 36.0f, 0f );
        mSubmitButton.AddHandleRelease( HandleSubmitButton );
        mSubmitButton.WantsFocus = true;
        mSubmitButton.SetParent( mDialog );

        mForgotPasswordButton = new FUIButton( "ForgotPasswordButton" );
        mForgotPasswordButton.SetBackground( "SpindleButtonRed.png" );
        mForgotPasswordButton.SetForegroundColor( FUI.Colors.UIBody );
        mForgotPasswordButton.SetText( FLoc.GetString(Name + ".ForgotPasswordButton"), "DefaultStyleStroke", 36.0f, 0f );
        mForgotPasswordButton.SetTextWrap( true );
        mForgotPasswordButton.AddHandleRelease( HandleForgotPasswordButton );
        mForgotPasswordButton.WantsFocus = true;
        mForgotPasswordButton.SetParent( mDialog );

        // The forgot-password button is not in this list, so Tab never lands on it and
        // HandleChildWantFocus refuses to focus it.
        mTabNodes.Add(mEmailTextEntry);
        mTabNodes.Add(mPasswordTextEntry);
        mTabNodes.Add(mSubmitButton);
    }

    public bool ThrowawayLocalProgress { get; set; }
    public bool IsWelcomePageOnStage { get; set; }

    /// <summary>
    /// Removing before adding keeps one subscription per delegate, so registering the same action
    /// twice still invokes it only once.
    /// </summary>
    public void AddLoginSuccessAction(Action action)
    {
        mLoginSuccess -= action;
        mLoginSuccess += action;
    }

    public void RemoveLoginSuccessAction (Action action)
    {
        mLoginSuccess -= action;
    }

    public override void LayoutPage()
    {
        base.LayoutPage();

        // All sizes derive from a 1200 x 880 dialog: rows are 1072 wide, labels take 20% (214.4),
        // and the text areas get the remaining 857.6.
        Vector2 dialogSize = new Vector2( 1200, 880 );
        Vector2 titleBarSize = new Vector2( dialogSize.x, FUITitleBar.cDefaultHeight );
        Vector2 buttonSize = new Vector2( 72, 72 );
        Vector2 nameNodeSize = new Vector2( dialogSize.x - cMargin * 4.0f, cNameNodeHeight );
        Vector2 nameLabelSize = new Vector2( nameNodeSize.x * 0.2f, nameNodeSize.y );
        Vector2 nameTextSize = new Vector2( nameNodeSize.x - nameLabelSize.x, nameNodeSize.y );
        Vector2 emailNodeSize = new Vector2( dialogSize.x - cMargin * 4.0f, cNameNodeHeight );
        Vector2 emailLabelSize = new Vector2( emailNodeSize.x * 0.2f, emailNodeSize.y );
        Vector2 emailTextSize = new Vector2( emailNodeSize.x - emailLabelSize.x, emailNodeSize.y );
        Vector2 submitSize = new Vector2( 300, 96);
        // The forgot-password button is a third of the dialog width (400) and the same height as
        // submit.
        Vector2 forgotPasswordSize = new Vector2( dialogSize.x / 3, 96);
        Vector2 descriptionSize = new Vector2( dialogSize.x - cMargin * 4.0f, 256 );

        mCollider.DockInside( this, InnerDock.Center, Futile.Screen.Size, 0.0f, 0.0f );
        mDialog.DockInside( this, InnerDock.Center, dialogSize, 0.0f, 0.0f );
        mBackground.DockInside( mDialog, InnerDock.Center, dialogSize, 0.0f, 0.0f );
        mTitleBar.Layout( titleBarSize );
        mTitleBar.DockInside( mDialog, InnerDock.North, titleBarSize, 0.0f, -mTitleBar.ExteriorMargin );

        // The description hangs 50 units below the title bar, and the email row is placed 400
        // units below it, which leaves room for the 256-tall description.
        mDescription.DockOutside( mTitleBar, OuterDock.South, descriptionSize, 0f, -50f);

        mEmailNode.DockOutside( mTitleBar, OuterDock.South, emailNodeSize, 0f, -400);
        mEmailLabel.DockInside( mEmailNode, InnerDock.West, emailLabelSize, Vector2.zero );

        mEmailTextBackground.DockInside( mEmailNode, InnerDock.East, emailTextSize, Vector2.zero );
        mEmailTextEntry.DockInside( mEmailNode, InnerDock.East, emailTextSize, Vector2.zero );

        // The password row is stacked 10 units under the email row; the name-node sizes are
        // computed the same way as the email sizes, so the two rows line up.
        mPasswordNode.DockOutside( mEmailNode, OuterDock.South, nameNodeSize, 0f, -10);
        mPasswordLabel.DockInside( mPasswordNode, InnerDock.NorthWest, nameLabelSize, Vector2.zero);

        mPasswordTextBackground.DockInside( mPasswordNode, InnerDock.East, nameTextSize, Vector2.zero);
        mPasswordTextEntry.DockInside( mPasswordNode, InnerDock.East, nameTextSize, Vector2.zero);

        // Submit is anchored to the dialog's bottom-right corner, and the forgot-password button
        // is docked to its left with a 32-unit gap, so moving submit moves both.
        mSubmitButton.DockInside(mDialog, InnerDock.SouthEast, submitSize, -cMargin, cMargin);
        mForgotPasswordButton.DockOutside(mSubmitButton, OuterDock.West, forgotPasswordSize, -cMargin, 0f);

        MarkDirtyRecursive();
    }

    /// <summary>
    /// Reports whether the page is on stage; no separate text-entry state is consulted.
    /// </summary>
    public bool IsTextEntryOn()
    {
        return OnStage;
    }

    /// <summary>
    /// Keeps the Escape behaviour and the visible close button consistent by setting both together.
    /// </summary>
    public void SetCanCancel(bool v)
    {
        mCanCancel = v;
        mTitleBar.ShowCloseButton(v);
    }

    /// <summary>
    /// Detaching the password row takes it off stage, which is what CheckFields tests to make the
    /// password optional; no method here re-attaches it.
    /// </summary>
    public void SetNoPassword()
    {
        mShowPasswordEntry = false;

        if(mPasswordNode != null)
        {
            mPasswordNode.Unparent();
        }

        if (mTitleBar != null)
        {
            mTitleBar.Title = FLoc.GetString(this.Name + ".TitleLabel.NoPassword");
        }
    }

    public override void TransitionOut()
    {
        TransitionOut(mDialog);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        LayoutPage();

        TransitionIn(mDialog);

        // Captured on every show; it selects which analytics event variant each step below sends
        // and stays fixed until the page is shown again.
        IsWelcomePageOnStage = FApp.HUD.PageWelcome.OnStage;

        if(IsWelcomePageOnStage)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "PageEmailOpened");
        }
        else
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageEmailOpenedNotFTUE");
        }

        // Each showing starts cancellable, undoing any earlier SetCanCancel(false).
        SetCanCancel(true);

        // Clearing focus here makes the first HandleUpdate call focus the email entry.
        mFocusNode = null;

        if (mEmailTextEntry != null && mPasswordTextEntry != null)
        {
            if (FApp.PlayerData != null)
            {
                mEmailTextEntry.SetText(FApp.PlayerData.EmailAddress, false);
            }
            else
            {
                mEmailTextEntry.SetText(string.Empty, false);
            }

            mPasswordTextEntry.SetText(string.Empty, false);
        }

        // Bitwise test: any session whose auth flags include the anonymous bit gets the
        // password-free variant of the dialog.
        if ((FApp.MetaConnection.GetSessionAuthSystem() & TangoMeta.AuthSystem.AUTH_ANONYMOUS) != 0)
        {
              SetNoPassword();
        }
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        // Unsubscribing on removal keeps a closed page from reacting to later auth or connection
        // events that Submit subscribed it to.
        FMetaManagerClient.PlayerMetaStateReceivedEvent -= OnEmailSuccess;

        if ( FApp.MetaConnection != null )
        {
            FApp.MetaConnection.ConnectionFailedEvent -= OnConnectionFailed;

            FApp.MetaConnection.CanAuthResultEvent -= OnCanAuthResult;

            FApp.MetaConnection.RemoveNicknameResultEvent(HandleNicknameResult);
        }
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // Runs every update, so focus is restored to the email entry whenever it has been cleared.
        if (mFocusNode == null)
        {
            SetInitialFocus();
        }

        if (mEmailTextEntry != null && mPasswordTextEntry != null && mSubmitButton != null)
        {
            // Submit is greyed out whenever the email field is empty, so a click on it never
            // reaches CheckFields with no email.
            if (string.IsNullOrEmpty(mEmailTextEntry.Text))
            {
                mSubmitButton.Disable(true, false);
            }
            else
            {
                mSubmitButton.Enable(true, false);
            }
        }
    }

    protected void HandleSubmitButton(FUIButton button, FTouch touch)
    {
        Submit();
    }

    protected void HandleForgotPasswordButton(FUIButton button, FTouch touch)
    {
        ForgotPassword();
    }

    protected void SetInitialFocus()
    {
        if (mEmailTextEntry != null)
        {
            SetFocus(mEmailTextEntry);
        }
    }

    /// <summary>
    /// Releases the previous node from the engine's focus set before registering the new one;
    /// passing null simply drops focus.
    /// </summary>
    protected void SetFocus(FNode node)
    {
        if (mFocusNode != null)
        {
            Futile.Instance.RemoveFocusNode(mFocusNode);
        }

        mFocusNode = node;

        if (mFocusNode != null)
        {
            Futile.Instance.AddFocusNode(mFocusNode);
        }
    }

    /// <summary>
    /// Linear search by reference; returns -1 for null or for any node outside the tab list, such
    /// as the forgot-password button.
    /// </summary>
    protected int GetTabIndex(FNode node)
    {
        for (int i = 0; i < mTabNodes.Count; ++i)
        {
            if(mTabNodes[i] == node)
            {
                return i;
            }
        }

        return -1;
    }

    public override bool HandleInput()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            // If nothing in the tab list is focused, Tab only restores focus to the email entry
            // and does not advance.
            int index = GetTabIndex(mFocusNode);
            if (index < 0)
            {
                SetInitialFocus();
                return true;
            }

            int tabDir = 1;
            // Cycle around.
            int newIndex = index + tabDir;
            // Wraps past the end, for example from submit (index 2) to 3, which resets to 0, the
            // email entry; nodes that cannot gain focus are skipped. If no node qualifies, the
            // loop ends without consuming the key.
            while (newIndex != index)
            {
                if (newIndex >= mTabNodes.Count)
                {
                    newIndex = 0;
                }
                else if (newIndex < 0)
                {
                    newIndex = mTabNodes.Count - 1;
                }

                if (mTabNodes[newIndex].CanGainFocus())
                {
                    SetFocus(mTabNodes[newIndex]);
                    return true;
                }
                else
                {
                    newIndex += tabDir;
                }
            }
        }

        // Escape is always consumed, even when it is ignored because auth is pending or cancelling
        // is disabled.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (mWaitingForAuth)
            {
                return true;
            }

            if (!mCanCancel)
            {
                return true;
            }

            CloseDialog();
            return true;
        }

        // Return is consumed and plays the click sound before checking focus, so it clicks even
        // when it does nothing.
        if (Input.GetKeyDown(KeyCode.Return))
        {
            if (mWaitingForAuth)
            {
                return true;
            }

            FApp.SoundManager.PlaySoundSet("UIButton");

            if (mFocusNode == mEmailTextEntry)
            {
                // Return on an empty email field fills in the saved player address instead of
                // submitting.
                if (string.IsNullOrEmpty( mEmailTextEntry.Text ))
                {
                    mEmailTextEntry.SetText(FApp.PlayerData.EmailAddress, false);
                    return true;
                }
            }
            else if (mFocusNode == mSubmitButton)
            {
                Submit();
            }
            else if(mFocusNode == mForgotPasswordButton)
            {
                ForgotPassword();
            }

            return true;
        }

        return false;
    }

    public void HandleChildWantFocus(FNode childNode)
    {
        // Ignores null and any node outside the tab list, so only the two entries and the submit
        // button can take focus this way.
        if (childNode == null)
        {
            return;
        }

        if (!mTabNodes.Contains(childNode))
        {
            return;
        }

        SetFocus( childNode );
    }

    protected void SetWaitingForAuth()
    {
        // Analytics is sent before the spinner is shown, so every wait start is recorded even if
        // the page is later removed.
        mWaitingForAuth = true;

        if(IsWelcomePageOnStage)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "PageEmailSetWaitAuth");
        }
        else
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageEmailSetWaitAuthNotFTUE");
        }

        // The spinner is created only once per wait; ClearWaitingForAuth disposes of it and nulls
        // the field so the next wait builds a fresh one.
        if (mSpinner == null )
        {
            mSpinner = new FUISpinner();
            mSpinner.InitializeSpinner();
            mSpinner.SetParent( mDialog );
            mSpinner.DockInside( mDialog, FNode.InnerDock.Center, 96f, 96f, 0.0f, 0.0f );
        }

        if (mSubmitButton != null)
        {
            // Detaching the submit button stops further touches from starting a second request
            // while one is pending.
            mSubmitButton.Unparent();
        }

        MarkDirtyRecursive();
    }

    protected void ClearWaitingForAuth()
    {
        mWaitingForAuth = false;
        // Resetting mCanAuthComplete here means any caller that wants to skip the CanAuth step
        // must set it again after clearing, as OnCanAuthResult and LinkIt do.
        mCanAuthComplete = false;

        if (IsWelcomePageOnStage)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "PageEmailClearWaitAuth");
        }
        else
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageEmailClearWaitAuthNotFTUE");
        }

        if (mSubmitButton != null)
        {
            mSubmitButton.SetParent(mDialog);
        }

        if ( mSpinner != null )
        {
            Cleanup( mSpinner );
            mSpinner = null;
        }

        MarkDirtyRecursive();
    }

    /// <summary>
    /// Handles a bad-credentials CanAuth result: it ends the wait, shows an error, resets the
    /// fields and flags the failure for OnEmailSuccess.
    /// </summary>
    public void BadAccountCredentials()
    {
        if (IsWelcomePageOnStage)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "PageEmailBadCredentials");
        }
        else
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageEmailBadCredentialsNotFTUE");
        }

        ClearWaitingForAuth();
        FApp.HUD.OpenOkDialog( FLoc.GetString("PageEmail.InvalidSerenityAccount.Title"),
                               FLoc.GetString("PageEmail.InvalidSerenityAccount.Body"),
                               null,
                               null,
                               null,
                               FUIPage.TransitionStyles.Fade,
                               FPageOkDialog.AndroidBackButtonType.Button0 );
        // Restores the saved email, or empty when none is saved, and always clears the password so
        // it must be typed again.
        string newText = string.Empty;
        if(!string.IsNullOrEmpty(FApp.PlayerData.EmailAddress))
        {
            newText = FApp.PlayerData.EmailAddress;
        }
        mEmailTextEntry.SetText(newText, false);
        mPasswordTextEntry.SetText(string.Empty, false);
        mBadCredentials = true;
    }

    public void ForgotPassword()
    {
        if(IsWelcomePageOnStage)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "ForgotPWButtonPressed");
        }
        else
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "ForgotPWButtonPressedNotFTUE");
        }

        // Opens the configured reset page in the platform browser; nothing on this page changes
        // state.
        Application.OpenURL(FConfig.PasswordResetURL);
    }

    protected bool CheckFields()
    {
        // Returning false while waiting shows no dialog, so a repeated submit during a pending
        // request is silently ignored.
        if (mWaitingForAuth)
        {
            return false;
        }

        if(mEmailTextEntry == null
           || mPasswordTextEntry == null)
        {
            return false;
        }

        if (string.IsNullOrEmpty(mEmailTextEntry.Text))
        {
            FApp.HUD.OpenOkDialog( FLoc.GetString( "PageEmail.InvalidEmail.Title" ),
                                    FLoc.GetString( "PageEmail.EmptyEmail.Details" ),
                                    null,
                                    null,
                                    null,
                                    FUIPage.TransitionStyles.Fade,
                                    FPageOkDialog.AndroidBackButtonType.Button0 );
            return false;
        }

        // The password is optional when its row has been detached or when the active auth system
        // is exactly anonymous; otherwise an empty password is rejected.
        bool passwordIsRequired = true;

        if (mPasswordNode != null && !mPasswordNode.OnStage)
        {
            passwordIsRequired = false;
        }

        if (FApp.AuthManager.ActiveAuth.AuthSystem == TangoMeta.AuthSystem.AUTH_ANONYMOUS)
        {
            passwordIsRequired = false;
        }

        if (passwordIsRequired && string.IsNullOrEmpty(mPasswordTextEntry.Text))
        {
            FApp.HUD.OpenOkDialog( FLoc.GetString( "PageEmail.InvalidPassword.Title" ),
                                    FLoc.Format( "PageEmail.InvalidPassword.Details", mEmailTextEntry.Text ),
                                    null,
                                    null,
                                    null,
                                    FUIPage.TransitionStyles.Fade,
                                    FPageOkDialog.AndroidBackButtonType.Button0 );
            return false;
        }

        // The click sound plays only once the empty-field checks have passed, so those rejections
        // stay silent apart from their dialog.
        FApp.SoundManager.PlaySoundSet("UIButton");

        bool isSerenity = IsSerenity();

        // Outside Serenity auth, entering the address already saved for the player is rejected as
        // a duplicate.
        if (!isSerenity && mEmailTextEntry.Text == FApp.PlayerData.EmailAddress)
        {
            FApp.HUD.OpenOkDialog( FLoc.GetString( "PageEmail.InvalidEmail.Title" ),
                                   FLoc.Format( "PageEmail.SameEmail.Details", mEmailTextEntry.Text ),
                                   null,
                                   null,
                                   null,
                                   FUIPage.TransitionStyles.Fade,
                                   FPageOkDialog.AndroidBackButtonType.Button0 );
            return false;
        }

        // Check for email address validity.
        string address = string.Empty;
        // MailAddress throws on text it cannot parse, for example a string with no @ sign, and
        // each throw is shown as the invalid-email dialog.
        try
        {
            MailAddress mailAddr = new MailAddress( mEmailTextEntry.Text );
            address = mailAddr.Address;
        }
        catch ( Exception )
        {
            FApp.HUD.OpenOkDialog( FLoc.GetString( "PageEmail.InvalidEmail.Title" ),
                                   FLoc.Format( "PageEmail.InvalidEmail.Details", mEmailTextEntry.Text ),
                                   null,
                                   null,
                                   null,
                                   FUIPage.TransitionStyles.Fade,
                                   FPageOkDialog.AndroidBackButtonType.Button0 );
            return false;
        }

        // A parsed address that is empty or lacks an @ sign is rejected as well.
        if ( string.IsNullOrEmpty( address ) || !address.Contains("@") )
        {
            FApp.HUD.OpenOkDialog( FLoc.GetString( "PageEmail.InvalidEmail.Title" ),
                                   FLoc.Format( "PageEmail.InvalidEmail.Details", mEmailTextEntry.Text ),
                                   null,
                                   null,
                                   null,
                                   FUIPage.TransitionStyles.Fade,
                                   FPageOkDialog.AndroidBackButtonType.Button0 );
            return false;
        }

        // Dropping any leftover OnDisconnected handler ensures only the branch Submit takes next
        // decides whether it fires.
        FApp.MetaConnection.DisconnectedEvent -= OnDisconnected;

        return true;
    }

    protected bool Submit()
    {
        // Each attempt starts with the bad-credentials flag cleared, so a success after a retry
        // shows the normal dialog.
        mBadCredentials = false;

        if(IsWelcomePageOnStage)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "LoginButtonPressed");
        }
        else
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "LoginButtonPressedNotFTUE");
        }

        if (!CheckFields())
        {
            return false;
        }

        bool isSerenity = IsSerenity();
        string emailText = string.Empty;
        string passwordText = string.Empty;

        if (mEmailTextEntry != null)
        {
            emailText = mEmailTextEntry.Text;
        }

        if (mPasswordTextEntry != null)
        {
            passwordText = mPasswordTextEntry.Text;
        }

        // If we are linking up accounts then we check to see if the email address passed in is associated already.
        // The prompt to link will go out after the canauth result has come out.
        if (!ThrowawayLocalProgress && !mCanAuthComplete)
        {
            // Linking path: the credentials are stored, the server is asked whether they can
            // authenticate, and Submit returns while waiting; OnCanAuthResult later either
            // prompts, reports bad credentials, or calls Submit again with mCanAuthComplete set.
            FApp.MetaConnection.CanAuthResultEvent -= OnCanAuthResult;
            FApp.MetaConnection.CanAuthResultEvent += OnCanAuthResult;
            FApp.AuthManager.AddSerenityEmailAddress(emailText, passwordText);
            FApp.AuthManager.AttemptCanAuth();
            SetWaitingForAuth();
            return true;
        }

        // Remove-then-add keeps exactly one subscription to each result event no matter how many
        // times Submit runs; HandleRemovedFromStage undoes all of them.
        FMetaManagerClient.PlayerMetaStateReceivedEvent -= OnEmailSuccess;
        FMetaManagerClient.PlayerMetaStateReceivedEvent += OnEmailSuccess;

        FApp.MetaConnection.ConnectionFailedEvent -= OnConnectionFailed;
        FApp.MetaConnection.ConnectionFailedEvent += OnConnectionFailed;

        FApp.MetaConnection.AddNicknameResultEvent(HandleNicknameResult);

        // If we are not connected at all
        if (FApp.MetaConnection.ConnectionState == MetaConnectionState.Disconnected )
        {
            // With no connection, OnDisconnected is called directly: it stores the credentials for
            // the active auth system and starts a connection.
            SetWaitingForAuth();
            OnDisconnected();
        }
        // This is the case where the meta connection exists but the client is able to connect and log in.
        else if ( !isSerenity && FApp.MetaConnection.ConnectionState == MetaConnectionState.HaveSocket)
        {
            // A non-Serenity client that already has a socket authenticates in place using the
            // email alone.
            FApp.AuthManager.AddHackMetaEmailAddress(emailText);
            FApp.AuthManager.AttemptAuth();
            SetWaitingForAuth();
        }
        // This is the case where the client is able to connect and log in using serenity.
        else if (isSerenity && FApp.MetaConnection.ConnectionState == MetaConnectionState.Disconnected)
        {
            FApp.AuthManager.AddSerenityEmailAddress(emailText, passwordText);
            FApp.AuthManager.AttemptAuth();
            SetWaitingForAuth();
            // The auth state change will happen before the login state change (i.e the nickname request), so we need to 
            // let the email page know that we need a new login or else it will generate a connection error.
            FApp.MetaConnection.Connect(true);
        }
        else if (isSerenity && FApp.MetaConnection.ConnectionState == MetaConnectionState.SessionFailed)
        {
            // Set the new credentials
            FApp.AuthManager.AddSerenityEmailAddress(emailText, passwordText);
            FApp.AuthManager.AttemptAuth();

            // Turn on the wait for auth. Once we log in the meta manager will tell us when it has received the new player meta.
            SetWaitingForAuth();

            // Starts to establish the connection again.
            FApp.MetaConnection.Connect(true);
        }
        // If something weird happens, a network reconnect, we go through the original disconnect path. This might leave the client in a weird state but if there's an issue
        // an immediate log off, connect issue should straighten it out quickly for the user.
        else
        {
            // Fallback path: OnDisconnected is subscribed first so that, once the disconnect
            // completes, it stores the credentials and reconnects; meta, new-things, UI-flow, chat
            // and social state are reset in the meantime.
            FApp.MetaConnection.DisconnectedEvent += OnDisconnected;
            FApp.MetaManager.Reset();
            FApp.MetaConnection.Disconnect();

            // Force clear new things. If this didn't happen, new things flags could still be caught on when user tries to
            // logoff\login to another account, but the third account after.
            if (FApp.PlayerMeta != null)
            {
                FApp.PlayerMeta.ResetNewThings(true);
            }

            // reset the UI flow state
            FApp.PlayerData.ResetUIFlow();
            FApp.ChatManager.Reset();
            FApp.SocialManager.LogOut();
            SetWaitingForAuth();
        }

        return true;
    }

    public void Exit()
    {
        FApp.HUD.RemovePage( this );
    }

    protected void CloseDialog()
    {
        FApp.SoundManager.PlaySoundSet("UIButtonClose");

        if (mWaitingForAuth)
        {
            return;
        }

        // Closing after a failed session starts a new connection attempt before the page
        // transitions out.
        if (FApp.MetaConnection.ConnectionState == MetaConnectionState.SessionFailed)
        {
            FApp.MetaConnection.Connect(true);
        }

        if(IsWelcomePageOnStage)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "PageEmailClosed");
        }
        else
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageEmailClosedNotFTUE");
        }

        TransitionOut(mDialog);
    }

    protected void OnDisconnected()
    {
        // Unsubscribes itself first, so one disconnect triggers a single reconnect even though
        // Submit's fallback path subscribed it.
        FApp.MetaConnection.DisconnectedEvent -= OnDisconnected;

        bool isSerenity = IsSerenity();

        if(IsWelcomePageOnStage)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "PageEmailOnDisconnected");
        }
        else
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "PageEmailOnDisconnectedNotFTUE");
        }

        bool autoConnect = true;

        if (isSerenity)
        {
            FApp.AuthManager.AddSerenityEmailAddress(mEmailTextEntry.Text, mPasswordTextEntry.Text);
        }
        else
        {
            FApp.AuthManager.AddHackMetaEmailAddress(mEmailTextEntry.Text);
        }

        if (autoConnect)
        {
            FApp.MetaConnection.Connect(true);
        }
    }

    public bool IsSerenity()
    {
        // True if any of the three Serenity flags is set in the active auth system's bitmask.
        return (FApp.AuthManager.ActiveAuth.AuthSystem & TangoMeta.AuthSystem.AUTH_SERENITY) != 0 ||
               (FApp.AuthManager.ActiveAuth.AuthSystem & TangoMeta.AuthSystem.AUTH_SERENITY_APP) != 0 ||
               (FApp.AuthManager.ActiveAuth.AuthSystem & TangoMeta.AuthSystem.AUTH_SERENTIY_BROWSER) != 0;
    }

    protected void HandleNicknameResult( TangoMeta.FNicknameResultData resultData )
    {
        // The wait ends on any nickname result; the dialog closes only when the status is
        // available, but the success dialog opens in every case.
        ClearWaitingForAuth();
        if (resultData.Status == TangoMeta.NicknameResultStatus.NICKNAME_RESULT_STATUS_AVAILABLE)
        {
            CloseDialog();
        }

        FApp.HUD.OpenOkDialog(FLoc.GetString("PageEmail.LinkAccountSuccess.Title"),
                              FLoc.GetString("PageEmail.LinkAccountSuccess.Details"),
                              OnEmailSuccessOK,
                              OnEmailSuccessOK,
                              OnEmailSuccessOK,
                              FUIPage.TransitionStyles.Fade,
                              FPageOkDialog.AndroidBackButtonType.Button0);
    }

    public void OnEmailSuccess()
    {
        // Fires when the meta manager reports new player meta; the entered address is saved before
        // deciding whether to show the success dialog.
        ClearWaitingForAuth();

        if(mEmailTextEntry == null)
        {
            return;
        }

        FApp.PlayerData.EmailAddress = mEmailTextEntry.Text;
        FApp.PlayerData.Save();

        // After a bad-credentials prompt the success dialog is skipped, and both flags are reset
        // so the next Submit runs the full flow again.
        if (mBadCredentials)
        {
            mBadCredentials = false;
            mCanAuthComplete = false;
        }
        else
        {
            FApp.HUD.OpenOkDialog( FLoc.GetString( "PageEmail.LinkAccountSuccess.Title" ),
                                   FLoc.GetString( "PageEmail.LinkAccountSuccess.Details" ),
                                   OnEmailSuccessOK,
                                   OnEmailSuccessOK,
                                   OnEmailSuccessOK,
                                   FUIPage.TransitionStyles.Fade,
                                   FPageOkDialog.AndroidBackButtonType.Button0);
        }
    }

    /// <summary>
    /// Every button on the success dialog leads here, so closing, the login callbacks and the mode
    /// switch happen once per confirmation.
    /// </summary>
    protected void OnEmailSuccessOK()
    {
        CloseDialog();

        if(mLoginSuccess != null)
        {
            mLoginSuccess();
        }

        // Outside the welcome flow, a confirmed login also switches the blade page to its
        // multiplayer sub-mode.
        if(!FApp.HUD.PageWelcome.OnStage)
        {
            FApp.HUD.PageBlade.SetSubMode(FPageBlade.Modes.Multiplayer, string.Empty);
        }
    }

    public void OnCanAuthResult(FTangoSession session)
    {
        // An already-linked account opens a yes/no prompt; only Yes leads on to a second
        // confirmation and LinkIt.
        if (session.Status == eTangoAuthStatus.TANGO_AUTH_ALREADY_LINKED)
        {
            ClearWaitingForAuth();
            string title = FLoc.GetString("PageEmail.AlreadyLinked.Title");
            string details = FLoc.Format("PageEmail.AlreadyLinked.Details", FApp.AuthManager.ActiveAuth.SerenityEmail);
            FApp.HUD.OpenYesNoDialog(title,
                                     details,
                                     FLoc.GetString("YesButton"),
                                     YesToAlreadyLinked,
                                     FLoc.GetString("NoButton"),
                                     NoToAlreadyLinked,
                                     NoToAlreadyLinked,
                                     NoToAlreadyLinked,
                                     FUIPage.TransitionStyles.Fade,
                                     FPageOkDialog.AndroidBackButtonType.Button1);
        }
        else if (session.Status == eTangoAuthStatus.TANGO_AUTH_ERROR_BAD_CREDENTIALS)
        {
            BadAccountCredentials();
        }
        else
        {
            // Submit the attempt since the account is good.
            ClearWaitingForAuth();
            // Set after ClearWaitingForAuth, which resets it, so the resubmission below bypasses
            // the CanAuth check instead of looping back into it.
            mCanAuthComplete = true;
            Submit();
        }
    }

    protected void YesToAlreadyLinked()
    {
        string title = FLoc.GetString("PageEmail.EnsureLinkToPrevious.Title");
        // A second confirmation; only its Yes button leads to LinkIt, while No closes it without
        // further action.
        string details = FLoc.Format("PageEmail.EnsureLinkToPrevious.Details", FApp.AuthManager.ActiveAuth.SerenityEmail);
        FApp.HUD.OpenYesNoDialog(title,
                                 details,
                                 FLoc.GetString("YesButton"),
                                 LinkIt,
                                 FLoc.GetString("NoButton"),
                                 null,
                                 null,
                                 null,
                                 FUIPage.TransitionStyles.Fade,
                                 FPageOkDialog.AndroidBackButtonType.Button1);
    }

    protected void NoToAlreadyLinked()
    {

    }

    protected void LinkIt()
    {
        ClearWaitingForAuth();
        // Both flags are set after clearing the wait so that Submit skips CanAuth and proceeds as
        // a normal login that replaces local progress.
        mCanAuthComplete = true;
        ThrowawayLocalProgress = true;
        Submit();
    }

    public void OnConnectionFailed()
    {
        // Ends the wait so the submit button returns, then shows a generic connection error unless
        // the email entry is missing.
        ClearWaitingForAuth();

        if(mEmailTextEntry == null)
        {
            return;
        }

        FApp.HUD.PageGenericError.TurnOnMessage( FLoc.GetString( "PageEmail.ConnectionError.Details" ), true, 5f );
    }
}
