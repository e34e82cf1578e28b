/*
 * Opens one of the player's packs, identified by DBID and seed, and returns the rolled loot in a
 * result type that serializes that loot. ExecuteInternal finds the proto pack through the packs
 * the player owns, sets up the award context and applies any special-pack XP before calling
 * OpenPack. After a successful open it tracks gems from IAP packs, builds readable output lines,
 * completes a store tutorial step for one chest, counts new cards, saves and requests a rare-card
 * notification. A null result from OpenPack means the pack wasn't found and returns a message
 * listing the player's packs. An empty list means nothing rolled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BXPCoreUtil;
using TangoMeta;

namespace TangoMeta
{
    public class FMetaCommandOpenPackResult : FMetaCommandResult
    {
        /// <summary>
        /// This is the result's own version, written after the base result fields.
        /// </summary>
        private UInt16 cCurrentBinaryVersion = 0;

        public List<FMetaChange> LootResults { get; set; }

        public FMetaCommandOpenPackResult()
        {
        }

        public FMetaCommandOpenPackResult(List<FMetaChange> results)
        {
            Validity = FMetaCommandValidity.Success;
            LootResults = results;
        }

        override protected bool ChildBinRead(FBinReader reader)
        {
            // Reads the base fields first, then this version, then the loot list, in the same
            // order ChildBinWrite writes them.
            base.ChildBinRead(reader);
            UInt16 version = reader.ReadUshort();

            LootResults = FMetaChange.ReadList(reader, true);

            return true;
        }

        override protected void ChildBinWrite(FBinWriter writer)
        {
            base.ChildBinWrite(writer);

            writer.Write(cCurrentBinaryVersion);
            FMetaChange.WriteList(writer, LootResults);
        }
    }

    public class FMetaCommandOpenPack : FMetaCommand, IMetaCommandSeedProvider
    {
        private const uint cCurrentBinaryVersion = 0;

        public uint PackDBID { get; set; }
        public int Seed { get; set; }

        public FMetaCommandOpenPack()
        {
        }

        public FMetaCommandOpenPack(uint dbid, int seed)
        {
            PackDBID = dbid;
            Seed = seed;
        }

        override public ExecutionStrategy GetExecutionStrategy()
        {
            return ExecutionStrategy.Predicted;
        }

        override protected AwardProvider GetAwardProvider()
        {
            return AwardProvider.Pack;
        }

        public int GetSeed()
        {
            return Seed;
        }

        /// <summary>
        /// Adds gems received from a loot change to HardCurrencyPurchased; for example, a change of
        /// 500 Gems adds 500. Null inputs, non-resource changes, other resources and non-positive
        /// quantities are ignored.
        /// </summary>
        void TrackGemsPurchase(FMetaChange mc, ulong costInCentsUSD, FStatsManager statsManager)
        {
            if (statsManager == null)
            {
                return;
            }

            if (mc == null)
            {
                return;
            }

            FMetaChangeResource mcResource = mc as FMetaChangeResource;
            if (mcResource == null)
            {
                return;
            }

            if (mcResource.ResourceName != "Gems")
            {
                return;
            }

            if (mcResource.Quantity <= 0)
            {
                return;
            }

            statsManager.Increment("HardCurrencyPurchased", (ulong)mcResource.Quantity);
        }

        override protected FMetaCommandResult ExecuteInternal()
        {
            FMetaManager metaManager = GetMetaManager();
            FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
            FStatsManager statsManager = metaManager.GetStatsManager();

            FMetaProtoPack protoPack = null;
            bool isIAP = false;
            ulong purchaseAmountInCentsUS = 0;

            // Find our pack that's in the playerMeta so that this can get it's item lists that only
            // exist in the ProtoPack.
            if (playerMeta.Packs != null && PackDBID > 0 && Seed > -1)
            {
                for (int i = 0; i < playerMeta.Packs.Count; ++i)
                {
                    FPlayerPack pack = playerMeta.Packs[i];
                    if (pack.DBID == PackDBID)
                    {
                        protoPack = pack.GetProtoPack();
                    }
                }
            }

            if (protoPack == null)
            {
                return Result(FMetaCommandValidity.InvalidPack, "Meta Proto Pack does not exist");
            }

            FAwardContext awardContext = GetAwardContext();

            FAwardSource awardSource = FAwardSource.CreateForPack(protoPack.DBID);
            awardContext.PushSource(awardSource);
            awardContext.SetPackDBID(protoPack.DBID);

            isIAP = protoPack.IsIAP;
            // The purchase amount is set only when USDCost is positive and otherwise stays 0.
            if (protoPack.USDCost > 0)
            {
                purchaseAmountInCentsUS = (ulong)protoPack.USDCost;
            }

            // SpecialPackReward maps a pack name to a value that is granted as player XP whenever
            // that pack is opened.
            if (FMeta.GameVariables.SpecialPackReward.ContainsKey(protoPack.Name))
            {
                int dbid = FMeta.GameVariables.SpecialPackReward[protoPack.Name];
                playerMeta.EarnPlayerXp(dbid, metaManager);
            }


            // Looked up before OpenPack, which removes the opened pack.
            FPlayerPack justOpeneddPack = playerMeta.GetPack(PackDBID, Seed);
            // OpenPack returns null when no pack matches, an empty list when nothing rolled, and
            // otherwise the loot changes.
            List<FMetaChange> Results = playerMeta.OpenPack(PackDBID, Seed, metaManager);
            if (Results != null && Results.Count > 0)
            {
                FMetaCommandOpenPackResult openPackResult = new FMetaCommandOpenPackResult(Results);

                openPackResult.GenericOutput = new List<string>();
                for (int ii = 0; ii < Results.Count; ++ii)
                {
                    // Only IAP packs count their gems toward HardCurrencyPurchased.
                    if (isIAP)
                    {
                        TrackGemsPurchase(Results[ii], purchaseAmountInCentsUS, statsManager);
                    }
                    // Each output line reads as the loot string, then " x ", then the quantity.
                    openPackResult.GenericOutput.Add(string.Format("{0} x {1}", Results[ii].GetLootString(), Results[ii].Quantity));
                }

                // Opening the BasicChestPurchase01 pack completes the StoreFTUEBuyChest flow step
                // if it isn't already complete.
                if (justOpeneddPack != null && justOpeneddPack.Name == "BasicChestPurchase01")
                {
                    if (!playerMeta.IsFlowProgressComplete(FlowProgress.StoreFTUEBuyChest))
                    {
                        playerMeta.CompleteForcedFlowProgress(FlowProgress.StoreFTUEBuyChest);
                    }
                }

                playerMeta.IncrementNumNewCards(Results);

                playerMeta.Save(overrideCommandProtection:true);

                FServerPlatformManager manager = metaManager.GetServerPlatformManager();
                if (manager != null)
                {
                    // Collects the CardDBID of each card change; this is sent only when a server
                    // platform manager exists.
                    List<int> rarityDBIDs = Results.Where(x => x is FMetaChangeCard).Select(mcCard => (mcCard as FMetaChangeCard).CardDBID).ToList();
                    manager.SendRequestPushRareCardNotification(metaManager.GetSession().AccountId, rarityDBIDs);
                }

                return openPackResult;
            }
            else if (Results == null)
            {
                string errorMessage = string.Format("Pack with DBID={0}, Seed={1} does not exist. ", PackDBID, Seed);
                // Example message: "Pack with DBID=7, Seed=42 does not exist. Player's packs: [3,
                // 10], [5, 11]".
                if (playerMeta.Packs.Count == 0)
                {
                    errorMessage += "Player has no packs.";
                }

                else
                {
                    errorMessage += "Player's packs: ";
                    string[] packInfos = playerMeta.Packs.Select((pack) => string.Format("[{0}, {1}]", pack.DBID, pack.Seed)).ToArray();
                    errorMessage += String.Join(", ", packInfos);
                }

                return Result(FMetaCommandValidity.InvalidPack, errorMessage);
            }


            return Result(FMetaCommandValidity.InvalidPack, "Pack with DBID={0}, Seed={1} exists, but rolled no items", PackDBID, Seed);
        }

        override protected bool ChildBinRead(FBinReader reader)
        {
            // The version is read but doesn't affect which fields follow.
            var version = reader.ReadUInt();
            PackDBID = reader.ReadUInt();
            Seed = reader.ReadInt();

            return true;
        }

        override protected void ChildBinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentBinaryVersion);
            writer.Write(PackDBID);
            writer.Write(Seed);
        }
    }
}
