/*
 * Carries the result of denying a friend request: the header fields, then the account SUID and an
 * eDenyFriendRequestStatus. SerializeMessage writes these fields and DeserializeMessage reads them
 * in one fixed order, with Status last, so the two methods must change together. A new instance
 * reports DenyFriendRequestStatus_Failure until Status is set or read from data.
 */
using System;

namespace NetworkProtocols
{
	public class ResponseDenyFriendRequest : BotNetMessage
	{
		public const uint cPacketType = 375865500u;

		public ResponseDenyFriendRequest ()
		{
			InitRefTypes ();
			PacketType = cPacketType;
		}

		public ResponseDenyFriendRequest ( UInt64 sessionToken )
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

		public eDenyFriendRequestStatus Status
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
			// Status follows AccountSUID and is written by the enum-specific ArrayManager writer,
			// which decides how it is encoded.
			ArrayManager.WriteeDenyFriendRequestStatus ( ref _arr, ref _index, Status );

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
			Status = ArrayManager.ReadeDenyFriendRequestStatus ( data, ref _index );
		}

		void InitRefTypes ()
		{
			AccountSUID = 0;
			// Failure is the default, so a response whose status is never set is serialized as a
			// failure.
			Status = eDenyFriendRequestStatus.DenyFriendRequestStatus_Failure;
			base.RequestID = UInt32.MaxValue;
		}
	}
}
