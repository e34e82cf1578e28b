/*
 * Loads quest definitions from XML and indexes them four ways: in load order, by name, by DBID and
 * by quest type. It also records the card tags that card-play stat requirements track. LoadXml
 * clears the indexes and passes each Quest element to LoadQuestXml, which fills them all, and a
 * Rules element sets the FTUE gate and the cooldown. GetNewQuest chooses a definition for a
 * player, preferring Teaching quests not yet taken over every other type. Handlers registered for
 * quest changes are invoked through FireQuestChangedEvent.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using TangoMeta;

//=================================================================//
//=================================================================//
public class FQuestManager
{
  // Constructor
  //
  public FQuestManager()
  {
    // Defaults kept when the XML has no Rules element.
    RequireFTUEDone = false;
    QuestCooldownSeconds = 0;
  }

  //-----------------------------------------------------------------//
  public void AddQuestsChangedEvent(Action action)
  {
    // Removing first means a handler is never registered twice; removing a delegate that is not
    // subscribed does nothing.
    mQuestsChangedEvent -= action;
    mQuestsChangedEvent += action;
  }

  //-----------------------------------------------------------------//
  public void RemoveQuestsChangedEvent(Action action)
  {
    mQuestsChangedEvent -= action;
  }

  //-----------------------------------------------------------------//
  public void FireQuestChangedEvent()
  {
    // The event field is null when nothing is subscribed.
    if (mQuestsChangedEvent != null)
      mQuestsChangedEvent();
  }

  //////////////////////////////////////////////////////////////////////
  // Loading
  //
  #region Loading
  public bool LoadXml(XmlElement root)
  {
    mQuests.Clear();
    mQuestsByType.Clear();
    mQuestDictionary.Clear();
    mQuestsByDBID.Clear();

    bool bSuccess = true;

    // Loading stops at the first Quest that fails: definitions loaded before it stay indexed and
    // false is returned.
    foreach (XmlNode childNode in root.ChildNodes)
    {
      if (childNode.NodeType == XmlNodeType.Element)
      {
        XmlElement child = childNode as XmlElement;
        if (child.Name == "Quest")
        {
          FProtoQuest quest = LoadQuestXml(child);
          if (quest == null)
          {
            bSuccess = false;
            break;
          }
        }
        if(child.Name == "Rules")
        {
          RequireFTUEDone = child.GetAttrib("RequireFTUEDone", RequireFTUEDone);
          // Unlike RequireFTUEDone, which keeps its current value when the attribute is missing,
          // the cooldown falls back to 0.
          QuestCooldownSeconds = child.GetAttrib("QuestCooldownSeconds", 0);
        }
      }
    }

    return bSuccess;
  }

  //-----------------------------------------------------------------//
  public FProtoQuest LoadQuestXml(XmlElement child)
  {
    FProtoQuest quest = new FProtoQuest();
    if (quest == null)
      return null;
    bool ret = quest.LoadXml(child);
    // Indexes are filled only for a definition that parsed; otherwise the error is logged and null
    // returned, which stops LoadXml.
    if (ret)
    {
      // Dictionary.Add throws on a duplicate name or DBID; the assert reports a duplicate DBID
      // only in debug builds.
      System.Diagnostics.Debug.Assert(mQuestsByDBID.ContainsKey(quest.DBID) == false);
      mQuests.Add(quest);
      mQuestDictionary.Add(quest.Name, quest);
      mQuestsByDBID.Add(quest.DBID, quest);
      AddTrackedTags(quest);

      FProtoQuest.QuestTypes questType = quest.QuestType;
      if (mQuestsByType.ContainsKey(questType))
      {
        mQuestsByType[questType].Add(quest);
      }
      else
      {
        List<FProtoQuest> questTypeList = new List<FProtoQuest>();
        questTypeList.Add(quest);
        mQuestsByType.Add(questType, questTypeList);
      }
    }
    else
    {
      FCoreUtil.Error("Error loading Daily Quest name '"+quest.Name+"'.");
    }

    return ret ? quest : null;
  }

  //-----------------------------------------------------------------//
  public void AddTrackedTags(FProtoQuest quest)
  {
    // Only integer stat requirements on QuestCardsPlayed or QuestCardsPlayedPVP add their
    // Identifier, which IsTagTracked then reports as tracked.
    if(quest.QuestCompletionRequirement != null)
    {
      for (int i = 0; i < quest.QuestCompletionRequirement.Count; i++)
      {
        FMetaRequirementStatsInt statsReq = quest.QuestCompletionRequirement[i] as FMetaRequirementStatsInt;
        if (statsReq != null)
        {
          if (statsReq.StatName == "QuestCardsPlayed" || statsReq.StatName == "QuestCardsPlayedPVP")
          {
            if (!trackedTags.Contains(statsReq.Identifier))
            {
              trackedTags.Add(statsReq.Identifier);
            }
          }
        }
      }
    }
  }

  //-----------------------------------------------------------------//
  public bool IsTagTracked(string tagName)
  {
    if (trackedTags.Contains(tagName))
    {
      return true;
    }
    return false;
  }
  #endregion // Loading

  //////////////////////////////////////////////////////////////////////
  // Quest
  //
  #region Quest
  // Anyone need a quest?
  //
  public FProtoQuest GetRandomQuest(FRandom rand)
  {
    // Draws from all loaded definitions, ignoring type and requirements.
    if (rand == null)
      return null;

    int questIdx = rand.RangeIntExclusive(0, mQuests.Count);
    return mQuests[questIdx];
  }

  //-----------------------------------------------------------------//
  public FProtoQuest GetNewQuest(FRandom rand, FMetaManager metaManager)
  {
    if (rand == null)
      return null;

    List<FProtoQuest> satisfiedQuests = new List<FProtoQuest>();

    // metaManager must be non-null, and playerMeta must be non-null whenever a Teaching quest is
    // loaded.
    FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
    FStatsManager statsManager = metaManager.GetStatsManager();

    IPlayerStats DEPRECATED_playerStats = null;

    if (statsManager != null)
    {
      DEPRECATED_playerStats = statsManager.PlayerStatsReadable;
    }

    FMetaRequirementData initialData = new FMetaRequirementData()
    {
      PlayerMeta = playerMeta,
      PlayerStats = DEPRECATED_playerStats,
    };

    // First pass: Teaching quests not already in playerMeta.Quests whose requirements pass.
    if (mQuestsByType.ContainsKey(FProtoQuest.QuestTypes.Teaching) &&
        mQuestsByType[FProtoQuest.QuestTypes.Teaching] != null &&
        mQuestsByType[FProtoQuest.QuestTypes.Teaching].Count > 0)
    {
      for (int i = 0; i < mQuestsByType[FProtoQuest.QuestTypes.Teaching].Count; ++i)
      {
        FProtoQuest quest = mQuestsByType[FProtoQuest.QuestTypes.Teaching][i];

        if (!playerMeta.Quests.Contains(quest.Name) && quest.CheckRequirements(initialData))
        {
          satisfiedQuests.Add(quest);
        }
      }
    }

    if (satisfiedQuests.Count == 1)
    {
      return satisfiedQuests[0];
    }
    else if (satisfiedQuests.Count > 1)
    {
      // Highest ImportanceLevel sorts first: levels 0, 2, 1 become 2, 1, 0 and the level-2 quest
      // wins; if all are 0, one is picked at random.
      satisfiedQuests.Sort(SortOnImportanceLevel);
      if (satisfiedQuests[0].ImportanceLevel > 0)
      {
        return satisfiedQuests[0];
      }
      else
      {
        int questIdx = rand.RangeIntExclusive(0, satisfiedQuests.Count);
        return satisfiedQuests[questIdx];
      }
    }

    // Reached only when no Teaching quest qualified, so the list is still empty; this pass checks
    // requirements alone, not playerMeta.Quests.
    foreach (KeyValuePair<FProtoQuest.QuestTypes, List<FProtoQuest>> entry in mQuestsByType)
    {
      if (entry.Key != FProtoQuest.QuestTypes.Teaching && entry.Value != null)
      {
        for (int i = 0; i < entry.Value.Count; ++i)
        {

          FProtoQuest quest = mQuestsByType[entry.Key][i];

          if (quest.CheckRequirements(initialData))
          {
            satisfiedQuests.Add(quest);
          }
        }
      }
    }

    if(satisfiedQuests.Count == 1)
    {
      return satisfiedQuests[0];
    }
    else if (satisfiedQuests.Count > 1)
    {
      int questIdx = rand.RangeIntExclusive(0, satisfiedQuests.Count);
      return satisfiedQuests[questIdx];
    }

    // Null when no definition of any type qualifies.
    return null;
  }

  //-----------------------------------------------------------------//
  protected int SortOnImportanceLevel(FProtoQuest a, FProtoQuest b)
  {
    // Compares b to a so higher importance comes first; null entries sort ahead of any quest.
    if (a == null && b == null)
      return 0;

    if (a == null)
      return -1;

    if (b == null)
      return 1;

    return b.ImportanceLevel.CompareTo(a.ImportanceLevel);
  }

  //-----------------------------------------------------------------//
  public FProtoQuest GetQuestByDBID(int dbid)
  {
    FProtoQuest ret = null;
    mQuestsByDBID.TryGetValue(dbid, out ret);
    return ret;
  }

  //-----------------------------------------------------------------//
  public FProtoQuest GetQuest(string name)
  {
    // Names rejected by FCoreUtil.Valid return null without a lookup.
    if (!FCoreUtil.Valid(name))
      return null;

    FProtoQuest ret = null;
    if (mQuestDictionary.TryGetValue(name, out ret))
    {
      return ret;
    }
    return null;
  }
  #endregion // Quest

  //////////////////////////////////////////////////////////////////////
  // Quest
  //
  public static int MaxActiveQuests = 3;

  protected string mFilename;

  public bool RequireFTUEDone { get; protected set; }

  public int QuestCooldownSeconds { get; protected set; }

  /// <summary>
  /// Returns the live list, which a later LoadXml clears and refills.
  /// </summary>
  public List<FProtoQuest> Quests { get { return mQuests; } }
  protected List<FProtoQuest> mQuests = new List<FProtoQuest>();
  /// <summary>
  /// Each list holds one QuestType's definitions in load order.
  /// </summary>
  protected Dictionary<FProtoQuest.QuestTypes, List<FProtoQuest>> mQuestsByType = new Dictionary<FProtoQuest.QuestTypes, List<FProtoQuest>>();
  protected Dictionary<int, FProtoQuest> mQuestsByDBID = new Dictionary<int, FProtoQuest>();
  protected Dictionary<string, FProtoQuest> mQuestDictionary = new Dictionary<string, FProtoQuest>();
  /// <summary>
  /// Filled by AddTrackedTags, queried by IsTagTracked.
  /// </summary>
  protected HashSet<string> trackedTags = new HashSet<string>();

  //-----------------------------------------------------------------//
  protected event Action mQuestsChangedEvent;
}
