/*
 * Collects what a single transaction awards, grouped by the source that caused each award. A
 * caller pushes a source, adds awardables, which land in whichever source is on top of the stack,
 * and then pops it. Every pushed source also stays in the Sources list after it is popped, so the
 * count properties still include it. Each award gets its own id from the same generator that
 * produced the transaction ID. Reward-card progress is recorded alongside the awards.
 */
using System;
using System.Collections.Generic;
using TangoRules;

namespace TangoMeta {
  public class FAwardableRecord {
    public ulong ID { get; set; }
    public IAwardable Awardable { get; set; }
    /// <summary>
    /// Pairs an awardable with the id that FAwardContext.AddAward drew from its generator.
    /// </summary>
    public FAwardableRecord(ulong id, IAwardable awardable) {
      ID = id;
      Awardable = awardable;
    }
  }

  /// <summary>
  /// Each factory sets Source plus at most one matching key field; the other keys stay null.
  /// </summary>
  public class FAwardSource {
    public AwardSource Source { get; protected set; }
    public List<FAwardableRecord> AwardableRecords { get; protected set; }



    //Key data is data required by the receiver to deduce how the awardable was awarded, e.g a game guid or a quest dbid.

    //Quest
    public int? QuestDBID { get; protected set; }

    //Pack
    public uint? PackDBID { get; protected set; }

    //Game
    public Guid? GameStateID { get; protected set; }

    //DuelChest
    public int? DuelChestDBID { get; protected set; }

    protected List<ulong> mTransactionDetailIDs;


    /// <summary>
    /// The list starts empty, so the count loops in FAwardContext never meet a null record list.
    /// </summary>
    public FAwardSource(AwardSource source) {
      Source = source;
      AwardableRecords = new List<FAwardableRecord>();
    }

    public void AddAward(ulong id, IAwardable awardable) {
      FAwardableRecord record = new FAwardableRecord(id, awardable);
      AwardableRecords.Add(record);
    }


    public static FAwardSource CreateGeneric(AwardSource source) {
      return new FAwardSource(source);
    }

    public static FAwardSource CreateForQuest(int dbid) {
      return new FAwardSource(AwardSource.Quest) { QuestDBID = dbid };
    }

    public static FAwardSource CreateForGame(Guid gameStateID) {
      return new FAwardSource(AwardSource.GameResult) { GameStateID = gameStateID };
    }

    public static FAwardSource CreateForPack(uint dbid) {
      return new FAwardSource(AwardSource.Pack) { PackDBID = dbid };
    }

    public static FAwardSource CreateForDuelChest(int dbid) {
      return new FAwardSource(AwardSource.DuelChest) { DuelChestDBID = dbid };
    }
  }

  public class FAwardContextRewardCardProgress {
    public int RewardCardDBID { get; set; }
    public int Level { get; set; }
    public int ProgressEarned { get; set; }
    public int NewTotal { get; set; }
  }

  public class FAwardContext {
    public ulong TransactionID { get; protected set; }
    public FMetaCommand Command { get; protected set; }
    public AwardProvider Provider { get; protected set; }
    public AwardCurrencyType CurrencyType { get; protected set; }
    public decimal CurrencyPrice { get; protected set; }
    public Guid? GameStateID { get; protected set; }
    public ulong PackDBID { get; protected set; }

    public List<FAwardSource> Sources { get; protected set; }
    public string ReceiptHash { get; protected set; }
    public List<FAwardContextRewardCardProgress> RewardCardProgress { get; protected set; }
    public bool IsSandboxReceipt { get; protected set; }
    

    public Dictionary<int, int> RewardCardFactionProgress { get; protected set; }

    protected Stack<FAwardSource> mSourceStack;
    protected Func<ulong> mTransactionIdGenerator;

    /// <summary>
    /// Returns false for null or empty Sources, and also when every source has no records.
    /// </summary>
    public bool ContainsAwardables {
      get {
        if (Sources != null) {
          for (int i = 0; i < Sources.Count; i++) {
            if (Sources[i].AwardableRecords.Count > 0) {
              return true;
            }
          }
        }
        return false;
      }
    }

