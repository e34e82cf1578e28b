using System.Collections.Generic;
using System.Linq;
using TangoSim;

namespace TangoMeta
{
	/// <summary>
	/// The cards a craft that names no card offers to choose from: deck cards of the recipe's rarity (any for an egg),
	/// rolled from the craft's transaction ID, so asking again offers the same. The server answers, as its
	/// transaction ID is the one that counts.
	/// </summary>
	public class FMetaCommandCraftingGetChoices : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string StationGUID { get; set; }

		public FMetaCommandCraftingGetChoices()
		{
		}

		public FMetaCommandCraftingGetChoices(string stationGUID)
		{
			StationGUID = stationGUID;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.Crafting; }

		/// <summary>The choices of the station's craft; none when it crafts nothing or its card is chosen.</summary>
		public static List<FSimProtoCard> GetChoices(FCraftingStation station)
		{
			if (station == null || station.ReadyToUse || station.CardDBID != 0)
				return new List<FSimProtoCard>();
			FProtoRecipe recipe = FMeta.CraftingManager.GetProtoRecipeByDBID(station.RecipeDBID);
			int rarityDBID = recipe == null ? 0 : recipe.SpecificRarity > 0 ? recipe.SpecificRarity : recipe.RecipeSlots.Select(s => s.RarityDBID).DefaultIfEmpty(0).Max();
			List<FSimProtoCard> candidates = FSimProtoCardManager.Cards.Where(c => c.UseableInPlayerDecks && (rarityDBID == 0 || c.Rarity + 1 == rarityDBID)).ToList();
			FRandom random = new FRandom((int)station.TransactionID);
			List<FSimProtoCard> choices = new List<FSimProtoCard>();
			while (choices.Count < FMeta.GameVariables.CraftingChoices && candidates.Count > 0)
			{
				int pick = random.RangeIntExclusive(0, candidates.Count);
				choices.Add(candidates[pick]);
				candidates.RemoveAt(pick);
			}
			return choices;
		}

		protected override FMetaCommandResult ExecuteInternal()
		{
			FCraftingStation station = GetMetaManager().GetPlayerMeta().GetCraftingStation(StationGUID);
			List<FSimProtoCard> choices = GetChoices(station);
			if (choices.Count == 0)
				return Result(FMetaCommandValidity.InvalidCraftingStation, "Crafting station '{0}' has no card to choose", StationGUID);
			List<FMetaChange> cards = choices.Select(c => (FMetaChange)new FMetaChangeCard { Verb = MetaChangeVerb.Increment, CardName = c.Name, CardDBID = c.DBID, Quantity = 1 }).ToList();
			return new FMetaCommandCraftingGetChoicesResult(cards, station.CraftingSlot);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			StationGUID = reader.ReadNullableString();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(StationGUID);
		}
	}
}
