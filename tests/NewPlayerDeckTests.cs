/*
 * Runs a new player's first steps on a real FApp against a MetaServer, using only page taps and a
 * redeemable game code. xUnit builds a new instance for each test, so the constructor gives each
 * test its own port, data directory and app, and Dispose removes them. Tap, Continue,
 * ClaimDailyChest, OpenPack and Collect wrap page flows. Each waits on the server's copy of the
 * account (ServerMeta) or the client's FApp.PlayerMeta, so the next step starts only once the last
 * one has landed.
 */
using System;
using System.IO;
using System.Linq;
using TangoMeta;
using TangoServers;
using TangoSim;
using UnityEngine;
using Xunit;
using static TestHost;

/// <summary>
/// A new player's way to quests, the duel queue's level and a full deck, on a started FApp against the
/// stand-in meta server with no debug grants: only taps on the pages, and a game code a player may redeem.
/// </summary>
public class NewPlayerDeckTests : IDisposable
{
	readonly MetaServer mServer;
	readonly GameObject mApp;

	public NewPlayerDeckTests()
	{
		int port = FreePort();
		// The variables are set before the server and the app are created: the meta URL points at
		// this port, the data directory is new for each test, and one game code GOLD is offered.
		Environment.SetEnvironmentVariable("TANGO_META_URL", "ws://127.0.0.1:" + port + "/");
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", Path.Combine(Path.GetTempPath(), "tango-newdeck-" + Guid.NewGuid()));
		Environment.SetEnvironmentVariable("TANGO_GAME_CODES", "GOLD=GoldPile");
		mServer = new MetaServer(port);
		(mApp = new GameObject("App")).AddComponent<FApp>();
		Wait(() => FApp.InitComplete && FApp.HUD.PageWelcome.OnStage);
		// The welcome page is popped, and taps wait until no page is still in transition.
		FApp.HUD.PopPage(FApp.HUD.PageWelcome, false);
		Wait(() => !FApp.HUD.Pages.Any(p => p.IsTransitioning));
	}

	public void Dispose()
	{
		// Unity destroys objects at the end of a frame, so one frame runs before the server is
		// disposed. The variables are cleared so that later tests do not inherit them.
		UnityEngine.Object.Destroy(mApp);
		EngineHost.Frame(1f / 60f);
		mServer.Dispose();
		foreach (string name in new[] { "TANGO_META_URL", "TANGO_DATA_DIR", "TANGO_GAME_CODES" })
			Environment.SetEnvironmentVariable(name, null);
	}

	/// <summary>
	/// The server's stored meta for the app's account.
	/// </summary>
	FPlayerMeta ServerMeta { get { return mServer.Store.Get(FApp.MetaConnection.GetAccountId()).PlayerMeta; } }


	static void Tap(string name) { Tap(Futile.FindNode(name)); }

	/// <summary>Touches the node at its centre, once nothing is coming in or going out.</summary>
	static void Tap(FNode node)
	{
		Assert.NotNull(node);
		Wait(() => !FApp.HUD.Pages.Any(p => p.IsTransitioning));
		// The touch must land on a node; the 20 frames after it let the page react.
		Assert.NotNull(Futile.TouchManager.Tap(node.ScreenCenter));
		Frames(20);
	}

	/// <summary>Continues from the rewards page once its count-up lets the player.</summary>
	static void Continue()
	{
		Wait(() => FApp.HUD.PageRewards.OnStage && ((FUIButton)Futile.FindNode("Button.PageRewards.ButtonContinue")).Enabled);
		Tap("Button.PageRewards.ButtonContinue");
		Wait(() => !FApp.HUD.PageRewards.OnStage);
	}

	static void ClaimDailyChest()
	{
		Tap("PageBlade.ButtonMultiplayer.Button");
		Tap("PageMultiplayer.PunchCardButton");
		Tap("Button.PagePunchCardChest.ButtonClaim");
		Continue();
		// Waits until Flush returns false.
		Wait(() => !FApp.MetaManager.Flush());
	}

	void OpenPack()
	{
		// The client's pack count must match the server's before the tap, and afterwards the
		// server holds one pack less, e.g. 2 then 1.
		int packs = ServerMeta.Packs.Count;
		Wait(() => FApp.PlayerMeta.Packs.Count == packs);
		Tap("PageBlade.ButtonMultiplayer.Button");
		Tap("PageMultiplayer.OpenPackButton");
		Continue();
		Wait(() => ServerMeta.Packs.Count == packs - 1);
	}

	/// <summary>Collects the quest from the quests tab once the server has it complete.</summary>
	void Collect(string quest)
	{
		Tap("PageBlade.DailyQuests.Button");
		// The quest's redeem button must be attached to the page before it can be tapped.
		Wait(() => FApp.HUD.PageQuest.QuestItems.Any(q => q.Quest != null && q.Quest.Name == quest && q.RedeemButton.HasParent));
		Tap(FApp.HUD.PageQuest.QuestItems.First(q => q.Quest.Name == quest).RedeemButton);
		Wait(() => ServerMeta.Quests[quest].OnCooldown);
	}

