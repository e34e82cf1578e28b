/*
 * Gives the player one new crafting station for every crafting station proto, each with a fresh
 * GUID and quantity 1, gathered in one delta and saved.
 */
using System;

namespace TangoMeta.MetaCommands.Restricted
{
	/// <summary>Gives one new crafting station of every kind; their GUIDs come from the server.</summary>
	public class FMetaCommandGrantAllCraftingStations : FMetaCommand, IMetaCommandRestricted
	{
		const uint cCurrentBinaryVersion = 0;

		/// <summary>
		/// The GUIDs are made with Guid.NewGuid during execution. Running only on the master
		/// therefore yields a single set of station identities rather than one per machine.
		/// </summary>
		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FMetaCommandDelta delta = new FMetaCommandDelta();
			foreach (FProtoCraftingStation proto in FMeta.CraftingManager.CraftingStations)
				playerMeta.ApplyChange(new FMetaChangeCraftingStation { Verb = MetaChangeVerb.Create, CraftingStationDBID = proto.DBID, Guid = Guid.NewGuid(), Quantity = 1 }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
		}
	}
}
