/*
 * Holds small parts of a player's profile that are saved in binary: packs, level records, seed
 * queues, new-thing marks, gem passes and experiment variants. Each IBinReadWrite type reads its
 * fields in the order it writes them, so a field added on one side must be added on the other in
 * the same place. FNewThing's equality and hash let FNewThingCollection's set find a mark by
 * category and value, whatever instance is passed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TangoMeta
{
	/// <summary>An unopened pack the player holds; its seed decides its loot.</summary>
	public class FPlayerPack : IBinReadWrite
	{
		public uint DBID { get; private set; }
		public int Seed { get; private set; }
		public string Name { get; private set; }

		public FPlayerPack()
		{
		}

		/// <summary>
		/// Copies the prototype's DBID and name; only the seed comes from the caller.
		/// </summary>
		public FPlayerPack(FMetaProtoPack protoPack, int seed)
		{
			DBID = protoPack.DBID;
			Name = protoPack.Name;
			Seed = seed;
		}

		/// <summary>
		/// Looks the prototype up again by DBID, which BinRead restores, so this also works on a
		/// pack that was read back.
		/// </summary>
		public FMetaProtoPack GetProtoPack() { return FMetaProtoPackManager.GetProtoPack(DBID); }

		public bool BinRead(FBinReader reader)
		{
			// Read order is DBID, Seed, Name, the same as BinWrite.
			DBID = reader.ReadUInt();
			Seed = reader.ReadInt();
			Name = reader.ReadString();
			return true;
		}

		public void BinWrite(FBinWriter writer)
		{
			writer.Write(DBID);
			writer.Write(Seed);
			writer.Write(Name);
		}
	}

	/// <summary>An unlocked campaign or challenge level and the player's attempts and wins on it.</summary>
	public class FLevelInfo : IBinReadWrite
	{
		public string Group { get; set; }
		public string LevelName { get; set; }
		public int Difficulty { get; set; }
		public int Attempts { get; set; }
		public int Wins { get; set; }

		public bool BinRead(FBinReader reader)
		{
			// Read order is group, level name, difficulty, attempts, wins, the same as BinWrite.
			Group = reader.ReadString();
			LevelName = reader.ReadString();
			Difficulty = reader.ReadInt();
			Attempts = reader.ReadInt();
			Wins = reader.ReadInt();
			return true;
		}

		public void BinWrite(FBinWriter writer)
		{
			writer.Write(Group);
			writer.Write(LevelName);
			writer.Write(Difficulty);
			writer.Write(Attempts);
			writer.Write(Wins);
		}
	}

	/// <summary>Seeds handed out ahead, each popped by value when used.</summary>
	public class FRandomSeedQueue : IBinReadWrite
	{
		List<int> mSeeds = new List<int>();

		public void Push(int seed) { mSeeds.Add(seed); }

		/// <summary>
		/// Removes one matching seed, the first if it was pushed twice. Returns false when the seed
		/// was never pushed or is already popped.
		/// </summary>
		public bool Pop(int seed) { return mSeeds.Remove(seed); }

		public bool BinRead(FBinReader reader)
		{
			// Replaces the whole list with the one read.
			mSeeds = reader.ReadIntList(false);
			return true;
		}

		public void BinWrite(FBinWriter writer) { writer.Write(mSeeds); }
	}

	/// <summary>Something the player has not looked at yet, by category and value; two are equal when both match.</summary>
	public class FNewThing
	{
		public NewThingCategory Category;
		public int Value;

		public FNewThing(NewThingCategory category, int value)
		{
			Category = category;
			Value = value;
		}

		public override bool Equals(object other)
		{
			FNewThing thing = other as FNewThing;
			return thing != null && thing.Category == Category && thing.Value == Value;
		}

		/// <summary>
		/// Equal things give equal hashes, as the HashSet needs; category 2 with value 5 gives 794
		/// XOR 5 = 799.
		/// </summary>
		public override int GetHashCode() { return (int)Category * 397 ^ Value; }
	}

	public partial class FNewThingCollection : IBinReadWrite
	{
		HashSet<FNewThing> mThings = new HashSet<FNewThing>();

		/// <summary>
		/// Adding a mark twice, or clearing one that is not there, does nothing.
		/// </summary>
		public void Set(FNewThing thing, bool isNew)
		{
			if (isNew)
				mThings.Add(thing);
			else
				mThings.Remove(thing);
		}

		public bool Contains(FNewThing thing) { return mThings.Contains(thing); }

		public bool BinRead(FBinReader reader)
		{
			// Cleared first so reading replaces the marks already held rather than merging with
			// them.
			mThings.Clear();
			// Layout: a count, then a category and a value for each thing, as BinWrite writes
			// them.
			int count = reader.ReadInt();
			for (int i = 0; i < count; ++i)
				mThings.Add(new FNewThing((NewThingCategory)reader.ReadInt(), reader.ReadInt()));
			return true;
		}

		public void BinWrite(FBinWriter writer)
		{
			writer.Write(mThings.Count);
			foreach (FNewThing thing in mThings)
			{
				writer.Write((int)thing.Category);
				writer.Write(thing.Value);
			}
		}
	}

	/// <summary>The player's gem pass (DBID 0: none): when it started and the days claimed.</summary>
	public partial class FGemPass : IBinReadWrite
	{
		public int DBID { get; set; }
		public int PassType { get; set; }
		public DateTime StartTime { get; set; }
		public int PassID { get; set; }
		public List<int> ClaimedDays { get; private set; }
		public bool HasShownRepurchaseFlow { get; set; }

		public FGemPass() { ClaimedDays = new List<int>(); }

		/// <summary>
		/// Each day is kept only once.
		/// </summary>
		public void ClaimDay(int day)
		{
			if (!ClaimedDays.Contains(day))
				ClaimedDays.Add(day);
		}

		public void ChangeStartTime(DateTime startTime) { StartTime = startTime; }

		public bool BinRead(FBinReader reader)
		{
			DBID = reader.ReadInt();
			PassType = reader.ReadInt();
			StartTime = reader.ReadDateTime();
			PassID = reader.ReadInt();
			// ClaimedDays is replaced by the list read.
			ClaimedDays = reader.ReadIntList(false);
			HasShownRepurchaseFlow = reader.ReadBool();
			return true;
		}

		public void BinWrite(FBinWriter writer)
		{
			writer.Write(DBID);
			writer.Write(PassType);
			writer.Write(StartTime);
			writer.Write(PassID);
			writer.Write(ClaimedDays);
			writer.Write(HasShownRepurchaseFlow);
		}
	}

	/// <summary>An entry of the profile's public log.</summary>
	public class FPublicLogEntry
	{
	}

	/// <summary>One variant of an experiment: its weight in the draw, an optional forcing build, and its value.</summary>
	public class FExperimentVariant : IBinReadWrite
	{
		public string ExperimentName { get; private set; }
		public string VariantName { get; private set; }
		public uint VariantWeight { get; private set; }
		public int ForceIfMinBuildNumberBelow { get; private set; }
		public string Value { get; private set; }

		public FExperimentVariant()
		{
		}

		public FExperimentVariant(string experimentName, string variantName, uint variantWeight, string value, int forceIfMinBuildNumberBelow = 0)
		{
			ExperimentName = experimentName;
			VariantName = variantName;
			VariantWeight = variantWeight;
			Value = value;
			ForceIfMinBuildNumberBelow = forceIfMinBuildNumberBelow;
		}

		/// <summary>The value read as T; false, with the default, when it does not read as one.</summary>
		public bool GetVariantValue<T>(out T value, T defaultValue = default(T))
		{
			// Converting a string to bool accepts only the words true and false, so a bool stored
			// as "1" or "0" is rewritten first; "1" gives true.
			string text = typeof(T) == typeof(bool) && (Value == "0" || Value == "1") ? (Value == "1").ToString() : Value;
			try
			{
				// InvariantCulture makes a number like "1.5" read the same under any locale; Value
				// "12" read as int gives 12.
				value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
				return true;
			}
			catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentNullException)
			{
				// Reached when the text does not parse as T, overflows it, or is null for a value
				// type; the caller's default is handed back.
				value = defaultValue;
				return false;
			}
		}

		public bool BinRead(FBinReader reader)
		{
			// Read order matches BinWrite field for field.
			ExperimentName = reader.ReadString();
			VariantName = reader.ReadString();
			VariantWeight = reader.ReadUInt();
			ForceIfMinBuildNumberBelow = reader.ReadInt();
			Value = reader.ReadString();
			return true;
		}

		public void BinWrite(FBinWriter writer)
		{
			writer.Write(ExperimentName);
			writer.Write(VariantName);
			writer.Write(VariantWeight);
			writer.Write(ForceIfMinBuildNumberBelow);
			writer.Write(Value);
		}
	}
}
