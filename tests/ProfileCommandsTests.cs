/*
 * These tests run meta commands against a server profile and keep a client copy in step with it
 * the way a real client would. Each test starts from the catalogue and a profile named Ada with
 * 100 gold, two Footmen and one Archer. The client gets a byte-for-byte copy of that profile. Run
 * sends commands and results through Wire, so anything that fails to serialize shows up as a wrong
 * value. AssertAgree then requires the two profiles to serialize to identical bytes.
 */
using System.Collections.Generic;
using System.Linq;
using TangoMeta;
using TangoMeta.Messages;
using TangoMeta.MetaCommands.Restricted;
using Xunit;

/// <summary>
/// Meta commands run on a server profile from the shipped catalogue, sent and answered over the wire form; the
/// client's copy takes each answer's delta and must end up as the server's profile.
/// </summary>
public class ProfileCommandsTests
{
	readonly FPlayerMeta mServer;
	readonly FMetaManager mManager;
	FPlayerMeta mClient;

	public ProfileCommandsTests()
	{
		// The catalogue has to load first, since the card, quest and deck rules below depend on
		// it.
		Assert.True(FMeta.Load());
		mServer = new FPlayerMeta { UserName = "Ada", FTUEDone = true };
		mServer.EarnGold(100);
		mServer.AddCard("Footman", 2, false);
		mServer.AddCard("Archer", 1, true);
		mManager = TangoMetaTests.Manager(mServer);
		// The client copy is made after the server setup, so both start from the same bytes.
		mClient = Copy(mServer);
	}

	/// <summary>
	/// Writes the value with its type and reads it back as a new object, so the code under test
	/// only sees what the wire carries.
	/// </summary>
	static T Wire<T>(T value) where T : class, IBinReadWrite
	{
		FBinWriter writer = new FBinWriter();
		FTypedBinary.Write(writer, value);
		return FTypedBinary.Read<T>(new FBinReader(writer.ToArray()));
	}

	/// <summary>
	/// Makes a deep copy by round-tripping through the plain byte form, so changes to the copy
	/// never reach the original.
	/// </summary>
	static FPlayerMeta Copy(FPlayerMeta playerMeta) { return FBinReader.Deserialize<FPlayerMeta>(FBinWriter.SerializeToBytes(playerMeta)); }

	/// <summary>
	/// Does what the client does: a predicted command runs on the client's copy first, and is sent only when that
	/// succeeds; the server runs it as it gets it, and its answer's delta goes onto the client's copy.
	/// </summary>
	FMetaCommandResult Run(FMetaCommand command)
	{
		// Non-predicted commands skip the client run, which leaves local null.
		FMetaCommandResult local = command.GetExecutionStrategy() == ExecutionStrategy.Predicted ? TangoMetaTests.Run(Wire(command), TangoMetaTests.Manager(mClient)) : null;
		// A command that fails on the client is returned without being sent, so the server never
		// sees it.
		if (local != null && !local.WasSuccessful())
			return local;
		FMetaCommandResult result = Wire(TangoMetaTests.Run(Wire(command), mManager));
		// The delta is applied only when present; a result without one leaves the client copy as
		// it was.
		if (result.PlayerDelta != null)
			mClient.ApplyDelta(result.PlayerDelta, null);
		return result;
	}

	void AssertAgree()
	{
		// The server sets the session times on its own, so they are copied over and only the other
		// fields have to agree.
		mClient.SessionStartDateTime = mServer.SessionStartDateTime;
		mClient.SessionSavedDateTime = mServer.SessionSavedDateTime;
		Assert.Equal(FBinWriter.SerializeToBytes(mServer), FBinWriter.SerializeToBytes(mClient));
	}

	static void Refused(FMetaCommandValidity validity, FMetaCommandResult result) { Assert.Equal(validity, result.Validity); }

