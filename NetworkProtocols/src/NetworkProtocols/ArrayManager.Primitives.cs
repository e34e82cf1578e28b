/*
 * Serializes values into a growable byte buffer and reads them back out of it, moving an offset
 * that the caller holds past the bytes each call writes or reads. Every writer goes through
 * EnsureArrayIsLargeEnough, which may swap a buffer from GetNewArray for a larger copy, so the
 * buffer is always passed by ref. Integers and enums take four or eight bytes and a bool takes
 * one. Strings and nested records take an Int32 length followed by that many bytes, and lists put
 * an Int32 count before their items. Readers must run in exactly the order the writers ran,
 * because nothing in the stream names a field.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace NetworkProtocols
{
	/// <summary>
	/// The buffer and primitive helpers the other parts and the messages call, the readers and
	/// writers for the records nested in guild messages, and the methods the enum and guild parts
	/// lack. Numbers are written in BitConverter's (host) byte order.
	/// </summary>
	public static partial class ArrayManager
	{
		/// <summary>
		/// Only the starting capacity. Larger messages still fit, because EnsureArrayIsLargeEnough
		/// grows the buffer, so this value only decides how soon the first resize happens.
		/// </summary>
		const int cNewArraySize = 256;

		/// <summary>
		/// A fresh buffer for one message; writers grow it as needed and the message trims it.
		/// </summary>
		public static byte[] GetNewArray ()
		{
			// Every call allocates a new zero-filled array, so two messages never write into the
			// same buffer.
			return new byte[cNewArraySize];
		}

		/// <summary>
		/// Grows data (at least doubling it) so that size bytes fit at offset.
		/// </summary>
		public static void EnsureArrayIsLargeEnough (ref byte[] data, int offset, int size)
		{
			// offset + size is where the write ends. When the buffer already reaches that far it
			// is left alone: with length 256, offset 250 and size 6 the write ends at 256, so no
			// resize happens.
			if (offset + size > data.Length) {
				// Doubling stops a run of small writes from resizing on every call, and the Max
				// covers a single write bigger than the doubled size. Length 256, offset 250, size
				// 8 gives max(512, 258) = 512; offset 600, size 4 gives max(512, 604) = 604.
				// Array.Resize stores a new array in data, so callers must go on using the array
				// they passed by ref.
				Array.Resize (ref data, Math.Max (data.Length * 2, offset + size));
			}
		}

		/// <summary>
		/// Copies the bytes with no length in front; every fixed-size writer uses it. On return the
		/// caller's offset sits just past the copied bytes.
		/// </summary>
		static void WriteBytes (ref byte[] data, ref int offset, byte[] value)
		{
			// Growth must happen before the copy, because Array.Copy throws when the destination
			// is too short.
			EnsureArrayIsLargeEnough (ref data, offset, value.Length);
			Array.Copy (value, 0, data, offset, value.Length);
			offset += value.Length;
		}

		/// <summary>
		/// Writes an Int32 length, then the bytes.
		/// </summary>
		public static void WriteByteArray (ref byte[] data, ref int offset, byte[] value)
		{
			// The length goes first so the reader knows how many bytes follow. An empty array
			// writes only the four bytes of a zero length.
			WriteInt32 (ref data, ref offset, value.Length);
			WriteBytes (ref data, ref offset, value);
		}

		public static void WriteInt32 (ref byte[] data, ref int offset, Int32 value)
		{
			WriteBytes (ref data, ref offset, BitConverter.GetBytes (value));
		}

		public static Int32 ReadInt32 (byte[] data, ref int offset)
		{
			// BitConverter throws when fewer than four bytes remain after offset, and in that case
			// offset is not moved.
			Int32 value = BitConverter.ToInt32 (data, offset);
			offset += 4;
			return value;
		}

		public static void WriteUInt32 (ref byte[] data, ref int offset, UInt32 value)
		{
			WriteBytes (ref data, ref offset, BitConverter.GetBytes (value));
		}

		public static UInt32 ReadUInt32 (byte[] data, ref int offset)
		{
			UInt32 value = BitConverter.ToUInt32 (data, offset);
			offset += 4;
			return value;
		}

		public static void WriteUInt64 (ref byte[] data, ref int offset, UInt64 value)
		{
			WriteBytes (ref data, ref offset, BitConverter.GetBytes (value));
		}

		public static UInt64 ReadUInt64 (byte[] data, ref int offset)
		{
			UInt64 value = BitConverter.ToUInt64 (data, offset);
			// Eight bytes, matching the eight that WriteUInt64 produces through
			// BitConverter.GetBytes.
			offset += 8;
			return value;
		}

		/// <summary>
		/// One byte, 1 for true.
		/// </summary>
		public static void WriteBool (ref byte[] data, ref int offset, bool value)
		{
			WriteBytes (ref data, ref offset, BitConverter.GetBytes (value));
		}

		public static bool ReadBool (byte[] data, ref int offset)
		{
			// Any nonzero byte reads as true, so only a zero byte means false.
			bool value = BitConverter.ToBoolean (data, offset);
			offset += 1;
			return value;
		}

		/// <summary>
		/// UTF-8 bytes with an Int32 length in front, as WriteByteArray writes them.
		/// </summary>
		public static void WriteString (ref byte[] data, ref int offset, string value)
		{
			// The length counts UTF-8 bytes, not characters. "hi" is written as a four-byte length
			// of 2 and then two bytes, six bytes in all, and an empty string writes only the zero
			// length.
			WriteByteArray (ref data, ref offset, Encoding.UTF8.GetBytes (value));
		}

		public static string ReadString (byte[] data, ref int offset)
		{
			int length = ReadInt32 (data, ref offset);
			// length bytes are decoded starting at the current offset, so a string containing
			// non-ASCII letters takes up more bytes than it has characters.
			string value = Encoding.UTF8.GetString (data, offset, length);
			offset += length;
			return value;
		}

		public static void WriteeGuildOperationStatus (ref byte[] data, ref int offset, eGuildOperationStatus value)
		{
			// Enums travel as their Int32 value. Reading casts any number straight back, including
			// numbers the enum has no name for.
			WriteInt32 (ref data, ref offset, (int)value);
		}

		public static eGuildOperationStatus ReadeGuildOperationStatus (byte[] data, ref int offset)
		{
			return (eGuildOperationStatus)ReadInt32 (data, ref offset);
		}

		public static void WriteeGuildOpenStatus (ref byte[] data, ref int offset, eGuildOpenStatus value)
		{
			WriteInt32 (ref data, ref offset, (int)value);
		}

		public static eGuildOpenStatus ReadeGuildOpenStatus (byte[] data, ref int offset)
		{
			return (eGuildOpenStatus)ReadInt32 (data, ref offset);
		}

		public static void WriteePlayerPresence (ref byte[] data, ref int offset, ePlayerPresence value)
		{
			WriteInt32 (ref data, ref offset, (int)value);
		}

		public static ePlayerPresence ReadePlayerPresence (byte[] data, ref int offset)
		{
			return (ePlayerPresence)ReadInt32 (data, ref offset);
		}

		// The records nested in guild messages, in the length-then-payload layout of ArrayManager.GuildUpdates.cs.

		public static void WriteGuildDetail (ref byte[] data, ref int offset, GuildDetail value)
		{
			// The record serializes itself into its own array, which is then written with its
			// length in front.
			WriteByteArray (ref data, ref offset, value.SerializeMessage ());
		}

		public static GuildDetail ReadGuildDetail (byte[] data, ref int offset)
		{
			int length = ReadGuildPacketLength (data, ref offset);
			GuildDetail ret = new GuildDetail ();
			// The record's bytes are copied into an array of their own so that DeserializeMessage
			// sees them from index 0, just as SerializeMessage produced them.
			byte[] values = new byte[length];
			Array.Copy (data, offset, values, 0, length);
			// offset moves past the record before it is parsed, so the caller goes on at the next
			// field however much the record itself reads.
			offset += length;
			ret.DeserializeMessage (values);
			return ret;
		}

		public static void WriteGuildMemberEntry (ref byte[] data, ref int offset, GuildMemberEntry value)
		{
			WriteByteArray (ref data, ref offset, value.SerializeMessage ());
		}

		public static void WriteListGuildMemberEntry (ref byte[] data, ref int offset, List<GuildMemberEntry> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			// The count is written directly with BitConverter, which gives the same four bytes
			// WriteInt32 would. Each member then follows with its own length in front.
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var x in values) {
				WriteGuildMemberEntry (ref data, ref offset, x);
			}
		}

		public static GuildMemberEntry ReadGuildMemberEntry (byte[] data, ref int offset)
		{
			int length = ReadGuildPacketLength (data, ref offset);
			GuildMemberEntry ret = new GuildMemberEntry ();
			byte[] values = new byte[length];
			Array.Copy (data, offset, values, 0, length);
			offset += length;
			ret.DeserializeMessage (values);
			return ret;
		}

		public static List<GuildMemberEntry> ReadListGuildMemberEntry (byte[] data, ref int offset)
		{
			List<GuildMemberEntry> ret = new List<GuildMemberEntry> ();
			// The count is used as it stands: zero or a negative value gives an empty list, and
			// any other value reads that many records.
			Int32 count = BitConverter.ToInt32 (data, offset);
			offset += 4;
			for (int i = 0; i < count; i++) {
				GuildMemberEntry v = ReadGuildMemberEntry (data, ref offset);
				ret.Add (v);
			}
			return ret;
		}

		// The rest of the enum records (ArrayManager.cs).

		public static void WriteeMatchmakingType(ref byte[] data, ref int offset, eMatchmakingType value)
		{
			int size = 4;
			EnsureArrayIsLargeEnough(ref data, offset, size);
			// The same four bytes that WriteInt32 would write for the enum's int value.
			Array.Copy(BitConverter.GetBytes((int)(value)), 0, data, offset, size);
			offset += size;
		}
		public static void WriteListeMatchmakingType(ref byte[] data, ref int offset, List<eMatchmakingType> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			// Count first, then one four-byte value per item, so an empty list takes only four
			// bytes.
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eMatchmakingType value in values)
			{
				ArrayManager.WriteeMatchmakingType(ref data, ref offset, value);
			}
		}

		public static void WriteListeGuildApplicationApprovalEvent(ref byte[] data, ref int offset, List<eGuildApplicationApprovalEvent> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eGuildApplicationApprovalEvent value in values)
			{
				ArrayManager.WriteeGuildApplicationApprovalEvent(ref data, ref offset, value);
			}
		}
		public static eGuildApplicationApprovalEvent ReadeGuildApplicationApprovalEvent(byte[] data, ref int offset)
		{
			// Reads the four bytes written for one enum value and casts them, whatever number they
			// hold.
			int result = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eGuildApplicationApprovalEvent)	result;
		}
		public static List<eGuildApplicationApprovalEvent> ReadListeGuildApplicationApprovalEvent(byte[] data, ref int offset)
		{
			List<eGuildApplicationApprovalEvent> retValue = new List<eGuildApplicationApprovalEvent>();
			int count = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < count; i++)
			{
				eGuildApplicationApprovalEvent value = ArrayManager.ReadeGuildApplicationApprovalEvent(data,ref offset);
				retValue.Add(value);
			}
			return retValue;
		}

		// The rest of the guild membership records (ArrayManager.GuildMembership.cs).

		public static void WriteResponseCreateGuild(ref byte[] data, ref int offset, ResponseCreateGuild value)
		{
			// Written as a length followed by the serialized bytes, the layout the record readers
			// in this class expect.
			byte[] itemData = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, itemData);
		}

		public static ResponseAcceptGuildInvite ReadResponseAcceptGuildInvite(byte[] data, ref int offset)
		{
			int byteSize = BitConverter.ToInt32(data, offset);
			offset += 4;
			// Rejects a negative length, or one that runs past the end, before anything is
			// allocated. With data.Length 100 and offset 20 after the length, sizes up to 80 are
			// accepted and 81 throws.
			if (byteSize < 0 || byteSize > data.Length - offset)
				throw new ArgumentOutOfRangeException("data");
			ResponseAcceptGuildInvite variable = new ResponseAcceptGuildInvite();
			byte[] itemTemp = new byte[byteSize];
			Array.Copy(data, offset, itemTemp, 0, byteSize);
			offset += byteSize;
			variable.DeserializeMessage(itemTemp);
			return variable;
		}

		public static List<ResponseAcceptGuildInvite> ReadListResponseAcceptGuildInvite(byte[] data, ref int offset)
		{
			List<ResponseAcceptGuildInvite> values = new List<ResponseAcceptGuildInvite>();
			int length = BitConverter.ToInt32(data, offset);
			offset += 4;
			// One record is read per count; zero or a negative count returns an empty list.
			for (int i = 0; i < length; i++)
			{
				ResponseAcceptGuildInvite entry = ReadResponseAcceptGuildInvite(data, ref offset);
				values.Add(entry);
			}
			return values;
		}

		// The rest of the guild update records (ArrayManager.GuildUpdates.cs).

		public static void WritePushGuildDetailUpdate (ref byte[] data, ref int offset, PushGuildDetailUpdate value)
		{
			// The update serializes itself first, then goes in with its length in front, matching
			// the length-then-payload readers.
			var v = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, v);
		}

		public static void WriteListPushGuildDetailUpdate (ref byte[] data, ref int offset, List<PushGuildDetailUpdate> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var x in values) {
				WritePushGuildDetailUpdate (ref data, ref offset, x);
			}
		}

		public static void WriteListResponseRecommendedGuilds (ref byte[] data, ref int offset, List<ResponseRecommendedGuilds> values)
		{
			// Count first, then each reply written by WriteResponseRecommendedGuilds in list
			// order.
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var x in values) {
				WriteResponseRecommendedGuilds (ref data, ref offset, x);
			}
		}

		public static ResponseRecommendedGuilds ReadResponseRecommendedGuilds (byte[] data, ref int offset)
		{
			int length = ReadGuildPacketLength (data, ref offset);
			ResponseRecommendedGuilds ret = new ResponseRecommendedGuilds ();
			byte[] values = new byte[length];
			// The copy gives DeserializeMessage a standalone array starting at index 0, and offset
			// then moves past the record.
			Array.Copy (data, offset, values, 0, length);
			offset += length;
			ret.DeserializeMessage (values);
			return ret;
		}

		public static List<ResponseRecommendedGuilds> ReadListResponseRecommendedGuilds (byte[] data, ref int offset)
		{
			List<ResponseRecommendedGuilds> ret = new List<ResponseRecommendedGuilds> ();
			Int32 count = BitConverter.ToInt32 (data, offset);
			offset += 4;
			for (int i = 0; i < count; i++) {
				ResponseRecommendedGuilds v = ReadResponseRecommendedGuilds (data, ref offset);
				ret.Add (v);
			}
			return ret;
		}
	}
}
