/*
 * Keeps the player's meta state in step with change records and writes that state out in binary
 * form. BinWrite emits a version number, then every scalar field, then the collections, in one
 * fixed order that a reader has to follow field by field. Each Handle method carries
 * ChangeVerbHandler attributes naming the verbs it answers, so one change type can take a
 * different path per verb. Many handlers call FireStateChangeEvent before they mutate state, and a
 * few call it only after a lookup succeeds or after the mutation. A static, lock-guarded table
 * maps change entity and verb to a MethodInfo, and a deduplicated public log event lets listeners
 * receive log entries.
 */
namespace TangoMeta
{
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics.Contracts;
using TangoSim;

using Regex = System.Text.RegularExpressions.Regex;
using Json = FCoreUtil.FLightJson;
using JsonString = FCoreUtil.FLightJson.JsonString;
using JsonList = FCoreUtil.FLightJson.JsonList;
using JsonDict = FCoreUtil.FLightJson.JsonDict;

public partial class FPlayerMeta : IBinReadWrite
{

    #region Binary Serialization

    /// <summary>
    /// The stream is positional and has no field tags, so a reader has to consume these values in
    /// exactly this order and with the same types. Inserting, removing or reordering a write shifts
    /// every value after it.
    /// </summary>
    public void BinWrite(FBinWriter writer)
    {
        // Write the state
        writer.Write(cCurrentBinaryVersion);
        // Scalar fields come first, straight after the version number and ahead of every
        // collection.
        writer.Write(UserName);
        writer.Write(FacebookID);
        writer.Write(MinBuildNumber);
        writer.Write(Gold);
        writer.Write(Gems);
        writer.Write(Ink);
        writer.Write(RankedScore);
        writer.Write(RankedSeasonID);
        writer.Write(RankedSeasonEndOn);
        writer.Write(RankedWinStreak);
        writer.Write(PlayerLevel);
        writer.Write(NextLevelXp);
        writer.Write(NumSessions);
        writer.Write(TotalLevelAttempts);
        writer.Write(TotalWins);
        writer.Write(WonLastAttempt);
        writer.Write(CurrentLevel);
        writer.Write(LastLevelUpCelebration);
        writer.Write(FTUEDone);
        writer.Write(AllowSandboxIAP);
        writer.Write(IgnoreDeckLimit);
        writer.Write(HasLootedDarkElfStarterDeck);
        writer.Write(HasLootedWardenStarterDeck);
        writer.Write(HasLootedCouncilStarterDeck);
        writer.Write(HasLootedRandomCraftingGems);
        writer.Write(HasLootedRandomCraftingInk);
        writer.Write(NumNewCards);
        writer.Write(CreatedUtc);
        writer.Write(IsRegistered);
        writer.Write(SessionStartDateTime);
        writer.Write(SessionSavedDateTime);
        writer.Write(LastLoginGiftTime);
        writer.Write(TotalPrizeCratesOpened);
        writer.Write(RewardChestCooldown);
        writer.Write(PunchCardChestLastPunchTime);
        writer.Write(PunchCardChestLastPunchLevel);
        writer.Write(StarterPackExpiration);
        writer.Write(GoldTrickleDate);
        writer.Write(GoldTrickleDailyPayout);
        writer.Write(DuelChestDBID);
        writer.Write(DuelChestPoints);
        writer.Write(DuelChestCooldown);

        // String-keyed dictionaries of binary objects go through WriteStringBinaryObjectDictionary
        // and lists through WriteBinaryObjectList. The other collections use plain Write overloads
        // chosen by their static types.
        writer.WriteStringBinaryObjectDictionary(RewardVideoData);
        writer.Write(RandomSeedQueue);
        writer.WriteStringBinaryObjectDictionary(ServerTunedVariables);
        writer.WriteStringBinaryObjectDictionary(ExperimentVariants);
        writer.Write(mCards);
        writer.Write(mShards);
        writer.Write(mSeals);
        writer.Write(mEggs);
        writer.WriteBinaryObjectList(mPacks);
        writer.WriteStringBinaryObjectDictionary(mCampaignLevels);
        writer.WriteStringBinaryObjectDictionary(mChallengeLevels);
        writer.Write(Quests);
        // Both flag enums are cast to UInt64, so they are stored as their 64-bit numeric value.
        writer.Write((UInt64)UnlockedPlayerFeatures);
        writer.Write((UInt64)ForcedFlowProgress);
        // Avatars and taunts are held as names but written as DB IDs through the managers on
        // FMeta, so those managers have to be loaded whenever BinWrite runs.
        writer.Write(FMeta.AvatarManager.NamesToDBIDs(UnlockedAvatars));
        // Only the current avatar's DB ID is written here, not its name.
        writer.Write(GetCurrentAvatarDBID());
        writer.Write(UnlockedVanityCrystals);
        writer.Write(CurrentVanityCrystalDBID);
        writer.WriteStringBinaryObjectDictionary(OwnedFusionStations);
        writer.WriteStringBinaryObjectDictionary(OwnedCraftingStations);
        writer.Write(FMeta.TauntManager.NamesToDBIDs(UnlockedTaunts));
        writer.Write(mSimDecks);
        writer.Write(mVanityOptionsOwned);
        writer.Write(MigrationStep);
        writer.Write(mVanityOptions);
        writer.Write(NewThingCollection, true);
        writer.Write(mCardsEarned);
        writer.Write(GemPass);
        writer.Write(GameRecords);
    }
    #endregion // Binary Serialization