	[Fact]
	public void InitMakesANewProfileUnderTheNicknameAndHandsBackAReturningPlayersState()
	{
		// A manager for account 8 with no profile yet; the first Init creates one under the
		// nickname passed in.
		FMetaManager newcomer = new FMetaManager(null, null, FTangoSession.CreateForAccountSUID(8, 1), new FServerPlatformManager());
		FMetaCommandInitResult result = Wire((FMetaCommandInitResult)TangoMetaTests.Run(Wire(new FMetaCommandInit("Newcomer")), newcomer));
		Assert.True(result.WasSuccessful() && result.IsNew && result.UtcNow.HasValue);
		Assert.Equal("Newcomer", result.PlayerMeta.UserName);
		// A second Init with another nickname finds the existing profile and leaves its name
		// unchanged.
		FMetaCommandInitResult again = (FMetaCommandInitResult)TangoMetaTests.Run(new FMetaCommandInit("Other"), newcomer);
		Assert.False(again.IsNew);
		Assert.Equal("Newcomer", again.PlayerMeta.UserName);

		// For an existing profile, Init ignores the nickname and returns the stored state with one
		// session counted.
		FMetaCommandInitResult returning = (FMetaCommandInitResult)Run(new FMetaCommandInit("Ignored"));
		Assert.False(returning.IsNew);
		Assert.Equal(new[] { "Ada", "100", "1" }, new[] { returning.PlayerMeta.UserName, returning.PlayerMeta.Gold.ToString(), returning.PlayerMeta.NumSessions.ToString() });
		// The client is replaced with the returned profile, as a client does when a session
		// starts.
		mClient = returning.PlayerMeta;
		AssertAgree();

		// Reset with an unknown frozen state is refused, while a plain Reset brings gold to 0 and
		// keeps the user name.
		Refused(FMetaCommandValidity.MissingParameters, Run(new FMetaCommandReset { FrozenStateID = "NoSuchState" }));
		FMetaCommandInitResult reset = (FMetaCommandInitResult)Run(new FMetaCommandReset());
		Assert.Equal(new[] { "Ada", "0" }, new[] { mManager.GetPlayerMeta().UserName, reset.PlayerMeta.Gold.ToString() });
	}

	[Fact]
	public void DecksAreBuiltWithinTheLimitAndTheClientFollows()
	{
		Assert.True(Run(new FMetaCommandCreateDeck { DeckName = "Main", FactionID = 1, MakeCurrent = true }).WasSuccessful());
		// Two Footmen fit because two are owned, and the third is refused as
		// InsufficientResources.
		Assert.True(Run(new FMetaCommandAddCardToDeck { DeckName = "Main", CardName = "Footman" }).WasSuccessful());
		Assert.True(Run(new FMetaCommandAddCardToDeck { DeckName = "Main", CardName = "Footman" }).WasSuccessful());
		Refused(FMetaCommandValidity.InsufficientResources, Run(new FMetaCommandAddCardToDeck { DeckName = "Main", CardName = "Footman" }));
		// SummonedWisp is refused as InvalidCard.
		Refused(FMetaCommandValidity.InvalidCard, Run(new FMetaCommandAddCardToDeck { DeckName = "Main", CardName = "SummonedWisp" }));
		Assert.True(Run(new FMetaCommandCopyDeck { OriginalDeckName = "Main", NewDeckName = "Spare", MakeCurrent = false }).WasSuccessful());
		Assert.True(Run(new FMetaCommandRenameDeck { OriginalDeckName = "Main", NewDeckName = "First" }).WasSuccessful());
		Assert.True(Run(new FMetaCommandRemoveCardFromDeck { DeckName = "Spare", CardName = "Footman" }).WasSuccessful());
		Assert.True(Run(new FMetaCommandCreateDeck { DeckName = "Third", FactionID = 2 }).WasSuccessful());
		// A fourth deck is refused until IgnoreDeckLimit lifts the limit, after which copying
		// Third to Fourth succeeds.
		Refused(FMetaCommandValidity.GenericError, Run(new FMetaCommandCreateDeck { DeckName = "Fourth", FactionID = 2 }));
		Assert.True(Run(new FMetaCommandIgnoreDeckLimit(true)).WasSuccessful());
		Assert.True(Run(new FMetaCommandCopyDeck { OriginalDeckName = "Third", NewDeckName = "Fourth", MakeCurrent = true }).WasSuccessful());
		Assert.True(Run(new FMetaCommandSetCurrentDeck { DeckName = "First" }).WasSuccessful());
		// First is current when it is deleted, and the asserts below show that Spare then becomes
		// current.
		Assert.True(Run(new FMetaCommandDeleteDeck { DeckName = "First" }).WasSuccessful());
		Refused(FMetaCommandValidity.GenericError, Run(new FMetaCommandSetCurrentDeck { DeckName = "First" }));
		Assert.True(Run(new FMetaCommandResetNumNewCards()).WasSuccessful());
		// The order is creation order minus the deleted deck, with Fourth last.
		Assert.Equal(new[] { "Spare", "Third", "Fourth" }, mServer.SimDecks.Decks.Select(d => d.Name));
		Assert.Equal(new[] { "Footman" }, mServer.SimDecks.GetDeck("Spare").Cards);
		Assert.Equal("Spare", mServer.SimDecks.CurrentDeckName);
		Assert.Equal(0, mServer.NumNewCards);
		AssertAgree();
	}

