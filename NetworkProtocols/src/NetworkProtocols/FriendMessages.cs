/*
 * Friend messages: two list records, FriendItem and FriendRequestItem, plus the requests, replies
 * and server pushes that carry them or a single account number. Each class sets PacketType from
 * its constant, writes the shared header and then its fields through ArrayManager in a fixed
 * order. DeserializeMessage reads them back in that order from the index ReadHeader returns. Lists
 * are written with WriteList and read with ReadList plus a reader for each item, and members that
 * may be null go through the optional writer and ReadOptional. RareCardNotification extends
 * FriendNotification, and PushFriendNotifications carries a list typed by the base class, so it
 * can hold either.
 */
using System;
using System.Collections.Generic;

// Friends: the friend and request records, and the requests, replies and pushes beyond the first friend messages.
namespace NetworkProtocols
{
	/// <summary>
	/// One friend as the friend list shows it; FacebookID is 0 for a friend made in the game.
	/// </summary>
	public class FriendItem : BotNetMessage
	{
		public const uint cPacketType = 2020656779u;

		public FriendItem ()
		{
			PacketType = cPacketType;
			// Strings start empty so a new item serializes zero-length strings instead of null.
			PlayerName = string.Empty;
			GuildName = string.Empty;
			GuildTag = string.Empty;
		}

		public UInt64 AccountSUID { set; get; }

		public UInt64 FacebookID { set; get; }

		public string PlayerName { set; get; }

		public Int32 Level { set; get; }

		public string GuildName { set; get; }

		public string GuildTag { set; get; }

		public Int32 AvatarDBID { set; get; }

		public Int32 RankedScore { set; get; }

		public ePlayerPresence Presence { set; get; }

