using UnityEngine;
using System.Collections.Generic;
using NetworkProtocols;
using System;
using System.Text;

namespace NetworkProtocols
{
    public static partial class ArrayManager
    {
        /// <summary>
        /// Writes a 4-byte count followed by each item as its own length-prefixed record. For
        /// example, two items of 10 and 6 bytes take 4 + (4 + 10) + (4 + 6) = 28 bytes, and the
        /// offset moves by 28.
        /// </summary>
        public static void WriteListResponseCreateGuild(ref byte[] data, ref int offset, List<ResponseCreateGuild> values)
        {
            //Write List of items.
            //Data will be written as follows:
            //List Size (4 byte) + Individual Item One + Individual Item Two etc..
    
            //Write the total element count of the list
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            // BitConverter uses the host's byte order, so the reader and the writer must run with
            // the same endianness for the count to match.
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
    
            //Write actual entries of the list
            foreach (ResponseCreateGuild entry in values)
            {
                // Each item writes through the single-item writer, so it carries its own length
                // prefix. The matching list reader depends on that to find where one item ends and
                // the next begins.
                WriteResponseCreateGuild(ref data, ref offset, entry);
            }
        }
    
        public static ResponseCreateGuild ReadResponseCreateGuild(byte[] data, ref int offset)
        {
            //Integers
            int byteSize = BitConverter.ToInt32(data, offset);
            // The offset has already moved past the prefix when the range check runs, so the check
            // measures only the payload that follows.
            offset += 4;
    
            // Checking against data.Length - offset rather than offset + byteSize keeps the sum
            // from overflowing when a huge length is read. For example, with data.Length 100 and
            // offset 40, any byteSize above 60 is rejected before any copy.
            if (byteSize < 0 || byteSize > data.Length - offset)
                throw new ArgumentOutOfRangeException("data");
            //ResponseCreateGuild object - Create new item and deflate from data.
            ResponseCreateGuild variable = new ResponseCreateGuild();
            // The payload is copied into its own array because DeserializeMessage takes a whole
            // array, not a slice with an offset. A zero length gives an empty array.
            byte[] itemTemp = new byte[byteSize];
            Array.Copy(data, offset, itemTemp, 0, byteSize);
            // The offset is advanced before deserializing. If DeserializeMessage throws, the
            // caller's offset already points past this record.
            offset += byteSize;
            variable.DeserializeMessage(itemTemp);
            
            return variable;
        }
    
        public static List<ResponseCreateGuild> ReadListResponseCreateGuild(byte[] data, ref int offset)
        {
            // An empty list is returned when the count is zero. A negative count also gives an
            // empty list, because the loop body never runs.
            List<ResponseCreateGuild> values = new List<ResponseCreateGuild>();
    
            //Read total contents of the list and perform deflation for all entries.
            int length = BitConverter.ToInt32(data, offset);
            offset += 4;
            // The items are read in the order they were written. Each call advances the shared
            // offset past one record.
            for (int i = 0; i < length; i++)
            {
                //Read actual item and return to the list.
                ResponseCreateGuild entry = ReadResponseCreateGuild(data, ref offset);
                // If an item fails its range check partway through, the exception ends the read,
                // and the items already added are not returned.
                values.Add(entry);
            }
            // On return, the offset points just past the last item, ready for whatever field
            // follows the list in the buffer.
            return values;
        }
        /// <summary>
        /// Serializes the message and stores it as a byte array. The read side expects a 4-byte
        /// length and then the payload, so what this writes must keep that shape.
        /// </summary>
        public static void WriteRequestPromoteGuildMember(ref byte[] data, ref int offset, RequestPromoteGuildMember value)
        {
            // SerializeMessage produces the payload bytes that DeserializeMessage on the same type
            // later reads back.
            byte[] itemData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, itemData);
        }
    
        /// <summary>
        /// Same layout as the other list writers: the count first, then the length-prefixed items.
        /// </summary>
        public static void WriteListRequestPromoteGuildMember(ref byte[] data, ref int offset, List<RequestPromoteGuildMember> values)
        {
            //Write List of items.
            //Data will be written as follows:
            //List Size (4 byte) + Individual Item One + Individual Item Two etc..
    
            //Write the total element count of the list
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            // The count is taken from values.Count before any item is written, so the list must
            // not change while it is being written.
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
    
            //Write actual entries of the list
            foreach (RequestPromoteGuildMember entry in values)
            {
                WriteRequestPromoteGuildMember(ref data, ref offset, entry);
            }
        }
    
        /// <summary>
        /// Reverses WriteRequestPromoteGuildMember: it reads the length, checks that it fits in the
        /// remaining bytes, then deserializes that slice.
        /// </summary>
        public static RequestPromoteGuildMember ReadRequestPromoteGuildMember(byte[] data, ref int offset)
        {
            //Integers
            int byteSize = BitConverter.ToInt32(data, offset);
            offset += 4;
    
            // A negative length or one running past the end of data is rejected here, before any
            // array is allocated.
            if (byteSize < 0 || byteSize > data.Length - offset)
                throw new ArgumentOutOfRangeException("data");
            //RequestPromoteGuildMember object - Create new item and deflate from data.
            RequestPromoteGuildMember variable = new RequestPromoteGuildMember();
            byte[] itemTemp = new byte[byteSize];
            Array.Copy(data, offset, itemTemp, 0, byteSize);
            offset += byteSize;
            // The new object's fields come only from itemTemp. Later changes to data do not affect
            // it.
            variable.DeserializeMessage(itemTemp);
            
            return variable;
        }
    
