/*
 * Drives the whole app through its own page taps and typed text against a MetaServer on a free
 * local port. The app finds that server through TANGO_META_URL and its data folder through
 * TANGO_DATA_DIR. The constructor gives each test its own server. Dispose removes the app, the
 * server and both variables, so nothing carries into the next test. Call StartApp before touching
 * FApp; it blocks until init is done and the blade page is on stage. RegisterAnn is the shared
 * setup: it leaves a running app whose account has a nickname, the free chest's cards and a linked
 * e-mail address.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using NetworkProtocols;
using TangoMeta;
using TangoMeta.Messages;
using TangoServers;
using UnityEngine;
using Xunit;
using static TestHost;

/// <summary>
/// Account jobs, on FApp started as the example starts it against the stand-in meta server: an e-mail
/// registered from the persona panel keeps the account, a friend's tag is on the persona panel, and the session
/// time adds up over runs on one data folder; and a named account signed in to on the welcome page keeps
/// its name, and each device signing in to one account loads its profile.
/// </summary>
public class AccountTests : IDisposable
{
	readonly MetaServer mServer;
	GameObject mApp;

	public AccountTests()
	{
		// The variable is set before the server and before any StartApp, so every app started in
		// this test connects to this test's port.
		int port = FreePort();
		Environment.SetEnvironmentVariable("TANGO_META_URL", "ws://127.0.0.1:" + port + "/");
		mServer = new MetaServer(port);
	}

	public void Dispose()
	{
		// The app is stopped before the server it is connected to is disposed. The variables are
		// cleared last, so a later FApp does not pick up this test's server or folder.
		StopApp();
		mServer.Dispose();
		Environment.SetEnvironmentVariable("TANGO_META_URL", null);
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", null);
	}

	void StartApp(string dataDir)
	{
		// This is set before AddComponent<FApp>, so the app starts on this folder. Passing the
		// same path again, as the session time test does, restarts on the same saved data.
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", dataDir);
		(mApp = new GameObject("App")).AddComponent<FApp>();
		// Wait comes from TestHost and blocks on the predicate. Nothing below should run before
		// init and the blade page are both ready.
		Wait(() => FApp.InitComplete && FApp.HUD.PageBlade.OnStage);
	}

	void StopApp()
	{
		// Dispose always calls StopApp, even when the test already stopped the app or never
		// started one.
		if (mApp == null)
			return;
		UnityEngine.Object.Destroy(mApp);
		// One 1/60 s frame runs after Destroy, before the field is cleared, so the next StartApp
		// follows a frame in which the old app could finish.
		EngineHost.Frame(1f / 60f);
		mApp = null;
	}

	/// <summary>
	/// Each call gives a fresh GUID folder, so the app starts there as a new player on a new
	/// account. The test at 408 relies on this.
	/// </summary>
	static string NewDataDir() { return Path.Combine(Path.GetTempPath(), "tango-account-" + Guid.NewGuid()); }


	static void TypeInto(string entry, string text)
	{
		// Tap focuses the entry. TypeText must report that it took the text, and five frames
		// follow before the next tap.
		Tap(entry);
		Assert.True(Futile.TypeText(text));
		Frames(5);
	}

	/// <summary>A new player named Ann opens the free chest and registers ann@example.com from the persona panel.</summary>
	ulong RegisterAnn()
	{
		StartApp(NewDataDir());
		ulong accountId = FApp.MetaConnection.GetAccountId();
		FApp.MetaConnection.SendSetNickname("Ann");
		// The wait checks the server's store, not the client, so the nickname is stored before the
		// chest and registration steps run.
		Wait(() => mServer.Store.Get(accountId).Info.Username == "Ann" && FApp.HUD.PageWelcome.OnStage);
		FApp.HUD.PopPage(FApp.HUD.PageWelcome, false);
		Tap("PageBlade.ButtonMultiplayer.Button");
		Tap("PageMultiplayer.SnackBoxButton");
		// Continue is tapped only once it is enabled, not just when the rewards page is on stage.
		Wait(() => FApp.HUD.PageRewards.OnStage && ((FUIButton)Futile.FindNode("Button.PageRewards.ButtonContinue")).Enabled);
		Tap("Button.PageRewards.ButtonContinue");
		Wait(() => !FApp.HUD.PageRewards.OnStage);

		Tap("PageBlade.ButtonOptions");
		Tap("Button_Persona.RegisterNow");
		Tap("PageRegisterPicker.Button0");
		TypeInto("PageRegister.EmailNode.TextEntry", "ann@example.com");
		Tap("PauseMainMenuButton");
		// The ?. keeps the wait polling while there is no OkDialog title yet. The title label
		// holds the key text itself.
		Wait(() => ((FLabel)Futile.FindNode("OkDialog.Title"))?.Text == "PageEmail.LinkAccountSuccess.Title");
		return accountId;
	}

	[Fact]
	public void RegisteringAnEmailKeepsTheAccountWhichAnotherDataFolderThenSignsInToWithTheAddress()
	{
		ulong accountId = RegisterAnn();
		// The free chest must have given cards. The same sum is later compared on the client and
		// on a second data folder.
		int cards = mServer.Store.Get(accountId).PlayerMeta.Cards.Values.Sum();
		Assert.True(cards > 0);
		// The client shows the name as "Ann#" followed by the account id, so account 17 reads
		// "Ann#17". The server stores plain "Ann" (see 459).
		Assert.Equal((accountId, "Ann#" + accountId, cards), (FApp.MetaConnection.GetAccountId(), FApp.PlayerMeta.UserName, FApp.PlayerMeta.Cards.Values.Sum()));
		Assert.Equal("ann@example.com", mServer.Store.Get(accountId).Info.HackEmailAddress);

		StopApp();
		// A new folder starts on a different account, as the next assert checks. Reaching
		// accountId again at 412 can therefore only come from signing in with the address.
		StartApp(NewDataDir());
		Assert.NotEqual(accountId, FApp.MetaConnection.GetAccountId());
		Tap("PageWelcome.LoginButton");
		TypeInto("PageEmail.EmailNode.TextEntry", "ann@example.com");
		Tap("PauseMainMenuButton");
		Wait(() => FApp.MetaConnection.GetAccountId() == accountId && FApp.InitComplete && FApp.PlayerMeta.UserName == "Ann#" + accountId);
		// The card count equals the first device's count, so the profile came from the server, not
		// from local data.
		Assert.Equal(cards, FApp.PlayerMeta.Cards.Values.Sum());
	}

	[Fact]
	public void ASecondPlayerBefriendsThePlayerByTheTagThePersonaPanelShows()
	{
		using (SocialApp app = new SocialApp("Ann"))
		using (SecondPlayer bob = new SecondPlayer(app.Server.Port, "Bob"))
		{
			Tap("PageBlade.ButtonOptions");
			// The tag is read from what the persona panel draws: a Label whose text is "Ann#"
			// followed by digits. The test thereby checks that the shown text works as a friend
			// name.
			string shown = Regex.Match(Futile.DescribeStage(), "Label \"(Ann#\\d+)\"").Groups[1].Value;
			bob.Send(new RequestCreateFriendRequestByName { PlayerName = shown });
			Assert.Equal(eCreateFriendRequestStatus.CreateFriendRequestStatus_Success, bob.Next<ResponseCreateFriendRequestByName>().Status);
			SocialApp.Until(() => FApp.SocialManager.HasFriendRequests);
		}
	}

	[Fact]
	public void TheSessionTimeAddsUpOverRunsOnOneDataFolder()
	{
		string dataDir = NewDataDir();
		StartApp(dataDir);
		// A fresh folder starts at zero seconds.
		Assert.Equal(0, FApp.Stat.LifetimeSessionTime);
		// 2.1 s of sleep gives the ">= 2" check 0.1 s of margin.
		Thread.Sleep(2100);
		StopApp();
		StartApp(dataDir);
		// The value is read after a restart, so it is the total saved by the previous run.
		int first = FApp.Stat.LifetimeSessionTime;
		Assert.True(first >= 2);
		Thread.Sleep(2100);
		StopApp();
		StartApp(dataDir);
		// The second run adds at least two more seconds on top of the first.
		Assert.True(FApp.Stat.LifetimeSessionTime >= first + 2);
		// The same total is in Stats.xml in the data folder, as the LifetimeSessionTime attribute.
		Assert.Contains("LifetimeSessionTime=\"" + FApp.Stat.LifetimeSessionTime + "\"", File.ReadAllText(Path.Combine(dataDir, "Stats.xml")));
	}

	[Fact]
	public void LoggingInOnTheWelcomePageToANamedAccountKeepsItsName()
	{
		ulong accountId = RegisterAnn();
		StopApp();
		StartApp(NewDataDir());
		Tap("PageWelcome.LoginButton");
		TypeInto("PageEmail.EmailNode.TextEntry", "ann@example.com");
		Tap("PauseMainMenuButton");
		// Confirms the dialog that comes up after the address is submitted on the welcome page.
		Tap("OkDialog.Button0");
		Wait(() => !FApp.HUD.PageWelcome.OnStage);
		// These are three views of one name: the server's bare "Ann", the client profile's "Ann#"
		// plus id, and the blade's label, which shows no suffix.
		Assert.Equal(("Ann", "Ann#" + accountId, "Ann"), (mServer.Store.Get(accountId).Info.Username, FApp.PlayerMeta.UserName, Text("PageBlade.ResourceNode.PlayerName")));
	}

	/// <summary>Each device's Init bears the id of the account's last batch, which another device sent.</summary>
	[Fact]
	public void EachDeviceSigningInToOneAccountLoadsItsProfileAndOnlyTheDeviceResumingGetsItsAnswerAgain()
	{
		ulong accountId = RegisterAnn();
		StopApp();
		Func<string, int, SecondPlayer> signIn = (device, firstBatchId) => new SecondPlayer(mServer.Port, device, new FTangoAuth { AuthSystem = AuthSystem.HackMeta, DeviceId = device, HackMetaEmailAddress = "ann@example.com" }, firstBatchId);
		// Takes the Init result from the first command result of a batch answer.
		Func<MetaBatchResultMessage, FMetaCommandInitResult> init = answer => (FMetaCommandInitResult)answer.BatchResult.CommandResults[0];
		FMetaCommandInitResult loaded = null;
		// Bob runs Init first, then Cat, so Cat sends the account's last batch. loaded keeps Cat's
		// answer.
		foreach (string device in new[] { "Bob", "Cat" })
			using (SecondPlayer player = signIn(device, mServer.Store.Get(accountId).LastBatchId))
				Assert.Equal("Ann#" + accountId, (loaded = init(player.Run(new FMetaCommandInit(device)))).PlayerMeta.UserName);
		int last = mServer.Store.Get(accountId).LastBatchId;
		foreach (string device in new[] { "Cat", "Bob" })
			using (SecondPlayer player = signIn(device, last))
			{
				// Asking for everything after last - 1 returns the answer to batch last. Only Cat
				// sent that batch, so Cat gets 1 queued message and Bob 0.
				player.Send(new SessionStateRequest { LastSuccessfulBatchId = last - 1 });
				Assert.Equal(device == "Cat" ? 1 : 0, player.Next<SessionStateResult>().QueuedMessages.Count);
				// Cat's re-run Init returns the stored answer, with the same UtcNow as loaded.
				// Bob's Init is answered anew, with a different UtcNow.
				Assert.Equal(device == "Cat", init(player.Run(new FMetaCommandInit(device))).UtcNow == loaded.UtcNow);
			}
	}
}
