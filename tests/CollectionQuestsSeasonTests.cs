/*
 * Drives a real FApp, signed in to an in-process MetaServer, through the collection, decks,
 * quests, resource bar and season rollover. Each test first calls Returning, which sets up the
 * profile through the server's commands and then restarts the app so it signs in with that
 * profile; only then does it tap pages through Futile.TouchManager. Client views are checked
 * against ServerProfile, which reads the server's own store. The environment variables and the
 * static FSeasonManager flags are process-wide, so they are set in the constructor and cleared in
 * Dispose and Restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TangoMeta;
using TangoServers;
using TangoSim;
using UnityEngine;
using Xunit;
using static TestHost;

/// <summary>
/// Collection, decks, quests, the resource bar and rewards, and the season rollover, run from the start: a real FApp
/// signed in to the stand-in meta server (restricted commands allowed), its state set up through the server's
/// commands, then driven by taps on the pages.
/// </summary>
public class CollectionQuestsSeasonTests : IDisposable
{
	readonly MetaServer mServer;
	/// <summary>
	/// Not readonly because Restart destroys the app object and Start puts a new one here.
	/// </summary>
	GameObject mApp;

	public CollectionQuestsSeasonTests()
	{
		int port = FreePort();
		// Set before the app is created; the fresh GUID folder for TANGO_DATA_DIR gives each test
		// its own persistentDataPath, so no local files carry over from an earlier test.
		Environment.SetEnvironmentVariable("TANGO_META_URL", "ws://127.0.0.1:" + port + "/");
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", Path.Combine(Path.GetTempPath(), "tango-collection-" + Guid.NewGuid()));
		// Restricted commands are allowed so the Grant, Cheat and Trigger calls used for setup
		// succeed.
		mServer = new MetaServer(port) { AllowRestrictedMetaCommands = true };
		Start();
	}

	public void Dispose()
	{
		UnityEngine.Object.Destroy(mApp);
		// The extra frame is where EngineHost carries out pending destroys, so the app is gone
		// before the server stops.
		EngineHost.Frame(1f / 60f);
		mServer.Dispose();
		// These statics outlive the app object; without the reset, the next test would start with
		// this test's rollover state.
		FSeasonManager.mHasRollOver = FSeasonManager.mShowedRollOver = false;
		Environment.SetEnvironmentVariable("TANGO_META_URL", null);
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", null);
	}

	void Start()
	{
		(mApp = new GameObject("App")).AddComponent<FApp>();
		// Until allows up to 900 frames for sign-in and the hub page.
		Until(() => FApp.InitComplete && FApp.HUD.PageBlade.OnStage);
	}

	/// <summary>The device signs in again, as after a new start of the game (its process-wide season flags fresh).</summary>
	void Restart()
	{
		UnityEngine.Object.Destroy(mApp);
		EngineHost.Frame(1f / 60f);
		FSeasonManager.mHasRollOver = FSeasonManager.mShowedRollOver = false;
		Start();
		// Gives the pages the app shows after sign-in time to settle before a test taps.
		Frames(60);
	}

	/// <summary>Through the server's commands: the first-time experience and its teaching flows done, then the setup calls; then a new start.</summary>
	void Returning(params Action<MetaCommandCallback>[] setup)
	{
		// Setup always runs on a profile whose first-time experience is already finished.
		Run(cb => FApp.MetaManager.CallFTUEDone(true, cb));
		// CallCompleteForcedFlowProgress takes no callback, so these calls are not awaited here;
		// the Settle inside the next Run sends them.
		foreach (FlowProgress flow in Enum.GetValues(typeof(FlowProgress)))
			FApp.MetaManager.CallCompleteForcedFlowProgress(flow);
		foreach (Action<MetaCommandCallback> call in setup)
			Run(call);
		Restart();
	}

	/// <summary>
	/// Sends one command and blocks until its callback sets answer. It fails with the server's
	/// Detail if the command was refused, then settles any follow-up traffic.
	/// </summary>
	static void Run(Action<MetaCommandCallback> call)
	{
		FMetaCommandResult answer = null;
		call((command, result) => answer = result);
		Until(() => answer != null);
		Assert.True(answer.WasSuccessful(), answer.Detail);
		Settle();
	}

	/// <summary>Sends what is queued and waits for the server's answers.</summary>
	static void Settle() { Until(() => !FApp.MetaManager.Flush()); }

	/// <summary>
	/// 900 frames by default; the quest test passes 3000 while it waits for new quests.
	/// </summary>
	static void Until(Func<bool> done, int frames = 900) { Wait(done, frames); }

	static void Tap(string name) { Tap(Futile.FindNode(name), name); }

	static void Tap(FNode node, string name = null)
	{
		Assert.True(node != null, name + " is not on screen");
		Assert.NotNull(Futile.TouchManager.Tap(node.ScreenCenter));
		// Thirty frames let the page react to the touch before the next step.
		Frames(30);
	}

	static string Text(string name) { return ((FLabel)Futile.FindNode(name)).Text; }

	/// <summary>
	/// Depth-first, each child followed by its own subtree, down to the leaves.
	/// </summary>
	static IEnumerable<FNode> Descendants(FNode node) { return node.Children.SelectMany(c => new[] { c }.Concat(Descendants(c))); }

	/// <summary>
	/// Reads the server's copy of the signed-in account, so assertions see what was stored rather
	/// than the client's own profile.
	/// </summary>
	FPlayerMeta ServerProfile() { return mServer.Store.Get(FApp.MetaConnection.GetAccountId()).PlayerMeta; }

	/// <summary>
	/// Opens the first pack in the client's profile, using that pack's DBID and seed.
	/// </summary>
	static void OpenFirstPack(MetaCommandCallback cb) { FApp.MetaManager.CallOpenPack(FApp.PlayerMeta.Packs[0].DBID, FApp.PlayerMeta.Packs[0].Seed, cb); }

	[Fact]
	public void TheCollectionShowsOwnedCopiesClearsANewMarkOnTheServerCollectsAFinishedRewardCardAndOpensSkins()
	{
		// Finds the first seed from 1 to 100 whose BasicChest roll gives an Archer card and no
		// Knight. The pack then brings a new Archer while Knight stays at the two granted copies.
		// First throws if no seed in the range qualifies.
		int seed = Enumerable.Range(1, 100).First(s => FMeta.LootTableManager.GetLootTable("BasicChest").Roll(new FRandom(s)).OfType<FMetaChangeCard>().Select(c => c.CardName).Contains("Archer") && !FMeta.LootTableManager.GetLootTable("BasicChest").Roll(new FRandom(s)).OfType<FMetaChangeCard>().Any(c => c.CardName == "Knight"));
		Returning(cb => FApp.MetaManager.CallGrantCard("Knight", 2, cb), cb => FApp.MetaManager.CallGrantPack("BasicChestPurchase01", seed, cb), OpenFirstPack);
		Tap("PageBlade.ButtonCardCollection.Button");
		Tap("Wardens");
		Dictionary<string, FCollectionEntry> entries = Descendants(FApp.HUD.PageCollection).OfType<FCollectionEntry>().ToDictionary(e => e.SimProtoCard.Name);
		Assert.Equal(new[] { "Archer", "Footman", "Knight", "WardenChampion" }, entries.Keys.OrderBy(k => k));
		// One PipsHave sprite per owned copy: two for the two granted Knights.
		Assert.Equal(2, Descendants(entries["Knight"]).OfType<FSprite>().Count(s => s.ElementName == "PipsHave.png"));

		Assert.True(ServerProfile().HasNewInventory(NewThingCategory.Card, 102));
		Assert.Contains(entries["Archer"].Children, n => n.Name.EndsWith(".NewSprite"));
		Tap(entries["Archer"].Collider);
		// Tapping the entry queues the clear on the client; Settle sends it before the server is
		// checked.
		Settle();
		Assert.False(ServerProfile().HasNewInventory(NewThingCategory.Card, 102));
		Assert.DoesNotContain(entries["Archer"].Children, n => n.Name.EndsWith(".NewSprite"));

		Tap(entries["WardenChampion"].Collider);
		Tap("PageCollection.RewardCollectButton");
		Settle();
		Frames(5);
		Assert.True(FApp.HUD.PageQuickRewards.OnStage);
		Assert.Equal("+1 WardenChampion", Text("PageQuickRewards.Reward1"));
		Assert.Equal(1, ServerProfile().CardsOwned("WardenChampion"));
		Frames(200);

		Tap(entries["Knight"].Collider);
		Tap("PageCollection.VanityButton");
		Assert.True(FApp.HUD.PageVanityPicker.OnStage);
		Assert.NotNull(Futile.FindNode("Button.Vanity.KnightGold"));
	}

	[Fact]
	public void DecksAreListedCreatedOnceUnlockedAndUnderTheLimitEditedWithSuggestedCardsAndPickedForPlay()
	{
		Returning(cb => FApp.MetaManager.CallGrantCard("Footman", 3, cb), cb => FApp.MetaManager.CallGrantCard("Archer", 3, cb));
		Tap("PageBlade.ButtonCardCollection.Button");
		Tap("Deck Editor");
		Tap("AddDeck");
		// Before the level unlocks, AddDeck shows the feature-locked dialog instead of the create
		// page.
		Assert.Equal("PlayerFeature.DeckCreation", Text("OkDialog.Title"));
		Tap("OkDialog.Button0");
		Run(cb => FApp.MetaManager.CallGrantLevelUnlocks(cb));

		Tap("AddDeck");
		Tap("Button.CreateDeck.FactionButton");
		Tap("FactionEntry.1");
		Tap("Button.CreateDeck.CreateButton");
		Settle();
		Frames(30);
		FSimDeck deck = ServerProfile().SimDecks.Decks.Single();
		Assert.Equal(1, deck.FactionID);
		Assert.True(FApp.HUD.PageDeckBuilder.OnStage);
		Assert.Equal(deck.Name, Text("PageDeckBuilder.TitleBar.Title"));

		Tap("Button.DeckBuilder.SuggestButton");
		// The last visible suggestion is the card that SelectButton adds, so the server deck must
		// then hold exactly that one card.
		string suggested = Descendants(FApp.HUD.PageDeckBuilder).OfType<FVisCard>().Where(c => c.Name.StartsWith("PageDeckBuilder.Suggestions.Card_") && c.Visible).Last().SimProtoCard.Name;
		Tap("Button.SelectButton");
		Settle();
		Frames(5);
		Assert.Equal(new[] { suggested }, ServerProfile().SimDecks.Decks.Single().Cards);
		FDeckBuilderDeckEntryFake icon = Descendants(FApp.HUD.PageDeckBuilder).OfType<FDeckBuilderDeckEntryFake>().Single();
		Assert.Contains(Descendants(icon).OfType<FSprite>(), s => s.ElementName == "Rarity_Border_Hero.png");

		Tap("Button.BackButton");
		// With these two decks made directly on the server there are three decks, and AddDeck then
		// shows the at-max error instead of the create page.
		Run(cb => FApp.MetaManager.CallCreateDeck(new FSimDeck(Guid.NewGuid(), "Second", 2), false, cb));
		Run(cb => FApp.MetaManager.CallCreateDeck(new FSimDeck(Guid.NewGuid(), "Third", 3), false, cb));
		Tap("AddDeck");
		Assert.Equal("DeckBuilder.AtMaxDecks", Text("PageGenericError.Label"));
		Assert.False(FApp.HUD.PageCreateDeck.OnStage);
		Tap(Descendants(FApp.HUD.PageDeckEditorPicker.DeckList).First(n => n.Name == "0"));
		Assert.Equal(deck.Name, Text("PageDeckBuilder.TitleBar.Title"));

		Tap("PageBlade.ButtonMultiplayer.Button");
		Tap("Button.PlayDeck.SelectDeck");
		Until(() => !FApp.HUD.PageGenericError.OnStage);
		Tap(Descendants(Futile.FindNode("PageMultiplayer.PlayDeck.DeckPicker")).First(n => n.Name == "0"));
		// Deck 0 holds only the single suggested card, so picking it for multiplayer is rejected
		// as invalid.
		Assert.Equal("DeckPicker.InvalidDeck", Text("PageGenericError.Label"));
	}

	[Fact]
	public void QuestsShowTheirProgressCollectIntoTheResourceBarSkipAfterConfirmingPlayTheirLevelAndNewOnesArrive()
	{
		// Sets up unlocked levels and a fresh quest set, then cheats FirstSteps and records a won
		// campaign game on the first story map before the restart.
		Returning(cb => FApp.MetaManager.CallGrantLevelUnlocks(cb), cb => FApp.MetaManager.CallUpdateQuests(cb),
			cb => FApp.MetaManager.CallCheatQuest("FirstSteps", cb, false),
			cb => FApp.MetaManager.CallEndGame(new FGameEndData { WinningPlayerID = 1, LevelMode = "Campaign", LevelGroup = "FTUECampaign", LevelName = "MapStoryFTUE001" }, 0, cb));
		Assert.Equal("3", Text("PageBlade.DailyQuests.New.Text"));
		// After the restart the quest page may already be open; it is tapped open only if it is
		// not.
		if (!FApp.HUD.PageQuest.OnStage)
			Tap("PageBlade.DailyQuests.Button");
		Frames(400);
		Dictionary<string, FQuestItem> cards = FApp.HUD.PageQuest.QuestItems.ToDictionary(q => q.Quest.Name);
		Assert.Equal(new[] { "BuyAChest", "FirstSteps", "OpenTwoPacks" }, cards.Keys.OrderBy(k => k));
		Assert.Contains(Descendants(cards["OpenTwoPacks"]).OfType<FLabel>(), l => l.Text == "0/2");
		Assert.True(cards["OpenTwoPacks"].PlayButton.HasParent && !cards["OpenTwoPacks"].GoToButton.HasParent);
		Assert.True(cards["BuyAChest"].GoToButton.HasParent && !cards["BuyAChest"].PlayButton.HasParent);
		// With a null quest the card drops its progress bar; the real quest is set back so later
		// steps see the card intact.
		cards["OpenTwoPacks"].SetQuest(null);
		Assert.Empty(Descendants(cards["OpenTwoPacks"]).OfType<FUIProgressBar>());
		cards["OpenTwoPacks"].SetQuest(FApp.PlayerMeta.Quests.First(q => q.Name == "OpenTwoPacks"));

		int gold = FApp.PlayerMeta.Gold;
		Tap(cards["FirstSteps"].RedeemButton);
		Settle();
		Frames(10);
		// FirstSteps pays 25 gold, checked against the server's balance.
		Assert.Equal(gold + 25, ServerProfile().Gold);
		Assert.Contains(Descendants(cards["FirstSteps"]).OfType<FSprite>(), sprite => sprite.ElementName == "IconGold.64.png");

		Tap(Descendants(cards["BuyAChest"]).First(n => n.Name == "SkipButton"));
		// Skipping asks for confirmation first: the quest is untouched until the dialog's yes
		// button is pressed.
		Assert.False(ServerProfile().Quests["BuyAChest"].OnCooldown);
		Tap("YesNoDialog.Button0");
		Settle();
		Assert.True(ServerProfile().Quests["BuyAChest"].OnCooldown);
		// The new-quests badge drops from 3 to 1 after one quest is redeemed and one is skipped.
		Assert.Equal("1", Text("PageBlade.DailyQuests.New.Text"));

		Tap(cards["OpenTwoPacks"].PlayButton);
		Assert.True(FApp.HUD.PageSolo.OnStage);
		Assert.Equal("MapStoryFTUE001", FApp.HUD.PageSolo.SelectedMapName);

		// Replacement quests arrive only over time, hence the longer 3000-frame limit; client and
		// server must then list the same names.
		Until(() => FApp.PlayerMeta.Quests.Count(q => !q.OnCooldown) == FQuestManager.MaxActiveQuests, 3000);
		Assert.Equal(FApp.PlayerMeta.Quests.Select(q => q.Name).OrderBy(n => n), ServerProfile().Quests.Select(q => q.Name).OrderBy(n => n));
	}

	[Fact]
	public void TheResourceBarFollowsTheProfileSetsTheAvatarThroughItsPickerAndARewardRevealCountsItUp()
	{
		Returning(cb => FApp.MetaManager.CallGrantPack("PortraitChest", -1, cb), OpenFirstPack);
		Run(cb => FApp.MetaManager.CallGrantGold(300, cb));
		Run(cb => FApp.MetaManager.CallGrantGems(40, cb));
		Run(cb => FApp.MetaManager.CallGrantInk(20, cb));
		Run(cb => FApp.MetaManager.CallGrantPlayerLevel(2, false, cb));
		Run(cb => FApp.MetaManager.CallChangeRankedScore(true, 250, cb));
		Frames(5);
		FResourceNode bar = FApp.HUD.PageBlade.ResourceNode;
		// Labels are read in the order gold, gems, ink, player level, then the rank button.
		Assert.Equal(new[] { "300", "40", "20", "2", "3" }, new[] { bar.GoldLabel.Text, bar.GemsLabel.Text, bar.InksLabel.Text, bar.XPLabel.Text, Text("PageBlade.ResourceNode.ButtonPlayerRank.Label") });

		// The level button covers the avatar's middle, so the avatar is touched above it.
		Assert.NotNull(Futile.TouchManager.Tap(Futile.FindNode("PageBlade.ResourceNode.Button.Avatar").ScreenCenter + new Vector2(0f, 60f)));
		Frames(30);
		Tap("Button.ShadePortrait");
		Settle();
		Assert.Equal("ShadePortrait", ServerProfile().CurrentAvatar);

		Run(cb => FApp.MetaManager.CallGrantPack("GoldPile", -1, cb));
		FApp.HUD.PageMultiplayer.HandleOpenPack(FApp.PlayerMeta.Packs[0]);
		Settle();
		Until(() => FApp.HUD.PageRewards.OnStage);
		Frames(60);
		Assert.Equal("250 gold", Text("PageRewards.Pile1.GoldLabel"));
		// Opening the reward does not change the bar; the gold is only counted up after Continue.
		Assert.Equal("300", bar.GoldLabel.Text);
		Tap("Button.PageRewards.ButtonContinue");
		// Samples the bar for 150 frames. It must pass through a value between 300 and 550, end at
		// 550 (300 plus the 250 reward), and never go down.
		List<int> shown = new List<int>();
		for (int i = 0; i < 150; i++)
		{
			shown.Add(int.Parse(bar.GoldLabel.Text));
			Frames(1);
		}
		Assert.Contains(shown, gold => gold > 300 && gold < 550);
		Assert.Equal(550, shown.Last());
		Assert.Equal(shown.OrderBy(gold => gold), shown);
	}

	[Fact]
	public void ASeasonRolloverPushShowsThePeakRankAndItsButtonMovesTheProfileToTheNewSeasonWithItsRewards()
	{
		// The ranked score is raised before the restart, so the rollover triggered next is based
		// on it.
		Returning(cb => FApp.MetaManager.CallChangeRankedScore(true, 1650, cb));
		FApp.MetaManager.CallTriggerSeasonRollover();
		Settle();
		Until(() => FApp.HUD.PageSeasonRollOver.OnStage);
		Frames(30);
		Assert.Equal("Season 0 is over", Text("PageSeasonRollOver.TitleBar.Title"));
		Assert.Equal("17", Text("PageSeasonRollOver.Rank"));

		Tap("Button.PageSeasonRollOver.ButtonRewards");
		Settle();
		Until(() => FApp.HUD.PageRewards.OnStage);
		FPlayerMeta server = ServerProfile();
		Assert.Equal(1u, server.RankedSeasonID);
		// The new season's score is whatever RankedScoreReset makes of the old 1650.
		Assert.Equal((int)FMeta.RankedScoreReset(1650), server.RankedScore);
		Assert.Equal(new[] { "GemChest" }, server.Packs.Select(p => p.Name));
		Frames(90);
		Assert.Equal("Rank 14", Text("PageRewards.Rank1.RankLabel"));
		Assert.Equal("14", Text("PageBlade.ResourceNode.ButtonPlayerRank.Label"));
	}

	[Fact]
	public void ARolloverNotAppliedIsPushedAgainAtTheNextSignInAndNoLongerOnceApplied()
	{
		Returning(cb => FApp.MetaManager.CallChangeRankedScore(true, 400, cb));
		Frames(30);
		// A profile that has not been rolled over does not raise the flag by itself.
		Assert.False(FSeasonManager.mHasRollOver);
		FApp.MetaManager.CallTriggerSeasonRollover();
		Settle();
		Until(() => FApp.HUD.PageSeasonRollOver.OnStage);

		// Restarts without pressing the rewards button, so the rollover is still unapplied and
		// must be pushed again at sign-in.
		Restart();
		Until(() => FApp.HUD.PageSeasonRollOver.OnStage);
		Assert.Equal("5", Text("PageSeasonRollOver.Rank"));
		Tap("Button.PageSeasonRollOver.ButtonRewards");
		Settle();
		Assert.Equal(1u, ServerProfile().RankedSeasonID);

		// Once applied and moved to season 1, a further sign-in must show no rollover page.
		Restart();
		Frames(60);
		Assert.False(FSeasonManager.mHasRollOver);
		Assert.False(FApp.HUD.PageSeasonRollOver.OnStage);
	}
}
