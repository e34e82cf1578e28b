using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TangoMeta;

/// <summary>A quest in the catalogue (Quests.xml): who may get it, what completes it and what it rewards.</summary>
public partial class FProtoQuest
{
	public enum QuestTypes { DailyQuest, Teaching, ModuleprogressTeaching, TeachingQuest = Teaching }

	public string Name { get; private set; }
	public int DBID { get; private set; }
	public QuestTypes QuestType { get; private set; }
	/// <summary>Among teaching quests on offer, a positive level wins over lower ones.</summary>
	public int ImportanceLevel { get; private set; }
	public int Slot { get; private set; }
	/// <summary>Whether the player may skip the quest while it is unfinished.</summary>
	public bool Skipable { get; private set; }
	public FMetaChange Reward { get; private set; }
	/// <summary>What the player must meet to be given the quest.</summary>
	public List<FMetaRequirement> Requirements { get; private set; }
	/// <summary>The progress that completes the quest, counted from when it was given.</summary>
	public List<FMetaRequirement> QuestCompletionRequirement { get; private set; }

	/// <summary>False when the name, a positive DBID, the reward or a completion requirement is missing or unreadable.</summary>
	public bool LoadXml(XmlElement element)
	{
		Name = element.GetAttrib("Name");
		DBID = element.GetAttrib("DBID", 0);
		QuestType = element.GetAttrib("QuestType", QuestTypes.DailyQuest);
		ImportanceLevel = element.GetAttrib("ImportanceLevel", 0);
		Slot = element.GetAttrib("Slot", 0);
		Skipable = element.GetAttrib("Skipable", true);
		XmlElement reward = element.GetChild("Reward");
		Reward = reward == null ? null : FMetaChange.LoadXml(reward);
		Requirements = FMeta.Elements(element, "Requirement").Select(FMetaRequirement.LoadXml).ToList();
		QuestCompletionRequirement = FMeta.Elements(element, "Complete").Select(FMetaRequirement.LoadXml).ToList();
		LoadClientXml(element);
		return FCoreUtil.Valid(Name) && DBID > 0 && Reward != null && QuestCompletionRequirement.Count > 0
			&& !Requirements.Contains(null) && !QuestCompletionRequirement.Contains(null);
	}

	public bool CheckRequirements(FMetaRequirementData data) { return Requirements.All(r => r.Check(data)); }
}

/// <summary>
/// A quest a player holds. Its progress is what the completion requirements gained since it was given
/// (each capped at its Value); StoredProgress is the progress last taken in. Changes to its state are
/// raised on StateChangeEvent.
/// </summary>
public partial class FQuest : IBinReadWrite
{
	public enum States { None, InProgress, Complete, Cooldown, Redeemable = Complete }

	const uint cCurrentBinaryVersion = 0;

	List<int> mBaselines = new List<int>();

	public FProtoQuest Quest { get; private set; }
	public States State { get; private set; }
	public int StoredProgress { get; private set; }
	public DateTime QuestRefreshTime { get; private set; }
	public Guid QuestInstanceID { get; private set; }
	public DateTime QuestCreatedOnUTC { get; private set; }
	/// <summary>True from when the quest is given until the player has seen it.</summary>
	public bool IsNew { get; set; }

	public string Name { get { return Quest.Name; } }
	public bool Complete { get { return State == States.Complete; } }
	public bool OnCooldown { get { return State == States.Cooldown; } }
	public int Goal { get { return Quest.QuestCompletionRequirement.Sum(r => r.Value); } }

	public event Action<FMetaChange> StateChangeEvent;

	public static FQuest Create(FProtoQuest protoQuest) { return new FQuest { Quest = protoQuest, State = States.InProgress, IsNew = true }; }

	public static FQuest CreateFromChange(FMetaChangeQuest change)
	{
		FQuest quest = Create(FMeta.QuestManager.GetQuestByDBID(change.QuestDBID));
		quest.UpdateFromChange(change);
		return quest;
	}

	public void AssignQuestInstanceIDAndCreatedOnTime(FMetaManager metaManager)
	{
		QuestInstanceID = Guid.NewGuid();
		QuestCreatedOnUTC = DateTime.UtcNow;
	}

	/// <summary>Takes the player's present counts as the point progress is counted from.</summary>
	public void InitRequirements(FMetaManager metaManager)
	{
		FMetaRequirementData data = new FMetaRequirementData { PlayerMeta = metaManager.GetPlayerMeta(), PlayerStats = PlayerStatsOf(metaManager.GetStatsManager()) };
		mBaselines = Quest.QuestCompletionRequirement.Select(r => r.GetProgress(data)).ToList();
		StoredProgress = 0;
	}

	static IPlayerStats PlayerStatsOf(FStatsManager statsManager) { return statsManager == null ? null : statsManager.PlayerStatsReadable; }

