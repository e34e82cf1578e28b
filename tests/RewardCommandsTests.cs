/*
 * Drives reward, crafting, gem pass, season, end-game and debug commands through one manager built
 * on the server profile, and checks each step by result validity and by profile fields. Run sends
 * every command and result through a binary round trip and applies the result's player delta to
 * the client copy. For predicted commands it also applies the same delta to the server a second
 * time. Any direct edit to mServer must be followed by Sync or by the same edit on mClient. Agree
 * at the end of each test then compares both profiles byte for byte.
 */
using System;
using System.Linq;
using TangoMeta;
using TangoMeta.MetaCommands.Restricted;
using TangoSim;
using Xunit;

/// <summary>
/// Chest, crafting, gem pass, season, end-game and debug commands run on a server profile; each result goes over the
/// wire and its delta is applied to the client's copy as the client does, and both profiles must then agree. A
/// predicted command's delta is also applied again to the server, as on a client that predicted it: it must change nothing.
/// </summary>
public class RewardCommandsTests
{
	/// <summary>
	/// The profile the manager changes; tests also edit it directly, which is why a Sync or a
	/// matching client edit follows each such edit.
	/// </summary>
	readonly FPlayerMeta mServer;
	readonly FMetaManager mManager;
	/// <summary>
	/// Not readonly because Sync replaces it with a fresh deserialized copy; otherwise it changes
	/// only through applied deltas or direct test edits.
	/// </summary>
	FPlayerMeta mClient;

	/// <summary>
	/// xUnit builds a new instance for every test, so each test starts from a newly loaded, freshly
	/// synced pair of profiles.
	/// </summary>
	public RewardCommandsTests()
	{
		Assert.True(FMeta.Load());
		mServer = new FPlayerMeta { UserName = "Server" };
		mManager = TangoMetaTests.Manager(mServer);
		// The client must start byte-equal to the server, or Agree would fail for reasons
		// unrelated to the commands.
		Sync();
	}

	/// <summary>The client starts from a copy of the server's profile.</summary>
	void Sync() { mClient = FBinReader.Deserialize<FPlayerMeta>(FBinWriter.SerializeToBytes(mServer)); }

	/// <summary>
	/// Writes the value and reads it back into a new instance of its runtime type rather than T,
	/// because callers pass base-typed commands and results and later cast results to derived
	/// types; a field lost on the wire then shows up in the asserts that follow.
	/// </summary>
	static T OverWire<T>(T value) where T : IBinReadWrite
	{
		T read = (T)Activator.CreateInstance(value.GetType());
		Assert.True(read.BinRead(new FBinReader(FBinWriter.SerializeToBytes(value))));
		return read;
	}

	FMetaCommandResult Run(FMetaCommand command)
	{
		// The command crosses the wire before it runs and the result after, as between a client
		// and the server.
		FMetaCommandResult result = OverWire(TangoMetaTests.Run(OverWire(command), mManager));
		if (result.PlayerDelta != null)
		{
			mClient.ApplyDelta(result.PlayerDelta, null);
			// The server has already changed, so reapplying a predicted delta must be a no-op;
			// otherwise Agree fails.
			if (command.GetExecutionStrategy() == ExecutionStrategy.Predicted)
				mServer.ApplyDelta(result.PlayerDelta, null);
		}
		return result;
	}

	void Refused(FMetaCommandValidity validity, FMetaCommand command) { Assert.Equal(validity, Run(command).Validity); }

	void Agree()
	{
		// The saved session time is copied over first so it alone never causes a mismatch; every
		// other serialized field must match exactly.
		mClient.SessionSavedDateTime = mServer.SessionSavedDateTime;
		Assert.Equal(FBinWriter.SerializeToBytes(mServer), FBinWriter.SerializeToBytes(mClient));
	}

