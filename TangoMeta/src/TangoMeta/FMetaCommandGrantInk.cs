/*
 * A restricted command that adds Amount ink to the player through EarnInk and saves right away.
 * The payload is the binary version followed by Amount.
 */
namespace TangoMeta
{
    public class FMetaCommandGrantInk : FMetaCommand, IMetaCommandRestricted
    {
        private const uint cCurrentBinaryVersion = 0;

        public int Amount { get; set; }

        public FMetaCommandGrantInk()
        {
        }

        public FMetaCommandGrantInk(int amount)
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
            playerMeta.EarnInk(Amount);
            playerMeta.Save(overrideCommandProtection: true);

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
