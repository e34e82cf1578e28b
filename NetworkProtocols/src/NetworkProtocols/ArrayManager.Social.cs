using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
	/// <summary>
	/// The readers and writers the chat, friend, social and donation messages use: enums as 4-byte ints,
	/// nested messages length-prefixed as the guild records are, optional ones behind a bool, lists as a
	/// count then the items, and the kind of a nested message picked by its PacketType.
	/// </summary>
	public static partial class ArrayManager
	{
		public delegate T Reader<T> (byte[] data, ref int offset);

		public delegate void Writer<T> (ref byte[] data, ref int offset, T value);

		public static void WriteEnum (ref byte[] data, ref int offset, Enum value)
		{
			WriteInt32 (ref data, ref offset, Convert.ToInt32 (value));
		}

		public static T ReadEnum<T> (byte[] data, ref int offset) where T : struct, Enum
		{
			return (T)Enum.ToObject (typeof (T), ReadInt32 (data, ref offset));
		}

		public static void WriteUInt16 (ref byte[] data, ref int offset, UInt16 value)
		{
			WriteBytes (ref data, ref offset, BitConverter.GetBytes (value));
		}

		public static UInt16 ReadUInt16 (byte[] data, ref int offset)
		{
			UInt16 value = BitConverter.ToUInt16 (data, offset);
			offset += 2;
			return value;
		}

		/// <summary>
		/// DateTime.ToBinary as 8 bytes, so the kind (UTC or local) survives.
		/// </summary>
		public static void WriteDateTime (ref byte[] data, ref int offset, DateTime value)
		{
			WriteBytes (ref data, ref offset, BitConverter.GetBytes (value.ToBinary ()));
		}

		public static DateTime ReadDateTime (byte[] data, ref int offset)
		{
			DateTime value = DateTime.FromBinary (BitConverter.ToInt64 (data, offset));
			offset += 8;
			return value;
		}

		public static void WriteGuid (ref byte[] data, ref int offset, Guid value)
		{
			WriteBytes (ref data, ref offset, value.ToByteArray ());
		}

		public static Guid ReadGuid (byte[] data, ref int offset)
		{
			byte[] bytes = new byte[16];
			Array.Copy (data, offset, bytes, 0, 16);
			offset += 16;
			return new Guid (bytes);
		}

		public static void WriteMessage (ref byte[] data, ref int offset, BotNetMessage value)
		{
			WriteByteArray (ref data, ref offset, value.SerializeMessage ());
		}

		public static T ReadMessage<T> (byte[] data, ref int offset) where T : BotNetMessage, new()
		{
			return ReadMessageInto (data, ref offset, new T ());
		}

		/// <summary>
		/// Reads a length-prefixed message into value. A length running past the data is refused
		/// before anything is copied.
		/// </summary>
		static T ReadMessageInto<T> (byte[] data, ref int offset, T value) where T : BotNetMessage
		{
			int length = ReadInt32 (data, ref offset);
			if (length < 0 || length > data.Length - offset)
				throw new ArgumentOutOfRangeException ("data");
			byte[] item = new byte[length];
			Array.Copy (data, offset, item, 0, length);
			offset += length;
			value.DeserializeMessage (item);
			return value;
		}

		/// <summary>
		/// Reads one message of a base type: the PacketType at the start of its header picks which of
		/// the kinds it is read into; an unknown PacketType is refused.
		/// </summary>
		static T ReadMessageOf<T> (byte[] data, ref int offset, params T[] kinds) where T : BotNetMessage
		{
			UInt32 packetType = BitConverter.ToUInt32 (data, offset + 4);
			T kind = Array.Find (kinds, k => k.PacketType == packetType);
			if (kind == null)
				throw new ArgumentOutOfRangeException ("data");
			return ReadMessageInto (data, ref offset, kind);
		}

		public static ChatEntryForNetwork ReadChatEntryForNetwork (byte[] data, ref int offset)
		{
			return ReadMessageOf<ChatEntryForNetwork> (data, ref offset, new ChatEntryTextForNetwork (), new ChatEntryDonationNoticeForNetwork (),
				new ChatEntryGuildOperationForNetwork (), new ChatEntrySystemMessageForNetwork (), new ChatEntryFriendlyGameNoticeForNetwork ());
		}

		public static FriendNotification ReadFriendNotification (byte[] data, ref int offset)
		{
			return ReadMessageOf (data, ref offset, new FriendNotification (), new RareCardNotification ());
		}

		/// <summary>
		/// A bool telling whether the message follows, then the message.
		/// </summary>
		public static void WriteOptionalMessage (ref byte[] data, ref int offset, BotNetMessage value)
		{
			WriteBool (ref data, ref offset, value != null);
			if (value != null)
				WriteMessage (ref data, ref offset, value);
		}

		public static T ReadOptional<T> (byte[] data, ref int offset, Reader<T> read) where T : class
		{
			return ReadBool (data, ref offset) ? read (data, ref offset) : null;
		}

		public static void WriteList<T> (ref byte[] data, ref int offset, List<T> values, Writer<T> write)
		{
			WriteInt32 (ref data, ref offset, values.Count);
			foreach (T value in values)
				write (ref data, ref offset, value);
		}

		public static List<T> ReadList<T> (byte[] data, ref int offset, Reader<T> read)
		{
			int count = ReadInt32 (data, ref offset);
			List<T> values = new List<T> ();
			for (int i = 0; i < count; i++)
				values.Add (read (data, ref offset));
			return values;
		}
	}

	/// <summary>
	/// A message that is only its header: a request or reply with no fields the client reads or sets.
	/// </summary>
	public abstract class HeaderOnlyMessage : BotNetMessage
	{
		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			ReadHeader ( data );
		}
	}
}
