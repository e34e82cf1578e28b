using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace TangoMeta
{
	public static partial class FMeta
	{
		public static FRewardChestManager RewardChestManager { get; private set; }

		/// <summary>Each child element of that name as a T whose properties take the attributes of the same names.</summary>
		public static List<T> LoadEntries<T>(XmlElement root, string name) where T : new()
		{
			List<T> entries = new List<T>();
			foreach (XmlElement element in Elements(root, name))
			{
				T entry = new T();
				foreach (PropertyInfo property in typeof(T).GetProperties().Where(p => p.CanWrite && element.HasAttribute(p.Name)))
					property.SetValue(entry, Convert.ChangeType(element.GetAttribute(property.Name), property.PropertyType, CultureInfo.InvariantCulture));
				entries.Add(entry);
			}
			return entries;
		}

		/// <summary>The gems that skip that many seconds of a craft or fusion, charged by the started minute.</summary>
		public static int GetGemSkipCost(int seconds, out int minutes)
		{
			minutes = (seconds + 59) / 60;
			return (int)Math.Ceiling(minutes * GameVariables.GemSkipCostPerMinute);
		}
	}

	/// <summary>A free chest claimed once its cooldown has run out; it gives its pack.</summary>
	public class FRewardChest
	{
		public string Name { get; set; }
		public string StoreName { get; set; }
		public string Pack { get; set; }
		public int CooldownHours { get; set; }
		public string StoreImage { get; set; }

		/// <summary>Whether the player can see the chest: it is in the catalogue.</summary>
		public static bool GetIsAvailable(FPlayerMeta playerMeta, string name) { return playerMeta != null && FMeta.RewardChestManager.GetRewardChest(name) != null; }
	}

	/// <summary>A daily chest: each claim (a punch) gives the next level's pack, at most one a period.</summary>
	public class FPunchCardChest
	{
		public string Name { get; set; }
		public int PeriodHours { get; set; }
		public List<string> LevelPacks { get; set; }
		/// <summary>The art of the chest's levels: Art followed by the level's index.</summary>
		public string Art { get; set; }
		public string StoreName { get; set; }
		public string StoreImage { get; set; }

		/// <summary>The pack a punch of that level gives; levels past the last give the last one's.</summary>
		public string GetPackNameForLevel(int level) { return LevelPacks[LevelIndex(level)]; }

		/// <summary>The index of a level (from 1) among the levels; levels past the last are the last.</summary>
		int LevelIndex(int level) { return Math.Max(0, Math.Min(level, LevelPacks.Count) - 1); }

		public static bool GetIsAvailable(FPlayerMeta playerMeta, string name) { return playerMeta != null && FMeta.RewardChestManager.GetPunchCardChest(name) != null; }

		/// <summary>The art of a level, e.g. "DailyChest2"; levels past the last use the last art.</summary>
		public string GetArtNameForLevel(int level) { return string.IsNullOrEmpty(Art) ? null : Art + LevelIndex(level); }

		/// <summary>True when a punch is due; level is the level it gives (FPlayerMeta.GetNextPunchLevel).</summary>
		public bool DeterminePunchStatus(DateTime now, FPlayerMeta playerMeta, out int secondsUntilClaim, out int level)
		{
			DateTime lastPunch;
			playerMeta.PunchCardChestLastPunchTime.TryGetValue(Name, out lastPunch);
			level = playerMeta.GetNextPunchLevel(Name);
			DateTime next = lastPunch.AddHours(PeriodHours);
			secondsUntilClaim = now >= next ? 0 : (int)Math.Ceiling((next - now).TotalSeconds);
			return secondsUntilClaim == 0;
		}
	}

	/// <summary>A chest filled by points won in duels; once full it gives its pack and cools down.</summary>
	public class FDuelChest
	{
		public string Name { get; set; }
		public int DBID { get; set; }
		public int Points { get; set; }
		public string Pack { get; set; }
		public int CooldownHours { get; set; }
	}

	/// <summary>The gold a watched video of that placement gives, its cooldown and the rewards a day.</summary>
	public class FVideoReward
	{
		public string Placement { get; set; }
		public int Gold { get; set; }
		public int CooldownMinutes { get; set; }
		public int DailyLimit { get; set; }
	}

	/// <summary>A gem pass: its gems may be claimed once on each of its days.</summary>
	public class FProtoGemPass
	{
		public int DBID { get; set; }
		public int Days { get; set; }
		public int GemsPerDay { get; set; }
	}

	/// <summary>The loot a social reward of that type rolls.</summary>
	public class FSocialReward
	{
		public int Type { get; set; }
		public string LootTable { get; set; }
	}

	/// <summary>The pack for winning that many levels of a challenge group.</summary>
	public class FChallengeReward
	{
		public string Group { get; set; }
		public int Levels { get; set; }
		public string Pack { get; set; }
	}

	/// <summary>The pack a season gives a player whose peak score reached MinPeakScore.</summary>
	public class FSeasonReward
	{
		public int MinPeakScore { get; set; }
		public string Pack { get; set; }
	}

	/// <summary>The free chests and rewards (RewardChests.xml); every pack and loot table they name must exist.</summary>
	public class FRewardChestManager
	{
		public List<FRewardChest> RewardChests { get; private set; }
		public List<FPunchCardChest> PunchCardChests { get; private set; }
		public List<FDuelChest> DuelChests { get; private set; }
		public List<FVideoReward> VideoRewards { get; private set; }
		public List<FProtoGemPass> GemPasses { get; private set; }
		public List<FSocialReward> SocialRewards { get; private set; }
		public List<FChallengeReward> ChallengeRewards { get; private set; }
		public List<FSeasonReward> SeasonRewards { get; private set; }

		public bool LoadXml(XmlElement root)
		{
			RewardChests = FMeta.LoadEntries<FRewardChest>(root, "RewardChest");
			PunchCardChests = FMeta.Elements(root, "PunchCardChest").Select(e => new FPunchCardChest
			{
				Name = e.GetAttrib("Name"),
				PeriodHours = e.GetAttrib("PeriodHours", 24),
				Art = e.GetAttrib("Art"),
				StoreName = e.GetAttrib("StoreName", "Store.VisibleName." + e.GetAttrib("Name")),
				StoreImage = e.GetAttrib("StoreImage"),
				LevelPacks = FMeta.Elements(e, "Level").Select(l => l.GetAttrib("Pack")).ToList(),
			}).ToList();
			DuelChests = FMeta.LoadEntries<FDuelChest>(root, "DuelChest");
			VideoRewards = FMeta.LoadEntries<FVideoReward>(root, "VideoReward");
			GemPasses = FMeta.LoadEntries<FProtoGemPass>(root, "GemPass");
			SocialRewards = FMeta.LoadEntries<FSocialReward>(root, "SocialReward");
			ChallengeRewards = FMeta.LoadEntries<FChallengeReward>(root, "ChallengeReward");
			SeasonRewards = FMeta.LoadEntries<FSeasonReward>(root, "SeasonReward").OrderBy(r => r.MinPeakScore).ToList();
			IEnumerable<string> packs = RewardChests.Select(c => c.Pack).Concat(PunchCardChests.SelectMany(c => c.LevelPacks)).Concat(DuelChests.Select(c => c.Pack))
				.Concat(ChallengeRewards.Select(r => r.Pack)).Concat(SeasonRewards.Select(r => r.Pack));
			return packs.All(p => FMetaProtoPackManager.GetProtoPack(p) != null) && PunchCardChests.All(c => c.LevelPacks.Count > 0)
				&& SocialRewards.All(r => FMeta.LootTableManager.GetLootTable(r.LootTable) != null);
		}

		public FRewardChest GetRewardChest(string name) { return RewardChests.FirstOrDefault(c => c.Name == name); }

		public FPunchCardChest GetPunchCardChest(string name) { return PunchCardChests.FirstOrDefault(c => c.Name == name); }

		public FDuelChest GetDuelChest(int dbid) { return DuelChests.FirstOrDefault(c => c.DBID == dbid); }
	}
}
