/*
 * Collects a reward card once its reward progress is complete, granting one copy of the card.
 * ExecuteInternal resolves the card prototype, its reward card and the player's current reward
 * level. It computes progress as a clamped fraction from GetProgressInfo and rejects anything
 * below 1. On success it pushes a reward-card award source, adds the card, saves the player and
 * returns the change in an FMetaCommandRewardCardCollectResult.
 */
using System.Collections.Generic;
using TangoSim;
using TangoMeta;


public class FMetaCommandRewardCardCollect : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;
    
    public int CardDBID { get; set; }

    public FMetaCommandRewardCardCollect() {}

    public FMetaCommandRewardCardCollect(int cardDBID) : this()
    {
        CardDBID = cardDBID;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override AwardProvider GetAwardProvider()
    {
        return AwardProvider.RewardCard;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {   
        var metaManager = GetMetaManager();
        var playerMeta = metaManager.GetPlayerMeta();

        var cardProto = FSimProtoCardManager.GetProtoCardByDBID(CardDBID);
        if (cardProto == null)
        {
            return Result( FMetaCommandValidity.InvalidCard, "Card {0} does not exist", CardDBID );
        }

        // A prototype that exists but is not a reward card yields null and an InvalidCard result.
        var rewardCard = FMeta.MetaCardManager.GetRewardCard( cardProto );
        if( rewardCard == null )
        {
            return Result( FMetaCommandValidity.InvalidCard, "Card {0} is not a Reward Card", cardProto.Name );
        }

        // A null return means the card has no reward level available for this player.
        var currentLevel = playerMeta.GetCardRewardAvailable( rewardCard );
        if( currentLevel == null )
        {
            return Result( FMetaCommandValidity.InvalidCard, "Card {0} does not have a valid reward level", cardProto.Name );
        }

        var currProgress = 0;
        var reqProgress  = 0;

        var statsManager = metaManager.GetStatsManager();
        // A missing stats manager passes null stats rather than failing the command.
        var data = new FMetaRequirementData
        {
            PlayerMeta = playerMeta
            , PlayerStats = statsManager == null ? null : statsManager.PlayerStatsReadable
        };

        
        if( !currentLevel.GetProgressInfo( data, out currProgress, out reqProgress ) )
        {
            return Result( FMetaCommandValidity.InvalidCard, "Card {0} does not have valid valid progress", cardProto.Name);
        }

        // Progress is currProgress over reqProgress, clamped to the range 0 to 1. 7 of 10 gives
        // 0.7 and is rejected, while 12 of 10 clamps to 1 and passes. When reqProgress is 0 or
        // less, perc stays 0 and collection is refused.
        var perc = 0f;
        if (reqProgress > 0)
        {
            perc = (float)currProgress / (float)reqProgress;
            perc = FMath.Clamp01(perc);
        }

        if( perc < 1 )
        {
            return Result( FMetaCommandValidity.InvalidCard, "Card {0} Reward progress is not complete for collection", cardProto.Name );
        }

        var awardContext = GetAwardContext();
        // The reward-card source is pushed before AddCard runs.
        awardContext.PushSource(FAwardSource.CreateGeneric(AwardSource.RewardCard));
        

        var cardCount = 1;
        // Adds one copy; AddCard returns the change for that copy, which becomes the only loot
        // entry.
        var loot = playerMeta.AddCard(CardDBID, cardCount);
        
        playerMeta.Save( true );
        
        var result = new FMetaCommandRewardCardCollectResult();
        result.Validity = FMetaCommandValidity.Success;
        result.LootResults = new List<FMetaChange>();
        result.LootResults.Add( loot );
        return result;
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        reader.ReadUInt();

        // Reads the uint version and then the DBID, in the order ChildBinWrite writes them.
        CardDBID = reader.ReadInt();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);

        writer.Write(CardDBID);
    }
    
}
