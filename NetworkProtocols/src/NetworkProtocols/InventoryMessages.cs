using System;
using System.Collections.Generic;

// Changes to the profile the server makes outside a meta command, such as shards received from a donation.
namespace NetworkProtocols
{
	/// <summary>
	/// One item change: ItemName is "Kind.id" (e.g. "Shard.101"), Amount is signed.
	/// </summary>
	public class InventoryUpdateDelta : BotNetMessage
	{
		public const uint cPacketType = 1645120638u;

		public InventoryUpdateDelta ()
		{
			PacketType = cPacketType;
			ItemName = string.Empty;
		}

		public string ItemName { set; get; }

		public Int32 Amount { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteString ( ref _arr, ref _index, ItemName );
			ArrayManager.WriteInt32 ( ref _arr, ref _index, Amount );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			ItemName = ArrayManager.ReadString ( data, ref _index );
			Amount = ArrayManager.ReadInt32 ( data, ref _index );
		}
	}

	/// <summary>
	/// Server push: items in the player's profile changed.
	/// </summary>
	public class PushInventoryUpdate : BotNetMessage
	{
		public const uint cPacketType = 1117202038u;

		public PushInventoryUpdate ()
		{
			PacketType = cPacketType;
			Changes = new List<InventoryUpdateDelta> ();
		}

		public List<InventoryUpdateDelta> Changes { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteList ( ref _arr, ref _index, Changes, ArrayManager.WriteMessage );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Changes = ArrayManager.ReadList ( data, ref _index, ArrayManager.ReadMessage<InventoryUpdateDelta> );
		}
	}
}
