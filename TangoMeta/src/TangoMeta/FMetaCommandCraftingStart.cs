/*
 * Starts crafting a recipe or an egg at one of the player's crafting stations. ExecuteInternal
 * checks the managers and the station (found, uses left, proto defined, ready). It then validates
 * the recipe when RecipeDBID is non-negative, otherwise the egg, including a specific card when
 * either one asks for it. Next it pushes a crafting award source, starts crafting under the award
 * context's transaction ID, updates ink-spend timestamps and saves, and for recipes sends
 * analytics. Version 1 of the payload added CardDBID, so ChildBinRead reads that field only from
 * payloads of version 1 or later.
 */
using System;
using System.Linq;
using BXPCoreUtil;
using TangoSim;

namespace TangoMeta
{
    public class FMetaCommandCraftingStart : FMetaCommand
    {
        /// <summary>
        /// Version 1 added CardDBID; version 0 payloads end after CraftingSlot.
        /// </summary>
        private const uint cCurrentBinaryVersion = 1;

        public string StationGUID { get; set; }
        /// <summary>
        /// RecipeDBID and EggDBID use a negative value to mean none.
        /// </summary>
        public int RecipeDBID { get; set; }
        public int EggDBID { get; set; }
        public int CraftingSlot { get; set; }
        public int CardDBID { get; set; }

        public FMetaCommandCraftingStart()
        {
        }

        public FMetaCommandCraftingStart(string stationGUID, int recipeDBID, int eggDBID, int cardDBID, int craftingSlot)
        {
            StationGUID = stationGUID;
            RecipeDBID = recipeDBID;
            EggDBID = eggDBID;
            CraftingSlot = craftingSlot;
            CardDBID = cardDBID;
        }

        override public ExecutionStrategy GetExecutionStrategy()
        {
            return ExecutionStrategy.Predicted;
        }

        override protected AwardProvider GetAwardProvider()
        {
            return AwardProvider.Crafting;
        }