	[Fact]
	public void QuestsAreDealtCompletedRedeemedAndSkippedAlike()
	{
		mServer.UnlockPlayerFeature(PlayerFeatures.DailyQuests);
		mClient.UnlockPlayerFeature(PlayerFeatures.DailyQuests);
		// Updating quests deals three, so the delta holds three changes.
		Assert.Equal(3, Run(new FMetaCommandUpdateQuest()).PlayerDelta.Changes.Count);
		// A quest that is not complete cannot be redeemed; CheatQuest completes it first.
		Refused(FMetaCommandValidity.GenericError, Run(new FMetaCommandRedeemQuest("OpenTwoPacks")));
		Assert.True(Run(new FMetaCommandCheatQuest("OpenTwoPacks")).WasSuccessful());
		FMetaCommandRedeemQuestResult redeemed = (FMetaCommandRedeemQuestResult)Run(new FMetaCommandRedeemQuest("OpenTwoPacks"));
		Assert.Equal(FQuest.States.Cooldown, redeemed.QuestState);
		// Redeeming OpenTwoPacks gives the 5 gems the profile now holds and puts the quest on
		// cooldown, so a second redeem is refused.
		Assert.Equal(5, mServer.Gems);
		Refused(FMetaCommandValidity.GenericError, Run(new FMetaCommandRedeemQuest("OpenTwoPacks")));
		// Skipping FirstSteps is refused, while skipping BuyAChest succeeds and puts that quest on
		// cooldown.
		Refused(FMetaCommandValidity.GenericError, Run(new FMetaCommandSkipQuest("FirstSteps")));
		Assert.True(Run(new FMetaCommandSkipQuest("BuyAChest")).WasSuccessful());
		Assert.True(mServer.Quests["BuyAChest"].OnCooldown);
		Assert.True(mServer.Quests.All(q => q.IsNew));
		Assert.True(Run(new FMetaCommandSetQuestsNotNew()).WasSuccessful());
		Assert.DoesNotContain(mServer.Quests, q => q.IsNew);
		AssertAgree();
	}