    #region IChangeRecipient handler

    /// <summary>
    /// Quantity only gates the change; the amount added is Value. For example, Quantity 1 and Value
    /// 3 add 3, while Quantity 0 or Value -2 leave NumNewCards as it is.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Increment), UsedImplicitly]public void HandleIncrementNumNewCards(FMetaChangeNumNewCards change) { if (change.Quantity > 0 && change.Value > 0) { NumNewCards += change.Value; } }
    /// <summary>
    /// Overwrites the count with Value, and that includes zero.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Set), UsedImplicitly]public void HandleSetNumNewCards(FMetaChangeNumNewCards change) { this.NumNewCards = change.Value; }

    /// <summary>
    /// The Unlock and Update verbs on the same change type choose different actions: Unlock adds
    /// the avatar to the unlocked set, and Update makes it the current avatar.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Unlock), UsedImplicitly]public void HandleChangeUnlockAvatar(FMetaChangeAvatar change) {UnlockAvatar (change.AvatarName); }
    [ChangeVerbHandler(MetaChangeVerb.Update), UsedImplicitly]public void HandleChangeSetCurrentAvatar(FMetaChangeAvatar change) { SetCurrentAvatar (change.AvatarName); }

    /// <summary>
    /// Vanity crystals split their verbs the same way as avatars, but they are keyed by DB ID, not
    /// by name.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Unlock), UsedImplicitly]public void HandleChangeUnlockVanityCrystal(FMetaChangeVanityCrystal change) {UnlockVanityCrystal(change.VanityCrystalDBID); }
    [ChangeVerbHandler(MetaChangeVerb.Update), UsedImplicitly]public void HandleChangeSetCurrentVanityCrystal(FMetaChangeVanityCrystal change) { SetCurrentCrystalDBID (change.VanityCrystalDBID); }

    /// <summary>
    /// The Create and Unlock verbs both lead to the same unlock.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Create), ChangeVerbHandler(MetaChangeVerb.Unlock), UsedImplicitly]public void HandleChangeUnlockVanityOptionOwned(FMetaChangeVanityOptionOwned change) { UnlockVanityOptionsOwned (change.VanityDBID); }

    [ChangeVerbHandler(MetaChangeVerb.Unlock), UsedImplicitly]public void HandleChangeUnlockTaunt(FMetaChangeTaunt change) { UnlockTaunt(change.TauntName); }

    /// <summary>
    /// The signed Quantity selects the action. For example, 2 calls AddCard with 2 and false, -2
    /// calls RemoveCard with 2, and 0 does nothing.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Increment), UsedImplicitly]public void HandleChangeAddCardComplex(FMetaChangeCard change) { if (change.Quantity > 0) { AddCard(change.CardName, change.Quantity, false); } else if (change.Quantity < 0) { RemoveCard(change.CardName, -change.Quantity); } }
    /// <summary>
    /// This uses the same sign rule as the Increment handler, but adds through AddCardSimple
    /// instead of AddCard.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Decrement), ChangeVerbHandler(MetaChangeVerb.Create), UsedImplicitly]public void HandleChangeAddCard(FMetaChangeCard change) { if (change.Quantity > 0) { AddCardSimple(change.CardName, change.Quantity); } else if (change.Quantity < 0) { RemoveCard(change.CardName, -change.Quantity); } }
    /// <summary>
    /// The change's Quantity is ignored here, and -1 is passed as the count.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Remove), UsedImplicitly]public void HandleChangeRemoveCard(FMetaChangeCard change) { RemoveCard(change.CardName, -1); }
    
