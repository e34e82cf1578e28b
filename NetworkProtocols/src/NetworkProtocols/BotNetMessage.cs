using System;

namespace NetworkProtocols
{
	/// <summary>
	/// Base of every Request, Response and Push. Each message starts with the same 32-byte header:
	/// UInt32 PacketType, UInt64 SessionToken, UInt64 SecurityToken, UInt32 RequestID and two
	/// reserved UInt32 words that are always 0. The message's own fields follow.
	/// </summary>
	public abstract class BotNetMessage
	{
		/// <summary>
		/// RequestID stays UInt32.MaxValue until a caller sets one.
		/// </summary>
		protected BotNetMessage ()
		{
			RequestID = UInt32.MaxValue;
		}

		public UInt32 PacketType { set; get; }

		public UInt64 SessionToken { set; get; }

		public UInt64 SecurityToken { set; get; }

		public UInt32 RequestID { set; get; }

		public abstract byte[] SerializeMessage ();

		public abstract void DeserializeMessage ( byte[] data );

		/// <summary>
		/// Starts a new buffer with the header written; index points just past it.
		/// </summary>
		protected byte[] WriteHeader ( out int index )
		{
			byte[] _arr = ArrayManager.GetNewArray ();
			index = 0;
			ArrayManager.WriteUInt32 ( ref _arr, ref index, PacketType );
			ArrayManager.WriteUInt64 ( ref _arr, ref index, SessionToken );
			ArrayManager.WriteUInt64 ( ref _arr, ref index, SecurityToken );
			ArrayManager.WriteUInt32 ( ref _arr, ref index, RequestID );
			ArrayManager.WriteUInt32 ( ref _arr, ref index, 0 );
			ArrayManager.WriteUInt32 ( ref _arr, ref index, 0 );
			return _arr;
		}

		/// <summary>
		/// Reads the header back, skipping the two reserved words, and returns the index of the
		/// first field.
		/// </summary>
		protected int ReadHeader ( byte[] data )
		{
			int _index = 0;
			PacketType = ArrayManager.ReadUInt32 ( data, ref _index );
			SessionToken = ArrayManager.ReadUInt64 ( data, ref _index );
			SecurityToken = ArrayManager.ReadUInt64 ( data, ref _index );
			RequestID = ArrayManager.ReadUInt32 ( data, ref _index );
			ArrayManager.ReadUInt32 ( data, ref _index );
			ArrayManager.ReadUInt32 ( data, ref _index );
			return _index;
		}

		/// <summary>
		/// Trims the buffer to the bytes written.
		/// </summary>
		protected static byte[] TrimArray ( byte[] arr, int length )
		{
			Array.Resize ( ref arr, length );
			return arr;
		}
	}
}

// ArrayManager.GuildUpdates.cs names this namespace in a using; nothing is declared in it.
namespace NetworkProtocols.Common
{
}
