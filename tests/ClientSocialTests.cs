/*
 * Round-trips chat pushes through SerializeMessage and DeserializeMessage, including nested
 * entries of different kinds. It then feeds pushes to FChatManager and guild replies to
 * FGuildManager and checks the state each builds. The chat and round-trip tests use bare objects.
 * The guild test starts an FApp first and destroys it in finally.
 */
using System;
using System.Collections.Generic;
using NetworkProtocols;
using UnityEngine;
using Xunit;

public class ClientSocialTests
{
	[Fact]
	public void AChatRoomPushReadsBackWithEachEntryKind()
	{
		DateTime said = new DateTime(2020, 5, 1, 12, 0, 0, DateTimeKind.Utc);
		JoinChatRoomPush sent = new JoinChatRoomPush { ChatID = 7, ChatRoomType = eChatRoomType.Guild };
		sent.History.Add(new ChatEntryTextForNetwork { ChatRoomID = 7, CreatedOn = said, SenderID = 3, SenderName = "Ann", SenderGuildTag = "KN", Text = "hi" });
		sent.History.Add(new ChatEntryGuildOperationForNetwork { ChatRoomID = 7, OpType = eGuildOperationType.Promoted, ActorName = "Ann", ActeeName = "Bob" });

		JoinChatRoomPush read = new JoinChatRoomPush();
		read.DeserializeMessage(sent.SerializeMessage());

		// ChatID reads back as the ulong 7. Both entries survive in order, each as its own entry
		// class.
		Assert.Equal((7UL, eChatRoomType.Guild, 2), (read.ChatID, read.ChatRoomType, read.History.Count));
		ChatEntryTextForNetwork text = Assert.IsType<ChatEntryTextForNetwork>(read.History[0]);
		Assert.Equal((eChatEntryType.Text, 7UL, said, 3UL, "Ann", "KN", "hi"), (text.EntryType, text.ChatRoomID, text.CreatedOn, text.SenderID, text.SenderName, text.SenderGuildTag, text.Text));
		ChatEntryGuildOperationForNetwork op = Assert.IsType<ChatEntryGuildOperationForNetwork>(read.History[1]);
		Assert.Equal((eGuildOperationType.Promoted, "Ann", "Bob"), (op.OpType, op.ActorName, op.ActeeName));

		BroadcastChatToRoom empty = new BroadcastChatToRoom();
		// A message serialized with no entry reads back with ChatEntry null.
		empty.DeserializeMessage(new BroadcastChatToRoom().SerializeMessage());
		Assert.Null(empty.ChatEntry);

		// A nested entry of a kind the reader does not know is refused, not read as another kind.
		JoinChatRoomPush wrong = new JoinChatRoomPush();
		wrong.History.Add(new ChatEntryTextForNetwork { PacketType = 1 });
		Assert.Throws<ArgumentOutOfRangeException>(() => new JoinChatRoomPush().DeserializeMessage(wrong.SerializeMessage()));
	}

	[Fact]
	public void TheChatManagerTurnsPushesIntoChannelLines()
	{
		// The static profile is cleared, so the chat manager runs with no PlayerMeta.
		FApp.PlayerMeta = null;
		FChatManager chat = new FChatManager();
		List<ulong> updated = new List<ulong>();
		chat.AddChatChannelUpdatedEvent(updated.Add);

		JoinChatRoomPush join = new JoinChatRoomPush { ChatID = 9, ChatRoomType = eChatRoomType.Global };
		join.History.Add(new ChatEntrySystemMessageForNetwork { ChatRoomID = 9, SystemMessage = eChatSystemMessageType.GlobalChatMuted, GlobalMuteCooldown = 5 });
		Assert.True(chat.OnBotNetMessage(join));
		Assert.True(chat.OnBotNetMessage(new BroadcastChatToRoom { ChatEntry = new ChatEntrySystemMessageForNetwork { ChatRoomID = 9, SystemMessage = eChatSystemMessageType.GlobalChatMuted, GlobalMuteCooldown = 10 } }));
		// Room 0 is no room: the entry is dropped.
		chat.OnBotNetMessage(new BroadcastChatToRoom { ChatEntry = new ChatEntrySystemMessageForNetwork { ChatRoomID = 0 } });

		FChatChannel channel = chat.ChatHistory[9];
		Assert.Equal(9UL, chat.GetChatChannelOfType(eChatRoomType.Global));
		// Each mute entry becomes one line with its cooldown in minutes: 5 gives "5 minutes", 10
		// gives "10 minutes".
		Assert.Equal(new[] { "You are muted in global chat for 5 minutes.", "You are muted in global chat for 10 minutes." }, channel.ChannelHistory.ConvertAll(e => e.Text));
		Assert.Equal(0, channel.NumUnreadEntries);
		// One update event fires per accepted entry, both for room 9. The dropped room-0 entry
		// raises none.
		Assert.Equal(new[] { 9UL, 9UL }, updated);

		chat.OnBotNetMessage(new LeftChatRoomPush { ChatRoomType = eChatRoomType.Global });
		Assert.Empty(chat.ChatHistory);
		// Leaving by room type removes the channel, and GetChatChannelOfType then returns 0 for
		// that type.
		Assert.Equal(0UL, chat.GetChatChannelOfType(eChatRoomType.Global));
	}

	[Fact]
	public void AGetMyGuildReplySetsTheGuildState()
	{
		GameObject app = new GameObject("App");
		app.AddComponent<FApp>();
		// One 1/60 s frame starts the app before the guild manager is built.
		EngineHost.Frame(1f / 60f);
		try
		{
			FGuildManager guild = new FGuildManager();
			List<(GuildManagerState, GuildManagerState)> changes = new List<(GuildManagerState, GuildManagerState)>();
			guild.AddCurrentStateChangedEvent((from, to) => changes.Add((from, to)));

			ResponseGetMyGuild mine = new ResponseGetMyGuild { Status = eGuildOperationStatus.Success, GuildDetail = new GuildDetail { Name = "Knights", Tag = "KN" } };
			mine.Roster.Add(new GuildMemberEntry { AccountSUID = 424242, Name = "Ann", MemberRank = eGuildMemberRank.Leader });
			Assert.True(guild.OnBotNetMessage(mine));
			Assert.Equal(GuildManagerState.HasGuild, guild.CurrentState);
			Assert.Equal("Knights", guild.Details.Name);
			// The manager keeps the roster entry object itself, which is looked up by AccountSUID.
			Assert.Same(mine.Roster[0], guild.GetGuildMember(424242));

			// Success without a guild is no guild.
			guild.OnBotNetMessage(new ResponseGetMyGuild { Status = eGuildOperationStatus.Success });
			Assert.Equal(GuildManagerState.NoGuild, guild.CurrentState);
			Assert.Null(guild.Details);
			Assert.Null(guild.GetGuildMember(424242));
			// State changes are recorded in order, starting from Uninitialized.
			Assert.Equal(new[] { (GuildManagerState.Uninitialized, GuildManagerState.HasGuild), (GuildManagerState.HasGuild, GuildManagerState.NoGuild) }, changes);
			// A request message is not handled by the guild manager, so it returns false.
			Assert.False(guild.OnBotNetMessage(new RequestGetMyGuild()));
		}
		finally
		{
			UnityEngine.Object.Destroy(app);
			EngineHost.Frame(1f / 60f);
		}
	}
}
