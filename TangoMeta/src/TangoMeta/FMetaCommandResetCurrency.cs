/*
 * A restricted command that brings gold, gems and ink each to zero and then saves. Positive
 * balances are spent in full, and negative balances are earned back by their size; for example,
 * Gold -30 becomes EarnGold(30). The payload holds only the binary version.
 */
namespace TangoMeta
{
    public class FMetaCommandResetCurrency : FMetaCommand, IMetaCommandRestricted
    {
        private const uint cCurrentBinaryVersion = 0;

        public FMetaCommandResetCurrency()
        {
        }

        override public ExecutionStrategy GetExecutionStrategy()
        {
            return ExecutionStrategy.Predicted;
        }

        override protected FMetaCommandResult ExecuteInternal()
        {
            FMetaManager metamanager = GetMetaManager();
            FPlayerMeta playerMeta = metamanager.GetPlayerMeta();

            // A zero balance matches neither branch and is left alone.
            if (playerMeta.Gold > 0)
            {
                playerMeta.SpendGold(playerMeta.Gold);
            }
            else if (playerMeta.Gold < 0)
            {
                playerMeta.EarnGold(-playerMeta.Gold);
            }
            if (playerMeta.Gems > 0)
            {
                playerMeta.SpendGems(playerMeta.Gems);
            }
            else if (playerMeta.Gems < 0)
            {
                playerMeta.EarnGems(-playerMeta.Gems);
            }

            if (playerMeta.Ink > 0)
            {
                playerMeta.SpendInk(playerMeta.Ink);
            }
            else if (playerMeta.Ink < 0)
            {
                playerMeta.EarnInk(-playerMeta.Ink);
            }

            playerMeta.Save(overrideCommandProtection: true);

            return Success(null);
        }

        override protected bool ChildBinRead(FBinReader reader)
        {
            // There are no fields; only the version is read, to keep the stream aligned.
            reader.ReadUInt();
            return true;
        }

        override protected void ChildBinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentBinaryVersion);
        }
    }
}