    /// <summary>
    /// Only positive quantities are recorded; zero or negative ones are dropped, and this handler
    /// has no removal path.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Decrement), ChangeVerbHandler(MetaChangeVerb.Create), UsedImplicitly]public void HandleChangeAddCardEarned(FMetaChangeCardEarned change) { if (change.Quantity > 0) { AddCardEarned(change.CardDBID, change.Quantity); } }

    /// <summary>
    /// Raises the owned count to at least Quantity and never lowers it. TryGetValue leaves 0 when
    /// the card is absent. For example, owning 1 with Quantity 3 adds 2 with the flag true, and
    /// owning 4 adds nothing.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Ensure), UsedImplicitly]public void HandleChangeEnsureCard(FMetaChangeCard change) { int needToAdd = 0; Cards.TryGetValue(change.CardName, out needToAdd); if (needToAdd < change.Quantity) { AddCard(change.CardName, change.Quantity - needToAdd, true); } }

    /// <summary>
    /// Set unlocks the feature directly, with no loot table.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Set), UsedImplicitly]public void HandleChangeSetFeature(FMetaChangeFeature change) { UnlockPlayerFeature(change.Feature); }
    /// <summary>
    /// Increment resolves the proto feature first and unlocks it along with its LootTable. An
    /// unknown feature leaves the state unchanged.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Increment), UsedImplicitly]public void HandleChangeEarnFeature(FMetaChangeFeature change) { var pf = FMeta.PlayerFeatureManager.GetProtoPlayerFeature (change.Feature); if (pf != null) { this.UnlockPlayerFeature(pf.Name, pf.LootTable); } }

    /// <summary>
    /// Progress bits are ORed in, so this handler can add bits but never clear them. The
    /// state-change event fires before the bits change.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Set), UsedImplicitly]public void HandleChangeSetFlowProgress (FMetaChangeFlowProgress change) { FireStateChangeEvent(change); this.ForcedFlowProgress |= change.Progress; }
    
    /// <summary>
    /// Set and Clear share this body, and the verb supplies the value. Each PlayerFlags bit present
    /// in change.Flag sets its field, and bits that are absent leave their field alone. For
    /// example, Clear with FTUEDone | IgnoreDeckLimit makes both false.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Set), ChangeVerbHandler(MetaChangeVerb.Clear), UsedImplicitly]public void HandleChangeSetFlag(FMetaChangeFlag change) { 
        FireStateChangeEvent(change);
        bool flag = (change.Verb == MetaChangeVerb.Set);
        if ((change.Flag & PlayerFlags.FTUEDone) != 0) this.FTUEDone = flag;
        if ((change.Flag & PlayerFlags.AllowSandboxIAP) != 0) this.AllowSandboxIAP = flag;
        if ((change.Flag & PlayerFlags.IgnoreDeckLimit) != 0) this.IgnoreDeckLimit = flag;
        if ((change.Flag & PlayerFlags.HasLootedDarkElfStarterDeck) != 0) this.HasLootedDarkElfStarterDeck = flag;
        if ((change.Flag & PlayerFlags.HasLootedWardenStarterDeck) != 0) this.HasLootedWardenStarterDeck = flag;
        if ((change.Flag & PlayerFlags.HasLootedCouncilStarterDeck) != 0) this.HasLootedCouncilStarterDeck = flag;
        if ((change.Flag & PlayerFlags.HasLootedRandomCraftingGems) != 0) this.HasLootedRandomCraftingGems = flag;
        if ((change.Flag & PlayerFlags.HasLootedRandomCraftingInk) != 0) this.HasLootedRandomCraftingInk = flag;
    }
    /// <summary>
    /// Overwrites the migration step outright, so a lower step than the current one is stored as
    /// given.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Update), UsedImplicitly]public void HandleChangeSetMigrationStep(FMetaChangeMigrationStep change) { FireStateChangeEvent(change); this.MigrationStep = change.MigrationStep; }