	[Fact]
	public void FlowStepsNewThingsViewsAndTheFirstTimeExperienceAreRecorded()
	{
		// Both copies clear FTUEDone, so the FTUEDone command has something to change.
		mServer.FTUEDone = mClient.FTUEDone = false;
		// A separate stats object stands for the client's stats, which the stats changes are
		// applied to below.
		FPlayerStats clientStats = new FPlayerStats();
		Assert.True(Run(new FMetaCommandFTUEDone(true)).WasSuccessful());
		Assert.True(Run(new FMetaCommandCompleteForcedFlowProgress(FlowProgress.Quests | FlowProgress.Duel1)).WasSuccessful());
		Assert.True(mServer.IsFlowProgressComplete(FlowProgress.Duel1));
		FNewThing footman = new FNewThing(NewThingCategory.Card, 101);
		Assert.True(mServer.IsNewThing(footman));
		// Two things are cleared but the delta holds a single change, so only the one that was new
		// is recorded.
		Assert.Single(Run(new FMetaCommandNewThingsClear { ToClear = { footman, new FNewThing(NewThingCategory.Card, 102) } }).PlayerDelta.Changes);
		Assert.False(mServer.IsNewThing(footman));
		Run(new FMetaCommandUIViewed("PageStore"));
		// Only the second view's changes are applied to fresh stats, yet the count reads 2, so the
		// change carries the total rather than an increment.
		new FStatsManager(clientStats).ApplyChanges(Run(new FMetaCommandUIViewed("PageStore")).PlayerDelta.StatsChanges);
		Assert.Equal(2UL, clientStats.UIViewed["PageStore"]);
		Assert.True(Run(new FMetaCommandLogClientAction(new FClientAction { Name = "OpenedMap" })).WasSuccessful());
		Assert.True(Run(new FMetaCommandCollectTeachingResource(ResourceType.Gems, 20)).WasSuccessful());
		// The teaching gems can be collected only once, and 500 ink is refused outright, so gems
		// stay at 20.
		Refused(FMetaCommandValidity.GenericError, Run(new FMetaCommandCollectTeachingResource(ResourceType.Gems, 20)));
		Refused(FMetaCommandValidity.GenericError, Run(new FMetaCommandCollectTeachingResource(ResourceType.Ink, 500)));
		Assert.Equal(20, mServer.Gems);
		Assert.True(mServer.FTUEDone && mServer.HasLootedRandomCraftingGems);
		AssertAgree();
	}

	[Fact]
	public void CosmeticsNeedUnlockingAndCardsTradeForTheirRaritysGold()
	{
		mServer.UnlockAvatar("ShadePortrait");
		mServer.UnlockVanityCrystal(5);
		mServer.UnlockVanityOptionsOwned(7);
		// The client is copied again after the unlocks, so both sides start with them.
		mClient = Copy(mServer);
		// KnightPortrait was never unlocked, so setting it is refused.
		Refused(FMetaCommandValidity.GenericError, Run(new FMetaCommandSetCurrentAvatar { AvatarName = "KnightPortrait" }));
		Assert.True(Run(new FMetaCommandSetCurrentAvatar { AvatarName = "ShadePortrait" }).WasSuccessful());
		Assert.True(Run(new FMetaCommandSetCurrentVanity { CrystalDBID = 5 }).WasSuccessful());
		Assert.True(Run(new FMetaCommandSetVanityOption { CardDBID = 101, OptionDBID = 7 }).WasSuccessful());
		// Option 8 is not owned, so it is refused while 7 is accepted.
		Refused(FMetaCommandValidity.GenericError, Run(new FMetaCommandSetVanityOption { CardDBID = 101, OptionDBID = 8 }));
		Assert.True(Run(new FMetaCommandBuyCard { CardName = "Footman" }).WasSuccessful());
		Refused(FMetaCommandValidity.InsufficientResources, Run(new FMetaCommandBuyCard { CardName = "Knight" }));
		Refused(FMetaCommandValidity.InvalidCard, Run(new FMetaCommandBuyCard { CardName = "NoSuchCard" }));
		Assert.True(Run(new FMetaCommandSellCard { CardName = "Archer", ItemID = 1 }).WasSuccessful());
		// Only one Archer was owned, so selling it a second time is refused.
		Refused(FMetaCommandValidity.InsufficientResources, Run(new FMetaCommandSellCard { CardName = "Archer", ItemID = 1 }));
		// Buying a Footman and selling the Archer leave 70 of the 100 gold; Knight costs more than
		// is left.
		Assert.Equal(70, mServer.Gold);
		Assert.Equal(3, mServer.Cards["Footman"]);
		Assert.Equal("ShadePortrait", mServer.CurrentAvatar);
		AssertAgree();
	}

