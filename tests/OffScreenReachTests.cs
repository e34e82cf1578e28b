/*
 * Drives a full FApp through the Unity host against a meta server and a game server started on
 * local ports, and checks that controls which begin off screen can be reached by drags and taps
 * the way a finger would. The constructor points the app at the servers and at a fresh data
 * directory through environment variables, then waits for the welcome page. Dispose undoes this in
 * reverse order: it quits the game, clears the static FApp.PageVisWorld, destroys the app, runs
 * one frame, disposes the servers and clears the variables. Each test therefore starts with an
 * empty data directory.
 */
using System;
using System.IO;
using System.Linq;
using TangoServers;
using UnityEngine;
using Xunit;
using static TestHost;

/// <summary>
/// What lies off a new player's screen is reached as a finger would, on a started FApp against the
/// stand-in servers: the collection selector follows a drag (one that would end off the screen is no touch), the
/// quest cards lie on screen, and the avatar from a chest is picked from the bar, which shows the welcome page's name.
/// </summary>
public class OffScreenReachTests : IDisposable
{
	readonly MetaServer mMetaServer;
	readonly GameServer mGameServer;
	readonly GameObject mApp;

	public OffScreenReachTests()
	{
		// The port is taken once because it must match in both the URL and the MetaServer
		// constructor.
		int metaPort = FreePort();
		Environment.SetEnvironmentVariable("TANGO_META_URL", "ws://127.0.0.1:" + metaPort + "/");
		Environment.SetEnvironmentVariable("TANGO_GAME_PORT", FreePort().ToString());
		// A GUID-named temporary directory per test, so no saved data carries from one test into
		// the next.
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", Path.Combine(Path.GetTempPath(), "tango-offscreen-" + Guid.NewGuid()));
		// Maps the code PORTRAIT to PortraitChest; the avatar test's Redeem("PORTRAIT") depends on
		// this.
		Environment.SetEnvironmentVariable("TANGO_GAME_CODES", "PORTRAIT=PortraitChest");
		mMetaServer = new MetaServer(metaPort);
		mGameServer = new GameServer();
		(mApp = new GameObject("App")).AddComponent<FApp>();
		// Wait runs up to 1500 real-paced frames and then asserts the condition, so a stuck start
		// fails here.
		Wait(() => FApp.InitComplete && FApp.HUD.PageWelcome.OnStage);
	}

	public void Dispose()
	{
		FApp.QuitGame();
		FApp.PageVisWorld = null;
		UnityEngine.Object.Destroy(mApp);
		// Unity's Object.Destroy only takes effect at the end of a frame, so one frame runs before
		// the servers are shut down.
		EngineHost.Frame(1f / 60f);
		mGameServer.Dispose();
		mMetaServer.Dispose();
		// TANGO_GAME_PORT is cleared along with the others because TapTargetsTests never sets it
		// and would otherwise inherit it.
		foreach (string name in new[] { "TANGO_META_URL", "TANGO_GAME_PORT", "TANGO_DATA_DIR", "TANGO_GAME_CODES" })
			Environment.SetEnvironmentVariable(name, null);
	}

	/// <summary>Opens the faction's collection from the selector, and goes back to the selector.</summary>
	static void Open(string faction)
	{
		// Tap first waits for the node to be on screen, so Open only works once the drag has
		// brought the faction into view.
		Tap(faction + ".Collider");
		Wait(() => FApp.HUD.PageCollection.OnStage && FApp.HUD.PageCollection.Faction.Name == faction);
		Tap("PageCollectionBackButton");
		Wait(() => FApp.HUD.PageCollectionSelector.OnStage && !FApp.HUD.PageCollection.OnStage);
	}

