/*
 * A restricted command that gives the player one pack by name, with a caller-chosen seed, and
 * rejects names that have no proto pack. The award context receives the pack's DBID before the
 * pack is added and the player is saved. The payload is the version, then the nullable pack name,
 * then the seed.
 */
namespace TangoMeta
{
    public class FMetaCommandGrantPack : FMetaCommand, IMetaCommandRestricted
    {
        private const uint cCurrentBinaryVersion = 0;

        public string PackName { get; set; }
        public int Seed { get; set; }

        public FMetaCommandGrantPack()
        {
        }

        /// <summary>
        /// The cardName argument is stored as the pack name.
        /// </summary>
        public FMetaCommandGrantPack(string cardName, int seed)
        {
            PackName = cardName;
            Seed = seed;
        }

        override public ExecutionStrategy GetExecutionStrategy()
        {
            return ExecutionStrategy.Predicted;
        }

        override protected FMetaCommandResult ExecuteInternal()
        {
            FMetaManager metaManager = GetMetaManager();
            FPlayerMeta playerMeta = metaManager.GetPlayerMeta();


            FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(PackName);
            if (protoPack == null)
            {
                return Result(FMetaCommandValidity.InvalidPack, "Pack '{0}' does not exist", PackName);
            }

            FAwardContext awardContext = GetAwardContext();
            awardContext.SetPackDBID(protoPack.DBID);
            // The seed comes from the command itself, whereas FMetaCommandBuyPack draws a random
            // seed for each pack.
            playerMeta.AddPack(PackName, Seed);
            playerMeta.Save(overrideCommandProtection:true);

            return Success(null);
        }

        override protected bool ChildBinRead(FBinReader reader)
        {
            // The version is read and discarded before the nullable name and the seed.
            reader.ReadUInt();
            PackName = reader.ReadNullableString();
            Seed = reader.ReadInt();
            return true;
        }

        override protected void ChildBinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentBinaryVersion);
            writer.WriteNullableString(PackName);
            writer.Write(Seed);
        }
    }
}
