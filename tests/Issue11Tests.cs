using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TangoMeta;
using TangoServers;
using TangoSim;
using UnityEngine;
using Xunit;

/// <summary>
/// Collection, decks, quests, the resource bar and rewards, and the season rollover, run from the start: a real FApp
/// signed in to the stand-in meta server (restricted commands allowed), its state set up through the server's
/// commands, then driven by taps on the pages.
/// </summary>
public class Issue11Tests : IDisposable
{
	readonly MetaServer mServer;
	GameObject mApp;

	public Issue11Tests()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		Environment.SetEnvironmentVariable("TANGO_META_URL", "ws://127.0.0.1:" + port + "/");
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", Path.Combine(Path.GetTempPath(), "tango-11-" + Guid.NewGuid()));
		mServer = new MetaServer(port) { AllowRestrictedMetaCommands = true };
		Start();
	}

	public void Dispose()
	{
		UnityEngine.Object.Destroy(mApp);
		EngineHost.Frame(1f / 60f);
		mServer.Dispose();
		FSeasonManager.mHasRollOver = FSeasonManager.mShowedRollOver = false;
		Environment.SetEnvironmentVariable("TANGO_META_URL", null);
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", null);
	}

	void Start()
	{
		(mApp = new GameObject("App")).AddComponent<FApp>();
		Until(() => FApp.InitComplete && FApp.HUD.PageBlade.OnStage);
	}

	/// <summary>The device signs in again, as after a new start of the game (its process-wide season flags fresh).</summary>
	void Restart()
	{
		UnityEngine.Object.Destroy(mApp);
		EngineHost.Frame(1f / 60f);
		FSeasonManager.mHasRollOver = FSeasonManager.mShowedRollOver = false;
		Start();
		Frames(60);
	}

	/// <summary>Through the server's commands: the first-time experience and its teaching flows done, then the setup calls; then a new start.</summary>
	void Returning(params Action<MetaCommandCallback>[] setup)
	{
		Run(cb => FApp.MetaManager.CallFTUEDone(true, cb));
		foreach (FlowProgress flow in Enum.GetValues(typeof(FlowProgress)))
			FApp.MetaManager.CallCompleteForcedFlowProgress(flow);
		foreach (Action<MetaCommandCallback> call in setup)
			Run(call);
		Restart();
	}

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

	static void Until(Func<bool> done, int frames = 900)
	{
		for (int i = 0; i < frames && !done(); i++)
		{
			EngineHost.Frame(1f / 60f);
			Thread.Sleep(5);
		}
		Assert.True(done());
	}

	static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
			EngineHost.Frame(1f / 60f);
	}

	static void Tap(string name) { Tap(Futile.FindNode(name), name); }

	static void Tap(FNode node, string name = null)
	{
		Assert.True(node != null, name + " is not on screen");
		Assert.NotNull(Futile.TouchManager.Tap(node.ScreenCenter));
		Frames(30);
	}

	static string Text(string name) { return ((FLabel)Futile.FindNode(name)).Text; }

	static IEnumerable<FNode> Descendants(FNode node) { return node.Children.SelectMany(c => new[] { c }.Concat(Descendants(c))); }

	FPlayerMeta ServerProfile() { return mServer.Store.Get(FApp.MetaConnection.GetAccountId()).PlayerMeta; }

	static void OpenFirstPack(MetaCommandCallback cb) { FApp.MetaManager.CallOpenPack(FApp.PlayerMeta.Packs[0].DBID, FApp.PlayerMeta.Packs[0].Seed, cb); }

	[Fact]
	public void TheCollectionShowsOwnedCopiesClearsANewMarkOnTheServerCollectsAFinishedRewardCardAndOpensSkins()
	{
		int seed = Enumerable.Range(1, 100).First(s => FMeta.LootTableManager.GetLootTable("BasicChest").Roll(new FRandom(s)).OfType<FMetaChangeCard>().Any(c => c.CardName == "Archer"));
		Returning(cb => FApp.MetaManager.CallGrantCard("Knight", 2, cb), cb => FApp.MetaManager.CallGrantPack("BasicChestPurchase01", seed, cb), OpenFirstPack);
		Tap("PageBlade.ButtonCardCollection.Button");
		Tap("Wardens");
		Dictionary<string, FCollectionEntry> entries = Descendants(FApp.HUD.PageCollection).OfType<FCollectionEntry>().ToDictionary(e => e.SimProtoCard.Name);
		Assert.Equal(new[] { "Archer", "Footman", "Knight", "WardenChampion" }, entries.Keys.OrderBy(k => k));
		Assert.Equal(2, Descendants(entries["Knight"]).OfType<FSprite>().Count(s => s.ElementName == "PipsHave.png"));

		Assert.True(ServerProfile().HasNewInventory(NewThingCategory.Card, 102));
		Assert.Contains(entries["Archer"].Children, n => n.Name.EndsWith(".NewSprite"));
		Tap(entries["Archer"].Collider);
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
		string suggested = Descendants(FApp.HUD.PageDeckBuilder).OfType<FVisCard>().Where(c => c.Name.StartsWith("PageDeckBuilder.Suggestions.Card_") && c.Visible).Last().SimProtoCard.Name;
		Tap("Button.SelectButton");
		Settle();
		Frames(5);
		Assert.Equal(new[] { suggested }, ServerProfile().SimDecks.Decks.Single().Cards);
		FDeckBuilderDeckEntryFake icon = Descendants(FApp.HUD.PageDeckBuilder).OfType<FDeckBuilderDeckEntryFake>().Single();
		Assert.Contains(Descendants(icon).OfType<FSprite>(), s => s.ElementName == "Rarity_Border_Hero.png");

		Tap("Button.BackButton");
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
		Assert.Equal("DeckPicker.InvalidDeck", Text("PageGenericError.Label"));
	}
}
