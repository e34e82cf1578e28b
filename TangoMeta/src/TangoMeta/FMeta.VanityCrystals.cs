using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace TangoMeta
{
	/// <summary>The catalogue's vanity crystals and the champion rank test.</summary>
	public static partial class FMeta
	{
		static FVanityManager sVanityManager;

		/// <summary>The vanity crystals (VanityCrystals.xml beside the other catalogue files), loaded on first use.</summary>
		public static FVanityManager VanityManager
		{
			get
			{
				if (sVanityManager == null)
				{
					sVanityManager = new FVanityManager();
					XmlDocument document = new XmlDocument();
					string path = Path.Combine(AppContext.BaseDirectory, "Data", "Meta", "VanityCrystals.xml");
					if (File.Exists(path))
					{
						document.Load(path);
						sVanityManager.LoadXml(document.DocumentElement);
					}
				}
				return sVanityManager;
			}
		}

		/// <summary>Whether a ranked score reaches the champion rank.</summary>
		public static bool IsChampionRank(int rankedScore)
		{
			int rank, points;
			bool champion;
			GetRank(rankedScore, out rank, out points, out champion);
			return champion;
		}
	}

	/// <summary>A vanity crystal a player can show: its DBID, name (a string key) and icon.</summary>
	public class FMetaProtoVanityCrystal
	{
		public int DBID { get; set; }
		public string Name { get; set; }
		public string Icon { get; set; }
	}

	public class FVanityManager
	{
		public List<FMetaProtoVanityCrystal> VanityCrystalList { get; private set; } = new List<FMetaProtoVanityCrystal>();

		public bool LoadXml(XmlElement root)
		{
			VanityCrystalList = FMeta.Elements(root, "VanityCrystal").Select(e => new FMetaProtoVanityCrystal
			{
				DBID = e.GetAttrib("DBID", 0), Name = e.GetAttrib("Name"), Icon = e.GetAttrib("Icon"),
			}).ToList();
			return VanityCrystalList.Count > 0;
		}

		public FMetaProtoVanityCrystal GetProtoVanityCrystal(int dbid) { return VanityCrystalList.FirstOrDefault(c => c.DBID == dbid); }
	}
}
