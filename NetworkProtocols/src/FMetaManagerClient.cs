/*
 * Client-side handling of player meta commands: each request becomes a command object passed to
 * Call, which may run it locally as a prediction and queue it into the current batch for the
 * server. OnUpdate runs after every queued command and whenever outside code calls it; it checks
 * the in-flight batch for a timeout and decides when the current batch goes out, with one batch in
 * flight at a time and a parked copy kept across a disconnect. Connection callbacks move a static
 * ConnectivityStatus through its states, which raises events and feeds a concern level computed at
 * most once per frame. Server replies arrive through OnBatchResult and OnSessionStateResult, which
 * apply per-command results and player deltas or fall back to a fresh Init.
 */
using TangoMeta.MetaCommands.Restricted;
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TangoMeta;
using TangoMeta.Messages;
using TangoSim;

using Debug = TangoSim.Debug;

/// <summary>
/// IsMaster, IsServer and ReturnDeltas all return false, so Call follows each command's own
/// execution strategy and HandleCommandResult takes player state from results.
/// </summary>
public class FMetaManagerClient : FMetaManager
{
    /// <summary>
    /// Static, so handlers registered through any instance fire; PostStateFetch raises it only when
    /// an Init or Reset result carries state and reports success.
    /// </summary>
    public static event Action PlayerMetaStateReceivedEvent;

    /// <summary>
    /// Set in PostStateFetch from the UtcNow carried by the last state-providing result, whether or
    /// not that result succeeded.
    /// </summary>
    public DateTime LastInitUtc { get; protected set; }

    /// <summary>
    /// Backed by the static sConnectivityStatus, so all instances share one status. The setter does
    /// nothing when assigned the value it already holds, so repeated assignments raise no events.
    /// </summary>
    public static ConnectivityStatus ConnectivityStatus
    {
        get { return sConnectivityStatus; }

        protected set
        {
            if ( sConnectivityStatus != value )
            {
                sConnectivityStatus = value;

                // Offline and Online each raise their own event before the general change event;
                // every other status raises only ConnectivityStatusChangedEvent.
                switch ( value )
                {
                    case ConnectivityStatus.Offline:
                        {
                            if ( ConnectivityOfflineEvent != null )
                            {
                                ConnectivityOfflineEvent();
                            }
                        }
                        break;

                    case ConnectivityStatus.Online:
                        {
                            if ( ConnectivityOnlineEvent != null )
                            {
                                ConnectivityOnlineEvent();
                            }
                        }
                        break;
                }

                if ( ConnectivityStatusChangedEvent != null )
                {
                    ConnectivityStatusChangedEvent();
                }
            }
        }
    }

    /// <summary>
    /// The last successful batch ID starts at -1, so AttemptToResume falls back to a full Init
    /// until a batch response has been handled. The meta database is file-backed under the
    /// persistent data path.
    /// </summary>
    public FMetaManagerClient( FMetaConnection metaServer )
    {
        mMetaConnection = metaServer;
        mMetaDatabase = new TangoFileMetaDatabase( FUtil.PersistentDataPath );
        mLastSuccessfulBatchId = -1;
        mSpitfireManager = new TangoMeta.FServerPlatformManager();
    }

    /// <summary>
    /// Static like the status itself, so subscribers hear changes made by any instance.
    /// </summary>
    public static event Action ConnectivityStatusChangedEvent;

    public static event Action ConnectivityOfflineEvent;
    public static event Action ConnectivityOnlineEvent;

    //ConcernLevel
    protected static event Action mConcernLevelChangedEvent;
    /// <summary>
    /// Removes before adding, so a handler registered twice is still called once per change.
    /// Removing a handler that is not subscribed leaves a C# event unchanged.
    /// </summary>
    public static void AddConcernLevelChangedHandler( Action action )
    {
        mConcernLevelChangedEvent -= action;
        mConcernLevelChangedEvent += action;
    }

    /// <summary>
    /// Pairs with AddConcernLevelChangedHandler; because that method never adds duplicates, one
    /// removal fully unsubscribes a handler.
    /// </summary>
    public static void RemoveConcernLevelChangedHandler( Action action )
    {
        mConcernLevelChangedEvent -= action;
    }

    /// <summary>
    /// Recomputes at most once per Unity frame and caches the result in mLastConcernLevel, so the
    /// many calls from Call, OnUpdate and TryConcernBlock in one frame cost one evaluation. The log
    /// line and the change event fire only when the new level differs from the cached one.
    /// </summary>
    public MetaConcernLevel GetConcernLevel()
    {
        if (UnityEngine.Time.frameCount != mLastDetermineConcernFrame)
        {
            string cause;
            MetaConcernLevel newConcern = DetermineConcernLevel(out cause);
            if (newConcern != mLastConcernLevel)
            {
                // The cause string comes from whichever check in DetermineConcernLevel last raised
                // the level.
                FCoreUtil.Log("FMetaManagerClient concern level changing from {0} to {1} because: {2}" , mLastConcernLevel , newConcern , cause);
                mLastConcernLevel = newConcern;
                if (mConcernLevelChangedEvent != null)
                {
                    mConcernLevelChangedEvent();
                }
            }

            // Recorded after the event fires. A handler that calls back in during the event
            // recomputes, finds the level unchanged, and so does not fire the event again.
            mLastDetermineConcernFrame = UnityEngine.Time.frameCount;
        }

        return mLastConcernLevel;
    }

    /// <summary>
    /// Status None or AwaitingInitialConnection maps to Startup, and OutOfSync maps to Block. Every
    /// other status runs four checks in order: in-flight response time, current batch age, current
    /// batch size, then disconnected time. Each check can only raise the level. The first check
    /// that reaches Block returns at once, so the cause names the check that blocked.
    /// </summary>
    protected MetaConcernLevel DetermineConcernLevel(out string cause)
    {
        switch (sConnectivityStatus)
        {
            case ConnectivityStatus.None:
            case ConnectivityStatus.AwaitingInitialConnection:
                cause = "ConnectivityStatus is " + sConnectivityStatus;
                return MetaConcernLevel.Startup;
            case ConnectivityStatus.OutOfSync:
                cause = "ConnectivityStatus is " + sConnectivityStatus;
                return MetaConcernLevel.Block;
            default:
                MetaConcernLevel result = MetaConcernLevel.OK;
                cause = "No concerns";

                DateTime utcNow = DateTime.UtcNow;

                // Copied into locals, which the cause-building lambdas below capture instead of
                // the fields.
                FMetaCommandBatch sendingBatch = mSendingBatch;
                FMetaCommandBatch currentBatch = mCurrentBatch;

                if (sendingBatch != null)
                {
                    // Example: with a response concern time of 5 s, a batch sent 8 s ago raises
                    // the level to Concerned. This check never reaches Block on its own; a hard
                    // timeout is CheckForTimeout's job.
                    TimeSpan timeSinceSend = sendingBatch.GetTimeSinceSend();
                    if (timeSinceSend > sBatchResponseConcernTime)
                    {
                        if (RaiseConcernLevel(ref result, ref cause, MetaConcernLevel.Concerned, () => String.Format("Batch {0} was sent {1} seconds ago, which is greater than {2}", sendingBatch.Id, timeSinceSend.TotalSeconds, sBatchResponseConcernTime.TotalSeconds)))
                        {
                            return result;
                        }
                    }
                }

                // A missing current batch counts as zero commands. Because the age test below
                // checks the count first, it never touches a null batch.
                int currentCommandCount = currentBatch != null ? currentBatch.CommandCount : 0;

                // Two tiers by age. Example with a concern time of 10 s and a block time of 30 s:
                // a batch with 3 commands that is 40 s old yields Block and returns immediately.
                // At 20 s old it yields Concerned and the later checks still run.
                if (currentCommandCount > 0 && currentBatch.Age > sBatchAgeConcernTime)
                {
                    MetaConcernLevel newLevel = MetaConcernLevel.Concerned;
                    if (currentBatch.Age > sBatchAgeBlockTime)
                    {
                        newLevel = MetaConcernLevel.Block;
                    }

                    if (RaiseConcernLevel(ref result, ref cause, newLevel, () => String.Format("Current batch {0} was created {1} seconds ago, and contains {2} commands", currentBatch.Id, currentBatch.Age.TotalSeconds, currentCommandCount)))
                    {
                        return result;
                    }
                }

                // Same two-tier pattern by command count. A count above sBatchConcernCommandCount
                // is Concerned, and above sBatchBlockCommandCount it is Block, regardless of the
                // batch's age.
                if (currentCommandCount > sBatchConcernCommandCount)
                {
                    MetaConcernLevel newLevel = MetaConcernLevel.Concerned;
                    if (currentCommandCount > sBatchBlockCommandCount)
                    {
                        newLevel = MetaConcernLevel.Block;
                    }

                    if (RaiseConcernLevel(ref result, ref cause, newLevel, () => String.Format("Current batch {0} contains {1} commands", currentBatch.Id, currentCommandCount)))
                    {
                        return result;
                    }
                }

                // Disconnection can reach Modal but not Block, so this last check never returns
                // early. OnUpdate reacts to Modal by giving up on the connection.
                TimeSpan timeDisconnected = mMetaConnection.HaveBeenDisconnectedFor();
                
                if (timeDisconnected > sDisconnectedConcernTime)
                {
                    MetaConcernLevel newLevel = MetaConcernLevel.Concerned;
                    if (timeDisconnected > sDisconnectedModalTime)
                    {
                        newLevel = MetaConcernLevel.Modal;
                    }

                    if (RaiseConcernLevel(ref result, ref cause, newLevel, () => String.Format("No connection for {0}",  timeDisconnected)))
                    {
                        return result;
                    }
                }

                return result;
        }
    }

