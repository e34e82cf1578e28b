/*
 * Each test starts a meta server on a free port and an FApp, then drives the store by tapping
 * named nodes on the stage. It checks results on both sides: on the server's own profile through
 * ServerMeta and Bought, and on the client through FApp.PlayerMeta and the labels on screen. Grant
 * sets a known starting balance, and then OpenStore or a tab tap reaches the page under test.
 * Waits poll until the server round trips settle. Fixed frame runs are used where a test must show
 * that nothing changed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using TangoMeta;
using TangoServers;
using UnityEngine;
using Xunit;
using static TestHost;

/// <summary>
/// The store jobs from the hub, on a started FApp against the stand-in meta server. The welcome page
/// (and the first mission it launches) is taken off; currency and features come through the server's debug
/// grants, which the server allows in these tests.
/// </summary>
public class StoreTests : IDisposable
{
	/// <summary>
	/// Shared by every test in the instance through ServerMeta and Bought, and disposed only after
	/// the app is gone.
	/// </summary>
	readonly MetaServer mServer;
	readonly GameObject mApp;

	public StoreTests()
	{
		// The variables are set before the server and app are created, and the data folder gets a
		// new GUID each time, so tests do not share saved profiles.
		int port = FreePort();
		Environment.SetEnvironmentVariable("TANGO_META_URL", "ws://127.0.0.1:" + port + "/");
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", Path.Combine(Path.GetTempPath(), "tango-store-" + Guid.NewGuid()));
		mServer = new MetaServer(port) { AllowRestrictedMetaCommands = true };
		(mApp = new GameObject("App")).AddComponent<FApp>();
		// Taps are only valid once the welcome page has been popped and the solo page has stopped
		// transitioning, because a tap during a transition could land on the wrong node.
		Wait(() => FApp.InitComplete && FApp.HUD.PageWelcome.OnStage);
		FApp.HUD.PopPage(FApp.HUD.PageWelcome, false);
		Wait(() => !FApp.HUD.PageSolo.IsTransitioning);
	}

	public void Dispose()
	{
		// This availability flag is static, so it is reset here to keep one test's setting out of
		// the next.
		IronSource.SetRewardedVideoAvailable(false);
		// Destroy takes effect at the end of a frame, so one frame runs before the server goes
		// away. StartTests shows that FApp.Instance is null after that frame.
		UnityEngine.Object.Destroy(mApp);
		EngineHost.Frame(1f / 60f);
		mServer.Dispose();
		Environment.SetEnvironmentVariable("TANGO_META_URL", null);
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", null);
	}

	/// <summary>
	/// Reads the server's copy of the profile by the client's account id, so assertions see what
	/// the server holds rather than the client's view.
	/// </summary>
	FPlayerMeta ServerMeta { get { return mServer.Store.Get(FApp.MetaConnection.GetAccountId()).PlayerMeta; } }

	/// <summary>
	/// Each step runs one 1/60 s frame and sleeps 5 ms, so Frames(20) gives about 100 ms of wall
	/// time for socket replies to arrive between frames.
	/// </summary>
	static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			EngineHost.Frame(1f / 60f);
			Thread.Sleep(5);
		}
	}

	/// <summary>Touches the named node at its centre, where the host would, and lets the frames after it run.</summary>
	static void Tap(string name)
	{
		FNode node = Futile.FindNode(name);
		Assert.NotNull(node);
		// A null result from Tap is treated as a missed touch, which fails the test at the tap
		// rather than later.
		Assert.NotNull(Futile.TouchManager.Tap(node.ScreenCenter));
		Frames(20);
	}

	/// <summary>
	/// Only a whole quoted string matches, so "Store.StarterPack01.Title1" does not count as
	/// "Store.StarterPack01.Title".
	/// </summary>
	static bool Shown(string text) { return Futile.DescribeStage().Contains("\"" + text + "\""); }

	static string Label(string name) { return ((FLabel)Futile.FindNode(name)).Text; }

	/// <summary>Every feature, and the gold and gems, through the server's debug grants.</summary>
	void Grant(int gold, int gems)
	{
		FApp.MetaManager.CallGrantLevelUnlocks();
		if (gold > 0)
			FApp.MetaManager.CallGrantGold(gold);
		if (gems > 0)
			FApp.MetaManager.CallGrantGems(gems);
		// The wait needs exact equality on both ends, so it assumes the profile started at zero.
		// With Grant(0, 0) nothing is sent, and the wait passes only because both balances are
		// already zero.
		Wait(() => ServerMeta.Gold == gold && ServerMeta.Gems == gems && FApp.PlayerMeta.Gold == gold && FApp.PlayerMeta.Gems == gems);
	}

	static void OpenStore()
	{
		Tap("PageBlade.ButtonStore");
		Wait(() => FApp.HUD.PageStore.OnStage && !FApp.HUD.PageStore.IsTransitioning);
	}

	/// <summary>How many of the pack the player has bought, in the server's statistics.</summary>
	ulong Bought(string pack)
	{
		ulong count;
		// TryGetValue leaves count at 0 when the pack has never been bought, so a missing entry
		// reads as zero.
		mServer.Store.Get(FApp.MetaConnection.GetAccountId()).PlayerStats.CardPacksBought.TryGetValue(pack, out count);
		return count;
	}

	/// <summary>Continues from the rewards page once its count-up lets the player.</summary>
	static void Continue()
	{
		// The continue button stays disabled while the rewards count up, so tapping it earlier
		// would miss.
		Wait(() => FApp.HUD.PageRewards.OnStage && ((FUIButton)Futile.FindNode("Button.PageRewards.ButtonContinue")).Enabled);
		Tap("Button.PageRewards.ButtonContinue");
		Wait(() => !FApp.HUD.PageRewards.OnStage);
	}

	static string[] Listed()
	{
		// Names come back in display order, which the tests compare as exact arrays.
		return Futile.FindNode("ChestsList.ScrollNode").Children.Select(c => c.Name).ToArray();
	}

	[Fact]
	public void TheStoreTabsListTheCataloguePacksOfTheirCategory()
	{
		Grant(0, 0);
		OpenStore();
		Assert.Equal(new[] { "BasicChestPurchase01", "VeteranChest", "GemChest", "StarterPack01" }, Listed());
		Assert.Equal("100 <image name='IconGold.32.png'/>", Label("BasicChestPurchase01.PageStoreItem.BuyButton.Label"));
		Tap("PageStore.Tab.PageStore.GemsButton.Button");
		Assert.Equal(new[] { "GemsBundle", "GemPass" }, Listed());
		Assert.Equal("$4.99", Label("GemsBundle.PageStoreItem.BuyButton.Label"));
		Tap("PageStore.Tab.PageStore.GoldButton.Button");
		Assert.Equal(new[] { "GoldPile", "GoldVideoReward" }, Listed());
		Tap("PageStore.Tab.PageStore.SoloButton.Button");
		Assert.Equal(new[] { "CouncilRescueCampaignPack" }, Listed());
		Assert.True(FApp.HUD.PageStore.IsInCampaigns);
	}

	[Fact]
	public void APackBoughtForGoldOrGemsCostsItsPriceOnTheServerAndIsOwned()
	{
		Grant(1000, 400);
		OpenStore();
		Tap("BasicChestPurchase01.PageStoreItem.BuyButton");
		Wait(() => Bought("BasicChestPurchase01") == 1 && FApp.HUD.PageRewards.OnStage);
		// Adds up every "Gold xN" entry on the rewards page. For example, "Gold x20" and "Gold x5"
		// give 25, and the server should then hold 1000 − 100 + 25 = 925.
		int lootGold = Regex.Matches(Futile.DescribeStage(), "\"Gold x(\\d+)").Sum(m => int.Parse(m.Groups[1].Value));
		Continue();
		Wait(() => ServerMeta.Gold == 900 + lootGold);
		Assert.Equal(ServerMeta.Gold.ToString(), Label("PageBlade.ResourceNode.GoldLabel"));
		// A second purchase is only started once the page no longer has an item in use.
		Wait(() => !FApp.HUD.PageStore.ItemInUse);
		Tap("GemChest.PageStoreItem.BuyButton");
		Tap("StoreItemInfoDialog.Button1");
		// With 400 gems and the 50-gem price seen in TangoMetaTests, the dialog's Button1 buys 400
		// / 50 = 8 chests and leaves 0 gems.
		Wait(() => Bought("GemChest") == 8 && FApp.PlayerMeta.GetNumberPackPurchases("GemChest") == 8);
		Assert.Equal(0, ServerMeta.Gems);
		Assert.Equal("0", Label("PageBlade.ResourceNode.GemLabel"));
	}

	[Fact]
	public void WithTooLittleGoldThePageSaysSoSendsNothingAndOffersTheGoldTab()
	{
		Grant(50, 0);
		OpenStore();
		// The batch id is recorded so the test can prove that no command batch reached the server
		// after the refused tap.
		int lastBatch = mServer.Store.Get(FApp.MetaConnection.GetAccountId()).LastBatchId;
		Tap("BasicChestPurchase01.PageStoreItem.BuyButton");
		Assert.True(Shown("Store.NotEnoughGold.Title"));
		Frames(30);
		Assert.Equal(lastBatch, mServer.Store.Get(FApp.MetaConnection.GetAccountId()).LastBatchId);
		Assert.Equal(50, ServerMeta.Gold);
		Tap("YesNoDialog.Button0");
		Wait(() => FApp.HUD.PageStore.IsInGold);
		Assert.Contains("GoldPile", Listed());
	}

	[Fact]
	public void ARealMoneyPackGoesToTheBillingStandInWhichAnswersUnpaidSoNothingIsGranted()
	{
		Grant(0, 0);
		OpenStore();
		Tap("PageStore.Tab.PageStore.GemsButton.Button");
		Tap("GemsBundle.PageStoreItem.BuyButton");
		Assert.True(Shown("Store.PurchaseFailure.Title"));
		// The in-progress flag is already false here, which shows the failed purchase flow ended
		// straight away.
		Assert.False(FIAPManager.IAPInProgress);
		Frames(30);
		Assert.Equal(0, ServerMeta.Gems);
		Assert.Equal(0UL, Bought("GemsBundle"));
	}

	[Fact]
	public void TheFreeGoldVideoAsksTheAdStandInAndShowsTheUnavailableDialog()
	{
		Grant(0, 0);
		OpenStore();
		Tap("PageStore.Tab.PageStore.GoldButton.Button");
		Tap("GoldVideoReward.PageStoreItem.BuyButton");
		Assert.True(Shown("IronSource.IronSourceUnavailable.Title"));
		Frames(30);
		Assert.False(FApp.HUD.PageIronSourceVideoBackground.OnStage);
		// No reward video is left waiting to be claimed, so the unavailable path granted nothing.
		Assert.Null(FApp.PlayerData.GetNextRewardVideoToClaim());
	}

	[Fact]
	public void TheGemPassTileClaimsTheDaysGemsOnce()
	{
		Grant(0, 0);
		FApp.MetaManager.CallAddGemPass();
		Wait(() => FApp.PlayerMeta.HasGemPass());
		OpenStore();
		Tap("PageStore.Tab.PageStore.GemsButton.Button");
		Assert.StartsWith("Claim now: ", Label("GemPass.PageStoreItem.BuyButton.Label"));
		Tap("GemPass.PageStoreItem.BuyButton");
		Wait(() => ServerMeta.Gems > 0);
		int gems = ServerMeta.Gems;
		Continue();
		Assert.StartsWith("Next claim in ", Label("GemPass.PageStoreItem.BuyButton.Label"));
		// The second tap falls inside the cooldown, so the server's gem count must stay where the
		// first claim left it.
		Tap("GemPass.PageStoreItem.BuyButton");
		Frames(30);
		Assert.Equal(gems, ServerMeta.Gems);
	}

	[Fact]
	public void TheStarterPackOfferCountsDownOnItsTileAndSellsThroughItsMarketingDialog()
	{
		Grant(0, 100);
		// Entering multiplayer is what sets the starter pack expiry on the server, and the tile's
		// countdown needs that value.
		Tap("PageBlade.ButtonMultiplayer");
		Wait(() => ServerMeta.StarterPackExpiration != DateTime.MinValue);
		OpenStore();
		Assert.Equal(FLoc.Format("Countdown.DaysLeft", 2), Label("StarterPack01.PageStoreItem.DisabledLabel"));
		Tap("StarterPack01.PageStoreItem.BuyButton");
		Assert.True(Shown("Store.StarterPack01.Title1"));
		Tap("StoreMarketingDialog.StarterPack01.Button");
		Wait(() => Bought("StarterPack01") == 1);
		// The gem balance drops from the granted 100 to 70.
		Assert.Equal(70, ServerMeta.Gems);
	}

	[Fact]
	public void APacksInfoDialogShowsItsDescriptionAndBuysFromItsButton()
	{
		Grant(1000, 0);
		OpenStore();
		// Tapping the collider opens the info dialog instead of buying, and the dialog's Button0
		// then makes the purchase.
		Tap("BasicChestPurchase01.PageStoreItem.Collider");
		Assert.True(Shown("Store.Description.BasicChestPurchase01"));
		Tap("StoreItemInfoDialog.Button0");
		Wait(() => Bought("BasicChestPurchase01") == 1);
		Assert.Equal(900, ServerMeta.Gold);
	}

	[Fact]
	public void TheStoreTutorialFocusesTheBasicChestAndRefusesEveryOtherPack()
	{
		Grant(2000, 100);
		FApp.HUD.PageBlade.StartFlow("storeannounce");
		Frames(30);
		Tap("PageBlade.ButtonStore");
		Wait(() => FApp.HUD.PageStore.IsTeaching);
		Assert.Equal("BasicChestPurchase01", FApp.HUD.PageStore.FocusItem);
		FPageStoreItem gemChest = FApp.HUD.PageStore.GetItem("GemChest");
		Assert.False(gemChest.BuyButton.Enabled);
		// The button is disabled, so a tap would not reach the handler. The simulated click forces
		// the refusal path that shows the wrong-item dialog.
		gemChest.SimulateClickBuyButton();
		Frames(20);
		Assert.True(Shown("Store.WrongItem.Title"));
		Tap("OkDialog.Button0");
		Tap("BasicChestPurchase01.PageStoreItem.BuyButton");
		Wait(() => Bought("BasicChestPurchase01") == 1);
		Assert.Equal(0UL, Bought("GemChest"));
		// 2000 granted gold minus one 100-gold basic chest leaves 1900.
		Assert.Equal(1900, ServerMeta.Gold);
	}

	[Fact]
	public void DirectBuyFromTheCollectionSaysWhenMaterialsAreShortAndCraftsTheCardWithEnough()
	{
		Grant(0, 0);
		Tap("PageBlade.ButtonCardCollection");
		Tap("Wardens.Collider");
		Tap("DeckBuilderInventoryEntry.1.Collider");
		Assert.Equal("Footman.VisibleName", Label("PageCollection.SelectedCard.Name"));
		Tap("DirectBuyButton");
		FPageDirectBuy page = FApp.HUD.Pages.OfType<FPageDirectBuy>().Single();
		Assert.False(((FUIButton)Futile.FindNode("Button.PageDirectBuy.ButtonBuy")).Enabled);
		// The buy button is disabled while materials are short, so the private handler is invoked
		// by reflection with null for both of its arguments.
		typeof(FPageDirectBuy).GetMethod("HandleBuyButton", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { null, null });
		Frames(20);
		Assert.True(Shown("CraftingStation.NotEnoughMaterials.Title"));
		Tap("OkDialog.Button0");

		FApp.MetaManager.CallGrantInk(20);
		FApp.MetaManager.CallGrantCraftingStation("Forge");
		// Both the client's ink and its station list must reflect the grants before retrying, or
		// the buy page would still see short materials.
		Wait(() => FApp.PlayerMeta.Ink == 20 && FApp.PlayerMeta.OwnedCraftingStations.Count == 1);
		Tap("DirectBuyButton");
		Tap("Button.PageDirectBuy.ButtonBuy");
		Wait(() => ServerMeta.GetActiveCraftingStations().Count == 1 && FApp.HUD.PageCrafting.OnStage);
		// Starting the craft used all 20 granted ink.
		Assert.Equal(0, ServerMeta.Ink);
	}

	[Fact]
	public void TheResourceBarsGoldAndGemsButtonsOpenTheStoreOnThatTab()
	{
		Grant(0, 0);
		// Each resource-bar button opens the store directly on its own tab, even while the store
		// is already open.
		Tap("PageBlade.ResourceNode.ButtonGold");
		Wait(() => FApp.HUD.PageStore.OnStage && FApp.HUD.PageStore.IsInGold);
		Assert.Contains("GoldPile", Listed());
		Tap("PageBlade.ResourceNode.ButtonGems");
		Wait(() => FApp.HUD.PageStore.IsInGems);
		Assert.Contains("GemsBundle", Listed());
	}
}
