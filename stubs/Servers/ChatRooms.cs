// Stand-in for the chat side of the game's meta server: the global room every signed-in player is in and one
// room per guild for its members, each keeping its recent lines. A typed line goes to everyone in the room;
// guild notices (joins, leaves, ranks, donations, friendly matches) are posted by the guild store. A player
// who floods global chat is muted there for a while and told so by a system line.
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkProtocols;

namespace TangoServers
{
	public class ChatRooms : BotNetStore
	{
		public const ulong cGlobalRoomID = 1;
		const int cHistoryLength = 50;
		/// <summary>More global lines than this within cFloodSeconds mute the sender for cMuteMinutes.</summary>
		const int cFloodLines = 5;
		const double cFloodSeconds = 10;
		const int cMuteMinutes = 5;

		class Room
		{
			public eChatRoomType Type;
			public ulong GuildID;
			public readonly List<ChatEntryForNetwork> History = new List<ChatEntryForNetwork>();
		}

		readonly Dictionary<ulong, Room> mRooms = new Dictionary<ulong, Room>();
		/// <summary>When each player's recent global lines were sent, and until when a flooding player is muted.</summary>
		readonly Dictionary<ulong, List<DateTime>> mGlobalLines = new Dictionary<ulong, List<DateTime>>();
		readonly Dictionary<ulong, DateTime> mMutedUntil = new Dictionary<ulong, DateTime>();

		public ChatRooms()
		{
			On<RequestSendChat>(SendChat);
			mRooms[cGlobalRoomID] = new Room { Type = eChatRoomType.Global };
		}

		public override void Attach(MetaServer server)
		{
			base.Attach(server);
			server.PresenceChanged += (accountId, online) =>
			{
				if (online)
					Join(accountId, cGlobalRoomID);
			};
		}

		/// <summary>A typed line goes to the room's members (a guild room takes only its guild's); a muted sender is told instead.</summary>
		void SendChat(ulong accountId, RequestSendChat request)
		{
			Room room;
			GuildStore.Guild guild = mServer.Guilds.GuildOf(accountId);
			if (!mRooms.TryGetValue(request.ChatID, out room) || (room.Type == eChatRoomType.Guild && (guild == null || guild.ID != room.GuildID)) || string.IsNullOrEmpty(request.ChatString))
				return;
			DateTime now = DateTime.UtcNow;
			if (room.Type == eChatRoomType.Global && IsMuted(accountId, now))
			{
				int minutesLeft = (int)Math.Ceiling((mMutedUntil[accountId] - now).TotalMinutes);
				Send(accountId, new BroadcastChatToRoom { ChatEntry = new ChatEntrySystemMessageForNetwork { ChatRoomID = request.ChatID, CreatedOn = now, SystemMessage = eChatSystemMessageType.GlobalChatMuted, GlobalMuteCooldown = minutesLeft } });
				return;
			}
			Post(request.ChatID, new ChatEntryTextForNetwork { SenderID = accountId, SenderName = NameOf(accountId), SenderGuildTag = guild != null ? guild.Tag : string.Empty, Text = request.ChatString });
		}

		/// <summary>A global line counts toward flooding; one too many mutes the sender from now on.</summary>
		bool IsMuted(ulong accountId, DateTime now)
		{
			DateTime until;
			if (mMutedUntil.TryGetValue(accountId, out until) && until > now)
				return true;
			List<DateTime> lines;
			if (!mGlobalLines.TryGetValue(accountId, out lines))
				mGlobalLines[accountId] = lines = new List<DateTime>();
			lines.RemoveAll(t => (now - t).TotalSeconds > cFloodSeconds);
			lines.Add(now);
			if (lines.Count <= cFloodLines)
				return false;
			lines.Clear();
			mMutedUntil[accountId] = now.AddMinutes(cMuteMinutes);
			return true;
		}

		/// <summary>The guild's room, made with the guild.</summary>
		public ulong CreateGuildRoom(ulong guildId)
		{
			ulong roomId = mRooms.Keys.Max() + 1;
			mRooms[roomId] = new Room { Type = eChatRoomType.Guild, GuildID = guildId };
			return roomId;
		}

		public void RemoveRoom(ulong roomId) { mRooms.Remove(roomId); }

		/// <summary>The player enters the room and is sent its recent lines.</summary>
		public void Join(ulong accountId, ulong roomId)
		{
			JoinChatRoomPush push = new JoinChatRoomPush { ChatID = roomId, ChatRoomType = mRooms[roomId].Type };
			push.History.AddRange(mRooms[roomId].History);
			Send(accountId, push);
		}

		public void LeaveGuildRoom(ulong accountId) { Send(accountId, new LeftChatRoomPush { ChatRoomType = eChatRoomType.Guild }); }

		/// <summary>The line goes into the room's history and to everyone in the room.</summary>
		public void Post(ulong roomId, ChatEntryForNetwork entry)
		{
			Room room = mRooms[roomId];
			entry.ChatRoomID = roomId;
			entry.CreatedOn = DateTime.UtcNow;
			room.History.Add(entry);
			if (room.History.Count > cHistoryLength)
				room.History.RemoveAt(0);
			Send(room.Type == eChatRoomType.Global ? mServer.Social.OnlineAccounts : mServer.Guilds.MembersOf(room.GuildID), new BroadcastChatToRoom { ChatEntry = entry });
		}
	}
}
