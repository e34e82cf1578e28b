/*
 * Validates and carries out a store purchase of one or more card packs paid for in gold or gems,
 * and serializes the command by pack database ID. ExecuteInternal checks the pack name, quantity,
 * proto pack, cost, experiment availability and sale eligibility. It then applies any sale price,
 * multiplies the costs by the quantity with overflow checking, checks balances, spends currency,
 * adds each pack, and records stats and spend timestamps before saving. Each rejection returns a
 * Result with a validity code and a message. ChildBinWrite stores the pack's DBID instead of its
 * name, and ChildBinRead maps it back through the proto pack manager.
 */
using System;
using BXPCoreUtil;

namespace TangoMeta
{
    public class FMetaCommandBuyPack : FMetaCommand
    {
        /// <summary>
        /// Written as the first field of the payload; ChildBinRead reads it and discards it.
        /// </summary>
        private const uint cCurrentBinaryVersion = 0;

        public string PackName { get; set; }
        public int Quantity { get; set; }

        public FMetaCommandBuyPack()
        {
        }

        public FMetaCommandBuyPack(string packName, int quantity)
        {
            PackName = packName;
            Quantity = quantity;
        }

        override public ExecutionStrategy GetExecutionStrategy()
        {
            // Purchases use the MasterOnly strategy, while the grant and crafting commands in this
            // program return Predicted.
            return ExecutionStrategy.MasterOnly;
        }

        override protected AwardProvider GetAwardProvider()
        {
            return AwardProvider.InGameStore;
        }

