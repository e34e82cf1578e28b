/*
 * Encodes and decodes a delete-friend request whose only payload is an account SUID, using the
 * same header layout as the other BotNetMessage requests. Both constructors reset fields through
 * InitRefTypes before they set the packet type, and the session overload also stores the token.
 */
using System;

namespace NetworkProtocols
{
	public class RequestDeleteFriend : BotNetMessage
	{
		public const uint cPacketType = 4123902956u;

		public RequestDeleteFriend ()
		{
			InitRefTypes ();
			PacketType = cPacketType;
		}

		public RequestDeleteFriend ( UInt64 sessionToken )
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

			// The two words written as zero are read and thrown away only to move _index past them
			// to AccountSUID.
			ArrayManager.ReadUInt32 ( data, ref _index );
			ArrayManager.ReadUInt32 ( data, ref _index );
			AccountSUID = ArrayManager.ReadUInt64 ( data, ref _index );
		}

		void InitRefTypes ()
		{
			// RequestID starts at UInt32.MaxValue until the caller assigns its own value.
			AccountSUID = 0;
			base.RequestID = UInt32.MaxValue;
		}
	}
}
