/*
 * Converts guild-related message objects to and from a byte buffer, either one value at a time or
 * as counted lists. Each single-value writer asks the message for its serialized bytes and passes
 * them to WriteByteArray. Each single-value reader uses ReadGuildPacketLength to take a 4-byte
 * length and bounds-check it, copies exactly that many bytes out, and lets a new message
 * deserialize them. List writers put a 4-byte element count first and then each element, and list
 * readers read that count and call the single-value reader that many times. Readers advance the
 * caller's offset by ref past what they consume and writers pass data and offset on by ref, so
 * reads must follow the order the values were written.
 */
using UnityEngine;
using NetworkProtocols.Common;
using System;
using System.Collections.Generic;
using NetworkProtocols;

namespace NetworkProtocols
{
	public static partial class ArrayManager
	{

		/// <summary>
		/// Reads one length-prefixed PushGuildDetailUpdate. For example, with offset 10 and a
		/// length field of 12, the body is bytes 14 to 25 and offset ends at 26. The body is copied
		/// into its own array so that DeserializeMessage sees only this message's bytes, starting
		/// at index 0.
		/// </summary>
		public static PushGuildDetailUpdate ReadPushGuildDetailUpdate (byte[] data, ref int offset)
		{
			// Throws before anything is allocated if the length is negative or runs past the end
			// of data; by then offset has already moved 4 bytes.
			int length = ReadGuildPacketLength (data, ref offset);
			PushGuildDetailUpdate ret = new PushGuildDetailUpdate ();
			// A length of 0 gives an empty array, and that empty array is still passed to
			// DeserializeMessage.
			byte[] values = new byte[length];
			Array.Copy (data, offset, values, 0, length);
			// Moving offset past the body is what lets the next read in a list start at the
			// following element.
			offset += length;
			ret.DeserializeMessage (values);
			return ret;
		}

		/// <summary>
		/// Reads a 4-byte count and then that many PushGuildDetailUpdate values stored back to
		/// back. A count of 0 or below skips the loop and returns an empty list. A count larger
		/// than the data can hold ends with an exception from the element reader, and offset stays
		/// advanced past the elements already read.
		/// </summary>
		public static List<PushGuildDetailUpdate> ReadListPushGuildDetailUpdate (byte[] data, ref int offset)
		{
			List<PushGuildDetailUpdate> ret = new List<PushGuildDetailUpdate> ();
			// BitConverter uses the machine's byte order, the same order the list writers use
			// through GetBytes, and it throws if fewer than 4 bytes remain at offset.
			Int32 count = BitConverter.ToInt32 (data, offset);
			offset += 4;
			for (int i = 0; i < count; i++) {
				PushGuildDetailUpdate v = ReadPushGuildDetailUpdate (data, ref offset);
				ret.Add (v);
			}
			return ret;
		}
		
		/// <summary>
		/// Serializes the message first and passes the resulting bytes to WriteByteArray.
		/// ReadPushGuildDisbanded can read them back only if that layout is a 4-byte length
		/// followed by the body.
		/// </summary>
		public static void WritePushGuildDisbanded (ref byte[] data, ref int offset, PushGuildDisbanded value)
		{
			var v = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, v);
		}
		