    /// <summary>
    /// Sums records across every source ever pushed. For example, sources holding 2 and 3 records
    /// give 5.
    /// </summary>
    public int AwardableCount {
      get {
        int count = 0;
        if (Sources != null) {
          for (int i = 0; i < Sources.Count; i++) {
            count += Sources[i].AwardableRecords.Count;
          }
        }
        return count;
      }
    }

    public void SetCost(AwardCurrencyType currencyType, decimal cost) {
      CurrencyType = currencyType;
      CurrencyPrice = cost;
    }
   
    public void SetPackDBID(ulong dbid) {
      PackDBID = dbid;
    }

    public void SetGameStateID(Guid gameStateID) {
      GameStateID = gameStateID;
    }

    public void SetReceiptHash(string receiptHash, bool isSandboxReceipt) {
      ReceiptHash = receiptHash;
      IsSandboxReceipt = isSandboxReceipt;
    }

    /// <summary>
    /// The generator runs once here for TransactionID and is then kept for award ids. With a
    /// counter that yields 1, 2, 3…, the transaction gets 1 and the first two awards get 2 and 3.
    /// </summary>
    public FAwardContext(Func<ulong> transactionIdGenerator, FMetaCommand command, AwardProvider provider) {
      TransactionID = transactionIdGenerator();
      Command = command;
      Provider = provider;
      mSourceStack = new Stack<FAwardSource>();
      mTransactionIdGenerator = transactionIdGenerator;
      Sources = new List<FAwardSource>();
      RewardCardProgress = new List<FAwardContextRewardCardProgress>();

      RewardCardFactionProgress = new Dictionary<int, int>();
    }

    /// <summary>
    /// Command stays null; PushSource's warning handles that case by printing "null".
    /// </summary>
    public FAwardContext(Func<ulong> idGenerator, AwardProvider provider) : this(idGenerator, null, provider) {

    }

    public void PushSource(FAwardSource source) {
      // An Unknown provider only triggers a warning, and the source is still pushed.
      if (Provider == AwardProvider.Unknown) {
        FCoreUtil.Warning("FAwardContext command '{0}' is setting an FAwardSource object when context Provider is 'Unknown'", Command != null ? Command.GetType().Name : "null");
      }
      mSourceStack.Push(source);
      // Sources is append-only. Pushing the same source twice lists it twice, so its records would
      // be counted twice.
      Sources.Add(source);
    }

    /// <summary>
    /// Popping changes only the stack; the source remains in Sources. If the stack is empty, this
    /// warns and returns null.
    /// </summary>
    public FAwardSource PopSource() {
      if (mSourceStack.Count == 0) {
        FCoreUtil.Warning("Trying to pop an FAwardSource, but the stack is empty");
        return null;
      } else {
        return mSourceStack.Pop();
      }
    }

    /// <summary>
    /// A return of 0 means nothing was recorded: a null awardable, a mission award, a NoAwards
    /// provider, or no pushed source. The generator is not called in any of those cases.
    /// </summary>
    public ulong AddAward(IAwardable awardable) {

      if (awardable == null) {
        return 0;
      }

      if (awardable.GetHardAwardType() == HardAwardTypes.HAT_MISSION) {
        return 0;
      }

      if (Provider == AwardProvider.NoAwards) {
        return 0;
      }

      if (mSourceStack.Count == 0) {
        return 0;
      }

      ulong transactionId = mTransactionIdGenerator();
      // The award goes to the innermost source, the one most recently pushed and not yet popped.
      mSourceStack.Peek().AddAward(transactionId, awardable);
      return transactionId;
    }

    /// <summary>
    /// Progress builds up per faction. For example, registering 10 and then 5 for the same faction
    /// stores 15.
    /// </summary>
    public void RegisterRewardCardProgress(int factionID, int earned) {
      if (RewardCardFactionProgress.ContainsKey(factionID)) {
        RewardCardFactionProgress[factionID] += earned;
      } else {
        RewardCardFactionProgress.Add(factionID, earned);
      }
    }

    public void AddRewardCardProgress(FAwardContextRewardCardProgress progress) {
      if (progress == null) {
        return;
      }

      RewardCardProgress.Add(progress);
    }
  }
}
