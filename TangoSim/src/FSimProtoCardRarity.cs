using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TangoMeta;

namespace TangoSim
{
	/// <summary>
	/// A card rarity (Rarity elements of Cards.xml): its name, DBID (the rarity plus one), the colour its
	/// name shows in, and how many shards a guild donation request for such a card collects.
	/// </summary>
	public class FSimProtoCardRarity
	{
		public int Rarity { get; set; }
		public int DBID { get; set; }
		public string Name { get; set; }
		public string ColorString { get; set; }
		public int DonationsEarnedCap { get; set; }
	}

	public static partial class FSimProtoCardManager
	{
		static List<FSimProtoCardRarity> sRarities = new List<FSimProtoCardRarity>();

		static void LoadRarities(XmlElement root)
		{
			sRarities = FMeta.Elements(root, "Rarity").Select(e => new FSimProtoCardRarity
			{
				Rarity = e.GetAttrib("Rarity", 0),
				DBID = e.GetAttrib("Rarity", 0) + 1,
				Name = e.GetAttrib("Name"),
				ColorString = e.GetAttrib("Color"),
				DonationsEarnedCap = e.GetAttrib("DonationsEarnedCap", 0),
			}).ToList();
		}

		/// <summary>
		/// The rarity of a card's Rarity value, or null.
		/// </summary>
		public static FSimProtoCardRarity GetCardRarity(int rarity) { return sRarities.FirstOrDefault(r => r.Rarity == rarity); }

		public static FSimProtoCardRarity GetCardRarity(string name) { return sRarities.FirstOrDefault(r => r.Name == name); }

		/// <summary>
		/// The cards whose rarity has that DBID.
		/// </summary>
		public static List<FSimProtoCard> GetProtoCardsByRarity(int rarityDBID)
		{
			return sCards.Where(c => c.Rarity + 1 == rarityDBID).ToList();
		}
	}
}
