using System;

namespace NetworkProtocols
{
	/// <summary>
	/// Server push: the own guild's details changed. GuildDetail may be null.
	/// </summary>
	public class PushGuildDetailUpdate : BotNetMessage
	{
		public const uint cPacketType = 757093992u;

		public PushGuildDetailUpdate ()
		{
			PacketType = cPacketType;
		}

		public GuildDetail GuildDetail { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteBool ( ref _arr, ref _index, GuildDetail != null );
			if ( GuildDetail != null )
			{
				ArrayManager.WriteGuildDetail ( ref _arr, ref _index, GuildDetail );
			}
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			// A false flag means the server sent no GuildDetail.
			GuildDetail = ArrayManager.ReadBool ( data, ref _index ) ? ArrayManager.ReadGuildDetail ( data, ref _index ) : null;
		}
	}

	/// <summary>
	/// Server push: the own guild was disbanded.
	/// </summary>
	public class PushGuildDisbanded : BotNetMessage
	{
		public const uint cPacketType = 1176581642u;

		public PushGuildDisbanded ()
		{
			PacketType = cPacketType;
		}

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

	/// <summary>
	/// Server push: the player joined a guild.
	/// </summary>
	public class PushJoinedGuild : BotNetMessage
	{
		public const uint cPacketType = 3801839227u;

		public PushJoinedGuild ()
		{
			PacketType = cPacketType;
		}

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

	/// <summary>
	/// Server push: the player left the guild.
	/// </summary>
	public class PushLeftGuild : BotNetMessage
	{
		public const uint cPacketType = 1332635371u;

		public PushLeftGuild ()
		{
			PacketType = cPacketType;
		}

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
