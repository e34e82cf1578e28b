/*
 * Builds the hub's account-related pages. A shared modal text-entry dialog backs the nickname and
 * game-code pages, short OK dialogs cover registering, support, rating, news and the game-mode
 * announcement, and an options tab holds the persona panel. FPageTextEntry creates and lays out
 * the dialog and owns showing, closing and Escape handling. Subclasses supply Submit, which
 * disables the submit button until the server's answer arrives and re-enables it then. Text comes
 * from FLoc under keys built from the page name, so the name passed in also picks the page's
 * strings.
 */
using System;
using TangoMeta;
using UnityEngine;

/// <summary>
/// A modal page with a title, a line of explanation, a text entry and a submit button; Return submits,
/// Escape and the close button close it.
/// </summary>
public abstract class FPageTextEntry : FUIPage
{
	/// <summary>
	/// LayoutPage uses this dialog size, and the description, entry and button widths are all
	/// derived from it.
	/// </summary>
	static readonly Vector2 cSize = new Vector2(1100f, 560f);

	readonly FUICollider mScreenCollider;
	protected readonly FNode mDialog;
	readonly FSlicedSprite mBackground;
	readonly FUITitleBar mTitleBar;
	readonly FLabel mDescription;
	readonly FSlicedSprite mEntryBackground;
	protected readonly FTextEntry mEntry;
	protected readonly FUIButton mSubmitButton;

	/// <summary>
	/// maxLength caps what the FTextEntry accepts: the nickname page passes
	/// FPageWelcome.cMaxNameLength and the game-code page passes 64.
	/// </summary>
	protected FPageTextEntry(string name, int maxLength) : base(name)
	{
		Modal = true;
		TransitionStyle = TransitionStyles.Scale;
		mScreenCollider = new FUICollider(name + ".ScreenCollider");
		mScreenCollider.SetParent(this);
		mDialog = new FNode(name + ".Dialog");
		mDialog.SetParent(this);
		mBackground = new FSlicedSprite(name + ".Background", "DialogBackground004.png");
		mBackground.SetParent(mDialog);
		mTitleBar = new FUITitleBar(name + ".TitleBar");
		mTitleBar.SetTitle(FLoc.GetString(name + ".Title"));
		// The title bar's close button routes to Close, so it gets the same guard against closing
		// twice that Escape gets.
		mTitleBar.SetCloseButton(Close);
		mTitleBar.SetParent(mDialog);
		mDescription = new FLabel(name + ".Description", "DefaultStyleLight", FLoc.GetString(name + ".Description"), 36f);
		mDescription.Wrap = true;
		mDescription.Color = FUI.Colors.UIBody;
		mDescription.SetParent(mDialog);
		mEntryBackground = new FSlicedSprite(name + ".EntryBackground", "BlackSquare.png");
		mEntryBackground.SetParent(mDialog);
		mEntry = new FTextEntry(name + ".Entry", "DefaultStyleLight", 48f, FNode.HorizSide.Center, FNode.VertSide.Center, maxLength, false, false);
		mEntry.SetParent(mDialog);
		mSubmitButton = FUI.Buttons.AllocateStandardButton2(name + ".SubmitButton", (button, touch) => Submit());
		mSubmitButton.SetBackground("SpindleButtonGreen.png");
		mSubmitButton.SetParent(mDialog);
	}

	protected abstract void Submit();

	public override void LayoutPage()
	{
		base.LayoutPage();
		// The collider is sized to the whole screen, not the dialog, so it spans everything behind
		// the modal.
		mScreenCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		mDialog.DockInside(this, InnerDock.Center, cSize);
		mBackground.ExpandToFill(mDialog);
		Vector2 titleSize = new Vector2(cSize.x, FUITitleBar.cDefaultHeight);
		mTitleBar.Layout(titleSize);
		mTitleBar.DockInside(mDialog, InnerDock.Top, titleSize);
		// With cSize 1100 wide, the description is 1036 wide and 128 tall, 16 below the title bar.
		// The entry strip is 972 by 96, shifted 32 below the centre. The submit button is 300 by
		// 96, 32 above the bottom edge.
		mDescription.DockOutside(mTitleBar, OuterDock.Bottom, cSize.x - 64f, 128f, 16f);
		mEntryBackground.DockInside(mDialog, InnerDock.Center, cSize.x - 128f, 96f, 0f, -32f);
		mEntry.ExpandToFill(mEntryBackground);
		mSubmitButton.DockInside(mDialog, InnerDock.Bottom, 300f, 96f, 0f, 32f);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// Layout runs before TransitionIn so the dialog animates from its final placement. The
		// entry's current text is then set again after layout, so text a subclass put there before
		// this call goes through that path too.
		LayoutPage();
		mEntry.SetText(mEntry.Text, true);
		TransitionIn(mDialog);
	}

