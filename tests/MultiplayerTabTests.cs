/*
 * Drives the hub's Multiplayer tab end to end under xUnit. Each test's constructor starts a
 * MetaServer and a GameServer on free local ports and points the app at them through environment
 * variables. It then starts FApp, finishes onboarding and every forced flow through meta commands,
 * and starts the app again so the hub lands on the Multiplayer tab. Tests set up profile state
 * with MetaManager commands, restart or step frames, and check labels found by node name through
 * Futile, tapping them through the touch manager. Rival acts as a second player over raw frames
 * and its own FSimGameConnection, and Dispose tears everything down again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using TangoMeta;
using TangoMeta.Messages;
using TangoServers;
using UnityEngine;
using Xunit;
using static TestHost;

/// <summary>The hub's Multiplayer tab on a started FApp with the stand-in meta and game servers.</summary>
public class MultiplayerTabTests : IDisposable
{
	readonly MetaServer mMetaServer;
	GameServer mGameServer;
	/// <summary>
	/// The current app object: StartApp replaces it, while Restart and Dispose destroy it first.
	/// </summary>
	GameObject mApp;
	public MultiplayerTabTests()
	{
		// The meta port is kept because both the URL and the MetaServer need the same number; the
		// game port is only published through TANGO_GAME_PORT.
		int metaPort = FreePort();
		Environment.SetEnvironmentVariable("TANGO_META_URL", "ws://127.0.0.1:" + metaPort + "/");
		Environment.SetEnvironmentVariable("TANGO_GAME_PORT", FreePort().ToString());
		// A new GUID-named folder on every construction, so a test never starts from another
		// test's saved player data.
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", Path.Combine(Path.GetTempPath(), "tango-multiplayer-" + Guid.NewGuid()));
		mMetaServer = new MetaServer(metaPort) { AllowRestrictedMetaCommands = true };
		mGameServer = new GameServer();
		StartApp();
		// Run blocks until the FTUE answer arrives; the forced-flow calls below are not awaited
		// one by one, so Until then keeps stepping frames for as long as Flush returns true.
		Run(cb => FApp.MetaManager.CallFTUEDone(true, cb));
		foreach (FlowProgress flow in Enum.GetValues(typeof(FlowProgress)))
			FApp.MetaManager.CallCompleteForcedFlowProgress(flow);
		Until(() => !FApp.MetaManager.Flush());
		// The quest tab was just shown, so the hub does not open it by itself on the way back.
		FApp.PlayerData.NextQuestAnnounceFlowTime = DateTime.UtcNow.AddHours(1);
		// The cooldown has to be saved before the app is destroyed, so the second StartApp reads
		// it back.
		FApp.PlayerData.Save();
		UnityEngine.Object.Destroy(mApp);
		// One frame lets the Destroy take effect before a second FApp is added.
		EngineHost.Frame(1f / 60f);
		StartApp();
	}

	/// <summary>Starts the app as the host does and runs it until the hub shows the profile (the second time: its Multiplayer tab).</summary>
	void StartApp()
	{
		(mApp = new GameObject("App")).AddComponent<FApp>();
		// Ready means init is complete and the blade page is on stage, within Until's default of
		// 600 frames; the extra 60 frames let page transitions settle.
		Until(() => FApp.InitComplete && FApp.HUD.PageBlade.OnStage);
		Frames(60);
	}

	public void Dispose()
	{
		// Teardown mirrors setup: the game ends, the static PageVisWorld is cleared, and the app
		// is destroyed and given a frame, all before the servers it talks to are disposed.
		FApp.QuitGame();
		FApp.PageVisWorld = null;
		UnityEngine.Object.Destroy(mApp);
		EngineHost.Frame(1f / 60f);
		mGameServer.Dispose();
		mMetaServer.Dispose();
		foreach (string name in new[] { "TANGO_META_URL", "TANGO_GAME_PORT", "TANGO_DATA_DIR" })
			Environment.SetEnvironmentVariable(name, null);
	}

	/// <summary>
	/// Every wait in these tests goes through here, with 600 frames as the default limit.
	/// </summary>
	static void Until(Func<bool> done, int frames = 600) { Wait(done, frames); }

	/// <summary>Runs the meta command through the app and waits for the server's answer.</summary>
	static FMetaCommandResult Run(Action<MetaCommandCallback> call)
	{
		FMetaCommandResult answer = null;
		// The callback only records the result; Until steps frames until it has been set.
		call((command, result) => answer = result);
		Until(() => answer != null);
		return answer;
	}

	/// <summary>Taps the named node once its page is in, with that page brought to the top.</summary>
	static void Tap(string name)
	{
		FNode node = Futile.FindNode(name);
		Assert.True(node != null, name + " is not on screen");
		// Climbs to the node's ancestor that sits directly under the stage, which is the page that
		// owns it.
		FNode page = node;
		while (page.Parent != Futile.Stage)
			page = page.Parent;
		// The page must finish transitioning and the node must be on screen, or the tap could land
		// on something else.
		Until(() => !((FUIPage)page).IsTransitioning && OnScreen(name));
		Frames(1);
		// Moving the page to the top keeps any other page from taking the tap at the node's
		// centre; NotNull checks that the tap hit something, and the frame after it lets the
		// handlers run.
		page.MoveToTop();
		Assert.NotNull(Futile.TouchManager.Tap(node.ScreenCenter));
		Frames(1);
	}

	static string Text(string name) { return ((FLabel)Futile.FindNode(name)).Text; }

	/// <summary>The app starts again on the same account, so the hub lays the profile out anew.</summary>
	void Restart()
	{
		// Pending meta commands are flushed first, so the server holds them when the new app signs
		// in again.
		Until(() => !FApp.MetaManager.Flush());
		UnityEngine.Object.Destroy(mApp);
		EngineHost.Frame(1f / 60f);
		StartApp();
	}

	/// <summary>
	/// Finds the newest on-stage OK dialog whose "&lt;name&gt;.Title" label has the given text, or
	/// null, so tests can wait for a dialog both to appear and to go away.
	/// </summary>
	static FUIPage Dialog(string title) { return FApp.HUD.Pages.OfType<FPageOkDialog>().LastOrDefault(d => d.OnStage && Text(d.Name + ".Title") == title); }

	[Fact]
	public void AnOwnedPackOpensOntoTheRewardsPageAndIntoTheCollectionAndWithNoPackTheButtonIsOff()
	{
		// Restart is needed before the label shows the granted pack count of "1".
		Run(cb => FApp.MetaManager.CallGrantPack("BasicChestPurchase01", -1, cb));
		Restart();
		Assert.Equal("1", Text("PageMultiplayer.OpenPackNew.Text"));
		// A copy of the card counts taken before opening, to compare with after.
		Dictionary<string, int> before = new Dictionary<string, int>(FApp.PlayerMeta.Cards);
		Tap("PageMultiplayer.OpenPackButton");
		Until(() => FApp.HUD.PageRewards.OnStage && !FApp.MetaManager.Flush());
		// The server's own copy of this account's profile, read straight from the store.
		FPlayerMeta server = mMetaServer.Store.Get(FApp.MetaConnection.GetAccountId()).PlayerMeta;
		Assert.Empty(FApp.PlayerMeta.Packs);
		Assert.Empty(server.Packs);
		Assert.Equal(server.Cards, FApp.PlayerMeta.Cards);
		// Parses stage lines such as PageRewards.Reward0 "CardA x2" and sums the counts per card,
		// so "CardA x2" plus "CardA x1" gives CardA → 3.
		Dictionary<string, int> shown = Regex.Matches(Futile.DescribeStage(), "PageRewards\\.Reward\\d+ \"(\\w+) x(\\d+)").GroupBy(m => m.Groups[1].Value)
			.ToDictionary(g => g.Key, g => g.Sum(m => int.Parse(m.Groups[2].Value)));
		Assert.NotEmpty(shown);
		// Each card count now equals its old count plus what the rewards page showed, with missing
		// entries counted as 0.
		Assert.All(FApp.PlayerMeta.Cards, card => Assert.Equal(card.Value, before.GetValueOrDefault(card.Key) + shown.GetValueOrDefault(card.Key)));

		Tap("Button.PageRewards.ButtonContinue");
		Until(() => !FApp.HUD.PageRewards.OnStage);
		// Once no pack is left the button shows the no-packs text, and tapping it opens a dialog
		// instead of the rewards page.
		Assert.Equal("Multiplayer.OpenPackButton.NoPacks", Text("PageMultiplayer.OpenPackNoPacksText"));
		Tap("PageMultiplayer.OpenPackButton");
		Assert.NotNull(Dialog("PageBlade.OpenPack.NoPacks.Title"));
	}
	[Fact]
	public void TheFreeAndDailyChestsAreClaimedWhenReadyAndShowTheirCooldownWhenNot()
	{
		Run(cb => FApp.MetaManager.CallGrantLevelUnlocks(cb));
		// The hub is given 100 frames to pick up the unlocked features before its labels are read.
		Frames(100);
		FPlayerMeta server = mMetaServer.Store.Get(FApp.MetaConnection.GetAccountId()).PlayerMeta;
		Assert.Equal("Store.ClaimButton", Text("PageMultiplayer.SnackBoxText"));
		Tap("PageMultiplayer.SnackBoxButton");
		Until(() => FApp.HUD.PageRewards.OnStage && !FApp.MetaManager.Flush());
		// Claiming sets a cooldown of about four hours, allowing 0.1 hour for the time the claim
		// took.
		Assert.InRange(server.GetCooldown("SnackBox01"), DateTime.UtcNow.AddHours(3.9), DateTime.UtcNow.AddHours(4));
		Tap("Button.PageRewards.ButtonContinue");
		Until(() => !FApp.HUD.PageRewards.OnStage);
		string timeLeft = Text("PageMultiplayer.SnackBoxText");
		// Just under four hours remain, so the label reads "3h 5Xm".
		Assert.Matches("^3h 5\\dm$", timeLeft);
		Tap("PageMultiplayer.SnackBoxButton");
		// The cooldown dialog's body quotes exactly the label text read above.
		Assert.Equal("The free chest opens again in " + timeLeft + ".", Text(Dialog("SnackBox.Cooldown.Title").Name + ".Body"));
		Tap("OkDialog.Button0");

		Assert.Equal("PunchCard.RewardReady", Text("PageMultiplayer.RewardChestText"));
		Tap("PageMultiplayer.PunchCardButton");
		Tap("Button.PagePunchCardChest.ButtonClaim");
		Until(() => FApp.HUD.PageRewards.OnStage && !FApp.MetaManager.Flush());
		// Claiming the punch-card chest records a punch time under its name on the server, and the
		// ready text and its notification go away.
		Assert.True(server.PunchCardChestLastPunchTime.ContainsKey("PunchCardChest01"));
		Assert.NotEqual("PunchCard.RewardReady", Text("PageMultiplayer.RewardChestText"));
		Assert.Null(Futile.FindNode("PageMultiplayer.PunchCardNotif.Text"));
	}

	[Fact]
	public void TheDuelChestTheCraftingPanelAndTheTabBadgeFollowTheProfile()
	{
		Run(cb => FApp.MetaManager.CallGrantLevelUnlocks(cb));
		Run(cb => FApp.MetaManager.CallPickNewDuelChest("DuelChestBronze", DateTime.MinValue, cb));
		Run(cb => FApp.MetaManager.CallGrantDuelChestPoints(3, cb));
		Run(cb => FApp.MetaManager.CallGrantCraftingStation("Forge", 1, cb));
		Restart();
		// 3 duel chest points out of the chest's 10 give "3/10".
		Assert.Equal("3/10", Text("Button.PlayDeck.DuelChest.Label"));
		Assert.Equal("Crafting.Idle", Text("PageMultiplayer.CraftingSimple.Item0.Label"));
		Assert.Equal("3", Text("PageBlade.ButtonMultiplayer.New.Text"));

		// The GUID of the one Forge the player owns, which the crafting commands take.
		string station = FApp.PlayerMeta.OwnedCraftingStations.Values.Single(s => s.ProtoCraftingStation.Name == "Forge").StationGUID;
		Run(cb => FApp.MetaManager.CallGrantSeal(1, 3, cb));
		Run(cb => FApp.MetaManager.CallGrantInk(10, cb));
		Assert.True(Run(cb => FApp.MetaManager.CallCraftingStart(station, 1, -1, 101, 0, cb)).WasSuccessful());
		Frames(2);
		// A craft close to an hour long shows as either 59m or 1h, depending on when the label is
		// drawn.
		Assert.Matches("^(59m|1h)", Text("PageMultiplayer.CraftingSimple.Item0.Label"));
		Run(cb => FApp.MetaManager.CallGrantGems(100, cb));
		// Gems are granted first to pay for the hour-long fast forward.
		Assert.True(Run(cb => FApp.MetaManager.CallCraftingFastForward(station, 3600, cb)).WasSuccessful());
		// 3 + 7 = 10 points fill the chest, so after the restart its label asks to open it.
		Run(cb => FApp.MetaManager.CallGrantDuelChestPoints(7, cb));
		Restart();
		Assert.Equal("PlayDeck.DuelChest.Open", Text("Button.PlayDeck.DuelChest.Label"));
		Assert.Equal("CraftingStation.CollectButton", Text("PageMultiplayer.CraftingSimple.Item0.Label"));
		Assert.Contains(Futile.FindNode("PageMultiplayer.CraftingSimple").Children, c => c.Name == "Prefabs/UI/FXChestsHighlight");
		Assert.Equal("5", Text("PageBlade.ButtonMultiplayer.New.Text"));
	}

	[Fact]
	public void TheStarterPackOfferStartsOnceItsFeatureIsUnlockedAndCountsDown()
	{
		// The offer label only appears once the feature is unlocked, and the wait also lets meta
		// traffic finish so the server's expiration has reached the client.
		Until(() => Futile.FindNode("PageMultiplayer.OfferText") != null && !FApp.MetaManager.Flush());
		FPlayerMeta server = mMetaServer.Store.Get(FApp.MetaConnection.GetAccountId()).PlayerMeta;
		Assert.Equal(server.StarterPackExpiration, FApp.PlayerMeta.StarterPackExpiration);
		Assert.InRange(server.StarterPackExpiration, DateTime.UtcNow.AddHours(71.9), DateTime.UtcNow.AddHours(72));
		// With just under 72 hours left, the label counts whole days and shows 2.
		Assert.Equal("Starter pack: 2 days left", Text("PageMultiplayer.OfferText"));
		// These changes are made only on the client; 90.5 s shows as whole minutes, so 1.
		FApp.PlayerMeta.SetStarterPackExpiration(DateTime.UtcNow.AddSeconds(90.5));
		Frames(1);
		Assert.Equal("Starter pack: 1 minutes left", Text("PageMultiplayer.OfferText"));
		FApp.PlayerMeta.SetStarterPackExpiration(DateTime.UtcNow.AddSeconds(30.5));
		Frames(1);
		// 30.5 s shows as 30 or 29 seconds, depending on how much time the frame took.
		Assert.Matches("^Starter pack: (29|30) seconds left$", Text("PageMultiplayer.OfferText"));
		FApp.PlayerMeta.SetStarterPackExpiration(DateTime.UtcNow.AddSeconds(-1));
		Frames(1);
		// A passed expiration removes the offer button.
		Assert.Null(Futile.FindNode("PageMultiplayer.OfferButton"));
	}

	[Fact]
	public void TheStarterPackSellsOnceTheHubsOfferGoesAndTheServerRefusesASecondBuyAlsoAfterANewSignIn()
	{
		// The gems are there to pay for the pack in the store flow that follows.
		Run(cb => FApp.MetaManager.CallGrantGems(100, cb));
		Until(() => Futile.FindNode("PageMultiplayer.OfferButton") != null);
		Tap("PageMultiplayer.OfferButton");
		Until(() => FApp.HUD.PageStore.OnStage && OnScreen("StarterPack01.PageStoreItem.BuyButton"));
		Tap("StarterPack01.PageStoreItem.BuyButton");
		Until(() => Futile.FindNode("StoreMarketingDialog.StarterPack01.Button") != null);
		Tap("StoreMarketingDialog.StarterPack01.Button");
		// The purchase counts once the client records one StarterPack01 buy and the meta queue is
		// empty.
		Until(() => FApp.PlayerMeta.GetNumberPackPurchases("StarterPack01") == 1 && !FApp.MetaManager.Flush());
		// The second pass runs after the Restart at the end of the first, so the refusal is also
		// checked after a new sign-in.
		for (int signIn = 0; signIn < 2; signIn++)
		{
			Assert.False(Run(cb => FApp.MetaManager.CallBuyPack("StarterPack01", 1, cb)).WasSuccessful());
			FApp.HUD.PageBlade.SetMode(FPageBlade.Modes.Store, true);
			Until(() => FApp.HUD.PageStore.OnStage && Futile.FindNode("StarterPack01.PageStoreItem.BuyButton") != null);
			// The store shows the pack, but its buy button is disabled.
			Assert.False(((FUIButton)Futile.FindNode("StarterPack01.PageStoreItem.BuyButton")).Enabled);
			FApp.HUD.PageBlade.SetMode(FPageBlade.Modes.Multiplayer, true);
			Until(() => FApp.HUD.PageMultiplayer.OnStage);
			Frames(30);
			Assert.Null(Futile.FindNode("PageMultiplayer.OfferButton"));
			Restart();
		}
	}

	/// <summary>Another player on the game server: its own request line, then its own FSimGameConnection to the game found.</summary>
	internal class Rival : GameServerClient, IDisposable
	{
		/// <summary>
		/// The request line: FindGame goes out on it and the answers are read back with Next.
		/// </summary>
		readonly TcpClient mLine = new TcpClient();
		/// <summary>
		/// The same GUID goes into the FindGame request and into Connect.
		/// </summary>
		readonly Guid mClientGuid = Guid.NewGuid();
		public readonly FSimGameConnection Connection = new FSimGameConnection();
		public readonly List<BaseMessage> Received = new List<BaseMessage>();
		public FGameServerMessageConnectResponse Match;

		public Rival(FGameServerMessageFindGame.Kinds kind = FGameServerMessageFindGame.Kinds.Matchmake, Guid gameGuid = default(Guid))
		{
			mLine.Connect("127.0.0.1", FConfig.GameServerPort);
			// After a 5000 ms read timeout the read fails, so Next cannot block a test forever.
			mLine.GetStream().ReadTimeout = 5000;
			FSimGameConnection.WriteFrame(mLine.GetStream(), new FGameServerMessageFindGame { Kind = kind, ClientGuid = mClientGuid, PlayerName = "Rival", MapName = "Random", GameGuid = gameGuid });
			// Messages that the connection hands on to this client end up in Received through
			// HandleMessage.
			Connection.GameServerClient = this;
			Connection.ConnectedEvent += response => Match = response;
		}

		/// <summary>The next message on the request line.</summary>
		public BaseMessage Next() { return FSimGameConnection.ReadFrame(mLine.GetStream()); }

		public void Connect() { Connection.Connect("127.0.0.1", FConfig.GameServerPort, mClientGuid); }

		public override void HandleMessage(BaseMessage message) { Received.Add(message); }

		public void Dispose()
		{
			mLine.Close();
			// The request line is closed before the match connection is dropped.
			Connection.Disconnect(false);
		}
	}

	/// <summary>The player may duel: a name, every feature and, through the deck commands, a full current deck of the starter deck's cards; then the hub again.</summary>
	void MakeDuellist()
	{
		Run(cb => FApp.MetaManager.CallGrantLevelUnlocks(cb));
		Run(cb => FApp.MetaManager.CallCreateDeck(new TangoSim.FSimDeck(Guid.NewGuid(), "Duel", 3), true, cb));
		// Every faction-3 card allowed in player decks is added up to its DeckLimit, one command
		// per copy.
		foreach (TangoSim.FSimProtoCard card in TangoSim.FSimProtoCardManager.Cards.Where(c => c.FactionID == 3 && c.UseableInPlayerDecks))
			for (int i = 0; i < card.DeckLimit; i++)
				Run(cb => FApp.MetaManager.CallAddCardToDeck(card.Name, "Duel", cb));
		// The server's copy of the profile is changed directly, under a lock on the store.
		lock (mMetaServer.Store)
			mMetaServer.Store.Get(FApp.MetaConnection.GetAccountId()).PlayerMeta.UserName = "Hero";
		// After the restart the app loads the new name, Hero.
		Restart();
	}

	/// <summary>The player taps Play and a rival matchmakes with it: the match connects on both sides.</summary>
	Rival StartDuel()
	{
		MakeDuellist();
		Tap("PageMultiplayer.PlayDeck.PlayButton");
		// One player online means the app's own search has reached the game server before the
		// rival asks.
		Until(() => FApp.ServerGameManager.PlayersOnline == 1);
		Rival rival = new Rival();
		Assert.IsType<FGameServerMessageGameFound>(rival.Next());
		rival.Connect();
		// Nothing else drives the rival's connection, so its Update runs on every wait step.
		Until(() => { rival.Connection.Update(); return rival.Match != null && FApp.VisWorld != null; });
		return rival;
	}

	[Fact]
	public void PlayMatchmakesOnTheGameServerTheOverlayShowsThePlayersOnlineAndCancelEndsIt()
	{
		MakeDuellist();
		Tap("PageMultiplayer.PlayDeck.PlayButton");
		Until(() => Futile.FindNode("MatchmakingDialog.PlayerCount.Label") != null && FApp.ServerGameManager.PlayersOnline == 1);
		Assert.Equal(GameServerState.Matchmaking, FApp.ServerGameManager.CurrentState);
		Frames(1);
		Assert.StartsWith("Players online: 1.", Text("MatchmakingDialog.PlayerCount.Label"));
		Tap("MatchmakingDialogCloseButton");
		Assert.Equal(GameServerState.None, FApp.ServerGameManager.CurrentState);
		Until(() => Futile.FindNode("MatchmakingDialog") == null && Futile.FindNode("PageMultiplayer.PlayDeck.PlayButton") != null);
		// The pause gives the server time to drop the cancelled search; the rival then gets a
		// status instead of a found game and counts only itself.
		Thread.Sleep(200);
		using (Rival rival = new Rival())
			Assert.Equal(1, Assert.IsType<FGameServerMessageFindGameStatus>(rival.Next()).PlayersOnline);
	}

	[Fact]
	public void AFoundDuelConnectsStartsBehindTheVSIntroAndItsTurnsRunOnTheTimerAndEndTurn()
	{
		using (Rival rival = StartDuel())
		{
			Assert.Equal(GameServerState.None, FApp.ServerGameManager.CurrentState);
			Assert.Null(Futile.FindNode("MatchmakingDialog"));
			Assert.Equal(new[] { "Hero", "Rival" }, FApp.VisWorld.SimWorld.Players.Select(p => p.Name));
			// The app controls player 0 and the rival controls player 1.
			Assert.Equal(new[] { 0, 1 }, new[] { FApp.VisWorld.ControlPlayerID, rival.Match.ControlPlayerID });
			Assert.Contains(Text("PageVSIntro.DetailsNode.MapTitle"), new[] { "Arena of Dawn", "Sunken Ruins" });
			Assert.Equal(FLoc.GetString(FApp.VisWorld.SimWorld.MapName + ".VisibleName"), Text("PageVSIntro.DetailsNode.MapTitle"));
			Tap("PageVSIntro.ReadyButton");
			// Ready alone does not end pregame; gameplay only begins once the rival also sends its
			// begin command.
			Assert.True(FApp.VisWorld.SimWorld.IsPregame);
			rival.Connection.SendBeginGameplayCommand();
			Until(() => { rival.Connection.Update(); return !FApp.VisWorld.SimWorld.IsPregame && !FApp.HUD.PageVSIntro.OnStage; });

			Assert.Null(Futile.FindNode("Prefabs/UI/FXHUDTurnTimerBlue"));
			// After 21 * 60 frames, 8.5 to 9.5 s of turn time remain and the blue turn-timer
			// effect has appeared.
			Frames(21 * 60);
			Assert.InRange((float)FApp.VisWorld.SimWorld.TurnTimeRemaining, 8.5f, 9.5f);
			Assert.NotNull(Futile.FindNode("Prefabs/UI/FXHUDTurnTimerBlue"));
			Tap("PageVisWorld.TurnButton");
			// Ending the turn reaches the rival as an EndTurn from player 0, and the turn passes
			// to player 1.
			Until(() => { rival.Connection.Update(); return rival.Received.OfType<FGameServerMessageEndTurn>().Any(); });
			Assert.Equal(1, FApp.VisWorld.TurnPlayerID);
			Assert.Equal(0, rival.Received.OfType<FGameServerMessageEndTurn>().Single().PlayerID);
			// The rival ends its own turn, which hands the turn back to player 0.
			rival.Connection.SendSimCommand(new TangoSim.FSimCommandEndTurn(1, Fix64.Zero));
			Until(() => FApp.VisWorld.TurnPlayerID == 0);
		}
	}

	[Fact]
	public void WhenTheOtherPlayerLeavesTheDuelThePlayerIsToldAndGoesBackToTheHub()
	{
		using (Rival rival = StartDuel())
		{
			// The rival leaves, and the app shows the other-player-disconnected dialog.
			rival.Connection.Disconnect(true, true);
			Until(() => Dialog("MP.OtherPlayerDisconnectedTitle") != null);
			Tap("OkDialog.Button0");
			Until(() => FApp.VisWorld == null && FApp.HUD.PageBlade.OnStage && FApp.HUD.PageMultiplayer.OnStage);
		}
	}

	[Fact]
	public void AHostedGameIsJoinedFromTheListOnItsMapWhileAnUnknownGameOrClientIsTurnedAway()
	{
		MakeDuellist();
		// Asks to join a fresh GUID that nobody hosts: the state goes to Matchmaking, then falls
		// back to None.
		FApp.ServerGameManager.StartServerGame("Duel", "MapArena02", false, true, Guid.NewGuid());
		Assert.Equal(GameServerState.Matchmaking, FApp.ServerGameManager.CurrentState);
		Until(() => FApp.ServerGameManager.CurrentState == GameServerState.None);
		FSimGameConnection stranger = new FSimGameConnection();
		bool turnedAway = false;
		stranger.ConnectionFailedEvent += result => turnedAway = true;
		// A client GUID the server never saw in a request gets ConnectionFailedEvent.
		stranger.Connect("127.0.0.1", FConfig.GameServerPort, Guid.NewGuid());
		Until(() => { stranger.Update(); return turnedAway; });

		// Hosting puts the app in the lobby, where a rival's Join request finds the game on its
		// map.
		FApp.ServerGameManager.StartServerGame("Duel", "MapArena02", true, true);
		Until(() => FApp.ServerGameManager.CurrentState == GameServerState.InLobby);
		using (Rival rival = new Rival(FGameServerMessageFindGame.Kinds.Join))
		{
			Assert.IsType<FGameServerMessageGameFound>(rival.Next());
			rival.Connect();
			Until(() => { rival.Connection.Update(); return rival.Match != null && FApp.VisWorld != null; });
			Assert.Equal("MapArena02", FApp.VisWorld.SimWorld.MapName);
			Assert.Equal(new[] { "Hero", "Rival" }, rival.Match.PlayerNames);
		}
	}

	[Fact]
	public void TheGameServerGoingAwayWhileMatchmakingEndsTheSearch()
	{
		MakeDuellist();
		Tap("PageMultiplayer.PlayDeck.PlayButton");
		Until(() => FApp.ServerGameManager.PlayersOnline == 1);
		// The game server goes away during the search; the state returns to None and the hub's
		// Play button comes back.
		mGameServer.Dispose();
		Until(() => FApp.ServerGameManager.CurrentState == GameServerState.None);
		Until(() => Futile.FindNode("MatchmakingDialog") == null && Futile.FindNode("PageMultiplayer.PlayDeck.PlayButton") != null);
	}

	[Fact]
	public void LosingTheMatchConnectionShowsReconnectingThenDisconnectedAndReturnsToTheHub()
	{
		using (StartDuel())
		{
			// Losing the server mid-duel first shows Reconnecting, then Disconnected within 3000
			// frames, and after OK the app returns to the hub.
			mGameServer.Dispose();
			Until(() => Dialog("GameServer.Reconnecting.Title") != null);
			Until(() => Dialog("MP.DisconnectedTitle") != null, 3000);
			Until(() => Dialog("GameServer.Reconnecting.Title") == null);
			Tap("OkDialog.Button0");
			Until(() => FApp.VisWorld == null && !FApp.PageVisWorld.OnStage && !FApp.HUD.PageVSIntro.OnStage && FApp.HUD.PageBlade.OnStage);
		}
	}
}
