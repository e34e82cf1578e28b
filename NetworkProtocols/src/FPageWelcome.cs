/*
 * Runs a modal first-run dialog that steps through a queue of welcome states and, in the nickname
 * step, sends the chosen name to the server and waits for a result. Callers fill the queue with
 * ClearFlowStates and AddFlowState before the page goes on stage. HandleAddedToStage then starts
 * the first state, and each press of the advance button either submits the nickname or pops the
 * next state. When the queue runs out, CloseDialog starts the game and raises the complete event.
 * Nickname results come back through HandleNicknameResult, which is reached from the connection's
 * nickname event, a player-meta update or a connection failure.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TangoMetaShared;
using TangoMeta;

public class FPageWelcome : FUIPage
{
	/// <summary>
	/// Passed to the text entry as its character limit, so typed names are capped at 24 characters
	/// before validation ever runs.
	/// </summary>
	public static readonly int cMaxNameLength = 24;
	
	/// <summary>
	/// The flow runs in the order of mFlowStates, not this declaration order. Each name is also
	/// spliced into the advance button's localization key in SetState.
	/// </summary>
	public enum States
	{
		None,
		Welcome,
		GetNickname,
		Cards,
		Heroes
	}
	
	/// <summary>
	/// Builds the whole node tree once. The nickname node is created but left unattached; SetState
	/// attaches it only for the GetNickname step.
	/// </summary>
	public FPageWelcome() : base("PageWelcome")
	{
		Modal = true;
		TransitionStyle = TransitionStyles.Scale;
		SepiaUnder = true;

		mScreenCollider = new FUICollider(Name+".ScreenCollider");
		mScreenCollider.AddSignalRelease(HandleScreenColliderRelease);
		mScreenCollider.SetParent(this);

		mDialog = new FNode(Name+".Dialog");
		mDialog.SetParent(this);

		mBackground = new FSprite("WelcomeBackground.png");
		mBackground.SetParent(mDialog);
		
		mInset = new FSlicedSprite(Name+".Inset", "FrameRoundedCorners.png");
		mInset.SetParent(mDialog);

		mAdvanceButton = FUI.Buttons.AllocateStandardButton2("NextButton", HandleAdvanceButton);
		mAdvanceButton.SetBackground("SpindleButtonGreen.png");
		mAdvanceButton.SetParent(mDialog);

		mLoginButton = new FUIButton(Name+".LoginButton");
		mLoginButton.SetBackground("SpindleButtonBlue.png");
		mLoginButton.SetForegroundColor(FColorNames.Get("UIBody"));
		mLoginButton.AddHandleRelease(HandleLoginButton);
		mLoginButton.SetText(FLoc.GetString("PageBlade.Welcome.Login.Button", true), "DefaultStyle", 24.0f, 14.0f);
		mLoginButton.SetParent(mDialog);

		// The default suggestion is a localized placeholder, replaced by a generated name only
		// when the UI language is English. It seeds both the instruction text and the entry, so
		// the player can advance with it unchanged.
		string nickName = FLoc.GetString("NewPlayerName");
		if (FLoc.UILanguageShort == "en")
		{ // English only
			nickName = FApp.NameGenerator.GetName();
		}

		// Nickname node
		mNicknameNode = new FNode("NicknameNode");
		// nickname instructions
		mNicknameInstructions = new FLabel(Name+".NicknameInstructions", "DefaultStyle", string.Empty, 36.0f, true, true, false);
		mNicknameInstructions.Color = FColorNames.Get("UIBody");
		mNicknameInstructions.SetParent(mNicknameNode);
		mNicknameInstructions.Text = FLoc.Format("PageBlade.Welcome.NicknameInstructions", nickName);

		// Nickname Text Entry
		// text background box for nickname entry
		mNicknameTextBackground = new FSlicedSprite("NicknameTextBackground", "BlackSquare.png");
		mNicknameTextBackground.SetParent(mNicknameNode);
		mNicknameTextEntry = new FTextEntry("NicknameEntry", "DefaultStyleLight", 48.0f, HorizSide.Left, VertSide.Middle, cMaxNameLength);
		mNicknameTextEntry.SetParent(mNicknameNode);
		mNicknameTextEntry.SetKeyboardAutocorrect(false);
		mNicknameTextEntry.SetText(nickName);
		// new nickname button
		mNewNicknameButton = FUI.Buttons.AllocateStandardButton2("PageBlade.Welcome.NewNickname.Button", HandleNewNicknameButton);
		mNewNicknameButton.SetBackground("SpindleButtonBlue.png");
		mNewNicknameButton.SetParent(mNicknameNode);
	}
	
	public void ClearFlowStates()
	{
		mFlowStates.Clear();
	}
	
	/// <summary>
	/// States are taken from the front of the list. The first one is applied as soon as the page is
	/// added to the stage, so it must be queued before then.
	/// </summary>
	public void AddFlowState(States state)
	{
		mFlowStates.Add(state);
	}
	
	/// <summary>
	/// Uses fixed design sizes for the dialog and the current screen size for the collider, dialog
	/// and background. It is rerun on every HandleAddedToStage before the first state is applied.
	/// </summary>
	public override void LayoutPage()
	{
		base.LayoutPage();

		mSize = new Vector2(1024, 900);

		// laying out screen collider
		mScreenCollider.DockInside(this, InnerDock.Middle, Futile.Screen.Size);

		// laying out dialog
		mDialog.DockInside(this, InnerDock.Middle, Futile.Screen.Size);

		Vector2 insetSize = new Vector2(339, 750);
		Vector2 insetFrameSize = new Vector2(700, 220);
		Vector2 backgroundSize = new Vector2(700, 230);
		Vector2 buttonRowSize = new Vector2(600, 96);
		Vector2 paddedBackgroundSize = new Vector2(700, 330);

		// background image
		mBackground.DockInside(mDialog, InnerDock.Middle, new Vector2(Futile.Screen.Height*2436.0f/1125.0f, Futile.Screen.Height));

		// The inset sits 128 units below the background's centre, and the nickname node, advance
		// button and login button are all placed relative to it.
		mInset.DockInside(mBackground, InnerDock.Middle, paddedBackgroundSize, 0, -128);

		Vector2 nicknameMainSize = new Vector2(600, 96);
		Vector2 nicknameTextBackgroundSize = new Vector2(580, 96);
		Vector2 newNicknameSize = new Vector2(600, 96);
		
		// The advance button
		mAdvanceButton.DockInside(mInset, InnerDock.Bottom, buttonRowSize, 0, 24);
		// the nickname node
		mNicknameNode.DockInside(mInset, InnerDock.Top, 700, nicknameMainSize.y + 72, 0, -32);
		// the new nickname button
		mNewNicknameButton.DockInside(mNicknameNode, InnerDock.Bottom, newNicknameSize);
		mNicknameTextBackground.DockInside(mNicknameNode, InnerDock.Bottom, nicknameMainSize);
		// The entry is 580 wide inside the 600-wide background, which leaves a 10-unit margin on
		// each side.
		mNicknameTextEntry.DockInside(mNicknameTextBackground, InnerDock.Middle, nicknameTextBackgroundSize);
		mNicknameInstructions.DockInside(mNicknameNode, InnerDock.Top, new Vector2(nicknameMainSize.x, 64));

		mLoginButton.DockOutside(mInset, OuterDock.BottomLeft, 180, 120, 0, -16);

		MarkDirtyRecursive();
	}
	
	/// <summary>
	/// Only flips the guard flag, so repeated calls to this and UnloadImages do nothing after the
	/// first.
	/// </summary>
	protected void LoadImages()
	{
		if (mLoadedImages)
			return;
		mLoadedImages = true;
	}
	
	protected void UnloadImages()
	{
		if (!mLoadedImages)
			return;
		mLoadedImages = false;
	}
	
	/// <summary>
	/// Removing before adding keeps a handler from being registered twice, so it fires once per
	/// close even if it is added repeatedly.
	/// </summary>
	public void AddCompleteEvent(Action a)
	{
		mCompleteEvent -= a;
		mCompleteEvent += a;
	}
	
	public void RemoveCompleteEvent(Action a)
	{
		mCompleteEvent -= a;
	}

	/// <summary>
	/// Order matters here. Events are hooked and layout is done before the first queued state is
	/// applied, so SetState works on positioned nodes. The dialog transitions in after that.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// Remove-then-add keeps the per-frame handler single even if the page is added to the
		// stage again.
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		Futile.Instance.AddSignalUpdate(HandleUpdate);

		FApp.MetaConnection.AddNicknameResultEvent(HandleNicknameResult);

		if (!mLoadedImages)
			LoadImages();

		// Re-arms CloseDialog for this showing; without this reset, a second showing of the page
		// could never close.
		mCloseCalled = false;
		LayoutPage();

		// peek at the first state and kick it off
		AdvanceToNextFlowStateOrCloseDialog();

		// do transition
		TransitionIn(mDialog);
	}
	
	/// <summary>
	/// Undoes every subscription made while on stage, including the login-success callback that
	/// HandleLoginButton may have added.
	/// </summary>
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		FApp.HUD.PageEmail.RemoveLoginSuccessAction(UserChanged);

		Futile.Instance.RemoveSignalUpdate(HandleUpdate);

		FApp.MetaConnection.RemoveNicknameResultEvent(HandleNicknameResult);

		UnloadImages();
	}
	
	/// <summary>
	/// Polls each frame to keep the advance button's enabled state in step with the current step.
	/// ShowAdvanceButton ignores these calls while a nickname request is pending.
	/// </summary>
	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		switch (mState)
		{
		// Reached when no state has been applied yet. The update keeps trying to advance, and the
		// mCloseCalled guard stops an empty queue from closing the dialog more than once.
		case States.None:
			AdvanceToNextFlowStateOrCloseDialog();
			break;

		case States.Welcome:
			mBackground.Visible = true;
			ShowAdvanceButton(true);
			break;

		case States.GetNickname:
			if (mNicknameTextEntry == null)
				return;

			mBackground.Visible = true;
			// The button is usable only while the entry holds text. Failed requests clear the
			// entry, which turns the button off on the next frame.
			ShowAdvanceButton(string.IsNullOrEmpty(mNicknameTextEntry.Text) == false);
			break;
		}
	}

	/// <summary>
	/// While a nickname request is pending this returns without touching the button, so the spinner
	/// phase cannot be interrupted.
	/// </summary>
	protected void ShowAdvanceButton(bool show)
	{
		if (mWaitingForNicknameResponse)
		{
			return;
		}
		mAdvanceButton.Enable(show, false);
	}
	
	/// <summary>
	/// Applies one flow step. It disables the advance button, sets up nodes for the step, schedules
	/// re-enabling where needed, relabels the button, and only then records mState.
	/// </summary>
	protected void SetState(States newState)
	{
		ShowAdvanceButton(false);
		float idleDelay = 0.5f;

		switch (newState)
		{
		case States.Welcome:
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "Welcome1");
			mNicknameNode.Unparent();
			// HandleUpdate sets the background visible again on the next frame while the state is
			// Welcome.
			mBackground.Visible = false;

			// Hide login button if already logged into a serenity account
			if (FApp.MetaManager != null)
			{
				var session = FApp.MetaManager.GetSession();
				if (session != null && session.IsSerenityAccount)
				{
					// No code in this class re-parents the login button, so once removed it stays
					// hidden for the rest of the page's life.
					mLoginButton.Unparent();
				}
			}
			break;

		case States.GetNickname:
			string reason;
			// A player who already has a valid name skips this step. The recursive advance applies
			// the next state and sets mState itself, so the return also skips relabelling the
			// button here.
			if (FApp.PlayerMeta != null && string.IsNullOrEmpty(FApp.PlayerMeta.UserFriendlyName) == false && FPlayerMeta.IsValidUsername(FApp.PlayerMeta.UserFriendlyName, out reason))
			{
				AdvanceToNextFlowStateOrCloseDialog();
				return;
			}
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "Welcome2");
			mBackground.Visible = true;

			// An existing but invalid name replaces the generated suggestion, so the player sees
			// their current name.
			if (FApp.PlayerMeta != null && string.IsNullOrEmpty(FApp.PlayerMeta.UserFriendlyName) == false)
			{
				mNicknameTextEntry.SetText(FApp.PlayerMeta.UserFriendlyName);
			}

			mNicknameNode.SetParent(mDialog);
			// hide so the user can only choose a suggested name
			mNicknameTextBackground.Unparent();
			mNicknameTextEntry.Unparent();

			break;
		case States.Cards:
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "Welcome3");
			mNicknameNode.Unparent();
			break;

		case States.Heroes:
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "Welcome4");
			mNicknameNode.Unparent();
			break;
		}
		// For the get nickname state, the advance button entry only show when we have text
		if (newState != States.GetNickname && newState != States.Welcome)
		{
			// Cards and Heroes steps make the button usable after half a second. Welcome and
			// GetNickname instead rely on HandleUpdate.
			FEntityActionSequence b = new FEntityActionSequence(
					new FEntityActionDelay(idleDelay),
					new FEntityActionCallMethod(()=>{ShowAdvanceButton(true);}) );
			AddAction(b);
		}

		// The key is built from the enum name, for example "PageBlade.Welcome.Cards.Button" for
		// the Cards step.
		mAdvanceButton.SetText(FLoc.GetString("PageBlade.Welcome."+newState+".Button"));


		mState = newState;
	}
	
	/// <summary>
	/// A tap anywhere on the screen pulses the advance button: up to 1.25, back to 1, up to 1.2,
	/// back to 1, over 0.4 seconds. mAdvanceButtonIdle blocks a new pulse until the last tween's
	/// callback clears it.
	/// </summary>
	protected void HandleScreenColliderRelease(FUICollider collider, FTouch touch)
	{
		if (mAdvanceButton.OnStage && mAdvanceButtonIdle)
		{
			mAdvanceButtonIdle = false;
			
			mAdvanceButton.RemoveAllActions();
			mAdvanceButton.AddAction(new FEntityActionSequence(
				new FEntityActionTweenPropertyToFloat(0.12f, "Scale", 1.25f, GoEaseType.ExpoOut),
				new FEntityActionTweenPropertyToFloat(0.08f, "Scale", 1.00f, GoEaseType.ExpoOut),
				new FEntityActionTweenPropertyToFloat(0.12f, "Scale", 1.20f, GoEaseType.ExpoOut),
				new FEntityActionTweenPropertyToFloat(0.08f, "Scale", 1.00f, GoEaseType.ExpoOut),
				new FEntityActionCallMethod(()=>{mAdvanceButtonIdle = true;})
			));
		}
	}
	
	/// <summary>
	/// In the nickname step the button submits the name, and the flow then advances only from
	/// HandleNicknameResult on success. Other steps advance at once.
	/// </summary>
	protected void HandleAdvanceButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButtonSpindle");
		if (mState == States.GetNickname)
		{
			SetNickname();
		}
		else
		{
			AdvanceToNextFlowStateOrCloseDialog();
		}
	}
	
	/// <summary>
	/// Pops and applies the front state. With an empty queue it ends the flow, showing the load
	/// screen only when the connection is not embedded.
	/// </summary>
	protected void AdvanceToNextFlowStateOrCloseDialog()
	{
		// close our dialog if we're done with the flow
		if (mFlowStates.Count > 0)
		{
			States state = mFlowStates[0];
			mFlowStates.RemoveAt(0);
			SetState(state);
		}
		else
		{
			if (!FApp.MetaConnection.IsEmbedded)
				FApp.HUD.ShowLoadScreen(string.Empty, string.Empty);
			
			FApp.IsStartingGame = true;
			CloseDialog();
		}
	}

	/// <summary>
	/// Swaps the suggestion button for the free-text entry. The entry keeps the current suggestion
	/// as its starting text.
	/// </summary>
	protected void HandleNewNicknameButton(FUIButton button, FTouch touch)
	{
		// change UI
		mNewNicknameButton.Unparent();
		mNicknameTextBackground.SetParent(mNicknameNode);
		mNicknameTextEntry.SetParent(mNicknameNode);

		// change heading text
		mNicknameInstructions.Text = FLoc.GetString("PageBlade.Welcome.NicknameInstructionsDifferentNickname");

		// Analytics facts
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "PressNewNicknameButton");

		MarkDirtyRecursive();
	}

	/// <summary>
	/// UserChanged is registered first so that a successful login on the email page can resume or
	/// end this flow. ThrowawayLocalProgress is set on that page before it is pushed.
	/// </summary>
	protected void HandleLoginButton(FUIButton button, FTouch touch)
	{
		FApp.HUD.PageEmail.AddLoginSuccessAction(UserChanged);

		FApp.SoundManager.PlaySoundSet("UIButton");
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "PressHaveAccountButton");
		FApp.HUD.PageEmail.ThrowawayLocalProgress = true;
		FApp.HUD.PushPage(FApp.HUD.PageEmail);
	}
	
	/// <summary>
	/// Return calls SetNickname whatever the current state, plays the button sound, and reports the
	/// key as handled.
	/// </summary>
	public override bool HandleInput()
	{
		if (Input.GetKeyDown(KeyCode.Return))
		{
			SetNickname();
            FApp.SoundManager.PlaySoundSet("UIButton");
            return true;
		}

		return false;
	}

	/// <summary>
	/// Returns true when it advanced or started a request, and false when the text is empty, no
	/// meta manager exists, or validation fails.
	/// </summary>
	protected bool SetNickname()
	{
		// If nickname is the same as the already chosen nickname
		if (FApp.PlayerMeta != null && string.IsNullOrEmpty(FApp.PlayerMeta.UserFriendlyName) == false && mNicknameTextEntry.Text == FApp.PlayerMeta.UserFriendlyName)
		{
			// Resubmitting the player's current name advances without a server round trip.
			AdvanceToNextFlowStateOrCloseDialog();
			return true;
		}

		// The flag is set before validation, so it stays set even when validation fails below.
		FApp.IsStartingGame = true;
		if (FApp.MetaManager != null && mNicknameTextEntry != null && string.IsNullOrEmpty(mNicknameTextEntry.Text) == false) {
			// validate
			string nickname = mNicknameTextEntry.Text;
			string reason = string.Empty;
			if (FPlayerMeta.IsValidUsername(nickname, out reason) == false)
			{
				// The validation reason is used as a localization key and shown for 2 seconds. No
				// request is made and no waiting state is entered.
				FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString(reason), true, 2.0f);
				return false;
			}

			// validated
			// subscribe to changes to the player metadata 
			FMetaManagerClient.PlayerMetaStateReceivedEvent -= OnUsernameSuccess;
			FMetaManagerClient.PlayerMetaStateReceivedEvent += OnUsernameSuccess;
			// subscribe to connection failures
			if (FApp.MetaConnection != null)
			{
				FApp.MetaConnection.ConnectionFailedEvent -= OnConnectionFailed;
				FApp.MetaConnection.ConnectionFailedEvent += OnConnectionFailed;
			}

			// Disables the buttons and shows the spinner until HandleNicknameResult clears it.
			SetWaitingForNicknameResponse();

			// if we're already logged in, just send the message
			if (FApp.MetaConnection.IsLoggedIn)
			{
				AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "CallSetNickname", mNicknameTextEntry.Text);
				FApp.MetaConnection.SendSetNickname(mNicknameTextEntry.Text);
			}
			// else connect and send when done
			else
			{
				// When not logged in, the name goes with the authentication attempt instead of
				// SendSetNickname. If there is no active auth, only the connection is started.
				FApp.MetaConnection.Connect(true);

				if (FApp.AuthManager.ActiveAuth != null) 
				{
					// Serenity Authentication
					FAuthSystem authSystem = FApp.AuthManager.ActiveAuth.AuthSystem;
					// The auth system is a flag set, so any Serenity bit chooses Serenity auth.
					if ((authSystem & FAuthSystem.Serenity) != 0) 
					{
						FApp.AuthManager.AttemptSerenityAuth(mNicknameTextEntry.Text);
					}
					// Device Authentication
					else
					{
						FApp.AuthManager.AttemptDeviceAuthNoSerenity(mNicknameTextEntry.Text);
					}
				}
			}

			return true;
		}
		return false;
	}

	/// <summary>
	/// A player-meta update is taken as acceptance. The session's result data is reused if present,
	/// otherwise a new object is made, and the status is forced to Success before it is handled.
	/// </summary>
	protected void OnUsernameSuccess()
	{
		TangoMeta.FNicknameResultData resultData = null;
		if (FApp.MetaManager != null)
		{
			FTangoSession session = FApp.MetaManager.GetSession();
			if (session != null)
				resultData = session.NicknameResultData;
		}
		// if it was still null just make one
		if (resultData == null)
			resultData = new TangoMeta.FNicknameResultData();

		resultData.Status = NicknameResultStatus.Success;
		HandleNicknameResult(resultData);
	}

	/// <summary>
	/// Turns a connection failure into a NotConnected result, so the spinner is cleared and an
	/// error message is shown.
	/// </summary>
	protected void OnConnectionFailed()
	{
		// create a nickname result data object with a NotConnected status
		TangoMeta.FNicknameResultData resultData = new TangoMeta.FNicknameResultData();
		resultData.Status = NicknameResultStatus.NotConnected;

		// call OnNicknameResult
		HandleNicknameResult(resultData);
	}

	/// <summary>
	/// Every call leaves waiting mode first, so the buttons and spinner are restored on every path.
	/// That includes the null-data path, which shows the unknown-error message.
	/// </summary>
	protected void HandleNicknameResult(TangoMeta.FNicknameResultData resultData)
	{
		ClearWaitingForNicknameResponse();

		// every outcome ends this request, so stop listening until the next one
		FMetaManagerClient.PlayerMetaStateReceivedEvent -= OnUsernameSuccess;
		if (FApp.MetaConnection != null)
			FApp.MetaConnection.ConnectionFailedEvent -= OnConnectionFailed;

		if (resultData == null)
		{
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "HandleNicknameResult", TangoMeta.NicknameResultStatus.UnknownError.ToString());
			FApp.HUD.PageGenericError.TurnOnMessage(FLoc.GetString("NicknameError.Unknown"), true, 5.0f);
			return;
		}

		if (resultData.Status == TangoMeta.NicknameResultStatus.Success)
		{
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "HandleNicknameResult", TangoMeta.NicknameResultStatus.Success.ToString());
			if (FApp.PlayerMeta != null)
				FApp.PlayerMeta.SetUserName(resultData.SuggestedName);
			// On success the stored name is updated from SuggestedName, the HUD is told the name
			// changed, and the forced-flow step is completed before the flow advances.
			FApp.HUD.PageBlade.ResourceNode.HandleNameChanged();

			FApp.MetaManager.CallCompleteForcedFlowProgress(TangoMeta.FlowProgress.GotNickname);
			AdvanceToNextFlowStateOrCloseDialog();
		}
		else if (resultData.Status == TangoMeta.NicknameResultStatus.NameTaken)
		{
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "HandleNicknameResult", TangoMeta.NicknameResultStatus.NameTaken.ToString());
			FApp.HUD.PageGenericError.TurnOnMessage(FLoc.GetString("NicknameError.NameTaken"), true, 5.0f);
			// Name-taken, restricted and not-connected results clear the entry. HandleUpdate then
			// keeps the advance button off until new text is entered.
			if (mNicknameTextEntry != null)
				mNicknameTextEntry.SetText(string.Empty);
		}
		else if (resultData.Status == TangoMeta.NicknameResultStatus.NameRestricted)
		{
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "HandleNicknameResult", TangoMeta.NicknameResultStatus.NameRestricted.ToString());
			FApp.HUD.PageGenericError.TurnOnMessage(FLoc.GetString("NicknameError.NameRestricted"), true, 5.0f);
			if (mNicknameTextEntry != null)
				mNicknameTextEntry.SetText(string.Empty);
		}
		else if (resultData.Status == TangoMeta.NicknameResultStatus.NotConnected)
		{
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "HandleNicknameResult", TangoMeta.NicknameResultStatus.NotConnected.ToString());
			FApp.HUD.PageGenericError.TurnOnMessage(FLoc.GetString("NicknameError.NotConnected"), true, 5.0f);
			if (mNicknameTextEntry != null)
				mNicknameTextEntry.SetText(string.Empty);
		}
		else if (resultData.Status == TangoMeta.NicknameResultStatus.NotSessionOwner)
		{
			// No error message is shown for this status. The login button is hidden, and the flow
			// moves on only when the current step is Welcome.
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "HandleNicknameResult", TangoMeta.NicknameResultStatus.NotSessionOwner.ToString());
			mLoginButton.Unparent();

			if (mState == States.Welcome)
			{
				AdvanceToNextFlowStateOrCloseDialog();
			}
			return;
		}
		else
		{
			AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(FApp.MetaManager, "HandleNicknameResult", TangoMeta.NicknameResultStatus.UnknownError.ToString());
			FApp.HUD.PageGenericError.TurnOnMessage(FLoc.GetString("NicknameError.Unknown"), true, 5.0f);
		}
	}

	/// <summary>
	/// Sets the flag before touching the buttons so that ShowAdvanceButton calls from HandleUpdate
	/// are ignored from this point.
	/// </summary>
	protected void SetWaitingForNicknameResponse()
	{
		mWaitingForNicknameResponse = true;

		// when we are waiting for a response we want to hide the page skipping buttons and
		// show the spinner

		if (mSpinner == null)
		{
			// The spinner is created once per request; ClearWaitingForNicknameResponse destroys it
			// and sets it to null, so the next request builds a new one.
			mSpinner = new FUISpinner();
			if (mSpinner != null)
			{
				mSpinner.InitializeSpinner();
				mSpinner.SetParent(mDialog);
				// Placed at the bottom of the background, raised 30 units, at 96 by 96.
				mSpinner.DockInside(mBackground, InnerDock.Bottom, new Vector2(96.0f, 96.0f), new Vector2(0.0f, 30.0f));
			}
		}

		if (mAdvanceButton != null)
		{
			mAdvanceButton.Enable(false, false);
		}

		if (mLoginButton != null && mLoginButton.OnStage == true)
		{
			mLoginButton.Enable(false, false);
		}

		MarkDirtyRecursive();
	}

	protected void ClearWaitingForNicknameResponse()
	{
		mWaitingForNicknameResponse = false;
		// when we are not waiting for a response we want to show the page skipping buttons and
		// hide the spinner
		if (mAdvanceButton != null)
		{
			// The advance button is re-enabled here without any condition. In the nickname step,
			// the next HandleUpdate turns it off again if the entry is empty.
			mAdvanceButton.Enable(true, false);
		}

		if (mLoginButton != null && mLoginButton.OnStage == true)
		{
			mLoginButton.Enable(true, false);
		}

		// Clean up
		if (mSpinner != null)
		{
			FNode.Cleanup(mSpinner);
			mSpinner = null;
		}

		MarkDirtyRecursive();
	}

	/// <summary>
	/// True only while the free-text entry is attached and on stage, which happens after the
	/// new-nickname button is pressed in the nickname step.
	/// </summary>
	public bool IsTextEntryOn()
	{
		if (mNicknameTextEntry == null)
		{
			return false;
		}

		return mNicknameTextEntry.OnStage;
	}

	/// <summary>
	/// Runs at most once per showing. It activates the main menu area, starts the transition out,
	/// and then invokes the complete event straight away.
	/// </summary>
	protected void CloseDialog()
	{
		if (mCloseCalled)
			return;
		
		mCloseCalled = true;
		
		// NOTE: We do this here instead of TransitionOut() because the transition can be cancelled before completing!
		FPregameSceneManager.ActivateArea("MainMenu");
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		
		TransitionOut(mDialog);	// will actually remove us and callback to complete
		
		if (mCompleteEvent != null)
			mCompleteEvent();
		
		// Analytics facts
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFTUEStep(FApp.MetaManager, "WelcomeDialogClosed");
	}
	
	/// <summary>
	/// Called after a successful login on the email page. If no FTUE level has been finished, the
	/// flow continues; otherwise the page transitions out at once.
	/// </summary>
	public void UserChanged()
	{
		// if I'm still in the flow, keep going, else close the page
		if (ContinueFlow()) 
		{
			// hide the login button if the account is already authenticated
			if ((FApp.AuthManager.ActiveAuth.AuthSystem & FAuthSystem.Serenity) != 0)
			{
				mLoginButton.Unparent();
			}
			// the naming step starts again for the signed-in player, who skips it when already named
			if (mState == States.GetNickname)
			{
				// Reapplying GetNickname rechecks the new account's name, so the step is skipped
				// if that name is already valid.
				SetState(States.GetNickname);
			}
		}
		else
		{
			// Real close dialog
			TransitionOut(mDialog);	// will actually remove us and callback to complete

			FApp.PlayerMeta.CompleteForcedFlowProgress(TangoMeta.FlowProgress.GotNickname);
		}
	}
	
	/// <summary>
	/// Only the sign of the returned value matters; a negative result means no FTUE level has been
	/// finished, so the flow continues. The out value is not used.
	/// </summary>
	protected bool ContinueFlow()
	{
		int lastLevel = 0;
		int lastLevelPlayed = FApp.GetLastFTUEFinished(out lastLevel);
		
		if (lastLevelPlayed < 0)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns true when the player meta exists and its name is empty or fails validation. It
	/// returns false when there is no player meta.
	/// </summary>
	protected bool CheckChooseNameFlow()
	{
		if (FApp.PlayerMeta == null)
		{
			return false;
		}

		string reason;
		bool hasValidNickname = string.IsNullOrEmpty(FApp.PlayerMeta.UserFriendlyName) == false && FPlayerMeta.IsValidUsername(FApp.PlayerMeta.UserFriendlyName, out reason);
		if (!hasValidNickname)
		{
			return true;
		}
		
		return false;
	}
	
	protected FUICollider mScreenCollider;
	
	protected FNode mDialog;

	protected FSprite mBackground;
	protected FSlicedSprite mInset;
	
	protected FUIButton mAdvanceButton;
	protected FUIButton mNewNicknameButton;
	protected FUIButton mLoginButton;
	
	/// <summary>
	/// Overwritten with 1024 by 900 on every layout.
	/// </summary>
	protected Vector2 mSize = Vector2.zero;
	
	/// <summary>
	/// Cleared while the tap pulse is playing and set again by the pulse's final callback.
	/// </summary>
	protected bool mAdvanceButtonIdle = true;
	
	/// <summary>
	/// Pending steps, consumed from index 0 by AdvanceToNextFlowStateOrCloseDialog.
	/// </summary>
	protected List<States> mFlowStates = new List<States>();
	
	protected Action mCompleteEvent;
	
	protected bool mLoadedImages;
	
	/// <summary>
	/// Starts as None until the first state is applied, and is set at the end of SetState.
	/// </summary>
	protected States mState;
	
	/// <summary>
	/// Guards CloseDialog and is reset in HandleAddedToStage.
	/// </summary>
	protected bool mCloseCalled;

	// nickname input stuff:
	protected FLabel mNicknameInstructions;
	protected FNode mNicknameNode;
	protected FSlicedSprite mNicknameTextBackground;
	protected FTextEntry mNicknameTextEntry;
	protected FUISpinner mSpinner = null;
	/// <summary>
	/// While set, ShowAdvanceButton does nothing, so per-frame updates cannot re-enable the advance
	/// button during a request.
	/// </summary>
	protected bool mWaitingForNicknameResponse = false;

	protected bool mPregameHidden = false;
}