	public int GetCurrentProgress(FPlayerMeta playerMeta, IPlayerStats playerStats)
	{
		FMetaRequirementData data = new FMetaRequirementData { PlayerMeta = playerMeta, PlayerStats = playerStats };
		List<FMetaRequirement> requirements = Quest.QuestCompletionRequirement;
		int progress = 0;
		for (int i = 0; i < requirements.Count; ++i)
			progress += Math.Max(0, Math.Min(requirements[i].Value, requirements[i].GetProgress(data) - (i < mBaselines.Count ? mBaselines[i] : 0)));
		return progress;
	}

	/// <summary>Takes in new progress; reaching the goal completes the quest.</summary>
	public void CheckProgress(FMetaRequirementData data)
	{
		int progress = GetCurrentProgress(data.PlayerMeta, data.PlayerStats);
		if (progress == StoredProgress)
			return;
		StoredProgress = progress;
		if (progress >= Goal)
			State = States.Complete;
		FireStateChangeEvent();
	}

	public void ResetStoredProgress(FPlayerMeta playerMeta, IPlayerStats playerStats) { StoredProgress = GetCurrentProgress(playerMeta, playerStats); }

	/// <summary>Lowers stored progress the stats no longer back.</summary>
	public void ValidateQuestProgress(FStatsManager statsManager)
	{
		int progress = GetCurrentProgress(null, PlayerStatsOf(statsManager));
		if (StoredProgress > progress)
		{
			StoredProgress = progress;
			FireStateChangeEvent();
		}
	}

	public void SetComplete()
	{
		StoredProgress = Goal;
		State = States.Complete;
		FireStateChangeEvent();
	}

	void FireStateChangeEvent()
	{
		if (StateChangeEvent != null)
			StateChangeEvent(ToChange());
	}

	public void UpdateFromChange(FMetaChangeQuest change)
	{
		State = change.State;
		StoredProgress = change.StoredProgress;
		QuestRefreshTime = change.QuestRefreshTime;
		QuestInstanceID = change.QuestInstanceID;
		QuestCreatedOnUTC = change.QuestCreatedOnUTC;
		IsNew = change.IsNew;
		mBaselines = change.Baselines == null ? new List<int>() : new List<int>(change.Baselines);
	}

	public FMetaChangeQuest ToChange()
	{
		return new FMetaChangeQuest
		{
			Verb = MetaChangeVerb.Update, QuestDBID = Quest.DBID, State = State, StoredProgress = StoredProgress, QuestRefreshTime = QuestRefreshTime,
			QuestInstanceID = QuestInstanceID, QuestCreatedOnUTC = QuestCreatedOnUTC, Baselines = new List<int>(mBaselines), IsNew = IsNew,
		};
	}

	public void SaveXml(XmlElement element)
	{
		element.AddAttribute("State", State);
		element.AddAttribute("StoredProgress", StoredProgress);
		element.AddAttribute("QuestRefreshTime", QuestRefreshTime.Ticks);
		element.AddAttribute("QuestInstanceID", QuestInstanceID);
		element.AddAttribute("QuestCreatedOnUTC", QuestCreatedOnUTC.Ticks);
		element.AddAttribute("Baselines", string.Join(",", mBaselines));
		element.AddAttribute("IsNew", IsNew);
	}

	public void LoadXml(XmlElement element)
	{
		State = element.GetAttrib("State", States.InProgress);
		StoredProgress = element.GetAttrib("StoredProgress", 0);
		QuestRefreshTime = new DateTime(element.GetAttrib("QuestRefreshTime", 0L), DateTimeKind.Utc);
		QuestInstanceID = Guid.Parse(element.GetAttrib("QuestInstanceID", Guid.Empty.ToString()));
		QuestCreatedOnUTC = new DateTime(element.GetAttrib("QuestCreatedOnUTC", 0L), DateTimeKind.Utc);
		IsNew = element.GetAttrib("IsNew", IsNew);
		string baselines = element.GetAttrib("Baselines", "");
		mBaselines = baselines.Length == 0 ? new List<int>() : baselines.Split(',').Select(int.Parse).ToList();
	}

	/// <summary>The version, then the fields of the quest's change.</summary>
	public bool BinRead(FBinReader reader)
	{
		reader.ReadUInt();
		FMetaChangeQuest change = new FMetaChangeQuest();
		change.BinRead(reader);
		UpdateFromChange(change);
		return true;
	}

	public void BinWrite(FBinWriter writer)
	{
		writer.Write(cCurrentBinaryVersion);
		ToChange().BinWrite(writer);
	}
}

/// <summary>A quest found complete: its name, reward and progress.</summary>
public class FCompletedQuest
{
	public string Name { get; private set; }
	public FMetaChange Reward { get; private set; }
	public int Progress { get; private set; }

	public FCompletedQuest(string name, FMetaChange reward, int progress)
	{
		Name = name;
		Reward = reward;
		Progress = progress;
	}
}

/// <summary>A quest whose live progress is ahead of its stored progress.</summary>
public class FUpdatedQuest
{
	public string Name { get; private set; }
	public int StoredProgress { get; private set; }

	public FUpdatedQuest(string name, int storedProgress)
	{
		Name = name;
		StoredProgress = storedProgress;
	}
}