	[Fact]
	public void ChestsAndRewardsGiveTheirLootOnceACooldown()
	{
		// Captured once so the cooldown asserted below can be compared for exact equality.
		DateTime now = DateTime.UtcNow;
		Assert.True(Run(new FMetaCommandClaimRewardChest("SnackBox01")).WasSuccessful());
		// A repeat claim of a known chest is refused for timing, while an unknown chest name gets
		// a different validity.
		Refused(FMetaCommandValidity.InvalidRewardChestClaimTime, new FMetaCommandClaimRewardChest("SnackBox01"));
		Refused(FMetaCommandValidity.InvalidRewardChest, new FMetaCommandClaimRewardChest("NoSuchChest"));
		Assert.True(Run(new FMetaCommandClaimPunchCardChest("PunchCardChest01")).WasSuccessful());
		Refused(FMetaCommandValidity.InvalidRewardChestClaimTime, new FMetaCommandClaimPunchCardChest("PunchCardChest01"));
		Assert.Equal(1, mServer.PunchCardChestLastPunchLevel["PunchCardChest01"]);

		// The duel chest is picked with a start an hour back, yet claiming at now is refused until
		// 10 points are granted; after that, the claim sets the cooldown to exactly 8 hours from
		// the claim time and yields three packs of the same name.
		Assert.True(Run(new FMetaCommandPickNewDuelChest("DuelChestBronze", now.AddHours(-1))).WasSuccessful());
		Refused(FMetaCommandValidity.InvalidRewardChestClaimTime, new FMetaCommandClaimDuelChest(now));
		Run(new FMetaCommandGrantDuelChestPoints(10));
		Assert.True(Run(new FMetaCommandClaimDuelChest(now)).WasSuccessful());
		Assert.Equal(now.AddHours(8), mServer.DuelChestCooldown);
		Assert.Equal(new[] { "BasicChestPurchase01", "BasicChestPurchase01", "BasicChestPurchase01" }, mServer.Packs.Select(p => p.Name));

		// A second video claim 10 minutes later is refused and one 30 minutes later succeeds; the
		// two successful claims leave the server at 40 gold.
		Assert.True(Run(new FMetaCommandClaimVideoReward("GoldVideo", now)).WasSuccessful());
		Refused(FMetaCommandValidity.InvalidRewardChestClaimTime, new FMetaCommandClaimVideoReward("GoldVideo", now.AddMinutes(10)));
		Assert.True(Run(new FMetaCommandClaimVideoReward("GoldVideo", now.AddMinutes(30))).WasSuccessful());
		Assert.Equal(40, mServer.Gold);

		// The cast to the derived result type works only because OverWire rebuilt the result's
		// runtime type; the same ids sent again are refused.
		FMetaCommandClaimSocialRewardResult social = (FMetaCommandClaimSocialRewardResult)Run(new FMetaCommandClaimSocialReward(77, 1));
		Assert.Equal(2, social.LootResults.Count);
		Refused(FMetaCommandValidity.InvalidRewardChestClaimTime, new FMetaCommandClaimSocialReward(77, 1));
		Agree();
	}

