/*
 * Drives the whole app headlessly through TestHost's engine, touch and key helpers. Each test
 * starts a MetaServer on a free port and points the app at it through environment variables. It
 * boots FApp and steps frames until a condition holds, then taps named nodes and checks pages,
 * labels and the server's stored profile. WithApp owns setup and teardown. ComeBackAfter reshapes
 * a new profile with meta commands and restarts the app, so the hub's forced flow is picked from
 * that profile. All helpers act on the one global FApp instance, so StopApp in WithApp's finally
 * clause must run before the next test starts the app again.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using TangoMeta;
using TangoMeta.MetaCommands.Restricted;
using TangoServers;
using UnityEngine;
using Xunit;
using static TestHost;

/// <summary>The hub's guided tours (forced flows on FPageShell's teach engine) and the debug console, run as a player runs them.</summary>
public class GuidedToursTests
{
	/// <summary>
	/// Steps the engine in fixed 1/60 s frames and checks the condition before each one. It returns
	/// as soon as the condition holds, or after count frames without failing, so callers assert
	/// afterwards. The 5 ms sleep also lets real time pass: 900 frames take at least 4.5 s of wall
	/// clock.
	/// </summary>
	static void Frames(int count, Func<bool> until = null)
	{
		for (int i = 0; i < count && (until == null || !until()); i++)
		{
			EngineHost.Frame(1f / 60f);
			Thread.Sleep(5);
		}
	}

	static void Tap(string name)
	{
		// The node is looked up by name at call time, so it must already be on the node tree. The
		// 30 frames that follow, half a second of engine time, let the tap's effects play out
		// before the caller checks them.
		Futile.TouchManager.Tap(Futile.FindNode(name).ScreenCenter);
		Frames(30);
	}

	/// <summary>
	/// Casts the named node to FLabel, so naming a node of another type throws
	/// InvalidCastException.
	/// </summary>
	static string Label(string name) { return ((FLabel)Futile.FindNode(name)).Text; }

	static void StartApp(Func<bool> until)
	{
		// Adding FApp to a new GameObject boots the app. Up to 900 frames, 15 s of engine time,
		// then run until the condition holds.
		new GameObject("App").AddComponent<FApp>();
		Frames(900, until);
	}

	static void StopApp()
	{
		// The guard lets teardown run even when no app instance exists. The extra frame gives
		// Unity's deferred Destroy time to take effect.
		if (FApp.Instance != null)
			UnityEngine.Object.Destroy(FApp.Instance.gameObject);
		Frames(1);
	}

	/// <summary>Runs the body with the stand-in meta server on a free port (allowing restricted commands or not), a fresh data folder and the app started until the condition holds.</summary>
	static void WithApp(bool allowRestricted, Func<bool> until, Action<MetaServer> body)
	{
		// Both variables are set before the app starts, so its boot sees them. A new GUID folder
		// per run means no saved profile, which is why tests wait for the welcome page.
		int port = FreePort();
		Environment.SetEnvironmentVariable("TANGO_META_URL", "ws://127.0.0.1:" + port + "/");
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", Path.Combine(Path.GetTempPath(), "tango-tours-" + Guid.NewGuid()));
		try
		{
			// The using block disposes the server before the finally clause stops the app, so the
			// app outlives its server for that last frame.
			using (MetaServer server = new MetaServer(port) { AllowRestrictedMetaCommands = allowRestricted })
			{
				StartApp(until);
				body(server);
			}
		}
		finally
		{
			StopApp();
			// Cleared so that a later test or class does not inherit this run's server URL or data
			// folder.
			Environment.SetEnvironmentVariable("TANGO_META_URL", null);
			Environment.SetEnvironmentVariable("TANGO_DATA_DIR", null);
		}
	}

	static bool WelcomeShown() { return FApp.HUD.PageWelcome.OnStage; }

	/// <summary>
	/// The new player (the welcome page up) has the server run the commands on the profile; then the player comes
	/// back: the app starts again and runs until the hub shows the profile.
	/// </summary>
	static void ComeBackAfter(params FMetaCommand[] commands)
	{
		foreach (FMetaCommand command in commands)
			FApp.MetaManager.Call(command);
		// Waits up to 900 frames until no command of any sent type is still pending in the meta
		// manager, so the server has applied every change before the restart.
		Frames(900, () => !commands.Any(command => FApp.MetaManager.HaveCommand(command.GetType())));
		StopApp();
		// The data folder variable is still set, so the restarted app loads the same profile. It
		// runs until it is online, has its player meta and shows the hub page.
		StartApp(() => FMetaManagerClient.ConnectivityStatus == ConnectivityStatus.Online && FApp.PlayerMeta != null && FApp.HUD.PageBlade.OnStage);
	}

	[Fact]
	public void TheDailyChestTourRunsWhenTheChestIsReadyRefusesAnotherTabAndIsMarkedDoneByTheClaim()
	{
		WithApp(true, WelcomeShown, server =>
		{
			// A finished FTUE, the level unlocks and player level 3 are the profile the daily
			// chest tour is expected to start from on return.
			ComeBackAfter(new FMetaCommandFTUEDone(true), new FMetaCommandGrantLevelUnlocks(), new FMetaCommandGrantPlayerLevel(3, false));
			FPageBlade blade = FApp.HUD.PageBlade;
			Frames(300, () => Futile.FindNode("ConversationDialog.Body") != null);
			Assert.Equal(FlowProgress.DailyChestAnnounce, blade.CurrentFlow);
			Assert.Equal("FlowProgress.PunchCardAnnounce.Details", Label("ConversationDialog.Body"));
			// Tapping the Solo tab while the tour runs leaves the blade in Multiplayer mode, so
			// the tour refuses the other tab.
			Tap("PageBlade.ButtonSolo");
			Assert.Equal(FPageBlade.Modes.Multiplayer, blade.Mode);
			Assert.True(FApp.HUD.PageMultiplayer.IsTeaching);

			Tap("PageMultiplayer.PunchCardButton");
			Assert.True(FApp.HUD.PagePunchCardChest.OnStage);
			Tap("Button.PagePunchCardChest.ButtonClaim");
			// Completion is read from account 1 in the server's store, not from the client, so
			// this proves the server recorded the claim.
			Frames(900, () => server.Store.Get(1).PlayerMeta.IsFlowProgressComplete(FlowProgress.DailyChestAnnounce));
			Assert.True(server.Store.Get(1).PlayerMeta.IsFlowProgressComplete(FlowProgress.DailyChestAnnounce));
			Assert.False(blade.IsTeaching);
			Assert.Equal(FlowProgress.None, blade.CurrentFlow);
		});
	}

	[Fact]
	public void TheStoreTourMarksItsProgressRefusesAnotherTabAndLeadsToTheChestBoughtWithGold()
	{
		WithApp(true, WelcomeShown, server =>
		{
			// Crafting and daily quest announcements are completed up front, leaving the store
			// announcement as the flow under test. The 1500 gold is the baseline the purchase must
			// spend from.
			ComeBackAfter(new FMetaCommandFTUEDone(true), new FMetaCommandGrantLevelUnlocks(), new FMetaCommandGrantGold(1500),
				new FMetaCommandCompleteForcedFlowProgress(FlowProgress.CraftingAnnounce), new FMetaCommandCompleteForcedFlowProgress(FlowProgress.DailyQuestAnnounce));
			FPageBlade blade = FApp.HUD.PageBlade;
			Frames(900, () => server.Store.Get(1).PlayerMeta.IsFlowProgressComplete(FlowProgress.StoreAnnounceOne));
			Assert.True(server.Store.Get(1).PlayerMeta.IsFlowProgressComplete(FlowProgress.StoreAnnounceOne));
			Assert.Equal("StoreAnnounce", blade.CurrentModule);
			// The mode is captured so the Solo tap can be shown to change nothing.
			FPageBlade.Modes mode = blade.Mode;
			Tap("PageBlade.ButtonSolo");
			Assert.Equal(mode, blade.Mode);

			Tap("PageBlade.ButtonStore");
			Frames(120, () => FApp.HUD.PageStore.IsTeaching);
			Assert.Equal(FPageBlade.Modes.Store, blade.Mode);
			Assert.Equal("Store.FTUEBuyChest.Teach001.Dialogue", Label("ConversationDialog.Body"));
			Tap("BasicChestPurchase01.PageStoreItem.BuyButton");
			// Gold below the granted 1500 shows the server charged the purchase; the rewards page
			// then opens and the tour has ended.
			Frames(900, () => server.Store.Get(1).PlayerMeta.Gold < 1500);
			Assert.True(server.Store.Get(1).PlayerMeta.Gold < 1500);
			Assert.False(blade.IsTeaching);
			Assert.True(FApp.HUD.PageRewards.OnStage);
		});
	}

	[Fact]
	public void TheTeachEngineWaitsOutADelayTakesOnlyADragOntoTheDestinationAndEndsWhenItsTargetIsNotOnScreen()
	{
		WithApp(false, WelcomeShown, server =>
		{
			// A throwaway page whose dialog holds two 200-unit buttons docked left and right. The
			// tour is a dialogue, a 0.5 s delay, a drag from one button to the other, then a click
			// on a button that is never parented and so never on screen.
			FPageShell page = new FPageShell("TeachPage", null, true);
			FApp.HUD.PushPage(page);
			FUIButton from = new FUIButton("TeachPage.From"), to = new FUIButton("TeachPage.To");
			from.SetParent(page.Dialog);
			to.SetParent(page.Dialog);
			from.DockInside(page.Dialog, FNode.InnerDock.Left, new Vector2(200f, 200f), 100f, 0f);
			to.DockInside(page.Dialog, FNode.InnerDock.Right, new Vector2(200f, 200f), 100f, 0f);
			FTouch onFrom = new FTouch { Position = from.LocalToGlobal(Vector2.zero) }, onTo = new FTouch { Position = to.LocalToGlobal(Vector2.zero) };
			int ended = 0;
			page.AddTeachDialogue("HeadmasterTeach", "Title", "Words");
			page.AddTeachDelay(0.5f, true);
			page.AddTeachDrag(from, to);
			page.AddTeachClick(new FUIButton("NotOnScreen"), null);
			page.BeginTeaching("Test", () => ended++);
			Frames(30);
			Assert.Equal("Words", Label("ConversationDialog.Body"));
			Tap("ConversationDialog.ContinueButton");
			Assert.Null(Futile.FindNode("ConversationDialog"));
			// ended stays 0 through this first drag, the frames after it and the plain tap on
			// from. The drag falls inside the delay, and a tap is not a drag.
			page.HandleTeachSignalPress(null, onFrom);
			page.HandleTeachSignalEnd(onTo);
			Frames(30);
			Futile.TouchManager.Tap(from.ScreenCenter);
			Assert.Equal(0, ended);

			// This drag is accepted. The next step targets a button that is not on screen, so the
			// tour ends at once and the callback runs exactly once.
			page.HandleTeachSignalPress(null, onFrom);
			page.HandleTeachSignalEnd(onTo);
			Assert.Equal(1, ended);
			Assert.False(page.IsTeaching);

			int pressed = 0;
			from.AddHandleRelease((button, touch) => pressed++);
			// A second tour on the same page: a click on from, then a 10 s delay. The dialog is
			// first docked to cover the whole screen.
			page.AddTeachClick(from, null);
			page.AddTeachDelay(10f);
			page.Dialog.DockInside(page, FNode.InnerDock.Center, Futile.Screen.Size, 0f, 0f);
			page.BeginTeaching("Test");
			// A press and an end on the same touch, followed by a real tap, leave the button's
			// release handler counted once.
			page.HandleTeachSignalPress(null, onFrom);
			page.HandleTeachSignalEnd(onFrom);
			Futile.TouchManager.Tap(from.ScreenCenter);
			Assert.Equal(1, pressed);
			// Ends the tour during its 10 s delay. This tour had no callback, so ended does not
			// change.
			page.CompleteTeaching();
			FApp.HUD.RemovePage(page);
		});
	}

	[Fact]
	public void TheConsoleOpensOnItsKeyRunsTypedCommandsShowsTheirLinesInTheirColoursAndWalksTheSavedOnes()
	{
		WithApp(false, WelcomeShown, server =>
		{
			// The back-quote key toggles the console; the same key closes it again at the end.
			Input.PressKey(KeyCode.BackQuote);
			Frames(2);
			Assert.True(FApp.HUD.PageDebug.ConsoleOpen);
			Tap("PanelConsoleCommandLineEntry");
			foreach (string command in new[] { "flow storeannounce", "cheatquest FirstSteps" })
			{
				Futile.TypeText(command);
				Input.PressKey(KeyCode.Return);
				Frames(2);
			}
			Assert.Equal("StoreAnnounce", FApp.HUD.PageBlade.CurrentModule);
			// Reversing, taking five and reversing again keeps the last five history rows in their
			// original order without knowing how many rows there are.
			FLabel[] lines = Futile.FindNode("ServerListList.ScrollNode").Children.Select(item => (FLabel)item.Children[0]).Reverse().Take(5).Reverse().ToArray();
			// With restricted commands off, the cheat is echoed, warned about and then refused,
			// while the flow command succeeds.
			Assert.Equal(new[]
			{
				"flow storeannounce", "Trying to start flow. result = FF_Success", "cheatquest FirstSteps",
				"Command 'FMetaCommandCheatQuest' is restricted, which the current server is configured to reject",
				"cheatquest refused: RestrictedCommand (Server does not support restricted commands)",
			}, lines.Select(line => line.Text));
			Assert.Equal(new[] { FConsoleHistoryItem.cColorCommand, FConsoleHistoryItem.cColorOutput, FConsoleHistoryItem.cColorCommand, FConsoleHistoryItem.cColorWarning, FConsoleHistoryItem.cColorError },
				lines.Select(line => line.Color));

			FTextEntry entry = (FTextEntry)Futile.FindNode("PanelConsoleCommandLineEntry");
			// Two Prev taps walk back from the newest saved command to the oldest. One Next tap
			// moves forward to the newer one.
			Tap("PanelConsole.PrevCommandButton");
			Tap("PanelConsole.PrevCommandButton");
			Assert.Equal("flow storeannounce", entry.Text);
			Tap("PanelConsole.NextCommandButton");
			Assert.Equal("cheatquest FirstSteps", entry.Text);
			// Escape clears the entry line but leaves the console open.
			Input.PressKey(KeyCode.Escape);
			Frames(1);
			Assert.Equal(string.Empty, entry.Text);
			Input.PressKey(KeyCode.BackQuote);
			Frames(1);
			Assert.False(FApp.HUD.PageDebug.ConsoleOpen);
		});
	}

	[Fact]
	public void TheQuestCheatCompletesTheQuestWhenTheServerAllowsRestrictedCommands()
	{
		WithApp(true, WelcomeShown, server =>
		{
			ComeBackAfter(new FMetaCommandFTUEDone(true), new FMetaCommandGrantLevelUnlocks(), new FMetaCommandUpdateQuest());
			FConsoleCore.Execute("cheatquest FirstSteps", true);
			// The last history entry is the echoed command until the server's answer is appended
			// after it.
			Frames(900, () => FConsoleCore.History.Last().TextType != FConsoleHistoryType.Command);
			Assert.Equal("Quest 'FirstSteps' completed", FConsoleCore.History.Last().Text);
			Assert.Equal(FQuest.States.Complete, server.Store.Get(1).PlayerMeta.Quests["FirstSteps"].State);
		});
	}
}
