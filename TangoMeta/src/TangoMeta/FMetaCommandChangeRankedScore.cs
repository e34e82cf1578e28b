/*
 * A restricted command that either sets the player's ranked score to Amount or adds Amount to it
 * for the player's current ranked season, then saves. The payload is the version, then the Set
 * flag, then Amount, and ChildBinRead reads them in that same order.
 */
namespace TangoMeta
{
    public class FMetaCommandChangeRankedScore : FMetaCommand, IMetaCommandRestricted
    {
        private const uint cCurrentBinaryVersion = 0;

        public bool Set { get; set; }
        public int Amount { get; set; }

        public FMetaCommandChangeRankedScore()
        {
        }

        public FMetaCommandChangeRankedScore(bool set, int amount)
        {
            Amount = amount;
            Set = set;
        }

        override public ExecutionStrategy GetExecutionStrategy()
        {
            return ExecutionStrategy.Predicted;
        }

        override protected FMetaCommandResult ExecuteInternal()
        {
            FMetaManager metaManager = GetMetaManager();
            FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
            
            // Call different function based on set or change
            if (Set)
            {
                // Both branches pass the player's current RankedSeasonID, so only the active
                // season's score changes.
                playerMeta.SetRankedScore(Amount, playerMeta.RankedSeasonID);
            }
            else
            {
                playerMeta.EarnRankedScore(Amount, 0, playerMeta.RankedSeasonID, 0);
            }
            
            playerMeta.Save(overrideCommandProtection: true);

            return Success(null);
        }

        override protected bool ChildBinRead(FBinReader reader)
        {
            // The version is read and discarded so that Set and Amount line up.
            reader.ReadUInt();
            Set = reader.ReadBool();
            Amount = reader.ReadInt();
            return true;
        }

        override protected void ChildBinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentBinaryVersion);
            writer.Write(Set);
            writer.Write(Amount);
        }
    }
}