        /// <summary>
        /// The count and then the items are read in that order. The offset must be where
        /// WriteListRequestPromoteGuildMember started writing.
        /// </summary>
        public static List<RequestPromoteGuildMember> ReadListRequestPromoteGuildMember(byte[] data, ref int offset)
        {
            List<RequestPromoteGuildMember> values = new List<RequestPromoteGuildMember>();
    
            //Read total contents of the list and perform deflation for all entries.
            int length = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < length; i++)
            {
                //Read actual item and return to the list.
                RequestPromoteGuildMember entry = ReadRequestPromoteGuildMember(data, ref offset);
                values.Add(entry);
            }
            return values;
        }
        /// <summary>
        /// Serialized as one length-prefixed record, so it can be read alone or as one entry of a
        /// list.
        /// </summary>
        public static void WriteResponsePromoteGuildMember(ref byte[] data, ref int offset, ResponsePromoteGuildMember value)
        {
            byte[] itemData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, itemData);
        }
    
        /// <summary>
        /// List form of ResponsePromoteGuildMember: a 4-byte count, then the records. An empty list
        /// writes only the 4-byte count.
        /// </summary>
        public static void WriteListResponsePromoteGuildMember(ref byte[] data, ref int offset, List<ResponsePromoteGuildMember> values)
        {
            //Write List of items.
            //Data will be written as follows:
            //List Size (4 byte) + Individual Item One + Individual Item Two etc..
    
            //Write the total element count of the list
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
    
            //Write actual entries of the list
            foreach (ResponsePromoteGuildMember entry in values)
            {
                WriteResponsePromoteGuildMember(ref data, ref offset, entry);
            }
        }
    
        /// <summary>
        /// The offset advances by 4 plus the payload length. For example, a 12-byte payload moves
        /// it by 16.
        /// </summary>
        public static ResponsePromoteGuildMember ReadResponsePromoteGuildMember(byte[] data, ref int offset)
        {
            //Integers
            int byteSize = BitConverter.ToInt32(data, offset);
            offset += 4;
    
            // The same bounds rule as every reader here: 0 <= byteSize <= bytes left after the
            // prefix.
            if (byteSize < 0 || byteSize > data.Length - offset)
                throw new ArgumentOutOfRangeException("data");
            //ResponsePromoteGuildMember object - Create new item and deflate from data.
            ResponsePromoteGuildMember variable = new ResponsePromoteGuildMember();
            byte[] itemTemp = new byte[byteSize];
            Array.Copy(data, offset, itemTemp, 0, byteSize);
            offset += byteSize;
            variable.DeserializeMessage(itemTemp);
            
            return variable;
        }
    
        /// <summary>
        /// The reader must be matched to the writer's type. Reading a different message type over
        /// these bytes would still consume the lengths but deserialize the wrong fields.
        /// </summary>
        public static List<ResponsePromoteGuildMember> ReadListResponsePromoteGuildMember(byte[] data, ref int offset)
        {
            List<ResponsePromoteGuildMember> values = new List<ResponsePromoteGuildMember>();
    
            //Read total contents of the list and perform deflation for all entries.
            int length = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < length; i++)
            {
                //Read actual item and return to the list.
                ResponsePromoteGuildMember entry = ReadResponsePromoteGuildMember(data, ref offset);
                values.Add(entry);
            }
            return values;
        }
        /// <summary>
        /// Payload bytes come from SerializeMessage and are stored with a length prefix in front.
        /// </summary>
        public static void WriteRequestDemoteGuildMember(ref byte[] data, ref int offset, RequestDemoteGuildMember value)
        {
            byte[] itemData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, itemData);
        }
    
        /// <summary>
        /// The count is written first, so a reader knows how many records follow without any end
        /// marker.
        /// </summary>
        public static void WriteListRequestDemoteGuildMember(ref byte[] data, ref int offset, List<RequestDemoteGuildMember> values)
        {
            //Write List of items.
            //Data will be written as follows:
            //List Size (4 byte) + Individual Item One + Individual Item Two etc..
    
            //Write the total element count of the list
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
    
            //Write actual entries of the list
            foreach (RequestDemoteGuildMember entry in values)
            {
                WriteRequestDemoteGuildMember(ref data, ref offset, entry);
            }
        }
    
        /// <summary>
        /// Reads one demote request record and leaves the offset right after it.
        /// </summary>
        public static RequestDemoteGuildMember ReadRequestDemoteGuildMember(byte[] data, ref int offset)
        {
            //Integers
            int byteSize = BitConverter.ToInt32(data, offset);
            offset += 4;
    
            // Rejecting the length here keeps the Array.Copy below from reading outside data.
            if (byteSize < 0 || byteSize > data.Length - offset)
                throw new ArgumentOutOfRangeException("data");
            //RequestDemoteGuildMember object - Create new item and deflate from data.
            RequestDemoteGuildMember variable = new RequestDemoteGuildMember();
            byte[] itemTemp = new byte[byteSize];
            Array.Copy(data, offset, itemTemp, 0, byteSize);
            offset += byteSize;
            variable.DeserializeMessage(itemTemp);
            
            return variable;
        }
    
        /// <summary>
        /// Each entry is decoded through ReadRequestDemoteGuildMember, so every entry gets the same
        /// bounds check.
        /// </summary>
        public static List<RequestDemoteGuildMember> ReadListRequestDemoteGuildMember(byte[] data, ref int offset)
        {
            List<RequestDemoteGuildMember> values = new List<RequestDemoteGuildMember>();
    
            //Read total contents of the list and perform deflation for all entries.
            int length = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < length; i++)
            {
                //Read actual item and return to the list.
                RequestDemoteGuildMember entry = ReadRequestDemoteGuildMember(data, ref offset);
                values.Add(entry);
            }
            return values;
        }
        /// <summary>
        /// Writes one response as a length-prefixed record that ReadResponseDemoteGuildMember can
        /// read back.
        /// </summary>
        public static void WriteResponseDemoteGuildMember(ref byte[] data, ref int offset, ResponseDemoteGuildMember value)
        {
            byte[] itemData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, itemData);
        }
    
        /// <summary>
        /// Layout: the count (4 bytes), then the records back to back with no padding between them.
        /// </summary>
        public static void WriteListResponseDemoteGuildMember(ref byte[] data, ref int offset, List<ResponseDemoteGuildMember> values)
        {
            //Write List of items.
            //Data will be written as follows:
            //List Size (4 byte) + Individual Item One + Individual Item Two etc..
    
            //Write the total element count of the list
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
    
            //Write actual entries of the list
            foreach (ResponseDemoteGuildMember entry in values)
            {
                WriteResponseDemoteGuildMember(ref data, ref offset, entry);
            }
        }
    
        /// <summary>
        /// Reads the 4-byte length, validates it, copies the payload and deserializes it.
        /// </summary>
        public static ResponseDemoteGuildMember ReadResponseDemoteGuildMember(byte[] data, ref int offset)
        {
            //Integers
            int byteSize = BitConverter.ToInt32(data, offset);
            offset += 4;
    
            if (byteSize < 0 || byteSize > data.Length - offset)
                throw new ArgumentOutOfRangeException("data");
            //ResponseDemoteGuildMember object - Create new item and deflate from data.
            ResponseDemoteGuildMember variable = new ResponseDemoteGuildMember();
            byte[] itemTemp = new byte[byteSize];
            Array.Copy(data, offset, itemTemp, 0, byteSize);
            offset += byteSize;
            variable.DeserializeMessage(itemTemp);
            
            return variable;
        }
    
        /// <summary>
        /// With a count of 3, this reads three records in sequence, and the offset ends after the
        /// third.
        /// </summary>
        public static List<ResponseDemoteGuildMember> ReadListResponseDemoteGuildMember(byte[] data, ref int offset)
        {
            List<ResponseDemoteGuildMember> values = new List<ResponseDemoteGuildMember>();
    
            //Read total contents of the list and perform deflation for all entries.
            int length = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < length; i++)
            {
                //Read actual item and return to the list.
                ResponseDemoteGuildMember entry = ReadResponseDemoteGuildMember(data, ref offset);
                values.Add(entry);
            }
            return values;
        }
        /// <summary>
        /// The application request is written as a single length-prefixed record.
        /// </summary>
        public static void WriteRequestApplyToGuild(ref byte[] data, ref int offset, RequestApplyToGuild value)
        {
            byte[] itemData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, itemData);
        }
    
        /// <summary>
        /// A list of applications uses the same count-then-records layout as every other list here.
        /// </summary>
        public static void WriteListRequestApplyToGuild(ref byte[] data, ref int offset, List<RequestApplyToGuild> values)
        {
            //Write List of items.
            //Data will be written as follows:
            //List Size (4 byte) + Individual Item One + Individual Item Two etc..
    
            //Write the total element count of the list
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
    
            //Write actual entries of the list
            foreach (RequestApplyToGuild entry in values)
            {
                WriteRequestApplyToGuild(ref data, ref offset, entry);
            }
        }
    
        /// <summary>
        /// After this returns, the offset equals the start offset plus 4 plus byteSize.
        /// </summary>
        public static RequestApplyToGuild ReadRequestApplyToGuild(byte[] data, ref int offset)
        {
            //Integers
            int byteSize = BitConverter.ToInt32(data, offset);
            offset += 4;
    
            if (byteSize < 0 || byteSize > data.Length - offset)
                throw new ArgumentOutOfRangeException("data");
            //RequestApplyToGuild object - Create new item and deflate from data.
            RequestApplyToGuild variable = new RequestApplyToGuild();
            byte[] itemTemp = new byte[byteSize];
            Array.Copy(data, offset, itemTemp, 0, byteSize);
            offset += byteSize;
            variable.DeserializeMessage(itemTemp);
            
            return variable;
        }
    
        /// <summary>
        /// Returns a new list each call. The buffer is only read, never modified.
        /// </summary>
        public static List<RequestApplyToGuild> ReadListRequestApplyToGuild(byte[] data, ref int offset)
        {
            List<RequestApplyToGuild> values = new List<RequestApplyToGuild>();
    
            //Read total contents of the list and perform deflation for all entries.
            int length = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < length; i++)
            {
                //Read actual item and return to the list.
                RequestApplyToGuild entry = ReadRequestApplyToGuild(data, ref offset);
                values.Add(entry);
            }
            return values;
        }
        /// <summary>
        /// Writes the response with a length prefix, so it can be nested inside a list.
        /// </summary>
        public static void WriteResponseApplyToGuild(ref byte[] data, ref int offset, ResponseApplyToGuild value)
        {
            byte[] itemData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, itemData);
        }
    
        /// <summary>
        /// An empty values list still writes a count of 0, which the list reader turns back into an
        /// empty list.
        /// </summary>
        public static void WriteListResponseApplyToGuild(ref byte[] data, ref int offset, List<ResponseApplyToGuild> values)
        {
            //Write List of items.
            //Data will be written as follows:
            //List Size (4 byte) + Individual Item One + Individual Item Two etc..
    
            //Write the total element count of the list
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
    
            //Write actual entries of the list
            foreach (ResponseApplyToGuild entry in values)
            {
                WriteResponseApplyToGuild(ref data, ref offset, entry);
            }
        }
    
        /// <summary>
        /// The reader is symmetric with WriteResponseApplyToGuild.
        /// </summary>
        public static ResponseApplyToGuild ReadResponseApplyToGuild(byte[] data, ref int offset)
        {
            //Integers
            int byteSize = BitConverter.ToInt32(data, offset);
            offset += 4;
    
            if (byteSize < 0 || byteSize > data.Length - offset)
                throw new ArgumentOutOfRangeException("data");
            //ResponseApplyToGuild object - Create new item and deflate from data.
            ResponseApplyToGuild variable = new ResponseApplyToGuild();
            byte[] itemTemp = new byte[byteSize];
            Array.Copy(data, offset, itemTemp, 0, byteSize);
            offset += byteSize;
            variable.DeserializeMessage(itemTemp);
            
            return variable;
        }
    
        /// <summary>
        /// Reads the count, then that many ResponseApplyToGuild records.
        /// </summary>
        public static List<ResponseApplyToGuild> ReadListResponseApplyToGuild(byte[] data, ref int offset)
        {
            List<ResponseApplyToGuild> values = new List<ResponseApplyToGuild>();
    
            //Read total contents of the list and perform deflation for all entries.
            int length = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < length; i++)
            {
                //Read actual item and return to the list.
                ResponseApplyToGuild entry = ReadResponseApplyToGuild(data, ref offset);
                values.Add(entry);
            }
            return values;
        }
        /// <summary>
        /// A guild application is stored like the other messages: its serialized bytes with a
        /// length in front.
        /// </summary>
        public static void WriteGuildApplication(ref byte[] data, ref int offset, GuildApplication value)
        {
            byte[] itemData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, itemData);
        }
    
        /// <summary>
        /// Lists of applications are written with a 4-byte count so they can be read back in order.
        /// </summary>
        public static void WriteListGuildApplication(ref byte[] data, ref int offset, List<GuildApplication> values)
        {
            //Write List of items.
            //Data will be written as follows:
            //List Size (4 byte) + Individual Item One + Individual Item Two etc..
    
            //Write the total element count of the list
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
    
            //Write actual entries of the list
            foreach (GuildApplication entry in values)
            {
                WriteGuildApplication(ref data, ref offset, entry);
            }
        }
    
        /// <summary>
        /// Decodes one GuildApplication from its length-prefixed bytes.
        /// </summary>
        public static GuildApplication ReadGuildApplication(byte[] data, ref int offset)
        {
            //Integers
            int byteSize = BitConverter.ToInt32(data, offset);
            offset += 4;
    
            if (byteSize < 0 || byteSize > data.Length - offset)
                throw new ArgumentOutOfRangeException("data");
            //GuildApplication object - Create new item and deflate from data.
            GuildApplication variable = new GuildApplication();
            byte[] itemTemp = new byte[byteSize];
            Array.Copy(data, offset, itemTemp, 0, byteSize);
            offset += byteSize;
            variable.DeserializeMessage(itemTemp);
            
            return variable;
        }
    
        /// <summary>
        /// The order of applications in the returned list matches the order they were written.
        /// </summary>
        public static List<GuildApplication> ReadListGuildApplication(byte[] data, ref int offset)
        {
            List<GuildApplication> values = new List<GuildApplication>();
    
            //Read total contents of the list and perform deflation for all entries.
            int length = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < length; i++)
            {
                //Read actual item and return to the list.
                GuildApplication entry = ReadGuildApplication(data, ref offset);
                values.Add(entry);
            }
            return values;
        }
        /// <summary>
        /// Writes the request for a guild's applications as a length-prefixed record.
        /// </summary>
        public static void WriteRequestGetApplicationsForGuild(ref byte[] data, ref int offset, RequestGetApplicationsForGuild value)
        {
            byte[] itemData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, itemData);
        }
    
        /// <summary>
        /// Count first, then each request. The offset ends after the last record.
        /// </summary>
        public static void WriteListRequestGetApplicationsForGuild(ref byte[] data, ref int offset, List<RequestGetApplicationsForGuild> values)
        {
            //Write List of items.
            //Data will be written as follows:
            //List Size (4 byte) + Individual Item One + Individual Item Two etc..
    
            //Write the total element count of the list
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
    
            //Write actual entries of the list
            foreach (RequestGetApplicationsForGuild entry in values)
            {
                WriteRequestGetApplicationsForGuild(ref data, ref offset, entry);
            }
        }
    
        /// <summary>
        /// Reads one RequestGetApplicationsForGuild. The range check prevents reading past the end
        /// of data.
        /// </summary>
        public static RequestGetApplicationsForGuild ReadRequestGetApplicationsForGuild(byte[] data, ref int offset)
        {
            //Integers
            int byteSize = BitConverter.ToInt32(data, offset);
            offset += 4;
    
            if (byteSize < 0 || byteSize > data.Length - offset)
                throw new ArgumentOutOfRangeException("data");
            //RequestGetApplicationsForGuild object - Create new item and deflate from data.
            RequestGetApplicationsForGuild variable = new RequestGetApplicationsForGuild();
            byte[] itemTemp = new byte[byteSize];
            Array.Copy(data, offset, itemTemp, 0, byteSize);
            offset += byteSize;
            variable.DeserializeMessage(itemTemp);
            
            return variable;
        }
    
        /// <summary>
        /// Reads the count, then the records in order.
        /// </summary>
        public static List<RequestGetApplicationsForGuild> ReadListRequestGetApplicationsForGuild(byte[] data, ref int offset)
        {
            List<RequestGetApplicationsForGuild> values = new List<RequestGetApplicationsForGuild>();
    
            //Read total contents of the list and perform deflation for all entries.
            int length = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < length; i++)
            {
                //Read actual item and return to the list.
                RequestGetApplicationsForGuild entry = ReadRequestGetApplicationsForGuild(data, ref offset);
                values.Add(entry);
            }
            return values;
        }
        /// <summary>
        /// The response is written as one record. Whatever list it carries is inside its own
        /// serialized payload.
        /// </summary>
        public static void WriteResponseGetApplicationsForGuild(ref byte[] data, ref int offset, ResponseGetApplicationsForGuild value)
        {
            byte[] itemData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, itemData);
        }
    
        /// <summary>
        /// The list form prefixes the number of responses, not their total byte size.
        /// </summary>
        public static void WriteListResponseGetApplicationsForGuild(ref byte[] data, ref int offset, List<ResponseGetApplicationsForGuild> values)
        {
            //Write List of items.
            //Data will be written as follows:
            //List Size (4 byte) + Individual Item One + Individual Item Two etc..
    
            //Write the total element count of the list
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
    
            //Write actual entries of the list
            foreach (ResponseGetApplicationsForGuild entry in values)
            {
                WriteResponseGetApplicationsForGuild(ref data, ref offset, entry);
            }
        }
    
        /// <summary>
        /// Reads the response's length, checks it against the remaining bytes, and deserializes the
        /// slice.
        /// </summary>
        public static ResponseGetApplicationsForGuild ReadResponseGetApplicationsForGuild(byte[] data, ref int offset)
        {
            //Integers
            int byteSize = BitConverter.ToInt32(data, offset);
            offset += 4;
    
            if (byteSize < 0 || byteSize > data.Length - offset)
                throw new ArgumentOutOfRangeException("data");
            //ResponseGetApplicationsForGuild object - Create new item and deflate from data.
            ResponseGetApplicationsForGuild variable = new ResponseGetApplicationsForGuild();
            byte[] itemTemp = new byte[byteSize];
            Array.Copy(data, offset, itemTemp, 0, byteSize);
            offset += byteSize;
            variable.DeserializeMessage(itemTemp);
            
            return variable;
        }
    
        /// <summary>
        /// Each response is read at the current offset, which moves forward record by record.
        /// </summary>
        public static List<ResponseGetApplicationsForGuild> ReadListResponseGetApplicationsForGuild(byte[] data, ref int offset)
        {
            List<ResponseGetApplicationsForGuild> values = new List<ResponseGetApplicationsForGuild>();
    
            //Read total contents of the list and perform deflation for all entries.
            int length = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < length; i++)
            {
                //Read actual item and return to the list.
                ResponseGetApplicationsForGuild entry = ReadResponseGetApplicationsForGuild(data, ref offset);
                values.Add(entry);
            }
            return values;
        }
        /// <summary>
        /// An invite is written with its serialized length in front so that readers can skip or
        /// bound it.
        /// </summary>
        public static void WriteGuildInvite(ref byte[] data, ref int offset, GuildInvite value)
        {
            byte[] itemData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, itemData);
        }
    
        /// <summary>
        /// Invites are written as a count followed by the length-prefixed invite records.
        /// </summary>
        public static void WriteListGuildInvite(ref byte[] data, ref int offset, List<GuildInvite> values)
        {
            //Write List of items.
            //Data will be written as follows:
            //List Size (4 byte) + Individual Item One + Individual Item Two etc..
    
            //Write the total element count of the list
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
    
            //Write actual entries of the list
            foreach (GuildInvite entry in values)
            {
                WriteGuildInvite(ref data, ref offset, entry);
            }
        }
    
        /// <summary>
        /// Reads a single GuildInvite. A length of 0 is allowed and deserializes from an empty
        /// array.
        /// </summary>
        public static GuildInvite ReadGuildInvite(byte[] data, ref int offset)
        {
            //Integers
            int byteSize = BitConverter.ToInt32(data, offset);
            offset += 4;
    
            if (byteSize < 0 || byteSize > data.Length - offset)
                throw new ArgumentOutOfRangeException("data");
            //GuildInvite object - Create new item and deflate from data.
            GuildInvite variable = new GuildInvite();
            byte[] itemTemp = new byte[byteSize];
            Array.Copy(data, offset, itemTemp, 0, byteSize);
            offset += byteSize;
            variable.DeserializeMessage(itemTemp);
            
            return variable;
        }
    
        /// <summary>
        /// Returns the invites in their written order.
        /// </summary>
        public static List<GuildInvite> ReadListGuildInvite(byte[] data, ref int offset)
        {
            List<GuildInvite> values = new List<GuildInvite>();
    
            //Read total contents of the list and perform deflation for all entries.
            int length = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < length; i++)
            {
                //Read actual item and return to the list.
                GuildInvite entry = ReadGuildInvite(data, ref offset);
                values.Add(entry);
            }
            return values;
        }
        /// <summary>
        /// Writes the request for a guild's invites as one length-prefixed record.
        /// </summary>
        public static void WriteRequestGetGuildInvitesForGuild(ref byte[] data, ref int offset, RequestGetGuildInvitesForGuild value)
        {
            byte[] itemData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, itemData);
        }
    
        /// <summary>
        /// Same list layout: 4-byte count, then the records.
        /// </summary>
        public static void WriteListRequestGetGuildInvitesForGuild(ref byte[] data, ref int offset, List<RequestGetGuildInvitesForGuild> values)
        {
            //Write List of items.
            //Data will be written as follows:
            //List Size (4 byte) + Individual Item One + Individual Item Two etc..
    
            //Write the total element count of the list
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
    
            //Write actual entries of the list
            foreach (RequestGetGuildInvitesForGuild entry in values)
            {
                WriteRequestGetGuildInvitesForGuild(ref data, ref offset, entry);
            }
        }
    
        /// <summary>
        /// Reads one request record and moves the offset past it.
        /// </summary>
        public static RequestGetGuildInvitesForGuild ReadRequestGetGuildInvitesForGuild(byte[] data, ref int offset)
        {
            //Integers
            int byteSize = BitConverter.ToInt32(data, offset);
            offset += 4;
    
            if (byteSize < 0 || byteSize > data.Length - offset)
                throw new ArgumentOutOfRangeException("data");
            //RequestGetGuildInvitesForGuild object - Create new item and deflate from data.
            RequestGetGuildInvitesForGuild variable = new RequestGetGuildInvitesForGuild();
            byte[] itemTemp = new byte[byteSize];
            Array.Copy(data, offset, itemTemp, 0, byteSize);
            offset += byteSize;
            variable.DeserializeMessage(itemTemp);
            
            return variable;
        }
    
        /// <summary>
        /// Reads the count, then that many request records.
        /// </summary>
        public static List<RequestGetGuildInvitesForGuild> ReadListRequestGetGuildInvitesForGuild(byte[] data, ref int offset)
        {
            List<RequestGetGuildInvitesForGuild> values = new List<RequestGetGuildInvitesForGuild>();
    
            //Read total contents of the list and perform deflation for all entries.
            int length = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < length; i++)
            {
                //Read actual item and return to the list.
                RequestGetGuildInvitesForGuild entry = ReadRequestGetGuildInvitesForGuild(data, ref offset);
                values.Add(entry);
            }
            return values;
        }
        /// <summary>
        /// Writes the response as a length-prefixed record.
        /// </summary>
        public static void WriteResponseGetGuildInvitesForGuild(ref byte[] data, ref int offset, ResponseGetGuildInvitesForGuild value)
        {
            byte[] itemData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, itemData);
        }
    
        /// <summary>
        /// Writes the count and then each response. An empty list costs exactly 4 bytes.
        /// </summary>
        public static void WriteListResponseGetGuildInvitesForGuild(ref byte[] data, ref int offset, List<ResponseGetGuildInvitesForGuild> values)
        {
            //Write List of items.
            //Data will be written as follows:
            //List Size (4 byte) + Individual Item One + Individual Item Two etc..
    
            //Write the total element count of the list
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
    
            //Write actual entries of the list
            foreach (ResponseGetGuildInvitesForGuild entry in values)
            {
                WriteResponseGetGuildInvitesForGuild(ref data, ref offset, entry);
            }
        }
    
        /// <summary>
        /// Mirror of WriteResponseGetGuildInvitesForGuild.
        /// </summary>
        public static ResponseGetGuildInvitesForGuild ReadResponseGetGuildInvitesForGuild(byte[] data, ref int offset)
        {
            //Integers
            int byteSize = BitConverter.ToInt32(data, offset);
            offset += 4;
    
            if (byteSize < 0 || byteSize > data.Length - offset)
                throw new ArgumentOutOfRangeException("data");
            //ResponseGetGuildInvitesForGuild object - Create new item and deflate from data.
            ResponseGetGuildInvitesForGuild variable = new ResponseGetGuildInvitesForGuild();
            byte[] itemTemp = new byte[byteSize];
            Array.Copy(data, offset, itemTemp, 0, byteSize);
            offset += byteSize;
            variable.DeserializeMessage(itemTemp);
            
            return variable;
        }
    
        /// <summary>
        /// Reads the count, then the responses in order.
        /// </summary>
        public static List<ResponseGetGuildInvitesForGuild> ReadListResponseGetGuildInvitesForGuild(byte[] data, ref int offset)
        {
            List<ResponseGetGuildInvitesForGuild> values = new List<ResponseGetGuildInvitesForGuild>();
    
            //Read total contents of the list and perform deflation for all entries.
            int length = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < length; i++)
            {
                //Read actual item and return to the list.
                ResponseGetGuildInvitesForGuild entry = ReadResponseGetGuildInvitesForGuild(data, ref offset);
                values.Add(entry);
            }
            return values;
        }
        /// <summary>
        /// Writes the request to accept an application as one length-prefixed record.
        /// </summary>
        public static void WriteRequestAcceptGuildApplication(ref byte[] data, ref int offset, RequestAcceptGuildApplication value)
        {
            byte[] itemData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, itemData);
        }
    
        /// <summary>
        /// The count comes first, then the accept requests one after another.
        /// </summary>
        public static void WriteListRequestAcceptGuildApplication(ref byte[] data, ref int offset, List<RequestAcceptGuildApplication> values)
        {
            //Write List of items.
            //Data will be written as follows:
            //List Size (4 byte) + Individual Item One + Individual Item Two etc..
    
            //Write the total element count of the list
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
    
            //Write actual entries of the list
            foreach (RequestAcceptGuildApplication entry in values)
            {
                WriteRequestAcceptGuildApplication(ref data, ref offset, entry);
            }
        }
    
        /// <summary>
        /// Validates the length before copying, as every reader here does.
        /// </summary>
        public static RequestAcceptGuildApplication ReadRequestAcceptGuildApplication(byte[] data, ref int offset)
        {
            //Integers
            int byteSize = BitConverter.ToInt32(data, offset);
            offset += 4;
    
            if (byteSize < 0 || byteSize > data.Length - offset)
                throw new ArgumentOutOfRangeException("data");
            //RequestAcceptGuildApplication object - Create new item and deflate from data.
            RequestAcceptGuildApplication variable = new RequestAcceptGuildApplication();
            byte[] itemTemp = new byte[byteSize];
            Array.Copy(data, offset, itemTemp, 0, byteSize);
            offset += byteSize;
            variable.DeserializeMessage(itemTemp);
            
            return variable;
        }
    
        /// <summary>
        /// Reads the count, then each accept request.
        /// </summary>
        public static List<RequestAcceptGuildApplication> ReadListRequestAcceptGuildApplication(byte[] data, ref int offset)
        {
            List<RequestAcceptGuildApplication> values = new List<RequestAcceptGuildApplication>();
    
            //Read total contents of the list and perform deflation for all entries.
            int length = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < length; i++)
            {
                //Read actual item and return to the list.
                RequestAcceptGuildApplication entry = ReadRequestAcceptGuildApplication(data, ref offset);
                values.Add(entry);
            }
            return values;
        }
        /// <summary>
        /// The response is written with its length in front.
        /// </summary>
        public static void WriteResponseAcceptGuildApplication(ref byte[] data, ref int offset, ResponseAcceptGuildApplication value)
        {
            byte[] itemData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, itemData);
        }
    
        /// <summary>
        /// List form: the count, then the records.
        /// </summary>
        public static void WriteListResponseAcceptGuildApplication(ref byte[] data, ref int offset, List<ResponseAcceptGuildApplication> values)
        {
            //Write List of items.
            //Data will be written as follows:
            //List Size (4 byte) + Individual Item One + Individual Item Two etc..
    
            //Write the total element count of the list
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
    
            //Write actual entries of the list
            foreach (ResponseAcceptGuildApplication entry in values)
            {
                WriteResponseAcceptGuildApplication(ref data, ref offset, entry);
            }
        }
    
        /// <summary>
        /// Reads one ResponseAcceptGuildApplication from its length-prefixed bytes.
        /// </summary>
        public static ResponseAcceptGuildApplication ReadResponseAcceptGuildApplication(byte[] data, ref int offset)
        {
            //Integers
            int byteSize = BitConverter.ToInt32(data, offset);
            offset += 4;
    
            if (byteSize < 0 || byteSize > data.Length - offset)
                throw new ArgumentOutOfRangeException("data");
            //ResponseAcceptGuildApplication object - Create new item and deflate from data.
            ResponseAcceptGuildApplication variable = new ResponseAcceptGuildApplication();
            byte[] itemTemp = new byte[byteSize];
            Array.Copy(data, offset, itemTemp, 0, byteSize);
            offset += byteSize;
            variable.DeserializeMessage(itemTemp);
            
            return variable;
        }
    
        /// <summary>
        /// Reads the count and then that many response records.
        /// </summary>
        public static List<ResponseAcceptGuildApplication> ReadListResponseAcceptGuildApplication(byte[] data, ref int offset)
        {
            List<ResponseAcceptGuildApplication> values = new List<ResponseAcceptGuildApplication>();
    
            //Read total contents of the list and perform deflation for all entries.
            int length = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < length; i++)
            {
                //Read actual item and return to the list.
                ResponseAcceptGuildApplication entry = ReadResponseAcceptGuildApplication(data, ref offset);
                values.Add(entry);
            }
            return values;
        }
        /// <summary>
        /// Writes the invite request as a length-prefixed record.
        /// </summary>
        public static void WriteRequestSendGuildInvite(ref byte[] data, ref int offset, RequestSendGuildInvite value)
        {
            byte[] itemData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, itemData);
        }
    
        /// <summary>
        /// Count first, then each invite request in list order.
        /// </summary>
        public static void WriteListRequestSendGuildInvite(ref byte[] data, ref int offset, List<RequestSendGuildInvite> values)
        {
            //Write List of items.
            //Data will be written as follows:
            //List Size (4 byte) + Individual Item One + Individual Item Two etc..
    
            //Write the total element count of the list
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
    
            //Write actual entries of the list
            foreach (RequestSendGuildInvite entry in values)
            {
                WriteRequestSendGuildInvite(ref data, ref offset, entry);
            }
        }
    
        /// <summary>
        /// Reads one invite request, checking that its length fits the remaining data.
        /// </summary>
        public static RequestSendGuildInvite ReadRequestSendGuildInvite(byte[] data, ref int offset)
        {
            //Integers
            int byteSize = BitConverter.ToInt32(data, offset);
            offset += 4;
    
            if (byteSize < 0 || byteSize > data.Length - offset)
                throw new ArgumentOutOfRangeException("data");
            //RequestSendGuildInvite object - Create new item and deflate from data.
            RequestSendGuildInvite variable = new RequestSendGuildInvite();
            byte[] itemTemp = new byte[byteSize];
            Array.Copy(data, offset, itemTemp, 0, byteSize);
            offset += byteSize;
            variable.DeserializeMessage(itemTemp);
            
            return variable;
        }
    
        /// <summary>
        /// Reads the count, then the requests.
        /// </summary>
        public static List<RequestSendGuildInvite> ReadListRequestSendGuildInvite(byte[] data, ref int offset)
        {
            List<RequestSendGuildInvite> values = new List<RequestSendGuildInvite>();
    
            //Read total contents of the list and perform deflation for all entries.
            int length = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < length; i++)
            {
                //Read actual item and return to the list.
                RequestSendGuildInvite entry = ReadRequestSendGuildInvite(data, ref offset);
                values.Add(entry);
            }
            return values;
        }
        /// <summary>
        /// The response is stored as its serialized bytes with a length prefix.
        /// </summary>
        public static void WriteResponseSendGuildInvite(ref byte[] data, ref int offset, ResponseSendGuildInvite value)
        {
            byte[] itemData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, itemData);
        }
    
        /// <summary>
        /// A 4-byte count followed by the response records.
        /// </summary>
        public static void WriteListResponseSendGuildInvite(ref byte[] data, ref int offset, List<ResponseSendGuildInvite> values)
        {
            //Write List of items.
            //Data will be written as follows:
            //List Size (4 byte) + Individual Item One + Individual Item Two etc..
    
            //Write the total element count of the list
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
    
            //Write actual entries of the list
            foreach (ResponseSendGuildInvite entry in values)
            {
                WriteResponseSendGuildInvite(ref data, ref offset, entry);
            }
        }
    
        /// <summary>
        /// Mirror of WriteResponseSendGuildInvite.
        /// </summary>
        public static ResponseSendGuildInvite ReadResponseSendGuildInvite(byte[] data, ref int offset)
        {
            //Integers
            int byteSize = BitConverter.ToInt32(data, offset);
            offset += 4;
    
            if (byteSize < 0 || byteSize > data.Length - offset)
                throw new ArgumentOutOfRangeException("data");
            //ResponseSendGuildInvite object - Create new item and deflate from data.
            ResponseSendGuildInvite variable = new ResponseSendGuildInvite();
            byte[] itemTemp = new byte[byteSize];
            Array.Copy(data, offset, itemTemp, 0, byteSize);
            offset += byteSize;
            variable.DeserializeMessage(itemTemp);
            
            return variable;
        }
    
        /// <summary>
        /// Reads the count, then each response in written order.
        /// </summary>
        public static List<ResponseSendGuildInvite> ReadListResponseSendGuildInvite(byte[] data, ref int offset)
        {
            List<ResponseSendGuildInvite> values = new List<ResponseSendGuildInvite>();
    
            //Read total contents of the list and perform deflation for all entries.
            int length = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < length; i++)
            {
                //Read actual item and return to the list.
                ResponseSendGuildInvite entry = ReadResponseSendGuildInvite(data, ref offset);
                values.Add(entry);
            }
            return values;
        }
        /// <summary>
        /// Writes the request to accept an invite as one length-prefixed record.
        /// </summary>
        public static void WriteRequestAcceptGuildInvite(ref byte[] data, ref int offset, RequestAcceptGuildInvite value)
        {
            byte[] itemData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, itemData);
        }
    
        /// <summary>
        /// Count first, then each request, so a reader can size the loop up front.
        /// </summary>
        public static void WriteListRequestAcceptGuildInvite(ref byte[] data, ref int offset, List<RequestAcceptGuildInvite> values)
        {
            //Write List of items.
            //Data will be written as follows:
            //List Size (4 byte) + Individual Item One + Individual Item Two etc..
    
            //Write the total element count of the list
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
    
            //Write actual entries of the list
            foreach (RequestAcceptGuildInvite entry in values)
            {
                WriteRequestAcceptGuildInvite(ref data, ref offset, entry);
            }
        }
    
        /// <summary>
        /// Reads one accept-invite request and leaves the offset after it.
        /// </summary>
        public static RequestAcceptGuildInvite ReadRequestAcceptGuildInvite(byte[] data, ref int offset)
        {
            //Integers
            int byteSize = BitConverter.ToInt32(data, offset);
            offset += 4;
    
            if (byteSize < 0 || byteSize > data.Length - offset)
                throw new ArgumentOutOfRangeException("data");
            //RequestAcceptGuildInvite object - Create new item and deflate from data.
            RequestAcceptGuildInvite variable = new RequestAcceptGuildInvite();
            byte[] itemTemp = new byte[byteSize];
            Array.Copy(data, offset, itemTemp, 0, byteSize);
            offset += byteSize;
            variable.DeserializeMessage(itemTemp);
            
            return variable;
        }
    
        /// <summary>
        /// Reads the count, then that many requests.
        /// </summary>
        public static List<RequestAcceptGuildInvite> ReadListRequestAcceptGuildInvite(byte[] data, ref int offset)
        {
            List<RequestAcceptGuildInvite> values = new List<RequestAcceptGuildInvite>();
    
            //Read total contents of the list and perform deflation for all entries.
            int length = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < length; i++)
            {
                //Read actual item and return to the list.
                RequestAcceptGuildInvite entry = ReadRequestAcceptGuildInvite(data, ref offset);
                values.Add(entry);
            }
            return values;
        }
        /// <summary>
        /// Writes the accept-invite response with a length prefix.
        /// </summary>
        public static void WriteResponseAcceptGuildInvite(ref byte[] data, ref int offset, ResponseAcceptGuildInvite value)
        {
            byte[] itemData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, itemData);
        }
    
        /// <summary>
        /// List form: a 4-byte count, then the records back to back.
        /// </summary>
        public static void WriteListResponseAcceptGuildInvite(ref byte[] data, ref int offset, List<ResponseAcceptGuildInvite> values)
        {
            //Write List of items.
            //Data will be written as follows:
            //List Size (4 byte) + Individual Item One + Individual Item Two etc..
    
            //Write the total element count of the list
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
    
            //Write actual entries of the list
            foreach (ResponseAcceptGuildInvite entry in values)
            {
                WriteResponseAcceptGuildInvite(ref data, ref offset, entry);
            }
        }
    }
}
