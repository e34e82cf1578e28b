/*
 * Serializes and parses a get-friends request that has no payload. The message holds only the
 * header fields (packet type, session token, security token and request ID), followed by two zero
 * words. Whatever those two reserved words contain on the wire is discarded when the message is
 * read.
 */
using System;

namespace NetworkProtocols
{
	public class RequestGetFriends : BotNetMessage
	{
		public const uint cPacketType = 4210285541u;

		public RequestGetFriends ()
		{
			InitRefTypes ();
			PacketType = cPacketType;
		}

		public RequestGetFriends ( UInt64 sessionToken )
		{
			InitRefTypes ();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = ArrayManager.GetNewArray ();

			int _index = 0;
			ArrayManager.WriteUInt32 ( ref _arr, ref _index, PacketType );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, SessionToken );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, SecurityToken );
			ArrayManager.WriteUInt32 ( ref _arr, ref _index, RequestID );
			ArrayManager.WriteUInt32 ( ref _arr, ref _index, 0 );
			ArrayManager.WriteUInt32 ( ref _arr, ref _index, 0 );

			// Cuts the array down to _index, the number of bytes the writes advanced through.
			Array.Resize ( ref _arr, _index );

			return _arr;
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = 0;
			PacketType = ArrayManager.ReadUInt32 ( data, ref _index );
			SessionToken = ArrayManager.ReadUInt64 ( data, ref _index );
			SecurityToken = ArrayManager.ReadUInt64 ( data, ref _index );
			RequestID = ArrayManager.ReadUInt32 ( data, ref _index );

			ArrayManager.ReadUInt32 ( data, ref _index );
			ArrayManager.ReadUInt32 ( data, ref _index );
		}

		void InitRefTypes ()
		{
			base.RequestID = UInt32.MaxValue;
		}
	}
}