    /// <summary>
    /// Returns true when the current level is Block, and optionally shows the same localized
    /// blocked dialog that Call shows. A caller can then stop before issuing commands that Call
    /// would reject anyway.
    /// </summary>
    public bool TryConcernBlock(bool showDialog = true)
    {
        if (GetConcernLevel() == MetaConcernLevel.Block)
        {
            if (showDialog)
            {
                FApp.HUD.OpenOkDialog(FLoc.GetString("SyncState.Blocked.Title", false), FLoc.GetString("SyncState.Blocked.Details", false), null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Only raises, never lowers: the level and cause change only when newConcernLevel compares
    /// greater than the current level, and only then does the callback build the cause string.
    /// Returns true just when the raised level is Block, telling the caller to stop checking.
    /// Example: current Concerned with new Concerned leaves both unchanged and returns false.
    /// </summary>
    private static bool RaiseConcernLevel(ref MetaConcernLevel currentConcernLevel, ref string currentCause, MetaConcernLevel newConcernLevel, Func<string> causeCallback)
    {
        if (newConcernLevel > currentConcernLevel)
        {
            currentConcernLevel = newConcernLevel;
            currentCause = causeCallback();
                    
            if (currentConcernLevel == MetaConcernLevel.Block)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Tells from a result whether Call showed the blocked dialog. Call returns a Blocked result
    /// and shows the dialog under this same config flag.
    /// </summary>
    public static bool WasBlockDialogShown(FMetaCommandResult result)
    {
        return result.Validity == FMetaCommandValidity.Blocked && FConfig.ShowDialogOnBlockedMetaCall;
    }

    /// <summary>
    /// Exactly these four statuses count as available. OnDisconnected uses this to choose Away,
    /// which OnConnected later treats as resumable, over restarting with AwaitingInitialConnection.
    /// </summary>
    public bool IsAvailable
    {
        get
        {
            return FMetaManagerClient.sConnectivityStatus == ConnectivityStatus.Online
                || FMetaManagerClient.sConnectivityStatus == ConnectivityStatus.AwaitingReconnection
                || FMetaManagerClient.sConnectivityStatus == ConnectivityStatus.Resuming
                || FMetaManagerClient.sConnectivityStatus == ConnectivityStatus.Away;
        }
    }


    /// <summary>
    /// Overlaps IsAvailable on AwaitingReconnection and Resuming. Offline, Online, Away and
    /// OutOfSync are neither pending nor connecting here.
    /// </summary>
    public bool IsConnecting
    {
        get
        {
            return FMetaManagerClient.sConnectivityStatus == ConnectivityStatus.AwaitingInitialConnection
                || FMetaManagerClient.sConnectivityStatus == ConnectivityStatus.AwaitingReconnection
                || FMetaManagerClient.sConnectivityStatus == ConnectivityStatus.Resuming
                || FMetaManagerClient.sConnectivityStatus == ConnectivityStatus.None;
        }
    }




    /// <summary>
    /// Raised by HandleBatchResponse when it is given an error and no batch result.
    /// </summary>
    public event Action<FStorageServerResponseError> BatchErrorEvent;
    /// <summary>
    /// Raised after each Init response that is an init result. The flag is true when the server
    /// reports a newly created player.
    /// </summary>
    public event Action<bool> InitCompleteEvent;

    /// <summary>
    /// False here sends Call down the execution-strategy path and lets HandleCommandResult replace
    /// state from results.
    /// </summary>
    public override bool IsMaster
    {
        get { return false; }
    }

    public override bool IsServer
    {
        get { return false; }
    }

    public override bool ReturnDeltas
    {
        get { return false; }
    }

    public override ITangoMetaDatabase GetMetaDatabase()
    {
        return mMetaDatabase;
    }

    public override FServerPlatformManager GetServerPlatformManager()
    {
        return mSpitfireManager;
    }

    /// <summary>
    /// Like most wrappers below, this only builds a command and passes it to Call. Call decides on
    /// local and server execution and invokes the callback with the outcome.
    /// </summary>
    internal void CallApplySeasonRolloverChanges( uint mOldSeasonID, int mOldSeasonScore, int mOldSeasonPeakScore, bool eligibleForRewards, uint newSeasonID, MetaCommandCallback callback = null )
    {
        FMetaCommandApplySeasonRolloverChanges cmd = new FMetaCommandApplySeasonRolloverChanges( mOldSeasonID,  mOldSeasonScore,  mOldSeasonPeakScore,  eligibleForRewards,  newSeasonID );
        Call( cmd , callback );
    }

    internal void CallClaimSocialReward( ulong rewardID, NetworkProtocols.eSocialRewardType rewardType, MetaCommandCallback callback = null )
    {
        // The enum is sent as its integer value.
        FMetaCommandClaimSocialReward cmd = new FMetaCommandClaimSocialReward( rewardID, (int)rewardType );
        Call( cmd , callback );
    }

    /// <summary>
    /// On an init result, the handler does app-level handling first, then PostStateFetch, which may
    /// set Online. Then it calls the caller's callback, raises InitCompleteEvent, and finally hands
    /// queued server messages to the connection. A result that is not an init result ends the
    /// handler silently, so the caller's callback is not invoked for it. One example is a Blocked
    /// result built by Call.
    /// </summary>
    public void CallInit( string userName = "", MetaCommandCallback callback = null )
    {
        PreStateFetch();

        FMetaCommandInit cmd = new FMetaCommandInit( userName );
        Call( cmd , ( returnedCommand , result ) =>
        {
            FMetaCommandInitResult initResult = result as FMetaCommandInitResult;
            if ( initResult == null )
                return;
                
            // Runs before PostStateFetch, so app-level init handling sees the status as it was
            // before Init completed.
            FApp.HandleInitResult( cmd , initResult );

            PostStateFetch( result );

            if ( callback != null )
            {
                callback( returnedCommand , result );
            }

            if ( InitCompleteEvent != null )
            {
                bool isNew = initResult != null && initResult.IsNew;
                InitCompleteEvent( isNew );
            }

            if ( initResult.QueuedMessages != null )
            {
                FApp.MetaConnection.HandleAckedMessages( initResult.QueuedMessages );
            }
        } );
    }

    /// <summary>
    /// Unlike CallInit, the callback runs for every result, so it is required. PostStateFetch runs
    /// first; for a result without state it only logs a warning.
    /// </summary>
    public void CallReset( string frozenStateId , MetaCommandCallback callback )
    {
        PreStateFetch();

        FMetaCommandReset cmd = new FMetaCommandReset();
        cmd.FrozenStateID = frozenStateId;

        Call( cmd , ( retCommand , result ) =>
        {
            PostStateFetch( result );
            callback( retCommand , result );
        } );
    }

    public void CallCompleteForcedFlowProgress( FlowProgress flowProgressToComplete )
    {
        FMetaCommandCompleteForcedFlowProgress cmd = new FMetaCommandCompleteForcedFlowProgress( flowProgressToComplete );
        Call( cmd , null );
    }

    public void CallLogClientAction( FClientAction clientAction )
    {
        FMetaCommandLogClientAction cmd = new FMetaCommandLogClientAction( clientAction );
        Call( cmd , null );
    }

    public void CallSetLastLevelUpCelebration( int lastLevelUpCelebration )
    {
        FMetaCommandLastLevelUpCelebration cmd = new FMetaCommandLastLevelUpCelebration();
        cmd.LastLevelUpCelebration = lastLevelUpCelebration;
        Call( cmd , null );
    }

    public void CallAddGameRecord( FGameRecord gameRecord )
    {
        FMetaCommandAddGameRecord cmd = new FMetaCommandAddGameRecord();
        cmd.GameRecord = gameRecord;
        Call( cmd , null );
    }

    public void CallBuyCard( string cardName , MetaCommandCallback callback )
    {
        // Built with an object initializer; the callback receives the purchase outcome from Call.
        FMetaCommandBuyCard cmd = new FMetaCommandBuyCard { CardName = cardName };

        Call( cmd , callback );
    }

    public void CallSellCard(string cardName, int itemID, MetaCommandCallback callback)
    {
        FMetaCommandSellCard cmd = new FMetaCommandSellCard { CardName = cardName, ItemID=itemID };

        Call(cmd, callback);
    }

    public void CallSetCurrentAvatar( string avatarName , MetaCommandCallback callback = null )
    {
        FMetaCommandSetCurrentAvatar cmd = new FMetaCommandSetCurrentAvatar();
        cmd.AvatarName = avatarName;
        Call( cmd , callback );
    }

    public void CallSetCurrentVanityCrystal( int dbid , MetaCommandCallback callback = null )
    {
        FMetaCommandSetCurrentVanity cmd = new FMetaCommandSetCurrentVanity();
        cmd.CrystalDBID = dbid;
        Call( cmd , callback );
    }

    public void CallSetVanityOption(int carddbid, int optionDBID, MetaCommandCallback callback = null)
    {
        FMetaCommandSetVanityOption cmd = new FMetaCommandSetVanityOption();
        cmd.CardDBID = carddbid;
        cmd.OptionDBID = optionDBID;

        Call(cmd, callback);
    }
    public void CallSetCurrentDeck( string deckName , MetaCommandCallback callback = null )
    {
        FMetaCommandSetCurrentDeck cmd = new FMetaCommandSetCurrentDeck();
        cmd.DeckName = deckName;
        Call( cmd , callback );
    }

    public void CallSetQuestsNotNew( MetaCommandCallback callback = null )
    {
        FMetaCommandSetQuestsNotNew cmd = new FMetaCommandSetQuestsNotNew();
        Call( cmd , callback );
    }

    public void CallUpdateQuests( MetaCommandCallback callback = null )
    {
        FMetaCommandUpdateQuest cmd = new FMetaCommandUpdateQuest();
        Call( cmd , callback );
    }

    /// <summary>
    /// allowPredictedCallback goes through Call to the command's OnExecute, and Call does not
    /// otherwise use it.
    /// </summary>
    public void CallEndGame( FGameEndData gameEndData , int controlPlayerID , MetaCommandCallback callback , bool allowPredictedCallback = true )
    {
        FMetaCommandEndGame cmd = new FMetaCommandEndGame();
        cmd.GameEndData = gameEndData;
        cmd.ControlPlayerID = controlPlayerID;

        Call( cmd , callback , allowPredictedCallback );
    }

    public void CallEndGameTest( FGameEndData gameEndData , int controlPlayerID , MetaCommandCallback callback , bool allowPredictedCallback = true )
    {
        FMetaCommandEndGameTest cmd = new FMetaCommandEndGameTest();
        cmd.GameEndData = gameEndData;
        cmd.ControlPlayerID = controlPlayerID;

        Call( cmd , callback , allowPredictedCallback );
    }

    public void CallCreateDeck( FSimDeck newDeck , bool makeCurrent , MetaCommandCallback callback = null )
    {
        FMetaCommandCreateDeck cmd = new FMetaCommandCreateDeck();
        cmd.DeckName = newDeck.Name;
        cmd.FactionID = newDeck.FactionID;
        cmd.MakeCurrent = makeCurrent;

        Call( cmd , callback );
    }

    public void CallCopyDeck( string originalDeckName , string newDeckName , bool makeCurrent , MetaCommandCallback callback )
    {
        FMetaCommandCopyDeck cmd = new FMetaCommandCopyDeck
        {
            OriginalDeckName = originalDeckName,
            NewDeckName = newDeckName,
            MakeCurrent = makeCurrent
        };

        Call( cmd , callback );
    }

    public void CallRenameDeck( string originalDeckName , string newDeckName , MetaCommandCallback callback )
    {
        FMetaCommandRenameDeck cmd = new FMetaCommandRenameDeck
        {
            OriginalDeckName = originalDeckName,
            NewDeckName = newDeckName,
        };

        Call( cmd , callback );
    }

    public void CallDeleteDeck( string deckName , MetaCommandCallback callback )
    {
        FMetaCommandDeleteDeck cmd = new FMetaCommandDeleteDeck
        {
            DeckName = deckName,
        };

        Call( cmd , callback );
    }

    public void CallResetNumNewCards( MetaCommandCallback callback )
    {
        FMetaCommandResetNumNewCards cmd = new FMetaCommandResetNumNewCards
        {
        };
        Call( cmd , callback );
    }

    public void CallAddCardToDeck( string cardName , string deckName , MetaCommandCallback callback = null )
    {
        FMetaCommandAddCardToDeck cmd = new FMetaCommandAddCardToDeck();
        cmd.DeckName = deckName;
        cmd.CardName = cardName;
        Call( cmd , callback );
    }

    public void CallRemoveCardFromDeck( string cardName , string deckName , MetaCommandCallback callback = null )
    {
        FMetaCommandRemoveCardFromDeck cmd = new FMetaCommandRemoveCardFromDeck();
        cmd.DeckName = deckName;
        cmd.CardName = cardName;
        Call( cmd , callback );
    }

    /// <summary>
    /// The quantity defaults to one copy.
    /// </summary>
    public void CallGrantCard( string cardName , int quantity = 1 , MetaCommandCallback callback = null )
    {
        FMetaCommandGrantCard cmd = new FMetaCommandGrantCard( cardName , quantity );
        Call( cmd , callback );
    }

    public void CallGrantShard(string shardName, int quantity = 1, MetaCommandCallback callback = null)
    {
        FMetaCommandGrantShard cmd = new FMetaCommandGrantShard(shardName, quantity);
        Call(cmd, callback);
    }

    public void CallGrantSeal( int rarityId , int quantity = 1 , MetaCommandCallback callback = null )
    {
        FMetaCommandGrantSeal cmd = new FMetaCommandGrantSeal( rarityId , quantity );
        Call( cmd , callback );
    }

    public void CallGrantEgg( int dbid , int quantity = 1 , MetaCommandCallback callback = null )
    {
        FMetaCommandGrantEgg cmd = new FMetaCommandGrantEgg( dbid , quantity );
        Call( cmd , callback );
    }

    public void CallSkipQuest( string questName , MetaCommandCallback callback = null , bool allowPredictedCallback = true )
    {
        FMetaCommandSkipQuest cmd = new FMetaCommandSkipQuest( questName );
        Call( cmd , callback , allowPredictedCallback );
    }

    public void CallCheatQuest( string questName , MetaCommandCallback callback = null , bool allowPredictedCallback = true )
    {
        FMetaCommandCheatQuest cmd = new FMetaCommandCheatQuest( questName );
        Call( cmd , callback , allowPredictedCallback );
    }

    public void CallGrantFusionStation( string stationName , int quantity = 1 , MetaCommandCallback callback = null )
    {
        FMetaCommandGrantFusionStation cmd = new FMetaCommandGrantFusionStation( stationName , quantity );
        Call( cmd , callback );
    }

    public void CallGrantCraftingStation( string stationName , int quantity = 1 , MetaCommandCallback callback = null )
    {
        FMetaCommandGrantCraftingStation cmd = new FMetaCommandGrantCraftingStation( stationName , quantity );
        Call( cmd , callback );
    }

    public void CallGrantAllCraftingStations( MetaCommandCallback callback = null )
    {
        FMetaCommandGrantAllCraftingStations cmd = new FMetaCommandGrantAllCraftingStations();
        Call( cmd , callback );
    }

    public void CallFuseShards( string shardName , string stationGUID , MetaCommandCallback callback = null )
    {
        FMetaCommandFuseShard cmd = new FMetaCommandFuseShard( shardName , stationGUID );
        Call( cmd , callback );
    }

    public void CallFuseCollect( string shardName , string stationGUID , MetaCommandCallback callback = null )
    {
        FMetaCommandFuseCollect cmd = new FMetaCommandFuseCollect( shardName , stationGUID );
        Call( cmd , callback );
    }

    public void CallRewardCardCollect(int cardDBID, MetaCommandCallback callback = null)
    {
        FMetaCommandRewardCardCollect cmd = new FMetaCommandRewardCardCollect(cardDBID);
        Call(cmd, callback);
    }

    public void CallFuseFastForward(string stationGUID, int seconds, MetaCommandCallback callback = null)
    {
        FMetaCommandFuseFastForward cmd = new FMetaCommandFuseFastForward(stationGUID, seconds);
        Call(cmd, callback);
    }
    /// <summary>
    /// A negative seed, including the default -1, is replaced with a random one from
    /// FRandom.Generic before the command is built. A caller wanting a reproducible pack passes a
    /// seed of zero or more.
    /// </summary>
    public void CallGrantPack( string packName , int seed = -1 , MetaCommandCallback callback = null )
    {
		if (seed < 0) { seed = FRandom.Generic.NextInt(); }
        FMetaCommandGrantPack cmd = new FMetaCommandGrantPack( packName , seed);
        Call( cmd , callback );
    }

    public void CallClearPacks( MetaCommandCallback callback = null )
    {
        FMetaCommandClearPacks cmd = new FMetaCommandClearPacks();
        Call( cmd , callback );
    }

    public void CallBuyPack( string packName , int quantity , MetaCommandCallback callback = null )
    {
        FMetaCommandBuyPack cmd = new FMetaCommandBuyPack( packName , quantity );
        Call( cmd , callback );
    }

    public void CallClaimVideoReward( string placementName , DateTime claimTime , MetaCommandCallback callback )
    {
        FMetaCommandClaimVideoReward cmd = new FMetaCommandClaimVideoReward( placementName , claimTime );
        Call( cmd , callback );
    }

    public void CallClaimChallengeCompletionReward( string challengeGroupName , MetaCommandCallback callback = null )
    {
        FMetaCommandClaimChallengeCompletionReward cmd = new FMetaCommandClaimChallengeCompletionReward( challengeGroupName );
        Call( cmd , callback );
    }

    public void CallClaimRewardChest( string rewardChestName , MetaCommandCallback callback = null )
    {
        FMetaCommandClaimRewardChest cmd = new FMetaCommandClaimRewardChest( rewardChestName );
        Call( cmd , callback );
    }

    /// <summary>
    /// A null or empty localized name falls back to the pack ID, so the command always receives the
    /// second argument as text.
    /// </summary>
    public void CallGenerateXsollaToken( string packID , string packLocalizedName , MetaCommandCallback callback = null )
    {
        if ( string.IsNullOrEmpty( packLocalizedName ) )
        {
            packLocalizedName = packID;
        }
        FMetaCommandGenerateXsollaToken cmd = new FMetaCommandGenerateXsollaToken( packID , packLocalizedName );
        Call( cmd , callback );
    }

    public void CallClaimPunchCardChest( string punchCardChestName , MetaCommandCallback callback = null )
    {
        FMetaCommandClaimPunchCardChest cmd = new FMetaCommandClaimPunchCardChest( punchCardChestName );
        Call( cmd , callback );
    }

    /// <summary>
    /// The seed is passed through as given; unlike CallGrantPack, negative values are not replaced.
    /// </summary>
    public void CallOpenPack(uint dbid, int seed, MetaCommandCallback callback = null )
    {
        FMetaCommandOpenPack cmd = new FMetaCommandOpenPack(dbid, seed);
        Call(cmd, callback);
    }

	public void CallInitStarterPack( DateTime initTimeUTC, MetaCommandCallback callback = null ) 
	{
	    FMetaCommandInitStarterPack cmd = new FMetaCommandInitStarterPack( initTimeUTC );
	    Call( cmd , callback );
	}

	public void CallClaimDuelChest( DateTime claimTimeUTC, MetaCommandCallback callback = null ) 
	{
	    FMetaCommandClaimDuelChest cmd = new FMetaCommandClaimDuelChest( claimTimeUTC );
	    Call( cmd , callback );
	}

    public void CallDuelChestFastForward( int secondsToFastForward, MetaCommandCallback callback = null ) 
    {
        var cmd = new FMetaCommandDuelChestFastForward( secondsToFastForward );
        Call( cmd, callback );
    }

    public void CallClaimGemPassDay( MetaCommandCallback callback = null )
    {
        FMetaCommandClaimGemPassDay cmd = new FMetaCommandClaimGemPassDay();
        Call( cmd , callback );
    }

    public void CallSetGemPassHasShownRepurchaseFlow( bool hasShownRepurchaseFlow , MetaCommandCallback callback = null )
    {
        FMetaCommandSetGemPassHasShownRepurchaseFlow cmd = new FMetaCommandSetGemPassHasShownRepurchaseFlow( hasShownRepurchaseFlow );
        Call( cmd , callback );
    }

    public void CallAdvanceGemPassActiveDay( System.DateTime newStartTime , MetaCommandCallback callback = null )
    {
        FMetaCommandAdvanceGemPassActiveDay cmd = new FMetaCommandAdvanceGemPassActiveDay( newStartTime );
        Call( cmd , callback );
    }

    /// <summary>
    /// Stamped with the device's current UTC time. Calling ToUniversalTime on a value that is
    /// already UTC leaves it unchanged.
    /// </summary>
    public void CallAddGemPass( MetaCommandCallback callback = null )
    {
        FMetaCommandAddGemPass cmd = new FMetaCommandAddGemPass( System.DateTime.UtcNow.ToUniversalTime() );
        Call( cmd , callback );
    }

    public void CallRemoveGemPass( MetaCommandCallback callback = null )
    {
        FMetaCommandRemoveGemPass cmd = new FMetaCommandRemoveGemPass();
        Call( cmd , callback );
    }

	public void CallGrantGold( int amount , MetaCommandCallback callback = null )
	{
		FMetaCommandGrantGold cmd = new FMetaCommandGrantGold( amount );
		Call( cmd , callback );
	}

	public void CallGrantInk( int amount , MetaCommandCallback callback = null )
	{
		FMetaCommandGrantInk cmd = new FMetaCommandGrantInk( amount );
		Call( cmd , callback );
	}

	public void CallGrantDuelChestPoints( int amount , MetaCommandCallback callback = null )
	{
		FMetaCommandGrantDuelChestPoints cmd = new FMetaCommandGrantDuelChestPoints( amount );
		Call( cmd , callback );
	}

	public void CallPickNewDuelChest( string name , DateTime cooldown , MetaCommandCallback callback = null )
	{
        FMetaCommandPickNewDuelChest cmd = new FMetaCommandPickNewDuelChest( name, cooldown );
        Call( cmd, callback );
	}

    public void CallSkipDuelChestCooldown( MetaCommandCallback callback = null ) 
    {
        var cmd = new FMetaCommandSkipDuelChestCooldown();
        Call( cmd, callback );
    }

	public void CallGrantLevelUnlocks( MetaCommandCallback callback = null )
	{
		FMetaCommandGrantLevelUnlocks cmd = new FMetaCommandGrantLevelUnlocks();
	    Call( cmd , callback );
	}

	public void CallGrantGems( int amount , MetaCommandCallback callback = null )
	{
		FMetaCommandGrantGems cmd = new FMetaCommandGrantGems( amount );
		Call( cmd , callback );
	}

    public void CallResetCurrency( MetaCommandCallback callback = null )
    {
        FMetaCommandResetCurrency cmd = new FMetaCommandResetCurrency();
        Call( cmd , callback );
    }

    public void CallGrantPlayerXp( int amount , MetaCommandCallback callback = null )
    {
        FMetaCommandGrantPlayerXp cmd = new FMetaCommandGrantPlayerXp( amount );
        Call( cmd , callback );
    }

    /// <summary>
    /// Internal like the season and social-reward wrappers, so it can only be called from within
    /// this assembly.
    /// </summary>
    internal void CallCollectTeachingResource(TangoMeta.ResourceType type, int quantity, MetaCommandCallback callback ) 
    {
        var cmd = new FMetaCommandCollectTeachingResource( type, quantity );
        Call( cmd , callback );
    }

    public void CallGrantPlayerLevel( int level , bool almost , MetaCommandCallback callback = null )
    {
        FMetaCommandGrantPlayerLevel cmd = new FMetaCommandGrantPlayerLevel( level , almost );
        Call( cmd , callback );
    }

    public void CallGrantCouncilDeck( MetaCommandCallback callback = null )
    {
        FMetaCommandGrantCouncilDeck cmd = new FMetaCommandGrantCouncilDeck();
        Call( cmd , callback );
    }

    public void CallGrantAllCards( int quantity = 1, MetaCommandCallback callback = null )
    {
        FMetaCommandGrantAllCards cmd = new FMetaCommandGrantAllCards(quantity);
        Call( cmd , callback );
    }

    public void CallGrantAllShards( int quantity = 1, MetaCommandCallback callback = null )
    {
        FMetaCommandGrantAllShards cmd = new FMetaCommandGrantAllShards(quantity);
        Call( cmd , callback );
    }


    public void CallRemoveAllCards( MetaCommandCallback callback = null )
    {
        FMetaCommandRemoveAllCards cmd = new FMetaCommandRemoveAllCards();
        Call( cmd , callback );
    }

    public void CallConvertSealsToInk( MetaCommandCallback callback = null )
    {
        FMetaCommandConvertSealsToInk cmd = new FMetaCommandConvertSealsToInk();
        Call( cmd , callback );
    }

    public void CallCraftingStart(string stationGUID, int recipeDBID, int eggDBID, int cardDBID, int craftingSlot, MetaCommandCallback callback = null)
    {
        FMetaCommandCraftingStart cmd = new FMetaCommandCraftingStart(stationGUID, recipeDBID, eggDBID, cardDBID, craftingSlot);
        Call(cmd, callback);
    }

    public void CallCraftingFastForward(string stationGUID, int secondsToFastForward, MetaCommandCallback callback = null)
    {
        FMetaCommandCraftingFastForward cmd = new FMetaCommandCraftingFastForward(stationGUID, secondsToFastForward);
        Call(cmd, callback);
    }

    public void CallCraftingCollect(string stationGUID, MetaCommandCallback callback = null)
    {
        FMetaCommandCraftingCollect cmd = new FMetaCommandCraftingCollect(stationGUID);
        Call(cmd, callback);
    }

    public void CallCraftingSelectCard(string stationGUID, int cardDBID, MetaCommandCallback callback = null)
    {
        FMetaCommandCraftingSelectCard cmd = new FMetaCommandCraftingSelectCard(stationGUID, cardDBID);
        Call(cmd, callback);
    }

    public void CallCraftingGetChoices(string stationGUID, MetaCommandCallback callback = null)
    {
        FMetaCommandCraftingGetChoices cmd = new FMetaCommandCraftingGetChoices(stationGUID);
        Call(cmd, callback);
    }

    public void CallRedeemQuest(string questName, MetaCommandCallback callback = null)
    {
        FMetaCommandRedeemQuest cmd = new FMetaCommandRedeemQuest(questName);
        Call(cmd, callback);
    }

    public void CallRedeemGameCode( string code , MetaCommandCallback callback = null )
    {
        FMetaCommandRedeemGameCode cmd = new FMetaCommandRedeemGameCode( code );
	    Call( cmd , callback );
	}

    public void CallConvertExtraCards(MetaCommandCallback callback = null)
    {
        FMetaCommandConvertExtraCards cmd = new FMetaCommandConvertExtraCards();
        Call(cmd, callback);
    }

    /// <summary>
    /// After queuing the command, this immediately re-syncs achievements and checks unlocks against
    /// the cached player meta and stats, without waiting for a server result.
    /// </summary>
    public void CallFTUEDone( bool done = true, MetaCommandCallback callback = null )
    {
        FMetaCommandFTUEDone cmd = new FMetaCommandFTUEDone( done );
        Call( cmd , callback );
        TangoMeta.FMetaRequirementData requirementData = new FMetaRequirementData()
        {
            PlayerMeta = mPlayerMeta,
            PlayerStats = mPlayerStats
        };
        FAchievementManager.SyncAchievements();
        TangoMeta.FMeta.CheckUnlocks( requirementData );
    }

    /// <summary>
    /// Always targets the punch card chest named by the literal; only the level comes from the
    /// caller.
    /// </summary>
    public void CallResetPunchCardChest( int level , MetaCommandCallback callback = null )
    {
        var cmd = new FMetaCommandResetPunchCardChest( "PunchCardChest01" , level );
        Call( cmd , callback );
    }

    public void CallIgnoreDeckLimit(bool ignoreDeckLimit = true, MetaCommandCallback callback = null)
    {
        var cmd = new FMetaCommandIgnoreDeckLimit(ignoreDeckLimit);
        Call(cmd, callback);
    }
    public void CallChangeRankedScore( bool set, int amount, MetaCommandCallback callback = null )
    {
        var cmd = new FMetaCommandChangeRankedScore( set, amount );
        Call( cmd, callback );
    }

    /// <summary>
    /// Takes the account ID from the current session, so it needs GetSession to return one. No
    /// callback is passed.
    /// </summary>
    public void CallTriggerSeasonRollover( )
    {
        var cmd = new FMetaCommandTriggerSeasonRollver(this.GetSession().AccountId);
        Call( cmd );
    }

    public void CallUIViewed( string pageName , MetaCommandCallback callback = null )
    {
        var cmd = new FMetaCommandUIViewed( pageName );
        Call( cmd , callback );
    }

    /// <summary>
    /// Keeps only the items that the cached player meta still marks as new, so already-cleared
    /// items produce no traffic. Nothing is sent when there is no player meta, the list is null or
    /// empty, or no item passes the filter.
    /// </summary>
    public void CallNewThingsClear( List<FNewThing> toClear )
    {
        if ( mPlayerMeta == null )
            return;

        if ( toClear == null )
            return;

        if ( toClear.Count == 0 )
            return;

        List<FNewThing> actuallyClear = new List<FNewThing>();
        for ( int i = 0 ; i < toClear.Count ; ++i )
        {
            if ( mPlayerMeta.IsNewThing( toClear[ i ] ) )
            {
                actuallyClear.Add( toClear[ i ] );
            }
        }

        if ( actuallyClear.Count == 0 )
            return;

        FMetaCommandNewThingsClear cmd = new FMetaCommandNewThingsClear();
        cmd.ToClear = actuallyClear;
        Call( cmd );
    }

    /// <summary>
    /// Single-item form of the filter above; it sends a one-element list only when the item is
    /// still new.
    /// </summary>
    public void CallNewThingsClear( FNewThing toClear )
    {
        if ( mPlayerMeta == null )
            return;

        if ( toClear == null )
            return;
        
        if ( !mPlayerMeta.IsNewThing( toClear ) )
            return;

        FMetaCommandNewThingsClear cmd = new FMetaCommandNewThingsClear();
        cmd.ToClear = new List<FNewThing>() { toClear };
        Call( cmd );
    }

    /// <summary>
    /// Stores the session and clears the send backoff, so the next SendBatchIfNeeded may send at
    /// once. It then picks a path from the status. A first or pending connection runs Init with the
    /// session's suggested nickname. An Online or Away client tries to resume, and OutOfSync does
    /// nothing. Offline and Resuming have no case of their own and fall into default, which starts
    /// a first connection.
    /// </summary>
    public void OnConnected( FTangoSession session )
    {
        mSession = session;
        mNextSendAttempt = DateTime.MinValue;

        string nickname = string.Empty;
        // The nickname stays empty when the session carries no nickname result.
        if ( session.NicknameResultData != null )
            nickname = session.NicknameResultData.SuggestedName;

        switch ( ConnectivityStatus )
        {
            case ConnectivityStatus.None:
            default:
                ConnectivityStatus = ConnectivityStatus.AwaitingInitialConnection;
                this.CallInit( nickname );
                break;
            case ConnectivityStatus.AwaitingInitialConnection:
            case ConnectivityStatus.AwaitingReconnection:
                this.CallInit( nickname );
                break;
            case ConnectivityStatus.Online:
            case ConnectivityStatus.Away:
                AttemptToResume();
                break;
            case ConnectivityStatus.OutOfSync:
                break;
        }
    }

    /// <summary>
    /// Only an Offline client moves back to AwaitingInitialConnection; a new attempt leaves any
    /// other status unchanged.
    /// </summary>
    public void OnConnecting()
    {
        switch ( ConnectivityStatus )
        {
            case ConnectivityStatus.Offline:
                {
                    ConnectivityStatus = ConnectivityStatus.AwaitingInitialConnection;
                }
                break;
        }
    }

    /// <summary>
    /// The in-flight batch is parked in mWasSendingBatch instead of being dropped, so a late result
    /// or a resume can still match it. If nothing was in flight, an earlier parked batch is kept.
    /// </summary>
    public void OnDisconnected()
    {
        if ( mSendingBatch != null )
        {
            mWasSendingBatch = mSendingBatch;
        }

        mSendingBatch = null;
        // An available client becomes Away, which OnConnected later resumes. Any other status
        // restarts as a first connection.
        if ( IsAvailable )
        {
            ConnectivityStatus = ConnectivityStatus.Away;
        }
        else
        {
            ConnectivityStatus = ConnectivityStatus.AwaitingInitialConnection;
        }
    }

    /// <summary>
    /// Offline makes DetermineConcernLevel use its general checks. OnConnecting moves Offline back
    /// to AwaitingInitialConnection, and OnConnected's default case starts Init from it.
    /// </summary>
    public void OnGivenUpConnecting()
    {
        ConnectivityStatus = ConnectivityStatus.Offline;
    }

    /// <summary>
    /// Order matters. A Modal concern, meaning a long disconnection, ends the update and asks the
    /// connection to give up when it is not in a connecting state. While OutOfSync, nothing is
    /// timed out or sent. Otherwise the in-flight batch is checked for timeout before the current
    /// batch may be sent.
    /// </summary>
    public void OnUpdate()
    {
        var concernLevel = GetConcernLevel();
        if ( concernLevel == MetaConcernLevel.Modal )
        {
            if ( !mMetaConnection.IsConnecting )
            {
                mMetaConnection.GiveUpConnecting();
            }
            return;
        }

        if ( ConnectivityStatus == ConnectivityStatus.OutOfSync )
            return;

        if ( mSendingBatch != null )
        {
            CheckForTimeout();
        }

        if ( mCurrentBatch != null )
        {
            SendBatchIfNeeded();
        }
    }

    /// <summary>
    /// Treated the same as giving up: status Offline, with both batches left as they are.
    /// </summary>
    public void OnSessionInvalidated()
    {
        ConnectivityStatus = ConnectivityStatus.Offline;
    }

    /// <summary>
    /// Also goes Offline without touching the batches or the resume point.
    /// </summary>
    public void OnBuildMismatch()
    {
        ConnectivityStatus = ConnectivityStatus.Offline;
    }

    /// <summary>
    /// Pending and out-of-sync statuses stay as they are, and None becomes
    /// AwaitingInitialConnection. Any other status, including Online, Resuming and Offline, becomes
    /// Away, so the next OnConnected tries to resume.
    /// </summary>
    public void OnConnectionFailed()
    {
        switch ( ConnectivityStatus )
        {
            case ConnectivityStatus.AwaitingInitialConnection:
            case ConnectivityStatus.AwaitingReconnection:
            case ConnectivityStatus.OutOfSync:
                break;
            case ConnectivityStatus.None:
                {
                    ConnectivityStatus = ConnectivityStatus.AwaitingInitialConnection;
                }
                break;
            default:
                {
                    ConnectivityStatus = ConnectivityStatus.Away;
                }
                break;

        }
    }

    /// <summary>
    /// Resuming needs a batch ID whose response was handled. Without one (-1 after construction or
    /// Reset) there is nothing to resume from, and a full Init runs instead. While Resuming,
    /// SendBatchIfNeeded holds back the current batch until OnSessionStateResult answers.
    /// </summary>
    protected void AttemptToResume()
    {
        if ( mLastSuccessfulBatchId >= 0 )
        {
            ConnectivityStatus = ConnectivityStatus.Resuming;
            SessionStateRequest message = new SessionStateRequest();
            message.LastSuccessfulBatchId = mLastSuccessfulBatchId;
            mMetaConnection.SendMessageToServer( message );
        }
        else
        {
            this.CallInit();
        }
    }

    /// <summary>
    /// Reading BatchResult may throw, and any exception is swallowed. A wrong message type, a throw
    /// or a null result all end in an out-of-sync report. The result is matched against the
    /// in-flight batch, which is restored from the parked slot after a disconnect; results with a
    /// mismatched ID or no batch to match are dropped.
    /// </summary>
    public void OnBatchResult( BaseMessage message )
    {
        MetaBatchResultMessage batchResultMessage = message as MetaBatchResultMessage;
        FMetaCommandBatchResult batchResult = null;
        if ( batchResultMessage != null )
        {
            try
            {
                batchResult = batchResultMessage.BatchResult;
            }
            catch ( Exception )
            {
            }
        }

        if ( batchResult == null )
        {
            FApp.OutOfSync( "CommandBatchResult Deserialize failed" , false );
            return;
        }

        if ( mSendingBatch == null && mWasSendingBatch != null )
        {
            mSendingBatch = mWasSendingBatch;
        }

        if ( mSendingBatch == null )
        {
            //Probably this should never happen...
            return;
        }

        if ( batchResult.BatchId != mSendingBatch.Id )
        {
            //This should never happen
            return;
        }

        // Both slots are cleared before handling, so commands issued from result handlers can
        // start and send a new batch.
        FMetaCommandBatch sentBatch = mSendingBatch;
        mSendingBatch = null;
        mWasSendingBatch = null;
        HandleBatchResponse( sentBatch , batchResult , null );
    }

    /// <summary>
    /// When resuming is allowed, the batch that was in flight or parked is resent unchanged with
    /// its original ID. Otherwise any queued current batch is flagged for immediate send. Status
    /// becomes Online before the server's queued messages are acknowledged. If resuming is refused
    /// or the message has the wrong type, both batches are discarded and status
    /// AwaitingReconnection leads into a fresh Init.
    /// </summary>
    public void OnSessionStateResult( BaseMessage message )
    {
        SessionStateResult stateResult = message as SessionStateResult;
        bool canResume = stateResult != null && stateResult.CanResume;

        if ( stateResult != null )
        {
            FCoreUtil.Log( "SessionStateResult: {0}" , stateResult );
            FApp.ServerGameManager.HandleSessionStateResult( stateResult );
        }
        else
        {
            FCoreUtil.Log( "SessionStateResult: null" );
        }

        if ( canResume )
        {
            // Prefers a batch still marked in flight over the parked copy.
            mSendingBatch = mSendingBatch ?? mWasSendingBatch;
            if ( mSendingBatch != null )
            {
                //Re-send the last batch if it was still awaiting a response
                FCoreUtil.Log( "Resending batch {0} following resume" , mSendingBatch.Id );
                MetaBatchMessage metaBatchMessage = new MetaBatchMessage();
                metaBatchMessage.Batch = mSendingBatch;
                mMetaConnection.SendMessageToServer( metaBatchMessage );
            }
            else if ( mCurrentBatch != null )
            {
                FCoreUtil.Log( "Forcing CurrentBatch to send following session resume." );
                // The actual send happens in SendBatchIfNeeded, which checks
                // ImmediateSendRequested once the status is Online.
                mCurrentBatch.ForceImmediateSend();
            }

            ConnectivityStatus = ConnectivityStatus.Online;
            mMetaConnection.HandleAckedMessages( stateResult.QueuedMessages );
        }
        else
        {
            mSendingBatch = null;
            mCurrentBatch = null;
            ConnectivityStatus = ConnectivityStatus.AwaitingReconnection;
            this.CallInit();
        }
    }

    /// <summary>
    /// Gates run in order. A null command or a nullified manager drops the call without invoking
    /// the callback. Commands issued while another command runs locally are ignored. Restricted
    /// commands get a RestrictedCommand result when the server disallows them. Unless the command
    /// ignores concern, a Block level returns a Blocked result. Surviving commands get OnExecute,
    /// then run locally and/or are queued for the server according to their strategy.
    /// </summary>
    public void Call( FMetaCommand command , MetaCommandCallback callback = null ,
        bool allowPredictedCallback = true )
    {
        if ( command == null )
            return;

        // Set before any early return, so even a rejected command refers to this manager.
        command.SetMetaManager( this );

        if ( mNullified )
        {
            LogCommandJourney( "Ignoring command '{0}' call because PlayerMetaClient is Nullified" , command.GetType() );
            return;
        }

        if ( CommandIsExecutingLocally ) //Don't re-execute command generated by command executed by IMetaView. This may happen as some commands execute others.
        {
            return;
        }

        if ( !FApp.MetaConnection.AllowRestrictedMetaCommands )
        {
            // Checked by interface, so any command type that implements IMetaCommandRestricted is
            // rejected by this gate.
            var restrictedCommand = command as IMetaCommandRestricted;
            if ( restrictedCommand != null )
            {
                FCoreUtil.Warning( "Command '{0}' is restricted, which the current server is configured to reject" , command.GetType().Name );
                if ( callback != null )
                {
                    callback( command , new FMetaCommandResult(
                        FMetaCommandValidity.RestrictedCommand , "Server does not support restricted commands" ) );
                }
                return;
            }
        }

        // Uses the per-frame cached concern level. Reaching Block from batch age or size therefore
        // stops new commands until the backlog is answered.
        if ( !command.IgnoresConcernLevel() && GetConcernLevel() == MetaConcernLevel.Block )
        {
            if ( FConfig.ShowDialogOnBlockedMetaCall )
            {
                FApp.HUD.OpenOkDialog( FLoc.GetString( "SyncState.Blocked.Title" , false ) , FLoc.GetString( "SyncState.Blocked.Details" , false ) , null , null , null , FUIPage.TransitionStyles.Fade , FPageOkDialog.AndroidBackButtonType.Button0 );
            }
            if ( callback != null )
            {
                callback( command , new FMetaCommandResult( FMetaCommandValidity.Blocked, (string) null ) );
            }
            return;
        }

        // For a client this just clears the dirty-stats flag set by OnStatChanged.
        if ( !IsMaster && mStatsDirty )
        {
            mStatsDirty = false;
        }

        command.OnExecute( callback , allowPredictedCallback );

        bool executeLocally , executeServer;
        if ( IsMaster )
        {
            executeLocally = true;
            executeServer = false;
            LogCommandJourney( "Calling local command '{0}'" , command.GetType() );
        }
        else
        {
            // LocalOnly skips the server and ServerOnly skips local execution. Any other strategy,
            // such as PredictedAndServer, does both.
            ExecutionStrategy execStrategy = command.GetExecutionStrategy();
            executeServer = execStrategy != ExecutionStrategy.LocalOnly;
            executeLocally = execStrategy != ExecutionStrategy.ServerOnly;
        }

        if ( executeLocally )
        {
            // The flag brackets Execute, so nested Call invocations made by this command are
            // dropped instead of queued a second time.
            CommandIsExecutingLocally = true;
            FMetaCommandResult executeResult = command.Execute();
            command.SetLocalResult( executeResult );
            CommandIsExecutingLocally = false;

            // A failed prediction is not sent, so the server receives only commands that passed
            // locally.
            if ( !executeResult.WasSuccessful() )
            {
                executeServer = false;
            }
        }

        //Call on server.
        if ( executeServer )
        {
            CallOnServer( command );
        }
    }

    /// <summary>
    /// Matches the exact runtime type, so subclasses do not count. It searches the current batch
    /// and, by default, the in-flight batch; the parked batch is not searched.
    /// </summary>
    public bool HaveCommand( Type type, bool includeSending = true )
    {
        var batches = new List<FMetaCommandBatch>{mCurrentBatch};
        if ( includeSending )
        {
            batches.Add(mSendingBatch);
        }

        for ( var batchIndex = 0 ; batchIndex < batches.Count ; ++batchIndex )
        {
            var batch = batches[ batchIndex ];
            if ( batch != null )
            {
                var n = batch.CommandCount;
                for ( var i = 0 ; i < n ; ++i )
                {
                    if ( batch.Commands[ i ].GetType() == type )
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the ID of the batch the command joined, or -1 when the command is null or the
    /// manager is nullified. It ends with OnUpdate, so the batch may go out within this same call.
    /// </summary>
    public int CallOnServer( FMetaCommand command )
    {
        if ( command == null )
        {
            return (-1);
        }

        if ( mNullified )
        {
            LogCommandJourney( "Ignoring command '{0}' call because StorageServer is Nullified" , command.GetType() );
            return (-1);
        }

        if ( mCurrentBatch == null )
        {
            // sNextBatchId is static and Reset does not touch it, so batch IDs keep rising across
            // resets and instances.
            mCurrentBatch = new FMetaCommandBatch( sNextBatchId++ );
        }
        else
        {
            if ( command is IMetaCommandLimitQueued )
            {
                var limitQueued = command as IMetaCommandLimitQueued;
                // Pruning applies only to an existing batch. It removes the oldest commands of the
                // same type, keeping limit minus one so the command added below fills the last
                // slot.
                var limit = limitQueued.GetLimit() - 1;
                var removed = mCurrentBatch.DeleteOldestCommandsOfType( command.GetType() , limit );
                LogCommandJourney( "Prior to adding a command of type {0}, deleted {1} commands of that type already in the queue" , command.GetType() , removed );
            }
        }

        int currentBatchId = mCurrentBatch.Id;

        // Stamped with the app clock; the journey log records both that time and the raw device
        // UTC time.
        command.UtcNow = FApp.UtcNow;

        mCurrentBatch.AddCommand( command );

        LogCommandJourney( "Command '{0}' added to batch (ID={1}, new CommandCount={2}) at {3} (FApp.UtcNow) {4} (DateTime.UtcNow)" , command.GetType().Name , currentBatchId , mCurrentBatch.CommandCount , command.UtcNow , DateTime.UtcNow );

        OnUpdate();
        return currentBatchId;
    }

    /// <summary>
    /// OutOfSync stops OnUpdate from timing out or sending, and makes the concern level Block. Call
    /// then rejects every command that does not ignore concern.
    /// </summary>
    public void OutOfSync()
    {
        ConnectivityStatus = ConnectivityStatus.OutOfSync;
    }


    /// <summary>
    /// Drops both batches without sending them, leaving the parked batch and the resume point as
    /// they were, then restarts with a fresh Init.
    /// </summary>
    public override void Reinitialize()
    {
        base.Reinitialize();
        mCurrentBatch = null;
        mSendingBatch = null;
        ConnectivityStatus = ConnectivityStatus.AwaitingInitialConnection;
        this.CallInit();
    }

    /// <summary>
    /// Runs Reset first. Afterwards the flag makes Call, CallOnServer, SendCurrentBatch and
    /// HandleBatchResponse bail out; nothing in this class clears it.
    /// </summary>
    public void Nullify()
    {
        Reset();
        mNullified = true;
    }

    /// <summary>
    /// Pending commands are discarded, not sent. The resume point returns to -1, and status None
    /// puts the concern level back to Startup.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        mCurrentBatch = null;
        mSendingBatch = null;
        mLastSuccessfulBatchId = -1;
        ConnectivityStatus = ConnectivityStatus.None;
    }

    /// <summary>
    /// Returns whether anything was pending. A current batch is flagged and offered for sending at
    /// once. SendBatchIfNeeded may still hold it back when a batch is in flight, there is no
    /// connection, the status is Resuming, or the backoff has not expired.
    /// </summary>
    public bool Flush()
    {
        if ( mSendingBatch == null && mCurrentBatch == null )
        {
            return false;
        }

        if ( mCurrentBatch != null )
        {
            mCurrentBatch.ForceImmediateSend();
            SendBatchIfNeeded();
        }

        return true;
    }

    /// <summary>
    /// For a client, results that carry full state first replace the cached player meta and stats.
    /// Then the base handler runs, and any player delta is applied to the app's player meta. The
    /// delta's stat changes go to the stats manager and delta listeners are told. Finally
    /// achievements are synced and the command's PostExecute receives the result.
    /// </summary>
    public override void HandleCommandResult( FMetaCommand command, FMetaCommandResult result )
    {
        if ( result is IMetaCommandResultStateProvider && !IsMaster )
        {
            var stateProvider = result as IMetaCommandResultStateProvider;
            FPlayerMeta playerMeta = stateProvider.PlayerMeta;
            SetPlayerMeta( playerMeta , true );
            SetPlayerStats( stateProvider.PlayerStats , true );
        }

        // The constant is true, so the base handler runs on every call.
        const bool doDeprecated = true;
        if ( doDeprecated )
        {
            base.HandleCommandResult( command , result );
        }

        if ( result != null && result.PlayerDelta != null )
        {
            FMetaCommandDelta delta = result.PlayerDelta;
            if ( FApp.PlayerMeta != null )
            {
                FApp.PlayerMeta.ApplyDelta( delta, this );
            }

            UpdatePlayerStats( delta.StatsChanges );

            if ( ApplyDeltaAction != null )
            {
                ApplyDeltaAction( command , delta );
            }
        }

        FAchievementManager.SyncAchievements();
        command.PostExecute( result );
    }

    protected static event Action<FMetaCommand , FMetaCommandDelta> ApplyDeltaAction;
    /// <summary>
    /// Same remove-then-add pattern as the concern handlers. The event is static, so a handler
    /// added through one instance fires for deltas applied by any instance.
    /// </summary>
    public void AddApplyDeltaAction( Action<FMetaCommand , FMetaCommandDelta> action )
    {
        ApplyDeltaAction -= action;
        ApplyDeltaAction += action;
    }

    public void RemoveApplyDeltaAction( Action<FMetaCommand , FMetaCommandDelta> action )
    {
        ApplyDeltaAction -= action;
    }

    /// <summary>
    /// This routine bundles up the player stats as delivered from the server and correctly combines it with the existing
    /// player stats object. It allows us to transport stats from the server where there is a limited amount of data 
    /// stored in order to reduce bandwidth.
    /// 
    /// This routine bascially MERGES two sets of values. The base values are provided by the one we have and the incoming
    /// values will be filled in as needed.
    /// </summary>
    /// <param name="stats"></param>
    protected void UpdatePlayerStats( IPlayerStats stats )
    {
        // With no stats yet, the incoming object itself becomes the cache without any merge.
        // Otherwise each collection below is consolidated into the existing object in place.
        if ( mPlayerStats == null )
        {
            mPlayerStats = stats;
            return;
        }

        // The incoming stats object does NOT have all the stats we need so we have to merge it with what we have.
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.GamesPlayed , stats.GamesPlayed );
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.GamesPlayedUntilWin , stats.GamesPlayedUntilWin );
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.GamesWon , stats.GamesWon );
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.CardsEncountered , stats.CardsEncountered );
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.CardsPlayed , stats.CardsPlayed );
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.FactionsPlayed , stats.FactionsPlayed );
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.FactionsWon , stats.FactionsWon );
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.CardsDiscarded , stats.CardsDiscarded );
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.CardPacksBought , stats.CardPacksBought );
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.CardPacksOpened , stats.CardPacksOpened );
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.QuestsCompleted , stats.QuestsCompleted );
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.UIViewed , stats.UIViewed );
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.CardsEarned , stats.CardsEarned );
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.EggsHatched , stats.EggsHatched );
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.RecipesCrafted , stats.RecipesCrafted );

        // Miscellaneous stats are merged through the same consolidation as the typed collections.
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.MiscStats , stats.MiscStats );

        FStatCollectionUtil.ConsolidateStats( mPlayerStats.LevelGroupStartTime, stats.LevelGroupStartTime);
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.LevelGroupFinishCount, stats.LevelGroupFinishCount);

        //Does not support quest-specific versions
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.QuestGamesPlayed , stats.QuestGamesPlayed ); 
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.QuestGamesPlayedUntilWin , stats.QuestGamesPlayedUntilWin );
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.QuestGamesWon , stats.QuestGamesWon ); 
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.QuestFirstWins , stats.QuestFirstWins ); 
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.QuestCardsEncountered , stats.QuestCardsEncountered ); 
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.QuestCardsPlayed , stats.QuestCardsPlayed ); 
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.QuestFactionsPlayed , stats.QuestFactionsPlayed ); 
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.QuestFactionsWon , stats.QuestFactionsWon ); 
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.QuestCardsDiscarded , stats.QuestCardsDiscarded );
        FStatCollectionUtil.ConsolidateStats( mPlayerStats.QuestMiscStats , stats.QuestMiscStats );
    }

    /// <summary>
    /// Null or empty change lists are ignored. Others go to the stats manager, which is how
    /// HandleCommandResult applies delta stat changes.
    /// </summary>
    protected void UpdatePlayerStats( List<FStatsChange> statschanges )
    {
        if ( statschanges == null || statschanges.Count == 0 )
        {
            return;
        }

        FStatsManager statsManager = GetStatsManager();
        statsManager.ApplyChanges( statschanges );
    }

    /// <summary>
    /// Forces out a non-empty current batch and attaches the callback to whichever batch finishes
    /// next: the current one if it has commands, else the in-flight one. With neither, the callback
    /// runs immediately. The send itself waits for the next SendBatchIfNeeded, and PostResult fires
    /// at the end of HandleBatchResponse.
    /// </summary>
    public void FlushQueuedCommands(Action callback)
	{
        if (mCurrentBatch != null && mCurrentBatch.CommandCount > 0)
        {
            mCurrentBatch.ForceImmediateSend();
            if (callback != null)
            {
                mCurrentBatch.PostResult += callback;
            }
        }
        else if (mSendingBatch != null)
        {
            if (callback != null)
            {
                mSendingBatch.PostResult += callback;
            }
        }
        else
        {
            if (callback != null)
            {
                callback();
            }
        }
    }

	/// <summary>
	/// Checks only the current and in-flight batches, so an ID that is parked or already answered
	/// returns false.
	/// </summary>
	public bool BatchExists( int batchId )
	{
		if (mCurrentBatch != null && mCurrentBatch.Id == batchId) 
		{
			return true;
		}

		if (mSendingBatch != null && mSendingBatch.Id == batchId) 
		{
			return true;
		}

		return false;
	}

    /// <summary>
    /// Going past sBatchResponseTimeout is reported as out of sync, with no retry. The same elapsed
    /// time raises the earlier Concerned level through sBatchResponseConcernTime.
    /// </summary>
    protected void CheckForTimeout()
    {
        FMetaCommandBatch sendingBatch = mSendingBatch;
        if ( sendingBatch != null )
        {
            TimeSpan timeSinceSend = sendingBatch.GetTimeSinceSend();
            if ( timeSinceSend > sBatchResponseTimeout )
            {
                FCoreUtil.Log( "Batch {0} timed out waiting for response to batch ID {0} containing {1} commands (Created: {2}, Sent: {3}, TimeSinceSend: {4})" , sendingBatch.Id , sendingBatch.CommandCount , sendingBatch.Created.ToString() , sendingBatch.Sent.ToString() , timeSinceSend.ToString() );
                FApp.OutOfSync( String.Format( "Timed out waiting ({0} seconds) for response for batch {1}" , timeSinceSend.TotalSeconds , sendingBatch.Id ) , false );
            }
        }
    }

    /// <summary>
    /// Requires a current batch, which both callers check. Outside Online, attempts are spaced by a
    /// five-second backoff; a missing connection or a pending resume schedules the next attempt.
    /// Example: a failed attempt at time t blocks further tries until t plus 5 s unless the status
    /// becomes Online.
    /// </summary>
    protected void SendBatchIfNeeded()
    {
        // CurrentBatch.Send() when already in the process of sending should be a no-op.
        if ( mSendingBatch != null )
            return;

        if ( ConnectivityStatus != ConnectivityStatus.Online && mNextSendAttempt > DateTime.UtcNow )
        {
            return;
        }

        if ( mMetaConnection.ConnectionState != MetaConnectionState.Connected )
        {
            LogCommandJourney( "Not sending current batch (ID={0}, CommandCount={1}) because MetaConnection.State={2}" , mCurrentBatch.Id , mCurrentBatch.CommandCount , mMetaConnection.ConnectionState );
            ScheduleNextSendAttempt();
            return;
        }

        if ( ConnectivityStatus == ConnectivityStatus.Resuming )
        {
            LogCommandJourney( "Not sending current batch (ID={0}, CommandCount={1}) because ConnectivityStatus == ConnectivityStatus.Resuming" , mCurrentBatch.Id , mCurrentBatch.CommandCount );
            ScheduleNextSendAttempt();
            return;
        }

        // When sending is allowed, three conditions send the batch at once: master-only commands,
        // age past the queue timeout, or an immediate-send flag. Otherwise the batch keeps
        // collecting commands.
        if ( mCurrentBatch.ContainsMasterOnlyCommands() )
        {
            LogCommandJourney( "Current batch (ID={0}, CommandCount={1}) contains MasterOnly commands, so sending now" , mCurrentBatch.Id , mCurrentBatch.CommandCount );
            SendCurrentBatch();
        }
        else if ( mCurrentBatch.Age > sBatchQueueTimeout )
        {
            LogCommandJourney( "Current batch (ID={0}, CommandCount={1}) age {2} is greater than timeout {3}, so sending" , mCurrentBatch.Id , mCurrentBatch.CommandCount , mCurrentBatch.Age , sBatchQueueTimeout );
            SendCurrentBatch();
        }
        else if ( mCurrentBatch.ImmediateSendRequested() )
        {
            LogCommandJourney( "Current Batch (ID={0}, CommandCount={1}) has immediate send flag set, so sending now" , mCurrentBatch.Id , mCurrentBatch.CommandCount );
            SendCurrentBatch();
        }
    }

    protected void ScheduleNextSendAttempt()
    {
        // OnConnected resets this to MinValue, so a new connection can send without waiting out
        // the backoff.
        mNextSendAttempt = DateTime.UtcNow + new TimeSpan( 0 , 0 , 5 );
    }

    /// <summary>
    /// Moves the current batch into the in-flight slot before sending and clears the parked slot.
    /// If SendMessageToServer reports failure, the batch becomes current again and keeps its
    /// recorded send time. A later SendBatchIfNeeded retries it.
    /// </summary>
    protected void SendCurrentBatch()
    {
        if ( mNullified )
        {
            LogCommandJourney( "Not sending current batch because StorageServer is Nullified" );
            return;
        }

        mCurrentBatch.RecordSendTime();

        LogCommandJourney( "Sending current batch (ID={0}, CommandCount={1}) at {2} (FApp.UtcNow) {3} (DateTime.UtcNow)" , mCurrentBatch.Id , mCurrentBatch.CommandCount , FApp.UtcNow , DateTime.UtcNow );

        mWasSendingBatch = null;
        mSendingBatch = mCurrentBatch;
        mCurrentBatch = null;

        MetaBatchMessage message = new MetaBatchMessage();
        message.Batch = mSendingBatch;
        if ( !mMetaConnection.SendMessageToServer( message ) )
        {
            mCurrentBatch = mSendingBatch;
            mSendingBatch = null;
        }
    }

    /// <summary>
    /// A null result counts as an error and only raises BatchErrorEvent. A batch flagged
    /// unsuccessful is reported out of sync. A successful batch hands each command result to
    /// HandleCommandResult. A predicted command whose server result failed reports out of sync and
    /// ends processing. Otherwise the batch ID becomes the resume point and the batch's PostResult
    /// listeners run.
    /// </summary>
    protected void HandleBatchResponse( FMetaCommandBatch sentBatch , FMetaCommandBatchResult batchResult , FStorageServerResponseError batchError )
    {
        if ( mNullified )
        {
            LogCommandJourney( "Not handling batch response because StorageServer is Nullified" );
            return;
        }

        if ( batchResult == null )
        {
            if ( BatchErrorEvent != null )
            {
                BatchErrorEvent( batchError );
            }
            return;
        }

        // Measured before the results are handled, so the logged time excludes local processing.
        TimeSpan dt = sentBatch.GetTimeSinceSend();

        if ( !batchResult.Success() )
        {
            string reason = "Batch " + batchResult.BatchId + " result Success=false, throwing OOS. TimeSinceSend=" + dt.ToString() + ". Error=" + batchResult.Error;
            FCoreUtil.Log( reason );
            FApp.OutOfSync( reason , false );
        }
        else
        {
            FCoreUtil.Log( "Batch {0} result Success=true. TimeSinceSend={1}." , batchResult.BatchId , dt.ToString() );

            if ( batchResult.CommandResults != null )
            {
                for ( int i = 0; i < batchResult.CommandResults.Count; ++i )
                {
                    FMetaCommandResult serverResult = batchResult.CommandResults[ i ];
                    // Results are paired by position: result i belongs to the i-th command of the
                    // sent batch.
                    FMetaCommand command = sentBatch.Commands[ i ];

                    // Tagged as a server result before any handler sees it.
                    serverResult.SetSource( MetaResultSource.Server );

                    ExecutionStrategy executionStrategy = command.GetExecutionStrategy();
                    switch ( executionStrategy )
                    {
                        case ExecutionStrategy.PredictedAndServer:
                            {
                                if ( !serverResult.WasSuccessful())
                                {
                                    string detail =
                                        "Reason: " + serverResult.Validity.Reason + ", Detail: " + serverResult.Detail;
                                    FApp.OutOfSync( detail , false );
                                    return;
                                }
                            }
                            break;
                            
                        case ExecutionStrategy.ServerOnly:
                            {
                                // Nothing to do here.
                            }
                        break;
                    }

                    HandleCommandResult( command , serverResult );
                }
            }
        }

        // AttemptToResume sends this ID so the server can judge whether the session can continue.
        mLastSuccessfulBatchId = sentBatch.Id;

        sentBatch.FirePostResult();
    }

    /// <summary>
    /// Returns true when local and server results serialize to identical JSON. Validity on both and
    /// PlayerDelta on the remote result are nulled in place for the comparison and restored before
    /// returning.
    /// </summary>
    protected bool CompareResults(FMetaCommand command, FMetaCommandResult remoteResult, FMetaCommandResult localResult)
    {
        FMetaCommandValidity localValidity = localResult.Validity;
        FMetaCommandValidity remoteValidity = remoteResult.Validity;

        FMetaCommandDelta remoteDelta = remoteResult.PlayerDelta;

        //We ignore Validity and PlayerDelta
        localResult.Validity = null;
        remoteResult.Validity = null;

        //We ignore Playerdelta as well because it gets applied as it might be the result of non-determinsitic randomness.

        remoteResult.PlayerDelta = null;

        var ls = JsonHelper.Serialize( localResult , (JsonSerializerSettings) null );
        var rs = JsonHelper.Serialize( remoteResult , (JsonSerializerSettings) null );
        bool b = string.Compare( ls , rs ) == 0;

        localResult.Validity = localValidity;
        remoteResult.Validity = remoteValidity;

        remoteResult.PlayerDelta = remoteDelta;

        return b;
    }

    protected void PreStateFetch()
    {
    }

    /// <summary>
    /// A result without state only logs a warning and leaves status untouched. A stateful but
    /// failed result still updates LastInitUtc and keeps the status. Only success moves the status
    /// to Online and raises PlayerMetaStateReceivedEvent.
    /// </summary>
    protected void PostStateFetch( FMetaCommandResult result )
    {
        var stateProvider = result as IMetaCommandResultStateProvider;
        if ( stateProvider == null )
        {
            FCoreUtil.Warning( "PostStateFetch called with a result that does not implement IMetaCommandResultStateProvider (type is {0})" , result.GetType().Name );
            return;
        }

        LastInitUtc = (DateTime) stateProvider.UtcNow;
        if ( result.WasSuccessful() )
        {
            ConnectivityStatus = ConnectivityStatus.Online;
            if ( PlayerMetaStateReceivedEvent != null )
            {
                PlayerMetaStateReceivedEvent();
            }
        }
    }

    /// <summary>
    /// Sets the flag that Call clears for a client before executing a command.
    /// </summary>
    protected void OnStatChanged()
    {
        mStatsDirty = true;
    }

    /// <summary>
    /// Shows the generic server-error dialog with an empty close action, then moves to OutOfSync,
    /// which blocks further commands through the concern level.
    /// </summary>
    protected void OnServerInitFailed( string messages , int status )
    {
        FApp.HUD.OpenOkDialog( FLoc.GetString( "MainMenu.ServerError.Title" , false ) , FLoc.GetString( "MainMenu.ServerError.Body" , false ) , delegate { }, null , null , FUIPage.TransitionStyles.Fade , FPageOkDialog.AndroidBackButtonType.Button0 );

        ConnectivityStatus = ConnectivityStatus.OutOfSync;
    }

    /// <summary>
    /// Same dialog and OutOfSync transition as a failed server init.
    /// </summary>
    protected void OnBatchError( FStorageServerResponseError error )
    {
        FApp.HUD.OpenOkDialog( FLoc.GetString( "MainMenu.ServerError.Title" , false ) , FLoc.GetString( "MainMenu.ServerError.Body" , false ) , delegate { }, null , null , FUIPage.TransitionStyles.Fade , FPageOkDialog.AndroidBackButtonType.Button0 );

        ConnectivityStatus = ConnectivityStatus.OutOfSync;
    }

    /// <summary>
    /// Adds a fixed prefix to each line so journey lines can be filtered, and logs nothing unless
    /// LogCommandJourneyEvents is set.
    /// </summary>
    protected void LogCommandJourney( string format , params object[] parameters )
    {
        if ( LogCommandJourneyEvents )
        {
            FCoreUtil.Log( "COMMANDJOURNEY: " + format , parameters );
        }
    }

    /// <summary>
    /// Read from FConfig as whole seconds once, when the class is first initialized, so later
    /// config changes do not affect these values.
    /// </summary>
    protected static TimeSpan sBatchQueueTimeout = new TimeSpan( 0 , 0 , FConfig.BatchQueueTimeoutSeconds );
    protected static TimeSpan sBatchResponseTimeout = new TimeSpan( 0 , 0 , FConfig.BatchResponseTimeoutSeconds );

    /// <summary>
    /// Thresholds read by DetermineConcernLevel; the Block values are the second tier of the same
    /// age and size checks.
    /// </summary>
    protected static TimeSpan sBatchResponseConcernTime = new TimeSpan( 0 , 0 , FConfig.BatchResponseConcernTimeSeconds );
    protected static TimeSpan sBatchAgeConcernTime = new TimeSpan( 0 , 0 , FConfig.BatchAgeConcernTimeSeconds );
    protected static int sBatchConcernCommandCount = FConfig.BatchConcernCommandCount;

    protected static int sBatchBlockCommandCount = FConfig.BatchBlockCommandCount;
    protected static TimeSpan sBatchAgeBlockTime = new TimeSpan( 0 , 0 , FConfig.BatchAgeBlockTimeSeconds );

    protected static TimeSpan sDisconnectedConcernTime = new TimeSpan( 0, 0 , FConfig.DisconnectedConcernTimeoutSeconds );
    /// <summary>
    /// The disconnect thresholds lead to Concerned and then Modal; OnUpdate gives up on the
    /// connection once Modal is reached.
    /// </summary>
    public static TimeSpan sDisconnectedModalTime = new TimeSpan( 0, 0 , FConfig.DisconnectedModalTimeoutSeconds );

    protected static int sNextBatchId = 0;
    /// <summary>
    /// Starts as None, which DetermineConcernLevel maps to Startup.
    /// </summary>
    protected static ConnectivityStatus sConnectivityStatus;

    protected FServerPlatformManager mSpitfireManager;
    protected ITangoMetaDatabase mMetaDatabase;

    protected FMetaConnection mMetaConnection;

    protected bool mStatsDirty;

    /// <summary>
    /// Earliest time at which a non-Online client may try to send again; MinValue means no wait.
    /// </summary>
    protected DateTime mNextSendAttempt = DateTime.MinValue;

    /// <summary>
    /// New commands collect here until SendBatchIfNeeded moves the batch to mSendingBatch.
    /// </summary>
    protected FMetaCommandBatch mCurrentBatch;
    /// <summary>
    /// The one batch awaiting a server reply; while it is set, no other batch is sent.
    /// </summary>
    protected FMetaCommandBatch mSendingBatch;
    /// <summary>
    /// Keeps the in-flight batch after a disconnect, so a late reply or a resume can still pick it
    /// up.
    /// </summary>
    protected FMetaCommandBatch mWasSendingBatch;

    /// <summary>
    /// ID of the last batch whose response was handled; -1 means none, which makes AttemptToResume
    /// run Init instead.
    /// </summary>
    protected int mLastSuccessfulBatchId;

    /// <summary>
    /// Cache and frame stamp for GetConcernLevel's once-per-frame evaluation.
    /// </summary>
    protected MetaConcernLevel mLastConcernLevel;
    protected int mLastDetermineConcernFrame;

    protected DateTime mSendTime;
}