	[Fact]
	public void CraftingAndFusionSpendTheirIngredientsAndGiveTheCardWhenDone()
	{
		// Resources are put straight on mServer, so Sync copies them to the client before any
		// command runs.
		mServer.AddSeal(1, -1, 3);
		mServer.EarnInk(10);
		mServer.EarnGems(20);
		Sync();
		Run(new FMetaCommandGrantCraftingStation("Forge", 1));
		// The station is read back as the profile's only key rather than by the name passed to the
		// grant.
		string forge = mServer.OwnedCraftingStations.Keys.Single();
		// The predicted start runs on both ends, as the client runs it before sending it.
		Assert.True(TangoMetaTests.Run(new FMetaCommandCraftingStart(forge, 1, -1, 0, 0), mManager).WasSuccessful());
		// A manager built on mClient mirrors the client's own prediction; Run is not used here
		// because it would also apply the delta to the client again.
		Assert.True(TangoMetaTests.Run(new FMetaCommandCraftingStart(forge, 1, -1, 0, 0), TangoMetaTests.Manager(mClient)).WasSuccessful());
		// Collecting before the craft has finished is refused.
		Refused(FMetaCommandValidity.InvalidCraftData, new FMetaCommandCraftingCollect(forge));

		FMetaCommandCraftingGetChoicesResult choices = (FMetaCommandCraftingGetChoicesResult)Run(new FMetaCommandCraftingGetChoices(forge));
		Assert.Equal(2, choices.CardChoices.Count);
		Assert.All(choices.CardChoices, c => Assert.Equal(0, FSimProtoCardManager.GetProtoCardByDBID(((FMetaChangeCard)c).CardDBID).Rarity));
		// A card DBID not taken from the returned choices is expected to be refused.
		Refused(FMetaCommandValidity.InvalidCraftData, new FMetaCommandCraftingSelectCard(forge, 104));
		int card = ((FMetaChangeCard)choices.CardChoices[1]).CardDBID;
		Assert.True(Run(new FMetaCommandCraftingSelectCard(forge, card)).WasSuccessful());
		// A one-hour skip is refused for lack of gems; the 30 gems that follow are added to both
		// profiles by hand, which keeps them equal without a Sync.
		Refused(FMetaCommandValidity.InsufficientResources, new FMetaCommandCraftingFastForward(forge, 3600));
		mServer.EarnGems(30);
		mClient.EarnGems(30);
		// For a 7200-second request the test expects 60 minutes skipped at a cost of 30 gems.
		FMetaCommandCraftingFastForwardResult skip = (FMetaCommandCraftingFastForwardResult)Run(new FMetaCommandCraftingFastForward(forge, 7200));
		Assert.Equal(new[] { 60, 30 }, new[] { skip.FFMinutes, skip.FFGemCount });
		Assert.True(Run(new FMetaCommandCraftingCollect(forge)).WasSuccessful());
		Assert.Equal(1, mServer.Cards[FSimProtoCardManager.GetProtoCardByDBID(card).Name]);
		Assert.True(mServer.GetCraftingStation(forge).ReadyToUse);

		Run(new FMetaCommandGrantFusionStation("Fuser", 1));
		string fuser = mServer.OwnedFusionStations.Keys.Single();
		// Fusing is refused with no shards; after 4 Knight shards one fuse leaves 1, and
		// collecting before the fuse is done is refused.
		Refused(FMetaCommandValidity.InsufficientResources, new FMetaCommandFuseShard("Knight", fuser));
		Run(new FMetaCommandGrantShard("Knight", 4));
		Assert.True(Run(new FMetaCommandFuseShard("Knight", fuser)).WasSuccessful());
		Assert.Equal(1, mServer.Shards["Knight"]);
		Refused(FMetaCommandValidity.InvalidCraftData, new FMetaCommandFuseCollect("Knight", fuser));
		// The fusion fast-forward returns the crafting fast-forward result type; an 1800-second
		// skip is expected to cost 15 gems.
		Assert.Equal(15, ((FMetaCommandCraftingFastForwardResult)Run(new FMetaCommandFuseFastForward(fuser, 1800))).FFGemCount);
		Assert.True(Run(new FMetaCommandFuseCollect("Knight", fuser)).WasSuccessful());
		Assert.Equal(1, mServer.Cards["Knight"]);

		Run(new FMetaCommandGrantSeal(2, 2));
		// Converting seals to ink after a further seal grant yields a single Ink result of 10 and
		// leaves no seals at all.
		FMetaCommandConvertExtraCardsResult seals = (FMetaCommandConvertExtraCardsResult)Run(new FMetaCommandConvertSealsToInk());
		Assert.Equal(new[] { 10 }, seals.ConvertResults.Select(c => c.Quantity));
		Assert.Equal(ResourceType.Ink, ((FMetaChangeResource)seals.ConvertResults[0]).GetResourceType());
		Assert.Empty(mServer.Seals);
		// With 1 Knight from fusion plus 4 granted, converting extra cards keeps 3 and turns the
		// other two into 40 ink, bringing ink to 50.
		Run(new FMetaCommandGrantCard("Knight", 4));
		Assert.Equal(40, ((FMetaCommandConvertExtraCardsResult)Run(new FMetaCommandConvertExtraCards())).ConvertResults.Single().Quantity);
		Assert.Equal(new[] { 3, 50 }, new[] { mServer.Cards["Knight"], mServer.Ink });
		Agree();
	}