	public override void TransitionOut() { TransitionOut(mDialog); }

	public void Close()
	{
		// Skipping while a transition out is running keeps repeated Escape presses or clicks from
		// restarting the close animation.
		if (!TransitionOutInProgress)
			TransitionOut(mDialog);
	}

	public override bool HandleInput()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Close();
			// Returning true reports Escape as handled; any other key is left for other handlers.
			return true;
		}
		return false;
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		// Focus is released when the page leaves the stage, so typing no longer goes to a hidden
		// entry.
		Futile.Instance.RemoveFocusNode(mEntry);
	}
}

/// <summary>Changes the player's nickname through the meta server; the name-changed handlers run when it is taken.</summary>
public class FPageNick : FPageTextEntry
{
	event Action mNameChanged;

	public FPageNick(string name) : base(name, FPageWelcome.cMaxNameLength)
	{
		// Finishing the on-screen keyboard submits, just as the button does.
		mEntry.AddHandleAppKeyboardFinished((node, text) => Submit());
	}

	/// <summary>
	/// Removing before adding keeps a handler registered at most once, however often it is added.
	/// </summary>
	public void AddNameChangedEvent(Action handler) { mNameChanged -= handler; mNameChanged += handler; }

	public override void HandleAddedToStage()
	{
		// The entry is filled before calling base, so the base's layout and text refresh see the
		// player's current name. With no player data or no name, the entry starts empty.
		mEntry.SetText(FApp.PlayerMeta != null ? FApp.PlayerMeta.UserFriendlyName ?? string.Empty : string.Empty);
		base.HandleAddedToStage();
		// This subscription exists only while the page is on stage and is removed in
		// HandleRemovedFromStage. The two calls must stay paired, or results would reach a page
		// that is gone or be delivered twice.
		FApp.MetaConnection.AddNicknameResultEvent(HandleNicknameResult);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		FApp.MetaConnection.RemoveNicknameResultEvent(HandleNicknameResult);
	}

	/// <summary>A valid name is sent; an invalid one is refused with its reason.</summary>
	protected override void Submit()
	{
		string reason;
		if (!FPlayerMeta.IsValidUsername(mEntry.Text, out reason))
		{
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString(reason), true, 2f);
			return;
		}
		// The button stays disabled until HandleNicknameResult re-enables it, which stops a second
		// request while one is pending.
		mSubmitButton.Enable(false);
		FApp.MetaConnection.SendSetNickname(mEntry.Text);
	}

	void HandleNicknameResult(FNicknameResultData result)
	{
		mSubmitButton.Enable(true);
		if (result.Status != NicknameResultStatus.Success)
		{
			// The failing status's name becomes the end of the localization key that picks the
			// message.
			FApp.HUD.PageGenericError.TurnOnMessage(FLoc.GetString("NicknameError." + result.Status), true, 5f);
			return;
		}
		if (FApp.PlayerMeta != null)
			FApp.PlayerMeta.SetUserName(result.SuggestedName);
		// The page closes before the listeners run, so they see it already on its way out.
		Close();
		if (mNameChanged != null)
			mNameChanged();
	}
}

/// <summary>Redeems a game code through the meta server and tells whether it was taken.</summary>
public class FPageGameCode : FPageTextEntry
{
	public FPageGameCode(string name) : base(name, 64)
	{
		mEntry.AddHandleAppKeyboardFinished((node, text) => Submit());
	}

	public void SetGameCode(string code) { mEntry.SetText(code); }

	protected override void Submit()
	{
		// Surrounding spaces are trimmed. An empty result does nothing and leaves the button
		// enabled.
		string code = mEntry.Text.Trim();
		if (code.Length == 0)
			return;
		mSubmitButton.Enable(false);
		// The button stays disabled until this callback runs, whatever the outcome.
		FApp.MetaManager.CallRedeemGameCode(code, (command, result) =>
		{
			mSubmitButton.Enable(true);
			if (result.WasSuccessful())
			{
				Close();
				FApp.HUD.OpenOkDialog(FLoc.GetString("GameCode.Redeemed.Title"), FLoc.GetString("GameCode.Redeemed.Details"));
			}
			else
				FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("GameCode.Error." + result.Validity), true, 3f);
		});
	}
}

/// <summary>Registering an account: the email page, linking the address to this account (the progress is kept).</summary>
public class FPageRegister : FPageEmail
{
	public FPageRegister(string name) : base(name) { }

