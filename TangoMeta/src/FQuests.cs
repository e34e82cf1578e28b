/*
 * Holds a player's active quests, keyed by name so each definition has at most one instance, built
 * from definitions looked up in FMeta.QuestManager. PickQuest fills free slots up to
 * FQuestManager.MaxActiveQuests from GetNewQuest, AddQuest adds one quest by name, and Deserialize
 * or BinRead restore saved quests. A quest whose cooldown has run out is dropped by CheckProgress
 * or CheckForDoneQuests. Each held quest's StateChangeEvent is routed into the collection's own
 * StateChangeEvent, where create and remove changes are also raised, so subscribers see every
 * change. Before a quest is removed, its handler is detached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using TangoMeta;

//=================================================================//
//=================================================================//
public class FQuests : KeyedCollection<string, FQuest>, IBinReadWrite
{
  /// <summary>
  /// Holds the version read by BinRead; BinWrite always writes cCurrentBinaryVersion.
  /// </summary>
  protected uint m_BinaryVersion = 0;
  public uint BinaryVersion { get { return m_BinaryVersion; } protected set { m_BinaryVersion = value; } }
  const uint cCurrentBinaryVersion = 0;

  //===============================================================//
  protected event Action GotNewQuestEvent;

  // XML SERIALIZATION
  //
  public void Serialize(XmlElement root)
  {
    // An empty collection writes no ActiveQuests element; Deserialize then returns early and
    // leaves whatever the collection already holds.
    if (Count == 0) return;

    root = root.AddChild("ActiveQuests");

    for (int i = 0; i < Count; ++i)
    {
      FQuest entry = this[i];

      XmlElement questElem = root.AddChild("Quest", null, "Name", entry.Name);
      entry.SaveXml(questElem);
    }
  }

  //-----------------------------------------------------------------//
  public void Deserialize(XmlElement root)
  {
    root = root.GetChild("ActiveQuests");
    if (root == null) return;

    Clear();

    foreach (XmlNode childNode in root.ChildNodes)
    {
      if (childNode.NodeType == XmlNodeType.Element)
      {
        XmlElement child = childNode as XmlElement;

        string name = child.GetAttrib("Name");
        if (name != null)
        {
          // Entries without a Name, or whose definition is not loaded, are skipped.
          FProtoQuest protoQuest = FMeta.QuestManager.GetQuest(name);
          if (protoQuest != null)
          {
            FQuest quest = FQuest.Create(protoQuest);
            quest.LoadXml(child);
            Add(quest);
            // Subscribing routes this quest's changes to the collection's StateChangeEvent.
            quest.StateChangeEvent += FireStateChangeEvent;
          }
        }
      }
    }
  }

  //-----------------------------------------------------------------//
  public bool BinRead(FBinReader reader)
  {
    // The version is stored but not used to vary the layout read below.
    BinaryVersion = reader.ReadUInt();

    Clear();

    // Layout mirrors BinWrite: a count, then for each quest its name followed by its own data.
    int num = reader.ReadInt();
    for (int i = 0; i < num; ++i)
    {
      string name = reader.ReadString();
      // The quest's bytes are read even for an unknown name, so later entries stay aligned; the
      // unknown quest is then dropped.
      FProtoQuest protoQuest = FMeta.QuestManager.GetQuest(name);
      FQuest quest = FQuest.Create(protoQuest);
      quest.BinRead(reader);
      if (protoQuest != null)
      {
        Add(quest);
        quest.StateChangeEvent += FireStateChangeEvent;
      }
    }

    // Always reports success; dropped unknown quests do not count as a failure.
    return true;
  }

  //-----------------------------------------------------------------//
  public void BinWrite(FBinWriter writer)
  {
    writer.Write(cCurrentBinaryVersion);
    writer.Write(Count);
    for (int i = 0; i < Count; ++i)
    {
      writer.Write(this[i].Name);
      writer.Write(this[i], false);
    }
  }

  //-----------------------------------------------------------------//
  public List<FMetaChange> ToChanges()
  {
    List<FMetaChange> ret = new List<FMetaChange>();
    for (int i = 0; i < Count; i++)
    {
      ret.Add(this[i].ToChange());
    }

    return ret;
  }

  //===============================================================//
  public void AddGotNewQuestEvent(Action action)
  {
    GotNewQuestEvent -= action;
    GotNewQuestEvent += action;
  }

  //-----------------------------------------------------------------//
  public void RemoveGotNewQuestEvent(Action action)
  {
    GotNewQuestEvent -= action;
  }

  //-----------------------------------------------------------------//
  public void CheckProgress(FMetaRequirementData data)
  {
    // Walking backwards lets RemoveAt drop an entry without skipping the next one.
    for (int i = Count - 1; i >= 0; i--)
    {
      // Completed quests are left as they are; a quest on cooldown is removed once
      // QuestRefreshTime has passed, and any other quest updates its progress from data.
      if (!this[i].Complete)
      {
        if (this[i].OnCooldown)
        {
          if (this[i].QuestRefreshTime <= DateTime.UtcNow.ToUniversalTime())
          {
            // Detaching first stops the removed quest forwarding further changes; the remove
            // change is raised before RemoveAt, while this[i] is still that quest.
            this[i].StateChangeEvent -= FireStateChangeEvent;
            FireStateChangeEvent(FMetaChangeQuest.CreateRemove(this[i].Quest.DBID));
            RemoveAt(i);
          }
        }
        else 
        {
          this[i].CheckProgress(data);
        }
      }
    }
  }

  //-----------------------------------------------------------------//
  public void ResetStoredProgress(FPlayerMeta playerMeta, IPlayerStats playerStats)
  {
    for (int i = 0; i < Count; i++)
    {
      this[i].ResetStoredProgress(playerMeta, playerStats);
    }
  }

  //-----------------------------------------------------------------//
  public void UpdateQuestFromChange(FMetaChangeQuest change)
  {
    // Changes for quests that are not active are ignored.
    FQuest quest = GetQuestByDBID(change.QuestDBID);
    if (quest == null)
      return;

    quest.UpdateFromChange(change);
  }
  //-----------------------------------------------------------------//
  public List<FCompletedQuest> CompletedQuests(FMetaManager metaManager, Guid gameStateID, FAwardContext awardContext)
  {
    List<FCompletedQuest> completedQuests = new List<FCompletedQuest>();

    if (Count == 0)
    {
      return completedQuests;
    }

    FPlayerMeta playerMeta = metaManager.GetPlayerMeta();

    if (playerMeta == null)
    { 
      return completedQuests;
    }

    // Quests are gathered from last to first, so the result runs in reverse collection order;
    // complete quests stay in the collection and an analytics fact is sent for each.
    for (int i = Count - 1; i >= 0; i--)
    {
      if (this[i].Complete)
      {
        FQuest quest = this[i];
        completedQuests.Add(new FCompletedQuest(quest.Name, quest.Quest.Reward, quest.StoredProgress));
        // awardContext must be non-null when any quest is complete.
        AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoQuestCompleted(metaManager, quest.QuestInstanceID, (uint)quest.Quest.DBID, gameStateID, awardContext.TransactionID, quest.QuestCreatedOnUTC);
      } 
    }
    return completedQuests;
  }

  //-----------------------------------------------------------------//
  public void CompleteQuest(FPlayerMeta playerMeta, FMetaManager manager, string name)
  {
    // Keys are unique, so at most one quest matches.
    for(int i = Count - 1; i >= 0; i--)
    {
      if(this[i].Name == name)
      {
        FQuest quest = this[i];
        quest.SetComplete();
      }
    }
  }

  //-----------------------------------------------------------------//
  public List<FUpdatedQuest> GetUpdatedQuests(FMetaManager metaManager)
  {
    List<FUpdatedQuest> updatedQuests = new List<FUpdatedQuest>();

    if (Count == 0)
    {
      return updatedQuests;
    }

    if (metaManager == null)
    {
      return updatedQuests;
    }

    // metaManager.GetStatsManager() must return non-null here.
    IPlayerStats DEPRECATED_playerStats = metaManager.GetStatsManager().PlayerStatsReadable;
    FPlayerMeta playerMeta = metaManager.GetPlayerMeta();

    for (int i = Count - 1; i >= 0; i--)
    {
      if(!this[i].Complete && !this[i].OnCooldown)
      {
        int currentProgress = this[i].GetCurrentProgress(playerMeta, DEPRECATED_playerStats);
        int storedProgress = this[i].StoredProgress;

        // Only quests whose live progress is ahead of the stored value are listed, carrying the
        // stored value: stored 3 and current 5 gives an entry with 3.
        if (currentProgress > storedProgress)
        {
          FQuest quest = this[i];
          updatedQuests.Add(new FUpdatedQuest(quest.Name, quest.StoredProgress));
        }
      }
    }

    return updatedQuests;
  }

  //-----------------------------------------------------------------//
  public bool HasQuest(string questName)
  {
    return Contains(questName);
  }
  //-----------------------------------------------------------------//
  public List<string> PickQuest(FMetaManager metaManager)
  {
    try
    {
      List<string> ret = new List<string>();

      FPlayerMeta playerMeta = metaManager.GetPlayerMeta();

      // With no player meta the unlock and FTUE gates are skipped and picking goes ahead.
      if (playerMeta != null)
      {
        // Bitwise test of the DailyQuests flag in UnlockedPlayerFeatures.
        bool questsUnlocked = ((playerMeta.UnlockedPlayerFeatures & PlayerFeatures.DailyQuests) == PlayerFeatures.DailyQuests);

        bool ftueRequirementSatisfied = false;

        // The FTUE rule passes when it is not required, or when it is required and the player has
        // finished the FTUE.
        if (FMeta.QuestManager.RequireFTUEDone && playerMeta.FTUEDone)
        {
          ftueRequirementSatisfied = true;
        }
        else if (!FMeta.QuestManager.RequireFTUEDone)
        {
          ftueRequirementSatisfied = true;
        }

        if (!ftueRequirementSatisfied || !questsUnlocked)
        {
          return ret;
        }
      }

      // Expired cooldown quests are purged first so their slots can be refilled.
      CheckForDoneQuests();

      if(Count >= FQuestManager.MaxActiveQuests)
      {
        return ret;
      }

      FRandom rand = FRandom.Generic;

      // Free slots: with MaxActiveQuests 3 and one active quest, two new quests are sought.
      int numQuests = FQuestManager.MaxActiveQuests - Count;

      // GetNewQuest can keep returning an already active definition, so attempts are capped;
      // numLoop is tested before it is decremented, allowing at most 51 calls.
      int numLoop = 50;
      while (numQuests > 0)
      {
        FProtoQuest newQuest = null;
        newQuest = FMeta.QuestManager.GetNewQuest(rand, metaManager);
        // A null result or an already active name uses up an attempt but not a slot.
        if (newQuest != null && !Contains(newQuest.Name))
        {
          FQuest q = FQuest.Create(newQuest);
          q.AssignQuestInstanceIDAndCreatedOnTime(metaManager);
          q.InitRequirements(metaManager);
          Add(q);
          numQuests--;
          ret.Add(newQuest.Name);

          AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoQuestAssigned(metaManager, q.QuestInstanceID, (uint)q.Quest.DBID);

          q.StateChangeEvent += FireStateChangeEvent;
          // The create change is raised after subscribing, through the same collection event the
          // quest now forwards to.
          FireStateChangeEvent(FMetaChangeQuest.CreateCreate(q));
        }
        if (numLoop-- <= 0)
        {
          break;
        }
      }

      // Raised whenever the gates pass and slots were free, even if no quest was added.
      FireQuestsChangedEvent();

      return ret;
    }
    catch (Exception e)
    {
      // Logs the message, then rethrows with the original stack.
      FCoreUtil.Error(string.Format("FQuests.PickQuest threw exception: {0}. Rethrowing.", e.Message));
      throw;
    }
  }
  //-----------------------------------------------------------------//
  public void ValidateQuestProgress(FStatsManager statsManager)
  {
    for (int i = Count - 1; i >= 0; i--)
    {
      this[i].ValidateQuestProgress(statsManager);
    }
  }
  
  //-----------------------------------------------------------------//
  protected void CheckForDoneQuests()
  {
    // Same cooldown purge as CheckProgress, except that complete quests whose cooldown ran out are
    // removed too.
    for (int i = Count - 1; i >= 0; i--)
    {
      if (this[i].OnCooldown)
      {
        if (this[i].QuestRefreshTime <= DateTime.UtcNow.ToUniversalTime())
        {
          this[i].StateChangeEvent -= FireStateChangeEvent;
          FireStateChangeEvent(FMetaChangeQuest.CreateRemove(this[i].Quest.DBID));
          RemoveAt(i);
        }
      }
    }
  }

  //-----------------------------------------------------------------//
  public FQuest GetQuestByDBID(int dbid)
  {
    FQuest ret = null;
    // Maps the DBID to its definition's name, then looks that name up among active quests; null if
    // either step finds nothing.
    FProtoQuest proto = FMeta.QuestManager.GetQuestByDBID(dbid);
    if (proto != null && Contains(proto.Name))
    {
      ret = this[proto.Name];
    }
    return ret;
  }

  //-----------------------------------------------------------------//
  public void AddQuest(FMetaManager metaManager, string name)
  {
    // Purges expired quests before the capacity check, as PickQuest does.
    CheckForDoneQuests();

    if (Count >= FQuestManager.MaxActiveQuests)
    {
      return;
    }

    FProtoQuest newQuest = FMeta.QuestManager.GetQuest(name);
    // Unknown names and already active quests are ignored; unlike PickQuest, a successful add also
    // raises GotNewQuestEvent.
    if (newQuest != null && !Contains(newQuest.Name))
    {
      FQuest q = FQuest.Create(newQuest);
      q.AssignQuestInstanceIDAndCreatedOnTime(metaManager);
      q.InitRequirements(metaManager);
      Add(q);
      q.StateChangeEvent += FireStateChangeEvent;
      FireStateChangeEvent(FMetaChangeQuest.CreateCreate(q));

      if (GotNewQuestEvent != null)
        GotNewQuestEvent();
    }
  }

  //-----------------------------------------------------------------//
  public void RemoveQuestByDBID(int dbid)
  {
    FProtoQuest quest = FMeta.QuestManager.GetQuestByDBID(dbid);
    if (quest == null)
    {
      return;
    }

    // A definition whose quest is not active is left alone.
    if (!Contains(quest.Name))
    {
      return;
    }

    // Detach and raise the remove change before Remove, while the quest can still be reached by
    // name.
    this[quest.Name].StateChangeEvent -= FireStateChangeEvent;
    FireStateChangeEvent(FMetaChangeQuest.CreateRemove(dbid));
    Remove(quest.Name);
  }

  //-----------------------------------------------------------------//
  public void SortQuestBySlotOrder()
  {
    // Items are copied out, sorted by their definition's Slot in ascending order and re-added,
    // which also rebuilds the name index.
    List<FQuest> sortedList = new List<FQuest>();
    sortedList.AddRange(this);
    sortedList.Sort((FQuest p1, FQuest p2) =>
    {
      if (p1.Quest != null && p2.Quest != null)
        return p1.Quest.Slot.CompareTo(p2.Quest.Slot);
      else
        return FQuestManager.MaxActiveQuests;
    });
    this.Clear();
    for (int i = 0; i < sortedList.Count; i++)
    {
      this.Add(sortedList[i]);
    }
  }

  //===============================================================//
  protected override string GetKeyForItem(FQuest quest)
  {
    // Names key the collection, so Contains, Remove and this[name] work by quest name, and two
    // quests with the same name cannot both be held.
    return quest.Name;
  }

  //-----------------------------------------------------------------//
  protected void FireQuestsChangedEvent()
  {
    // Forwards to the manager's registered quest-change handlers.
    FMeta.QuestManager.FireQuestChangedEvent();
  }

  //-----------------------------------------------------------------//
  public void FireStateChangeEvent(FMetaChange change)
  {
    // Also the handler attached to each quest's StateChangeEvent, so quest-level changes reach the
    // same subscribers.
    if(StateChangeEvent != null)
      StateChangeEvent(change);
  }

  //-----------------------------------------------------------------//
  public event Action<FMetaChange> StateChangeEvent;
}
