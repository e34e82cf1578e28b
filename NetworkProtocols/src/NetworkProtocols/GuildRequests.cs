using System;

namespace NetworkProtocols
{
	/// <summary>
	/// Asks to raise a member one rank.
	/// </summary>
	public class RequestPromoteGuildMember : BotNetMessage
	{
		public const uint cPacketType = 3912061015u;

		public RequestPromoteGuildMember ()
		{
			PacketType = cPacketType;
		}

		public UInt64 TargetAccountSUID { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, TargetAccountSUID );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			TargetAccountSUID = ArrayManager.ReadUInt64 ( data, ref _index );
		}
	}

	/// <summary>
	/// Asks to lower a member one rank.
	/// </summary>
	public class RequestDemoteGuildMember : BotNetMessage
	{
		public const uint cPacketType = 103220203u;

		public RequestDemoteGuildMember ()
		{
			PacketType = cPacketType;
		}

		public UInt64 TargetAccountSUID { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, TargetAccountSUID );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			TargetAccountSUID = ArrayManager.ReadUInt64 ( data, ref _index );
		}
	}

	/// <summary>
	/// Asks to join, or apply to, the guild of that name.
	/// </summary>
	public class RequestApplyToGuild : BotNetMessage
	{
		public const uint cPacketType = 645628450u;

		public RequestApplyToGuild ()
		{
			PacketType = cPacketType;
			GuildName = string.Empty;
			Message = string.Empty;
		}

		public string GuildName { set; get; }

		public string Message { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteString ( ref _arr, ref _index, GuildName );
			ArrayManager.WriteString ( ref _arr, ref _index, Message );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			GuildName = ArrayManager.ReadString ( data, ref _index );
			Message = ArrayManager.ReadString ( data, ref _index );
		}
	}

	/// <summary>
	/// Asks for the applications made to the own guild.
	/// </summary>
	public class RequestGetApplicationsForGuild : BotNetMessage
	{
		public const uint cPacketType = 1420603699u;

		public RequestGetApplicationsForGuild ()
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
	/// Asks for the invitations the own guild has sent.
	/// </summary>
	public class RequestGetGuildInvitesForGuild : BotNetMessage
	{
		public const uint cPacketType = 4017648763u;

		public RequestGetGuildInvitesForGuild ()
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
	/// Asks to accept an application to the own guild.
	/// </summary>
	public class RequestAcceptGuildApplication : BotNetMessage
	{
		public const uint cPacketType = 1975334445u;

		public RequestAcceptGuildApplication ()
		{
			PacketType = cPacketType;
		}

		public UInt64 ApplicationID { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, ApplicationID );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			ApplicationID = ArrayManager.ReadUInt64 ( data, ref _index );
		}
	}

	/// <summary>
	/// Asks to invite a player into the own guild.
	/// </summary>
	public class RequestSendGuildInvite : BotNetMessage
	{
		public const uint cPacketType = 2259060382u;

		public RequestSendGuildInvite ()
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
	/// Asks to accept an invitation into a guild.
	/// </summary>
	public class RequestAcceptGuildInvite : BotNetMessage
	{
		public const uint cPacketType = 1106424264u;

		public RequestAcceptGuildInvite ()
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
	/// Asks for the guild leaderboard.
	/// </summary>
	public class RequestGuildLeaderboardInfo : BotNetMessage
	{
		public const uint cPacketType = 2541407304u;

		public RequestGuildLeaderboardInfo ()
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
	/// Asks for the invitations the player has received.
	/// </summary>
	public class RequestGetIncomingGuildInvites : BotNetMessage
	{
		public const uint cPacketType = 1966907693u;

		public RequestGetIncomingGuildInvites ()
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
	/// Asks for the applications the player has made.
	/// </summary>
	public class RequestGetOutgoingGuildApplications : BotNetMessage
	{
		public const uint cPacketType = 1829584232u;

		public RequestGetOutgoingGuildApplications ()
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
	/// Asks the server to check whether the guild leader has been away too long.
	/// </summary>
	public class RequestCheckForAbsenteeLeader : BotNetMessage
	{
		public const uint cPacketType = 1634391455u;

		public RequestCheckForAbsenteeLeader ()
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
	/// Asks to change how the own guild takes new members.
	/// </summary>
	public class RequestChangeGuildOpenStatus : BotNetMessage
	{
		public const uint cPacketType = 2410703135u;

		public RequestChangeGuildOpenStatus ()
		{
			PacketType = cPacketType;
		}

		public eGuildOpenStatus NewOpenStatus { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteeGuildOpenStatus ( ref _arr, ref _index, NewOpenStatus );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			NewOpenStatus = ArrayManager.ReadeGuildOpenStatus ( data, ref _index );
		}
	}

	/// <summary>
	/// Asks for the own guild: details and roster.
	/// </summary>
	public class RequestGetMyGuild : BotNetMessage
	{
		public const uint cPacketType = 587049779u;

		public RequestGetMyGuild ()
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
	/// Asks for guilds the player might join.
	/// </summary>
	public class RequestRecommendedGuilds : BotNetMessage
	{
		public const uint cPacketType = 1915404285u;

		public RequestRecommendedGuilds ()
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
