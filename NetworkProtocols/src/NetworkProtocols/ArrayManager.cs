/*
 * Converts enum values, singly and as lists, to and from 4-byte integers at a moving position in a
 * byte buffer. Each Write method casts the value to int, calls EnsureArrayIsLargeEnough for the
 * bytes it is about to copy, copies BitConverter's bytes at offset and advances offset. Each Read
 * method decodes an Int32 at offset, advances it by 4 and casts the result to the enum. List forms
 * put a 4-byte element count first, then pass every element to the single-value method, so one
 * offset runs through all the calls. The bytes carry no type tag, so readers must call methods in
 * the same order, with the same enum types, as the writer did.
 */
using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
	public static partial class ArrayManager
	{
		/// <summary>
		/// Reads four bytes at offset in the host's byte order, as BitConverter does, so writer and
		/// reader must share endianness. The cast accepts any int, including one that no member of
		/// eMatchmakingType names.
		/// </summary>
		public static eMatchmakingType ReadeMatchmakingType(byte[] data, ref int offset)
		{
			// If fewer than four bytes remain past offset, ToInt32 throws before offset moves, so
			// a failed read leaves the caller's position where it was.
			int result = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eMatchmakingType)	result;
		}
		/// <summary>
		/// Reads a 4-byte count, then that many 4-byte values. For a count of 3 starting at offset
		/// 10, the count sits at 10–13 and the values at 14–17, 18–21 and 22–25, leaving offset at
		/// 26.
		/// </summary>
		public static List<eMatchmakingType> ReadListeMatchmakingType(byte[] data, ref int offset)
		{
			List<eMatchmakingType> retValue = new List<eMatchmakingType>();
			// A count of zero or a negative count makes the loop run zero times, so the method
			// returns an empty list with offset moved past only the count.
			int count = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < count; i++)
			{
				// Each element read moves the shared offset, so elements are taken strictly in
				// order. An exception partway leaves offset after the last complete element, and
				// the partial list is never returned.
				eMatchmakingType value = ArrayManager.ReadeMatchmakingType(data,ref offset);
				retValue.Add(value);
			}
			return retValue;
		}
		/// <summary>
		/// Writes the value's int form as four bytes at offset. data is passed by ref so
		/// EnsureArrayIsLargeEnough can hand back a different array, and callers must keep using
		/// the reference left in data afterwards.
		/// </summary>
		public static void WriteeMatchmakingEvent(ref byte[] data, ref int offset, eMatchmakingEvent value)
		{
			int size = 4;
			// The size check runs before the copy because Array.Copy throws, rather than extending
			// data, when offset plus 4 passes the array's end.
			EnsureArrayIsLargeEnough(ref data, offset, size);
			// GetBytes on an int yields exactly four bytes, matching size, in the host byte order
			// that ReadeMatchmakingEvent decodes.
			Array.Copy(BitConverter.GetBytes((int)(value)), 0, data, offset, size);
			offset += size;
		}
		/// <summary>
		/// Produces the layout ReadListeMatchmakingEvent expects: a 4-byte count, then four bytes
		/// per element, 4 + 4n bytes in all. For two values written at offset 0, offset ends at 12.
		/// values must not be null, because Count is read first.
		/// </summary>
		public static void WriteListeMatchmakingEvent(ref byte[] data, ref int offset, List<eMatchmakingEvent> values)
		{
			// Only the count's four bytes are checked here. Each element call repeats the check
			// for its own four bytes.
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			// An empty list writes only the count of zero, which the reader turns back into an
			// empty list.
			foreach (eMatchmakingEvent value in values)
			{
				ArrayManager.WriteeMatchmakingEvent(ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Inverse of WriteeMatchmakingEvent: the same four bytes decoded at the same offset give
		/// back the original value, provided both sides use the same byte order.
		/// </summary>
		public static eMatchmakingEvent ReadeMatchmakingEvent(byte[] data, ref int offset)
		{
			int result = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eMatchmakingEvent)	result;
		}
		/// <summary>
		/// Decodes the count-prefixed list that WriteListeMatchmakingEvent produces. The count is
		/// used as read, with no comparison against the bytes left, so a count larger than the data
		/// holds ends in an exception from ToInt32 when the reads reach the end of data.
		/// </summary>
		public static List<eMatchmakingEvent> ReadListeMatchmakingEvent(byte[] data, ref int offset)
		{
			List<eMatchmakingEvent> retValue = new List<eMatchmakingEvent>();
			int count = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < count; i++)
			{
				eMatchmakingEvent value = ArrayManager.ReadeMatchmakingEvent(data,ref offset);
				retValue.Add(value);
			}
			return retValue;
		}
		/// <summary>
		/// Uses the same four-byte layout as every other enum writer here, so the stored bytes do
		/// not say which enum they came from. The read side must choose ReadeApproximateWaitTime by
		/// position alone.
		/// </summary>
		public static void WriteeApproximateWaitTime(ref byte[] data, ref int offset, eApproximateWaitTime value)
		{
			int size = 4;
			EnsureArrayIsLargeEnough(ref data, offset, size);
			Array.Copy(BitConverter.GetBytes((int)(value)), 0, data, offset, size);
			offset += size;
		}
		/// <summary>
		/// Writes 4 bytes plus 4 per element. Five values starting at offset 20 fill bytes 20–43
		/// and leave offset at 44.
		/// </summary>
		public static void WriteListeApproximateWaitTime(ref byte[] data, ref int offset, List<eApproximateWaitTime> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eApproximateWaitTime value in values)
			{
				ArrayManager.WriteeApproximateWaitTime(ref data, ref offset, value);
			}
		}
		/// <summary>
		/// The cast to eApproximateWaitTime does no range check, so an int that the enum does not
		/// name comes back as that raw number typed as the enum.
		/// </summary>
		public static eApproximateWaitTime ReadeApproximateWaitTime(byte[] data, ref int offset)
		{
			int result = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eApproximateWaitTime)	result;
		}
		/// <summary>
		/// A list with a count of 1 and one element needs eight bytes from offset. If only six
		/// bytes are left, the element read throws after the count has already moved offset by
		/// four.
		/// </summary>
		public static List<eApproximateWaitTime> ReadListeApproximateWaitTime(byte[] data, ref int offset)
		{
			List<eApproximateWaitTime> retValue = new List<eApproximateWaitTime>();
			int count = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < count; i++)
			{
				eApproximateWaitTime value = ArrayManager.ReadeApproximateWaitTime(data,ref offset);
				retValue.Add(value);
			}
			return retValue;
		}
		/// <summary>
		/// The enum is cast to int before GetBytes, so the int overload is chosen and exactly four
		/// bytes are copied, matching size.
		/// </summary>
		public static void WriteeApproximatePopulation(ref byte[] data, ref int offset, eApproximatePopulation value)
		{
			int size = 4;
			EnsureArrayIsLargeEnough(ref data, offset, size);
			Array.Copy(BitConverter.GetBytes((int)(value)), 0, data, offset, size);
			offset += size;
		}
		/// <summary>
		/// The count is written before any element so the reader knows how many four-byte reads to
		/// make. The elements keep their list order in the buffer.
		/// </summary>
		public static void WriteListeApproximatePopulation(ref byte[] data, ref int offset, List<eApproximatePopulation> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eApproximatePopulation value in values)
			{
				ArrayManager.WriteeApproximatePopulation(ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Returns the decoded value and reports the new position through offset, so the next Read
		/// call continues where this one stopped.
		/// </summary>
		public static eApproximatePopulation ReadeApproximatePopulation(byte[] data, ref int offset)
		{
			int result = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eApproximatePopulation)	result;
		}
		/// <summary>
		/// The count read and every element read share one offset, so on return offset points at
		/// the first byte after this list, ready for the next field.
		/// </summary>
		public static List<eApproximatePopulation> ReadListeApproximatePopulation(byte[] data, ref int offset)
		{
			List<eApproximatePopulation> retValue = new List<eApproximatePopulation>();
			int count = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < count; i++)
			{
				eApproximatePopulation value = ArrayManager.ReadeApproximatePopulation(data,ref offset);
				retValue.Add(value);
			}
			return retValue;
		}
		/// <summary>
		/// Calling this twice in a row from offset 0 fills bytes 0–3 and then 4–7, because offset
		/// is advanced by size after each copy.
		/// </summary>
		public static void WriteePartyJoinResponses(ref byte[] data, ref int offset, ePartyJoinResponses value)
		{
			int size = 4;
			EnsureArrayIsLargeEnough(ref data, offset, size);
			Array.Copy(BitConverter.GetBytes((int)(value)), 0, data, offset, size);
			offset += size;
		}
		/// <summary>
		/// Enum elements are value types and cannot be null. Only the list itself can be null, and
		/// then values.Count throws before anything is written.
		/// </summary>
		public static void WriteListePartyJoinResponses(ref byte[] data, ref int offset, List<ePartyJoinResponses> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (ePartyJoinResponses value in values)
			{
				ArrayManager.WriteePartyJoinResponses(ref data, ref offset, value);
			}
		}
		/// <summary>
		/// offset must point at the start of the four bytes that WriteePartyJoinResponses wrote,
		/// because nothing in the buffer marks where one field ends and the next begins.
		/// </summary>
		public static ePartyJoinResponses ReadePartyJoinResponses(byte[] data, ref int offset)
		{
			int result = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (ePartyJoinResponses)	result;
		}
		/// <summary>
		/// Builds a new list on every call. The values are copied out of data, so changing the
		/// returned list does not touch the buffer.
		/// </summary>
		public static List<ePartyJoinResponses> ReadListePartyJoinResponses(byte[] data, ref int offset)
		{
			List<ePartyJoinResponses> retValue = new List<ePartyJoinResponses>();
			int count = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < count; i++)
			{
				ePartyJoinResponses value = ArrayManager.ReadePartyJoinResponses(data,ref offset);
				retValue.Add(value);
			}
			return retValue;
		}
		/// <summary>
		/// The buffer holds the member's underlying int, not its name. Renaming members keeps
		/// existing bytes readable, but renumbering them changes what a reader decodes.
		/// </summary>
		public static void WriteePartyOperationStatus(ref byte[] data, ref int offset, ePartyOperationStatus value)
		{
			int size = 4;
			EnsureArrayIsLargeEnough(ref data, offset, size);
			Array.Copy(BitConverter.GetBytes((int)(value)), 0, data, offset, size);
			offset += size;
		}
		public static void WriteListePartyOperationStatus(ref byte[] data, ref int offset, List<ePartyOperationStatus> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (ePartyOperationStatus value in values)
			{
				ArrayManager.WriteePartyOperationStatus(ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Decodes one operation status at offset and moves offset by 4, in step with
		/// WriteePartyOperationStatus.
		/// </summary>
		public static ePartyOperationStatus ReadePartyOperationStatus(byte[] data, ref int offset)
		{
			int result = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (ePartyOperationStatus)	result;
		}
		public static List<ePartyOperationStatus> ReadListePartyOperationStatus(byte[] data, ref int offset)
		{
			List<ePartyOperationStatus> retValue = new List<ePartyOperationStatus>();
			int count = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < count; i++)
			{
				ePartyOperationStatus value = ArrayManager.ReadePartyOperationStatus(data,ref offset);
				retValue.Add(value);
			}
			return retValue;
		}
		/// <summary>
		/// A value whose int form is 2 becomes the bytes 02 00 00 00 on a little-endian host and 00
		/// 00 00 02 on a big-endian one, so both ends must agree on byte order.
		/// </summary>
		public static void WriteeCreateFriendRequestStatus(ref byte[] data, ref int offset, eCreateFriendRequestStatus value)
		{
			int size = 4;
			EnsureArrayIsLargeEnough(ref data, offset, size);
			Array.Copy(BitConverter.GetBytes((int)(value)), 0, data, offset, size);
			offset += size;
		}
		/// <summary>
		/// Writes the count, then the elements at consecutive offsets. An empty list still uses
		/// four bytes for its zero count.
		/// </summary>
		public static void WriteListeCreateFriendRequestStatus(ref byte[] data, ref int offset, List<eCreateFriendRequestStatus> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eCreateFriendRequestStatus value in values)
			{
				ArrayManager.WriteeCreateFriendRequestStatus(ref data, ref offset, value);
			}
		}
		public static eCreateFriendRequestStatus ReadeCreateFriendRequestStatus(byte[] data, ref int offset)
		{
			int result = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eCreateFriendRequestStatus)	result;
		}
		/// <summary>
		/// The list's capacity is not preset from count; it grows as each Add is called.
		/// </summary>
		public static List<eCreateFriendRequestStatus> ReadListeCreateFriendRequestStatus(byte[] data, ref int offset)
		{
			List<eCreateFriendRequestStatus> retValue = new List<eCreateFriendRequestStatus>();
			int count = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < count; i++)
			{
				eCreateFriendRequestStatus value = ArrayManager.ReadeCreateFriendRequestStatus(data,ref offset);
				retValue.Add(value);
			}
			return retValue;
		}
		/// <summary>
		/// The size check and the copy use the same offset, and offset moves only after the copy.
		/// If the copy throws, the caller's position is unchanged.
		/// </summary>
		public static void WriteeDeleteFriendStatus(ref byte[] data, ref int offset, eDeleteFriendStatus value)
		{
			int size = 4;
			EnsureArrayIsLargeEnough(ref data, offset, size);
			Array.Copy(BitConverter.GetBytes((int)(value)), 0, data, offset, size);
			offset += size;
		}
		public static void WriteListeDeleteFriendStatus(ref byte[] data, ref int offset, List<eDeleteFriendStatus> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eDeleteFriendStatus value in values)
			{
				ArrayManager.WriteeDeleteFriendStatus(ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Reads one delete status. Its bytes look the same as those of any other enum here, so
		/// only the call order decides that they mean a delete status.
		/// </summary>
		public static eDeleteFriendStatus ReadeDeleteFriendStatus(byte[] data, ref int offset)
		{
			int result = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eDeleteFriendStatus)	result;
		}
		public static List<eDeleteFriendStatus> ReadListeDeleteFriendStatus(byte[] data, ref int offset)
		{
			List<eDeleteFriendStatus> retValue = new List<eDeleteFriendStatus>();
			int count = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < count; i++)
			{
				eDeleteFriendStatus value = ArrayManager.ReadeDeleteFriendStatus(data,ref offset);
				retValue.Add(value);
			}
			return retValue;
		}
		/// <summary>
		/// Writes one accept status through the same sequence of size check, copy and advance that
		/// every single-value writer in this class uses.
		/// </summary>
		public static void WriteeAcceptFriendRequestStatus(ref byte[] data, ref int offset, eAcceptFriendRequestStatus value)
		{
			int size = 4;
			EnsureArrayIsLargeEnough(ref data, offset, size);
			Array.Copy(BitConverter.GetBytes((int)(value)), 0, data, offset, size);
			offset += size;
		}
		public static void WriteListeAcceptFriendRequestStatus(ref byte[] data, ref int offset, List<eAcceptFriendRequestStatus> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eAcceptFriendRequestStatus value in values)
			{
				ArrayManager.WriteeAcceptFriendRequestStatus(ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Any four bytes decode to some value. A reader positioned two bytes off still returns a
		/// value, just a wrong one, so the offset bookkeeping must stay exact.
		/// </summary>
		public static eAcceptFriendRequestStatus ReadeAcceptFriendRequestStatus(byte[] data, ref int offset)
		{
			int result = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eAcceptFriendRequestStatus)	result;
		}
		/// <summary>
		/// Each element goes through ReadeAcceptFriendRequestStatus, so a list and a single value
		/// share one decoding rule.
		/// </summary>
		public static List<eAcceptFriendRequestStatus> ReadListeAcceptFriendRequestStatus(byte[] data, ref int offset)
		{
			List<eAcceptFriendRequestStatus> retValue = new List<eAcceptFriendRequestStatus>();
			int count = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < count; i++)
			{
				eAcceptFriendRequestStatus value = ArrayManager.ReadeAcceptFriendRequestStatus(data,ref offset);
				retValue.Add(value);
			}
			return retValue;
		}
		/// <summary>
		/// Returns nothing. Its only outputs are the bytes placed in data and the advanced offset.
		/// </summary>
		public static void WriteeDenyFriendRequestStatus(ref byte[] data, ref int offset, eDenyFriendRequestStatus value)
		{
			int size = 4;
			EnsureArrayIsLargeEnough(ref data, offset, size);
			Array.Copy(BitConverter.GetBytes((int)(value)), 0, data, offset, size);
			offset += size;
		}
		/// <summary>
		/// Three statuses written at offset 8 put the count at 8–11 and the statuses at 12–23,
		/// leaving offset at 24.
		/// </summary>
		public static void WriteListeDenyFriendRequestStatus(ref byte[] data, ref int offset, List<eDenyFriendRequestStatus> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eDenyFriendRequestStatus value in values)
			{
				ArrayManager.WriteeDenyFriendRequestStatus(ref data, ref offset, value);
			}
		}
		public static eDenyFriendRequestStatus ReadeDenyFriendRequestStatus(byte[] data, ref int offset)
		{
			int result = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eDenyFriendRequestStatus)	result;
		}
		public static List<eDenyFriendRequestStatus> ReadListeDenyFriendRequestStatus(byte[] data, ref int offset)
		{
			List<eDenyFriendRequestStatus> retValue = new List<eDenyFriendRequestStatus>();
			int count = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < count; i++)
			{
				eDenyFriendRequestStatus value = ArrayManager.ReadeDenyFriendRequestStatus(data,ref offset);
				retValue.Add(value);
			}
			return retValue;
		}
		/// <summary>
		/// Writes one status. A later Write call with the same offset variable appends directly
		/// after it with no padding.
		/// </summary>
		public static void WriteeGetFriendRequestsStatus(ref byte[] data, ref int offset, eGetFriendRequestsStatus value)
		{
			int size = 4;
			EnsureArrayIsLargeEnough(ref data, offset, size);
			Array.Copy(BitConverter.GetBytes((int)(value)), 0, data, offset, size);
			offset += size;
		}
		public static void WriteListeGetFriendRequestsStatus(ref byte[] data, ref int offset, List<eGetFriendRequestsStatus> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eGetFriendRequestsStatus value in values)
			{
				ArrayManager.WriteeGetFriendRequestsStatus(ref data, ref offset, value);
			}
		}
		public static eGetFriendRequestsStatus ReadeGetFriendRequestsStatus(byte[] data, ref int offset)
		{
			int result = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eGetFriendRequestsStatus)	result;
		}
		/// <summary>
		/// A count of zero yields an empty list after four bytes are read, which mirrors what the
		/// writer produces for an empty list.
		/// </summary>
		public static List<eGetFriendRequestsStatus> ReadListeGetFriendRequestsStatus(byte[] data, ref int offset)
		{
			List<eGetFriendRequestsStatus> retValue = new List<eGetFriendRequestsStatus>();
			int count = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < count; i++)
			{
				eGetFriendRequestsStatus value = ArrayManager.ReadeGetFriendRequestsStatus(data,ref offset);
				retValue.Add(value);
			}
			return retValue;
		}
		/// <summary>
		/// Writes one friends-list status; the value is widened to int before it is encoded.
		/// </summary>
		public static void WriteeGetFriendsStatus(ref byte[] data, ref int offset, eGetFriendsStatus value)
		{
			int size = 4;
			EnsureArrayIsLargeEnough(ref data, offset, size);
			Array.Copy(BitConverter.GetBytes((int)(value)), 0, data, offset, size);
			offset += size;
		}
		public static void WriteListeGetFriendsStatus(ref byte[] data, ref int offset, List<eGetFriendsStatus> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eGetFriendsStatus value in values)
			{
				ArrayManager.WriteeGetFriendsStatus(ref data, ref offset, value);
			}
		}
		public static eGetFriendsStatus ReadeGetFriendsStatus(byte[] data, ref int offset)
		{
			int result = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eGetFriendsStatus)	result;
		}
		/// <summary>
		/// Reads count elements one after another. The list length equals the count read, unless a
		/// read throws first.
		/// </summary>
		public static List<eGetFriendsStatus> ReadListeGetFriendsStatus(byte[] data, ref int offset)
		{
			List<eGetFriendsStatus> retValue = new List<eGetFriendsStatus>();
			int count = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < count; i++)
			{
				eGetFriendsStatus value = ArrayManager.ReadeGetFriendsStatus(data,ref offset);
				retValue.Add(value);
			}
			return retValue;
		}
		/// <summary>
		/// Writes one operation status in four bytes, with offset advanced by exactly size.
		/// </summary>
		public static void WriteeFacebookOperationStatus(ref byte[] data, ref int offset, eFacebookOperationStatus value)
		{
			int size = 4;
			EnsureArrayIsLargeEnough(ref data, offset, size);
			Array.Copy(BitConverter.GetBytes((int)(value)), 0, data, offset, size);
			offset += size;
		}
		/// <summary>
		/// The count comes from values.Count at the moment of the call, and the foreach then writes
		/// exactly that many elements.
		/// </summary>
		public static void WriteListeFacebookOperationStatus(ref byte[] data, ref int offset, List<eFacebookOperationStatus> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eFacebookOperationStatus value in values)
			{
				ArrayManager.WriteeFacebookOperationStatus(ref data, ref offset, value);
			}
		}
		public static eFacebookOperationStatus ReadeFacebookOperationStatus(byte[] data, ref int offset)
		{
			int result = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eFacebookOperationStatus)	result;
		}
		public static List<eFacebookOperationStatus> ReadListeFacebookOperationStatus(byte[] data, ref int offset)
		{
			List<eFacebookOperationStatus> retValue = new List<eFacebookOperationStatus>();
			int count = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < count; i++)
			{
				eFacebookOperationStatus value = ArrayManager.ReadeFacebookOperationStatus(data,ref offset);
				retValue.Add(value);
			}
			return retValue;
		}
		/// <summary>
		/// Writes one invite result; the buffer array may be a different object after the call,
		/// because data is passed by ref.
		/// </summary>
		public static void WriteeInviteFriendToParty(ref byte[] data, ref int offset, eInviteFriendToParty value)
		{
			int size = 4;
			EnsureArrayIsLargeEnough(ref data, offset, size);
			Array.Copy(BitConverter.GetBytes((int)(value)), 0, data, offset, size);
			offset += size;
		}
		public static void WriteListeInviteFriendToParty(ref byte[] data, ref int offset, List<eInviteFriendToParty> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eInviteFriendToParty value in values)
			{
				ArrayManager.WriteeInviteFriendToParty(ref data, ref offset, value);
			}
		}
		public static eInviteFriendToParty ReadeInviteFriendToParty(byte[] data, ref int offset)
		{
			int result = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eInviteFriendToParty)	result;
		}
		/// <summary>
		/// Offset grows by 4 for the count plus 4 for each element. Seven elements move it by 32.
		/// </summary>
		public static List<eInviteFriendToParty> ReadListeInviteFriendToParty(byte[] data, ref int offset)
		{
			List<eInviteFriendToParty> retValue = new List<eInviteFriendToParty>();
			int count = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < count; i++)
			{
				eInviteFriendToParty value = ArrayManager.ReadeInviteFriendToParty(data,ref offset);
				retValue.Add(value);
			}
			return retValue;
		}
		/// <summary>
		/// Writes one reward type as its int form; reading it back needs ReadeSocialRewardType at
		/// the same offset.
		/// </summary>
		public static void WriteeSocialRewardType(ref byte[] data, ref int offset, eSocialRewardType value)
		{
			int size = 4;
			EnsureArrayIsLargeEnough(ref data, offset, size);
			Array.Copy(BitConverter.GetBytes((int)(value)), 0, data, offset, size);
			offset += size;
		}
		public static void WriteListeSocialRewardType(ref byte[] data, ref int offset, List<eSocialRewardType> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eSocialRewardType value in values)
			{
				ArrayManager.WriteeSocialRewardType(ref data, ref offset, value);
			}
		}
		public static eSocialRewardType ReadeSocialRewardType(byte[] data, ref int offset)
		{
			int result = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eSocialRewardType)	result;
		}
		/// <summary>
		/// Returns an empty list when the stored count is zero or less, reading no element bytes.
		/// </summary>
		public static List<eSocialRewardType> ReadListeSocialRewardType(byte[] data, ref int offset)
		{
			List<eSocialRewardType> retValue = new List<eSocialRewardType>();
			int count = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < count; i++)
			{
				eSocialRewardType value = ArrayManager.ReadeSocialRewardType(data,ref offset);
				retValue.Add(value);
			}
			return retValue;
		}
		/// <summary>
		/// Writes one reward operation status, following the pattern of the reward type writer
		/// directly above.
		/// </summary>
		public static void WriteeSocialRewardOperationStatus(ref byte[] data, ref int offset, eSocialRewardOperationStatus value)
		{
			int size = 4;
			EnsureArrayIsLargeEnough(ref data, offset, size);
			Array.Copy(BitConverter.GetBytes((int)(value)), 0, data, offset, size);
			offset += size;
		}
		public static void WriteListeSocialRewardOperationStatus(ref byte[] data, ref int offset, List<eSocialRewardOperationStatus> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eSocialRewardOperationStatus value in values)
			{
				ArrayManager.WriteeSocialRewardOperationStatus(ref data, ref offset, value);
			}
		}
		public static eSocialRewardOperationStatus ReadeSocialRewardOperationStatus(byte[] data, ref int offset)
		{
			int result = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eSocialRewardOperationStatus)	result;
		}
		/// <summary>
		/// For a count of 2 at offset 0, elements are read from 4 and 8, and offset returns as 12.
		/// </summary>
		public static List<eSocialRewardOperationStatus> ReadListeSocialRewardOperationStatus(byte[] data, ref int offset)
		{
			List<eSocialRewardOperationStatus> retValue = new List<eSocialRewardOperationStatus>();
			int count = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < count; i++)
			{
				eSocialRewardOperationStatus value = ArrayManager.ReadeSocialRewardOperationStatus(data,ref offset);
				retValue.Add(value);
			}
			return retValue;
		}
		/// <summary>
		/// Writes one toast type value as four bytes.
		/// </summary>
		public static void WriteeToastType(ref byte[] data, ref int offset, eToastType value)
		{
			int size = 4;
			EnsureArrayIsLargeEnough(ref data, offset, size);
			Array.Copy(BitConverter.GetBytes((int)(value)), 0, data, offset, size);
			offset += size;
		}
		public static void WriteListeToastType(ref byte[] data, ref int offset, List<eToastType> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eToastType value in values)
			{
				ArrayManager.WriteeToastType(ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Decodes a toast type at offset. The cast keeps any int, even one outside the members
		/// eToastType names.
		/// </summary>
		public static eToastType ReadeToastType(byte[] data, ref int offset)
		{
			int result = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eToastType)	result;
		}
		public static List<eToastType> ReadListeToastType(byte[] data, ref int offset)
		{
			List<eToastType> retValue = new List<eToastType>();
			int count = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < count; i++)
			{
				eToastType value = ArrayManager.ReadeToastType(data,ref offset);
				retValue.Add(value);
			}
			return retValue;
		}
		/// <summary>
		/// Writes the rank's int form. Ranks stay comparable after a round trip only because the
		/// same int is restored on read.
		/// </summary>
		public static void WriteeGuildMemberRank(ref byte[] data, ref int offset, eGuildMemberRank value)
		{
			int size = 4;
			EnsureArrayIsLargeEnough(ref data, offset, size);
			Array.Copy(BitConverter.GetBytes((int)(value)), 0, data, offset, size);
			offset += size;
		}
		public static void WriteListeGuildMemberRank(ref byte[] data, ref int offset, List<eGuildMemberRank> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eGuildMemberRank value in values)
			{
				ArrayManager.WriteeGuildMemberRank(ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Reads a rank back as the exact int the writer stored, cast to eGuildMemberRank.
		/// </summary>
		public static eGuildMemberRank ReadeGuildMemberRank(byte[] data, ref int offset)
		{
			int result = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eGuildMemberRank)	result;
		}
		public static List<eGuildMemberRank> ReadListeGuildMemberRank(byte[] data, ref int offset)
		{
			List<eGuildMemberRank> retValue = new List<eGuildMemberRank>();
			int count = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < count; i++)
			{
				eGuildMemberRank value = ArrayManager.ReadeGuildMemberRank(data,ref offset);
				retValue.Add(value);
			}
			return retValue;
		}
		/// <summary>
		/// Writes one enrollment type in four bytes at offset.
		/// </summary>
		public static void WriteeGuildEnrollmentType(ref byte[] data, ref int offset, eGuildEnrollmentType value)
		{
			int size = 4;
			EnsureArrayIsLargeEnough(ref data, offset, size);
			Array.Copy(BitConverter.GetBytes((int)(value)), 0, data, offset, size);
			offset += size;
		}
		public static void WriteListeGuildEnrollmentType(ref byte[] data, ref int offset, List<eGuildEnrollmentType> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eGuildEnrollmentType value in values)
			{
				ArrayManager.WriteeGuildEnrollmentType(ref data, ref offset, value);
			}
		}
		public static eGuildEnrollmentType ReadeGuildEnrollmentType(byte[] data, ref int offset)
		{
			int result = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eGuildEnrollmentType)	result;
		}
		/// <summary>
		/// Count first, then elements; an empty list leaves offset four bytes further on.
		/// </summary>
		public static List<eGuildEnrollmentType> ReadListeGuildEnrollmentType(byte[] data, ref int offset)
		{
			List<eGuildEnrollmentType> retValue = new List<eGuildEnrollmentType>();
			int count = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < count; i++)
			{
				eGuildEnrollmentType value = ArrayManager.ReadeGuildEnrollmentType(data,ref offset);
				retValue.Add(value);
			}
			return retValue;
		}
		/// <summary>
		/// Writes one application event in the four-byte int layout that ReadeGuildApplicationEvent
		/// decodes.
		/// </summary>
		public static void WriteeGuildApplicationEvent(ref byte[] data, ref int offset, eGuildApplicationEvent value)
		{
			int size = 4;
			EnsureArrayIsLargeEnough(ref data, offset, size);
			Array.Copy(BitConverter.GetBytes((int)(value)), 0, data, offset, size);
			offset += size;
		}
		public static void WriteListeGuildApplicationEvent(ref byte[] data, ref int offset, List<eGuildApplicationEvent> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eGuildApplicationEvent value in values)
			{
				ArrayManager.WriteeGuildApplicationEvent(ref data, ref offset, value);
			}
		}
		public static eGuildApplicationEvent ReadeGuildApplicationEvent(byte[] data, ref int offset)
		{
			int result = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eGuildApplicationEvent)	result;
		}
		/// <summary>
		/// Reads each event through ReadeGuildApplicationEvent, so the list and the single-value
		/// layouts cannot drift apart.
		/// </summary>
		public static List<eGuildApplicationEvent> ReadListeGuildApplicationEvent(byte[] data, ref int offset)
		{
			List<eGuildApplicationEvent> retValue = new List<eGuildApplicationEvent>();
			int count = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < count; i++)
			{
				eGuildApplicationEvent value = ArrayManager.ReadeGuildApplicationEvent(data,ref offset);
				retValue.Add(value);
			}
			return retValue;
		}
		/// <summary>
		/// Writes one approval event using the same size check, copy and offset advance as the
		/// writers above, so it fits the same reading scheme.
		/// </summary>
		public static void WriteeGuildApplicationApprovalEvent(ref byte[] data, ref int offset, eGuildApplicationApprovalEvent value)
		{
			int size = 4;
			EnsureArrayIsLargeEnough(ref data, offset, size);
			Array.Copy(BitConverter.GetBytes((int)(value)), 0, data, offset, size);
			offset += size;
		}
	}
}
