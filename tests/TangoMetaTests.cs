/*
 * Builds a profile, wraps it in a manager with fresh statistics and a session, and runs each
 * command the way Run does: the manager is set, then Execute is called. Assertions read the
 * profile, the manager's statistics, and the result's validity or its delta. The two-sided tests
 * build a server profile and a client profile from the same starting state. They then apply the
 * result to the client, or run the same command on it, to show that both ends agree. Game codes
 * and payments go through an FServerPlatformManager, which can be shared so that several accounts
 * see one store of codes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using TangoMeta;
using TangoSim;
using Xunit;

/// <summary>The meta commands run through their own Execute against a profile built from the shipped catalogue.</summary>
public class TangoMetaTests
{
	public TangoMetaTests() { Assert.True(FMeta.Load()); }

	/// <summary>
	/// Each call makes new statistics and a season-1 session for the account id. A platform passed
	/// in is reused, which lets different account ids share game-code limits.
	/// </summary>
	internal static FMetaManager Manager(FPlayerMeta playerMeta, FServerPlatformManager platform = null, ulong accountID = 7)
	{
		return new FMetaManager(playerMeta, new FPlayerStats(), FTangoSession.CreateForAccountSUID(accountID, 1), platform ?? new FServerPlatformManager());
	}

	internal static FMetaCommandResult Run(FMetaCommand command, FMetaManager metaManager)
	{
		// A command must have its manager set before Execute, because it runs against that
		// manager.
		command.SetMetaManager(metaManager);
		return command.Execute();
	}

	static FPlayerMeta Profile(int gold = 0, int gems = 0, int ink = 0)
	{
		FPlayerMeta playerMeta = new FPlayerMeta { UserName = "Tester" };
		// The balances are raised with the Earn methods, so a profile starts at exactly the given
		// gold, gems and ink.
		playerMeta.EarnGold(gold);
		playerMeta.EarnGems(gems);
		playerMeta.EarnInk(ink);
		return playerMeta;
	}

	[Fact]
	public void GrantGoldGemsAndInkAddToTheBalances()
	{
		FPlayerMeta playerMeta = Profile();
		FMetaManager metaManager = Manager(playerMeta);
		Assert.True(Run(new FMetaCommandGrantGold(50), metaManager).WasSuccessful());
		Assert.True(Run(new FMetaCommandGrantGems(20), metaManager).WasSuccessful());
		Assert.True(Run(new FMetaCommandGrantInk(5), metaManager).WasSuccessful());
		Assert.Equal(new[] { 50, 20, 5 }, new[] { playerMeta.Gold, playerMeta.Gems, playerMeta.Ink });
	}

	[Fact]
	public void GrantPlayerXpRaisesLevelsAndStopsAtTheTop()
	{
		FPlayerMeta playerMeta = Profile();
		int hooked = 0;
		// OnLevel2 is a static hook, so it is set to null straight after the command, keeping
		// other tests from calling this counter.
		FPlayerMeta.OnLevel2 = () => hooked++;
		Run(new FMetaCommandGrantPlayerXp(150), Manager(playerMeta));
		FPlayerMeta.OnLevel2 = null;
		// 150 XP lifts the profile to level 2, with 50 XP still needed for the next level, and the
		// hook fires once.
		Assert.Equal(2, playerMeta.PlayerLevel);
		Assert.Equal(50, playerMeta.NextLevelXp);
		Assert.Equal(1, hooked);
		Run(new FMetaCommandGrantPlayerXp(100000), Manager(playerMeta));
		Assert.Equal(4, playerMeta.PlayerLevel);
		// A large grant stops at level 4, and next-level XP drops to 0 at the top.
		Assert.Equal(0, playerMeta.NextLevelXp);
	}

	[Fact]
	public void GrantPackAddsTheNamedPackAndRefusesAnUnknownOne()
	{
		FPlayerMeta playerMeta = Profile();
		Assert.True(Run(new FMetaCommandGrantPack("GemChest", 9), Manager(playerMeta)).WasSuccessful());
		Assert.Equal(FMetaCommandValidity.InvalidPack, Run(new FMetaCommandGrantPack("NoSuchPack", 9), Manager(playerMeta)).Validity);
		Assert.Equal(9, playerMeta.GetPack(2, 9).Seed);
		// The refused pack adds nothing, so the profile holds only the one granted pack, with seed
		// 9.
		Assert.Single(playerMeta.Packs);
	}

	[Fact]
	public void ResetCurrencyBringsEveryBalanceToZero()
	{
		FPlayerMeta playerMeta = Profile(30, 40, 50);
		Assert.True(Run(new FMetaCommandResetCurrency(), Manager(playerMeta)).WasSuccessful());
		Assert.Equal(new[] { 0, 0, 0 }, new[] { playerMeta.Gold, playerMeta.Gems, playerMeta.Ink });
	}

	[Fact]
	public void ChangeRankedScoreSetsOrAddsAndANewSeasonResetsTheScore()
	{
		FPlayerMeta playerMeta = Profile();
		Run(new FMetaCommandChangeRankedScore(true, 1200), Manager(playerMeta));
		Assert.Equal(1200, playerMeta.RankedScore);
		Run(new FMetaCommandChangeRankedScore(false, 300), Manager(playerMeta));
		// The first command sets the score to 1200 and the second adds 300, giving 1500.
		Assert.Equal(1500, playerMeta.RankedScore);
		playerMeta.ApplyChange(new FMetaChangeRankedScore { Verb = MetaChangeVerb.Decrement, SeasonID = 5, Quantity = 40 });
		// A Decrement of 40 tagged with season 5 gives 1250 rather than 1500 − 40 = 1460, and
		// records season 5 on the profile.
		Assert.Equal(1250, playerMeta.RankedScore);
		Assert.Equal(5u, playerMeta.RankedSeasonID);
		Run(new FMetaCommandChangeRankedScore(false, -5000), Manager(playerMeta));
		// Subtracting 5000 from 1250 stops at 0 rather than going negative.
		Assert.Equal(0, playerMeta.RankedScore);
	}

	[Fact]
	public void LastLevelUpCelebrationIsRecorded()
	{
		FPlayerMeta playerMeta = Profile();
		Run(new FMetaCommandLastLevelUpCelebration { LastLevelUpCelebration = 3 }, Manager(playerMeta));
		Assert.Equal(3, playerMeta.LastLevelUpCelebration);
	}

	[Fact]
	public void BuyPackWithGoldSpendsAndItsDeltaBringsTheClientAlong()
	{
		FPlayerMeta server = Profile(gold: 250), client = Profile(gold: 250);
		FMetaManager metaManager = Manager(server);
		FMetaCommandResult result = Run(new FMetaCommandBuyPack("BasicChestPurchase01", 2), metaManager);
		Assert.True(result.WasSuccessful(), result.Detail);
		// Two basic chests at 100 gold each take 250 down to 50.
		Assert.Equal(50, server.Gold);
		Assert.Equal(2UL, metaManager.GetStatsManager().PlayerStatsReadable.CardPacksBought["BasicChestPurchase01"]);
		Assert.NotEqual(DateTime.MinValue, metaManager.GetStatsManager().PlayerStatsReadable.FirstSoftCurrencySpendOnLocalTime);
		// The delta is written to bytes and read back before the client applies it, so the client
		// works only from what would cross the wire.
		FMetaCommandDelta delta = FBinReader.Deserialize<FMetaCommandDelta>(FBinWriter.SerializeToBytes(result.PlayerDelta));
		client.ApplyDelta(delta, null);
		Assert.Equal(50, client.Gold);
		// Both profiles end with packs of the same seeds, so opening them later would roll the
		// same loot on each end.
		Assert.Equal(server.Packs.Select(p => p.Seed), client.Packs.Select(p => p.Seed));
	}

	[Fact]
	public void BuyPackWithGemsSpendsGems()
	{
		FPlayerMeta playerMeta = Profile(gems: 60);
		Assert.True(Run(new FMetaCommandBuyPack("GemChest", 1), Manager(playerMeta)).WasSuccessful());
		// One GemChest takes 60 gems down to 10, so it costs 50.
		Assert.Equal(10, playerMeta.Gems);
		Assert.Equal("GemChest", playerMeta.Packs[0].Name);
	}

	[Fact]
	public void BuyPackIsRefusedWhenShortUnavailableOrOverflowingAndHonoursASalePrice()
	{
		FPlayerMeta playerMeta = Profile(gold: 90);
		FMetaManager metaManager = Manager(playerMeta);
		Assert.Equal(FMetaCommandValidity.InsufficientResources, Run(new FMetaCommandBuyPack("BasicChestPurchase01", 1), metaManager).Validity);
		// A quantity of int.MaxValue is refused as short of resources, just like the single chest
		// that 90 gold cannot cover.
		Assert.Equal(FMetaCommandValidity.InsufficientResources, Run(new FMetaCommandBuyPack("BasicChestPurchase01", int.MaxValue), metaManager).Validity);
		Assert.Equal(FMetaCommandValidity.InvalidPack, Run(new FMetaCommandBuyPack("PromoChest", 1), metaManager).Validity);
		Assert.Equal(90, playerMeta.Gold);
		// None of the three refusals charged gold or added a pack.
		Assert.Empty(playerMeta.Packs);
		playerMeta.ServerTunedVariables["SalePrice.BasicChestPurchase01"] = new FServerTunedVariable("SalePrice.BasicChestPurchase01", 60);
		Assert.True(Run(new FMetaCommandBuyPack("BasicChestPurchase01", 1), metaManager).WasSuccessful());
		// The sale price of 60 replaces the usual 100, so 90 − 60 leaves 30.
		Assert.Equal(30, playerMeta.Gold);
		playerMeta.ExperimentVariants["StoreItemAvailable.BasicChestPurchase01"] = new FExperimentVariant("StoreItemAvailable.BasicChestPurchase01", "Hidden", 1, "0");
		// The "Hidden" variant for this item makes the same pack unavailable, even though there is
		// enough gold.
		Assert.Equal(FMetaCommandValidity.InvalidPack, Run(new FMetaCommandBuyPack("BasicChestPurchase01", 1), metaManager).Validity);
	}

	[Fact]
	public void OpenPackAddsItsLootRemovesThePackAndRollsTheSameOnBothEnds()
	{
		FPlayerMeta server = Profile(), client = Profile();
		server.AddPack("BasicChestPurchase01", 42);
		// Both ends start with the same pack seed, which makes the loot rolls identical.
		client.AddPack("BasicChestPurchase01", 42);
		FMetaManager metaManager = Manager(server);
		FMetaCommandOpenPackResult result = (FMetaCommandOpenPackResult)Run(new FMetaCommandOpenPack(1, 42), metaManager);
		Run(new FMetaCommandOpenPack(1, 42), Manager(client));
		Assert.Equal(3, result.LootResults.Count);
		Assert.Equal(result.LootResults.OfType<FMetaChangeCard>().Sum(c => c.Quantity), server.Cards.Values.Sum());
		// The profile started with no gold, so all of its gold comes from the loot.
		Assert.Equal(result.LootResults.OfType<FMetaChangeResource>().Sum(c => c.Quantity), server.Gold);
		Assert.Equal(server.Cards, client.Cards);
		Assert.Empty(server.Packs);
		// Opening this chest also marks the store tutorial's buy-chest step complete.
		Assert.True(server.IsFlowProgressComplete(FlowProgress.StoreFTUEBuyChest));
		Assert.Equal(1UL, metaManager.GetStatsManager().PlayerStatsReadable.CardPacksOpened["BasicChestPurchase01"]);
		FMetaCommandOpenPackResult copy = FBinReader.Deserialize<FMetaCommandOpenPackResult>(FBinWriter.SerializeToBytes(result));
		// The loot list survives a binary round trip entry by entry, checked by loot string and
		// quantity.
		Assert.Equal(result.LootResults.Select(c => c.GetLootString() + c.Quantity), copy.LootResults.Select(c => c.GetLootString() + c.Quantity));
		// The pack was used up by the first open, so opening it again is refused.
		Assert.Equal(FMetaCommandValidity.InvalidPack, Run(new FMetaCommandOpenPack(1, 42), metaManager).Validity);
	}

	[Fact]
	public void OpeningASpecialPackGrantsItsXp()
	{
		FPlayerMeta playerMeta = Profile();
		playerMeta.AddPack("GemChest", 3);
		Assert.True(Run(new FMetaCommandOpenPack(2, 3), Manager(playerMeta)).WasSuccessful());
		// Opening this chest grants XP, leaving 50 still needed for the next level.
		Assert.Equal(50, playerMeta.NextLevelXp);
	}

	[Fact]
	public void RewardCardCollectGrantsACopyOnlyWhenTheLevelIsComplete()
	{
		FPlayerMeta playerMeta = Profile();
		FMetaManager metaManager = Manager(playerMeta);
		// The reward is refused until the pack-opening statistic is high enough.
		Assert.Equal(FMetaCommandValidity.InvalidCard, Run(new FMetaCommandRewardCardCollect(104), metaManager).Validity);
		metaManager.GetStatsManager().Increment("CardPacksOpened", "GemChest", 2);
		FMetaCommandRewardCardCollectResult result = (FMetaCommandRewardCardCollectResult)Run(new FMetaCommandRewardCardCollect(104), metaManager);
		Assert.Equal("WardenChampion", result.LootResults.Single().GetLootString());
		Assert.Equal(1, playerMeta.Cards["WardenChampion"]);
		// The card is granted only once. Asking again, or asking for 101, is refused.
		Assert.Equal(FMetaCommandValidity.InvalidCard, Run(new FMetaCommandRewardCardCollect(104), metaManager).Validity);
		Assert.Equal(FMetaCommandValidity.InvalidCard, Run(new FMetaCommandRewardCardCollect(101), metaManager).Validity);
	}

	[Fact]
	public void CraftingStartSpendsTheRecipeAndOccupiesTheStation()
	{
		FPlayerMeta playerMeta = Profile(ink: 10);
		playerMeta.AddSeal(1, -1, 3);
		playerMeta.AddCraftingStation(1, 1);
		string station = playerMeta.OwnedCraftingStations.Keys.Single();
		FMetaManager metaManager = Manager(playerMeta);
		FMetaCommandResult result = Run(new FMetaCommandCraftingStart(station, 1, -1, 0, 0), metaManager);
		Assert.True(result.WasSuccessful(), result.Detail);
		// The recipe uses all 10 ink and every copy of seal 1, so the seal entry is removed rather
		// than left at zero.
		Assert.Equal(0, playerMeta.Ink);
		Assert.False(playerMeta.Seals.ContainsKey(1));
		Assert.Equal(1, playerMeta.GetCraftingStation(station).RecipeDBID);
		Assert.NotEqual(DateTime.MinValue, metaManager.GetStatsManager().PlayerStatsReadable.FirstInkSpendOnLocalTime);
		// The station is now busy with recipe 1, so a second start on it is refused.
		Assert.Equal(FMetaCommandValidity.InvalidCraftingStation, Run(new FMetaCommandCraftingStart(station, 1, -1, 0, 0), metaManager).Validity);
	}

	[Fact]
	public void CraftingStartRefusesShortIngredientsAWrongCardAndAWrongStation()
	{
		FPlayerMeta playerMeta = Profile();
		playerMeta.AddCraftingStation(1, 1);
		string forge = playerMeta.OwnedCraftingStations.Keys.Single();
		FMetaManager metaManager = Manager(playerMeta);
		// The profile has no ink and no seal 1, so the recipe is short of ingredients.
		Assert.Equal(FMetaCommandValidity.InsufficientResources, Run(new FMetaCommandCraftingStart(forge, 1, -1, 0, 0), metaManager).Validity);
		playerMeta.AddSeal(2, -1, 2);
		Assert.Equal(FMetaCommandValidity.InvalidCraftData, Run(new FMetaCommandCraftingStart(forge, 2, -1, 101, 0), metaManager).Validity);
		playerMeta.AddEgg(1, 1);
		Assert.Equal(FMetaCommandValidity.InvalidCraftData, Run(new FMetaCommandCraftingStart(forge, -1, 1, 0, 0), metaManager).Validity);
		Assert.True(Run(new FMetaCommandCraftingStart(forge, 2, -1, 103, 0), metaManager).WasSuccessful());
		// The refused egg recipe did not use the egg, which is still there after the later
		// successful craft.
		Assert.Equal(1, playerMeta.Eggs[1]);
	}

	/// <summary>
	/// All four codes share one campaign. WELCOME is active, OLD has expired, and SOON has not
	/// started yet. The last argument, 0 on the others, is 1 for ONCE, which the tests show allows
	/// only one redemption in total.
	/// </summary>
	static FServerPlatformManager Platform(out GameCodeCampaign campaign)
	{
		FServerPlatformManager platform = new FServerPlatformManager();
		campaign = new GameCodeCampaign { CampaignID = 11, PackDBID = 4, Name = "Welcome" };
		DateTime now = DateTime.UtcNow;
		platform.AddGameCode("WELCOME", campaign, now.AddDays(-1), now.AddDays(1), 0);
		platform.AddGameCode("OLD", campaign, now.AddDays(-9), now.AddDays(-1), 0);
		platform.AddGameCode("SOON", campaign, now.AddDays(1), now.AddDays(9), 0);
		platform.AddGameCode("ONCE", campaign, now.AddDays(-1), now.AddDays(1), 1);
		return platform;
	}

	[Fact]
	public void RedeemGameCodeGrantsTheCampaignPackOnce()
	{
		GameCodeCampaign campaign;
		FServerPlatformManager platform = Platform(out campaign);
		FPlayerMeta playerMeta = Profile();
		FMetaCommandResult result = Run(new FMetaCommandRedeemGameCode("WELCOME"), Manager(playerMeta, platform));
		Assert.True(result.WasSuccessful(), result.Detail);
		Assert.Equal("PromoChest", playerMeta.Packs.Single().Name);
		// The same profile cannot redeem the same code twice.
		Assert.Equal(FMetaCommandValidity.GameCodeAlreadyRedeemed, Run(new FMetaCommandRedeemGameCode("WELCOME"), Manager(playerMeta, platform)).Validity);
	}

	[Fact]
	public void RedeemGameCodeRefusesUnknownOverNotStartedAndUsedUpCodes()
	{
		GameCodeCampaign campaign;
		FServerPlatformManager platform = Platform(out campaign);
		Assert.Equal(FMetaCommandValidity.GameCodeInvalid, Run(new FMetaCommandRedeemGameCode("NOPE"), Manager(Profile(), platform)).Validity);
		Assert.Equal(FMetaCommandValidity.GameCodeExpired, Run(new FMetaCommandRedeemGameCode("OLD"), Manager(Profile(), platform)).Validity);
		Assert.Equal(FMetaCommandValidity.GameCodeInactive, Run(new FMetaCommandRedeemGameCode("SOON"), Manager(Profile(), platform)).Validity);
		Assert.True(Run(new FMetaCommandRedeemGameCode("ONCE"), Manager(Profile(), platform, 1)).WasSuccessful());
		// A different account is refused, so the limit on ONCE counts across accounts, not per
		// account.
		Assert.Equal(FMetaCommandValidity.GameCodeLimitReached, Run(new FMetaCommandRedeemGameCode("ONCE"), Manager(Profile(), platform, 2)).Validity);
		FMetaManager buyer = Manager(Profile(), platform, 3);
		buyer.GetStatsManager().Increment("CardPacksBought", "PromoChest", 1);
		// An account that has already bought the campaign's pack is refused, even though the code
		// is active.
		Assert.Equal(FMetaCommandValidity.GameCodePackLimitReached, Run(new FMetaCommandRedeemGameCode("WELCOME"), buyer).Validity);
	}

	[Fact]
	public void GenerateXsollaTokenMarksThePurchaseFailedWhenThePaymentServiceRefuses()
	{
		int port;
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		// A listener on port 0 is given a free port, which is read and released for the HTTP
		// listener to use.
		port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		HttpListener service = new HttpListener();
		service.Prefixes.Add("http://127.0.0.1:" + port + "/");
		service.Start();
		// The HTTP listener answers the first request with 403 and then closes it.
		Task refusal = service.GetContextAsync().ContinueWith(t => { t.Result.Response.StatusCode = 403; t.Result.Response.Close(); });
		Environment.SetEnvironmentVariable("TANGO_PAYMENT_URL", "http://127.0.0.1:" + port + "/merchant/{0}/token");
		try
		{
			FServerPlatformManager platform = new FServerPlatformManager();
			FMetaCommandResult result = Run(new FMetaCommandGenerateXsollaToken("gems_small", "Gems"), Manager(Profile(), platform));
			Assert.Equal(FMetaCommandValidity.InternalError, result.Validity);
			// Waits up to five seconds for the refusal to be sent, so the purchase document is
			// read only after the request was answered.
			Assert.True(refusal.Wait(5000));
			XsollaPurchaseDocument document = platform.GetXsollaPurchaseDocument(1);
			Assert.True(document.Failed);
			Assert.Null(document.Token);
		}
		finally
		{
			Environment.SetEnvironmentVariable("TANGO_PAYMENT_URL", null);
			service.Close();
		}
	}

	[Fact]
	public void AProfileSavedAndLoadedKeepsItsState()
	{
		FPlayerMeta playerMeta = Profile(12, 34, 56);
		playerMeta.AddPack("GemChest", 5);
		playerMeta.AddCard(101, 2);
		playerMeta.UnlockAvatar("ShadePortrait");
		playerMeta.SetCurrentAvatar("ShadePortrait");
		playerMeta.UnlockTaunt("Salute");
		playerMeta.AddCraftingStation(2, 1);
		playerMeta.SimDecks.AddDeck(Guid.NewGuid(), "Main", 1).AddCard("Footman");
		playerMeta.ApplyChange(new FMetaChangeFeature { Verb = MetaChangeVerb.Increment, Feature = PlayerFeatures.DailyQuests });
		playerMeta.ServerTunedVariables["Bonus"] = new FServerTunedVariable("Bonus", 2.5f);
		playerMeta.SavePath = Path.Combine(Path.GetTempPath(), "tango-profile-" + Guid.NewGuid() + ".bin");
		playerMeta.Save(true);
		FPlayerMeta loaded = FPlayerMeta.Load(playerMeta.SavePath);
		File.Delete(playerMeta.SavePath);
		// The saved and loaded profiles must write identical bytes, so any state lost in the save
		// or the load shows up here.
		Assert.Equal(FBinWriter.SerializeToBytes(playerMeta), FBinWriter.SerializeToBytes(loaded));
		Assert.Equal(new[] { 12, 3 }, new[] { loaded.Gold, loaded.CardsOwned("Scribe") });
		Assert.Equal("ShadePortrait", loaded.CurrentAvatar);
		Assert.Equal(new[] { "Salute" }, loaded.UnlockedTaunts);
		Assert.Equal("Footman", loaded.SimDecks.GetDeck("Main").Cards.Single());
	}

	[Fact]
	public void ChangesApplyThroughTheirVerbHandlers()
	{
		FPlayerMeta playerMeta = Profile();
		playerMeta.ApplyChange(new FMetaChangeCard { Verb = MetaChangeVerb.Ensure, CardName = "Archer", Quantity = 3 });
		// Ensure sets Archer to 3 and the Increment of −1 takes it to 2.
		playerMeta.ApplyChange(new FMetaChangeCard { Verb = MetaChangeVerb.Increment, CardName = "Archer", Quantity = -1 });
		playerMeta.ApplyChange(new FMetaChangeFlag { Verb = MetaChangeVerb.Set, Flag = PlayerFlags.FTUEDone | PlayerFlags.IgnoreDeckLimit });
		// A level change for a level the profile does not have is applied without error.
		playerMeta.ApplyChange(new FMetaChangeLevel { Verb = MetaChangeVerb.Decrement, Mode = "Campaign", Group = "G", LevelName = "Unknown", Attribute = "Wins", Quantity = 1 });
		playerMeta.ApplyChange(new FMetaChangeLevel { Verb = MetaChangeVerb.Unlock, Mode = "Campaign", Group = "G", LevelName = "L1" });
		playerMeta.ApplyChange(new FMetaChangeLevel { Verb = MetaChangeVerb.Decrement, Mode = "Campaign", Group = "G", LevelName = "L1", Attribute = "Wins", Quantity = 2 });
		Assert.Equal(2, playerMeta.Cards["Archer"]);
		Assert.True(playerMeta.FTUEDone && playerMeta.IgnoreDeckLimit);
		Assert.Equal(2, playerMeta.GetCampaignLevelInfo("G", "L1", 0).Wins);
	}
}