    /// <summary>
    /// Counts the owned stations whose proto DBID matches, scanning every station, and adds only
    /// the shortfall. For example, owning 1 with Quantity 3 adds 2, and owning 3 or more adds none.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Ensure), UsedImplicitly]public void HandleChangeEnsureFusionStation(FMetaChangeFusionStation change) { int current = 0; foreach (var kvp in this.OwnedFusionStations) { if (kvp.Value.ProtoFusionStation.DBID == change.FusionStationDBID) { ++current; } } var diff = change.Quantity - current; if (diff > 0) { this.AddFusionStation(change.FusionStationDBID, diff); } }
    /// <summary>
    /// Adds Quantity new stations without looking at how many are already owned.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Increment), UsedImplicitly]public void HandleChangeEarnNewFusionStation(FMetaChangeFusionStation change) { this.AddFusionStation(change.FusionStationDBID, change.Quantity); }
    /// <summary>
    /// Builds the station from the change itself, so its data comes from the record and not from
    /// defaults, then adds that instance.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Create), UsedImplicitly]public void HandleChangeCreateFusionStation(FMetaChangeFusionStation change) { var fs = FFusionStation.Create(change); this.AddFusionStation(fs); }
    /// <summary>
    /// Owned stations are keyed by the string form of the GUID, so the Guid is converted before
    /// removal.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Remove), UsedImplicitly]public void HandleChangeRemoveFusionStation(FMetaChangeFusionStation change) { this.RemoveFusionStation(change.Guid.ToString()); }
    /// <summary>
    /// A station that is not found is ignored, and the event fires only when the station exists,
    /// just before it is updated.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Update), UsedImplicitly]public void HandleChangeUpdateFusionStation(FMetaChangeFusionStation change) { var fusionStation = GetFusionStation(change.FusionStation.StationGUID); if (fusionStation != null) { FireStateChangeEvent(change); fusionStation.Update(change.FusionStation); } }

    /// <summary>
    /// The crafting-station handlers mirror the fusion-station ones, with the same Ensure shortfall
    /// rule, GUID-string keys and event on a found update.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Ensure), UsedImplicitly]public void HandleChangeEnsureCraftingStation(FMetaChangeCraftingStation change) { int current = 0; foreach (var kvp in this.OwnedCraftingStations) { if (kvp.Value.ProtoCraftingStation.DBID == change.CraftingStationDBID) { ++current; } } var diff = change.Quantity - current; if (diff > 0) { this.AddCraftingStation(change.CraftingStationDBID, diff); } }
    [ChangeVerbHandler(MetaChangeVerb.Increment), UsedImplicitly]public void HandleChangeEarnNewCraftingStation(FMetaChangeCraftingStation change) { this.AddCraftingStation(change.CraftingStationDBID, change.Quantity); }
    [ChangeVerbHandler(MetaChangeVerb.Create), UsedImplicitly]public void HandleChangeCreateCraftingStation(FMetaChangeCraftingStation change) { var fs = FCraftingStation.Create(change); this.AddCraftingStation(fs); }
    [ChangeVerbHandler(MetaChangeVerb.Remove), UsedImplicitly]public void HandleChangeRemoveCraftingStation(FMetaChangeCraftingStation change) { this.RemoveCraftingStation(change.Guid.ToString()); }
    [ChangeVerbHandler(MetaChangeVerb.Update), UsedImplicitly]public void HandleChangeUpdateCraftingStation(FMetaChangeCraftingStation change) { var station = GetCraftingStation(change.CraftingStation.StationGUID); if (station != null) { FireStateChangeEvent(change); station.Update(change.CraftingStation); } }

    /// <summary>
    /// Mode is matched as an exact, case-sensitive string. Any value other than "Campaign" or
    /// "Challenge" only logs a warning.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Create), ChangeVerbHandler(MetaChangeVerb.Unlock), UsedImplicitly]public void HandleChangeUnlockLevel(FMetaChangeLevel change) { switch (change.Mode) { case "Campaign":  this.UnlockCampaignLevel(change.Group, change.LevelName, change.Difficulty); break; case "Challenge":  this.UnlockChallengeLevel(change.Group, change.LevelName, change.Difficulty); break; default: FCoreUtil.Warning("Attempting to apply Level type '{0}', which isn't known", change.Mode); break; } }
    /// <summary>
    /// Despite its verb, this handler adds Quantity to the Attempts or Wins of the level, and a
    /// negative Quantity lowers it. When the mode is known but the level is not found, the change is
    /// ignored.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Decrement), UsedImplicitly]public void HandleChangeLevelAttribute(FMetaChangeLevel change) { if (change.Attribute == null) { FCoreUtil.Warning("FMetaChangeLevel trying to apply Increment without an Attribute value"); return; } FLevelInfo li = null; switch (change.Mode) { case "Campaign": li = GetCampaignLevelInfo(change.Group, change.LevelName, change.Difficulty); break; case "Challenge": li = GetChallengeLevelInfo(change.Group, change.LevelName, change.Difficulty); break; default: FCoreUtil.Warning("Attempting to apply change to level with mode '{0}', which isn't known", change.Mode); return; } if (li == null) { return; } switch (change.Attribute) { case "Attempts": FireStateChangeEvent(change); li.Attempts += change.Quantity; break; case "Wins": FireStateChangeEvent(change); li.Wins += change.Quantity; break; default: FCoreUtil.Warning("FMetaChangeLevel.InvokeIncrement doesn't know of level attribute={0}", change.Attribute); break; } }

