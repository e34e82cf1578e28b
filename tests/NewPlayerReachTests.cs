/*
 * These tests check what a new player can reach on the store, Multiplayer, collection, crafting
 * and persona pages. Most tests call Start to bring up a server and an app with the game code
 * CRYSTAL mapped to CrystalChest, and then drive the pages with taps. The friend test instead runs
 * its own SocialApp and a second player, so Start is never called for it. Dispose handles that
 * case by tearing the app and server down only when they exist, and it clears the environment
 * variables in every case.
 */
using System;
using System.IO;
using System.Linq;
using TangoMeta;
using TangoServers;
using UnityEngine;
using Xunit;
using static TestHost;

/// <summary>
/// What a new player reaches in the store, the Multiplayer tab, the collection and the persona panel,
/// on a started FApp against the stand-in meta server with no debug grants: the free-gold video and the starter
/// offer, crafting with the teaching's ink, a vanity crystal from a game code's chest, a card's unit stats, and a
/// friend's legendary card.
/// </summary>
public class NewPlayerReachTests : IDisposable
{
	/// <summary>
	/// These fields are not readonly because Start assigns them, and only the tests that call it do
	/// so.
	/// </summary>
	MetaServer mServer;
	GameObject mApp;

	void Start()
	{
		int port = FreePort();
		Environment.SetEnvironmentVariable("TANGO_META_URL", "ws://127.0.0.1:" + port + "/");
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", Path.Combine(Path.GetTempPath(), "tango-reach-" + Guid.NewGuid()));
		Environment.SetEnvironmentVariable("TANGO_GAME_CODES", "CRYSTAL=CrystalChest");
		mServer = new MetaServer(port);
		(mApp = new GameObject("App")).AddComponent<FApp>();
		Wait(() => FApp.InitComplete && FApp.HUD.PageWelcome.OnStage);
		FApp.HUD.PopPage(FApp.HUD.PageWelcome, false);
	}

	public void Dispose()
	{
		// MApp is null when the test never called Start, and in that case mServer was never
		// created either.
		if (mApp != null)
		{
			UnityEngine.Object.Destroy(mApp);
			EngineHost.Frame(1f / 60f);
			mServer.Dispose();
		}
		foreach (string name in new[] { "TANGO_META_URL", "TANGO_DATA_DIR", "TANGO_GAME_CODES" })
			Environment.SetEnvironmentVariable(name, null);
	}

	FPlayerMeta ServerMeta { get { return mServer.Store.Get(FApp.MetaConnection.GetAccountId()).PlayerMeta; } }



	[Fact]
	public void ANewPlayerSeesTheStarterOfferCountingDownAndTheFreeGoldVideoWhichIsUnavailable()
	{
		Start();
		Tap("PageBlade.ButtonMultiplayer.Button");
		Assert.Equal("Starter pack: 2 days left", Text("PageMultiplayer.OfferText"));
		Tap("PageBlade.ButtonStore.Button");
		Tap("PageStore.Tab.PageStore.GoldButton.Button");
		// The free-gold video answers with an OkDialog; the assert compares the title's raw text
		// key exactly as it is shown.
		Tap("GoldVideoReward.PageStoreItem.BuyButton");
		Wait(() => Futile.FindNode("OkDialog.Title") != null);
		Assert.Equal("IronSource.IronSourceUnavailable.Title", Text("OkDialog.Title"));
	}

	[Fact]
	public void DirectBuyWaitsForTheTeachingInkOfTheCraftingPanelThenCraftsOnTheWorkbenchWhichFinishNowCollects()
	{
		Start();
		Tap("PageBlade.ButtonCardCollection.Button");
		Tap("Wardens.Collider");
		Tap("DeckBuilderInventoryEntry.1.Collider");
		Tap("DirectBuyButton");
		// Before the teaching ink is collected, the direct-buy button is disabled, so buying is
		// blocked there.
		Assert.False(((FUIButton)Futile.FindNode("Button.PageDirectBuy.ButtonBuy")).Enabled);
		Tap("PageDirectBuy.TitleBar.CloseButton");

		Tap("PageBlade.ButtonMultiplayer.Button");
		Tap("PageMultiplayer.CraftingSimple.Item0.Collider");
		// Tapping the first simple crafting item collects the teaching resources, and the server
		// and the client must both show the new ink.
		Wait(() => ServerMeta.Ink == 50 && ServerMeta.Gems == 20 && FApp.PlayerMeta.Ink == 50);
		Assert.Equal("Crafting.StationFree", Text("Button.Crafting.StationFree.Label"));
		Tap("PageCrafting.TitleBar.CloseButton");

		Tap("PageBlade.ButtonCardCollection.Button");
		Tap("DeckBuilderInventoryEntry.1.Collider");
		Tap("DirectBuyButton");
		Tap("Button.PageDirectBuy.ButtonBuy");
		// The purchase starts a craft on one station and lowers ink from 50 to 30; the crafting
		// page opens on its own.
		Wait(() => ServerMeta.GetActiveCraftingStations().Count == 1 && ServerMeta.Ink == 30 && FApp.HUD.PageCrafting.OnStage);
		int footmen = ServerMeta.CardsOwned("Footman");
		TapStation("Crafting.StationCrafting");
		// The pattern allows from 9m 50s to 9m 59s left, which leaves room for the seconds spent
		// between the purchase and this check.
		Assert.Matches("^Finish this craft now\\? Time left: 9m 5[0-9]s$", Text("YesNoDialog.Body"));
		// Button0 confirms finishing now; gems fall from 20 to 15 and one Footman is added.
		Tap("YesNoDialog.Button0");
		Wait(() => ServerMeta.CardsOwned("Footman") == footmen + 1 && ServerMeta.GetActiveCraftingStations().Count == 0 && FApp.HUD.PageQuickRewards.OnStage);
		// A null Reward2 shows that the quick-rewards page lists exactly one reward.
		Assert.Equal((15, "+1 Footman", null), (ServerMeta.Gems, Text("PageQuickRewards.Reward1"), Futile.FindNode("PageQuickRewards.Reward2")));
	}

