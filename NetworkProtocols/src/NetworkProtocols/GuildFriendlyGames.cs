/*
 * Carries friendly matches hosted inside a guild. A member hosts with a deck, another member
 * accepts with a deck, the host may cancel, and the open matches can be listed. Each request has a
 * reply whose Status starts as Failed, and the server pushes a FriendlyGameInfo with a status when
 * a match is created, cancelled or accepted. FriendlyGameInfo is the shared record, nested in the
 * list reply and in the push. Matches are keyed by the Guid DocID and players by UInt64 SUIDs. As
 * elsewhere, each class writes its header and fields in a fixed order and reads them back in that
 * same order.
 */
using System;
using System.Collections.Generic;

// Friendly matches between members of a guild: the record, requests, replies and the update push.
namespace NetworkProtocols
{
	/// <summary>
	/// One friendly match a member hosts in the guild; GuestSUID is 0 until someone accepts.
	/// </summary>
	public class FriendlyGameInfo : BotNetMessage
	{
		public const uint cPacketType = 431113447u;

		/// <summary>
		/// DocID starts as Guid.Empty and the ids at 0. A GuestSUID of 0 is also the state before
		/// anyone accepts, so a fresh record already reads as unaccepted.
		/// </summary>
		public FriendlyGameInfo ()
		{
			PacketType = cPacketType;
			HostDeckName = string.Empty;
		}

		public Guid DocID { set; get; }

		public UInt64 GuildID { set; get; }

		public UInt64 HostSUID { set; get; }

		public string HostDeckName { set; get; }

		public UInt64 GuestSUID { set; get; }

