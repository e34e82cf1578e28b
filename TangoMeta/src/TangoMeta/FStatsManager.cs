/*
 * Keeps a player's statistics as named counter collections keyed by string, plus first and last
 * spend times. FStatsManager changes them by the statistic's name. It resolves the name to an
 * IPlayerStats property by reflection, so a name the interface does not declare throws
 * ArgumentException. FPlayerStats saves itself by walking its public properties in declaration
 * order. FStatsChange carries an absolute counter value that ApplyChanges writes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TangoMeta
{
	/// <summary>A player's counted statistics: per-key counters (games, cards, factions, quests, UI views...) and the first and last spend times.</summary>
	public interface IPlayerStats
	{
		Dictionary<string, ulong> CardPacksBought { get; }
		Dictionary<string, ulong> CardPacksOpened { get; }
		Dictionary<string, ulong> MiscStats { get; }
		Dictionary<string, ulong> GamesPlayed { get; }
		Dictionary<string, ulong> GamesPlayedUntilWin { get; }
		Dictionary<string, ulong> GamesWon { get; }
		Dictionary<string, ulong> CardsEncountered { get; }
		Dictionary<string, ulong> CardsPlayed { get; }
		Dictionary<string, ulong> FactionsPlayed { get; }
		Dictionary<string, ulong> FactionsWon { get; }
		Dictionary<string, ulong> CardsDiscarded { get; }
		Dictionary<string, ulong> QuestsCompleted { get; }
		Dictionary<string, ulong> UIViewed { get; }
		Dictionary<string, ulong> CardsEarned { get; }
		Dictionary<string, ulong> EggsHatched { get; }
		Dictionary<string, ulong> RecipesCrafted { get; }
		Dictionary<string, ulong> LevelGroupStartTime { get; }
		Dictionary<string, ulong> LevelGroupFinishCount { get; }
		Dictionary<string, ulong> QuestGamesPlayed { get; }
		Dictionary<string, ulong> QuestGamesPlayedUntilWin { get; }
		Dictionary<string, ulong> QuestGamesWon { get; }
		Dictionary<string, ulong> QuestFirstWins { get; }
		Dictionary<string, ulong> QuestCardsEncountered { get; }
		Dictionary<string, ulong> QuestCardsPlayed { get; }
		Dictionary<string, ulong> QuestFactionsPlayed { get; }
		Dictionary<string, ulong> QuestFactionsWon { get; }
		Dictionary<string, ulong> QuestCardsDiscarded { get; }
		Dictionary<string, ulong> QuestMiscStats { get; }
		DateTime FirstSoftCurrencySpendOnLocalTime { get; set; }
		DateTime LastSoftCurrencySpendOnLocalTime { get; set; }
		DateTime FirstHardCurrencySpendOnLocalTime { get; set; }
		DateTime LastHardCurrencySpendOnLocalTime { get; set; }
		DateTime FirstInkSpendOnLocalTime { get; set; }
		DateTime LastInkSpendOnLocalTime { get; set; }
	}

	/// <summary>The statistics of one player, kept with the profile; written as each statistic (a string-keyed counter collection or a time) in declaration order.</summary>
	public class FPlayerStats : IPlayerStats, IBinReadWrite
	{
		/// <summary>
		/// These three are created in the constructor and the rest by initializers, so no
		/// collection is null before BinRead.
		/// </summary>
		public Dictionary<string, ulong> CardPacksBought { get; private set; }
		public Dictionary<string, ulong> CardPacksOpened { get; private set; }
		public Dictionary<string, ulong> MiscStats { get; private set; }
		public Dictionary<string, ulong> GamesPlayed { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> GamesPlayedUntilWin { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> GamesWon { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> CardsEncountered { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> CardsPlayed { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> FactionsPlayed { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> FactionsWon { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> CardsDiscarded { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> QuestsCompleted { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> UIViewed { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> CardsEarned { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> EggsHatched { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> RecipesCrafted { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> LevelGroupStartTime { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> LevelGroupFinishCount { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> QuestGamesPlayed { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> QuestGamesPlayedUntilWin { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> QuestGamesWon { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> QuestFirstWins { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> QuestCardsEncountered { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> QuestCardsPlayed { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> QuestFactionsPlayed { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> QuestFactionsWon { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> QuestCardsDiscarded { get; private set; } = new Dictionary<string, ulong>();
		public Dictionary<string, ulong> QuestMiscStats { get; private set; } = new Dictionary<string, ulong>();
		/// <summary>
		/// The times hold the default DateTime until set.
		/// </summary>
		public DateTime FirstSoftCurrencySpendOnLocalTime { get; set; }
		public DateTime LastSoftCurrencySpendOnLocalTime { get; set; }
		public DateTime FirstHardCurrencySpendOnLocalTime { get; set; }
		public DateTime LastHardCurrencySpendOnLocalTime { get; set; }
		public DateTime FirstInkSpendOnLocalTime { get; set; }
		public DateTime LastInkSpendOnLocalTime { get; set; }

		public FPlayerStats()
		{
			CardPacksBought = new Dictionary<string, ulong>();
			CardPacksOpened = new Dictionary<string, ulong>();
			MiscStats = new Dictionary<string, ulong>();
		}

		/// <summary>
		/// Ordering by metadata token gives declaration order, which is the saved order; inserting,
		/// moving or removing a public property changes the saved layout. Every public property
		/// must be a DateTime or a Dictionary&lt;string, ulong&gt;, the only two types that read
		/// and write handle.
		/// </summary>
		static IEnumerable<PropertyInfo> Stats() { return typeof(FPlayerStats).GetProperties().OrderBy(p => p.MetadataToken); }

		public bool BinRead(FBinReader reader)
		{
			foreach (PropertyInfo stat in Stats())
				stat.SetValue(this, stat.PropertyType == typeof(DateTime) ? (object)reader.ReadDateTime() : reader.ReadDictionary<string, ulong>());
			return true;
		}

		public void BinWrite(FBinWriter writer)
		{
			// The same walk as BinRead, so write and read line up property by property.
			foreach (PropertyInfo stat in Stats())
				if (stat.PropertyType == typeof(DateTime))
					writer.Write((DateTime)stat.GetValue(this));
				else
					writer.Write((Dictionary<string, ulong>)stat.GetValue(this));
		}
	}

	/// <summary>A statistic's new value: the Key's counter in the collection StatName, or the MiscStats counter StatName without a Key.</summary>
	public class FStatsChange : IBinReadWrite
	{
		public string StatName { get; set; }
		public string Key { get; set; }
		public ulong Value { get; set; }

		public bool BinRead(FBinReader reader)
		{
			StatName = reader.ReadString();
			// Key may be null, so it is read and written as a nullable string.
			Key = reader.ReadNullableString();
			Value = reader.ReadUlong();
			return true;
		}

		public void BinWrite(FBinWriter writer)
		{
			writer.Write(StatName);
			writer.WriteNullableString(Key);
			writer.Write(Value);
		}
	}

	/// <summary>Changes a player's statistics by name: a counter collection and its key, or a timestamp.</summary>
	public class FStatsManager
	{
		public IPlayerStats PlayerStatsReadable { get; private set; }

		/// <summary>
		/// Every change goes to the stats object passed here.
		/// </summary>
		public FStatsManager(IPlayerStats stats) { PlayerStatsReadable = stats; }

		/// <summary>Adds to the key's counter in the collection of that name, e.g. CardPacksBought.</summary>
		public void Increment(string statName, string key, int amount)
		{
			// The name of a time statistic fails this cast to a dictionary, and a name no property
			// has throws in Stat.
			Dictionary<string, ulong> collection = (Dictionary<string, ulong>)Stat(statName).GetValue(PlayerStatsReadable);
			ulong count;
			// A missing key counts as 0, so the first increment creates it.
			collection.TryGetValue(key, out count);
			// Goes through long so a negative amount subtracts: count 5 and amount -2 give 3.
			collection[key] = (ulong)((long)count + amount);
		}

		/// <summary>Adds to a counter of MiscStats.</summary>
		public void Increment(string statName, ulong amount)
		{
			ulong count;
			// Here statName is the key inside MiscStats, not the name of a collection.
			PlayerStatsReadable.MiscStats.TryGetValue(statName, out count);
			PlayerStatsReadable.MiscStats[statName] = count + amount;
		}

		/// <summary>Sets each changed counter to the value it carries, so applying a change twice does no harm.</summary>
		public void ApplyChanges(List<FStatsChange> changes)
		{
			foreach (FStatsChange change in changes)
			{
				// A null Key selects MiscStats with StatName as the key. Otherwise StatName names
				// the collection and Key the counter, so StatName GamesWon, Key "k" and Value 7
				// set GamesWon["k"] to 7.
				Dictionary<string, ulong> collection = change.Key == null ? PlayerStatsReadable.MiscStats : (Dictionary<string, ulong>)Stat(change.StatName).GetValue(PlayerStatsReadable);
				collection[change.Key ?? change.StatName] = change.Value;
			}
		}

		/// <summary>
		/// Only the six time statistics have setters on IPlayerStats, so this is for them; the time
		/// is stored as given.
		/// </summary>
		public void SetTimestamp(string statName, DateTime time) { Stat(statName).SetValue(PlayerStatsReadable, time); }

		PropertyInfo Stat(string statName)
		{
			// Looks on the interface rather than FPlayerStats, so only names IPlayerStats declares
			// resolve, matched case-sensitively.
			PropertyInfo stat = typeof(IPlayerStats).GetProperty(statName);
			if (stat == null)
				throw new ArgumentException("No player stat named " + statName);
			return stat;
		}
	}
}
