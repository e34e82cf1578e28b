using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace TangoMeta
{
	/// <summary>The ranks a ranked score reaches, and the campaign and challenge level catalogue (Levels.xml).</summary>
	public static partial class FMeta
	{
		/// <summary>The DBID of the level set a map name (or a level set's name) belongs to; 0 for none.</summary>
		public static int GetMapDBIDFromMapName(string mapName) { return LevelDefManager.GetLevelSetDBID(mapName); }

		/// <summary>Each rank spans this many points of ranked score.</summary>
		public const int cRankPoints = 100;
		/// <summary>The top rank, champion: the score above its start is its points, without limit.</summary>
		public const int cChampionRank = 20;

		public static FMetaLevelDefManager LevelDefManager { get; private set; }

		/// <summary>The rank of a ranked score: 1 from 0 points, one more each cRankPoints, up to the champion rank.</summary>
		public static int GetRank(int rankedScore)
		{
			int rank, points;
			bool champion;
			GetRank(rankedScore, out rank, out points, out champion);
			return rank;
		}

		public static void GetRank(int rankedScore, out int rank, out int points, out bool champion)
		{
			int score = System.Math.Max(0, rankedScore);
			rank = System.Math.Min(cChampionRank, 1 + score / cRankPoints);
			champion = rank == cChampionRank;
			points = score - (rank - 1) * cRankPoints;
		}

		/// <summary>How far the points are through a rank, 0 to 1.</summary>
		public static float GetRankProgress(int points) { return System.Math.Max(0f, System.Math.Min(1f, points / (float)cRankPoints)); }

		/// <summary>The rank icon shown before a match, and the rank, for a ranked score.</summary>
		public static string GetPregameRankIconForRankedScore(int rankedScore, out int rank)
		{
			rank = GetRank(rankedScore);
			return rank == cChampionRank ? "RankIconChampion.png" : "RankIcon" + rank + ".png";
		}
	}

	/// <summary>An avatar (Avatars.xml): its name, DBID and icon.</summary>
	public class FMetaProtoAvatar
	{
		public string Name { get; set; }
		public int DBID { get; set; }
		public string Icon { get; set; }
	}

	/// <summary>The avatars by name and DBID, with their protos.</summary>
	public class FMetaAvatarManager : FNamedProtoManager
	{
		public FMetaAvatarManager() : base("Avatar") { }

		public List<FMetaProtoAvatar> AvatarList { get; private set; }

		public new bool LoadXml(XmlElement root)
		{
			AvatarList = FMeta.Elements(root, "Avatar").Select(e => new FMetaProtoAvatar { Name = e.GetAttrib("Name"), DBID = e.GetAttrib("DBID", 0), Icon = e.GetAttrib("Icon", e.GetAttrib("Name") + ".png") }).ToList();
			return base.LoadXml(root);
		}

		public FMetaProtoAvatar GetProtoAvatar(string name) { return AvatarList.FirstOrDefault(a => a.Name == name); }

		/// <summary>The icon of the avatar with that DBID, or of the first avatar for an unknown one.</summary>
		public string GetAvatarIcon(int dbid) { return (AvatarList.FirstOrDefault(a => a.DBID == dbid) ?? AvatarList[0]).Icon; }
	}

	/// <summary>A level of a level set at one difficulty, and the map it is played on.</summary>
	public class FMetaProtoLevel
	{
		public string Difficulty { get; set; }
		public string MapName { get; set; }
	}

	/// <summary>A level set of a campaign or challenge group: one level per difficulty.</summary>
	public class FMetaProtoLevelSet
	{
		public string Name { get; set; }
		public int DBID { get; set; }
		public List<FMetaProtoLevel> Levels { get; set; }

		public FMetaProtoLevel GetLevel(string difficulty) { return Levels.FirstOrDefault(l => l.Difficulty == difficulty); }
	}

	/// <summary>A campaign or a challenge: its level sets in play order.</summary>
	public class FMetaProtoLevelGroup
	{
		public string Name { get; set; }
		public int DBID { get; set; }
		public List<FMetaProtoLevelSet> LevelSets { get; set; }
		public int LastLevelSetDBID { get { return LevelSets.Count == 0 ? 0 : LevelSets[LevelSets.Count - 1].DBID; } }

		public FMetaProtoLevelSet GetLevelSetDef(string name) { return LevelSets.FirstOrDefault(s => s.Name == name); }
	}

	/// <summary>A level set with its group, and the group's kind: "Campaign" or "Challenge".</summary>
	public class FMetaProtoLevelDefTuple
	{
		public FMetaProtoLevelGroup Group { get; set; }
		public FMetaProtoLevelSet LevelSet { get; set; }
		public string Type { get; set; }
	}

	/// <summary>The campaign and challenge groups (Levels.xml: &lt;Campaign|Challenge Name&gt; &lt;LevelSet Name DBID&gt; &lt;Level Difficulty MapName/&gt;).</summary>
	public class FMetaLevelDefManager
	{
		List<FMetaProtoLevelGroup> mCampaigns = new List<FMetaProtoLevelGroup>();
		List<FMetaProtoLevelGroup> mChallenges = new List<FMetaProtoLevelGroup>();

		public bool LoadXml(XmlElement root)
		{
			mCampaigns = FMeta.Elements(root, "Campaign").Select(LoadGroup).ToList();
			mChallenges = FMeta.Elements(root, "Challenge").Select(LoadGroup).ToList();
			return mCampaigns.Count + mChallenges.Count > 0;
		}

		static FMetaProtoLevelGroup LoadGroup(XmlElement group)
		{
			return new FMetaProtoLevelGroup
			{
				Name = group.GetAttrib("Name"),
				DBID = group.GetAttrib("DBID", 0),
				LevelSets = FMeta.Elements(group, "LevelSet").Select(set => new FMetaProtoLevelSet
				{
					Name = set.GetAttrib("Name"),
					DBID = set.GetAttrib("DBID", 0),
					Levels = FMeta.Elements(set, "Level").Select(l => new FMetaProtoLevel { Difficulty = l.GetAttrib("Difficulty", "Normal"), MapName = l.GetAttrib("MapName") }).ToList(),
				}).ToList(),
			};
		}

		/// <summary>The level set with that DBID and its group, or null.</summary>
		public FMetaProtoLevelDefTuple GetLevelTuple(int levelSetDBID)
		{
			foreach (FMetaProtoLevelGroup group in mCampaigns.Concat(mChallenges))
				foreach (FMetaProtoLevelSet set in group.LevelSets)
					if (set.DBID == levelSetDBID)
						return new FMetaProtoLevelDefTuple { Group = group, LevelSet = set, Type = mCampaigns.Contains(group) ? "Campaign" : "Challenge" };
			return null;
		}

		/// <summary>The DBID of the level set of that name, or of the one a level plays that map in; 0 for none.</summary>
		public int GetLevelSetDBID(string name)
		{
			FMetaProtoLevelSet found = mCampaigns.Concat(mChallenges).SelectMany(g => g.LevelSets).FirstOrDefault(s => s.Name == name || s.Levels.Any(l => l.MapName == name));
			return found == null ? 0 : found.DBID;
		}

		public FMetaProtoLevelGroup GetCampaignGroup(string name) { return mCampaigns.FirstOrDefault(g => g.Name == name); }
		public List<FMetaProtoLevelGroup> Campaigns { get { return mCampaigns; } }
		public FMetaProtoLevelGroup GetChallengeGroup(string name) { return mChallenges.FirstOrDefault(g => g.Name == name); }
	}
}