        override protected FMetaCommandResult ExecuteInternal()
        {
            if (!FCoreUtil.Valid(PackName))
            {
                return Result(FMetaCommandValidity.InvalidPack, "Pack name is not valid");
            }

            // Zero and negative quantities are rejected, so the cost multiplication below never
            // flips the sign of a cost.
            if (Quantity <= 0)
            {
                return Result(FMetaCommandValidity.GenericError, "Invalid quantity");
            }

            FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(PackName);
            if (protoPack == null)
            {
                return Result(FMetaCommandValidity.InvalidPack, "Pack '{0}' does not exist", PackName);
            }

            // A pack with neither a Gold nor a Gems cost can't be bought through this command.
            if (protoPack.HasCostSpecified == false)
            {
                return Result(FMetaCommandValidity.InvalidPack, "Pack '{0}' cannot be purchased because it has no Gold or Gems cost specified.", PackName);
            }

            FMetaManager metaManager = GetMetaManager();
            FStatsManager statsManager = metaManager.GetStatsManager();
            FPlayerMeta playerMeta = metaManager.GetPlayerMeta();

            // The experiment name is derived from the pack name. A null variant means the player
            // has no such experiment, and the pack stays available.
            FExperimentVariant varianTangoStoreItemAvailable = playerMeta.GetExperimentVariant(FMetaProtoPack.GetExperimentNameForStoreItemAvailable(protoPack.Name));
            if (varianTangoStoreItemAvailable != null)
            {
                bool available = true;
                // If the variant value can't be read, the pack falls back to available, so only an
                // explicit false value blocks the sale.
                if (!varianTangoStoreItemAvailable.GetVariantValue(out available, available))
                {
                    available = true;
                }

                if (!available)
                {
                    return Result(FMetaCommandValidity.InvalidPack, "Pack '{0}' cannot be purchased because it is not available at this time.", PackName);
                }
            }

            // A single-purchase pack already bought, one at its purchase limit or above the player's level is not sold.
            if (!FMetaProtoPackManager.IsItemAvailableForSale(playerMeta, statsManager, protoPack))
            {
                return Result(FMetaCommandValidity.InvalidPack, "Pack '{0}' is not for sale to this player", PackName);
            }

            // These are the base costs; the sale lookup below may replace one of them.
            int goldCost = protoPack.GoldCost;
            int gemsCost = protoPack.GemsCost;

            int unmodifiedPrice = 0;
            int discountedPrice = 0;
            ResourceType currency = ResourceType.None;
            // When a sale applies, the discounted price replaces only the cost in the returned
            // currency. For example, a 200-gem pack on sale for 150 gems costs 150 gems, and its
            // gold cost keeps its proto value.
            bool priceOverridden = FMetaProtoPackManager.GetItemSaleInfo(metaManager, protoPack.Name, out unmodifiedPrice, out discountedPrice, out currency);
            if (priceOverridden)
            {
                if (currency == ResourceType.Gems)
                {
                    gemsCost = discountedPrice;
                }

                if (currency == ResourceType.Gold)
                {
                    goldCost = discountedPrice;
                }
            }

            try
            {
                // checked makes an int overflow throw. For example, 1000 gems times a Quantity of
                // 3,000,000 is 3,000,000,000, which is above int.MaxValue (2,147,483,647), so the
                // request is rejected as InsufficientResources.
                checked
                {
                    gemsCost *= Quantity;
                    goldCost *= Quantity;
                }
            }

            catch (OverflowException)
            {
                return Result(FMetaCommandValidity.InsufficientResources, "{0} of pack '{1}' costs {2} Gold, or {3} Gems? Nice try.", Quantity, PackName, goldCost * Quantity, gemsCost * Quantity);
            }

            // A pack may cost both currencies, and both balances have to cover their share.
            if (playerMeta.Gold < goldCost)
            {
                return Result(FMetaCommandValidity.InsufficientResources, "{0} of pack '{1}' costs {2} Gold, but player only has {3} Gold", Quantity, PackName, goldCost, playerMeta.Gold);
            }

            if (playerMeta.Gems < gemsCost)
            {
                return Result(FMetaCommandValidity.InsufficientResources, "{0} of pack '{1}' costs {2} Gems, but player only has {3} Gems", Quantity, PackName, gemsCost, playerMeta.Gems);
            }

            FAwardContext awardContext = GetAwardContext();
            // The award context records one cost only, and gems take precedence when both costs
            // are positive.
            if (gemsCost > 0)
            {
                awardContext.SetCost(AwardCurrencyType.Gems, gemsCost);
            }
            else if (goldCost > 0)
            {
                awardContext.SetCost(AwardCurrencyType.Gold, goldCost);
            }

            awardContext.PushSource(FAwardSource.CreateGeneric(AwardSource.StorePurchase));
            awardContext.SetPackDBID(protoPack.DBID);

            // success accumulates across every spend and pack add. Any false skips the delta and
            // falls through to the internal error at the end.
            bool success = true;
            FMetaCommandDelta delta = new FMetaCommandDelta();

            if (goldCost > 0)
            {
                success &= playerMeta.SpendGold(goldCost);
            }

            if (gemsCost > 0)
            {
                success &= playerMeta.SpendGems(gemsCost);
            }

            if (success)
            {
                if (goldCost > 0)
                {
                    delta.AddGoldChange(-goldCost);
                }

                if (gemsCost > 0)
                {
                    delta.AddGemsChange(-gemsCost);
                }

                int numPacksAdded = 0;
                // Adds one pack per unit of Quantity, each with a fresh random seed, and stops at
                // the first AddPack that fails.
                while (success && numPacksAdded < Quantity)
                {
                    if (playerMeta.AddPack(PackName, FRandom.Generic.NextInt()))
                    {
                        // Takes the last entry of Packs as the pack that was just added.
                        delta.AddNewPack(playerMeta.Packs[playerMeta.Packs.Count - 1]);
                        // The stat is bumped once per pack, so a Quantity of 3 adds 3.
                        statsManager.Increment("CardPacksBought", PackName, 1);
                        numPacksAdded++;
                    }

                    else
                    {
                        success = false;
                    }
                }

                if (success)
                {
                    // The delta carries the stat's resulting total for this pack name, not the
                    // size of this increment.
                    delta.StatsChanges.Add(new FStatsChange { StatName = "CardPacksBought", Key = PackName, Value = statsManager.PlayerStatsReadable.CardPacksBought[PackName] });
                    DateTime spendTime = DateTime.UtcNow;

                    if (goldCost > 0)
                    {
                        // DateTime.MinValue means the timestamp was never set, so the first-spend
                        // time is written once while the last-spend time updates on every
                        // purchase.
                        if (statsManager.PlayerStatsReadable.FirstSoftCurrencySpendOnLocalTime == DateTime.MinValue)
                        {
                            statsManager.SetTimestamp("FirstSoftCurrencySpendOnLocalTime", spendTime);
                        }

                        statsManager.SetTimestamp("LastSoftCurrencySpendOnLocalTime", spendTime);
                    }

                    if (gemsCost > 0)
                    {
                        if (statsManager.PlayerStatsReadable.FirstHardCurrencySpendOnLocalTime == DateTime.MinValue)
                        {
                            statsManager.SetTimestamp("FirstHardCurrencySpendOnLocalTime", spendTime);
                        }

                        statsManager.SetTimestamp("LastHardCurrencySpendOnLocalTime", spendTime);
                    }

                    // Saves only after spending, adding packs and updating stats have all
                    // succeeded.
                    playerMeta.Save(overrideCommandProtection:true);

                    return Success(delta);
                }
            }

            // Reached when a spend or a pack add failed.
            return Result(FMetaCommandValidity.InternalError, "Unknown issue purchasing pack '{0}'", PackName);
        }

        override protected bool ChildBinRead(FBinReader reader)
        {
            reader.ReadUInt(); // version

            bool ok = true;

            // The pack travels as its DBID. An unknown DBID logs an error and makes the read
            // return false, but Quantity is still read so the stream stays aligned.
            uint PackDBID = reader.ReadUInt();
            FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(PackDBID);
            if (protoPack != null)
            {
                PackName = protoPack.Name;
            }
            else
            {
                FCoreUtil.Error("FMetaCommandBuyPack.ChildBinRead is unable to obtain proto pack from DBID '{0}'", PackDBID);
                ok = false;
            }

            Quantity = reader.ReadInt();

            return ok;
        }

        override protected void ChildBinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentBinaryVersion);

            // If the name has no proto pack, the error is logged and 0 is written in place of the
            // DBID, so the field layout doesn't change.
            uint PackDBID = 0;
            FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(PackName);
            if (protoPack != null)
            {
                PackDBID = protoPack.DBID;
            }
            else
            {
                FCoreUtil.Error("FMetaCommandBuyPack.ChildBinWrite is unable to obtain a proto pack from name '{0}'", PackName);
            }

            writer.Write(PackDBID);
            writer.Write(Quantity);
        }
    }
}
