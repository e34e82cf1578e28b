/*
 * Builds and parses a request message that carries one account SUID after the shared BotNetMessage
 * header. SerializeMessage and DeserializeMessage use the same field order: packet type, session
 * token, security token, request ID, two unused 32-bit words, then AccountSUID. A change to one of
 * the two methods must be mirrored in the other.
 */
using System;

namespace NetworkProtocols
{
	public class RequestCreateFriendRequestByAccountSUID : BotNetMessage
	{
		/// <summary>
		/// SerializeMessage writes this value first. DeserializeMessage overwrites PacketType with
		/// whatever it reads and never compares it with this constant.
		/// </summary>
		public const uint cPacketType = 296893264u;

		public RequestCreateFriendRequestByAccountSUID ()
		{
			InitRefTypes ();
			PacketType = cPacketType;
		}

		public RequestCreateFriendRequestByAccountSUID ( UInt64 sessionToken )
		{
			InitRefTypes ();
			SessionToken = sessionToken;
			PacketType = cPacketType;
		}

		public UInt64 AccountSUID
		{
			set;
			get;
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
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, AccountSUID );

			// _index ends as the count of bytes written, so the resize drops whatever is left of
			// the buffer from GetNewArray.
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
			AccountSUID = ArrayManager.ReadUInt64 ( data, ref _index );
		}

		void InitRefTypes ()
		{
			AccountSUID = 0;
			base.RequestID = UInt32.MaxValue;
		}
	}
}
