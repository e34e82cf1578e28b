/*
 * Defines profile changes and their binary and catalogue forms. Each FMetaChange subclass is tied
 * to one MetaChangeEntity by its class name, so EntityOf and Create convert between the two by
 * string. The fields that are written and read are found by reflection and cached per type, and
 * BinRead, BinWrite and LoadXml all walk that same ordered list. In a list, each change's entity
 * is written as an int before its fields, which lets ReadList build the right subclass before
 * reading into it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using TangoMeta;

/// <summary>What a change does to its entity. Decrement is the signed delta: its handlers add a positive Quantity.</summary>
public enum MetaChangeVerb { Increment, Decrement, Set, Clear, Unlock, Update, Create, Remove, Ensure, Copy, Rename, Push, Pop }

/// <summary>The part of the profile a change is about: one per FMetaChange subclass, named by its suffix.</summary>
public enum MetaChangeEntity
{
	/// <summary>
	/// Values are stored as ints. NumNewCards through RandomSeed are 0 to 16; Resource = 10001
	/// restarts the count, so Shard is 10002 and GameRecord 10019. Inserting or reordering members
	/// changes what existing data means.
	/// </summary>
	NumNewCards, Avatar, VanityCrystal, VanityOptionOwned, Taunt, Card, CardEarned, Feature, FlowProgress, Flag, MigrationStep,
	FusionStation, CraftingStation, Level, Pack, PlayerLevel, RandomSeed, Resource = 10001, Shard, Deck, DeckCard, VanityOption, Quest,
	RewardCooldown, PunchCard, StarterPackExpiration, WinStreakGoldTrickle, DuelChest, RewardVideo, Seal, Egg, RankedScore,
	Internal, NewThing, GemPass, GameRecord,
}

public enum MetaChangeInternalField { MinBuildNumber }

/// <summary>Marks an FPlayerMeta method that applies its parameter's change for that verb.</summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class ChangeVerbHandlerAttribute : Attribute
{
	/// <summary>
	/// With AllowMultiple, one method can carry several of these, one for each verb it applies.
	/// </summary>
	public MetaChangeVerb Verb { get; private set; }

	public ChangeVerbHandlerAttribute(MetaChangeVerb verb) { Verb = verb; }
}

/// <summary>
/// One change to a profile. Its fields are its public read-write properties, the base ones first and then
/// the subclass's in declaration order; they are written and read in that order, after the entity in a list.
/// </summary>
public abstract class FMetaChange : IBinReadWrite
{
	const string cPrefix = "FMetaChange";
	/// <summary>
	/// One cache shared by every instance, keyed by runtime type; Fields takes the lock around
	/// every read and write of it.
	/// </summary>
	static readonly Dictionary<Type, PropertyInfo[]> sFields = new Dictionary<Type, PropertyInfo[]>();

	public MetaChangeVerb Verb { get; set; }
	public int Quantity { get; set; }

	/// <summary>
	/// Not a field: it has no setter, so Fields leaves it out and WriteList writes it separately.
	/// </summary>
	public MetaChangeEntity Entity { get { return EntityOf(GetType()); } }

	/// <summary>
	/// The entity's name unless a subclass names the thing itself.
	/// </summary>
	public virtual string GetLootString() { return Entity.ToString(); }

	public static MetaChangeEntity EntityOf(Type type)
	{
		// FMetaChangeResource loses its "FMetaChange" prefix to give "Resource", hence
		// MetaChangeEntity.Resource; a subclass whose suffix names no member makes Enum.Parse
		// throw.
		return (MetaChangeEntity)Enum.Parse(typeof(MetaChangeEntity), type.Name.Substring(cPrefix.Length));
	}

	public static FMetaChange Create(MetaChangeEntity entity)
	{
		// The name "FMetaChange" + "Pack" finds FMetaChangePack in this assembly; the name has no
		// namespace, so only classes outside any namespace are found, and a missing class gives a
		// null type that CreateInstance rejects.
		return (FMetaChange)Activator.CreateInstance(typeof(FMetaChange).Assembly.GetType(cPrefix + entity));
	}

	PropertyInfo[] Fields()
	{
		lock (sFields)
		{
			PropertyInfo[] fields;
			if (!sFields.TryGetValue(GetType(), out fields))
			{
				// Verb and Quantity come first, then the subclass's properties by metadata token;
				// FMetaChangePack gives Verb, Quantity, PackName, Seed. Adding or reordering
				// properties changes the binary layout.
				fields = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite)
					.OrderBy(p => p.DeclaringType == typeof(FMetaChange) ? 0 : 1).ThenBy(p => p.MetadataToken).ToArray();
				sFields[GetType()] = fields;
			}
			return fields;
		}
	}

	public bool BinRead(FBinReader reader)
	{
		foreach (PropertyInfo field in Fields())
			field.SetValue(this, reader.ReadValue(field.PropertyType));
		return true;
	}

	public void BinWrite(FBinWriter writer)
	{
		foreach (PropertyInfo field in Fields())
			writer.WriteValue(field.GetValue(this), field.PropertyType);
	}

	/// <summary>A count (-1 for null), then each change's entity as an int and its fields.</summary>
	public static void WriteList(FBinWriter writer, List<FMetaChange> changes)
	{
		writer.Write(changes == null ? -1 : changes.Count);
		if (changes != null)
			foreach (FMetaChange change in changes)
			{
				// The entity goes first because the fields alone cannot say which subclass to
				// build.
				writer.Write((int)change.Entity);
				change.BinWrite(writer);
			}
	}

	/// <summary>A written null list reads as null when nullable, else as an empty list.</summary>
	public static List<FMetaChange> ReadList(FBinReader reader, bool nullable)
	{
		int count = reader.ReadInt();
		if (count < 0)
			return nullable ? null : new List<FMetaChange>();
		List<FMetaChange> changes = new List<FMetaChange>(count);
		for (int i = 0; i < count; ++i)
		{
			// A list with one Increment resource change of 50 reads as count 1, then entity 10001,
			// Verb 0 as 8 bytes, Quantity 50, and ResourceName's length and bytes.
			FMetaChange change = Create((MetaChangeEntity)reader.ReadInt());
			change.BinRead(reader);
			changes.Add(change);
		}
		return changes;
	}

	/// <summary>A change from the catalogue: the Entity attribute names the kind and the other attributes its fields.</summary>
	public static FMetaChange LoadXml(XmlElement element)
	{
		MetaChangeEntity entity;
		// Enum.TryParse here is case-sensitive and also accepts a numeric string such as "10001";
		// an unknown kind gives null instead of throwing.
		if (!Enum.TryParse(element.GetAttrib("Entity"), out entity))
			return null;
		FMetaChange change = Create(entity);
		foreach (PropertyInfo field in change.Fields())
		{
			// Attributes are matched by property name, so renaming a property changes the
			// catalogue attribute it reads.
			string text = element.GetAttrib(field.Name);
			// A null from GetAttrib leaves the field at its default. Enums parse ignoring case, so
			// Verb="increment" works. Other types convert with the invariant culture, so "1.5"
			// reads alike on every locale; a type Convert.ChangeType cannot reach from a string
			// throws.
			if (text != null)
				field.SetValue(change, field.PropertyType.IsEnum ? Enum.Parse(field.PropertyType, text, true) : Convert.ChangeType(text, field.PropertyType, CultureInfo.InvariantCulture));
		}
		return change;
	}
}

/// <summary>
/// Each subclass's suffix must be a MetaChangeEntity member, and its read-write properties become
/// its fields after Verb and Quantity.
/// </summary>
public class FMetaChangeNumNewCards : FMetaChange { public int Value { get; set; } }
public class FMetaChangeAvatar : FMetaChange { public string AvatarName { get; set; } public override string GetLootString() { return AvatarName; } }
public class FMetaChangeVanityCrystal : FMetaChange
{
	public int VanityCrystalDBID { get; set; }
	/// <summary>
	/// Falls back to the entity name when VanityManager has no crystal for the id.
	/// </summary>
	public override string GetLootString() { FMetaProtoVanityCrystal crystal = FMeta.VanityManager.GetProtoVanityCrystal(VanityCrystalDBID); return crystal != null ? crystal.Name : base.GetLootString(); }
}
public class FMetaChangeVanityOptionOwned : FMetaChange { public int VanityDBID { get; set; } }
public class FMetaChangeTaunt : FMetaChange { public string TauntName { get; set; } }
public class FMetaChangeCardEarned : FMetaChange { public int CardDBID { get; set; } }
public class FMetaChangeFeature : FMetaChange { public PlayerFeatures Feature { get; set; } }
public class FMetaChangeFlowProgress : FMetaChange { public FlowProgress Progress { get; set; } }
public class FMetaChangeFlag : FMetaChange { public PlayerFlags Flag { get; set; } }
public class FMetaChangeMigrationStep : FMetaChange { public int MigrationStep { get; set; } }
public class FMetaChangePlayerLevel : FMetaChange { public int Level { get; set; } public int XpToNextLevel { get; set; } }
public class FMetaChangeRandomSeed : FMetaChange { public int Seed { get; set; } }
public class FMetaChangeDeckCard : FMetaChange { public string DeckName { get; set; } public int CardDBID { get; set; } }
public class FMetaChangeVanityOption : FMetaChange { public int CardDBID { get; set; } public int OptionDBID { get; set; } }
public class FMetaChangeRewardCooldown : FMetaChange { public string ChestName { get; set; } public DateTime CooldownTime { get; set; } }
public class FMetaChangeStarterPackExpiration : FMetaChange { public DateTime Expiration { get; set; } }
public class FMetaChangeSeal : FMetaChange { public int RarityDBID { get; set; } }
public class FMetaChangeEgg : FMetaChange { public int DBID { get; set; } }
public class FMetaChangeInternal : FMetaChange { public MetaChangeInternalField Field { get; set; } }
public class FMetaChangeNewThing : FMetaChange { public NewThingCategory Category { get; set; } public int Value { get; set; } }

public class FMetaChangeCard : FMetaChange
{
	public string CardName { get; set; }
	public int CardDBID { get; set; }

	public override string GetLootString() { return CardName; }
}

public class FMetaChangeResource : FMetaChange
{
	public string ResourceName { get; set; }

	public override string GetLootString() { return ResourceName; }

	public ResourceType GetResourceType()
	{
		ResourceType type;
		// A name that is not a ResourceType member gives None.
		return Enum.TryParse(ResourceName, out type) ? type : ResourceType.None;
	}
}

public class FMetaChangePack : FMetaChange
{
	public string PackName { get; set; }
	public int Seed { get; set; }

	public override string GetLootString() { return PackName; }
}

public class FMetaChangeShard : FMetaChange
{
	public string ShardName { get; set; }
	public int ShardDBID { get; set; }

	public override string GetLootString() { return ShardName; }
}

public class FMetaChangeFusionStation : FMetaChange
{
	public uint FusionStationDBID { get; set; }
	public Guid Guid { get; set; }
	public FFusionStation FusionStation { get; set; }
}

public class FMetaChangeCraftingStation : FMetaChange
{
	public uint CraftingStationDBID { get; set; }
	public Guid Guid { get; set; }
	public FCraftingStation CraftingStation { get; set; }
}

public class FMetaChangeLevel : FMetaChange
{
	public string Mode { get; set; }
	public string Group { get; set; }
	public string LevelName { get; set; }
	public int Difficulty { get; set; }
	public string Attribute { get; set; }
}

public class FMetaChangeDeck : FMetaChange
{
	public int FactionDBID { get; set; }
	public Guid DeckGUID { get; set; }
	public string DeckName { get; set; }
	public string OriginalDeckName { get; set; }
}

public class FMetaChangePunchCard : FMetaChange
{
	public string PunchCardChestName { get; set; }
	public DateTime PunchTime { get; set; }
	public int Level { get; set; }
}

public class FMetaChangeWinStreakGoldTrickle : FMetaChange
{
	public DateTime GoldTrickleDate { get; set; }
	public bool IsGivingGold { get; set; }
	public int WinStreak { get; set; }
	public int NextGoldReward { get; set; }
	public int NewDailyPayout { get; set; }
}

public class FMetaChangeDuelChest : FMetaChange
{
	public int DuelChestDBID { get; set; }
	public int DuelChestPoints { get; set; }
	public DateTime DuelChestCooldown { get; set; }
	public int CrystalPoints { get; set; }
	public int ClampedCrystalPoints { get; set; }
	public int BonusPoints { get; set; }
	public int ClampedBonusPoints { get; set; }
}

public class FMetaChangeRewardVideo : FMetaChange
{
	public string PlacementName { get; set; }
	public DateTime CooldownExpiration { get; set; }
	public DateTime LastRewardTime { get; set; }
	public int LastDayRewardCount { get; set; }
}

public class FMetaChangeRankedScore : FMetaChange
{
	public uint SeasonID { get; set; }
	public int Bonus { get; set; }
	public int StreakDelta { get; set; }
}

public partial class FMetaChangeGemPass : FMetaChange
{
	public int DBID { get; set; }
	public int PassType { get; set; }
	public DateTime StartTime { get; set; }
	public int PassID { get; set; }
	public int DayToClaim { get; set; }
	public bool HasShownRepurchaseFlow { get; set; }
}

/// <summary>A quest's whole state, so the other end can create, update or drop its copy.</summary>
public class FMetaChangeQuest : FMetaChange
{
	public int QuestDBID { get; set; }
	public FQuest.States State { get; set; }
	public int StoredProgress { get; set; }
	public DateTime QuestRefreshTime { get; set; }
	public Guid QuestInstanceID { get; set; }
	public DateTime QuestCreatedOnUTC { get; set; }
	public List<int> Baselines { get; set; }
	public bool IsNew { get; set; }

	public static FMetaChangeQuest CreateCreate(FQuest quest)
	{
		// ToChange supplies the quest's current state, and only the verb is set here.
		FMetaChangeQuest change = quest.ToChange();
		change.Verb = MetaChangeVerb.Create;
		return change;
	}

	/// <summary>The quest's state put on cooldown until the catalogue's quest cooldown from now has passed.</summary>
	public static FMetaChangeQuest CreateCooldown(FQuest quest)
	{
		FMetaChangeQuest change = quest.ToChange();
		// The verb stays whatever ToChange set. A cooldown of 3600 seconds puts the refresh time
		// one hour past now, in UTC.
		change.State = FQuest.States.Cooldown;
		change.QuestRefreshTime = DateTime.UtcNow.AddSeconds(FMeta.QuestManager.QuestCooldownSeconds);
		return change;
	}

	public static FMetaChangeQuest CreateRemove(int questDBID)
	{
		// Only Verb and QuestDBID are set; the rest stay at their defaults, and Baselines stays
		// null, which reads back as null because List<int> is read as nullable.
		return new FMetaChangeQuest { Verb = MetaChangeVerb.Remove, QuestDBID = questDBID };
	}
}
