/*
 * Collects a finished fusion. The station must be fusing the named shard and be past its EndTime.
 * One copy of the card whose proto name is ShardName is added under the crafting award source. The
 * station is then restarted with no shard at the same instant, updated and saved.
 */
using System;
using TangoSim;

namespace TangoMeta
{
	/// <summary>Collects the card a finished fusion of its shards made; the station is free again.</summary>
	public class FMetaCommandFuseCollect : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string ShardName { get; set; }
		public string StationGUID { get; set; }

		public FMetaCommandFuseCollect()
		{
		}

		public FMetaCommandFuseCollect(string shardName, string stationGUID)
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
			// The shard name must match as well, so a stale or wrong ShardName is refused.
			if (station == null || station.ShardName == null || station.ShardName != ShardName)
				return Result(FMetaCommandValidity.InvalidCraftingStation, "Fusion station '{0}' is not fusing '{1}'", StationGUID, ShardName);
			// Taken once, so the finish check and the station reset use the same instant.
			DateTime now = DateTime.UtcNow;
			if (station.EndTime > now)
				return Result(FMetaCommandValidity.InvalidCraftData, "Fusion station '{0}' finishes at {1}", StationGUID, station.EndTime);

			FMetaCommandDelta delta = new FMetaCommandDelta();
			GetAwardContext().PushSource(FAwardSource.CreateGeneric(AwardSource.Crafting));
			delta.Changes.Add(playerMeta.AddCard(FSimProtoCardManager.GetProtoCard(ShardName).DBID, 1));
			// A null shard frees the station for the next fusion.
			station.StartFusing(null, now);
			playerMeta.UpdateStation(station, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			// Version word, ignored; ShardName and StationGUID follow in write order.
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
