/*
 * Restricted, predicted command that removes every pack the player holds, with one removal change
 * per pack entry identified by name and seed, then saves.
 */
using System.Linq;

namespace TangoMeta.MetaCommands.Restricted
{
	/// <summary>Takes every unopened pack away.</summary>
	public class FMetaCommandClearPacks : FMetaCommand, IMetaCommandRestricted
	{
		const uint cCurrentBinaryVersion = 0;

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FMetaCommandDelta delta = new FMetaCommandDelta();
			// ToList takes a snapshot, so the loop may apply removals that change Packs while it
			// is walked.
			foreach (FPlayerPack pack in playerMeta.Packs.ToList())
				playerMeta.ApplyChange(new FMetaChangePack { Verb = MetaChangeVerb.Remove, PackName = pack.Name, Seed = pack.Seed, Quantity = 1 }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			// Version word only; the command has no fields.
			reader.ReadUInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
		}
	}
}