	[Fact]
	public void StarterPackAndGemPassFollowTheirDays()
	{
		DateTime now = DateTime.UtcNow;
		// Starting the starter pack is refused until its feature is unlocked; the unlock is a
		// direct edit, so Sync follows.
		Refused(FMetaCommandValidity.GenericError, new FMetaCommandInitStarterPack(now));
		mServer.UnlockPlayerFeature(PlayerFeatures.StarterPack);
		Sync();
		// A second start is refused, and the expiry is exactly 72 hours after the time passed in.
		Assert.True(Run(new FMetaCommandInitStarterPack(now)).WasSuccessful());
		Refused(FMetaCommandValidity.GenericError, new FMetaCommandInitStarterPack(now));
		Assert.Equal(now.AddHours(72), mServer.StarterPackExpiration);

		// Claiming with no gem pass is refused as an invalid chest; a pass dated a day back can be
		// added, and adding another is refused.
		Refused(FMetaCommandValidity.InvalidRewardChest, new FMetaCommandClaimGemPassDay());
		Assert.True(Run(new FMetaCommandAddGemPass(now.AddDays(-1))).WasSuccessful());
		Refused(FMetaCommandValidity.GenericError, new FMetaCommandAddGemPass(now));
		// Day 1 can be claimed once; advancing the active day with a date two days back allows day
		// 2, leaving days 1 and 2 claimed and 20 gems.
		Assert.True(Run(new FMetaCommandClaimGemPassDay()).WasSuccessful());
		Refused(FMetaCommandValidity.InvalidRewardChestClaimTime, new FMetaCommandClaimGemPassDay());
		Run(new FMetaCommandAdvanceGemPassActiveDay(now.AddDays(-2)));
		Assert.True(Run(new FMetaCommandClaimGemPassDay()).WasSuccessful());
		Assert.Equal(new[] { 1, 2 }, mServer.GemPass.ClaimedDays);
		Assert.Equal(20, mServer.Gems);
		Run(new FMetaCommandSetGemPassHasShownRepurchaseFlow(true));
		// The flag is read from the client, so it must have arrived through the delta.
		Assert.True(mClient.GemPass.HasShownRepurchaseFlow);
		Agree();
		// Removing the pass zeroes the client's gem pass DBID; Agree runs again to check the
		// profiles after the removal.
		Run(new FMetaCommandRemoveGemPass());
		Assert.Equal(0, mClient.GemPass.DBID);
		Agree();
	}

	[Fact]
	public void SeasonRolloverResetsTheScoreAndGivesThePeakReward()
	{
		// Set directly without a matching client edit; Sync after the rollover copies it over
		// before the rollover changes are applied.
		mServer.SetRankedScore(1800, 3);
		// Rollover with 8 is refused and with 7 accepted; the season end is then set to no earlier
		// than a minute before now.
		Refused(FMetaCommandValidity.GenericError, new FMetaCommandTriggerSeasonRollver(8));
		Assert.True(Run(new FMetaCommandTriggerSeasonRollver(7)).WasSuccessful());
		Assert.True(mServer.RankedSeasonEndOn > DateTime.UtcNow.AddMinutes(-1));
		Sync();
		// Applying the rollover with season 2 is refused; with 3 the score goes from 1800 to 1400,
		// the season becomes 4, and the second loot result is a GemChest pack.
		Refused(FMetaCommandValidity.GenericError, new FMetaCommandApplySeasonRolloverChanges(2, 1800, 1800, true, 3));
		FMetaCommandApplySeasonRolloverChangesResult result = (FMetaCommandApplySeasonRolloverChangesResult)Run(new FMetaCommandApplySeasonRolloverChanges(3, 1800, 1800, true, 4));
		Assert.Equal(new[] { 1400, 4 }, new[] { mServer.RankedScore, (int)mServer.RankedSeasonID });
		Assert.Equal("GemChest", ((FMetaChangePack)result.LootResults[1]).PackName);
		Agree();
	}

	[Fact]
	public void EndGameScoresTheGameAndItsLevelsOpenTheChallengeReward()
	{
		// A duel chest is picked with DateTime.MinValue as its time before any game is scored.
		Run(new FMetaCommandPickNewDuelChest("DuelChestBronze", DateTime.MinValue));
		FGameEndData ranked = new FGameEndData { WinningPlayerID = 1, IsRanked = true, CrystalsDestroyed = 4 };
		// The same ranked win for player 1 goes through both EndGame and EndGameTest; after both,
		// score is 50, win streak 2, duel points 8 and next-level XP 20.
		Run(new FMetaCommandEndGame { GameEndData = ranked, ControlPlayerID = 1 });
		Run(new FMetaCommandEndGameTest { GameEndData = ranked, ControlPlayerID = 1 });
		Assert.Equal(new[] { 50, 2, 8, 20 }, new[] { mServer.RankedScore, mServer.RankedWinStreak, mServer.DuelChestPoints, mServer.NextLevelXp });
		// The same data with control player 2 counts as a loss: score drops to 35, the streak
		// resets to 0, and duel points still rise to 10.
		Run(new FMetaCommandEndGame { GameEndData = ranked, ControlPlayerID = 2 });
		Assert.Equal(new[] { 35, 0, 10 }, new[] { mServer.RankedScore, mServer.RankedWinStreak, mServer.DuelChestPoints });
		Refused(FMetaCommandValidity.MissingParameters, new FMetaCommandEndGame { ControlPlayerID = 1 });

		// The challenge reward is refused before any wins; two T1 wins and one T2 win make it
		// claimable exactly once.
		Refused(FMetaCommandValidity.InvalidRewardChestClaimTime, new FMetaCommandClaimChallengeCompletionReward("WardenTrials"));
		foreach (string level in new[] { "T1", "T1", "T2" })
			Run(new FMetaCommandEndGame { GameEndData = new FGameEndData { WinningPlayerID = 1, LevelMode = "Challenge", LevelGroup = "WardenTrials", LevelName = level }, ControlPlayerID = 1 });
		Assert.Equal(2, mClient.GetChallengeLevelInfo("WardenTrials", "T1", 0).Wins);
		Assert.True(Run(new FMetaCommandClaimChallengeCompletionReward("WardenTrials")).WasSuccessful());
		Refused(FMetaCommandValidity.InvalidRewardChestClaimTime, new FMetaCommandClaimChallengeCompletionReward("WardenTrials"));

		// A game record is required; a supplied one reaches the client.
		Refused(FMetaCommandValidity.MissingParameters, new FMetaCommandAddGameRecord());
		Run(new FMetaCommandAddGameRecord { GameRecord = new FGameRecord { OpponentName = "Rival", Won = true } });
		Assert.Equal("Rival", mClient.GameRecords.Single().OpponentName);
		Agree();
	}