		/// <summary>
		/// Writes values.Count as 4 bytes and then each element in list order, which is the order
		/// in which ReadListPushGuildDisbanded reads them back.
		/// </summary>
		public static void WriteListPushGuildDisbanded (ref byte[] data, ref int offset, List<PushGuildDisbanded> values)
		{
			// Called before the copy so that 4 bytes fit at offset. Because data is passed by ref,
			// the array the caller holds may be replaced.
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			// With 3 elements this writes the bytes of the int 3 at offset. Offset then moves 4,
			// and the first element starts there.
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var x in values) {
				WritePushGuildDisbanded (ref data, ref offset, x);
			}
		}
		
		/// <summary>
		/// Uses the same framing as ReadPushGuildDetailUpdate: a checked length, a private copy of
		/// the body, offset moved past it, then DeserializeMessage.
		/// </summary>
		public static PushGuildDisbanded ReadPushGuildDisbanded (byte[] data, ref int offset)
		{
			int length = ReadGuildPacketLength (data, ref offset);
			PushGuildDisbanded ret = new PushGuildDisbanded ();
			byte[] values = new byte[length];
			Array.Copy (data, offset, values, 0, length);
			offset += length;
			ret.DeserializeMessage (values);
			return ret;
		}
		
		/// <summary>
		/// Reads a count and then the PushDisbanded elements. When the list on the wire is empty,
		/// it consumes exactly 4 bytes.
		/// </summary>
		public static List<PushGuildDisbanded> ReadListPushGuildDisbanded (byte[] data, ref int offset)
		{
			List<PushGuildDisbanded> ret = new List<PushGuildDisbanded> ();
			Int32 count = BitConverter.ToInt32 (data, offset);
			offset += 4;
			for (int i = 0; i < count; i++) {
				PushGuildDisbanded v = ReadPushGuildDisbanded (data, ref offset);
				ret.Add (v);
			}
			return ret;
		}
		
		/// <summary>
		/// Passes the serialized bytes of PushJoinedGuild to WriteByteArray, handing data and
		/// offset on by ref.
		/// </summary>
		public static void WritePushJoinedGuild (ref byte[] data, ref int offset, PushJoinedGuild value)
		{
			var v = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, v);
		}
		
		/// <summary>
		/// The count is written before any element, so a reader must consume those 4 bytes before
		/// calling ReadPushJoinedGuild.
		/// </summary>
		public static void WriteListPushJoinedGuild (ref byte[] data, ref int offset, List<PushJoinedGuild> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var x in values) {
				WritePushJoinedGuild (ref data, ref offset, x);
			}
		}
		
		/// <summary>
		/// Returns a new PushJoinedGuild filled by DeserializeMessage from exactly length bytes.
		/// Any bytes after the body are left for the next call.
		/// </summary>
		public static PushJoinedGuild ReadPushJoinedGuild (byte[] data, ref int offset)
		{
			int length = ReadGuildPacketLength (data, ref offset);
			PushJoinedGuild ret = new PushJoinedGuild ();
			byte[] values = new byte[length];
			Array.Copy (data, offset, values, 0, length);
			offset += length;
			ret.DeserializeMessage (values);
			return ret;
		}
		
		/// <summary>
		/// Elements come back in the order they were written. If one element fails, the partial
		/// list is lost, but offset has still advanced past the elements read before it.
		/// </summary>
		public static List<PushJoinedGuild> ReadListPushJoinedGuild (byte[] data, ref int offset)
		{
			List<PushJoinedGuild> ret = new List<PushJoinedGuild> ();
			Int32 count = BitConverter.ToInt32 (data, offset);
			offset += 4;
			for (int i = 0; i < count; i++) {
				PushJoinedGuild v = ReadPushJoinedGuild (data, ref offset);
				ret.Add (v);
			}
			return ret;
		}
		
		/// <summary>
		/// Writes a single PushLeftGuild; the list writer below calls it once per element.
		/// </summary>
		public static void WritePushLeftGuild (ref byte[] data, ref int offset, PushLeftGuild value)
		{
			var v = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, v);
		}
		
		/// <summary>
		/// An empty list writes only the 4-byte count of 0.
		/// </summary>
		public static void WriteListPushLeftGuild (ref byte[] data, ref int offset, List<PushLeftGuild> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var x in values) {
				WritePushLeftGuild (ref data, ref offset, x);
			}
		}
		
		/// <summary>
		/// ReadGuildPacketLength checks the length against data.Length. A truncated buffer
		/// therefore throws ArgumentOutOfRangeException here instead of copying past the end.
		/// </summary>
		public static PushLeftGuild ReadPushLeftGuild (byte[] data, ref int offset)
		{
			int length = ReadGuildPacketLength (data, ref offset);
			PushLeftGuild ret = new PushLeftGuild ();
			byte[] values = new byte[length];
			Array.Copy (data, offset, values, 0, length);
			offset += length;
			ret.DeserializeMessage (values);
			return ret;
		}
		
		/// <summary>
		/// Every element still passes its own length check, so a count larger than the buffer can
		/// hold stops with an exception rather than reading stray bytes.
		/// </summary>
		public static List<PushLeftGuild> ReadListPushLeftGuild (byte[] data, ref int offset)
		{
			List<PushLeftGuild> ret = new List<PushLeftGuild> ();
			Int32 count = BitConverter.ToInt32 (data, offset);
			offset += 4;
			for (int i = 0; i < count; i++) {
				PushLeftGuild v = ReadPushLeftGuild (data, ref offset);
				ret.Add (v);
			}
			return ret;
		}
		
		/// <summary>
		/// Writes the serialized bytes of one GuildLeaderboardInfoForNetwork through
		/// WriteByteArray; the matching reader follows the list writer.
		/// </summary>
		public static void WriteGuildLeaderboardInfoForNetwork (ref byte[] data, ref int offset, GuildLeaderboardInfoForNetwork value)
		{
			var v = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, v);
		}
		
		/// <summary>
		/// Writes the count first and then each element, so two elements produce 4 count bytes
		/// followed by two framed bodies.
		/// </summary>
		public static void WriteListGuildLeaderboardInfoForNetwork (ref byte[] data, ref int offset, List<GuildLeaderboardInfoForNetwork> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var x in values) {
				WriteGuildLeaderboardInfoForNetwork (ref data, ref offset, x);
			}
		}
		
		/// <summary>
		/// Reads one framed GuildLeaderboardInfoForNetwork. The copy step means a later change to
		/// data does not affect the bytes passed to DeserializeMessage.
		/// </summary>
		public static GuildLeaderboardInfoForNetwork ReadGuildLeaderboardInfoForNetwork (byte[] data, ref int offset)
		{
			int length = ReadGuildPacketLength (data, ref offset);
			GuildLeaderboardInfoForNetwork ret = new GuildLeaderboardInfoForNetwork ();
			byte[] values = new byte[length];
			Array.Copy (data, offset, values, 0, length);
			offset += length;
			ret.DeserializeMessage (values);
			return ret;
		}
		
		/// <summary>
		/// Pairs with WriteListGuildLeaderboardInfoForNetwork. Both sides must agree on the 4-byte
		/// count and on the machine byte order that BitConverter uses.
		/// </summary>
		public static List<GuildLeaderboardInfoForNetwork> ReadListGuildLeaderboardInfoForNetwork (byte[] data, ref int offset)
		{
			List<GuildLeaderboardInfoForNetwork> ret = new List<GuildLeaderboardInfoForNetwork> ();
			Int32 count = BitConverter.ToInt32 (data, offset);
			offset += 4;
			for (int i = 0; i < count; i++) {
				GuildLeaderboardInfoForNetwork v = ReadGuildLeaderboardInfoForNetwork (data, ref offset);
				ret.Add (v);
			}
			return ret;
		}
		
		/// <summary>
		/// Writes a single RequestGuildLeaderboardInfo by its serialized bytes.
		/// </summary>
		public static void WriteRequestGuildLeaderboardInfo (ref byte[] data, ref int offset, RequestGuildLeaderboardInfo value)
		{
			var v = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, v);
		}
		
		/// <summary>
		/// Writes a list of RequestGuildLeaderboardInfo in the usual count-then-elements layout.
		/// </summary>
		public static void WriteListRequestGuildLeaderboardInfo (ref byte[] data, ref int offset, List<RequestGuildLeaderboardInfo> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var x in values) {
				WriteRequestGuildLeaderboardInfo (ref data, ref offset, x);
			}
		}
		
		/// <summary>
		/// Reads one RequestGuildLeaderboardInfo. It fails with ArgumentOutOfRangeException if the
		/// stated length does not fit in what remains of data.
		/// </summary>
		public static RequestGuildLeaderboardInfo ReadRequestGuildLeaderboardInfo (byte[] data, ref int offset)
		{
			int length = ReadGuildPacketLength (data, ref offset);
			RequestGuildLeaderboardInfo ret = new RequestGuildLeaderboardInfo ();
			byte[] values = new byte[length];
			Array.Copy (data, offset, values, 0, length);
			offset += length;
			ret.DeserializeMessage (values);
			return ret;
		}
		
		/// <summary>
		/// Reads a count and then that many RequestGuildLeaderboardInfo values, each starting where
		/// the previous one ended.
		/// </summary>
		public static List<RequestGuildLeaderboardInfo> ReadListRequestGuildLeaderboardInfo (byte[] data, ref int offset)
		{
			List<RequestGuildLeaderboardInfo> ret = new List<RequestGuildLeaderboardInfo> ();
			Int32 count = BitConverter.ToInt32 (data, offset);
			offset += 4;
			for (int i = 0; i < count; i++) {
				RequestGuildLeaderboardInfo v = ReadRequestGuildLeaderboardInfo (data, ref offset);
				ret.Add (v);
			}
			return ret;
		}
		
		/// <summary>
		/// Writes a ResponseGuildLeaderboardInfo; the layout WriteByteArray produces must match the
		/// length prefix the reader expects.
		/// </summary>
		public static void WriteResponseGuildLeaderboardInfo (ref byte[] data, ref int offset, ResponseGuildLeaderboardInfo value)
		{
			var v = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, v);
		}
		
		/// <summary>
		/// Writes a list of responses. Because data is passed by ref through every element write,
		/// the caller should keep using the array it gets back rather than an earlier reference.
		/// </summary>
		public static void WriteListResponseGuildLeaderboardInfo (ref byte[] data, ref int offset, List<ResponseGuildLeaderboardInfo> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var x in values) {
				WriteResponseGuildLeaderboardInfo (ref data, ref offset, x);
			}
		}
		
		/// <summary>
		/// Reads one ResponseGuildLeaderboardInfo using the shared checked-length framing.
		/// </summary>
		public static ResponseGuildLeaderboardInfo ReadResponseGuildLeaderboardInfo (byte[] data, ref int offset)
		{
			int length = ReadGuildPacketLength (data, ref offset);
			ResponseGuildLeaderboardInfo ret = new ResponseGuildLeaderboardInfo ();
			byte[] values = new byte[length];
			Array.Copy (data, offset, values, 0, length);
			offset += length;
			ret.DeserializeMessage (values);
			return ret;
		}
		
		/// <summary>
		/// Returns a new list on every call, even when the count is 0.
		/// </summary>
		public static List<ResponseGuildLeaderboardInfo> ReadListResponseGuildLeaderboardInfo (byte[] data, ref int offset)
		{
			List<ResponseGuildLeaderboardInfo> ret = new List<ResponseGuildLeaderboardInfo> ();
			Int32 count = BitConverter.ToInt32 (data, offset);
			offset += 4;
			for (int i = 0; i < count; i++) {
				ResponseGuildLeaderboardInfo v = ReadResponseGuildLeaderboardInfo (data, ref offset);
				ret.Add (v);
			}
			return ret;
		}
		
		/// <summary>
		/// Writes a single RequestGetIncomingGuildInvites.
		/// </summary>
		public static void WriteRequestGetIncomingGuildInvites (ref byte[] data, ref int offset, RequestGetIncomingGuildInvites value)
		{
			var v = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, v);
		}
		
		/// <summary>
		/// Writes the count of RequestGetIncomingGuildInvites values and then the values
		/// themselves, in order.
		/// </summary>
		public static void WriteListRequestGetIncomingGuildInvites (ref byte[] data, ref int offset, List<RequestGetIncomingGuildInvites> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var x in values) {
				WriteRequestGetIncomingGuildInvites (ref data, ref offset, x);
			}
		}
		
		/// <summary>
		/// Copies length bytes starting at the current offset into a new buffer and deserializes
		/// the request from that buffer.
		/// </summary>
		public static RequestGetIncomingGuildInvites ReadRequestGetIncomingGuildInvites (byte[] data, ref int offset)
		{
			int length = ReadGuildPacketLength (data, ref offset);
			RequestGetIncomingGuildInvites ret = new RequestGetIncomingGuildInvites ();
			byte[] values = new byte[length];
			Array.Copy (data, offset, values, 0, length);
			offset += length;
			ret.DeserializeMessage (values);
			return ret;
		}
		
		/// <summary>
		/// Reads a counted run of RequestGetIncomingGuildInvites. Offset ends just past the last
		/// element.
		/// </summary>
		public static List<RequestGetIncomingGuildInvites> ReadListRequestGetIncomingGuildInvites (byte[] data, ref int offset)
		{
			List<RequestGetIncomingGuildInvites> ret = new List<RequestGetIncomingGuildInvites> ();
			Int32 count = BitConverter.ToInt32 (data, offset);
			offset += 4;
			for (int i = 0; i < count; i++) {
				RequestGetIncomingGuildInvites v = ReadRequestGetIncomingGuildInvites (data, ref offset);
				ret.Add (v);
			}
			return ret;
		}
		
		/// <summary>
		/// Writes a ResponseGetIncomingGuildInvites by its serialized bytes.
		/// </summary>
		public static void WriteResponseGetIncomingGuildInvites (ref byte[] data, ref int offset, ResponseGetIncomingGuildInvites value)
		{
			var v = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, v);
		}
		
		/// <summary>
		/// Writes the list as a 4-byte count followed by each element.
		/// </summary>
		public static void WriteListResponseGetIncomingGuildInvites (ref byte[] data, ref int offset, List<ResponseGetIncomingGuildInvites> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var x in values) {
				WriteResponseGetIncomingGuildInvites (ref data, ref offset, x);
			}
		}
		
		/// <summary>
		/// Reads one ResponseGetIncomingGuildInvites; a length of 0 is accepted and produces an
		/// empty body.
		/// </summary>
		public static ResponseGetIncomingGuildInvites ReadResponseGetIncomingGuildInvites (byte[] data, ref int offset)
		{
			int length = ReadGuildPacketLength (data, ref offset);
			ResponseGetIncomingGuildInvites ret = new ResponseGetIncomingGuildInvites ();
			byte[] values = new byte[length];
			Array.Copy (data, offset, values, 0, length);
			offset += length;
			ret.DeserializeMessage (values);
			return ret;
		}
		
		/// <summary>
		/// Reads the counted responses. A negative count yields an empty list after consuming 4
		/// bytes.
		/// </summary>
		public static List<ResponseGetIncomingGuildInvites> ReadListResponseGetIncomingGuildInvites (byte[] data, ref int offset)
		{
			List<ResponseGetIncomingGuildInvites> ret = new List<ResponseGetIncomingGuildInvites> ();
			Int32 count = BitConverter.ToInt32 (data, offset);
			offset += 4;
			for (int i = 0; i < count; i++) {
				ResponseGetIncomingGuildInvites v = ReadResponseGetIncomingGuildInvites (data, ref offset);
				ret.Add (v);
			}
			return ret;
		}
		
		/// <summary>
		/// Writes a single RequestGetOutgoingGuildApplications.
		/// </summary>
		public static void WriteRequestGetOutgoingGuildApplications (ref byte[] data, ref int offset, RequestGetOutgoingGuildApplications value)
		{
			var v = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, v);
		}
		
		/// <summary>
		/// Writes the count of RequestGetOutgoingGuildApplications values first, then each value in
		/// list order.
		/// </summary>
		public static void WriteListRequestGetOutgoingGuildApplications (ref byte[] data, ref int offset, List<RequestGetOutgoingGuildApplications> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var x in values) {
				WriteRequestGetOutgoingGuildApplications (ref data, ref offset, x);
			}
		}
		
		/// <summary>
		/// Reads one RequestGetOutgoingGuildApplications. Offset advances by 4 plus the body
		/// length, for example 4 + 8 = 12 bytes for an 8-byte body.
		/// </summary>
		public static RequestGetOutgoingGuildApplications ReadRequestGetOutgoingGuildApplications (byte[] data, ref int offset)
		{
			int length = ReadGuildPacketLength (data, ref offset);
			RequestGetOutgoingGuildApplications ret = new RequestGetOutgoingGuildApplications ();
			byte[] values = new byte[length];
			Array.Copy (data, offset, values, 0, length);
			offset += length;
			ret.DeserializeMessage (values);
			return ret;
		}
		
		/// <summary>
		/// Reads a counted list of RequestGetOutgoingGuildApplications using the single-value
		/// reader above.
		/// </summary>
		public static List<RequestGetOutgoingGuildApplications> ReadListRequestGetOutgoingGuildApplications (byte[] data, ref int offset)
		{
			List<RequestGetOutgoingGuildApplications> ret = new List<RequestGetOutgoingGuildApplications> ();
			Int32 count = BitConverter.ToInt32 (data, offset);
			offset += 4;
			for (int i = 0; i < count; i++) {
				RequestGetOutgoingGuildApplications v = ReadRequestGetOutgoingGuildApplications (data, ref offset);
				ret.Add (v);
			}
			return ret;
		}
		
		/// <summary>
		/// Writes a ResponseGetOutgoingGuildApplications through WriteByteArray.
		/// </summary>
		public static void WriteResponseGetOutgoingGuildApplications (ref byte[] data, ref int offset, ResponseGetOutgoingGuildApplications value)
		{
			var v = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, v);
		}
		
		/// <summary>
		/// Writes the count-prefixed list of ResponseGetOutgoingGuildApplications.
		/// </summary>
		public static void WriteListResponseGetOutgoingGuildApplications (ref byte[] data, ref int offset, List<ResponseGetOutgoingGuildApplications> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var x in values) {
				WriteResponseGetOutgoingGuildApplications (ref data, ref offset, x);
			}
		}
		
		/// <summary>
		/// Reads one ResponseGetOutgoingGuildApplications from its length-checked body.
		/// </summary>
		public static ResponseGetOutgoingGuildApplications ReadResponseGetOutgoingGuildApplications (byte[] data, ref int offset)
		{
			int length = ReadGuildPacketLength (data, ref offset);
			ResponseGetOutgoingGuildApplications ret = new ResponseGetOutgoingGuildApplications ();
			byte[] values = new byte[length];
			Array.Copy (data, offset, values, 0, length);
			offset += length;
			ret.DeserializeMessage (values);
			return ret;
		}
		
		/// <summary>
		/// Reads the counted responses in the order they were written.
		/// </summary>
		public static List<ResponseGetOutgoingGuildApplications> ReadListResponseGetOutgoingGuildApplications (byte[] data, ref int offset)
		{
			List<ResponseGetOutgoingGuildApplications> ret = new List<ResponseGetOutgoingGuildApplications> ();
			Int32 count = BitConverter.ToInt32 (data, offset);
			offset += 4;
			for (int i = 0; i < count; i++) {
				ResponseGetOutgoingGuildApplications v = ReadResponseGetOutgoingGuildApplications (data, ref offset);
				ret.Add (v);
			}
			return ret;
		}
		
		/// <summary>
		/// Writes one ClearChatIDForGuild by its serialized bytes.
		/// </summary>
		public static void WriteClearChatIDForGuild (ref byte[] data, ref int offset, ClearChatIDForGuild value)
		{
			var v = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, v);
		}
		
		/// <summary>
		/// Writes the ClearChatIDForGuild count and then each element in list order.
		/// </summary>
		public static void WriteListClearChatIDForGuild (ref byte[] data, ref int offset, List<ClearChatIDForGuild> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var x in values) {
				WriteClearChatIDForGuild (ref data, ref offset, x);
			}
		}
		
		/// <summary>
		/// Reads one ClearChatIDForGuild. The length is validated before the body array is
		/// allocated, so a bad length never causes an oversized allocation here.
		/// </summary>
		public static ClearChatIDForGuild ReadClearChatIDForGuild (byte[] data, ref int offset)
		{
			int length = ReadGuildPacketLength (data, ref offset);
			ClearChatIDForGuild ret = new ClearChatIDForGuild ();
			byte[] values = new byte[length];
			Array.Copy (data, offset, values, 0, length);
			offset += length;
			ret.DeserializeMessage (values);
			return ret;
		}
		
		/// <summary>
		/// Reads the counted ClearChatIDForGuild values. An exception part-way through leaves
		/// offset inside the list.
		/// </summary>
		public static List<ClearChatIDForGuild> ReadListClearChatIDForGuild (byte[] data, ref int offset)
		{
			List<ClearChatIDForGuild> ret = new List<ClearChatIDForGuild> ();
			Int32 count = BitConverter.ToInt32 (data, offset);
			offset += 4;
			for (int i = 0; i < count; i++) {
				ClearChatIDForGuild v = ReadClearChatIDForGuild (data, ref offset);
				ret.Add (v);
			}
			return ret;
		}
		
		/// <summary>
		/// Writes one RequestCheckForAbsenteeLeader.
		/// </summary>
		public static void WriteRequestCheckForAbsenteeLeader (ref byte[] data, ref int offset, RequestCheckForAbsenteeLeader value)
		{
			var v = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, v);
		}
		
		/// <summary>
		/// Writes the count-prefixed list of RequestCheckForAbsenteeLeader values.
		/// </summary>
		public static void WriteListRequestCheckForAbsenteeLeader (ref byte[] data, ref int offset, List<RequestCheckForAbsenteeLeader> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var x in values) {
				WriteRequestCheckForAbsenteeLeader (ref data, ref offset, x);
			}
		}
		
		/// <summary>
		/// Reads one RequestCheckForAbsenteeLeader using the shared length framing.
		/// </summary>
		public static RequestCheckForAbsenteeLeader ReadRequestCheckForAbsenteeLeader (byte[] data, ref int offset)
		{
			int length = ReadGuildPacketLength (data, ref offset);
			RequestCheckForAbsenteeLeader ret = new RequestCheckForAbsenteeLeader ();
			byte[] values = new byte[length];
			Array.Copy (data, offset, values, 0, length);
			offset += length;
			ret.DeserializeMessage (values);
			return ret;
		}
		
		/// <summary>
		/// Reads a count and then that many RequestCheckForAbsenteeLeader values.
		/// </summary>
		public static List<RequestCheckForAbsenteeLeader> ReadListRequestCheckForAbsenteeLeader (byte[] data, ref int offset)
		{
			List<RequestCheckForAbsenteeLeader> ret = new List<RequestCheckForAbsenteeLeader> ();
			Int32 count = BitConverter.ToInt32 (data, offset);
			offset += 4;
			for (int i = 0; i < count; i++) {
				RequestCheckForAbsenteeLeader v = ReadRequestCheckForAbsenteeLeader (data, ref offset);
				ret.Add (v);
			}
			return ret;
		}
		
		/// <summary>
		/// Writes one RequestChangeGuildOpenStatus by its serialized bytes.
		/// </summary>
		public static void WriteRequestChangeGuildOpenStatus (ref byte[] data, ref int offset, RequestChangeGuildOpenStatus value)
		{
			var v = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, v);
		}
		
		/// <summary>
		/// Writes the count first and then each RequestChangeGuildOpenStatus, matching the list
		/// reader's order.
		/// </summary>
		public static void WriteListRequestChangeGuildOpenStatus (ref byte[] data, ref int offset, List<RequestChangeGuildOpenStatus> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var x in values) {
				WriteRequestChangeGuildOpenStatus (ref data, ref offset, x);
			}
		}
		
		/// <summary>
		/// Reads one RequestChangeGuildOpenStatus; offset ends right after its body.
		/// </summary>
		public static RequestChangeGuildOpenStatus ReadRequestChangeGuildOpenStatus (byte[] data, ref int offset)
		{
			int length = ReadGuildPacketLength (data, ref offset);
			RequestChangeGuildOpenStatus ret = new RequestChangeGuildOpenStatus ();
			byte[] values = new byte[length];
			Array.Copy (data, offset, values, 0, length);
			offset += length;
			ret.DeserializeMessage (values);
			return ret;
		}
		
		/// <summary>
		/// Reads the counted RequestChangeGuildOpenStatus values.
		/// </summary>
		public static List<RequestChangeGuildOpenStatus> ReadListRequestChangeGuildOpenStatus (byte[] data, ref int offset)
		{
			List<RequestChangeGuildOpenStatus> ret = new List<RequestChangeGuildOpenStatus> ();
			Int32 count = BitConverter.ToInt32 (data, offset);
			offset += 4;
			for (int i = 0; i < count; i++) {
				RequestChangeGuildOpenStatus v = ReadRequestChangeGuildOpenStatus (data, ref offset);
				ret.Add (v);
			}
			return ret;
		}
		
		/// <summary>
		/// Writes one ResponseChangeGuildOpenStatus.
		/// </summary>
		public static void WriteResponseChangeGuildOpenStatus (ref byte[] data, ref int offset, ResponseChangeGuildOpenStatus value)
		{
			var v = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, v);
		}
		
		/// <summary>
		/// Writes a 4-byte count and then each ResponseChangeGuildOpenStatus.
		/// </summary>
		public static void WriteListResponseChangeGuildOpenStatus (ref byte[] data, ref int offset, List<ResponseChangeGuildOpenStatus> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var x in values) {
				WriteResponseChangeGuildOpenStatus (ref data, ref offset, x);
			}
		}
		
		/// <summary>
		/// Reads one ResponseChangeGuildOpenStatus from a checked-length body.
		/// </summary>
		public static ResponseChangeGuildOpenStatus ReadResponseChangeGuildOpenStatus (byte[] data, ref int offset)
		{
			int length = ReadGuildPacketLength (data, ref offset);
			ResponseChangeGuildOpenStatus ret = new ResponseChangeGuildOpenStatus ();
			byte[] values = new byte[length];
			Array.Copy (data, offset, values, 0, length);
			offset += length;
			ret.DeserializeMessage (values);
			return ret;
		}
		
		/// <summary>
		/// Reads the counted list of ResponseChangeGuildOpenStatus values; a count of 0 returns an
		/// empty list.
		/// </summary>
		public static List<ResponseChangeGuildOpenStatus> ReadListResponseChangeGuildOpenStatus (byte[] data, ref int offset)
		{
			List<ResponseChangeGuildOpenStatus> ret = new List<ResponseChangeGuildOpenStatus> ();
			Int32 count = BitConverter.ToInt32 (data, offset);
			offset += 4;
			for (int i = 0; i < count; i++) {
				ResponseChangeGuildOpenStatus v = ReadResponseChangeGuildOpenStatus (data, ref offset);
				ret.Add (v);
			}
			return ret;
		}
		
		/// <summary>
		/// Writes one RequestGetMyGuild through WriteByteArray.
		/// </summary>
		public static void WriteRequestGetMyGuild (ref byte[] data, ref int offset, RequestGetMyGuild value)
		{
			var v = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, v);
		}
		
		/// <summary>
		/// Writes the count-prefixed list of RequestGetMyGuild values.
		/// </summary>
		public static void WriteListRequestGetMyGuild (ref byte[] data, ref int offset, List<RequestGetMyGuild> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var x in values) {
				WriteRequestGetMyGuild (ref data, ref offset, x);
			}
		}
		
		/// <summary>
		/// Reads one RequestGetMyGuild; the stated length must fit within data after the 4-byte
		/// field.
		/// </summary>
		public static RequestGetMyGuild ReadRequestGetMyGuild (byte[] data, ref int offset)
		{
			int length = ReadGuildPacketLength (data, ref offset);
			RequestGetMyGuild ret = new RequestGetMyGuild ();
			byte[] values = new byte[length];
			Array.Copy (data, offset, values, 0, length);
			offset += length;
			ret.DeserializeMessage (values);
			return ret;
		}
		
		/// <summary>
		/// Reads a count and then that many RequestGetMyGuild values.
		/// </summary>
		public static List<RequestGetMyGuild> ReadListRequestGetMyGuild (byte[] data, ref int offset)
		{
			List<RequestGetMyGuild> ret = new List<RequestGetMyGuild> ();
			Int32 count = BitConverter.ToInt32 (data, offset);
			offset += 4;
			for (int i = 0; i < count; i++) {
				RequestGetMyGuild v = ReadRequestGetMyGuild (data, ref offset);
				ret.Add (v);
			}
			return ret;
		}
		
		/// <summary>
		/// Writes one ResponseGetMyGuild by its serialized bytes.
		/// </summary>
		public static void WriteResponseGetMyGuild (ref byte[] data, ref int offset, ResponseGetMyGuild value)
		{
			var v = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, v);
		}
		
		/// <summary>
		/// Writes a 4-byte count followed by each ResponseGetMyGuild.
		/// </summary>
		public static void WriteListResponseGetMyGuild (ref byte[] data, ref int offset, List<ResponseGetMyGuild> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var x in values) {
				WriteResponseGetMyGuild (ref data, ref offset, x);
			}
		}
		
		/// <summary>
		/// Reads one ResponseGetMyGuild from its own copied body.
		/// </summary>
		public static ResponseGetMyGuild ReadResponseGetMyGuild (byte[] data, ref int offset)
		{
			int length = ReadGuildPacketLength (data, ref offset);
			ResponseGetMyGuild ret = new ResponseGetMyGuild ();
			byte[] values = new byte[length];
			Array.Copy (data, offset, values, 0, length);
			offset += length;
			ret.DeserializeMessage (values);
			return ret;
		}
		
		/// <summary>
		/// Reads the counted ResponseGetMyGuild values in written order.
		/// </summary>
		public static List<ResponseGetMyGuild> ReadListResponseGetMyGuild (byte[] data, ref int offset)
		{
			List<ResponseGetMyGuild> ret = new List<ResponseGetMyGuild> ();
			Int32 count = BitConverter.ToInt32 (data, offset);
			offset += 4;
			for (int i = 0; i < count; i++) {
				ResponseGetMyGuild v = ReadResponseGetMyGuild (data, ref offset);
				ret.Add (v);
			}
			return ret;
		}
		
		/// <summary>
		/// Writes one RequestRecommendedGuilds.
		/// </summary>
		public static void WriteRequestRecommendedGuilds (ref byte[] data, ref int offset, RequestRecommendedGuilds value)
		{
			var v = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, v);
		}
		
		/// <summary>
		/// Writes the count of RequestRecommendedGuilds values and then each value.
		/// </summary>
		public static void WriteListRequestRecommendedGuilds (ref byte[] data, ref int offset, List<RequestRecommendedGuilds> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var x in values) {
				WriteRequestRecommendedGuilds (ref data, ref offset, x);
			}
		}
		
		/// <summary>
		/// Reads one RequestRecommendedGuilds using the shared length check.
		/// </summary>
		public static RequestRecommendedGuilds ReadRequestRecommendedGuilds (byte[] data, ref int offset)
		{
			int length = ReadGuildPacketLength (data, ref offset);
			RequestRecommendedGuilds ret = new RequestRecommendedGuilds ();
			byte[] values = new byte[length];
			Array.Copy (data, offset, values, 0, length);
			offset += length;
			ret.DeserializeMessage (values);
			return ret;
		}
		
		/// <summary>
		/// Reads a counted run of RequestRecommendedGuilds values.
		/// </summary>
		public static List<RequestRecommendedGuilds> ReadListRequestRecommendedGuilds (byte[] data, ref int offset)
		{
			List<RequestRecommendedGuilds> ret = new List<RequestRecommendedGuilds> ();
			Int32 count = BitConverter.ToInt32 (data, offset);
			offset += 4;
			for (int i = 0; i < count; i++) {
				RequestRecommendedGuilds v = ReadRequestRecommendedGuilds (data, ref offset);
				ret.Add (v);
			}
			return ret;
		}
		
		/// <summary>
		/// Writes one ResponseRecommendedGuilds through WriteByteArray.
		/// </summary>
		public static void WriteResponseRecommendedGuilds (ref byte[] data, ref int offset, ResponseRecommendedGuilds value)
		{
			var v = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, v);
		}

		/// <summary>
		/// Reads the 4-byte length that precedes each message body and checks that it is
		/// non-negative and no larger than the bytes left after the length field. For example, with
		/// data.Length 30 and offset 10, offset becomes 14 and 16 bytes remain, so 12 is accepted
		/// and 20 throws. The comparison subtracts from data.Length instead of adding to offset, so
		/// a very large length cannot overflow the sum.
		/// </summary>
		private static int ReadGuildPacketLength (byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32 (data, offset);
			// Offset moves before the check, so when an exception is thrown the caller's offset
			// already points past the length field.
			offset += 4;
			// Zero passes this check, and a body that ends exactly at the end of data is also
			// accepted.
			if (length < 0 || length > data.Length - offset) {
				throw new ArgumentOutOfRangeException ("length");
			}
			return length;
		}


	}
}