	public override void HandleAddedToStage()
	{
		// This is set before base.HandleAddedToStage, so the email page's own setup already sees
		// that local progress is to be kept.
		ThrowawayLocalProgress = false;
		base.HandleAddedToStage();
	}
}

/// <summary>Offers the ways to register: an email address (the register page) or Facebook.</summary>
public class FPageRegisterPicker : FPageOkDialog
{
	public FPageRegisterPicker(string name) : base(name)
	{
		SetupText(FLoc.GetString(name + ".Title"), FLoc.GetString(name + ".Details"), 36, FUI.Colors.UIBody, true, new Vector2(1000f, 300f), Vector2.zero, InnerDock.Center);
		// The email choice pushes the register page on top of this one; the Facebook choice hands
		// off to SocialManager's login.
		SetupDoubleButton(FLoc.GetString(name + ".EmailButton"), () => FApp.HUD.PushPage(FApp.HUD.PageRegister), FLoc.GetString(name + ".FacebookButton"), () => FApp.SocialManager.LogIntoFacebook());
		TurnOnCloseButton(true, null);
		Finish();
	}
}

/// <summary>Support: the player's support id to quote when asking for help.</summary>
public class FPageSupport : FPageOkDialog
{
	public FPageSupport(string name) : base(name)
	{
		SetupSingleButton(FLoc.GetString("OkButton"), null);
	}

	public override void HandleAddedToStage()
	{
		// The text is built here, not in the constructor, so the identifier is read each time the
		// page is shown.
		SetupText(FLoc.GetString(Name + ".Title"), FLoc.GetString(Name + ".Details") + "\n" + FApp.PlayerData.GetUniqueIdentifier(), 36, FUI.Colors.UIBody, true, new Vector2(1000f, 300f), Vector2.zero, InnerDock.Center);
		base.HandleAddedToStage();
	}
}

/// <summary>Asks the player to rate the game (asked once, by the hub's rating flow).</summary>
public class FPageRating : FPageOkDialog
{
	public FPageRating(string name) : base(name)
	{
		SetupText(FLoc.GetString(name + ".Title"), FLoc.GetString(name + ".Details"), 36, FUI.Colors.UIBody, true, new Vector2(1000f, 300f), Vector2.zero, InnerDock.Center);
		SetupDoubleButton(FLoc.GetString(name + ".RateButton"), null, FLoc.GetString(name + ".LaterButton"), null);
		Finish();
	}
}

/// <summary>The news the hub shows once a session when there is news.</summary>
public class FPageNews : FPageOkDialog
{
	public FPageNews(string name) : base(name)
	{
		SetupText(FLoc.GetString(name + ".Title"), FLoc.GetString(name + ".Details"), 36, FUI.Colors.UIBody, true, new Vector2(1000f, 300f), Vector2.zero, InnerDock.Center);
		SetupSingleButton(FLoc.GetString("OkButton"), null);
		Finish();
	}
}

/// <summary>Announces the game modes; closing it goes on with the hub's game-mode flow.</summary>
public class FPageGameModePicker : FPageOkDialog
{
	public FPageGameModePicker(string name) : base(name)
	{
		SetupText(FLoc.GetString(name + ".Title"), FLoc.GetString(name + ".Details"), 36, FUI.Colors.UIBody, true, new Vector2(1000f, 300f), Vector2.zero, InnerDock.Center);
		// Both the button and the key action call GameModeAnnounceComplete1, so the game-mode flow
		// continues however the dialog is dismissed.
		SetupSingleButton(FLoc.GetString("OkButton"), () => FApp.HUD.PageBlade.GameModeAnnounceComplete1());
		SetupKeyActions(null, () => FApp.HUD.PageBlade.GameModeAnnounceComplete1());
		Finish();
	}
}

/// <summary>The hub's options tab: the persona panel (account, support, game codes, version).</summary>
public class FPagePregameOptions : FPageTabbed
{
	readonly FPanelPersona mPersona;

	public FPagePregameOptions(string name) : base(name, false)
	{
		mPersona = new FPanelPersona(name + ".Persona");
		mPersona.SetParent(mContents);
	}

	public FPanelPersona Persona { get { return mPersona; } }

	protected override void AddTabs() { AddMode("Persona"); }

	protected override void LayoutContent()
	{
		// The persona panel takes the whole content area: it is docked first and then laid out at
		// that same size.
		mPersona.DockInside(mContents, InnerDock.Center, mContentsSize);
		mPersona.Layout(mContentsSize);
	}
}
