/*
 * Drives guild features end to end: most tests steer the app's player Ann through SocialApp taps
 * while SecondPlayer clients send requests and read the responses and pushes that follow. The last
 * two tests talk to a bare MetaServer through SecondPlayer clients alone. Found and
 * FoundWithMembers set up guilds, and Next reads the next message of a type from one player's
 * connection. Send and Next calls therefore go in the order the server answers. Results are
 * checked on the server through Store, on the client through FApp.GuildManager, and on screen
 * through node texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkProtocols;
using TangoMeta;
using TangoMeta.MetaCommands.Restricted;
using TangoServers;
using TangoSim;
using UnityEngine;
using Xunit;
using static TestHost;

/// <summary>The app's player (Ann) and second players on one stand-in server (see SocialApp and SecondPlayer).</summary>
public class GuildTests
{
	/// <summary>
	/// Waits for both the Success response and the PushJoinedGuild that follows, so the player's
	/// next Next call starts after the founding.
	/// </summary>
	static void Found(SecondPlayer player, string name, string tag, eGuildOpenStatus openStatus)
	{
		player.Send(new RequestCreateGuild { GuildName = name, GuildTag = tag, OpenStatus = openStatus });
		Assert.Equal(eGuildOperationStatus.Success, player.Next<ResponseCreateGuild>().Status);
		player.Next<PushJoinedGuild>();
	}

	/// <summary>The app's player founds an open guild that the others join, and the Social page shows its tab.</summary>
	static void FoundWithMembers(string tab, params SecondPlayer[] members)
	{
		// The name and tag are fixed, so callers and assertions refer to Knights and KN.
		FApp.GuildManager.SendGuildCreateMessage("Knights", "KN", eGuildOpenStatus.Open);
		SocialApp.Until(() => FApp.GuildManager.CurrentState == GuildManagerState.HasGuild);
		foreach (SecondPlayer member in members)
		{
			// Ann's guild is open, so each application joins at once with PushJoinedGuild and no
			// leader has to accept it.
			member.Send(new RequestApplyToGuild { GuildName = "Knights" });
			member.Next<PushJoinedGuild>();
		}
		// The roster holds the members plus Ann, e.g. two members give a count of 3.
		SocialApp.Until(() => FApp.GuildManager.Roster.Count == members.Length + 1);
		SocialApp.OpenSocial();
		SocialApp.Tap(tab);
		SocialApp.Frames(10);
	}

	/// <summary>
	/// Node paths for the guild tab and the guild chat tab, and the chat history list whose texts
	/// the chat tests compare.
	/// </summary>
	const string cGuildTab = "Social.Tab.Social.ButtonJoinAGuild.Button";
	const string cGuildChatTab = "Social.Tab.Social.ButtonGuildChat.Button";
	const string cChatLines = "Social.ChatPanel.HistoryList";

	/// <summary>Types a line into the chat panel's command line and finishes it with Return, as a player does.</summary>
	static void Say(string text)
	{
		// The entry is tapped first so that the typed text and the Return key go to the command
		// line.
		SocialApp.Tap("Social.ChatPanel.CommandLineEntry");
		Futile.TypeText(text);
		Input.PressKey(KeyCode.Return);
		SocialApp.Frames(2);
	}

	[Fact]
	public void WithoutAGuildTheRecommendedGuildsListAndAnApplicationIsMadeAndCancelled()
	{
		using (SocialApp app = new SocialApp("Ann"))
		using (SecondPlayer bob = new SecondPlayer(app.Server.Port, "Bob"))
		using (SecondPlayer cid = new SecondPlayer(app.Server.Port, "Cid"))
		{
			// Knights only accepts applications, so Ann's later tap makes a pending application
			// rather than a join. Both guilds have other leaders, so Ann has no guild and sees the
			// recommended list.
			Found(bob, "Knights", "KN", eGuildOpenStatus.AcceptingApplications);
			Found(cid, "Owls", "OW", eGuildOpenStatus.Open);
			SocialApp.OpenSocial();
			SocialApp.Tap(cGuildTab);
			SocialApp.Tap("Button.Guild.ButtonRecommended");
			SocialApp.Until(() => SocialApp.Texts("FGuildGuildItem.Name").Count == 2);
			// Items show as "[TAG] Name".
			Assert.Equal(new[] { "[KN] Knights", "[OW] Owls" }, SocialApp.Texts("FGuildGuildItem.Name"));

			// The button beside Knights applies, and Bob as leader receives the application under
			// Ann's full name.
			SocialApp.TapBeside("[KN] Knights", "Button.");
			Assert.Equal(app.FullName, bob.Next<PushGuildApplicationAdded>().AddedApplication.PlayerName);
			// A change of applications brings back the guild tab's first view; the list then shows the application first,
			// and its guild no longer among the others.
			SocialApp.Until(() => Futile.FindNode("Button.Guild.ButtonRecommended") != null);
			SocialApp.Tap("Button.Guild.ButtonRecommended");
			SocialApp.Until(() => SocialApp.Texts("ApplicationName").Count == 1);
			// One call reads both node kinds: the test expects Knights under ApplicationName, then
			// Owls as the only remaining guild item.
			Assert.Equal(new[] { "[KN] Knights", "[OW] Owls" }, SocialApp.Texts("ApplicationName", "FGuildGuildItem.Name"));

			// Cancelling reaches Bob as a push; after the view resets, the list again shows no
			// application and both guilds.
			SocialApp.TapBeside("[KN] Knights", "Button.CancelButton");
			bob.Next<PushGuildApplicationCancelled>();
			SocialApp.Until(() => Futile.FindNode("Button.Guild.ButtonRecommended") != null);
			SocialApp.Tap("Button.Guild.ButtonRecommended");
			SocialApp.Until(() => SocialApp.Texts("ApplicationName").Count == 0 && SocialApp.Texts("FGuildGuildItem.Name").Count == 2);
		}
	}

	[Fact]
	public void TheLeaderSeesApplicationsAndAcceptsOneAndRejectsAnother()
	{
		using (SocialApp app = new SocialApp("Ann"))
		using (SecondPlayer bob = new SecondPlayer(app.Server.Port, "Bob"))
		using (SecondPlayer cid = new SecondPlayer(app.Server.Port, "Cid"))
		{
			// Ann leads here, and her guild only accepts applications, so the two requests stay
			// pending for her to act on.
			FApp.GuildManager.SendGuildCreateMessage("Knights", "KN", eGuildOpenStatus.AcceptingApplications);
			SocialApp.Until(() => FApp.GuildManager.CurrentState == GuildManagerState.HasGuild);
			SocialApp.OpenSocial();
			SocialApp.Tap(cGuildTab);
			// Bob writes the name in lower case; the test still expects his application to arrive,
			// so name lookup ignores case.
			bob.Send(new RequestApplyToGuild { GuildName = "knights" });
			cid.Send(new RequestApplyToGuild { GuildName = "Knights" });
			SocialApp.Until(() => SocialApp.Texts("ApplicationName").Count == 2);

			SocialApp.TapBeside("Bob", "Button.AcceptButton");
			bob.Next<PushJoinedGuild>();
			SocialApp.TapBeside("Cid", "Button.RejectButton");
			cid.Next<PushGuildApplicationRejected>();
			// Bob joined and Cid was refused, so the roster shows Ann then Bob, both on Ann's
			// screen and in Bob's own roster response.
			SocialApp.Until(() => SocialApp.Texts("ApplicationName").Count == 0 && SocialApp.Texts("Guild.Member.DisplayName").Count == 2);
			Assert.Equal(new[] { app.FullName, "Bob" }, SocialApp.Texts("Guild.Member.DisplayName"));
			bob.Send(new RequestGetMyGuild());
			Assert.Equal(new[] { app.FullName, "Bob" }, bob.Next<ResponseGetMyGuild>().Roster.Select(m => m.Name));
		}
	}

	[Fact]
	public void TheRosterShowsRanksAndPresenceAndEachRankChangeKickAndLeaveReachesBothClients()
	{
		using (SocialApp app = new SocialApp("Ann"))
		using (SecondPlayer bob = new SecondPlayer(app.Server.Port, "Bob"))
		{
			// Cid is kept out of the using block so that it can be disposed midway, which leaves
			// Cid an offline member.
			SecondPlayer cid = new SecondPlayer(app.Server.Port, "Cid");
			FoundWithMembers(cGuildTab, bob, cid);
			// DisplayInfo texts are rank keys in roster order: Ann as leader, then the two
			// members.
			Assert.Equal(new[] { "Guild.Member.Rank.Leader", "Guild.Member.Rank.Member", "Guild.Member.Rank.Member" }, SocialApp.Texts("Guild.Member.DisplayInfo"));
			cid.Dispose();
			SocialApp.Until(() => FApp.GuildManager.GetGuildMember(cid.AccountId).Presence == ePlayerPresence.PlayerPresence_Offline);

			// Ann kicks the offline Cid from Cid's details page, and the roster shrinks to Ann and
			// Bob.
			SocialApp.TapBeside("Cid", "Button.Social.PlayerItem.ButtonDetails");
			SocialApp.Tap("Button.GuildMemberDetails.ButtonKick");
			SocialApp.Until(() => SocialApp.Texts("Guild.Member.DisplayName").SequenceEqual(new[] { app.FullName, "Bob" }));

			// Each call reads Bob's next entry update for his own account, so it must follow
			// exactly one rank change.
			Func<eGuildMemberRank> bobsRank = () => bob.Next<PushGuildMemberEntryUpdated>(p => p.MemberEntry.AccountSUID == bob.AccountId).MemberEntry.MemberRank;
			SocialApp.Frames(30);
			SocialApp.TapBeside("Bob", "Button.Social.PlayerItem.ButtonDetails");
			SocialApp.Tap("Button.GuildMemberDetails.ButtonPromote");
			Assert.Equal(eGuildMemberRank.Officer, bobsRank());
			SocialApp.Until(() => SocialApp.Texts("Guild.Member.DisplayInfo").Contains("Guild.Member.Rank.Officer"));
			SocialApp.Frames(30);
			SocialApp.TapBeside("Bob", "Button.Social.PlayerItem.ButtonDetails");
			SocialApp.Tap("Button.GuildMemberDetails.ButtonDemote");
			Assert.Equal(eGuildMemberRank.Member, bobsRank());

			// Promoting an officer hands over the lead, once confirmed.
			FApp.GuildManager.SendPromoteGuildMember(bob.AccountId);
			Assert.Equal(eGuildMemberRank.Officer, bobsRank());
			SocialApp.Until(() => SocialApp.Texts("Guild.Member.DisplayInfo").Contains("Guild.Member.Rank.Officer"));
			SocialApp.Frames(30);
			SocialApp.TapBeside("Bob", "Button.Social.PlayerItem.ButtonDetails");
			SocialApp.Tap("Button.GuildMemberDetails.ButtonPromote");
			// Promoting the officer asks for confirmation; Button0 confirms it, Bob becomes leader
			// and Ann drops to officer.
			SocialApp.Until(() => Futile.FindNode("YesNoDialog") != null);
			SocialApp.Tap("YesNoDialog.Button0");
			Assert.Equal(eGuildMemberRank.Leader, bobsRank());
			SocialApp.Until(() => FApp.GuildManager.MyMemberInfo.MemberRank == eGuildMemberRank.Officer);

			SocialApp.Frames(30);
			// Ann, now an officer, leaves through her own details page; Bob sees her entry removed
			// by her account id, and Ann's manager returns to NoGuild.
			SocialApp.TapBeside(app.FullName, "Button.Social.PlayerItem.ButtonDetails");
			SocialApp.Tap("Button.Guild.ButtonLeave");
			SocialApp.Until(() => Futile.FindNode("YesNoDialog") != null);
			SocialApp.Tap("YesNoDialog.Button0");
			bob.Next<PushGuildMemberEntryRemoved>(p => p.RemovedPlayerAccountSUID == FApp.MetaConnection.GetAccountId());
			SocialApp.Until(() => FApp.GuildManager.CurrentState == GuildManagerState.NoGuild);
		}
	}

	[Fact]
	public void TheGuildLeaderboardPutsTheTopThreeInCalloutsTheRestInTheListAndShowsTheOwnGuild()
	{
		using (SocialApp app = new SocialApp("Ann"))
		{
			List<SecondPlayer> leaders = new List<SecondPlayer>();
			// Each leader gets ranked score 500 - 100 * i, so Alpha 500, Bravo 400, Charlie 300,
			// Delta 200 and Echo 100. The tag is the first two letters upper-cased, e.g. "Alpha"
			// gives "AL".
			string[] names = { "Alpha", "Bravo", "Charlie", "Delta", "Echo" };
			for (int i = 0; i < names.Length; i++)
			{
				SecondPlayer leader = new SecondPlayer(app.Server.Port, "Lead" + names[i]);
				leader.Run(new FMetaCommandChangeRankedScore(true, 500 - 100 * i));
				Found(leader, names[i], names[i].Substring(0, 2).ToUpper(), eGuildOpenStatus.Open);
				leaders.Add(leader);
			}
			// Ann's Knights gets no score change and no members, and the test expects it sixth,
			// after the five scored guilds.
			FoundWithMembers(cGuildTab);
			SocialApp.Tap("LeaderboardButton");
			SocialApp.Until(() => FApp.HUD.PageGuildLeaderboard.OnStage && SocialApp.Texts("FGuildLeaderboardItem.Name").Count == 3);
			// The first three places fill the callouts, and the list holds places four to six.
			Assert.Equal(new[] { "[AL] Alpha", "[BR] Bravo", "[CH] Charlie" }, SocialApp.Texts("FGuildLeaderboardCalloutItem.Name"));
			Assert.Equal(new[] { "[DE] Delta", "[EC] Echo", "[KN] Knights" }, SocialApp.Texts("FGuildLeaderboardItem.Name"));
			Assert.Equal(new[] { "6", "[KN] Knights" }, SocialApp.Texts("PageGuildLeaderboard.MyGuildRank", "PageGuildLeaderboard.MyGuildName"));
			// Takes the screen centres of four columns of an FGuildLeaderboardItem. Each column
			// must lie right of the one before it and within 1 unit vertically, so the row reads
			// Rank, Name, MemberCount, RankedScore on one line.
			Vector2[] row = new[] { "Rank", "Name", "MemberCount", "RankedScore" }.Select(n => Futile.FindNode("FGuildLeaderboardItem." + n).ScreenCenter).ToArray();
			for (int i = 1; i < row.Length; i++)
				Assert.True(row[i].x > row[i - 1].x && Mathf.Abs(row[i].y - row[i - 1].y) < 1f);
			// The leaders are outside any using block and are disposed here.
			leaders.ForEach(l => l.Dispose());
		}
	}

	[Fact]
	public void GuildAndGlobalChatLinesReachBothClientsWithJoinLeaveAndMutedLines()
	{
		using (SocialApp app = new SocialApp("Ann"))
		using (SecondPlayer bob = new SecondPlayer(app.Server.Port, "Bob"))
		using (SecondPlayer cid = new SecondPlayer(app.Server.Port, "Cid"))
		{
			FoundWithMembers(cGuildChatTab, bob);
			bob.Send(new RequestGetMyGuild());
			// The guild room's ChatID comes from the first JoinChatRoomPush of guild type that Bob
			// reads, and Bob's own chat line goes to that room.
			ulong room = bob.Next<JoinChatRoomPush>(p => p.ChatRoomType == eChatRoomType.Guild).ChatID;
			Say("hello all");
			// The filter skips chat entries that are not text, so only Ann's line is read.
			Assert.Equal("hello all", ((ChatEntryTextForNetwork)bob.Next<BroadcastChatToRoom>(p => p.ChatEntry is ChatEntryTextForNetwork).ChatEntry).Text);
			bob.Send(new RequestSendChat { ChatID = room, ChatString = "hi Ann" });
			SocialApp.Until(() => SocialApp.TextsUnder(cChatLines).Contains("Bob: hi Ann"));
			// Knights is open, so Cid joins at once; leaving right after adds the leave line.
			cid.Send(new RequestApplyToGuild { GuildName = "Knights" });
			cid.Next<PushJoinedGuild>();
			cid.Send(new RequestLeaveGuild());
			SocialApp.Until(() => SocialApp.TextsUnder(cChatLines).Contains("Cid left the guild."));
			// The test expects the exact history: both join lines first, Ann's own line marked
			// "(you)", then Bob's line and Cid's join and leave.
			Assert.Equal(new[] { app.FullName + " joined the guild.", "Bob joined the guild.", app.FullName + " (you): hello all", "Bob: hi Ann", "Cid joined the guild.", "Cid left the guild." }, SocialApp.TextsUnder(cChatLines));

			// Global chat: a line reaches the others; a sender who floods the room is muted and told so.
			SocialApp.Tap("Social.Tab.Social.ButtonGlobalChat.Button");
			SocialApp.Frames(10);
			// Six lines are sent in a row to set off the mute.
			for (int i = 1; i <= 6; i++)
				Say("line " + i);
			// Cid is outside the guild and still hears the first global line, which carries Ann's
			// name and her guild tag KN.
			ChatEntryTextForNetwork heard = (ChatEntryTextForNetwork)cid.Next<BroadcastChatToRoom>(p => p.ChatEntry is ChatEntryTextForNetwork).ChatEntry;
			Assert.Equal((app.FullName, "KN", "line 1"), (heard.SenderName, heard.SenderGuildTag, heard.Text));
			SocialApp.Until(() => SocialApp.TextsUnder(cChatLines).Contains("You are muted in global chat for 5 minutes."));
			Assert.Equal(new[] { "[KN] " + app.FullName + " (you): line 1", "[KN] " + app.FullName + " (you): line 5", "You are muted in global chat for 5 minutes." },
				new[] { SocialApp.TextsUnder(cChatLines).First(), SocialApp.TextsUnder(cChatLines)[4], SocialApp.TextsUnder(cChatLines).Last() });
		}
	}

	[Fact]
	public void AShardDonationRequestShowsInGuildChatAndADonationChangesBothProfiles()
	{
		using (SocialApp app = new SocialApp("Ann"))
		using (SecondPlayer bob = new SecondPlayer(app.Server.Port, "Bob"))
		{
			// Ann is granted two Archer shards, and the test waits until her account meta lists
			// them.
			FApp.MetaManager.Call(new FMetaCommandGrantShard("Archer", 2));
			SocialApp.Until(() => app.Account.PlayerMeta.Shards.ContainsKey("Archer"));
			FoundWithMembers(cGuildChatTab, bob);
			// Bob's request shows in guild chat with a count of 0/10.
			bob.Send(new RequestCreateGuildDonation { ItemID = 101 });
			Assert.Equal(eGuildOperationStatus.Success, bob.Next<ResponseCreateGuildDonation>().Status);
			SocialApp.Until(() => SocialApp.TextsUnder(cChatLines).Contains("Bob asks for Footman: 0/10"));

			// The DonationButton beside the request line opens a shard picker, and Ann chooses
			// Archer.
			SocialApp.TapBeside("Bob asks for Footman: 0/10", "DonationButton");
			SocialApp.Until(() => Futile.FindNode("Button.Archer") != null);
			SocialApp.Tap("Button.Archer");
			// Bob's inventory push must hold exactly one change of amount 1.
			Assert.Equal(("Shard.101", 1), bob.Next<PushInventoryUpdate>().Changes.Select(c => (c.ItemName, c.Amount)).Single());
			SocialApp.Until(() => SocialApp.TextsUnder(cChatLines).Contains("Bob asks for Footman: 1/10") && SocialApp.TextsUnder(cChatLines).Contains(app.FullName + " gave a Archer shard to Bob."));
			// Ann had 2 Archer shards and now has 1 on the client and in her account; Bob's stored
			// meta holds 1 Footman shard.
			Assert.Equal((1, 1, 1), (FApp.PlayerMeta.Shards["Archer"], app.Account.PlayerMeta.Shards["Archer"], app.Server.Store.Get(bob.AccountId).PlayerMeta.Shards["Footman"]));
		}
	}

	[Fact]
	public void AHostedFriendlyMatchShowsInGuildChatAndOnceAcceptedTheGameServerSeatsItsHostAndGuestTogether()
	{
		using (SocialApp app = new SocialApp("Ann"))
		using (SecondPlayer bob = new SecondPlayer(app.Server.Port, "Bob"))
		{
			// Builds a deck named Council from every player-usable card of faction 3, each added
			// up to its DeckLimit, and waits until the current deck is full.
			FApp.MetaManager.CallCreateDeck(new FSimDeck(Guid.NewGuid(), "Council", 3), true);
			foreach (FSimProtoCard card in FSimProtoCardManager.Cards.Where(c => c.FactionID == 3 && c.UseableInPlayerDecks))
				for (int i = 0; i < card.DeckLimit; i++)
					FApp.MetaManager.CallAddCardToDeck(card.Name, "Council");
			SocialApp.Until(() => app.Account.PlayerMeta.GetCurrentSimDeck() != null && app.Account.PlayerMeta.GetCurrentSimDeck().GetIsDeckFull());
			FoundWithMembers(cGuildChatTab, bob);

			// Ann hosts and Bob accepts while Cat waits in the duel queue: the game server seats Ann and Bob in the friendly game.
			using (MultiplayerTabTests.Rival cat = new MultiplayerTabTests.Rival())
			{
				SocialApp.Tap("Button.Guild.RequestHostFriendlyGame");
				// Bob's Created push carries the hosted game; its DocID names the game in every
				// later step.
				FriendlyGameInfo hosted = bob.Next<PushFriendlyGameRequestUpdate>(p => p.Status == eFriendlyGameRequestStatus.Created).FriendlyGame;
				SocialApp.Until(() => FApp.ServerGameManager.CurrentState == GameServerState.HostingFriendlyGame && SocialApp.TextsUnder(cChatLines).Contains("You are hosting a friendly match."));
				// Bob accepts as the guest, the Accepted push carries his id, and Ann's game
				// manager moves to InLobby.
				bob.Send(new RequestAcceptFriendlyGame { DocID = hosted.DocID, GuestSUID = bob.AccountId });
				Assert.Equal(bob.AccountId, bob.Next<PushFriendlyGameRequestUpdate>(p => p.Status == eFriendlyGameRequestStatus.Accepted).FriendlyGame.GuestSUID);
				SocialApp.Until(() => FApp.ServerGameManager.CurrentState == GameServerState.InLobby);
				// A Rival of kind Host with the DocID plays Bob's side. The GameFound and Ann's
				// world GameGuid both match the hosted game, not Cat's queue.
				using (MultiplayerTabTests.Rival bobsGame = new MultiplayerTabTests.Rival(FGameServerMessageFindGame.Kinds.Host, hosted.DocID))
				{
					Assert.IsType<FGameServerMessageGameFound>(bobsGame.Next());
					SocialApp.Until(() => FApp.VisWorld != null);
					Assert.Equal(hosted.DocID, FApp.VisWorld.SimWorld.GameGuid);
				}
			}
			// Leaves the game, so the second half starts outside one.
			FApp.QuitGame();

			// Bob hosts and Ann accepts from guild chat.
			bob.Send(new RequestHostFriendlyGame { HostSUID = bob.AccountId, HostDeckName = "Council" });
			SocialApp.Until(() => SocialApp.TextsUnder(cChatLines).Contains("Bob is hosting a friendly match."));
			// The DonationButton beside the hosting line accepts Bob's match. Bob's Accepted push
			// for his own hosted game names Ann's account as guest.
			SocialApp.TapBeside("Bob is hosting a friendly match.", "DonationButton");
			Assert.Equal(FApp.MetaConnection.GetAccountId(), bob.Next<PushFriendlyGameRequestUpdate>(p => p.Status == eFriendlyGameRequestStatus.Accepted && p.FriendlyGame.HostSUID == bob.AccountId).FriendlyGame.GuestSUID);
			SocialApp.Until(() => FApp.ServerGameManager.CurrentState == GameServerState.InLobby && SocialApp.TextsUnder(cChatLines).Contains(app.FullName + " accepted the friendly match of Bob."));
		}
	}

	[Fact]
	public void TheServerRefusesGuildOperationsTheRanksAndStatesDoNotAllow()
	{
		// No app here: all four players are SecondPlayer clients of a bare MetaServer.
		using (MetaServer server = new MetaServer(FreePort()))
		using (SecondPlayer ann = new SecondPlayer(server.Port, "Ann"))
		using (SecondPlayer bob = new SecondPlayer(server.Port, "Bob"))
		using (SecondPlayer cid = new SecondPlayer(server.Port, "Cid"))
		{
			Found(ann, "Knights", "KN", eGuildOpenStatus.AcceptingApplications);
			// This create omits OpenStatus and returns the response status alone.
			Func<SecondPlayer, string, string, eGuildOperationStatus> create = (player, name, tag) =>
			{
				player.Send(new RequestCreateGuild { GuildName = name, GuildTag = tag });
				return player.Next<ResponseCreateGuild>().Status;
			};
			Func<SecondPlayer, string, eGuildOperationStatus> apply = (player, name) =>
			{
				player.Send(new RequestApplyToGuild { GuildName = name });
				return player.Next<ResponseApplyToGuild>().Status;
			};
			// Expected failures: the name clashes with Knights ignoring case, the tag clashes with
			// KN ignoring case, and Ann already leads a guild.
			Assert.Equal(new[] { eGuildOperationStatus.Failed, eGuildOperationStatus.Failed, eGuildOperationStatus.Failed },
				new[] { create(bob, "knights", "XY"), create(bob, "Others", "kn"), create(ann, "Others", "OT") });
			// Knights only accepts applications, so Success here is a pending application, and a
			// second one from Bob fails.
			Assert.Equal(new[] { eGuildOperationStatus.UnknownGuild, eGuildOperationStatus.Success, eGuildOperationStatus.Failed },
				new[] { apply(bob, "Nowhere"), apply(bob, "Knights"), apply(bob, "Knights") });
			Found(cid, "Closed", "CL", eGuildOpenStatus.ClosedNoApplications);
			// Dan is kept out of the using block and is disposed at the end of the test.
			SecondPlayer dan = new SecondPlayer(server.Port, "Dan");
			Assert.Equal(eGuildOperationStatus.Failed, apply(dan, "Closed"));

			// Members of Knights: Ann (leader), Bob and Dan (members).
			foreach (SecondPlayer member in new[] { bob, dan })
			{
				// Bob's application is still pending from the step above, so only Dan applies
				// here. Ann accepts each application by the ApplicationID from her push, matched
				// by player name.
				if (member == dan)
					apply(dan, "Knights");
				ann.Send(new RequestAcceptGuildApplication { ApplicationID = ann.Next<PushGuildApplicationAdded>(p => p.AddedApplication.PlayerName == member.Name).AddedApplication.ApplicationID });
				member.Next<PushJoinedGuild>();
			}
			Func<Dictionary<string, eGuildMemberRank>> ranks = () =>
			{
				ann.Send(new RequestGetMyGuild());
				return ann.Next<ResponseGetMyGuild>().Roster.ToDictionary(m => m.Name, m => m.MemberRank);
			};
			// A member can neither kick nor promote; an officer cannot make a leader; the leader cannot leave its members.
			bob.Send(new RequestRemoveGuildMember { TargetAccountSUID = dan.AccountId });
			bob.Send(new RequestPromoteGuildMember { TargetAccountSUID = dan.AccountId });
			bob.Next<ResponsePromoteGuildMember>();
			// Ann makes Bob an officer, and Bob's own entry update confirms it before his officer
			// attempts.
			ann.Send(new RequestPromoteGuildMember { TargetAccountSUID = bob.AccountId });
			bob.Next<PushGuildMemberEntryUpdated>(p => p.MemberEntry.AccountSUID == bob.AccountId);
			// The first promotion makes Dan an officer; the second would make a leader and is
			// refused.
			bob.Send(new RequestPromoteGuildMember { TargetAccountSUID = dan.AccountId });
			bob.Send(new RequestPromoteGuildMember { TargetAccountSUID = dan.AccountId });
			bob.Send(new RequestDemoteGuildMember { TargetAccountSUID = ann.AccountId });
			bob.Next<ResponseDemoteGuildMember>();
			ann.Send(new RequestLeaveGuild());
			ann.Next<ResponseLeaveGuild>();
			// Ann is still leader with Bob and Dan, so the kick, the member's promotion, the
			// second promotion, the demotion of the leader and the leader's leave all failed.
			Assert.Equal(new Dictionary<string, eGuildMemberRank> { { "Ann", eGuildMemberRank.Leader }, { "Bob", eGuildMemberRank.Officer }, { "Dan", eGuildMemberRank.Officer } }, ranks());
			dan.Dispose();
		}
	}

	[Fact]
	public void TheServerRefusesDonationsTheRulesDoNotAllow()
	{
		// Restricted meta commands must be allowed, or the shard grants run by players below have
		// no effect.
		using (MetaServer server = new MetaServer(FreePort()) { AllowRestrictedMetaCommands = true })
		using (SecondPlayer ann = new SecondPlayer(server.Port, "Ann"))
		using (SecondPlayer bob = new SecondPlayer(server.Port, "Bob"))
		{
			Found(ann, "Knights", "KN", eGuildOpenStatus.Open);
			bob.Send(new RequestApplyToGuild { GuildName = "Knights" });
			bob.Next<PushJoinedGuild>();
			Func<SecondPlayer, int, eGuildOperationStatus> ask = (player, cardDBID) =>
			{
				player.Send(new RequestCreateGuildDonation { ItemID = cardDBID });
				return player.Next<ResponseCreateGuildDonation>().Status;
			};
			// Item 999 is refused as a bad item, and a second request while one is open is refused
			// as pending.
			Assert.Equal(new[] { eGuildOperationStatus.Donation_BadItem, eGuildOperationStatus.Success, eGuildOperationStatus.Donation_RequestPending },
				new[] { ask(ann, 999), ask(ann, 101), ask(ann, 101) });
			// Bob learns the donation's id from the update push for Ann's request.
			ulong donationId = bob.Next<PushGuildDonationUpdate>().UpdatedDonation.DonationID;

			Func<SecondPlayer, int, eGuildOperationStatus> give = (player, shardDBID) =>
			{
				player.Send(new RequestContributeToDonation { DonationID = donationId, ItemDonated = shardDBID, AmountDonated = 1 });
				return player.Next<ResponseContributeToDonation>().Status;
			};
			// Ann gets one Archer shard; Bob gets one Knight and two Archer shards.
			ann.Run(new FMetaCommandGrantShard("Archer", 1));
			bob.Run(new FMetaCommandGrantShard("Knight", 1), new FMetaCommandGrantShard("Archer", 2));
			// The statuses are expected in call order; only Bob's first give of 102 succeeds, and
			// his repeat is refused as already donated.
			Assert.Equal(new[] { eGuildOperationStatus.Donation_DonationFailed, eGuildOperationStatus.Donation_IncongruentTypes, eGuildOperationStatus.Donation_NoItem, eGuildOperationStatus.Success, eGuildOperationStatus.Donation_AlreadyDonated },
				new[] { give(ann, 102), give(bob, 103), give(bob, 201), give(bob, 102), give(bob, 102) });
			// Bob's Archer shards drop from 2 to 1, and Ann's stored meta holds one Footman shard.
			Assert.Equal((1, 1), (server.Store.Get(bob.AccountId).PlayerMeta.Shards["Archer"], server.Store.Get(ann.AccountId).PlayerMeta.Shards["Footman"]));
			ann.Send(new RequestGetMyGuildDonations());
			// Ann's only open request counts the single donation.
			Assert.Equal(1, ann.Next<ResponseGetMyGuildDonations>().MyRequests.Single().CurrentCount);
		}
	}
}
