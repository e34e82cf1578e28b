/*
 * These tests check that protocol messages survive a round trip through their byte form. One test
 * serializes a friend request and reads it back field by field. Another writes a list of guild
 * responses into a buffer too small to hold them and reads the list back. The last one cuts a
 * written buffer short by one byte and checks that both readers refuse it.
 */
using System;
using System.Collections.Generic;
using NetworkProtocols;
using Xunit;

public class NetworkProtocolsTests
{
	[Fact]
	public void AFriendRequestReadsBackEqual()
	{
		// The constructor argument comes back as SessionToken, as the asserts below show; the
		// other three values are set through the initializer.
		RequestCreateFriendRequestByAccountSUID sent = new RequestCreateFriendRequestByAccountSUID(77UL) { SecurityToken = 99UL, RequestID = 5, AccountSUID = 123456789012UL };
		byte[] bytes = sent.SerializeMessage();
		// This pins the serialized size at exactly 40 bytes, so adding or widening a field breaks
		// this assert before any field check runs.
		Assert.Equal(40, bytes.Length);

		// The reader starts from the parameterless constructor, so every value checked below can
		// only come from DeserializeMessage.
		RequestCreateFriendRequestByAccountSUID read = new RequestCreateFriendRequestByAccountSUID();
		read.DeserializeMessage(bytes);
		Assert.Equal(RequestCreateFriendRequestByAccountSUID.cPacketType, read.PacketType);
		Assert.Equal(77UL, read.SessionToken);
		Assert.Equal(99UL, read.SecurityToken);
		Assert.Equal(5u, read.RequestID);
		Assert.Equal(123456789012UL, read.AccountSUID);
	}

	[Fact]
	public void AGuildMessageListReadsBackEqual()
	{
		// The non-ASCII guild name checks that strings keep their multibyte characters through the
		// writer and reader, not just their length.
		ResponseGetMyGuild withGuild = new ResponseGetMyGuild { Status = eGuildOperationStatus.Success, GuildDetail = new GuildDetail { Name = "Ünïcode Guild", Tag = "UG", MOTD = "hi", Rank = 3, RankedScore = 1500, MemberCount = 2 } };
		withGuild.Roster.Add(new GuildMemberEntry { AccountSUID = 1, Name = "Ann", AvatarDBID = 4, GuildID = 8, GuildTag = "UG", GuildName = "Ünïcode Guild", MemberRank = eGuildMemberRank.Leader, Presence = ePlayerPresence.PlayerPresence_Online, PlayerLevel = 12, RankedScore = 900 });
		// Bob sets only a name and a rank, so the other roster fields go through the writer at
		// their defaults.
		withGuild.Roster.Add(new GuildMemberEntry { AccountSUID = 2, Name = "Bob", MemberRank = eGuildMemberRank.Officer });
		// NoGuild leaves GuildDetail null and Roster empty; the asserts at the end check that both
		// come back that way rather than as default objects.
		ResponseGetMyGuild noGuild = new ResponseGetMyGuild { Status = eGuildOperationStatus.NotInGuild };

		// A small buffer, so the writers must grow it.
		byte[] data = new byte[4];
		int offset = 0;
		ArrayManager.WriteListResponseGetMyGuild(ref data, ref offset, new List<ResponseGetMyGuild> { withGuild, noGuild });
		// Holds the number of bytes the writers produced, so the reader can later be shown to
		// consume exactly that much and no more.
		int end = offset;
		// The offset is reset to zero so the reader starts at the first byte the writer wrote.
		offset = 0;
		List<ResponseGetMyGuild> read = ArrayManager.ReadListResponseGetMyGuild(data, ref offset);

		Assert.Equal(end, offset);
		Assert.Equal(2, read.Count);
		Assert.Equal(eGuildOperationStatus.Success, read[0].Status);
		GuildDetail detail = read[0].GuildDetail;
		Assert.Equal(("Ünïcode Guild", "UG", "hi", 3, 1500, 2), (detail.Name, detail.Tag, detail.MOTD, detail.Rank, detail.RankedScore, detail.MemberCount));
		Assert.Equal(2, read[0].Roster.Count);
		GuildMemberEntry ann = read[0].Roster[0];
		Assert.Equal((1UL, "Ann", 4, 8UL, "UG", "Ünïcode Guild", eGuildMemberRank.Leader, ePlayerPresence.PlayerPresence_Online, 12u, 900u),
			(ann.AccountSUID, ann.Name, ann.AvatarDBID, ann.GuildID, ann.GuildTag, ann.GuildName, ann.MemberRank, ann.Presence, ann.PlayerLevel, ann.RankedScore));
		Assert.Equal(("Bob", eGuildMemberRank.Officer), (read[0].Roster[1].Name, read[0].Roster[1].MemberRank));
		Assert.Equal(eGuildOperationStatus.NotInGuild, read[1].Status);
		Assert.Null(read[1].GuildDetail);
		Assert.Empty(read[1].Roster);
	}

	[Fact]
	public void ALengthRunningPastTheDataIsRefused()
	{
		// Starts from an empty array, so the writer has to grow it to fit the application.
		byte[] data = new byte[0];
		int offset = 0;
		ArrayManager.WriteGuildApplication(ref data, ref offset, new GuildApplication { ApplicationID = 7, GuildName = "G" });
		// Dropping the last byte leaves the final field's declared length running one byte past
		// the end of the data.
		Array.Resize(ref data, offset - 1);
		offset = 0;
		ArgumentOutOfRangeException inline = Assert.Throws<ArgumentOutOfRangeException>(() => ArrayManager.ReadGuildApplication(data, ref offset));
		// The two readers report an overrun under different parameter names, "data" here and
		// "length" below; each name is pinned by its own assert.
		Assert.Equal("data", inline.ParamName);

		data = new byte[0];
		offset = 0;
		// A default ResponseGetMyGuild is written, so the truncated read fails inside its
		// checked-length path.
		ArrayManager.WriteResponseGetMyGuild(ref data, ref offset, new ResponseGetMyGuild());
		Array.Resize(ref data, offset - 1);
		offset = 0;
		ArgumentOutOfRangeException checkedLength = Assert.Throws<ArgumentOutOfRangeException>(() => ArrayManager.ReadResponseGetMyGuild(data, ref offset));
		Assert.Equal("length", checkedLength.ParamName);
	}
}
