/*
 * Defines the guild records the protocol carries: a guild's detail view, a roster member, a join
 * application, an invitation, a leaderboard or search row, and a chat-clear marker. Each class
 * puts its own cPacketType into PacketType in the constructor. SerializeMessage then writes the
 * header and each property in a fixed order through ArrayManager, all sharing one running index.
 * DeserializeMessage reads the fields back in exactly that order, starting at the index ReadHeader
 * returns. Fields carry no names on the wire, so adding, removing or reordering a property means
 * changing both methods of that class together.
 */
using System;

namespace NetworkProtocols
{
	/// <summary>
	/// One guild's details as its members see them. Written inside ResponseGetMyGuild and
	/// PushGuildDetailUpdate.
	/// </summary>
	public class GuildDetail : BotNetMessage
	{
		/// <summary>
		/// The constructor copies this tag into PacketType, and peers tell the records apart by it,
		/// so changing it breaks the match with every existing sender and reader.
		/// </summary>
		public const uint cPacketType = 2537679713u;

		/// <summary>
		/// The strings start as string.Empty, so a detail serialized before anything is set never
		/// hands null to WriteString. Rank, the counts and OpenStatus keep their default of zero.
		/// </summary>
		public GuildDetail ()
		{
			PacketType = cPacketType;
			Name = string.Empty;
			Tag = string.Empty;
			MOTD = string.Empty;
		}

		public string Name { set; get; }

		public string Tag { set; get; }

		public string MOTD { set; get; }

		public Int32 Rank { set; get; }

		public Int32 RankedScore { set; get; }

		public Int32 MemberCount { set; get; }

		public eGuildOpenStatus OpenStatus { set; get; }

		/// <summary>
		/// This order is the wire layout: three strings, then Rank, RankedScore and MemberCount as
		/// Int32, then OpenStatus. GuildLeaderboardInfoForNetwork carries the same three numbers
		/// but writes MemberCount before RankedScore, so neither reader fits the other's bytes.
		/// </summary>
		public override byte[] SerializeMessage ()
		{
			// WriteHeader hands back the buffer and the position after the header, and every
			// writer advances that same index. The buffer goes by ref, so a writer may swap in
			// another array, which is why only the array finally passed to TrimArray counts.
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteString ( ref _arr, ref _index, Name );
			ArrayManager.WriteString ( ref _arr, ref _index, Tag );
			ArrayManager.WriteString ( ref _arr, ref _index, MOTD );
			ArrayManager.WriteInt32 ( ref _arr, ref _index, Rank );
			ArrayManager.WriteInt32 ( ref _arr, ref _index, RankedScore );
			ArrayManager.WriteInt32 ( ref _arr, ref _index, MemberCount );
			ArrayManager.WriteeGuildOpenStatus ( ref _arr, ref _index, OpenStatus );
			return TrimArray ( _arr, _index );
		}

