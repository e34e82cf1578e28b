/*
 * Stores the client-supplied LastLevelUpCelebration value on the player and saves, with the
 * NoAwards provider. The value is written to the payload after the version.
 */
namespace TangoMeta
{
    public class FMetaCommandLastLevelUpCelebration : FMetaCommand
    {
        private const uint cCurrentBinaryVersion = 0;

        /// <summary>
        /// There is no constructor that takes this value, so it has to be set directly or through
        /// ChildBinRead before execution.
        /// </summary>
        public int LastLevelUpCelebration { get; set; }

        public FMetaCommandLastLevelUpCelebration()
        {
        }

        override public ExecutionStrategy GetExecutionStrategy()
        {
            return ExecutionStrategy.Predicted;
        }

        override protected AwardProvider GetAwardProvider()
        {
            return AwardProvider.NoAwards;
        }

        override protected FMetaCommandResult ExecuteInternal()
        {
            FMetaManager metaManager = GetMetaManager();
            FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
            playerMeta.LastLevelUpCelebration = LastLevelUpCelebration;
            playerMeta.Save(overrideCommandProtection:true);

            return Success(null);
        }

        override protected bool ChildBinRead(FBinReader reader)
        {
            reader.ReadUInt();
            LastLevelUpCelebration = reader.ReadInt();
            return true;
        }

        override protected void ChildBinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentBinaryVersion);
            writer.Write(LastLevelUpCelebration);
        }
    }
}
