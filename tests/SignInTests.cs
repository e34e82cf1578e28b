/*
 * Starts the whole app against a MetaServer on a local port, then drives sign-in, welcome, email
 * linking, persona, logout, reconnection, router notice and quit flows. It works by tapping and
 * typing into named on-screen nodes. Each test makes a Run, which points the app at the server and
 * a new data folder through environment variables and undoes it all in Dispose. Accounts and
 * devices are set up in the server's store before StartApp. Frames steps the engine at 1/60 second
 * with short sleeps so server replies can arrive, and the page helpers wait on it until the named
 * page is on top and has stopped moving.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using TangoMeta;
using TangoServers;
using UnityEngine;
using Xunit;
using static TestHost;

/// <summary>Sign-in, welcome, account and connection jobs, run from the start against the stand-in meta server.</summary>
public class SignInTests
{
	/// <summary>
	/// Written into the app's PlayerData.json and linked on the server, so the app signs in as this
	/// account; later tests look for it in DeviceIds and in the persona support line.
	/// </summary>
	const string cDevice = "device-signin";

	/// <summary>A meta server on a free port that the app's settings point at, and a data folder of the app's own.</summary>
	sealed class Run : IDisposable
	{
		public readonly int Port;
		/// <summary>
		/// A new GUID folder for every Run, so no saved data carries over from one test to the
		/// next.
		/// </summary>
		public readonly string DataDir = Path.Combine(Path.GetTempPath(), "tango-signin-" + Guid.NewGuid());
		public MetaServer Server;
		GameObject mApp;

		public Run()
		{
			Port = FreePort();
			Server = new MetaServer(Port);
			// Set in the constructor, before StartApp creates FApp, and cleared again in Dispose.
			Environment.SetEnvironmentVariable("TANGO_META_URL", "ws://127.0.0.1:" + Port + "/");
			Environment.SetEnvironmentVariable("TANGO_DATA_DIR", DataDir);
		}

		/// <summary>An account with a profile of that name, past the FTUE, registered with the address when one is given.</summary>
		public MetaAccountStore.Account Account(string name, string email = null)
		{
			FNicknameResultData nickname;
			// The nickname result from account creation is not used.
			MetaAccountStore.Account account = Server.Store.Get(Server.Store.CreateAccount(name, false, out nickname).AccountId);
			if (email != null)
				Server.Store.LinkHackEmailAddressToAccount(account.Info, email);
			// The profile is replaced outright; IsRegistered is true exactly when an address was
			// linked.
			account.PlayerMeta = new FPlayerMeta { UserName = name, FTUEDone = true, IsRegistered = email != null };
			return account;
		}

		/// <summary>A returning player: this app's device signs in to the account (its address saved on the device).</summary>
		public MetaAccountStore.Account Returning(string name, string email = null)
		{
			Directory.CreateDirectory(DataDir);
			// Must be written before StartApp so the app finds this device id and address in its
			// data folder; a null address is saved as an empty string.
			File.WriteAllText(Path.Combine(DataDir, "PlayerData.json"), JsonConvert.SerializeObject(new { mUniqueIdentifier = cDevice, EmailAddress = email ?? "" }));
			MetaAccountStore.Account account = Account(name, email);
			Server.Store.LinkDevice(account, cDevice);
			return account;
		}

		/// <summary>Starts the app as the example does; the hub is up once the profile has loaded.</summary>
		public void StartApp()
		{
			(mApp = new GameObject("App")).AddComponent<FApp>();
			// Waits up to the default 1500 frames for init, the hub blade on stage and an online
			// connection.
			Assert.True(Frames(() => FApp.InitComplete && FApp.HUD.PageBlade.OnStage && FMetaManagerClient.ConnectivityStatus == ConnectivityStatus.Online));
		}

		public void Dispose()
		{
			// mApp stays null when StartApp was never called; one frame is run after Destroy so
			// the app is gone before the server stops.
			if (mApp != null)
			{
				UnityEngine.Object.Destroy(mApp);
				EngineHost.Frame(1f / 60f);
			}
			// Disposes whichever server is current, since the reconnection test replaces Server
			// during the run.
			if (Server != null)
				Server.Dispose();
			Environment.SetEnvironmentVariable("TANGO_META_URL", null);
			Environment.SetEnvironmentVariable("TANGO_DATA_DIR", null);
			// Reset because the logout and back-key tests leave a quit request behind.
			EngineHost.QuitRequested = false;
		}
	}

	/// <summary>Runs frames at about their real pace until the condition holds (or the frames run out).</summary>
	static bool Frames(Func<bool> until, int max = 1500)
	{
		// At most max frames with an 8 ms sleep each, so the default allows roughly 12 seconds or
		// more; the condition is checked once more after the loop so a change on the last frame
		// still counts.
		for (int i = 0; i < max && !until(); i++)
		{
			EngineHost.Frame(1f / 60f);
			Thread.Sleep(8);
		}
		return until();
	}

	/// <summary>The page on top once it has come in, when it is the one named.</summary>
	static FUIPage Top(string name)
	{
		// On failure the message includes the page stack, which shows what is on top instead.
		Assert.True(Frames(() => FApp.HUD.TopPage != null && FApp.HUD.TopPage.Name == name && !FApp.HUD.TopPage.IsTransitioning), "no " + name + " on top: " + Stack());
		return FApp.HUD.TopPage;
	}

	static void Tap(string name)
	{
		FNode node = Futile.FindNode(name);
		Assert.True(node != null, "nothing on screen named " + name);
		Futile.TouchManager.Tap(node.ScreenCenter);
		// One frame runs after the tap so the touch is handled before the next step.
		EngineHost.Frame(1f / 60f);
	}

	/// <summary>The dialog on top has this title; its first button is pressed.</summary>
	static void Answer(string dialogName, string titleKey)
	{
		FPageOkDialog dialog = (FPageOkDialog)Top(dialogName);
		Assert.Equal(FLoc.GetString(titleKey), dialog.GetTitleText());
		// Button0 is the first button of the dialog.
		Tap(dialogName + ".Button0");
	}

	static void Type(string entryName, string text)
	{
		((FTextEntry)Futile.FindNode(entryName)).SetText(text);
		EngineHost.Frame(1f / 60f);
	}

	/// <summary>The hub's options tab, with the persona panel, once it has come in.</summary>
	static void Options()
	{
		// Waits for the multiplayer hub with no page in transition before tapping the options tab,
		// then waits for that tab to settle.
		Assert.True(Frames(() => FApp.HUD.PageBlade.Mode == FPageBlade.Modes.Multiplayer && !FApp.HUD.Pages.Any(p => p.IsTransitioning)));
		Tap("PageBlade.ButtonOptions");
		Assert.True(Frames(() => FApp.HUD.PagePregameOptions.OnStage && !FApp.HUD.PagePregameOptions.IsTransitioning), Stack());
	}

	/// <summary>The page stack, bottom first; a page coming in or going out is marked ~.</summary>
	static string Stack() { return string.Join(", ", FApp.HUD.Pages.Select(p => p.Name + (p.IsTransitioning ? "~" : ""))); }

	/// <summary>
	/// Walks the tree depth first, parent before children, putting each label's text on its own
	/// line; splitting on newlines also leaves a trailing empty line.
	/// </summary>
	static string Texts(FNode node) { return (node is FLabel ? ((FLabel)node).Text + "\n" : "") + string.Concat(node.Children.Select(Texts)); }

	[Fact]
	public void ANewPlayerTakesASuggestedOrTypedNicknameTheServerKeepsItAndTheWelcomeClosesIntoTheLoadScreen()
	{
		using (Run run = new Run())
		{
			// An existing "Taken" account makes the lowercase "taken" typed below come back as a
			// taken name.
			run.Account("Taken");
			run.StartApp();
			Top("PageWelcome");
			// Read before the new-nickname tap; it must already mention the name that then appears
			// in the entry.
			string instructions = ((FLabel)Futile.FindNode("PageWelcome.NicknameInstructions")).Text;
			Tap("Button.PageBlade.Welcome.NewNickname.Button");
			string suggested = ((FTextEntry)Futile.FindNode("NicknameEntry")).Text;
			Assert.Equal(FLoc.Format("PageBlade.Welcome.NicknameInstructions", suggested), instructions);
			// The instructions variable is reused as the out argument; only the validity of the
			// suggestion is checked.
			Assert.True(FPlayerMeta.IsValidUsername(suggested, out instructions));
			Type("NicknameEntry", "");
			Assert.False(((FUIButton)Futile.FindNode("Button.NextButton")).Enabled);
			// Invalid characters are reported at once with no waiting frames, while a taken name
			// needs the server's answer and is waited for.
			Type("NicknameEntry", "Ann!");
			Tap("Button.NextButton");
			Assert.Equal(FLoc.GetString("NicknameError.InvalidCharacters"), FApp.HUD.PageGenericError.Text);
			Type("NicknameEntry", "taken");
			Tap("Button.NextButton");
			Assert.True(Frames(() => FApp.HUD.PageGenericError.Text == FLoc.GetString("NicknameError.NameTaken")));
			// The entry is cleared after a taken name.
			Assert.Equal("", ((FTextEntry)Futile.FindNode("NicknameEntry")).Text);
			// A state fetch completes, yet no load page appears within 60 frames, so the welcome
			// page does not move on without an accepted name.
			bool stateFetched = false;
			FApp.MetaManager.CallInit(callback: (command, result) => stateFetched = true);
			Assert.True(Frames(() => stateFetched));
			Assert.False(Frames(() => Futile.FindNode("PageLoad") != null, 60));

			Type("NicknameEntry", "Ann");
			Tap("Button.NextButton");
			Assert.True(Frames(() => Futile.FindNode("PageLoad") != null));
			MetaAccountStore.Account account = run.Server.Store.Get(FApp.MetaConnection.GetAccountId());
			// The server keeps the typed name as the username, while both profiles get "#" and the
			// account id appended.
			Assert.Equal(("Ann", "Ann#" + account.Info.AccountId, "Ann#" + account.Info.AccountId), (account.Info.Username, account.PlayerMeta.UserName, FApp.PlayerMeta.UserName));
			// Expects at least one non-empty load-page line to be one of the first three tips.
			string tips = string.Join("\n", Enumerable.Range(0, 3).Select(i => FLoc.GetString("Tip.000" + i)));
			Assert.Contains(Texts(Futile.FindNode("PageLoad")).Split('\n'), line => line != "" && tips.Contains(line));
			Assert.True(Frames(() => !FApp.HUD.PageWelcome.OnStage));
		}
	}

	[Fact]
	public void TheEmailPageRefusesEmptyAndMalformedAddressesOpensTheResetPageAndSignsInToAKnownAddress()
	{
		using (Run run = new Run())
		{
			MetaAccountStore.Account known = run.Account("Known", "known@example.com");
			run.StartApp();
			Top("PageWelcome");
			Tap("PageWelcome.LoginButton");
			Top("PageEmail");
			// The submit button is disabled while the address is empty.
			Assert.False(((FUIButton)Futile.FindNode("PauseMainMenuButton")).Enabled);
			// An address without "@" brings up the invalid-address dialog, after which the email
			// page is back on top.
			Type("PageEmail.EmailNode.TextEntry", "known.example.com");
			Tap("PauseMainMenuButton");
			Answer("OkDialog", "PageEmail.InvalidEmail.Title");
			Top("PageEmail");
			// Both rects are in screen coordinates; the reset button must sit within the dialog's
			// horizontal bounds.
			Rect dialog = Futile.FindNode("PageEmail.Dialog").RectIn(null), forgot = Futile.FindNode("ForgotPasswordButton").RectIn(null);
			Assert.True(forgot.xMin >= dialog.xMin && forgot.xMax <= dialog.xMax, forgot + " off " + dialog);
			Tap("ForgotPasswordButton");
			Assert.Equal(FConfig.PasswordResetURL, Application.LastOpenedURL);

			// A known address signs in to that account directly, marks the connection registered,
			// saves the address and closes the page.
			Type("PageEmail.EmailNode.TextEntry", "known@example.com");
			Tap("PauseMainMenuButton");
			Answer("OkDialog", "PageEmail.LinkAccountSuccess.Title");
			Assert.Equal((known.Info.AccountId, "Known"), (FApp.MetaConnection.GetAccountId(), FApp.PlayerMeta.UserName));
			Assert.True(FApp.MetaConnection.IsRegistered);
			Assert.Equal("known@example.com", FApp.PlayerData.EmailAddress);
			Assert.True(Frames(() => !FApp.HUD.PageEmail.OnStage));
		}
	}

	[Fact]
	public void AnAddressLinkedToAnotherAccountAsksFirstAndSignsInToItOnlyWhenConfirmed()
	{
		using (Run run = new Run())
		{
			run.Returning("Dev");
			MetaAccountStore.Account linked = run.Account("Linked", "linked@example.com");
			run.StartApp();
			// The account the device signed in to at start, used to show that declining changes
			// nothing.
			ulong device = FApp.MetaConnection.GetAccountId();
			Options();
			Tap("Button_Persona.LogInButton");
			Top("PageEmail");
			Type("PageEmail.EmailNode.TextEntry", "linked@example.com");
			Tap("PauseMainMenuButton");
			FPageOkDialog question = (FPageOkDialog)Top("YesNoDialog");
			Assert.Equal(FLoc.Format("PageEmail.AlreadyLinked.Details", "linked@example.com"), question.GetBodyText());
			// Button1 declines, leaving the app on the device's account with the email page still
			// open.
			Tap("YesNoDialog.Button1");
			Top("PageEmail");
			Assert.Equal(device, FApp.MetaConnection.GetAccountId());

			// The entry still holds the address; confirming both questions signs in to the linked
			// account and links this device to it.
			Tap("PauseMainMenuButton");
			Answer("YesNoDialog", "PageEmail.AlreadyLinked.Title");
			Answer("YesNoDialog", "PageEmail.EnsureLinkToPrevious.Title");
			Answer("OkDialog", "PageEmail.LinkAccountSuccess.Title");
			Assert.Equal((linked.Info.AccountId, "Linked"), (FApp.MetaConnection.GetAccountId(), FApp.PlayerMeta.UserName));
			Assert.Contains(cDevice, linked.DeviceIds);
		}
	}

	[Fact]
	public void ThePersonaPanelShowsTheAccountSetsTheVanityCrystalAndRedeemsOnlyAKnownGameCode()
	{
		using (Run run = new Run())
		{
			MetaAccountStore.Account account = run.Returning("Ann", "ann@example.com");
			// Set on the server's profile before the app starts, so the app loads it with these
			// values.
			account.PlayerMeta.UnlockVanityCrystal(2);
			// Every forced flow is marked complete, so the loaded profile has none left
			// outstanding.
			foreach (FlowProgress flow in Enum.GetValues(typeof(FlowProgress)))
				account.PlayerMeta.CompleteForcedFlowProgress(flow);
			// The code is valid from a day ago to a day ahead.
			run.Server.PlatformManager.AddGameCode("WELCOME", new GameCodeCampaign { CampaignID = 1, PackDBID = 4 }, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(1), 0);
			run.StartApp();
			Options();
			string shown = Texts(FApp.HUD.PagePregameOptions.Persona);
			// Each of these must be a whole line among the persona panel's labels.
			foreach (string line in new[] { "Ann", "v" + Application.version, "Persona.SupportID: " + cDevice, "Persona.Server: 127.0.0.1:" + run.Port, "ann@example.com" })
				Assert.Contains(line, shown.Split('\n'));

			Tap("Button_Persona.ChangeVanityCrystal");
			Top("PageCrystalPicker");
			Tap("Button.VanityCrystal.DarkElf");
			// Waits on the server's profile, so the pick must have reached the server.
			Assert.True(Frames(() => account.PlayerMeta.CurrentVanityCrystalDBID == 2));

			Tap("Button_Persona.GameCodeButton");
			Top("PageGameCode");
			Type("PageGameCode.Entry", "NOPE");
			Tap("Button.PageGameCode.SubmitButton");
			// An unknown code shows the invalid-code error; the lowercase "welcome" is then
			// accepted and adds a PromoChest pack on the server.
			Assert.True(Frames(() => FApp.HUD.PageGenericError.Text == FLoc.GetString("GameCode.Error.GameCodeInvalid")));
			Type("PageGameCode.Entry", "welcome");
			Tap("Button.PageGameCode.SubmitButton");
			Answer("OkDialog", "GameCode.Redeemed.Title");
			Assert.Contains(account.PlayerMeta.Packs, pack => pack.Name == "PromoChest");
		}
	}

	[Fact]
	public void LoggingOutUnlinksTheDeviceAndAsksToRestart()
	{
		using (Run run = new Run())
		{
			MetaAccountStore.Account account = run.Returning("Ann", "ann@example.com");
			run.StartApp();
			Options();
			Tap("Button_Persona.LogOutButton");
			Answer("YesNoDialog", "Persona.LogOut.Confirm.Title");
			Answer("OkDialog", "Persona.LogOut.Complete.Title");
			// Logging out removes the device from the account, returns to anonymous auth, shows
			// the restart dialog and requests a quit.
			Assert.DoesNotContain(cDevice, account.DeviceIds);
			Assert.Equal(AuthSystem.AUTH_ANONYMOUS, FApp.AuthManager.ActiveAuth.AuthSystem);
			Assert.Equal(FLoc.GetString("Persona.LogOut.Restart.Title"), ((FPageOkDialog)FApp.HUD.TopPage).GetTitleText());
			Assert.True(EngineHost.QuitRequested);
		}
	}

	[Fact]
	public void AStoppedMetaServerShowsTheAlertThenTheReconnectButtonAndARestartedOneResumesTheSession()
	{
		// Saved so the finally block can restore this static for other tests.
		TimeSpan modalTime = FMetaManagerClient.sDisconnectedModalTime;
		using (Run run = new Run())
		{
			MetaAccountStore.Account account = run.Returning("Ann");
			run.StartApp();
			FPlayerMeta profile = FApp.PlayerMeta;
			run.Server.Dispose();
			Assert.True(Frames(() => FApp.HUD.PageConnectionAlert.OnStage));
			// The first alert after the server stops does not block the app; the command below is
			// issued while offline.
			Assert.False(FApp.HUD.PageConnectionAlert.Blocking);
			FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.SeasonTopLegendsRollOver);
			// A new server on the same port and with the same store keeps the account; the queued
			// command must reach it once the app is back online.
			run.Server = new MetaServer(run.Port, run.Server.Store);
			Assert.True(Frames(() => FMetaManagerClient.ConnectivityStatus == ConnectivityStatus.Online && account.PlayerMeta.IsFlowProgressComplete(FlowProgress.SeasonTopLegendsRollOver)));
			// The session resumes on the same profile object rather than a reloaded one.
			Assert.Same(profile, FApp.PlayerMeta);
			Assert.True(Frames(() => !FApp.HUD.PageConnectionAlert.OnStage));

			try
			{
				// A 6-second modal time makes the reconnect button appear within the 3000-frame
				// wait.
				FMetaManagerClient.sDisconnectedModalTime = TimeSpan.FromSeconds(6);
				run.Server.Dispose();
				Assert.True(Frames(() => Futile.FindNode("Button_PageBlade.ButtonReconnect") != null, 3000));
				run.Server = new MetaServer(run.Port, run.Server.Store);
				Tap("Button_PageBlade.ButtonReconnect");
				Assert.True(Frames(() => FMetaManagerClient.ConnectivityStatus == ConnectivityStatus.Online && Futile.FindNode("Button_PageBlade.ButtonReconnect") == null));
			}
			finally
			{
				FMetaManagerClient.sDisconnectedModalTime = modalTime;
			}
		}
	}

	[Fact]
	public void ARouterNoticeShowsItsTextsAndOneThatBarsConnectingCannotBeClosed()
	{
		using (Run run = new Run())
		{
			run.Returning("Ann");
			// Of the two custom messages, the dialog shows the one whose language matches
			// FLoc.UILanguage.
			RouterNotice notice = new RouterNotice { ResultCode = RoutingResultCode.Custom };
			notice.Custom.Add(new FRouterManager.CustomMessage { Lang = "Deutsch", Title = "Wartung", Body = "Bald" });
			notice.Custom.Add(new FRouterManager.CustomMessage { Lang = FLoc.UILanguage, Title = "Down at noon", Body = "Back soon" });
			run.Server.RouterNotice = notice;
			run.StartApp();
			FPageOkDialog dialog = (FPageOkDialog)Top("OkDialog");
			Assert.Equal(("Down at noon", "Back soon"), (dialog.GetTitleText(), dialog.GetBodyText()));
			Tap("OkDialog.Button0");

			// An Upgrade notice that forbids connecting shows a wait dialog with no button, and
			// the router manager reports it cannot connect.
			run.Server.RouterNotice = new RouterNotice { ResultCode = RoutingResultCode.Upgrade, CanConnect = false };
			FApp.MetaConnection.Disconnect();
			FApp.MetaConnection.Connect();
			dialog = (FPageOkDialog)Top("WaitDialog");
			Assert.Equal(FLoc.GetString("Router.Upgrade.Hard.Title"), dialog.GetTitleText());
			Assert.Null(Futile.FindNode("WaitDialog.Button0"));
			Assert.False(FApp.RouterManager.CanConnect);
		}
	}

	[Fact]
	public void TheBackKeyOnTheHubAsksToQuitAndQuitsOnceTheQueuedCommandsReachedTheServer()
	{
		using (Run run = new Run())
		{
			MetaAccountStore.Account account = run.Returning("Ann");
			run.StartApp();
			Top("PageBlade");
			// Queued just before Escape; once quitting is confirmed with Button0, the command must
			// already be on the server's profile.
			FApp.MetaManager.CallCompleteForcedFlowProgress(FlowProgress.SeasonTopLegendsRollOver);
			Input.PressKey(KeyCode.Escape);
			EngineHost.Frame(1f / 60f);
			Tap(Top("YesNoDialog").Name + ".Button0");
			Assert.True(Frames(() => EngineHost.QuitRequested));
			Assert.True(account.PlayerMeta.IsFlowProgressComplete(FlowProgress.SeasonTopLegendsRollOver));
		}
	}

	[Fact]
	public void NicknamesNeedALetterOrDigitFirstAndOnlyLettersDigitsSpacesOrUnderscores()
	{
		string reason;
		// Empty is too short, 40 letters too long, a leading underscore or a hyphen invalid, and
		// letters with a space and an underscore valid with a null reason.
		foreach ((string name, string expected) in new[] { ("", "NicknameError.TooShort"), (new string('a', 40), "NicknameError.TooLong"), ("_Ann", "NicknameError.InvalidCharacters"), ("Ann-1", "NicknameError.InvalidCharacters"), ("Ann Lee_2", null) })
		{
			Assert.Equal(expected == null, FPlayerMeta.IsValidUsername(name, out reason));
			Assert.Equal(expected, reason);
		}
	}
}
