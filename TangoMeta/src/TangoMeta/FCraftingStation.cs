using System;

namespace TangoMeta
{
	/// <summary>
	/// A crafting station the player owns: its proto, the uses left (below 0: unlimited) and what it is making.
	/// It is ready to use while it holds no recipe or egg; a finished craft stays until collected.
	/// </summary>
	public partial class FCraftingStation : IBinReadWrite
	{
		public string StationGUID { get; private set; }
		public FProtoCraftingStation ProtoCraftingStation { get; private set; }
		public int Uses { get; private set; }
		public int RecipeDBID { get; private set; }
		public int EggDBID { get; private set; }
		public int CardDBID { get; private set; }
		public int CraftingSlot { get; private set; }
		public ulong TransactionID { get; private set; }
		public DateTime StartTime { get; private set; }
		public DateTime EndTime { get; private set; }

		public bool ReadyToUse { get { return RecipeDBID < 0 && EggDBID < 0; } }
		public bool IsCrafting { get { return !ReadyToUse; } }
		/// <summary>The transaction that started the station's recipe, or none while no recipe runs.</summary>
		public ulong? RecipeStartedTransactionID { get { return RecipeDBID < 0 ? (ulong?)null : TransactionID; } }

		/// <summary>The gems that finish the craft now: the rate per started minute of the time left (FMeta.GetGemSkipCost).</summary>
		public int GetCraftingFastForwardGemCost(FPlayerMeta playerMeta, int secondsRemaining)
		{
			int minutes;
			return FMeta.GetGemSkipCost(secondsRemaining, out minutes);
		}

		public FCraftingStation()
		{
			RecipeDBID = -1;
			EggDBID = -1;
		}

		public FCraftingStation(FProtoCraftingStation proto, string stationGUID) : this()
		{
			ProtoCraftingStation = proto;
			StationGUID = stationGUID;
			Uses = proto == null ? 0 : proto.Uses;
		}

		public static FCraftingStation Create(FMetaChangeCraftingStation change)
		{
			return new FCraftingStation(FMeta.CraftingManager.GetProtoCraftingStation(change.CraftingStationDBID), change.Guid.ToString());
		}

		/// <summary>True when the egg may hatch here: it names this station's proto, or none.</summary>
		public bool CanCraftEgg(FProtoEgg egg, out string error)
		{
			bool can = egg.StationDBID == 0 || (ProtoCraftingStation != null && egg.StationDBID == ProtoCraftingStation.DBID);
			error = can ? string.Empty : string.Format("Egg '{0}' hatches only at station DBID {1}", egg.Name, egg.StationDBID);
			return can;
		}

		/// <summary>Starts a recipe or an egg (the other -1), using one use and finishing after the proto's craft time.</summary>
		public void Start(int recipeDBID, int eggDBID, int cardDBID, int craftingSlot, ulong transactionID)
		{
			RecipeDBID = recipeDBID;
			EggDBID = eggDBID;
			CardDBID = cardDBID;
			CraftingSlot = craftingSlot;
			TransactionID = transactionID;
			StartTime = DateTime.UtcNow;
			EndTime = StartTime.AddSeconds(ProtoCraftingStation.CraftSeconds);
			if (Uses > 0)
				--Uses;
		}

		/// <summary>The card a finished craft gives, picked from its choices.</summary>
		public void SelectCard(int cardDBID) { CardDBID = cardDBID; }

		public void FastForward(int seconds) { EndTime = EndTime.AddSeconds(-seconds); }

		/// <summary>Empties the station once its craft is collected.</summary>
		public void Clear()
		{
			RecipeDBID = -1;
			EggDBID = -1;
			CardDBID = 0;
		}

		/// <summary>Takes over the other copy's state.</summary>
		public void Update(FCraftingStation other)
		{
			FBinWriter writer = new FBinWriter();
			other.BinWrite(writer);
			BinRead(new FBinReader(writer.ToArray()));
		}

		public bool BinRead(FBinReader reader)
		{
			StationGUID = reader.ReadString();
			ProtoCraftingStation = FMeta.CraftingManager.GetProtoCraftingStation(reader.ReadUInt());
			Uses = reader.ReadInt();
			RecipeDBID = reader.ReadInt();
			EggDBID = reader.ReadInt();
			CardDBID = reader.ReadInt();
			CraftingSlot = reader.ReadInt();
			TransactionID = reader.ReadUlong();
			StartTime = reader.ReadDateTime();
			EndTime = reader.ReadDateTime();
			return ProtoCraftingStation != null;
		}

		public void BinWrite(FBinWriter writer)
		{
			writer.Write(StationGUID);
			writer.Write(ProtoCraftingStation == null ? 0u : ProtoCraftingStation.DBID);
			writer.Write(Uses);
			writer.Write(RecipeDBID);
			writer.Write(EggDBID);
			writer.Write(CardDBID);
			writer.Write(CraftingSlot);
			writer.Write(TransactionID);
			writer.Write(StartTime);
			writer.Write(EndTime);
		}
	}

	/// <summary>A fusion station the player owns and the card's shards it is fusing (none: ready to use).</summary>
	public class FFusionStation : IBinReadWrite
	{
		public string StationGUID { get; private set; }
		public FProtoFusionStation ProtoFusionStation { get; private set; }
		public string ShardName { get; private set; }
		public DateTime EndTime { get; private set; }

		public bool ReadyToUse { get { return ShardName == null; } }

		public FFusionStation()
		{
		}

		public FFusionStation(FProtoFusionStation proto, string stationGUID)
		{
			ProtoFusionStation = proto;
			StationGUID = stationGUID;
		}

		public static FFusionStation Create(FMetaChangeFusionStation change)
		{
			return new FFusionStation(FMeta.CraftingManager.GetProtoFusionStation(change.FusionStationDBID), change.Guid.ToString());
		}

		/// <summary>Starts fusing the card's shards, finishing after the proto's fuse time; null stops.</summary>
		public void StartFusing(string shardName, DateTime now)
		{
			ShardName = shardName;
			EndTime = now.AddSeconds(ProtoFusionStation.FuseSeconds);
		}

		public void FastForward(int seconds) { EndTime = EndTime.AddSeconds(-seconds); }

		/// <summary>Takes over the other copy's state.</summary>
		public void Update(FFusionStation other)
		{
			FBinWriter writer = new FBinWriter();
			other.BinWrite(writer);
			BinRead(new FBinReader(writer.ToArray()));
		}

		public bool BinRead(FBinReader reader)
		{
			StationGUID = reader.ReadString();
			ProtoFusionStation = FMeta.CraftingManager.GetProtoFusionStation(reader.ReadUInt());
			ShardName = reader.ReadString();
			EndTime = reader.ReadDateTime();
			return ProtoFusionStation != null;
		}

		public void BinWrite(FBinWriter writer)
		{
			writer.Write(StationGUID);
			writer.Write(ProtoFusionStation == null ? 0u : ProtoFusionStation.DBID);
			writer.Write(ShardName);
			writer.Write(EndTime);
		}
	}
}