		/// <summary>
		/// The layout is the Guid, two UInt64s, HostDeckName, then GuestSUID. GuildID and HostSUID
		/// are adjacent and share a type, so swapping them on only one side would exchange guild
		/// and host without any error.
		/// </summary>
		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteGuid ( ref _arr, ref _index, DocID );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, GuildID );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, HostSUID );
			ArrayManager.WriteString ( ref _arr, ref _index, HostDeckName );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, GuestSUID );
			return TrimArray ( _arr, _index );
		}

		/// <summary>
		/// The list reply and the push carry this same record, so a change to this order changes
		/// them too.
		/// </summary>
		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			DocID = ArrayManager.ReadGuid ( data, ref _index );
			GuildID = ArrayManager.ReadUInt64 ( data, ref _index );
			HostSUID = ArrayManager.ReadUInt64 ( data, ref _index );
			HostDeckName = ArrayManager.ReadString ( data, ref _index );
			GuestSUID = ArrayManager.ReadUInt64 ( data, ref _index );
		}
	}

	/// <summary>
	/// Asks to host a friendly match with a deck.
	/// </summary>
	public class RequestHostFriendlyGame : BotNetMessage
	{
		public const uint cPacketType = 3596763139u;

		/// <summary>
		/// HostDeckName is preset to empty, so a fresh request never reaches WriteString with null.
		/// </summary>
		public RequestHostFriendlyGame ()
		{
			PacketType = cPacketType;
			HostDeckName = string.Empty;
		}

		public UInt64 HostSUID { set; get; }

		public string HostDeckName { set; get; }

		/// <summary>
		/// No guild id is sent; only HostSUID and the deck name follow the header.
		/// </summary>
		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, HostSUID );
			ArrayManager.WriteString ( ref _arr, ref _index, HostDeckName );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			HostSUID = ArrayManager.ReadUInt64 ( data, ref _index );
			HostDeckName = ArrayManager.ReadString ( data, ref _index );
		}
	}

	/// <summary>
	/// Reply to RequestHostFriendlyGame.
	/// </summary>
	public class ResponseHostFriendlyGame : BotNetMessage
	{
		public const uint cPacketType = 1001301196u;

		public ResponseHostFriendlyGame ()
		{
			PacketType = cPacketType;
			Status = eGuildOperationStatus.Failed;
		}

		public eGuildOperationStatus Status { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteeGuildOperationStatus ( ref _arr, ref _index, Status );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Status = ArrayManager.ReadeGuildOperationStatus ( data, ref _index );
		}
	}

	/// <summary>
	/// Asks to cancel the friendly match the player hosts.
	/// </summary>
	public class RequestCancelFriendlyGame : BotNetMessage
	{
		public const uint cPacketType = 723806280u;

		public RequestCancelFriendlyGame ()
		{
			PacketType = cPacketType;
		}

		public UInt64 HostSUID { set; get; }

		public Guid DocID { set; get; }

		public UInt64 GuildID { set; get; }

		/// <summary>
		/// The layout is UInt64, Guid, UInt64. HostSUID and GuildID share a type, so if one side
		/// swapped them the two values would be exchanged silently.
		/// </summary>
		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, HostSUID );
			ArrayManager.WriteGuid ( ref _arr, ref _index, DocID );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, GuildID );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			HostSUID = ArrayManager.ReadUInt64 ( data, ref _index );
			DocID = ArrayManager.ReadGuid ( data, ref _index );
			GuildID = ArrayManager.ReadUInt64 ( data, ref _index );
		}
	}

	/// <summary>
	/// Reply to RequestCancelFriendlyGame.
	/// </summary>
	public class ResponseCancelFriendlyGame : BotNetMessage
	{
		public const uint cPacketType = 3223414884u;

		public ResponseCancelFriendlyGame ()
		{
			PacketType = cPacketType;
			Status = eGuildOperationStatus.Failed;
		}

		public eGuildOperationStatus Status { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteeGuildOperationStatus ( ref _arr, ref _index, Status );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Status = ArrayManager.ReadeGuildOperationStatus ( data, ref _index );
		}
	}

	/// <summary>
	/// Asks to join a member's friendly match with a deck.
	/// </summary>
	public class RequestAcceptFriendlyGame : BotNetMessage
	{
		public const uint cPacketType = 3714654737u;

		/// <summary>
		/// GuestDeckName is preset to empty, and DocID and GuestSUID start at Guid.Empty and 0.
		/// </summary>
		public RequestAcceptFriendlyGame ()
		{
			PacketType = cPacketType;
			GuestDeckName = string.Empty;
		}

		public Guid DocID { set; get; }

		public UInt64 GuestSUID { set; get; }

		public string GuestDeckName { set; get; }

		/// <summary>
		/// The Guid comes first here, unlike RequestCancelFriendlyGame, which puts HostSUID before
		/// DocID. Each class's own order is what counts; there is no shared field order.
		/// </summary>
		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteGuid ( ref _arr, ref _index, DocID );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, GuestSUID );
			ArrayManager.WriteString ( ref _arr, ref _index, GuestDeckName );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			DocID = ArrayManager.ReadGuid ( data, ref _index );
			GuestSUID = ArrayManager.ReadUInt64 ( data, ref _index );
			GuestDeckName = ArrayManager.ReadString ( data, ref _index );
		}
	}

	/// <summary>
	/// Reply to RequestAcceptFriendlyGame.
	/// </summary>
	public class ResponseAcceptFriendlyGame : BotNetMessage
	{
		public const uint cPacketType = 913056317u;

		public ResponseAcceptFriendlyGame ()
		{
			PacketType = cPacketType;
			Status = eGuildOperationStatus.Failed;
		}

		public eGuildOperationStatus Status { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteeGuildOperationStatus ( ref _arr, ref _index, Status );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Status = ArrayManager.ReadeGuildOperationStatus ( data, ref _index );
		}
	}

	/// <summary>
	/// Asks for the friendly matches open in the player's guild.
	/// </summary>
	public class RequestGetFriendlyGames : BotNetMessage
	{
		public const uint cPacketType = 1620404627u;

		public RequestGetFriendlyGames ()
		{
			PacketType = cPacketType;
		}

		/// <summary>
		/// PlayerSUID is the only payload, and no guild id is sent.
		/// </summary>
		public UInt64 PlayerSUID { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, PlayerSUID );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			PlayerSUID = ArrayManager.ReadUInt64 ( data, ref _index );
		}
	}

	/// <summary>
	/// Reply to RequestGetFriendlyGames.
	/// </summary>
	public class ResponseGetFriendlyGames : BotNetMessage
	{
		public const uint cPacketType = 2371456348u;

		/// <summary>
		/// Status starts as Failed and FriendlyGames empty, so a bare reply serializes as a failure
		/// with an empty list.
		/// </summary>
		public ResponseGetFriendlyGames ()
		{
			PacketType = cPacketType;
			Status = eGuildOperationStatus.Failed;
			FriendlyGames = new List<FriendlyGameInfo> ();
		}

		public eGuildOperationStatus Status { set; get; }

		public List<FriendlyGameInfo> FriendlyGames { set; get; }

		/// <summary>
		/// Status comes first, then the list written element by element with WriteMessage. The
		/// reader must use ReadMessage&lt;FriendlyGameInfo&gt; to match.
		/// </summary>
		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteeGuildOperationStatus ( ref _arr, ref _index, Status );
			ArrayManager.WriteList ( ref _arr, ref _index, FriendlyGames, ArrayManager.WriteMessage );
			return TrimArray ( _arr, _index );
		}

		/// <summary>
		/// FriendlyGames is replaced by the list ReadList builds, dropping the constructor's empty
		/// list.
		/// </summary>
		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Status = ArrayManager.ReadeGuildOperationStatus ( data, ref _index );
			FriendlyGames = ArrayManager.ReadList ( data, ref _index, ArrayManager.ReadMessage<FriendlyGameInfo> );
		}
	}

	/// <summary>
	/// Server push: a friendly match was created, cancelled or accepted.
	/// </summary>
	public class PushFriendlyGameRequestUpdate : BotNetMessage
	{
		public const uint cPacketType = 2842932791u;

		/// <summary>
		/// Neither property is set: Status holds default(eFriendlyGameRequestStatus), the value 0,
		/// and FriendlyGame starts null.
		/// </summary>
		public PushFriendlyGameRequestUpdate ()
		{
			PacketType = cPacketType;
		}

		public eFriendlyGameRequestStatus Status { set; get; }

		public FriendlyGameInfo FriendlyGame { set; get; }

		/// <summary>
		/// Status goes through the generic WriteEnum rather than a per-enum writer like the other
		/// Status fields, and ReadEnum&lt;eFriendlyGameRequestStatus&gt; must mirror it.
		/// FriendlyGame follows through the optional writer, which pairs with ReadOptional.
		/// </summary>
		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteEnum ( ref _arr, ref _index, Status );
			ArrayManager.WriteOptionalMessage ( ref _arr, ref _index, FriendlyGame );
			return TrimArray ( _arr, _index );
		}

		/// <summary>
		/// Status is read first and the optional match second; reversing them would misread both.
		/// </summary>
		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Status = ArrayManager.ReadEnum<eFriendlyGameRequestStatus> ( data, ref _index );
			FriendlyGame = ArrayManager.ReadOptional ( data, ref _index, ArrayManager.ReadMessage<FriendlyGameInfo> );
		}
	}
}
