/*
 * Defines the guild messages sent to and received from the server: name and tag checks, founding,
 * leaving, disbanding, searching, member management, application handling, their replies, and
 * server pushes about the guild. Each class sets its PacketType from a cPacketType constant in its
 * constructor. SerializeMessage writes the shared header through WriteHeader, then the class's own
 * fields through ArrayManager, and trims the buffer. DeserializeMessage calls ReadHeader for the
 * index of the first field, then reads the fields back in the same order. Classes with no fields
 * of their own derive from HeaderOnlyMessage, so their body is just the header.
 */
using System;
using System.Collections.Generic;

// The guild requests, replies and pushes the guild manager uses beyond GuildRequests.cs, GuildResponses.cs and GuildPushes.cs.
namespace NetworkProtocols
{
	/// <summary>
	/// Asks whether a guild name is free.
	/// </summary>
	public class RequestCheckGuildName : BotNetMessage
	{
		/// <summary>
		/// The value written first in the header; the body never names the kind, so this constant
		/// is what tells RequestCheckGuildName apart from any other message with a single string
		/// body.
		/// </summary>
		public const uint cPacketType = 3563342773u;

		/// <summary>
		/// Only PacketType and the default Name are set; the base constructor has already set
		/// RequestID to UInt32.MaxValue, and nothing here changes it.
		/// </summary>
		public RequestCheckGuildName ()
		{
			PacketType = cPacketType;
			// Starts as an empty string, so a request sent without setting Name carries an empty
			// name rather than null.
			Name = string.Empty;
		}

		public string Name { set; get; }

		/// <summary>
		/// Writes the header, then Name. The buffer comes from ArrayManager.GetNewArray and is
		/// trimmed to _index, so the result holds exactly the header and the string as written.
		/// </summary>
		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteString ( ref _arr, ref _index, Name );
			return TrimArray ( _arr, _index );
		}

