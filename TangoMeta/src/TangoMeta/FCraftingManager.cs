using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace TangoMeta
{
	public class FProtoCraftingStation
	{
		public string Name { get; set; }
		public uint DBID { get; set; }
		/// <summary>How many crafts a new station allows; below 0 unlimited.</summary>
		public int Uses { get; set; }
		public int CraftSeconds { get; set; }
	}

	/// <summary>A fusion station: it fuses Shards shards of a card into the card in FuseSeconds.</summary>
	public class FProtoFusionStation
	{
		public string Name { get; set; }
		public uint DBID { get; set; }
		public int Shards { get; set; }
		public int FuseSeconds { get; set; }
	}

	/// <summary>One ingredient of a recipe: Count of a resource (Gold, Gems, Ink) or of the seals of a rarity.</summary>
	public class FProtoRecipeSlot
	{
		public string ResourceName { get; set; }
		public int Count { get; set; }
		public int RarityDBID { get; set; }
	}

	/// <summary>A recipe; with SpecificCard the player picks the card, of rarity DBID SpecificRarity.</summary>
	public class FProtoRecipe
	{
		public string Name { get; set; }
		public int DBID { get; set; }
		public bool SpecificCard { get; set; }
		public int SpecificRarity { get; set; }
		public List<FProtoRecipeSlot> RecipeSlots { get; set; }

		/// <summary>The text between two ingredients of a cost.</summary>
		public const string cIngredientSpacing = "  ";

		/// <summary>The ingredients as rich text, e.g. "3 &lt;image name='SealRarity1.32.png'/&gt;  10 &lt;image name='IconInk.32.png'/&gt;".</summary>
		public string GetCraftingItemCostString()
		{
			return string.Join(cIngredientSpacing, RecipeSlots.Select(s => string.Format("{0} <image name='{1}.32.png'/>", s.Count, s.ResourceName == "Seal" ? "SealRarity" + s.RarityDBID : "Icon" + s.ResourceName)));
		}
	}

	/// <summary>An egg; StationDBID names the station proto it hatches at (0: any).</summary>
	public class FProtoEgg
	{
		public string Name { get; set; }
		public int DBID { get; set; }
		public uint StationDBID { get; set; }
		public bool SpecificCard { get; set; }

		/// <summary>How long the egg takes: its station's craft time (0 when it may hatch at any station).</summary>
		public int HatchTimeInSeconds
		{
			get
			{
				FProtoCraftingStation station = StationDBID == 0 ? null : FMeta.CraftingManager.GetProtoCraftingStation(StationDBID);
				return station == null ? 0 : station.CraftSeconds;
			}
		}
	}

	/// <summary>The crafting catalogue (Crafting.xml): stations, fusion stations, recipes and eggs.</summary>
	public class FCraftingManager
	{
		readonly List<FProtoCraftingStation> mStations = new List<FProtoCraftingStation>();
		readonly List<FProtoFusionStation> mFusionStations = new List<FProtoFusionStation>();
		readonly List<FProtoRecipe> mRecipes = new List<FProtoRecipe>();
		readonly List<FProtoEgg> mEggs = new List<FProtoEgg>();

		public bool LoadXml(XmlElement root)
		{
			foreach (XmlElement element in FMeta.Elements(root, "CraftingStation"))
				mStations.Add(new FProtoCraftingStation { Name = element.GetAttrib("Name"), DBID = element.GetAttrib("DBID", 0u), Uses = element.GetAttrib("Uses", -1), CraftSeconds = element.GetAttrib("CraftSeconds", 0) });
			foreach (XmlElement element in FMeta.Elements(root, "FusionStation"))
				mFusionStations.Add(new FProtoFusionStation { Name = element.GetAttrib("Name"), DBID = element.GetAttrib("DBID", 0u), Shards = element.GetAttrib("Shards", 1), FuseSeconds = element.GetAttrib("FuseSeconds", 0) });
			foreach (XmlElement element in FMeta.Elements(root, "Recipe"))
				mRecipes.Add(new FProtoRecipe
				{
					Name = element.GetAttrib("Name"),
					DBID = element.GetAttrib("DBID", 0),
					SpecificCard = element.GetAttrib("SpecificCard", false),
					SpecificRarity = element.GetAttrib("SpecificRarity", 0),
					RecipeSlots = FMeta.Elements(element, "Slot").Select(s => new FProtoRecipeSlot { ResourceName = s.GetAttrib("Resource"), Count = s.GetAttrib("Count", 0), RarityDBID = s.GetAttrib("RarityDBID", 0) }).ToList(),
				});
			foreach (XmlElement element in FMeta.Elements(root, "Egg"))
				mEggs.Add(new FProtoEgg { Name = element.GetAttrib("Name"), DBID = element.GetAttrib("DBID", 0), StationDBID = element.GetAttrib("Station", 0u), SpecificCard = element.GetAttrib("SpecificCard", false) });
			return mStations.Count > 0;
		}

		public List<FProtoCraftingStation> CraftingStations { get { return mStations; } }
		public FProtoCraftingStation GetProtoCraftingStation(uint dbid) { return mStations.FirstOrDefault(s => s.DBID == dbid); }
		public FProtoCraftingStation GetProtoCraftingStation(string name) { return mStations.FirstOrDefault(s => s.Name == name); }
		public FProtoFusionStation GetProtoFusionStation(uint dbid) { return mFusionStations.FirstOrDefault(s => s.DBID == dbid); }
		public FProtoFusionStation GetProtoFusionStation(string name) { return mFusionStations.FirstOrDefault(s => s.Name == name); }
		public FProtoRecipe GetProtoRecipeByDBID(int dbid) { return mRecipes.FirstOrDefault(r => r.DBID == dbid); }
		public FProtoEgg GetProtoEggByDBID(int dbid) { return mEggs.FirstOrDefault(e => e.DBID == dbid); }
	}
}
