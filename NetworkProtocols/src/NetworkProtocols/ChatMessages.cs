/*
 * Chat messages as BotNetMessage subclasses, each turning its properties into bytes through
 * ArrayManager and back. Every class sets PacketType from its own constant in the constructor and
 * writes the shared header first, then its fields in a fixed order. It then passes the buffer and
 * the final index to TrimArray. DeserializeMessage reads the same fields in the same order,
 * starting at the index ReadHeader returns. The chat entry kinds add a second header of their own
 * through ChatEntryForNetwork, and the room pushes carry entries of any kind, typed by that base
 * class.
 */
using System;
using System.Collections.Generic;

// Chat rooms: the pushes that join, leave and fill a room, the chat entry kinds, and the send and report requests.
namespace NetworkProtocols
{
	/// <summary>
	/// Base of the chat entry kinds. Its fields follow the header in every kind, so the kind's own
	/// SerializeMessage, through WriteHeader and ReadHeader, writes and reads them first.
	/// </summary>
	public abstract class ChatEntryForNetwork : BotNetMessage
	{
		/// <summary>
		/// Protected, so only the entry kinds can be created, and each of them sets EntryType.
		/// </summary>
		protected ChatEntryForNetwork ()
		{
		}

		/// <summary>
		/// Each kind's constructor sets it, and ReadHeader overwrites it with the value found in
		/// the data.
		/// </summary>
		public eChatEntryType EntryType { protected set; get; }

		public UInt64 ChatRoomID { set; get; }

		public DateTime CreatedOn { set; get; }

		/// <summary>
		/// Declared with new rather than override, so the kinds' unqualified WriteHeader calls bind
		/// here at compile time. A call made through a BotNetMessage reference reaches only the
		/// base header.
		/// </summary>
		protected new byte[] WriteHeader ( out int index )
		{
			// The base header comes first and these three fields follow, so every kind starts its
			// own fields after the same prefix.
			byte[] _arr = base.WriteHeader ( out index );
			ArrayManager.WriteEnum ( ref _arr, ref index, EntryType );
			ArrayManager.WriteUInt64 ( ref _arr, ref index, ChatRoomID );
			ArrayManager.WriteDateTime ( ref _arr, ref index, CreatedOn );
			return _arr;
		}

		protected new int ReadHeader ( byte[] data )
		{
			// Reads the fields in the order WriteHeader wrote them. The returned index is where
			// the kind's own fields begin.
			int _index = base.ReadHeader ( data );
			EntryType = ArrayManager.ReadEnum<eChatEntryType> ( data, ref _index );
			ChatRoomID = ArrayManager.ReadUInt64 ( data, ref _index );
			CreatedOn = ArrayManager.ReadDateTime ( data, ref _index );
			return _index;
		}
	}

	/// <summary>
	/// A line a player typed.
	/// </summary>
	public class ChatEntryTextForNetwork : ChatEntryForNetwork
	{
		public const uint cPacketType = 3093951556u;

		public ChatEntryTextForNetwork ()
		{
			// Both numbers are fixed here; ReadHeader later replaces EntryType with what the data
			// holds.
			PacketType = cPacketType;
			EntryType = eChatEntryType.Text;
			// Strings start empty, so a new entry serializes zero-length strings instead of
			// passing null to WriteString.
			SenderName = string.Empty;
			SenderGuildTag = string.Empty;
			Text = string.Empty;
		}

		public UInt64 SenderID { set; get; }

		public string SenderName { set; get; }

		public string SenderGuildTag { set; get; }

		public string Text { set; get; }