    /// <summary>
    /// Create and Increment both add a single pack from the name and seed; Quantity is not read.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Create), ChangeVerbHandler(MetaChangeVerb.Increment), UsedImplicitly]public void HandleChangeAddPack(FMetaChangePack change) { AddPack(change.PackName, change.Seed); }
    /// <summary>
    /// Removes only the first pack that matches both name and seed, and breaks at once because
    /// RemoveAt shifts later indices. The event fires only when a match is removed.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Remove), UsedImplicitly]public void HandleChangeRemovePack(FMetaChangePack change) { for (int i = 0; i < Packs.Count; ++i) { FPlayerPack pp = Packs[i]; if (pp.Name == change.PackName && pp.Seed == change.Seed) { FireStateChangeEvent(change); Packs.RemoveAt(i); break; } } }
    /// <summary>
    /// Level and the XP needed for the next level are set together in one call.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Set), UsedImplicitly]public void HandleChangeSetPlayerLevel(FMetaChangePlayerLevel change) { SetPlayerLevelAndXP(change.Level, change.XpToNextLevel); }
    [ChangeVerbHandler(MetaChangeVerb.Push), UsedImplicitly]public void HandleChangePushRandomSeed(FMetaChangeRandomSeed change) { RandomSeedQueue.Push(change.Seed); }
    [ChangeVerbHandler(MetaChangeVerb.Pop), UsedImplicitly]public void HandleChangePopRandomSeed(FMetaChangeRandomSeed change) { RandomSeedQueue.Pop(change.Seed); }

    /// <summary>
    /// The signed Quantity passes unchanged to AddResource, which decides what a negative value
    /// does.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Decrement), UsedImplicitly]public void HandleChangeUpdateResource(FMetaChangeResource change) { AddResource(change.ResourceName, change.Quantity); }