	/// <summary>Touches the crafting page's station button whose text has that key.</summary>
	static void TapStation(string key)
	{
		// This is a Func rather than a stored node, so each call searches the crafting page again
		// and finds buttons built after the tap.
		Func<FNode> station = () => Descendants(FApp.HUD.PageCrafting).FirstOrDefault(n => n is FUIButton && n.Name.StartsWith("Button." + key));
		Wait(() => station() != null);
		Assert.NotNull(Futile.TouchManager.Tap(station().ScreenCenter));
		Frames(20);
	}

	/// <summary>
	/// Yields the node itself and then every descendant, depth first in child order.
	/// </summary>
	static System.Collections.Generic.IEnumerable<FNode> Descendants(FNode node) { return new[] { node }.Concat(node.Children.SelectMany(Descendants)); }

	[Fact]
	public void AVanityCrystalFromAGameCodesChestIsUnlockedAndSetOnThePersonaPanel()
	{
		Start();
		Redeem("CRYSTAL");
		Tap("PageBlade.ButtonMultiplayer.Button");
		Tap("PageMultiplayer.OpenPackButton");
		// The unlock is awaited on both the server and the client before the persona panel is
		// used, so the DarkElf button can be offered.
		Wait(() => ServerMeta.UnlockedVanityCrystals.Contains(2) && FApp.PlayerMeta.UnlockedVanityCrystals.Contains(2));
		Wait(() => FApp.HUD.PageRewards.OnStage && ((FUIButton)Futile.FindNode("Button.PageRewards.ButtonContinue")).Enabled);
		Tap("Button.PageRewards.ButtonContinue");
		Tap("PageBlade.ButtonOptions");
		Tap("Button_Persona.ChangeVanityCrystal");
		Tap("Button.VanityCrystal.DarkElf");
		Wait(() => ServerMeta.CurrentVanityCrystalDBID == 2);
	}

	[Fact]
	public void ACardsUnitStatsShowInTheCollectionAndTheLevelStarsDialogShowsTheLevelAndXp()
	{
		Start();
		Tap("PageBlade.ResourceNode.ButtonPlayerLevel");
		// A new profile starts at level 1 with 0 of 100 XP.
		Assert.Equal(("Level 1", "XP: 0/100 to level 2"), (Text("OkDialog.Title"), Text("OkDialog.Body")));
		Tap("OkDialog.Button0");
		Tap("PageBlade.ButtonCardCollection.Button");
		Tap("Wardens.Collider");
		Tap("DeckBuilderInventoryEntry.1.Collider");
		Tap("PageCollection.SelectedHint");
		// The labels must appear in this order, with hit points first and damage second.
		Assert.Equal(new[] { "Hit points: 5", "Damage: 2" }, Futile.FindNode("PageCollection.UnitStateStack").Children.OfType<FLabel>().Select(l => l.Text));
	}

	[Fact]
	public void AFriendOpeningALegendaryCardShowsTheRareCardToast()
	{
		// SocialApp brings up its own servers with Ann's app; Bob connects to the same server port
		// as a second player.
		using (SocialApp app = new SocialApp("Ann"))
		using (SecondPlayer bob = new SecondPlayer(app.Server.Port, "Bob"))
		{
			FriendsTests.Befriend(app, bob);
			// The code is valid from a day ago until a day from now, so it can be redeemed while
			// the test runs.
			app.Server.PlatformManager.AddGameCode("LEGEND", new GameCodeCampaign { CampaignID = 1, PackDBID = FMetaProtoPackManager.GetProtoPack("LegendChest").DBID }, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(1), 0);
			bob.Run(new FMetaCommandRedeemGameCode("LEGEND"));
			// Single fails unless the code gave Bob exactly one pack; its DBID and Seed are then
			// passed to open it.
			FPlayerPack pack = app.Server.Store.Get(bob.AccountId).PlayerMeta.Packs.Single();
			bob.Run(new FMetaCommandOpenPack(pack.DBID, pack.Seed));
			// The toast shows up in Ann's app, so the legendary card Bob opened reached his
			// friend.
			SocialApp.Until(() => SocialApp.Texts("PageToast.Text").Contains("Bob earned ElfQueen!"));
		}
	}
}