		/// <summary>
		/// ReadHeader also overwrites PacketType with the value found in data, so after this call
		/// PacketType reflects the bytes read, not necessarily cPacketType.
		/// </summary>
		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Name = ArrayManager.ReadString ( data, ref _index );
		}
	}

	/// <summary>
	/// Asks whether a guild tag is free.
	/// </summary>
	public class RequestCheckGuildTag : BotNetMessage
	{
		public const uint cPacketType = 561375384u;

		public RequestCheckGuildTag ()
		{
			PacketType = cPacketType;
			// Same layout as RequestCheckGuildName: the header, then one string; only the
			// PacketType differs.
			Tag = string.Empty;
		}

		public string Tag { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteString ( ref _arr, ref _index, Tag );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Tag = ArrayManager.ReadString ( data, ref _index );
		}
	}

	/// <summary>
	/// Asks to found a guild with the player as its leader.
	/// </summary>
	public class RequestCreateGuild : BotNetMessage
	{
		public const uint cPacketType = 2557329400u;

		public RequestCreateGuild ()
		{
			PacketType = cPacketType;
			GuildName = string.Empty;
			GuildTag = string.Empty;
		}

		public string GuildName { set; get; }

		public string GuildTag { set; get; }

		/// <summary>
		/// Not set in the constructor, so it holds the enum's default value until a caller picks
		/// one.
		/// </summary>
		public eGuildOpenStatus OpenStatus { set; get; }

		public override byte[] SerializeMessage ()
		{
			// The body is GuildName, then GuildTag, then OpenStatus; DeserializeMessage below
			// reads them in that order, and swapping either side would put the tag into the name
			// or misread the status.
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteString ( ref _arr, ref _index, GuildName );
			ArrayManager.WriteString ( ref _arr, ref _index, GuildTag );
			ArrayManager.WriteeGuildOpenStatus ( ref _arr, ref _index, OpenStatus );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			// Two strings and then the status are read back to back from _index; each read
			// advances _index past what it consumed, so the status is found only after both
			// strings are read.
			int _index = ReadHeader ( data );
			GuildName = ArrayManager.ReadString ( data, ref _index );
			GuildTag = ArrayManager.ReadString ( data, ref _index );
			OpenStatus = ArrayManager.ReadeGuildOpenStatus ( data, ref _index );
		}
	}

	/// <summary>
	/// Asks to leave the own guild.
	/// </summary>
	public class RequestLeaveGuild : HeaderOnlyMessage
	{
		/// <summary>
		/// Derives from HeaderOnlyMessage, so its serialized form is just the 32-byte header:
		/// PacketType, SessionToken, SecurityToken, RequestID and the two zero words.
		/// </summary>
		public const uint cPacketType = 3763689372u;

		public RequestLeaveGuild ()
		{
			PacketType = cPacketType;
		}
	}

	/// <summary>
	/// Asks to disband the own guild (leader only).
	/// </summary>
	public class RequestDisbandGuild : HeaderOnlyMessage
	{
		/// <summary>
		/// Header-only like RequestLeaveGuild; the two differ only in PacketType.
		/// </summary>
		public const uint cPacketType = 2030660920u;

		public RequestDisbandGuild ()
		{
			PacketType = cPacketType;
		}
	}

	/// <summary>
	/// Asks for the guilds whose name matches.
	/// </summary>
	public class RequestFindGuilds : BotNetMessage
	{
		public const uint cPacketType = 4272538066u;

		public RequestFindGuilds ()
		{
			PacketType = cPacketType;
			// An empty default means a request sent without setting GuildName carries an empty
			// string.
			GuildName = string.Empty;
		}

		public string GuildName { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteString ( ref _arr, ref _index, GuildName );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			GuildName = ArrayManager.ReadString ( data, ref _index );
		}
	}

	/// <summary>
	/// Asks to set the own guild's message of the day.
	/// </summary>
	public class RequestSetGuildMOTD : BotNetMessage
	{
		public const uint cPacketType = 1407420368u;

		public RequestSetGuildMOTD ()
		{
			PacketType = cPacketType;
			// Starts empty, so a request sent without setting MOTD carries an empty string rather
			// than null.
			MOTD = string.Empty;
		}

		public string MOTD { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteString ( ref _arr, ref _index, MOTD );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			MOTD = ArrayManager.ReadString ( data, ref _index );
		}
	}

	/// <summary>
	/// Asks to hand the leadership to a member.
	/// </summary>
	public class RequestAssignGuildLeader : BotNetMessage
	{
		public const uint cPacketType = 4104066817u;

		public RequestAssignGuildLeader ()
		{
			PacketType = cPacketType;
		}

		/// <summary>
		/// The account of the member who is to become leader; it is written right after the header
		/// as the whole body.
		/// </summary>
		public UInt64 TargetAccountSUID { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// Example: with the 32-byte header, _index stands at 32 before this write, and
			// TrimArray cuts the buffer to the header plus this one UInt64.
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
	/// Asks to remove a member from the guild.
	/// </summary>
	public class RequestRemoveGuildMember : BotNetMessage
	{
		/// <summary>
		/// Its body is laid out like RequestAssignGuildLeader's, one UInt64 after the header, so
		/// only PacketType says whether the target is promoted or removed.
		/// </summary>
		public const uint cPacketType = 3375728112u;

		public RequestRemoveGuildMember ()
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
	/// Asks to withdraw the player's own application.
	/// </summary>
	public class RequestCancelGuildApplication : BotNetMessage
	{
		/// <summary>
		/// Its body is laid out like RequestRejectGuildApplication's, one ApplicationID after the
		/// header; only PacketType separates withdrawing one's own application from rejecting
		/// another's.
		/// </summary>
		public const uint cPacketType = 3909660318u;

		public RequestCancelGuildApplication ()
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
	/// Asks to turn down an application to the own guild.
	/// </summary>
	public class RequestRejectGuildApplication : BotNetMessage
	{
		public const uint cPacketType = 1763839624u;

		public RequestRejectGuildApplication ()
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
	/// Reply to RequestCheckGuildName.
	/// </summary>
	public class ResponseCheckGuildName : BotNetMessage
	{
		public const uint cPacketType = 39407926u;

		public ResponseCheckGuildName ()
		{
			PacketType = cPacketType;
			// A reply built but never filled in reports Failed instead of the enum's default
			// value.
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
			// Replaces the Failed default with what the server sent.
			Status = ArrayManager.ReadeGuildOperationStatus ( data, ref _index );
		}
	}

	/// <summary>
	/// Reply to RequestCheckGuildTag.
	/// </summary>
	public class ResponseCheckGuildTag : BotNetMessage
	{
		public const uint cPacketType = 3402400568u;

		public ResponseCheckGuildTag ()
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
	/// Reply to RequestFindGuilds: the matching guilds.
	/// </summary>
	public class ResponseFindGuilds : BotNetMessage
	{
		public const uint cPacketType = 3904807384u;

		public ResponseFindGuilds ()
		{
			PacketType = cPacketType;
			// Starts at Failed, like the name and tag check replies.
			Status = eGuildOperationStatus.Failed;
			// Starts as an empty list so a fresh reply serializes with a count of 0.
			GuildList = new List<GuildLeaderboardInfoForNetwork> ();
		}

		public eGuildOperationStatus Status { set; get; }

		public List<GuildLeaderboardInfoForNetwork> GuildList { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteeGuildOperationStatus ( ref _arr, ref _index, Status );
			// WriteList writes the count, then each guild through WriteMessage, which puts that
			// guild's serialized bytes in as a length-prefixed byte array; two guilds give a count
			// of 2 followed by two prefixed blocks.
			ArrayManager.WriteList ( ref _arr, ref _index, GuildList, ArrayManager.WriteMessage );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Status = ArrayManager.ReadeGuildOperationStatus ( data, ref _index );
			// ReadList builds a new list from the count; each item goes through ReadMessageInto,
			// which throws ArgumentOutOfRangeException if a length is negative or runs past the
			// data, so a truncated reply fails instead of returning a partial list. A count of 0
			// or less yields an empty list.
			GuildList = ArrayManager.ReadList ( data, ref _index, ArrayManager.ReadMessage<GuildLeaderboardInfoForNetwork> );
		}
	}

	/// <summary>
	/// Reply to RequestRejectGuildApplication.
	/// </summary>
	public class ResponseRejectGuildApplication : HeaderOnlyMessage
	{
		/// <summary>
		/// Header-only reply: the client learns only that a message with this PacketType arrived,
		/// with whatever RequestID the header carries.
		/// </summary>
		public const uint cPacketType = 3379155387u;

		public ResponseRejectGuildApplication ()
		{
			PacketType = cPacketType;
		}
	}

	/// <summary>
	/// Reply to a rejected guild invitation.
	/// </summary>
	public class ResponseRejectGuildInvite : HeaderOnlyMessage
	{
		public const uint cPacketType = 44440897u;

		public ResponseRejectGuildInvite ()
		{
			PacketType = cPacketType;
		}
	}

	/// <summary>
	/// Reply to RequestCancelGuildApplication.
	/// </summary>
	public class ResponseCancelGuildApplication : HeaderOnlyMessage
	{
		public const uint cPacketType = 1229156781u;

		public ResponseCancelGuildApplication ()
		{
			PacketType = cPacketType;
		}
	}

	/// <summary>
	/// Reply to a cancelled guild invitation.
	/// </summary>
	public class ResponseCancelGuildInvite : HeaderOnlyMessage
	{
		public const uint cPacketType = 2653907442u;

		public ResponseCancelGuildInvite ()
		{
			PacketType = cPacketType;
		}
	}

	/// <summary>
	/// Reply to RequestRemoveGuildMember.
	/// </summary>
	public class ResponseRemoveGuildMember : HeaderOnlyMessage
	{
		public const uint cPacketType = 3255014965u;

		public ResponseRemoveGuildMember ()
		{
			PacketType = cPacketType;
		}
	}

	/// <summary>
	/// Reply to RequestLeaveGuild.
	/// </summary>
	public class ResponseLeaveGuild : HeaderOnlyMessage
	{
		public const uint cPacketType = 4131534742u;

		public ResponseLeaveGuild ()
		{
			PacketType = cPacketType;
		}
	}

	/// <summary>
	/// Reply to RequestDisbandGuild.
	/// </summary>
	public class ResponseDisbandGuild : HeaderOnlyMessage
	{
		public const uint cPacketType = 3461673725u;

		public ResponseDisbandGuild ()
		{
			PacketType = cPacketType;
		}
	}

	/// <summary>
	/// Reply to a request for a guild's details.
	/// </summary>
	public class ResponseGetGuildDetail : HeaderOnlyMessage
	{
		/// <summary>
		/// Header-only here, so any fields following the header in the server's message are not
		/// read by this class.
		/// </summary>
		public const uint cPacketType = 3639577521u;

		public ResponseGetGuildDetail ()
		{
			PacketType = cPacketType;
		}
	}

	/// <summary>
	/// Reply to a request for a player's profile.
	/// </summary>
	public class ResponseGetPlayerProfile : HeaderOnlyMessage
	{
		/// <summary>
		/// Like ResponseGetGuildDetail, only the header is read from the data.
		/// </summary>
		public const uint cPacketType = 2285840822u;

		public ResponseGetPlayerProfile ()
		{
			PacketType = cPacketType;
		}
	}

	/// <summary>
	/// Reply to RequestSetGuildMOTD.
	/// </summary>
	public class ResponseSetGuildMOTD : HeaderOnlyMessage
	{
		public const uint cPacketType = 3837663253u;

		public ResponseSetGuildMOTD ()
		{
			PacketType = cPacketType;
		}
	}

	/// <summary>
	/// Reply to a change of the guild's description.
	/// </summary>
	public class ResponseSetGuildDescription : HeaderOnlyMessage
	{
		public const uint cPacketType = 3239978574u;

		public ResponseSetGuildDescription ()
		{
			PacketType = cPacketType;
		}
	}

	/// <summary>
	/// Reply to RequestAssignGuildLeader.
	/// </summary>
	public class ResponseAssignGuildLeader : HeaderOnlyMessage
	{
		public const uint cPacketType = 4289266884u;

		public ResponseAssignGuildLeader ()
		{
			PacketType = cPacketType;
		}
	}

	/// <summary>
	/// Server push: a member of the own guild came online or went offline.
	/// </summary>
	public class GuildPresenceChanged : BotNetMessage
	{
		public const uint cPacketType = 2928865514u;

		public GuildPresenceChanged ()
		{
			PacketType = cPacketType;
		}

		/// <summary>
		/// The member whose presence changed; it comes first in the body, before Presence.
		/// </summary>
		public UInt64 AccountSUID { set; get; }

		public ePlayerPresence Presence { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, AccountSUID );
			// Presence follows the account id; DeserializeMessage reads them in the same order.
			ArrayManager.WriteePlayerPresence ( ref _arr, ref _index, Presence );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			AccountSUID = ArrayManager.ReadUInt64 ( data, ref _index );
			Presence = ArrayManager.ReadePlayerPresence ( data, ref _index );
		}
	}

	/// <summary>
	/// Server push: the own guild's message of the day changed.
	/// </summary>
	public class PushGuildMOTD : BotNetMessage
	{
		/// <summary>
		/// Its body is laid out like RequestSetGuildMOTD's, a header and one string, so only
		/// PacketType tells the push from the request.
		/// </summary>
		public const uint cPacketType = 4056958469u;

		public PushGuildMOTD ()
		{
			PacketType = cPacketType;
			// Empty by default, so serializing a fresh push writes an empty string rather than
			// null.
			MOTD = string.Empty;
		}

		public string MOTD { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteString ( ref _arr, ref _index, MOTD );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			MOTD = ArrayManager.ReadString ( data, ref _index );
		}
	}

	/// <summary>
	/// Server push: an application was turned down.
	/// </summary>
	public class PushGuildApplicationRejected : BotNetMessage
	{
		public const uint cPacketType = 3325042036u;

		public PushGuildApplicationRejected ()
		{
			PacketType = cPacketType;
		}

		/// <summary>
		/// Names the rejected application; the body is laid out like
		/// RequestRejectGuildApplication's but under its own PacketType.
		/// </summary>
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
	/// Server push: an application was withdrawn.
	/// </summary>
	public class PushGuildApplicationCancelled : BotNetMessage
	{
		public const uint cPacketType = 3736326188u;

		public PushGuildApplicationCancelled ()
		{
			PacketType = cPacketType;
		}

		/// <summary>
		/// Names the withdrawn application; laid out like RequestCancelGuildApplication's body.
		/// </summary>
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
	/// Server push: a new application, to the own guild or by the player. AddedApplication may be null.
	/// </summary>
	public class PushGuildApplicationAdded : BotNetMessage
	{
		public const uint cPacketType = 2733645551u;

		public PushGuildApplicationAdded ()
		{
			PacketType = cPacketType;
		}

		public GuildApplication AddedApplication { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// WriteOptionalMessage writes a bool first; when AddedApplication is null the body is
			// that false bool and nothing else, otherwise the bool is followed by the
			// length-prefixed application.
			ArrayManager.WriteOptionalMessage ( ref _arr, ref _index, AddedApplication );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			// ReadOptional reads the bool and returns null when it is false, so a push sent with
			// no application comes back with AddedApplication null; when true, ReadMessage builds
			// a new GuildApplication from the prefixed bytes.
			AddedApplication = ArrayManager.ReadOptional ( data, ref _index, ArrayManager.ReadMessage<GuildApplication> );
		}
	}

	/// <summary>
	/// Server push: a guild invitation was added.
	/// </summary>
	public class PushGuildInviteAdded : HeaderOnlyMessage
	{
		/// <summary>
		/// Header-only, so the push says that an invitation was added but carries no details of it.
		/// </summary>
		public const uint cPacketType = 4077581278u;

		public PushGuildInviteAdded ()
		{
			PacketType = cPacketType;
		}
	}

	/// <summary>
	/// Server push: a guild invitation was removed.
	/// </summary>
	public class PushGuildInviteRemoved : HeaderOnlyMessage
	{
		/// <summary>
		/// Header-only like PushGuildInviteAdded; only PacketType differs.
		/// </summary>
		public const uint cPacketType = 3370528924u;

		public PushGuildInviteRemoved ()
		{
			PacketType = cPacketType;
		}
	}

	/// <summary>
	/// Server push: a member's entry changed. MemberEntry may be null.
	/// </summary>
	public class PushGuildMemberEntryUpdated : BotNetMessage
	{
		public const uint cPacketType = 3091527972u;

		public PushGuildMemberEntryUpdated ()
		{
			PacketType = cPacketType;
		}

		public GuildMemberEntry MemberEntry { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// The entry travels as an optional message: a bool, then the length-prefixed
			// GuildMemberEntry only when the bool is true.
			ArrayManager.WriteOptionalMessage ( ref _arr, ref _index, MemberEntry );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			// A false bool in the data leaves MemberEntry null.
			MemberEntry = ArrayManager.ReadOptional ( data, ref _index, ArrayManager.ReadMessage<GuildMemberEntry> );
		}
	}

	/// <summary>
	/// Server push: a member joined the own guild. MemberEntry may be null.
	/// </summary>
	public class PushGuildMemberEntryAdded : BotNetMessage
	{
		/// <summary>
		/// Its body is laid out like PushGuildMemberEntryUpdated's; only PacketType says whether
		/// the entry is new or changed.
		/// </summary>
		public const uint cPacketType = 3017243260u;

		public PushGuildMemberEntryAdded ()
		{
			PacketType = cPacketType;
		}

		public GuildMemberEntry MemberEntry { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteOptionalMessage ( ref _arr, ref _index, MemberEntry );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			MemberEntry = ArrayManager.ReadOptional ( data, ref _index, ArrayManager.ReadMessage<GuildMemberEntry> );
		}
	}

	/// <summary>
	/// Server push: a member left or was removed from the own guild.
	/// </summary>
	public class PushGuildMemberEntryRemoved : BotNetMessage
	{
		public const uint cPacketType = 3232994734u;

		public PushGuildMemberEntryRemoved ()
		{
			PacketType = cPacketType;
		}

		/// <summary>
		/// Unlike the added and updated pushes, this one carries only the account id, not a full
		/// member entry.
		/// </summary>
		public UInt64 RemovedPlayerAccountSUID { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, RemovedPlayerAccountSUID );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			// The single field after the header; nothing follows it in the data this class reads.
			RemovedPlayerAccountSUID = ArrayManager.ReadUInt64 ( data, ref _index );
		}
	}
}