	[Fact]
	public void DebugGrantsReachTheClientAndTheirPredictedDeltasChangeNothingTwice()
	{
		// The pack is added directly, so Sync follows; ClearPacks below must remove it from the
		// client too.
		mServer.AddPack("GemChest", 5);
		Sync();
		Run(new FMetaCommandGrantCard("Archer", 2));
		Run(new FMetaCommandGrantCard("Archer", 1));
		Run(new FMetaCommandGrantSeal(1, 4));
		Run(new FMetaCommandGrantEgg(2, 2));
		Run(new FMetaCommandGrantAllShards(2));
		Run(new FMetaCommandGrantAllCraftingStations());
		Run(new FMetaCommandGrantLevelUnlocks());
		Run(new FMetaCommandGrantPlayerLevel(3, true));
		Run(new FMetaCommandClearPacks());
		Run(new FMetaCommandGrantCouncilDeck());
		// Expected in order: Archer 2 plus 1, seal 4, egg 2, Shade shards 2, three stations, level
		// 3 and next-level XP 1.
		Assert.Equal(new[] { 3, 4, 2, 2, 3, 3, 1 }, new[] { mClient.Cards["Archer"], mClient.Seals[1], mClient.Eggs[2], mClient.Shards["Shade"], mClient.OwnedCraftingStations.Count, mClient.PlayerLevel, mClient.NextLevelXp });
		// The Council deck must list every player-deck card of faction 3 in the card manager's own
		// order.
		Assert.Equal(FSimProtoCardManager.Cards.Where(c => c.UseableInPlayerDecks && c.FactionID == 3).Select(c => c.Name), mClient.SimDecks.GetDeck("Council").Cards);
		Assert.True(mClient.HasLootedCouncilStarterDeck && (mClient.UnlockedPlayerFeatures & PlayerFeatures.WardensCampaign) != 0);
		Assert.Empty(mClient.Packs);
		Agree();

		// Granting all cards and then removing them all leaves the client with none.
		Run(new FMetaCommandGrantAllCards(1));
		Run(new FMetaCommandRemoveAllCards());
		Assert.Empty(mClient.Cards);
		// A silver chest starting two hours ahead, fast-forwarded by 3600 seconds, ends with a
		// cooldown under about an hour from now; skipping sets it to DateTime.MinValue.
		Run(new FMetaCommandPickNewDuelChest("DuelChestSilver", DateTime.UtcNow.AddHours(2)));
		Run(new FMetaCommandDuelChestFastForward(3600));
		Assert.True(mClient.DuelChestCooldown < DateTime.UtcNow.AddHours(1.01));
		Run(new FMetaCommandSkipDuelChestCooldown());
		Assert.Equal(DateTime.MinValue, mClient.DuelChestCooldown);
		Run(new FMetaCommandResetPunchCardChest("PunchCardChest01", 2));
		// An unknown card name and level 9 are both refused, and Agree confirms the refusals
		// changed nothing.
		Refused(FMetaCommandValidity.InvalidCard, new FMetaCommandGrantCard("NoSuchCard", 1));
		Refused(FMetaCommandValidity.GenericError, new FMetaCommandGrantPlayerLevel(9, false));
		Agree();
	}
}