		public override byte[] SerializeMessage ()
		{
			// With SenderName "Al", an empty SenderGuildTag and Text "hi", the body after the
			// entry header is 8 + (4+2) + 4 + (4+2) = 24 bytes.
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, SenderID );
			ArrayManager.WriteString ( ref _arr, ref _index, SenderName );
			ArrayManager.WriteString ( ref _arr, ref _index, SenderGuildTag );
			ArrayManager.WriteString ( ref _arr, ref _index, Text );
			// TrimArray is given _index, the number of bytes written, not the length the buffer
			// grew to.
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			// Reads in the order SerializeMessage wrote. A new field has to be added at the same
			// place in both methods, or every later field is misread.
			int _index = ReadHeader ( data );
			SenderID = ArrayManager.ReadUInt64 ( data, ref _index );
			SenderName = ArrayManager.ReadString ( data, ref _index );
			SenderGuildTag = ArrayManager.ReadString ( data, ref _index );
			Text = ArrayManager.ReadString ( data, ref _index );
		}
	}

	/// <summary>
	/// A guild notice: a member gave shards of a card (ShardType) to another.
	/// </summary>
	public class ChatEntryDonationNoticeForNetwork : ChatEntryForNetwork
	{
		public const uint cPacketType = 2962914796u;

		public ChatEntryDonationNoticeForNetwork ()
		{
			PacketType = cPacketType;
			EntryType = eChatEntryType.DonationNotice;
			DonorName = string.Empty;
			RecipientName = string.Empty;
		}

		public Int32 ShardType { set; get; }

		public Int32 DonationAmount { set; get; }

		public string DonorName { set; get; }

		public string RecipientName { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// Two four-byte numbers come before the names, so after the entry header they always
			// sit at fixed positions.
			ArrayManager.WriteInt32 ( ref _arr, ref _index, ShardType );
			ArrayManager.WriteInt32 ( ref _arr, ref _index, DonationAmount );
			ArrayManager.WriteString ( ref _arr, ref _index, DonorName );
			ArrayManager.WriteString ( ref _arr, ref _index, RecipientName );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			// Mirrors the write order: two Int32 values, then the donor and recipient strings.
			int _index = ReadHeader ( data );
			ShardType = ArrayManager.ReadInt32 ( data, ref _index );
			DonationAmount = ArrayManager.ReadInt32 ( data, ref _index );
			DonorName = ArrayManager.ReadString ( data, ref _index );
			RecipientName = ArrayManager.ReadString ( data, ref _index );
		}
	}

	/// <summary>
	/// A guild notice: a member (actor) did something to another (actee); for OpenStatusChanged ActeeName holds the new status number.
	/// </summary>
	public class ChatEntryGuildOperationForNetwork : ChatEntryForNetwork
	{
		public const uint cPacketType = 1652231303u;

		public ChatEntryGuildOperationForNetwork ()
		{
			PacketType = cPacketType;
			EntryType = eChatEntryType.GuildOperation;
			ActorName = string.Empty;
			ActeeName = string.Empty;
		}

		public eGuildOperationType OpType { set; get; }

		public string ActorName { set; get; }

		public string ActeeName { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// Goes through WriteEnum, which ReadEnum<eGuildOperationType> below must match.
			ArrayManager.WriteEnum ( ref _arr, ref _index, OpType );
			ArrayManager.WriteString ( ref _arr, ref _index, ActorName );
			ArrayManager.WriteString ( ref _arr, ref _index, ActeeName );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			OpType = ArrayManager.ReadEnum<eGuildOperationType> ( data, ref _index );
			ActorName = ArrayManager.ReadString ( data, ref _index );
			ActeeName = ArrayManager.ReadString ( data, ref _index );
		}
	}

	/// <summary>
	/// A line from the server, such as a mute notice.
	/// </summary>
	public class ChatEntrySystemMessageForNetwork : ChatEntryForNetwork
	{
		public const uint cPacketType = 3541857671u;

		public ChatEntrySystemMessageForNetwork ()
		{
			PacketType = cPacketType;
			EntryType = eChatEntryType.SystemMessage;
			GlobalMuteDetails = string.Empty;
		}

		public eChatSystemMessageType SystemMessage { set; get; }

		public string GlobalMuteDetails { set; get; }

		public Int32 GlobalMuteCooldown { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteEnum ( ref _arr, ref _index, SystemMessage );
			ArrayManager.WriteString ( ref _arr, ref _index, GlobalMuteDetails );
			// The cooldown follows a string, so where it sits depends on the byte length of
			// GlobalMuteDetails.
			ArrayManager.WriteInt32 ( ref _arr, ref _index, GlobalMuteCooldown );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			SystemMessage = ArrayManager.ReadEnum<eChatSystemMessageType> ( data, ref _index );
			GlobalMuteDetails = ArrayManager.ReadString ( data, ref _index );
			GlobalMuteCooldown = ArrayManager.ReadInt32 ( data, ref _index );
		}
	}

	/// <summary>
	/// A guild notice: a friendly match was hosted, cancelled or accepted.
	/// </summary>
	public class ChatEntryFriendlyGameNoticeForNetwork : ChatEntryForNetwork
	{
		public const uint cPacketType = 1299696457u;

		public ChatEntryFriendlyGameNoticeForNetwork ()
		{
			PacketType = cPacketType;
			EntryType = eChatEntryType.FriendlyGameNotice;
			HostName = string.Empty;
			GuestName = string.Empty;
		}

		public eFriendlyGameRequestStatus Status { set; get; }

		public string HostName { set; get; }

		public string GuestName { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// Status is written before the two names and read back first as well.
			ArrayManager.WriteEnum ( ref _arr, ref _index, Status );
			ArrayManager.WriteString ( ref _arr, ref _index, HostName );
			ArrayManager.WriteString ( ref _arr, ref _index, GuestName );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Status = ArrayManager.ReadEnum<eFriendlyGameRequestStatus> ( data, ref _index );
			HostName = ArrayManager.ReadString ( data, ref _index );
			GuestName = ArrayManager.ReadString ( data, ref _index );
		}
	}

	/// <summary>
	/// Server push: the player is in a chat room now; History is the room's recent entries, oldest first.
	/// </summary>
	public class JoinChatRoomPush : BotNetMessage
	{
		public const uint cPacketType = 3832506386u;

		public JoinChatRoomPush ()
		{
			PacketType = cPacketType;
			// Starts as an empty list, so serializing a new push writes a zero count instead of
			// meeting null.
			History = new List<ChatEntryForNetwork> ();
		}

		public UInt64 ChatID { set; get; }

		public eChatRoomType ChatRoomType { set; get; }

		public List<ChatEntryForNetwork> History { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, ChatID );
			ArrayManager.WriteEnum ( ref _arr, ref _index, ChatRoomType );
			// The list's count is written first, then each entry goes through WriteMessage.
			ArrayManager.WriteList ( ref _arr, ref _index, History, ArrayManager.WriteMessage );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			ChatID = ArrayManager.ReadUInt64 ( data, ref _index );
			ChatRoomType = ArrayManager.ReadEnum<eChatRoomType> ( data, ref _index );
			// Read back through ReadChatEntryForNetwork, which yields the base type, so one list
			// can hold entries of different kinds.
			History = ArrayManager.ReadList ( data, ref _index, ArrayManager.ReadChatEntryForNetwork );
		}
	}

	/// <summary>
	/// Server push: the player left the chat room of that type.
	/// </summary>
	public class LeftChatRoomPush : BotNetMessage
	{
		public const uint cPacketType = 138217706u;

		public LeftChatRoomPush ()
		{
			PacketType = cPacketType;
		}

		public eChatRoomType ChatRoomType { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// The room type is the whole body.
			ArrayManager.WriteEnum ( ref _arr, ref _index, ChatRoomType );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			ChatRoomType = ArrayManager.ReadEnum<eChatRoomType> ( data, ref _index );
		}
	}

	/// <summary>
	/// Server push: a new entry in a room the player is in. ChatEntry may be null.
	/// </summary>
	public class BroadcastChatToRoom : BotNetMessage
	{
		public const uint cPacketType = 305536938u;

		public BroadcastChatToRoom ()
		{
			PacketType = cPacketType;
		}

		public ChatEntryForNetwork ChatEntry { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// ChatEntry may be null, so it uses the optional writer and ReadOptional below; the
			// two must stay paired.
			ArrayManager.WriteOptionalMessage ( ref _arr, ref _index, ChatEntry );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			// Uses the same entry reader as JoinChatRoomPush.History, so both places accept the
			// same kinds.
			ChatEntry = ArrayManager.ReadOptional ( data, ref _index, ArrayManager.ReadChatEntryForNetwork );
		}
	}

	/// <summary>
	/// Asks to say a line in a chat room.
	/// </summary>
	public class RequestSendChat : BotNetMessage
	{
		public const uint cPacketType = 185325717u;

		public RequestSendChat ()
		{
			PacketType = cPacketType;
			ChatString = string.Empty;
		}

		public UInt64 ChatID { set; get; }

		public string ChatString { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, ChatID );
			// The room id comes first, then the typed line with its UTF-8 byte length in front.
			ArrayManager.WriteString ( ref _arr, ref _index, ChatString );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			ChatID = ArrayManager.ReadUInt64 ( data, ref _index );
			ChatString = ArrayManager.ReadString ( data, ref _index );
		}
	}

	/// <summary>
	/// Reports a player of a chat room by name.
	/// </summary>
	public class RequestReportChatUser : BotNetMessage
	{
		public const uint cPacketType = 3494434194u;

		public RequestReportChatUser ()
		{
			PacketType = cPacketType;
			Username = string.Empty;
		}

		public UInt64 ChatID { set; get; }

		public eChatReportReason Reason { set; get; }

		public string Username { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, ChatID );
			// The reason is written between the room id and the name, and DeserializeMessage keeps
			// that order.
			ArrayManager.WriteEnum ( ref _arr, ref _index, Reason );
			ArrayManager.WriteString ( ref _arr, ref _index, Username );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			ChatID = ArrayManager.ReadUInt64 ( data, ref _index );
			Reason = ArrayManager.ReadEnum<eChatReportReason> ( data, ref _index );
			Username = ArrayManager.ReadString ( data, ref _index );
		}
	}

	/// <summary>
	/// Reply to RequestReportChatUser.
	/// </summary>
	public class ResponseReportChatUser : BotNetMessage
	{
		public const uint cPacketType = 108384017u;

		public ResponseReportChatUser ()
		{
			PacketType = cPacketType;
		}

		public eChatReportStatus Status { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// Only the status follows the header.
			ArrayManager.WriteEnum ( ref _arr, ref _index, Status );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Status = ArrayManager.ReadEnum<eChatReportStatus> ( data, ref _index );
		}
	}
}