	[Fact]
	public void QuestsComeWithTheFirstSessionAndTheTeachingQuestIsCollectedIntoTheResourceBarOnce()
	{
		Tap("PageBlade.DailyQuests.Button");
		Wait(() => FApp.HUD.PageQuest.QuestItems.Count(q => q.Quest != null) == 3);
		Assert.Equal(new[] { "BuyAChest", "FirstSteps", "OpenTwoPacks" }, FApp.HUD.PageQuest.QuestItems.Select(q => q.Quest.Name).OrderBy(n => n));

		ClaimDailyChest();
		int gold = ServerMeta.Gold;
		Collect("FirstSteps");
		// FirstSteps pays 25 gold on the server, and the resource bar then shows the same total.
		Assert.Equal(gold + 25, ServerMeta.Gold);
		Tap("PageBlade.ButtonMultiplayer.Button");
		Wait(() => FApp.HUD.PageBlade.ResourceNode.GoldLabel.Text == (gold + 25).ToString());

		// A teaching quest comes once: when its cooldown is over, its slot is not given it again.
		Wait(() => !ServerMeta.Quests.Contains("FirstSteps") && !FApp.PlayerMeta.Quests.Contains("FirstSteps"), 3000);
		// Sixty more frames pass, and the server still has not given FirstSteps back.
		Frames(60);
		Assert.DoesNotContain("FirstSteps", ServerMeta.Quests.Select(q => q.Name));
	}

	[Fact]
	public void FromTheCouncilStarterDeckAndLevelsFromOpenedChestsANewPlayerBuildsAFullDeckAndPicksItForTheDuelQueue()
	{
		// The starter deck owns each usable faction-3 card up to its DeckLimit, and those limits
		// add up to the default deck size.
		foreach (FSimProtoCard card in FSimProtoCardManager.Cards.Where(c => c.FactionID == 3 && c.UseableInPlayerDecks))
			Assert.Equal(card.DeckLimit, ServerMeta.CardsOwned(card.Name));
		Assert.Equal(FSimDeck.cDefaultCardLimit, FSimProtoCardManager.Cards.Where(c => c.FactionID == 3 && c.UseableInPlayerDecks).Sum(c => c.DeckLimit));

		ClaimDailyChest();
		Collect("FirstSteps");
		Redeem("GOLD");
		OpenPack();
		Tap("PageBlade.ButtonStore.Button");
		for (int bought = 1; bought <= 2; bought++)
		{
			// The first pass expects PlayQueueMain locked and the second expects it unlocked, so
			// the first chest purchase unlocks it.
			Assert.Equal(bought == 2, FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.PlayQueueMain));
			Tap("BasicChestPurchase01.PageStoreItem.BuyButton");
			Continue();
		}
		Wait(() => ServerMeta.PlayerLevel == 2 && ServerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.PlayQueueMain));
		// At level 2 deck creation is still locked; the BuyAChest quest and one more pack bring
		// level 3, which unlocks it.
		Assert.False(FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.DeckCreation));
		Collect("BuyAChest");
		OpenPack();
		Wait(() => ServerMeta.PlayerLevel == 3 && FApp.PlayerMeta.PlayerLevel == 3);
		Assert.True(ServerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.DeckCreation) && FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.DeckCreation));

		Tap("PageBlade.ButtonCardCollection.Button");
		Tap("Deck Editor");
		Tap("AddDeck");
		Tap("Button.CreateDeck.FactionButton");
		Tap("FactionEntry.3");
		Tap("Button.CreateDeck.CreateButton");
		Wait(() => FApp.HUD.PageDeckBuilder.OnStage && ServerMeta.SimDecks.Decks.Count == 1);
		// Each suggest-and-select pass adds one card, so after pass n the label reads "n/30" and
		// the server deck holds n cards.
		for (int count = 1; count <= FSimDeck.cDefaultCardLimit; count++)
		{
			Tap("Button.DeckBuilder.SuggestButton");
			Tap("Button.SelectButton");
			Wait(() => ((FLabel)Futile.FindNode("PageDeckBuilder.CardCount")).Text == count + "/30" && ServerMeta.SimDecks.Decks[0].Cards.Count == count);
		}

		Tap("Button.BackButton");
		Tap("PageBlade.ButtonMultiplayer.Button");
		Tap("Button.PlayDeck.SelectDeck");
		// The picker lists one deck, the one just built, and choosing it makes it the server's
		// current deck.
		Tap(Futile.FindNode("PageMultiplayer.PlayDeck.DeckPicker.DeckList.ScrollNode").Children.Single());
		Wait(() => ServerMeta.GetCurrentSimDeck() == ServerMeta.SimDecks.Decks[0]);
		Assert.True(ServerMeta.GetCurrentSimDeck().GetIsDeckFull());
	}
}
