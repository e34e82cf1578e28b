/*
 * Converts all seals into ink, including seals tied up in crafting stations that have a recipe
 * set. Each such station's recipe seal slots are added to the tally, and the station is cleared
 * and updated. The tally is priced by rarity through GameVariables.SealInk, every seal entry is
 * removed, and FMetaCommandConvertExtraCards.Convert grants the ink and saves.
 */
using System.Collections.Generic;
using System.Linq;

namespace TangoMeta
{
	/// <summary>
	/// Converts every seal, and the seals of each recipe still crafting (that station is emptied), into ink by the
	/// seal's rarity. The result is an FMetaCommandConvertExtraCardsResult.
	/// </summary>
	public class FMetaCommandConvertSealsToInk : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FMetaCommandDelta delta = new FMetaCommandDelta();
			// Pairs of rarity DBID and count; only positive counts are priced.
			List<KeyValuePair<int, int>> seals = playerMeta.Seals.Where(s => s.Value > 0).ToList();
			// A RecipeDBID below 0 means no recipe; the stations are listed first, so clearing
			// them does not disturb the query.
			foreach (FCraftingStation station in playerMeta.OwnedCraftingStations.Values.Where(s => s.RecipeDBID >= 0).ToList())
			{
				FProtoRecipe recipe = FMeta.CraftingManager.GetProtoRecipeByDBID(station.RecipeDBID);
				if (recipe != null)
					seals.AddRange(recipe.RecipeSlots.Where(s => s.ResourceName == "Seal").Select(s => new KeyValuePair<int, int>(s.RarityDBID, s.Count)));
				station.Clear();
				playerMeta.UpdateStation(station, delta);
			}
			int ink = 0;
			foreach (KeyValuePair<int, int> seal in seals)
			{
				int sealInk;
				FMeta.GameVariables.SealInk.TryGetValue(seal.Key, out sealInk);
				// Example: 4 held seals of a rarity worth 5, plus a recipe slot of 2 such seals,
				// give 30 ink; a rarity with no price adds 0.
				ink += seal.Value * sealInk;
			}
			// Removes every seal entry, including entries with a count of 0.
			foreach (int rarityDBID in playerMeta.Seals.Keys.ToList())
				playerMeta.ApplyChange(new FMetaChangeSeal { Verb = MetaChangeVerb.Remove, RarityDBID = rarityDBID }, delta);
			return FMetaCommandConvertExtraCards.Convert(playerMeta, ink, delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
		}
	}
}