        override protected FMetaCommandResult ExecuteInternal()
        {
            FMetaManager metaManager = GetMetaManager();
            if (metaManager == null)
            {
                return Result(FMetaCommandValidity.InternalError, "MetaManager is null.");
            }

            FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
            if (playerMeta == null)
            {
                return Result(FMetaCommandValidity.InternalError, "MetaManager is null.");
            }

            FStatsManager statsManager = metaManager.GetStatsManager();
            if (statsManager == null)
            {
                return Result(FMetaCommandValidity.InternalError, "StatsManager is null.");
            }

            // Rejects the command when both IDs are negative. When both are non-negative, the
            // recipe branch below takes precedence over the egg.
            if (RecipeDBID < 0 && EggDBID < 0)
            {
                return Result(FMetaCommandValidity.InvalidCraftData, "Need to have a recipe or an egg to craft");
            }

            FCraftingStation craftingStation = playerMeta.GetCraftingStation(StationGUID);
            if (craftingStation == null)
            {
                return Result(FMetaCommandValidity.InvalidCraftingStation, "Crafting Station is invalid");
            }

            if (craftingStation.Uses == 0)
            {
                return Result(FMetaCommandValidity.InvalidCraftingStation, "Crafting Station has no uses left");
            }

            if (craftingStation.ProtoCraftingStation == null)
            {
                return Result(FMetaCommandValidity.InvalidCraftingStation, "Crafting Station has no proto station defined");
            }

            if (!craftingStation.ReadyToUse)
            {
                return Result(FMetaCommandValidity.InvalidCraftingStation, "Crafting Station {0} is not ready to use", craftingStation.ProtoCraftingStation.Name);
            }

            FProtoRecipe protoRecipe = null;
            FProtoEgg protoEgg = null;
            FSimProtoCard protoCard = null;

            if (RecipeDBID >= 0)
            {
                FProtoRecipe recipe = TangoMeta.FMeta.CraftingManager.GetProtoRecipeByDBID(RecipeDBID);
                if (recipe == null)
                {
                    return Result(FMetaCommandValidity.InvalidCraftData, "Could not find proto recipe with DBID {0}", RecipeDBID);
                }

                // If we don't have enough resources we can't craft it.
                string error = string.Empty;
                // CanCraftRecipe fills error with the reason, and that reason becomes the result
                // message.
                if (!playerMeta.CanCraftRecipe(recipe, out error))
                {
                    return Result(FMetaCommandValidity.InsufficientResources, error);
                }

                if (recipe.SpecificCard == true)
                {
                    protoCard = TangoSim.FSimProtoCardManager.GetProtoCardByDBID(CardDBID);
                    // A card's Rarity is one below the recipe's SpecificRarity. For example, a
                    // recipe with SpecificRarity 3 accepts only cards with Rarity 2.
                    if (protoCard == null || protoCard.UseableInPlayerDecks == false || protoCard.Rarity + 1 != recipe.SpecificRarity)
                    {
                        return Result(FMetaCommandValidity.InvalidCraftData, "Recipe '{0}' wants a specific card but card with DBID '{1}' was not valid", recipe.Name, CardDBID);
                    }
                }

                protoRecipe = recipe;
            }
            else if (EggDBID >= 0)
            {
                FProtoEgg egg = TangoMeta.FMeta.CraftingManager.GetProtoEggByDBID(EggDBID);
                if (egg == null)
                {
                    return Result(FMetaCommandValidity.InvalidCraftData, "Could not find proto egg with DBID {0}", EggDBID);
                }

                // An egg type that is missing from the Eggs dictionary counts as zero eggs.
                int count = 0;
                if (playerMeta.Eggs.ContainsKey(EggDBID))
                {
                    count = playerMeta.Eggs[EggDBID];
                }

                if (count <= 0)
                {
                    return Result(FMetaCommandValidity.InsufficientResources, "No eggs of type '{0}' to craft", egg.Name);
                }

                // If we don't have the right crafting station we can't craft this egg.
                string error = string.Empty;
                // The result message names the station and the egg instead of passing on the error
                // text.
                if (!craftingStation.CanCraftEgg(egg, out error))
                {
                    string stationName = "Unknown";
                    if (craftingStation.ProtoCraftingStation != null)
                    {
                        stationName = craftingStation.ProtoCraftingStation.Name;
                    }

                    return Result(FMetaCommandValidity.InvalidCraftData, "Crafting station '{0}' can not craft egg '{1}'", stationName, egg.Name);
                }

                // Unlike the recipe path, the egg's specific card only has to exist and be usable
                // in player decks; its rarity isn't checked.
                if (egg.SpecificCard == true)
                {
                    protoCard = TangoSim.FSimProtoCardManager.GetProtoCardByDBID(CardDBID);
                    if (protoCard == null || protoCard.UseableInPlayerDecks == false)
                    {
                        return Result(FMetaCommandValidity.InvalidCraftData, "Egg '{0}' wants a specific card but no card with DBID '{1}' was found", egg.Name, CardDBID);
                    }
                }

                protoEgg = egg;
            }

            // The TransactionID from this context is passed to the start call and to both
            // analytics sends below.
            FAwardContext awardContext = GetAwardContext();
            awardContext.PushSource(FAwardSource.CreateGeneric(AwardSource.Crafting));

            if (protoRecipe != null)
            {
                if (!playerMeta.StartCraftingRecipe(craftingStation.StationGUID, protoRecipe, protoCard, CraftingSlot, awardContext.TransactionID))
                {
                    return Result(FMetaCommandValidity.InvalidCraftData, "Crafting station '{0}' could not start crafting recipe '{1}'", craftingStation.ProtoCraftingStation.Name, protoRecipe.Name);
                }
            }
            else if (protoEgg != null)
            {
                if (!playerMeta.StartCraftingEgg(craftingStation.StationGUID, protoEgg, protoCard, CraftingSlot, awardContext.TransactionID))
                {
                    return Result(FMetaCommandValidity.InvalidCraftData, "Crafting station '{0}' could not start crafting egg '{1}'", craftingStation.ProtoCraftingStation.Name, protoEgg.Name);
                }
            }
            else
            {
                return Result(FMetaCommandValidity.InvalidCraftData, "Tried to craft something but don't know what to craft");
            }

            if (protoRecipe != null)
            {
                // Ink counts as spent when any recipe slot names the resource "Ink" with a
                // positive count.
                if (protoRecipe.RecipeSlots.Any(x => x.ResourceName == "Ink" && x.Count > 0))
                {
                    // The first-spend timestamp is written only while it still holds
                    // DateTime.MinValue; the last-spend timestamp updates every time.
                    if (statsManager.PlayerStatsReadable.FirstInkSpendOnLocalTime == DateTime.MinValue)
                    {
                        statsManager.SetTimestamp("FirstInkSpendOnLocalTime", DateTime.UtcNow);
                    }

                    statsManager.SetTimestamp("LastInkSpendOnLocalTime", DateTime.UtcNow);
                }
            }

            // State is saved before any analytics are sent.
            playerMeta.Save(overrideCommandProtection: true);

            //-----------------------------------------------------------
            // Tango Crafting Recipe Detail

            if (protoRecipe != null)
            {
                int count = protoRecipe.RecipeSlots.Count;
                for (int i = 0; i < count; ++i)
                {
                    FProtoRecipeSlot slot = protoRecipe.RecipeSlots[i];

                    // Seals.
                    {
                        // Negative slot counts are reported as 0, so a Count of -1 sends 0 and a
                        // Count of 4 sends 4.
                        uint quantity = 0;
                        if (slot.Count > 0)
                        {
                            quantity = (uint)slot.Count;
                        }

                        // Sends one Seal detail fact per recipe slot, with that slot's rarity
                        // DBID.
                        AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoCraftingRecipeDetail(metaManager, awardContext.TransactionID, RecipeIngredientType.Seal.ToString(), RecipeIngredientType.Seal, slot.RarityDBID, quantity);
                    }
                }

                // Tango Crafting
                {
                    uint craftingStationDBID = craftingStation.ProtoCraftingStation.DBID;
                    ulong craftingStationGDBID = 0;
                    // The crafting fact is sent only when a GDBID can be resolved for the
                    // station's DBID.
                    if (FItemGDBIDHelper.GetGDBID(MetaChangeEntity.CraftingStation, craftingStationDBID, ref craftingStationGDBID))
                    {
                        AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoCrafting(metaManager, awardContext.TransactionID, craftingStationDBID, craftingStationGDBID, protoRecipe.DBID, protoRecipe.Name, true);
                    }
                }
            }

            return Success(null);
        }

        override protected bool ChildBinRead(FBinReader reader)
        {
            // For version 0 payloads CardDBID isn't read and keeps its default of 0.
            uint version = reader.ReadUInt();

            StationGUID = reader.ReadNullableString();
            RecipeDBID = reader.ReadInt();
            EggDBID = reader.ReadInt();
            CraftingSlot = reader.ReadInt();

            if (version >= 1)
            {
                CardDBID = reader.ReadInt();
            }

            return true;
        }

        override protected void ChildBinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentBinaryVersion);

            writer.WriteNullableString(StationGUID);
            writer.Write(RecipeDBID);
            writer.Write(EggDBID);
            writer.Write(CraftingSlot);
            // CardDBID is always written, which matches the version 1 layout.
            writer.Write(CardDBID);
        }
    }
}