	[Fact]
	public void TheCouncilAndDarkElvesCollectionsOpenOnceTheSelectorIsDraggedToThem()
	{
		// Removes the welcome page directly instead of pressing its Next button, which would lead
		// into a match.
		FApp.HUD.PopPage(FApp.HUD.PageWelcome, false);
		Tap("PageBlade.ButtonCardCollection.Button");
		Assert.False(OnScreen("Council") || OnScreen("DarkElves"));
		// Council's centre lies off screen, so a tap there is taken by no collider.
		Assert.Null(Futile.TouchManager.Tap(Futile.FindNode("Council").ScreenCenter));
		// A 1500-unit leftward drag would end off the screen, so it counts as no touch, returns
		// null and does not scroll.
		Assert.Null(Futile.TouchManager.Drag(Futile.FindNode("Wardens").ScreenCenter, new Vector2(-1500f, 0f)));
		Assert.False(OnScreen("Council"));
		// A 1000-unit drag stays on screen, so the entry grid takes it and scrolls far enough for
		// Council and DarkElves to become tappable.
		Assert.Equal("PageCollectionSelector.CollectionEntryGrid.Collider", Futile.TouchManager.Drag(Futile.FindNode("Wardens").ScreenCenter, new Vector2(-1000f, 0f)).Name);
		Assert.True(FApp.HUD.PageCollectionSelector.OnStage);
		Open("Council");
		Open("DarkElves");
		bool scrolled = false;
		// The flag is asserted with no frame run in between, so the callback must run during the
		// ScrollToEntry call itself.
		FApp.HUD.PageCollectionSelector.ScrollToEntry(FApp.HUD.PageCollectionSelector.DeckEditorEntry, false, () => scrolled = true);
		Assert.True(scrolled);
	}

	[Fact]
	public void TheThreeQuestCardsLieOnScreenEachTimeTheQuestsTabIsLaidOut()
	{
		FApp.HUD.PopPage(FApp.HUD.PageWelcome, false);
		Tap("PageBlade.DailyQuests.Button");
		// Waits until every quest item reports it is not available.
		Wait(() => FApp.HUD.PageQuest.QuestItems.All(item => !item.IsAvailable));
		// Switching to Multiplayer and back makes the quests tab lay out a second time.
		Tap("PageBlade.ButtonMultiplayer.Button");
		Tap("PageBlade.DailyQuests.Button");
		// Futile places its origin at the screen centre, so for an 800×600 screen this rect spans
		// x −400..400 and y −300..300.
		Rect screen = new Rect(-Futile.Screen.HalfWidth, -Futile.Screen.HalfHeight, Futile.Screen.Width, Futile.Screen.Height);
		Assert.All(FApp.HUD.PageQuest.QuestItems, item => Assert.True(screen.Contains(item.RectIn(null).min) && screen.Contains(item.RectIn(null).max)));
	}

	[Fact]
	public void TheAvatarFromAChestIsPickedFromTheBarWhichShowsTheNameTheWelcomePageStored()
	{
		Tap("Button.NextButton");
		Wait(() => FApp.HUD.PageVSIntro.OnStage);
		Tap("PageVSIntro.ReadyButton");
		// The match counts as started once the world exists, has left pregame and the intro page
		// is gone.
		Wait(() => FApp.VisWorld != null && !FApp.VisWorld.SimWorld.IsPregame && !FApp.HUD.PageVSIntro.OnStage);
		Input.PressKey(KeyCode.Escape);
		Tap("YesNoDialog.Button0");
		// Escape followed by Yes leaves the match and returns to the hub.
		Wait(() => FApp.VisWorld == null && FApp.HUD.PageBlade.OnStage);

		Redeem("PORTRAIT");
		Tap("PageBlade.ButtonMultiplayer.Button");
		Tap("PageMultiplayer.OpenPackButton");
		Wait(() => FApp.HUD.PageRewards.OnStage && ((FUIButton)Futile.FindNode("Button.PageRewards.ButtonContinue")).Enabled);
		Assert.Equal(FApp.PlayerMeta.UserFriendlyName, Text("PageRewards.ResourceNode.PlayerName"));
		// Ensures the equality above is not just between two empty names.
		Assert.NotEmpty(FApp.PlayerMeta.UserFriendlyName);
		Tap("Button.PageRewards.ButtonContinue");
		Wait(() => !FApp.HUD.PageRewards.OnStage);

		// A touch 40 units above the avatar button's centre is still taken by the avatar's
		// collider.
		Assert.Equal("PageBlade.ResourceNode.Button.Avatar.Collider", Futile.TouchManager.Tap(Futile.FindNode("PageBlade.ResourceNode.Button.Avatar").ScreenCenter + new Vector2(0f, 40f)).Name);
		Tap("Button.ShadePortrait");
		// Checks the account record held by the meta server, not only the client's copy.
		Wait(() => mMetaServer.Store.Get(FApp.MetaConnection.GetAccountId()).PlayerMeta.CurrentAvatar == "ShadePortrait");
	}
}