		/// <summary>
		/// This mirrors SerializeMessage step for step. Swapping the Rank and RankedScore reads
		/// would not fail: it would quietly exchange the two values, since both are Int32.
		/// </summary>
		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Name = ArrayManager.ReadString ( data, ref _index );
			Tag = ArrayManager.ReadString ( data, ref _index );
			MOTD = ArrayManager.ReadString ( data, ref _index );
			Rank = ArrayManager.ReadInt32 ( data, ref _index );
			RankedScore = ArrayManager.ReadInt32 ( data, ref _index );
			MemberCount = ArrayManager.ReadInt32 ( data, ref _index );
			OpenStatus = ArrayManager.ReadeGuildOpenStatus ( data, ref _index );
		}
	}

	/// <summary>
	/// One member of a guild roster.
	/// </summary>
	public class GuildMemberEntry : BotNetMessage
	{
		public const uint cPacketType = 1921775898u;

		/// <summary>
		/// All three strings are preset to empty for the same reason as in GuildDetail.
		/// AccountSUID, GuildID and the numeric fields stay 0.
		/// </summary>
		public GuildMemberEntry ()
		{
			PacketType = cPacketType;
			Name = string.Empty;
			GuildTag = string.Empty;
			GuildName = string.Empty;
		}

		public UInt64 AccountSUID { set; get; }

		public string Name { set; get; }

		public Int32 AvatarDBID { set; get; }

		public UInt64 GuildID { set; get; }

		public string GuildTag { set; get; }

		public string GuildName { set; get; }

		public eGuildMemberRank MemberRank { set; get; }

		public ePlayerPresence Presence { set; get; }

		public UInt32 PlayerLevel { set; get; }

		public UInt32 RankedScore { set; get; }

		/// <summary>
		/// RankedScore here is UInt32, while GuildDetail and the leaderboard row use Int32, so
		/// moving a score between these types needs an explicit cast in C#.
		/// </summary>
		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, AccountSUID );
			ArrayManager.WriteString ( ref _arr, ref _index, Name );
			ArrayManager.WriteInt32 ( ref _arr, ref _index, AvatarDBID );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, GuildID );
			ArrayManager.WriteString ( ref _arr, ref _index, GuildTag );
			ArrayManager.WriteString ( ref _arr, ref _index, GuildName );
			ArrayManager.WriteeGuildMemberRank ( ref _arr, ref _index, MemberRank );
			ArrayManager.WriteePlayerPresence ( ref _arr, ref _index, Presence );
			ArrayManager.WriteUInt32 ( ref _arr, ref _index, PlayerLevel );
			ArrayManager.WriteUInt32 ( ref _arr, ref _index, RankedScore );
			return TrimArray ( _arr, _index );
		}

		/// <summary>
		/// This reads in the writer's order. The two UInt64 ids sit on either side of Name and
		/// AvatarDBID, so one misplaced read misaligns every later field.
		/// </summary>
		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			AccountSUID = ArrayManager.ReadUInt64 ( data, ref _index );
			Name = ArrayManager.ReadString ( data, ref _index );
			AvatarDBID = ArrayManager.ReadInt32 ( data, ref _index );
			GuildID = ArrayManager.ReadUInt64 ( data, ref _index );
			GuildTag = ArrayManager.ReadString ( data, ref _index );
			GuildName = ArrayManager.ReadString ( data, ref _index );
			MemberRank = ArrayManager.ReadeGuildMemberRank ( data, ref _index );
			Presence = ArrayManager.ReadePlayerPresence ( data, ref _index );
			PlayerLevel = ArrayManager.ReadUInt32 ( data, ref _index );
			RankedScore = ArrayManager.ReadUInt32 ( data, ref _index );
		}
	}

	/// <summary>
	/// One player's application to join a guild.
	/// </summary>
	public class GuildApplication : BotNetMessage
	{
		public const uint cPacketType = 1616920238u;

		public GuildApplication ()
		{
			PacketType = cPacketType;
			GuildName = string.Empty;
			GuildTag = string.Empty;
			PlayerName = string.Empty;
		}

		public UInt64 ApplicationID { set; get; }

		public UInt64 GuildID { set; get; }

		public string GuildName { set; get; }

		public string GuildTag { set; get; }

		public string PlayerName { set; get; }

		/// <summary>
		/// Both UInt64 ids come first, then the three strings, and DeserializeMessage reads them in
		/// the same order.
		/// </summary>
		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, ApplicationID );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, GuildID );
			ArrayManager.WriteString ( ref _arr, ref _index, GuildName );
			ArrayManager.WriteString ( ref _arr, ref _index, GuildTag );
			ArrayManager.WriteString ( ref _arr, ref _index, PlayerName );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			ApplicationID = ArrayManager.ReadUInt64 ( data, ref _index );
			GuildID = ArrayManager.ReadUInt64 ( data, ref _index );
			GuildName = ArrayManager.ReadString ( data, ref _index );
			GuildTag = ArrayManager.ReadString ( data, ref _index );
			PlayerName = ArrayManager.ReadString ( data, ref _index );
		}
	}

	/// <summary>
	/// One invitation of a player into a guild. The client reads none of its fields.
	/// </summary>
	public class GuildInvite : BotNetMessage
	{
		public const uint cPacketType = 3765012041u;

		/// <summary>
		/// Only the type tag is set, because the record carries no payload.
		/// </summary>
		public GuildInvite ()
		{
			PacketType = cPacketType;
		}

		/// <summary>
		/// This writes the header and nothing else, so the output is trimmed at the header's end
		/// index.
		/// </summary>
		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			return TrimArray ( _arr, _index );
		}

		/// <summary>
		/// The index ReadHeader returns is discarded because nothing follows the header. Any extra
		/// bytes in data are left unread.
		/// </summary>
		public override void DeserializeMessage ( byte[] data )
		{
			ReadHeader ( data );
		}
	}

	/// <summary>
	/// One guild as the leaderboard, the recommended list and a search show it.
	/// </summary>
	public class GuildLeaderboardInfoForNetwork : BotNetMessage
	{
		public const uint cPacketType = 3682371100u;

		public GuildLeaderboardInfoForNetwork ()
		{
			PacketType = cPacketType;
			Name = string.Empty;
			Tag = string.Empty;
		}

		public UInt64 GuildID { set; get; }

		public string Name { set; get; }

		public string Tag { set; get; }

		public Int32 Rank { set; get; }

		public Int32 MemberCount { set; get; }

		public Int32 RankedScore { set; get; }

		public eGuildOpenStatus OpenStatus { set; get; }

		/// <summary>
		/// GuildID leads here, unlike GuildDetail, which has no id. After the strings the Int32
		/// order is Rank, MemberCount, RankedScore.
		/// </summary>
		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, GuildID );
			ArrayManager.WriteString ( ref _arr, ref _index, Name );
			ArrayManager.WriteString ( ref _arr, ref _index, Tag );
			ArrayManager.WriteInt32 ( ref _arr, ref _index, Rank );
			ArrayManager.WriteInt32 ( ref _arr, ref _index, MemberCount );
			ArrayManager.WriteInt32 ( ref _arr, ref _index, RankedScore );
			ArrayManager.WriteeGuildOpenStatus ( ref _arr, ref _index, OpenStatus );
			return TrimArray ( _arr, _index );
		}

		/// <summary>
		/// MemberCount must be read before RankedScore to match the writer. Copying GuildDetail's
		/// order here would swap the two numbers without any error.
		/// </summary>
		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			GuildID = ArrayManager.ReadUInt64 ( data, ref _index );
			Name = ArrayManager.ReadString ( data, ref _index );
			Tag = ArrayManager.ReadString ( data, ref _index );
			Rank = ArrayManager.ReadInt32 ( data, ref _index );
			MemberCount = ArrayManager.ReadInt32 ( data, ref _index );
			RankedScore = ArrayManager.ReadInt32 ( data, ref _index );
			OpenStatus = ArrayManager.ReadeGuildOpenStatus ( data, ref _index );
		}
	}

	/// <summary>
	/// Record telling that a guild's chat id is cleared. The client reads none of its fields.
	/// </summary>
	public class ClearChatIDForGuild : BotNetMessage
	{
		public const uint cPacketType = 308424847u;

		public ClearChatIDForGuild ()
		{
			PacketType = cPacketType;
		}

		/// <summary>
		/// This has the same header-only shape as GuildInvite, so only PacketType tells the two
		/// apart on the wire.
		/// </summary>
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
