/*
 * A restricted command that grants Amount player XP and saves. The payload is the binary version
 * followed by Amount.
 */
namespace TangoMeta
{
    public class FMetaCommandGrantPlayerXp : FMetaCommand, IMetaCommandRestricted
    {
        private const uint cCurrentBinaryVersion = 0;

        public int Amount { get; set; }

        public FMetaCommandGrantPlayerXp()
        {
        }

        public FMetaCommandGrantPlayerXp(int amount)
        {
            Amount = amount;
        }

        override public ExecutionStrategy GetExecutionStrategy()
        {
            return ExecutionStrategy.Predicted;
        }

        override protected FMetaCommandResult ExecuteInternal()
        {
            FMetaManager metaManager = GetMetaManager();
            FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
            // The meta manager is passed along with the amount, unlike the currency grants, which
            // take only the amount.
            playerMeta.EarnPlayerXp(Amount, metaManager);
            playerMeta.Save(overrideCommandProtection:true);

            return Success(null);
        }

        override protected bool ChildBinRead(FBinReader reader)
        {
            // The version is read and discarded so that Amount is read from the right position.
            reader.ReadUInt();
            Amount = reader.ReadInt();
            return true;
        }

        override protected void ChildBinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentBinaryVersion);
            writer.Write(Amount);
        }
    }
}
