/*
 * Collects a finished craft. The station must be crafting, past its EndTime and have a card
 * chosen, which FMetaCommandCraftingSelectCard sets. One copy of that card is added under the
 * crafting award source and the station is cleared. The station is then removed when its Uses are
 * 0, or updated otherwise, before saving.
 */
using System;

namespace TangoMeta
{
	/// <summary>Collects a finished craft's card; the station is emptied, or given up when it has no uses left.</summary>
	public class FMetaCommandCraftingCollect : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string StationGUID { get; set; }

		public FMetaCommandCraftingCollect()
		{
		}

		public FMetaCommandCraftingCollect(string stationGUID)
		{
			StationGUID = stationGUID;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.Crafting; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FCraftingStation station = playerMeta.GetCraftingStation(StationGUID);
			// ReadyToUse means the station is idle, so there is nothing to collect.
			if (station == null || station.ReadyToUse)
				return Result(FMetaCommandValidity.InvalidCraftingStation, "Crafting station '{0}' crafts nothing", StationGUID);
			// Checked against the server clock.
			if (station.EndTime > DateTime.UtcNow)
				return Result(FMetaCommandValidity.InvalidCraftData, "Crafting station '{0}' finishes at {1}", StationGUID, station.EndTime);
			// A CardDBID of 0 means no card was selected.
			if (station.CardDBID == 0)
				return Result(FMetaCommandValidity.InvalidCraftData, "Crafting station '{0}' has no card chosen", StationGUID);

			FMetaCommandDelta delta = new FMetaCommandDelta();
			// The source is pushed before the card is added, so the award context holds the
			// crafting source when AddCard runs.
			GetAwardContext().PushSource(FAwardSource.CreateGeneric(AwardSource.Crafting));
			delta.Changes.Add(playerMeta.AddCard(station.CardDBID, 1));
			// The station is cleared before the Uses check, so both branches record an emptied
			// station.
			station.Clear();
			if (station.Uses == 0)
				playerMeta.ApplyChange(new FMetaChangeCraftingStation { Verb = MetaChangeVerb.Remove, CraftingStationDBID = station.ProtoCraftingStation.DBID, Guid = Guid.Parse(station.StationGUID) }, delta);
			else
				playerMeta.UpdateStation(station, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			StationGUID = reader.ReadNullableString();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(StationGUID);
		}
	}
}
