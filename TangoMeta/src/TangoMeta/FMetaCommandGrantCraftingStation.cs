/*
 * Gives Quantity new crafting stations of one named proto, each as its own Create change with a
 * fresh GUID and quantity 1, then saves. An unknown name fails with InvalidCraftingStation before
 * anything changes.
 */
using System;

namespace TangoMeta.MetaCommands.Restricted
{
	/// <summary>Gives new crafting stations of the named kind; their GUIDs come from the server.</summary>
	public class FMetaCommandGrantCraftingStation : FMetaCommand, IMetaCommandRestricted
	{
		const uint cCurrentBinaryVersion = 0;

		public string StationName { get; set; }
		public int Quantity { get; set; }

		public FMetaCommandGrantCraftingStation()
		{
		}

		public FMetaCommandGrantCraftingStation(string stationName, int quantity)
		{
			StationName = stationName;
			Quantity = quantity;
		}

		/// <summary>
		/// Station GUIDs are generated during execution, so only the master runs this command,
		/// which gives a single set of GUIDs.
		/// </summary>
		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FProtoCraftingStation proto = FMeta.CraftingManager.GetProtoCraftingStation(StationName);
			if (proto == null)
				return Result(FMetaCommandValidity.InvalidCraftingStation, "Crafting station '{0}' does not exist", StationName);
			FMetaCommandDelta delta = new FMetaCommandDelta();
			// Quantity 3 gives three changes with three different GUIDs. A zero or negative
			// Quantity skips the loop and returns success with an empty delta.
			for (int i = 0; i < Quantity; ++i)
				playerMeta.ApplyChange(new FMetaChangeCraftingStation { Verb = MetaChangeVerb.Create, CraftingStationDBID = proto.DBID, Guid = Guid.NewGuid(), Quantity = 1 }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			StationName = reader.ReadNullableString();
			Quantity = reader.ReadInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(StationName);
			writer.Write(Quantity);
		}
	}
}
