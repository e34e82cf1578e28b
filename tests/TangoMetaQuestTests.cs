/*
 * Runs quest, experiment, tuned-variable, session and protocol code directly against the catalogue
 * loaded by FMeta.Load, with no server or app. Quest profiles come from QuestPlayer, which wraps
 * TangoMetaTests.Manager. Commands run through TangoMetaTests.Run. Round trips use the XML writer
 * or FBinWriter and FBinReader, and then compare the values read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using TangoMeta;
using TangoMeta.Messages;
using TangoSim;
using Xunit;

/// <summary>Quests, experiments, server-tuned variables, sessions, the protocol handler and the e-mail sign-in.</summary>
public class TangoMetaQuestTests
{
	/// <summary>
	/// Every test needs the shipped catalogue, so a failed load fails the test at once.
	/// </summary>
	public TangoMetaQuestTests() { Assert.True(FMeta.Load()); }

	/// <summary>
	/// Builds a profile that has finished the first-time flow. Daily quests are unlocked unless
	/// unlocked is false, and the profile runs under account 7.
	/// </summary>
	static FMetaManager QuestPlayer(bool unlocked = true)
	{
		FPlayerMeta playerMeta = new FPlayerMeta { UserName = "Quester", FTUEDone = true };
		if (unlocked)
			playerMeta.UnlockPlayerFeature(PlayerFeatures.DailyQuests);
		return TangoMetaTests.Manager(playerMeta);
	}

	[Fact]
	public void PickQuestFillsTheSlotsTeachingFirstAndOnlyWhenUnlocked()
	{
		// A player without the daily-quest feature gets no quests at all.
		Assert.Empty(QuestPlayer(false).GetPlayerMeta().Quests.PickQuest(QuestPlayer(false)));
		FMetaManager metaManager = QuestPlayer();
		FQuests quests = metaManager.GetPlayerMeta().Quests;
		List<FMetaChange> created = new List<FMetaChange>();
		// Each created quest raises a change through this event, so the count of Create changes
		// equals the number of quests added.
		quests.StateChangeEvent += created.Add;
		List<string> picked = quests.PickQuest(metaManager);
		Assert.Equal(3, picked.Count);
		Assert.Equal("FirstSteps", picked[0]);
		Assert.DoesNotContain("VeteranPacks", picked);
		Assert.Equal(3, created.Count(c => c.Verb == MetaChangeVerb.Create));
		// All three slots are already filled, so a second pick adds nothing.
		Assert.Empty(quests.PickQuest(metaManager));
	}

	[Fact]
	public void QuestsProgressFromWhenTheyWereGivenAndExpireAfterTheirCooldown()
	{
		FMetaManager metaManager = QuestPlayer();
		FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
		// These 4 opens happen before the quest is given, so they must not count towards it.
		metaManager.GetStatsManager().Increment("CardPacksOpened", "GemChest", 4);
		playerMeta.Quests.AddQuest(metaManager, "OpenTwoPacks");
		FMetaRequirementData data = new FMetaRequirementData { PlayerMeta = playerMeta, PlayerStats = metaManager.GetStatsManager().PlayerStatsReadable };
		playerMeta.AddPack("GemChest", 1);
		TangoMetaTests.Run(new FMetaCommandOpenPack(2, 1), metaManager);
		playerMeta.Quests.CheckProgress(data);
		FQuest quest = playerMeta.Quests["OpenTwoPacks"];
		// Only the one pack opened after the quest was given counts, so progress is 1, not 5.
		Assert.Equal(1, quest.StoredProgress);
		Assert.False(quest.Complete);
		metaManager.GetStatsManager().Increment("CardPacksOpened", "GemChest", 5);
		// GetUpdatedQuests still reports the stored progress of 1, because only CheckProgress
		// stores new progress.
		Assert.Equal(1, playerMeta.Quests.GetUpdatedQuests(metaManager).Single().StoredProgress);
		playerMeta.Quests.CheckProgress(data);
		Assert.True(quest.Complete);
		// The count since the quest was given is now 6 (1 + 5), but stored progress stops at the
		// quest's target of 2.
		Assert.Equal(2, quest.StoredProgress);
		// The award context supplies a constant 1 and grants no awards, so only the quest's name
		// is checked.
		Assert.Equal("OpenTwoPacks", playerMeta.Quests.CompletedQuests(metaManager, Guid.Empty, new FAwardContext(() => 1, AwardProvider.NoAwards)).Single().Name);
		FMetaChangeQuest cooldown = quest.ToChange();
		cooldown.State = FQuest.States.Cooldown;
		// Setting the refresh time a minute in the past makes the cooldown already over, so the
		// next CheckProgress drops the quest.
		cooldown.QuestRefreshTime = DateTime.UtcNow.AddMinutes(-1);
		playerMeta.ApplyDelta(new FMetaCommandDelta { Changes = { cooldown } }, metaManager);
		playerMeta.Quests.CheckProgress(data);
		Assert.Empty(playerMeta.Quests);
	}

	[Fact]
	public void QuestsAreWrittenAndReadBackAndAnUnknownQuestIsSkippedWhole()
	{
		FMetaManager metaManager = QuestPlayer();
		FQuests quests = metaManager.GetPlayerMeta().Quests;
		quests.AddQuest(metaManager, "BuyAChest");
		quests.AddQuest(metaManager, "OpenTwoPacks");
		quests["OpenTwoPacks"].SetComplete();
		XmlDocument document = new XmlDocument();
		document.AppendChild(document.CreateElement("Player"));
		quests.Serialize(document.DocumentElement);
		FQuests fromXml = new FQuests();
		fromXml.Deserialize(document.DocumentElement);
		Assert.True(fromXml["OpenTwoPacks"].Complete);
		Assert.Equal(quests["BuyAChest"].QuestInstanceID, fromXml["BuyAChest"].QuestInstanceID);
		// The bytes are written while BuyAChest is still in the catalogue, and are only read back
		// after the reduced catalogue is loaded.
		byte[] data = FBinWriter.SerializeToBytes(quests);
		XmlDocument catalogue = new XmlDocument();
		catalogue.Load(Path.Combine(AppContext.BaseDirectory, "Data", "Meta", "Quests.xml"));
		catalogue.DocumentElement.RemoveChild(catalogue.DocumentElement.ChildNodes.OfType<XmlElement>().First(e => e.GetAttribute("Name") == "BuyAChest"));
		Assert.True(FMeta.QuestManager.LoadXml(catalogue.DocumentElement));
		FQuests fromBinary = FBinReader.Deserialize<FQuests>(data);
		// The quest missing from the catalogue is skipped as a whole on read, and the quests after
		// it still read correctly.
		Assert.Equal(new[] { "OpenTwoPacks" }, fromBinary.Select(q => q.Name));
		Assert.True(fromBinary["OpenTwoPacks"].Complete);
	}

	[Fact]
	public void AQuestThatDoesNotLoadFailsTheCatalogueLoad()
	{
		XmlDocument catalogue = new XmlDocument();
		catalogue.LoadXml("<Quests><Quest Name=\"NoReward\" DBID=\"9\"><Complete Stat=\"CardPacksOpened\" Value=\"1\"/></Quest></Quests>");
		// This quest has no reward, so loading it fails the whole catalogue load and it cannot be
		// found afterwards.
		Assert.False(FMeta.QuestManager.LoadXml(catalogue.DocumentElement));
		Assert.Null(FMeta.QuestManager.GetQuest("NoReward"));
	}

	[Fact]
	public void ExperimentVariantsArePickedByWeightPerDeviceOrForcedByBuild()
	{
		FExperiment experiment = new FExperiment("StoreLayout");
		experiment.AddVariant(new FExperimentVariant("StoreLayout", "Never", 0, "0"));
		experiment.AddVariant(new FExperimentVariant("StoreLayout", "A", 1, "1"));
		experiment.AddVariant(new FExperimentVariant("StoreLayout", "B", 3, "2", 50));
		experiment.AddVariant(new FExperimentVariant("OtherExperiment", "C", 100, "3"));
		// The total is 4: the zero-weight variant adds nothing, and the variant belonging to
		// another experiment is not counted.
		Assert.Equal(4u, experiment.GetTotalWeight());
		Dictionary<string, int> counts = new Dictionary<string, int> { { "A", 0 }, { "B", 0 } };
		for (int device = 0; device < 400; ++device)
		{
			string name = experiment.GetWeightedRandomVariant("device" + device).VariantName;
			counts[name]++;
			// The same device string always gets the same variant, so the pick is tied to the
			// device rather than made fresh on each call.
			Assert.Equal(name, experiment.GetWeightedRandomVariant("device" + device).VariantName);
		}
		// B has weight 3 of 4, so about 300 of the 400 devices should get it. The range of 240 to
		// 360 allows for spread.
		Assert.InRange(counts["B"], 240, 360);
		Assert.Equal("B", experiment.GetForcedVariantForBuildNumber(10).VariantName);
		// Build 10 is forced to B, while build 60 gets no forced variant.
		Assert.Null(experiment.GetForcedVariantForBuildNumber(60));
		int value;
		Assert.True(experiment.FindVariantByName("B").GetVariantValue(out value, -1));
		Assert.Equal(2, value);
	}

	[Fact]
	public void ServerTunedVariablesAreWrittenAndReadBackWithTheirType()
	{
		FServerTunedVariable number = FBinReader.Deserialize<FServerTunedVariable>(FBinWriter.SerializeToBytes(new FServerTunedVariable("Sale", 60)));
		FServerTunedVariable names = FBinReader.Deserialize<FServerTunedVariable>(FBinWriter.SerializeToBytes(new FServerTunedVariable("Names", new List<string> { "a", "b" })));
		int asInt;
		float asFloat;
		Assert.True(number.GetValue(out asInt) && asInt == 60);
		// An integer value can be read as either an int or a float.
		Assert.True(number.GetValue(out asFloat) && asFloat == 60f);
		Assert.Equal(new[] { "a", "b" }, (List<string>)names.Value);
		// A string list cannot be read as an int, so GetValue returns false and writes the given
		// default of -1.
		Assert.False(names.GetValue(out asInt, -1));
		Assert.Equal(-1, asInt);
		// A decimal value does not survive the binary round trip and reads back as null.
		Assert.Null(FBinReader.Deserialize<FServerTunedVariable>(FBinWriter.SerializeToBytes(new FServerTunedVariable("Unsupported", 2m))));
	}

	[Fact]
	public void SessionsAndSessionDocumentsAreWrittenAndReadBack()
	{
		FTangoSession session = FTangoSession.CreateForAccountSUID(77, 3);
		session.SessionToken = FTangoSession.GenerateToken();
		session.ConnectionId = "conn";
		session.Status = eTangoAuthStatus.Success;
		session.SessionAuthSystem = AuthSystem.HackMeta;
		session.NicknameResultData = new FNicknameResultData { SuggestedName = "Nick" };
		TangoSessionDocument document = TangoSessionDocument.FromTangoSession(session);
		Assert.Equal(session.SessionToken, document.SessionToken);
		Assert.Equal("Nick", document.NicknameResultData.SuggestedName);
		FTangoSession back = document.ToTangoSession();
		// Account 77 and season 3 come back from the document, along with the connection id and
		// auth system.
		Assert.Equal(new object[] { 77UL, 3u, "conn", AuthSystem.HackMeta }, new object[] { back.AccountId, back.ActiveSeasonId, back.ConnectionId, back.SessionAuthSystem });
		Assert.Null(FTangoSession.CreateForMachineID(4).NicknameResultData);
	}

	[Fact]
	public void TheProtocolHandlerDispatchesByTypeAndRefusesAnotherBuild()
	{
		FTangoProtocolHandler handler = new FTangoProtocolHandler { Capabilities = ServerCapabilities.RestrictedMetaCommands, ConnectionId = "c1" };
		BaseMessage received = null;
		ulong receivedToken = 0;
		handler.RegisterAuthenticatedClientMessageHandler(typeof(SessionStateResult), (token, message) => { receivedToken = token; received = message; });
		handler.HandleMessageFromAuthenticatedClient(5, new SessionStateResult { CanResume = true }.ToByteArray());
		handler.HandleMessageFromAuthenticatedClient(6, new BotNetMessageCarrier().ToByteArray());
		// Neither an unregistered message type nor two bytes that are not a message reach the
		// handler, so only token 5 is recorded.
		handler.HandleMessageFromAuthenticatedClient(7, new byte[] { 1, 2 });
		Assert.Equal(5UL, receivedToken);
		Assert.True(((SessionStateResult)received).CanResume);
		TangoCloseStatusCode code;
		string detail, log;
		// A client one build ahead gets no acknowledgement. The close detail carries the server's
		// own build number.
		Assert.Null(handler.HandleHelloCookie(new FServerHello { ClientVersion = FSim.EffectiveBuildNumber + 1 }, out code, out detail, out log));
		Assert.Equal(TangoCloseStatusCode.BuildMismatch, code);
		Assert.Equal(FSim.EffectiveBuildNumber.ToString(), detail);
		FServerHelloAck ack = handler.HandleHelloCookie(new FServerHello { ClientVersion = FSim.EffectiveBuildNumber }, out code, out detail, out log);
		Assert.Equal(TangoCloseStatusCode.None, code);
		// The acknowledgement's capabilities survive a binary round trip.
		Assert.Equal(ServerCapabilities.RestrictedMetaCommands, ((FServerHelloAck)BaseMessage.BinRead(ack.ToByteArray())).Capabilities);
	}

	[Fact]
	public void HackEmailSignInCreatesTheAccountOnceAndFindsItAfterwards()
	{
		string folder = Path.Combine(Path.GetTempPath(), "tango-accounts-" + Guid.NewGuid());
		HackEmailAuthHandler handler = new HackEmailAuthHandler(new TangoFileMetaDatabase(folder));
		FTangoSession first = handler.Handle(new FTangoAuth { HackMetaEmailAddress = "ann@example.test", Username = "Ann" });
		handler.Handle(new FTangoAuth { HackMetaEmailAddress = "bob@example.test" });
		// A new handler over the same folder finds the account, which shows it was stored on disk.
		// The address is given in different letter case, and the lookup still matches it.
		FTangoSession again = new HackEmailAuthHandler(new TangoFileMetaDatabase(folder)).Handle(new FTangoAuth { HackMetaEmailAddress = "ANN@example.test" });
		// The folder is removed before the assertions, so a failing assertion does not leave it
		// behind.
		Directory.Delete(folder, true);
		Assert.Equal(eTangoAuthStatus.Success, first.Status);
		Assert.Equal("Ann", first.NicknameResultData.SuggestedName);
		Assert.NotEqual(0UL, first.AccountId);
		Assert.Equal(first.AccountId, again.AccountId);
		// Only the sign-in that creates the account carries nickname data.
		Assert.Null(again.NicknameResultData);
	}
}
