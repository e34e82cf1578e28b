/*
 * Defines the server's replies to guild requests as BotNetMessage subclasses, each pairing a fixed
 * packet type with a body layout. SerializeMessage starts from the buffer and write position that
 * WriteHeader returns, appends each field through ArrayManager and passes both to TrimArray.
 * DeserializeMessage starts at the position after ReadHeader and reads the same fields in the same
 * order. That shared order is the wire contract: a field added, removed or reordered on one side
 * only shifts every later read. Several replies carry no body at all, so the header alone tells
 * the receiver which operation answered.
 */
using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
	/// <summary>
	/// Reply to RequestCreateGuild.
	/// </summary>
	public class ResponseCreateGuild : BotNetMessage
	{
		/// <summary>
		/// The constructor sets this as PacketType, and it is what tells this reply apart from
		/// every other BotNetMessage. It must stay unique and match the receiving side.
		/// </summary>
		public const uint cPacketType = 855607605u;

		public ResponseCreateGuild ()
		{
			PacketType = cPacketType;
			// Starting at Failed means a reply sent without an explicit status reports failure,
			// not a success that never happened.
			Status = eGuildOperationStatus.Failed;
		}

		public eGuildOperationStatus Status { set; get; }

		public override byte[] SerializeMessage ()
		{
			// WriteHeader yields the buffer and the position just past the header. Every later
			// write advances _index, and TrimArray keeps only the bytes up to it.
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteeGuildOperationStatus ( ref _arr, ref _index, Status );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			// ReadHeader returns the offset where the body begins, so the status is read right
			// after the header, mirroring the single write in SerializeMessage.
			int _index = ReadHeader ( data );
			Status = ArrayManager.ReadeGuildOperationStatus ( data, ref _index );
		}
	}

	/// <summary>
	/// Reply to RequestPromoteGuildMember.
	/// </summary>
	public class ResponsePromoteGuildMember : BotNetMessage
	{
		public const uint cPacketType = 3931411467u;

		public ResponsePromoteGuildMember ()
		{
			PacketType = cPacketType;
		}

		public override byte[] SerializeMessage ()
		{
			// The body is empty: only the packet type in the header conveys the result, and the
			// trimmed array holds just the header.
			byte[] _arr = WriteHeader ( out int _index );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			// The returned offset is discarded because nothing follows the header.
			ReadHeader ( data );
		}
	}

	/// <summary>
	/// Reply to RequestDemoteGuildMember.
	/// </summary>
	public class ResponseDemoteGuildMember : BotNetMessage
	{
		public const uint cPacketType = 501672879u;

		public ResponseDemoteGuildMember ()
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
	/// Reply to RequestApplyToGuild.
	/// </summary>
	public class ResponseApplyToGuild : BotNetMessage
	{
		public const uint cPacketType = 566777542u;

		public ResponseApplyToGuild ()
		{
			PacketType = cPacketType;
			Status = eGuildOperationStatus.Failed;
		}

		public eGuildOperationStatus Status { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteeGuildOperationStatus ( ref _arr, ref _index, Status );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Status = ArrayManager.ReadeGuildOperationStatus ( data, ref _index );
		}
	}

	/// <summary>
	/// Reply to RequestGetApplicationsForGuild.
	/// </summary>
	public class ResponseGetApplicationsForGuild : BotNetMessage
	{
		public const uint cPacketType = 3831341231u;

		public ResponseGetApplicationsForGuild ()
		{
			PacketType = cPacketType;
			Status = eGuildOperationStatus.Failed;
			// Starting with an empty list means a freshly built reply never hands the serializer a
			// null list.
			IncomingApplications = new List<GuildApplication> ();
		}

		public eGuildOperationStatus Status { set; get; }

		public List<GuildApplication> IncomingApplications { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteeGuildOperationStatus ( ref _arr, ref _index, Status );
			// The list follows the status, so a reader must consume the status first to land on
			// the list's start.
			ArrayManager.WriteListGuildApplication ( ref _arr, ref _index, IncomingApplications );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Status = ArrayManager.ReadeGuildOperationStatus ( data, ref _index );
			IncomingApplications = ArrayManager.ReadListGuildApplication ( data, ref _index );
		}
	}

	/// <summary>
	/// Reply to RequestGetGuildInvitesForGuild.
	/// </summary>
	public class ResponseGetGuildInvitesForGuild : BotNetMessage
	{
		public const uint cPacketType = 1579940039u;

		public ResponseGetGuildInvitesForGuild ()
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
	/// Reply to RequestAcceptGuildApplication.
	/// </summary>
	public class ResponseAcceptGuildApplication : BotNetMessage
	{
		public const uint cPacketType = 3014673961u;

		public ResponseAcceptGuildApplication ()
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
	/// Reply to RequestSendGuildInvite.
	/// </summary>
	public class ResponseSendGuildInvite : BotNetMessage
	{
		public const uint cPacketType = 3936981882u;

		public ResponseSendGuildInvite ()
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
	/// Reply to RequestAcceptGuildInvite.
	/// </summary>
	public class ResponseAcceptGuildInvite : BotNetMessage
	{
		public const uint cPacketType = 1585083692u;

		public ResponseAcceptGuildInvite ()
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
	/// Reply to RequestGuildLeaderboardInfo: the guilds in rank order.
	/// </summary>
	public class ResponseGuildLeaderboardInfo : BotNetMessage
	{
		public const uint cPacketType = 3592672588u;

		public ResponseGuildLeaderboardInfo ()
		{
			PacketType = cPacketType;
			// GuildList is never null on a new instance, so an empty leaderboard serializes as an
			// empty list.
			GuildList = new List<GuildLeaderboardInfoForNetwork> ();
		}

		public List<GuildLeaderboardInfoForNetwork> GuildList { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// There is no status field here, unlike ResponseRecommendedGuilds, which uses the same
			// element type. This body is only the list, so the two layouts are not
			// interchangeable.
			ArrayManager.WriteListGuildLeaderboardInfoForNetwork ( ref _arr, ref _index, GuildList );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			GuildList = ArrayManager.ReadListGuildLeaderboardInfoForNetwork ( data, ref _index );
		}
	}

	/// <summary>
	/// Reply to RequestGetIncomingGuildInvites.
	/// </summary>
	public class ResponseGetIncomingGuildInvites : BotNetMessage
	{
		public const uint cPacketType = 911735905u;

		public ResponseGetIncomingGuildInvites ()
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
	/// Reply to RequestGetOutgoingGuildApplications.
	/// </summary>
	public class ResponseGetOutgoingGuildApplications : BotNetMessage
	{
		public const uint cPacketType = 4009020548u;

		public ResponseGetOutgoingGuildApplications ()
		{
			PacketType = cPacketType;
			Status = eGuildOperationStatus.Failed;
			Applications = new List<GuildApplication> ();
		}

		public eGuildOperationStatus Status { set; get; }

		public List<GuildApplication> Applications { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteeGuildOperationStatus ( ref _arr, ref _index, Status );
			// The layout matches ResponseGetApplicationsForGuild (status, then applications) but
			// travels under a different packet type.
			ArrayManager.WriteListGuildApplication ( ref _arr, ref _index, Applications );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Status = ArrayManager.ReadeGuildOperationStatus ( data, ref _index );
			Applications = ArrayManager.ReadListGuildApplication ( data, ref _index );
		}
	}

	/// <summary>
	/// Reply to RequestChangeGuildOpenStatus.
	/// </summary>
	public class ResponseChangeGuildOpenStatus : BotNetMessage
	{
		public const uint cPacketType = 2532259275u;

		public ResponseChangeGuildOpenStatus ()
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
	/// Reply to RequestGetMyGuild. GuildDetail is null when the player has no guild.
	/// </summary>
	public class ResponseGetMyGuild : BotNetMessage
	{
		public const uint cPacketType = 1219849135u;

		public ResponseGetMyGuild ()
		{
			PacketType = cPacketType;
			Status = eGuildOperationStatus.Failed;
			// GuildDetail is left null while Roster starts empty, so a fresh reply encodes no
			// guild and an empty roster.
			Roster = new List<GuildMemberEntry> ();
		}

		public eGuildOperationStatus Status { set; get; }

		public GuildDetail GuildDetail { set; get; }

		public List<GuildMemberEntry> Roster { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteeGuildOperationStatus ( ref _arr, ref _index, Status );
			// A presence flag precedes the optional detail. With GuildDetail null the flag is
			// false, no detail bytes follow and the roster starts right after the flag. With a
			// detail present the flag is true and the roster follows the detail.
			ArrayManager.WriteBool ( ref _arr, ref _index, GuildDetail != null );
			if ( GuildDetail != null )
			{
				ArrayManager.WriteGuildDetail ( ref _arr, ref _index, GuildDetail );
			}
			// The roster is written in both cases, so the reader always expects it after the
			// optional part.
			ArrayManager.WriteListGuildMemberEntry ( ref _arr, ref _index, Roster );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Status = ArrayManager.ReadeGuildOperationStatus ( data, ref _index );
			// A false flag means the server sent no GuildDetail.
			GuildDetail = ArrayManager.ReadBool ( data, ref _index ) ? ArrayManager.ReadGuildDetail ( data, ref _index ) : null;
			// This is read only after the flag and the optional detail have advanced _index;
			// reading it earlier would misplace every following byte.
			Roster = ArrayManager.ReadListGuildMemberEntry ( data, ref _index );
		}
	}

	/// <summary>
	/// Reply to RequestRecommendedGuilds.
	/// </summary>
	public class ResponseRecommendedGuilds : BotNetMessage
	{
		public const uint cPacketType = 3274166393u;

		public ResponseRecommendedGuilds ()
		{
			PacketType = cPacketType;
			Status = eGuildOperationStatus.Failed;
			GuildList = new List<GuildLeaderboardInfoForNetwork> ();
		}

		public eGuildOperationStatus Status { set; get; }

		public List<GuildLeaderboardInfoForNetwork> GuildList { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteeGuildOperationStatus ( ref _arr, ref _index, Status );
			// Status comes before the list here, and DeserializeMessage must keep that order.
			ArrayManager.WriteListGuildLeaderboardInfoForNetwork ( ref _arr, ref _index, GuildList );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Status = ArrayManager.ReadeGuildOperationStatus ( data, ref _index );
			GuildList = ArrayManager.ReadListGuildLeaderboardInfoForNetwork ( data, ref _index );
		}
	}
}