    /// <summary>
    /// When ShardName is null, the name comes from the proto card with ShardDBID, and an unknown
    /// DBID ends the handler with no change. A positive Quantity adds, a negative one removes its
    /// absolute value, and zero does nothing.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Create), ChangeVerbHandler(MetaChangeVerb.Increment), ChangeVerbHandler(MetaChangeVerb.Decrement), ChangeVerbHandler(MetaChangeVerb.Remove), UsedImplicitly]public void HandleChangeAddShard(FMetaChangeShard change) {
      string shardName = change.ShardName;
      if (shardName == null) {
        var shard = FSimProtoCardManager.GetProtoCardByDBID(change.ShardDBID);
        if (shard == null) return;
        shardName = shard.Name;
      }
      if (change.Quantity > 0) {
        AddShard(shardName, change.Quantity);
      } else if (change.Quantity < 0) {
        RemoveShard(shardName, -change.Quantity);
      }
    }
    /// <summary>
    /// Tops the shard count up to Quantity using ShardName directly, without the DBID fallback used
    /// by the handler above.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Ensure), UsedImplicitly]public void HandleChangeEnsureShard(FMetaChangeShard change) { int needToAdd = 0; Shards.TryGetValue(change.ShardName, out needToAdd); if (needToAdd < change.Quantity) { AddShard(change.ShardName, change.Quantity - needToAdd); } }

    /// <summary>
    /// The deck is created only when FactionDBID resolves to a faction, and the event fires only
    /// then.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Create), UsedImplicitly]public void HandleChangeCreateDeck(FMetaChangeDeck change) { var constFaction = FSimFactionManager.GetFactionByDBID(change.FactionDBID); if (constFaction != null) { FireStateChangeEvent(change); SimDecks.AddDeck(change.DeckGUID, change.DeckName, constFaction.DBID); } }
    /// <summary>
    /// The new deck is a copy of the deck named OriginalDeckName, stored under the new GUID and
    /// name.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Copy), UsedImplicitly]public void HandleChangeCopyDeck(FMetaChangeDeck change) { CopyDeck(change.OriginalDeckName, change.DeckGUID, change.DeckName, true); }
    /// <summary>
    /// When no deck is named OriginalDeckName, nothing is renamed.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Rename), UsedImplicitly]public void HandleChangeRenameDeck(FMetaChangeDeck change) { var deck = SimDecks.GetDeck(change.OriginalDeckName); if (deck != null) { deck.SetName(change.DeckName); } }
    [ChangeVerbHandler(MetaChangeVerb.Remove), UsedImplicitly]public void HandleChangeRemoveDeck(FMetaChangeDeck change) { SimDecks.DeleteDeck(change.DeckName); }
    [ChangeVerbHandler(MetaChangeVerb.Set), UsedImplicitly]public void HandleChangeSetCurrentDeck(FMetaChangeDeck change) { SimDecks.CurrentDeckName = change.DeckName; }
    /// <summary>
    /// Returns without change when the deck set, the deck or the proto card is missing. A positive
    /// Quantity adds the card's name once per unit, so 3 adds three copies.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Create), ChangeVerbHandler(MetaChangeVerb.Decrement), UsedImplicitly]public void HandleChangeDeltaDeckCard(FMetaChangeDeckCard change) { if (SimDecks == null) { return; } var deck = SimDecks.GetDeck(change.DeckName); if (deck == null) { return; } var card = FSimProtoCardManager.GetProtoCardByDBID(change.CardDBID); if (card == null) { return; } if (change.Quantity > 0) { for (int i = 0; i < change.Quantity; ++i) { deck.AddCard(card.Name); } } else if (change.Quantity < 0) { deck.RemoveCard(card.Name); } }

    [ChangeVerbHandler(MetaChangeVerb.Create), UsedImplicitly]public void HandleChangeCreateVanityOption(FMetaChangeVanityOption change) { this.SetVanityOption(change.CardDBID, change.OptionDBID); }
    [ChangeVerbHandler(MetaChangeVerb.Remove), UsedImplicitly]public void HandleChangeRemoveVanityOption(FMetaChangeVanityOption change) { this.SetVanityOption(change.CardDBID, change.OptionDBID); }
    /// <summary>
    /// The Create, Remove and Set handlers all call SetVanityOption with the same card and option
    /// DBIDs.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Set), UsedImplicitly]public void HandleChangeSetVanityOption(FMetaChangeVanityOption change) { this.SetVanityOption(change.CardDBID, change.OptionDBID); }

    /// <summary>
    /// The event fires before the quest is built from the change and added.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Create), UsedImplicitly]public void HandleChangeCreateQuest(FMetaChangeQuest change) { FireStateChangeEvent(change); var quest = FQuest.CreateFromChange(change); this.Quests.Add(quest); }
    [ChangeVerbHandler(MetaChangeVerb.Remove), UsedImplicitly]public void HandleChangeRemoveQuest(FMetaChangeQuest change) { FireStateChangeEvent(change); this.Quests.RemoveQuestByDBID(change.QuestDBID); }
    [ChangeVerbHandler(MetaChangeVerb.Update), UsedImplicitly]public void HandleChangeUpdateQuest(FMetaChangeQuest change) { FireStateChangeEvent(change); this.Quests.UpdateQuestFromChange(change); }

    /// <summary>
    /// Create and Update both overwrite the named chest's cooldown.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Create), ChangeVerbHandler(MetaChangeVerb.Update), UsedImplicitly]public void HandleChangeUpdateRewardCooldown(FMetaChangeRewardCooldown change) { SetCooldown(change.ChestName, change.CooldownTime); }

    /// <summary>
    /// Punch time and level are stored together for the named chest.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Update), ChangeVerbHandler(MetaChangeVerb.Create), UsedImplicitly]public void HandleChangeUpdatePunchCard(FMetaChangePunchCard change) { SetLastPunchTimeAndLevel(change.PunchCardChestName, change.PunchTime, change.Level); }

    [ChangeVerbHandler(MetaChangeVerb.Set), UsedImplicitly]public void HandleSetStarterPackExpiration(FMetaChangeStarterPackExpiration change) { SetStarterPackExpiration(change.Expiration); }

    [ChangeVerbHandler(MetaChangeVerb.Set), UsedImplicitly]public void HandleSetWinStreakGoldTrickle(FMetaChangeWinStreakGoldTrickle change) { SetWinStreakGoldTrickle(change.GoldTrickleDate, change.IsGivingGold, change.WinStreak, change.NextGoldReward, change.NewDailyPayout); }

    /// <summary>
    /// All seven duel chest values pass through in one call, including the clamped and bonus point
    /// values.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Set), UsedImplicitly]public void HandleSetDuelChest(FMetaChangeDuelChest change) { SetDuelChest(change.DuelChestDBID, change.DuelChestPoints, change.DuelChestCooldown, change.CrystalPoints, change.ClampedCrystalPoints, change.BonusPoints, change.ClampedBonusPoints); }

    [ChangeVerbHandler(MetaChangeVerb.Set), UsedImplicitly]public void HandleSetRewardVideoData(FMetaChangeRewardVideo change) { SetRewardVideoPlacementData(change.PlacementName, change.CooldownExpiration, change.LastRewardTime, change.LastDayRewardCount); }

    /// <summary>
    /// A positive Quantity adds seals of that rarity with -1 as the second argument, and a negative
    /// one removes the absolute amount.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Create), ChangeVerbHandler(MetaChangeVerb.Increment), ChangeVerbHandler(MetaChangeVerb.Decrement), UsedImplicitly]public void HandleChangeAddSeal(FMetaChangeSeal change) { if (change.Quantity > 0) { AddSeal(change.RarityDBID, -1, change.Quantity); } else if (change.Quantity < 0) { RemoveSeal(change.RarityDBID, -change.Quantity); } }
    /// <summary>
    /// Passes -1 as the count instead of a quantity from the change.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Remove), UsedImplicitly]public void HandleChangeRemoveSeal(FMetaChangeSeal change) { RemoveSeal(change.RarityDBID, -1); }
    /// <summary>
    /// Seals are keyed by rarity DBID. The count is raised to Quantity and never lowered.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Ensure), UsedImplicitly]public void HandleChangeEnsureSeal(FMetaChangeSeal change) { int needToAdd = 0; Seals.TryGetValue(change.RarityDBID, out needToAdd); if (needToAdd < change.Quantity) { AddSeal(change.RarityDBID, -1, change.Quantity - needToAdd); } }

    /// <summary>
    /// All four verbs follow the sign of Quantity: positive adds eggs, negative removes the
    /// absolute amount, and zero does nothing.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Create), ChangeVerbHandler(MetaChangeVerb.Increment), ChangeVerbHandler(MetaChangeVerb.Decrement), ChangeVerbHandler(MetaChangeVerb.Remove), UsedImplicitly]public void HandleChangeAddEgg(FMetaChangeEgg change) { if (change.Quantity > 0) { AddEgg(change.DBID, change.Quantity); } else if (change.Quantity < 0) { RemoveEgg(change.DBID, -change.Quantity); } }

    /// <summary>
    /// Tops the egg count up to Quantity. A missing key counts as 0, so the full Quantity is added.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Ensure), UsedImplicitly]public void HandleChangeEnsureEgg(FMetaChangeEgg change) { int needToAdd = 0; Eggs.TryGetValue(change.DBID, out needToAdd); if (needToAdd < change.Quantity) { AddEgg(change.DBID, change.Quantity - needToAdd); } }

    /// <summary>
    /// A change for another season earns nothing. For example, with stored season 4 and a change
    /// for season 5, the score becomes FMeta.RankedScoreReset of the current score, cast to int,
    /// the season becomes 5, and the change's Quantity, Bonus and StreakDelta are dropped.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Decrement), UsedImplicitly]public void HandleChangeEarnRankedScore(FMetaChangeRankedScore change) {
        if (change.SeasonID == this.RankedSeasonID) {
            this.EarnRankedScore(change.Quantity, change.Bonus, change.SeasonID, change.StreakDelta);
        } else {
            this.SetRankedScore((int)FMeta.RankedScoreReset(this.RankedScore), change.SeasonID);
        }
    }
    /// <summary>
    /// Sets score and season directly, whatever season is currently stored.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Set), UsedImplicitly]public void HandleChangeSetRankedScore(FMetaChangeRankedScore change) {
        this.SetRankedScore(change.Quantity, change.SeasonID);
    }
    
    /// <summary>
    /// Only MinBuildNumber is handled, and any other field logs a warning and changes nothing.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Set), UsedImplicitly]public void HandleChangeInternal(FMetaChangeInternal change) {
        switch (change.Field) {
            case MetaChangeInternalField.MinBuildNumber:
                this.SetMinBuildNumber( change.Quantity );
                break;

            default:
                FCoreUtil.Warning("Don't know how to apply FMetaChangeInternal with Field={0}", change.Field.ToString());
                break;
        }
    }

    /// <summary>
    /// Set marks the item as new and Clear unmarks it. Both pass true as the last argument.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Set), UsedImplicitly]public void HandleChangeNewThingSet(FMetaChangeNewThing change) { SetNewThing(change.Category, change.Value, true, true); }
    [ChangeVerbHandler(MetaChangeVerb.Clear), UsedImplicitly]public void HandleChangeNewThingUnset(FMetaChangeNewThing change) { SetNewThing(change.Category, change.Value, false, true); }

    /// <summary>
    /// Creates a pass from its DBID, type, start time and pass ID.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Create), UsedImplicitly]public void HandleChangeGemPassCreate(FMetaChangeGemPass change) { AddNewGemPass(change.DBID, change.PassType, change.StartTime, change.PassID); }
    [ChangeVerbHandler(MetaChangeVerb.Remove), UsedImplicitly]public void HandleChangeGemPassRemove(FMetaChangeGemPass change) { RemoveGemPass(); }
    /// <summary>
    /// A DayToClaim of -1 and a StartTime of DateTime.MinValue each mean that part is skipped, and
    /// both can apply in one change. The event fires after the mutation, unlike most handlers here.
    /// </summary>
    [ChangeVerbHandler(MetaChangeVerb.Decrement), UsedImplicitly]public void HandleChangeGemPassDelta(FMetaChangeGemPass change) {
        if (change.DayToClaim != -1) this.GemPass.ClaimDay(change.DayToClaim);
        if (change.StartTime != DateTime.MinValue) this.GemPass.ChangeStartTime(change.StartTime);
        FireStateChangeEvent(change);
    }

    #endregion // IChangeRecipient handler

    #region Static functionality

    /// <summary>
    /// Static callbacks shared by every instance. They stay null until assigned, so callers have to
    /// check them before invoking.
    /// </summary>
    public static Action<string> CampaignUnlockedDelegate = null;
    public static Action<string> ChallengeUnlockedDelegate = null;
    public static Action OnFTUEIntroCompleted = null;
    public static Action OnLevel2 = null;
    public static Action OnLevel3 = null;
    public static Action OnLevel4 = null;
    public static Action OnLevel5 = null;
    public static Action OnLevel6 = null;

    /// <summary>
    /// Matches any run of two or more whitespace characters.
    /// </summary>
    public static readonly Regex ConsecutiveWhitespaceRegex = new Regex("\\s{2,}");

    /// <summary>
    /// Lock object for the shared verb-handler table below.
    /// </summary>
    protected static volatile object sVerbHandlersLock = new object();
    /// <summary>
    /// Maps a change entity to its verbs, and each verb to the handler method. It stays null until
    /// it is filled.
    /// </summary>
    protected static Dictionary<MetaChangeEntity, Dictionary<MetaChangeVerb, MethodInfo>> sVerbHandlers = null;

    #endregion // Static functionality

    #region Public behavior

    /// <summary>
    /// Removing before adding keeps a handler from being subscribed twice by repeated calls, so it
    /// runs once per event.
    /// </summary>
    public void AddPublicLogHandler( Action<FPublicLogEntry> handler ) { this.mPublicLogEvent -= handler;  this.mPublicLogEvent += handler; }
    public void RemovePublicLogHandler( Action<FPublicLogEntry> handler ) { this.mPublicLogEvent -= handler; }

    /// <summary>
    /// The null check covers the case where no handler is subscribed. Handlers run synchronously on
    /// the calling thread.
    /// </summary>
    public void FirePublicLogEvent( FPublicLogEntry entry ) { if (this.mPublicLogEvent != null) this.mPublicLogEvent(entry); }

    #endregion // Public behavior

    /// <summary>
    /// NoChest is the first member, so it is the enum's default value.
    /// </summary>
    public enum DuelChestState
    {
        NoChest,
        Normal,
        Complete,
        Cooldown
    }
}

}
