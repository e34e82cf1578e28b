/*
 * Spends a player's shards of one card to start a fusion at one of their fusion stations.
 * ExecuteInternal checks three things in order and returns the first failure: that the station
 * exists and is ready, that the shard name is a card, and that the player owns enough shards. It
 * then records the shard change and the station's new state in one delta and saves. The binary
 * pair writes and reads a version number, then the shard name and the station GUID.
 */
using System;
using TangoSim;

namespace TangoMeta
{
	/// <summary>Starts fusing a card's shards at a free fusion station; the station's proto says how many it takes.</summary>
	public class FMetaCommandFuseShard : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string ShardName { get; set; }
		public string StationGUID { get; set; }

		public FMetaCommandFuseShard()
		{
		}

		public FMetaCommandFuseShard(string shardName, string stationGUID)
		{
			ShardName = shardName;
			StationGUID = stationGUID;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.Crafting; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FFusionStation station = playerMeta.GetFusionStation(StationGUID);
			if (station == null || !station.ReadyToUse)
				return Result(FMetaCommandValidity.InvalidCraftingStation, "Fusion station '{0}' is missing or busy", StationGUID);
			if (FSimProtoCardManager.GetProtoCard(ShardName) == null)
				return Result(FMetaCommandValidity.InvalidCard, "Shard '{0}' is of no card", ShardName);
			int owned;
			playerMeta.Shards.TryGetValue(ShardName, out owned);
			// A shard name with no entry leaves owned at 0. For example, if the station proto
			// needs 10 shards and the player owns 7, then 7 < 10 and the command returns
			// InsufficientResources.
			if (owned < station.ProtoFusionStation.Shards)
				return Result(FMetaCommandValidity.InsufficientResources, "Fusing '{0}' needs {1} shards, but player only has {2}", ShardName, station.ProtoFusionStation.Shards, owned);

			FMetaCommandDelta delta = new FMetaCommandDelta();
			playerMeta.ApplyChange(new FMetaChangeShard { Verb = MetaChangeVerb.Decrement, ShardName = ShardName, Quantity = -station.ProtoFusionStation.Shards }, delta);
			// The fusion start time is read from the executing machine's clock. The command runs
			// only on the master, so this is the master's time.
			station.StartFusing(ShardName, DateTime.UtcNow);
			playerMeta.UpdateStation(station, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			// The version number is read and discarded, and each field after it must follow the
			// order ChildBinWrite uses.
			reader.ReadUInt();
			ShardName = reader.ReadNullableString();
			StationGUID = reader.ReadNullableString();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(ShardName);
			writer.WriteNullableString(StationGUID);
		}
	}
}