		public override byte[] SerializeMessage ()
		{
			// With PlayerName "Bo#1" and empty guild name and tag, the body is 32 bytes of numbers
			// (8+8+4+4+4+4) plus strings (4+4, 4, 4), 48 bytes in all.
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, AccountSUID );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, FacebookID );
			ArrayManager.WriteString ( ref _arr, ref _index, PlayerName );
			ArrayManager.WriteInt32 ( ref _arr, ref _index, Level );
			ArrayManager.WriteString ( ref _arr, ref _index, GuildName );
			ArrayManager.WriteString ( ref _arr, ref _index, GuildTag );
			ArrayManager.WriteInt32 ( ref _arr, ref _index, AvatarDBID );
			ArrayManager.WriteInt32 ( ref _arr, ref _index, RankedScore );
			// Presence is written as a four-byte enum value and must be the last field, matching
			// the read below.
			ArrayManager.WriteePlayerPresence ( ref _arr, ref _index, Presence );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			// Same order as SerializeMessage; the three strings set where every field after them
			// sits.
			int _index = ReadHeader ( data );
			AccountSUID = ArrayManager.ReadUInt64 ( data, ref _index );
			FacebookID = ArrayManager.ReadUInt64 ( data, ref _index );
			PlayerName = ArrayManager.ReadString ( data, ref _index );
			Level = ArrayManager.ReadInt32 ( data, ref _index );
			GuildName = ArrayManager.ReadString ( data, ref _index );
			GuildTag = ArrayManager.ReadString ( data, ref _index );
			AvatarDBID = ArrayManager.ReadInt32 ( data, ref _index );
			RankedScore = ArrayManager.ReadInt32 ( data, ref _index );
			Presence = ArrayManager.ReadePlayerPresence ( data, ref _index );
		}
	}

	/// <summary>
	/// One incoming friend request.
	/// </summary>
	public class FriendRequestItem : BotNetMessage
	{
		public const uint cPacketType = 1515940807u;

		public FriendRequestItem ()
		{
			PacketType = cPacketType;
			PlayerName = string.Empty;
			GuildTag = string.Empty;
			GuildName = string.Empty;
		}

		public UInt64 AccountSUID { set; get; }

		public string PlayerName { set; get; }

		public string GuildTag { set; get; }

		public string GuildName { set; get; }

		public Int32 AvatarDBID { set; get; }

		public Int32 RankedScore { set; get; }

		public override byte[] SerializeMessage ()
		{
			// Same fields as FriendItem except FacebookID, Level and Presence; note the guild tag
			// comes before the guild name here.
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, AccountSUID );
			ArrayManager.WriteString ( ref _arr, ref _index, PlayerName );
			ArrayManager.WriteString ( ref _arr, ref _index, GuildTag );
			ArrayManager.WriteString ( ref _arr, ref _index, GuildName );
			ArrayManager.WriteInt32 ( ref _arr, ref _index, AvatarDBID );
			ArrayManager.WriteInt32 ( ref _arr, ref _index, RankedScore );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			// Reads tag then name, the order this class writes them.
			int _index = ReadHeader ( data );
			AccountSUID = ArrayManager.ReadUInt64 ( data, ref _index );
			PlayerName = ArrayManager.ReadString ( data, ref _index );
			GuildTag = ArrayManager.ReadString ( data, ref _index );
			GuildName = ArrayManager.ReadString ( data, ref _index );
			AvatarDBID = ArrayManager.ReadInt32 ( data, ref _index );
			RankedScore = ArrayManager.ReadInt32 ( data, ref _index );
		}
	}

	/// <summary>
	/// Asks to send a friend request to the player of that name ("Name#n").
	/// </summary>
	public class RequestCreateFriendRequestByName : BotNetMessage
	{
		public const uint cPacketType = 1956477434u;

		public RequestCreateFriendRequestByName ()
		{
			PacketType = cPacketType;
			PlayerName = string.Empty;
		}

		public string PlayerName { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// The name is the whole body, with its UTF-8 byte length in front.
			ArrayManager.WriteString ( ref _arr, ref _index, PlayerName );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			PlayerName = ArrayManager.ReadString ( data, ref _index );
		}
	}

	/// <summary>
	/// Reply to RequestCreateFriendRequestByName: whether the request went out, or why not.
	/// </summary>
	public class ResponseCreateFriendRequestByName : BotNetMessage
	{
		public const uint cPacketType = 3038667611u;

		public ResponseCreateFriendRequestByName ()
		{
			PacketType = cPacketType;
		}

		public eCreateFriendRequestStatus Status { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// Written by the enum writer and read by its matching reader,
			// ReadeCreateFriendRequestStatus.
			ArrayManager.WriteeCreateFriendRequestStatus ( ref _arr, ref _index, Status );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Status = ArrayManager.ReadeCreateFriendRequestStatus ( data, ref _index );
		}
	}

	/// <summary>
	/// Reply to RequestGetFriends: the whole friend list.
	/// </summary>
	public class ResponseGetFriends : BotNetMessage
	{
		public const uint cPacketType = 3974413295u;

		public ResponseGetFriends ()
		{
			PacketType = cPacketType;
			// An empty list by default, so a reply serializes a zero count rather than null.
			Friends = new List<FriendItem> ();
		}

		public List<FriendItem> Friends { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// The count first, then each FriendItem through WriteMessage.
			ArrayManager.WriteList ( ref _arr, ref _index, Friends, ArrayManager.WriteMessage );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			// Each item is read back as a FriendItem through ReadMessage<FriendItem>.
			Friends = ArrayManager.ReadList ( data, ref _index, ArrayManager.ReadMessage<FriendItem> );
		}
	}

	/// <summary>
	/// Asks for the incoming friend requests.
	/// </summary>
	public class RequestGetFriendRequests : HeaderOnlyMessage
	{
		public const uint cPacketType = 2538380145u;

		/// <summary>
		/// This class adds no fields of its own, so it carries only what its base writes.
		/// </summary>
		public RequestGetFriendRequests ()
		{
			PacketType = cPacketType;
		}
	}

	/// <summary>
	/// Reply to RequestGetFriendRequests.
	/// </summary>
	public class ResponseGetFriendRequests : BotNetMessage
	{
		public const uint cPacketType = 2625276084u;

		public ResponseGetFriendRequests ()
		{
			PacketType = cPacketType;
			// An empty list by default, so a reply with no requests writes only a zero count.
			FriendRequests = new List<FriendRequestItem> ();
		}

		public List<FriendRequestItem> FriendRequests { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteList ( ref _arr, ref _index, FriendRequests, ArrayManager.WriteMessage );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			// Each element is read as a FriendRequestItem, the type the list holds.
			FriendRequests = ArrayManager.ReadList ( data, ref _index, ArrayManager.ReadMessage<FriendRequestItem> );
		}
	}

	/// <summary>
	/// Accepts the friend request of that account.
	/// </summary>
	public class RequestAcceptFriendRequest : BotNetMessage
	{
		public const uint cPacketType = 2162058774u;

		public RequestAcceptFriendRequest ()
		{
			PacketType = cPacketType;
		}

		public UInt64 AccountSUID { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// The account id is the whole body.
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, AccountSUID );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			AccountSUID = ArrayManager.ReadUInt64 ( data, ref _index );
		}
	}

	/// <summary>
	/// Reply to RequestAcceptFriendRequest.
	/// </summary>
	public class ResponseAcceptFriendRequest : BotNetMessage
	{
		public const uint cPacketType = 3001880565u;

		public ResponseAcceptFriendRequest ()
		{
			PacketType = cPacketType;
		}

		public UInt64 AccountSUID { set; get; }

		public eAcceptFriendRequestStatus Status { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// The account goes first and the status after it; DeserializeMessage reads them in the
			// same order.
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, AccountSUID );
			ArrayManager.WriteeAcceptFriendRequestStatus ( ref _arr, ref _index, Status );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			AccountSUID = ArrayManager.ReadUInt64 ( data, ref _index );
			Status = ArrayManager.ReadeAcceptFriendRequestStatus ( data, ref _index );
		}
	}

	/// <summary>
	/// Turns down the friend request of that account.
	/// </summary>
	public class RequestDenyFriendRequest : BotNetMessage
	{
		public const uint cPacketType = 491869017u;

		public RequestDenyFriendRequest ()
		{
			PacketType = cPacketType;
		}

		public UInt64 AccountSUID { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// Same layout as RequestAcceptFriendRequest: the header, then one UInt64.
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, AccountSUID );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			AccountSUID = ArrayManager.ReadUInt64 ( data, ref _index );
		}
	}

	/// <summary>
	/// Reply to RequestDeleteFriend.
	/// </summary>
	public class ResponseDeleteFriend : BotNetMessage
	{
		public const uint cPacketType = 1116757033u;

		public ResponseDeleteFriend ()
		{
			PacketType = cPacketType;
		}

		public UInt64 AccountSUID { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// Echoes the account id alone, eight bytes after the header.
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, AccountSUID );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			AccountSUID = ArrayManager.ReadUInt64 ( data, ref _index );
		}
	}

	/// <summary>
	/// Server push: a friend came online or went offline.
	/// </summary>
	public class FriendPresenceChanged : BotNetMessage
	{
		public const uint cPacketType = 140578634u;

		public FriendPresenceChanged ()
		{
			PacketType = cPacketType;
			PlayerName = string.Empty;
		}

		public UInt64 AccountSUID { set; get; }

		public string PlayerName { set; get; }

		public ePlayerPresence Presence { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// The name sits between the id and the presence, so where the presence is found
			// depends on the name's byte length.
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, AccountSUID );
			ArrayManager.WriteString ( ref _arr, ref _index, PlayerName );
			ArrayManager.WriteePlayerPresence ( ref _arr, ref _index, Presence );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			AccountSUID = ArrayManager.ReadUInt64 ( data, ref _index );
			PlayerName = ArrayManager.ReadString ( data, ref _index );
			Presence = ArrayManager.ReadePlayerPresence ( data, ref _index );
		}
	}

	/// <summary>
	/// Server push: a friend's entry changed, or a new friend. UpdatedFriendItem may be null.
	/// </summary>
	public class PushFriendUpdate : BotNetMessage
	{
		public const uint cPacketType = 84025690u;

		public PushFriendUpdate ()
		{
			PacketType = cPacketType;
		}

		public FriendItem UpdatedFriendItem { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// UpdatedFriendItem may be null, so it uses the optional writer, paired with
			// ReadOptional below.
			ArrayManager.WriteOptionalMessage ( ref _arr, ref _index, UpdatedFriendItem );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			// A present item is read with the same FriendItem reader the full list uses.
			UpdatedFriendItem = ArrayManager.ReadOptional ( data, ref _index, ArrayManager.ReadMessage<FriendItem> );
		}
	}

	/// <summary>
	/// Server push: another player sent the player a friend request.
	/// </summary>
	public class FriendRequestReceived : BotNetMessage
	{
		public const uint cPacketType = 519804164u;

		public FriendRequestReceived ()
		{
			PacketType = cPacketType;
			OriginatorName = string.Empty;
			GuildTag = string.Empty;
			GuildName = string.Empty;
		}

		public UInt64 OriginatorAccountSUID { set; get; }

		public string OriginatorName { set; get; }

		public string GuildTag { set; get; }

		public string GuildName { set; get; }

		public Int32 AvatarDBID { set; get; }

		public Int32 RankedScore { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// Same field order as FriendRequestItem, so the two can be read the same way after the
			// header.
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, OriginatorAccountSUID );
			ArrayManager.WriteString ( ref _arr, ref _index, OriginatorName );
			ArrayManager.WriteString ( ref _arr, ref _index, GuildTag );
			ArrayManager.WriteString ( ref _arr, ref _index, GuildName );
			ArrayManager.WriteInt32 ( ref _arr, ref _index, AvatarDBID );
			ArrayManager.WriteInt32 ( ref _arr, ref _index, RankedScore );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			OriginatorAccountSUID = ArrayManager.ReadUInt64 ( data, ref _index );
			OriginatorName = ArrayManager.ReadString ( data, ref _index );
			GuildTag = ArrayManager.ReadString ( data, ref _index );
			GuildName = ArrayManager.ReadString ( data, ref _index );
			AvatarDBID = ArrayManager.ReadInt32 ( data, ref _index );
			RankedScore = ArrayManager.ReadInt32 ( data, ref _index );
		}
	}

	/// <summary>
	/// Server push: a friend removed the player.
	/// </summary>
	public class FriendRemoved : BotNetMessage
	{
		public const uint cPacketType = 3934755070u;

		public FriendRemoved ()
		{
			PacketType = cPacketType;
		}

		public UInt64 FriendAccountSUID { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// The removed friend's account id is the whole body.
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, FriendAccountSUID );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			FriendAccountSUID = ArrayManager.ReadUInt64 ( data, ref _index );
		}
	}

	/// <summary>
	/// A notice about one friend (AccountID). RareCardNotification is the kind the client shows.
	/// </summary>
	public class FriendNotification : BotNetMessage
	{
		public const uint cPacketType = 2740790289u;

		public FriendNotification ()
		{
			PacketType = cPacketType;
		}

		public UInt64 AccountID { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// The whole body is the header plus this one UInt64; RareCardNotification writes the
			// same field at the same place.
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, AccountID );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			AccountID = ArrayManager.ReadUInt64 ( data, ref _index );
		}
	}

	/// <summary>
	/// A friend earned the cards CardDBIDs.
	/// </summary>
	public class RareCardNotification : FriendNotification
	{
		/// <summary>
		/// new const hides the base constant. The base constructor runs first and sets PacketType
		/// to FriendNotification's value, and then this constructor replaces it.
		/// </summary>
		public new const uint cPacketType = 37013601u;

		public RareCardNotification ()
		{
			PacketType = cPacketType;
			CardDBIDs = new List<Int32> ();
		}

		public List<Int32> CardDBIDs { set; get; }

		public override byte[] SerializeMessage ()
		{
			// Overrides the base serializer instead of calling it, so AccountID is written again
			// here. The layout is header, AccountID, card list, and any change to the base order
			// must be copied here.
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, AccountID );
			// The count comes first, then each id as four bytes through WriteInt32; an empty list
			// writes only the count.
			ArrayManager.WriteList ( ref _arr, ref _index, CardDBIDs, ArrayManager.WriteInt32 );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			AccountID = ArrayManager.ReadUInt64 ( data, ref _index );
			// Reads the id and then the list, in the write order above.
			CardDBIDs = ArrayManager.ReadList ( data, ref _index, ArrayManager.ReadInt32 );
		}
	}

	/// <summary>
	/// Server push: news about friends, such as a rare card one of them earned.
	/// </summary>
	public class PushFriendNotifications : BotNetMessage
	{
		public const uint cPacketType = 2628653702u;

		public PushFriendNotifications ()
		{
			PacketType = cPacketType;
			// An empty list by default, so a push with no news writes a zero count.
			FriendNotifications = new List<FriendNotification> ();
		}

		public List<FriendNotification> FriendNotifications { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// The list is typed by the base class, so it can hold RareCardNotification items
			// alongside plain ones.
			ArrayManager.WriteList ( ref _arr, ref _index, FriendNotifications, ArrayManager.WriteMessage );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			// Each item is read back with ReadFriendNotification rather than a ReadMessage<T>
			// bound to one class.
			FriendNotifications = ArrayManager.ReadList ( data, ref _index, ArrayManager.ReadFriendNotification );
		}
	}
}