	[Fact]
	public void ABatchIsWrittenRunByTheServerAndItsResultsBringTheClientAlong()
	{
		// The batch id 5 comes back unchanged in the result checked below.
		FMetaCommandBatch batch = new FMetaCommandBatch(5);
		batch.AddCommand(new FMetaCommandInit("Bea"));
		batch.AddCommand(new FMetaCommandResetNumNewCards());
		FMetaCommandResetNumNewCards newer = new FMetaCommandResetNumNewCards();
		// Removes the earlier ResetNumNewCards so that adding the newer one stays within its
		// limit; exactly one is removed.
		Assert.Equal(1, batch.DeleteOldestCommandsOfType(newer.GetType(), newer.GetLimit() - 1));
		batch.AddCommand(newer);
		batch.AddCommand(new FMetaCommandCreateDeck { DeckName = "Main", FactionID = 3, MakeCurrent = true });
		batch.AddCommand(new FMetaCommandUIViewed("PageSocial"));
		Assert.True(batch.ContainsMasterOnlyCommands());

		// The batch travels through message bytes, so the server runs only what BinRead rebuilds.
		MetaBatchMessage sent = (MetaBatchMessage)BaseMessage.BinRead(new MetaBatchMessage { Batch = batch }.ToByteArray());
		// A fresh manager for account 9 with no profile, so the batch's Init creates one named
		// Bea.
		FMetaManager server = new FMetaManager(null, null, FTangoSession.CreateForAccountSUID(9, 1), new FServerPlatformManager());
		FMetaCommandBatchResult batchResult = new FMetaCommandBatchResult { BatchId = sent.Batch.Id };
		foreach (FMetaCommand command in sent.Batch.Commands)
			batchResult.CommandResults.Add(TangoMetaTests.Run(command, server));
		// The results arrive queued inside a resumable SessionStateResult, and that message is
		// round-tripped through bytes as well.
		SessionStateResult resumed = (SessionStateResult)BaseMessage.BinRead(new SessionStateResult { CanResume = true, QueuedMessages = new List<BaseMessage> { new MetaBatchResultMessage { BatchResult = batchResult } } }.ToByteArray());

		FMetaCommandBatchResult received = ((MetaBatchResultMessage)resumed.QueuedMessages.Single()).BatchResult;
		Assert.True(received.Success());
		Assert.Equal(5, received.BatchId);
		FMetaCommandInitResult init = (FMetaCommandInitResult)received.CommandResults[0];
		// The first result is the Init, whose profile becomes the client; every later result adds
		// its delta and stats changes in order.
		mClient = init.PlayerMeta;
		foreach (FMetaCommandResult result in received.CommandResults.Skip(1))
		{
			mClient.ApplyDelta(result.PlayerDelta, null);
			new FStatsManager(init.PlayerStats).ApplyChanges(result.PlayerDelta.StatsChanges);
		}
		Assert.Equal("Main", mClient.SimDecks.CurrentDeckName);
		Assert.Equal(1UL, init.PlayerStats.UIViewed["PageSocial"]);
		// The session times are copied from the server before comparing, as in AssertAgree.
		mClient.SessionStartDateTime = server.GetPlayerMeta().SessionStartDateTime;
		mClient.SessionSavedDateTime = server.GetPlayerMeta().SessionSavedDateTime;
		Assert.Equal(FBinWriter.SerializeToBytes(server.GetPlayerMeta()), FBinWriter.SerializeToBytes(mClient));
		// BinRead of an empty byte array returns null rather than a message.
		Assert.Null(BaseMessage.BinRead(new FBinWriter().ToArray()));
	}
}
