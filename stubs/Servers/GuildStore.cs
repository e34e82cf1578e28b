// Stand-in for the guild side of the game's meta server: guilds with their members and ranks, applications, the
// leaderboard, shard donation requests and friendly matches, kept in memory. It answers the client's guild
// requests and pushes each change to the signed-in players concerned, with a notice in the guild's chat room.
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkProtocols;
using TangoMeta;
using TangoSim;

namespace TangoServers
{
	public class GuildStore : BotNetStore
	{
		const int cLeaderboardLength = 20;
		const int cRecommendedLength = 10;
		const double cDonationRequestHours = 8;

		public class Guild
		{
			public ulong ID;
			public string Name;
			public string Tag;
			public string MOTD = string.Empty;
			public eGuildOpenStatus OpenStatus;
			public ulong ChatRoomID;
			public readonly Dictionary<ulong, eGuildMemberRank> Ranks = new Dictionary<ulong, eGuildMemberRank>();
		}

		class Application
		{
			public ulong AccountID;
			public GuildApplication Info;
		}

		class DonationEntry
		{
			public ulong GuildID;
			public DonationRequest Request;
		}

		readonly List<Guild> mGuilds = new List<Guild>();
		readonly List<Application> mApplications = new List<Application>();
		readonly List<DonationEntry> mDonationRequests = new List<DonationEntry>();
		/// <summary>What each player gave: one entry per request given to.</summary>
		readonly Dictionary<ulong, List<Donation>> mDonations = new Dictionary<ulong, List<Donation>>();
		/// <summary>The friendly matches hosted and not yet accepted or cancelled.</summary>
		readonly List<FriendlyGameInfo> mFriendlyGames = new List<FriendlyGameInfo>();
		ulong mLastID;

		public GuildStore()
		{
			On<RequestGetMyGuild>(GetMyGuild);
			On<RequestCheckGuildName>((id, request) => Send(id, new ResponseCheckGuildName { Status = IsFreeName(request.Name) ? eGuildOperationStatus.Success : eGuildOperationStatus.Failed }));
			On<RequestCheckGuildTag>((id, request) => Send(id, new ResponseCheckGuildTag { Status = IsFreeTag(request.Tag) ? eGuildOperationStatus.Success : eGuildOperationStatus.Failed }));
			On<RequestCreateGuild>(CreateGuild);
			On<RequestRecommendedGuilds>((id, request) => Send(id, new ResponseRecommendedGuilds { Status = eGuildOperationStatus.Success,
				GuildList = Ranked().Where(TakesNewMembers).Take(cRecommendedLength).Select(InfoOf).ToList() }));
			On<RequestFindGuilds>((id, request) => Send(id, new ResponseFindGuilds { Status = eGuildOperationStatus.Success,
				GuildList = Ranked().Where(g => g.Name.IndexOf(request.GuildName ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0).Select(InfoOf).ToList() }));
			On<RequestGuildLeaderboardInfo>((id, request) => Send(id, new ResponseGuildLeaderboardInfo { GuildList = Ranked().Take(cLeaderboardLength).Select(InfoOf).ToList() }));
			On<RequestApplyToGuild>(ApplyToGuild);
			On<RequestGetOutgoingGuildApplications>((id, request) => Send(id, new ResponseGetOutgoingGuildApplications { Status = eGuildOperationStatus.Success, Applications = mApplications.Where(a => a.AccountID == id).Select(a => a.Info).ToList() }));
			On<RequestGetApplicationsForGuild>((id, request) => Send(id, new ResponseGetApplicationsForGuild { Status = GuildOf(id) != null ? eGuildOperationStatus.Success : eGuildOperationStatus.NotInGuild,
				IncomingApplications = mApplications.Where(a => GuildOf(id) != null && a.Info.GuildID == GuildOf(id).ID).Select(a => a.Info).ToList() }));
			On<RequestCancelGuildApplication>((id, request) => { EndApplication(id, request.ApplicationID, false); Send(id, new ResponseCancelGuildApplication()); });
			On<RequestRejectGuildApplication>((id, request) => { EndApplication(id, request.ApplicationID, true); Send(id, new ResponseRejectGuildApplication()); });
			On<RequestAcceptGuildApplication>(AcceptGuildApplication);
			On<RequestPromoteGuildMember>((id, request) => { ChangeRank(id, request.TargetAccountSUID, 1); Send(id, new ResponsePromoteGuildMember()); });
			On<RequestDemoteGuildMember>((id, request) => { ChangeRank(id, request.TargetAccountSUID, -1); Send(id, new ResponseDemoteGuildMember()); });
			On<RequestAssignGuildLeader>(AssignGuildLeader);
			On<RequestRemoveGuildMember>(RemoveGuildMember);
			On<RequestLeaveGuild>(LeaveGuild);
			On<RequestDisbandGuild>(DisbandGuild);
			On<RequestSetGuildMOTD>(SetGuildMOTD);
			On<RequestChangeGuildOpenStatus>(ChangeGuildOpenStatus);
			On<RequestGetMyGuildDonations>(GetMyGuildDonations);
			On<RequestCreateGuildDonation>(CreateGuildDonation);
			On<RequestContributeToDonation>(ContributeToDonation);
			On<RequestHostFriendlyGame>(HostFriendlyGame);
			On<RequestCancelFriendlyGame>(CancelFriendlyGame);
			On<RequestAcceptFriendlyGame>(AcceptFriendlyGame);
			On<RequestGetFriendlyGames>((id, request) => Send(id, new ResponseGetFriendlyGames { Status = GuildOf(id) != null ? eGuildOperationStatus.Success : eGuildOperationStatus.NotInGuild,
				FriendlyGames = mFriendlyGames.Where(f => GuildOf(id) != null && f.GuildID == GuildOf(id).ID).ToList() }));
		}

		public Guild GuildOf(ulong accountId) { return mGuilds.FirstOrDefault(g => g.Ranks.ContainsKey(accountId)); }

		public IEnumerable<ulong> MembersOf(ulong guildId) { return mGuilds.Where(g => g.ID == guildId).SelectMany(g => g.Ranks.Keys); }

		/// <summary>The player came online or went offline: the guild's other members are told.</summary>
		public void OnPresenceChanged(ulong accountId)
		{
			Guild guild = GuildOf(accountId);
			if (guild != null)
				ToMembers(guild, new GuildPresenceChanged { AccountSUID = accountId, Presence = mServer.Social.PresenceOf(accountId) }, accountId);
		}

		void ToMembers(Guild guild, BotNetMessage message, ulong except = 0) { Send(guild.Ranks.Keys.Where(m => m != except), message); }

		/// <summary>A guild that is not full and is open or accepting applications.</summary>
		static bool TakesNewMembers(Guild guild)
		{
			return guild.Ranks.Count < FGuildManager.cMaxMemberCount && (guild.OpenStatus == eGuildOpenStatus.Open || guild.OpenStatus == eGuildOpenStatus.AcceptingApplications);
		}

		IEnumerable<ulong> OfficersOf(Guild guild) { return guild.Ranks.Where(r => r.Value >= eGuildMemberRank.Officer).Select(r => r.Key).ToList(); }

		/// <summary>A guild's ranked score: its members' ranked scores added up.</summary>
		int ScoreOf(Guild guild) { return guild.Ranks.Keys.Select(MetaOf).Sum(meta => meta != null ? meta.RankedScore : 0); }

		/// <summary>The guilds best first: highest ranked score, then by name.</summary>
		List<Guild> Ranked() { return mGuilds.OrderByDescending(ScoreOf).ThenBy(g => g.Name).ToList(); }

		GuildLeaderboardInfoForNetwork InfoOf(Guild guild)
		{
			return new GuildLeaderboardInfoForNetwork { GuildID = guild.ID, Name = guild.Name, Tag = guild.Tag, Rank = Ranked().IndexOf(guild) + 1, MemberCount = guild.Ranks.Count, RankedScore = ScoreOf(guild), OpenStatus = guild.OpenStatus };
		}

		GuildDetail DetailOf(Guild guild)
		{
			return new GuildDetail { Name = guild.Name, Tag = guild.Tag, MOTD = guild.MOTD, Rank = Ranked().IndexOf(guild) + 1, RankedScore = ScoreOf(guild), MemberCount = guild.Ranks.Count, OpenStatus = guild.OpenStatus };
		}

		GuildMemberEntry EntryOf(Guild guild, ulong accountId)
		{
			FPlayerMeta meta = MetaOf(accountId);
			return new GuildMemberEntry
			{
				AccountSUID = accountId, Name = NameOf(accountId), GuildID = guild.ID, GuildTag = guild.Tag, GuildName = guild.Name, MemberRank = guild.Ranks[accountId],
				Presence = mServer.Social.PresenceOf(accountId), AvatarDBID = meta != null ? meta.GetCurrentAvatarDBID() : 0,
				PlayerLevel = meta != null ? (uint)meta.PlayerLevel : 0, RankedScore = meta != null ? (uint)meta.RankedScore : 0,
			};
		}

		/// <summary>A notice of the operation in the guild's chat room.</summary>
		void Notice(Guild guild, eGuildOperationType operation, ulong actorId, string actee)
		{
			mServer.Chat.Post(guild.ChatRoomID, new ChatEntryGuildOperationForNetwork { OpType = operation, ActorName = NameOf(actorId), ActeeName = actee });
		}

		/// <summary>The player's guild and roster; a member then enters the guild's chat room.</summary>
		void GetMyGuild(ulong accountId, RequestGetMyGuild request)
		{
			Guild guild = GuildOf(accountId);
			ResponseGetMyGuild response = new ResponseGetMyGuild { Status = eGuildOperationStatus.Success };
			if (guild != null)
			{
				response.GuildDetail = DetailOf(guild);
				response.Roster.AddRange(guild.Ranks.Keys.Select(m => EntryOf(guild, m)));
			}
			Send(accountId, response);
			if (guild != null)
				mServer.Chat.Join(accountId, guild.ChatRoomID);
		}

		bool IsFreeName(string name)
		{
			string reason;
			return FPlayerMeta.IsValidUsername(name, out reason) && !mGuilds.Any(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		bool IsFreeTag(string tag)
		{
			return !string.IsNullOrEmpty(tag) && tag.Length <= FPageGuildCreate.cMaxTagLength && tag.All(char.IsLetterOrDigit) && !mGuilds.Any(g => string.Equals(g.Tag, tag, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>A player in no guild founds one with a free name and tag and leads it.</summary>
		void CreateGuild(ulong accountId, RequestCreateGuild request)
		{
			bool created = GuildOf(accountId) == null && IsFreeName(request.GuildName) && IsFreeTag(request.GuildTag);
			Send(accountId, new ResponseCreateGuild { Status = created ? eGuildOperationStatus.Success : eGuildOperationStatus.Failed });
			if (!created)
				return;
			Guild guild = new Guild { ID = ++mLastID, Name = request.GuildName, Tag = request.GuildTag, OpenStatus = request.OpenStatus };
			guild.ChatRoomID = mServer.Chat.CreateGuildRoom(guild.ID);
			mGuilds.Add(guild);
			JoinGuild(guild, accountId, eGuildMemberRank.Leader);
		}

		/// <summary>
		/// The player joins: its applications end, it is told (and asks for its guild), the members get its
		/// entry and the new count, and the room a notice.
		/// </summary>
		void JoinGuild(Guild guild, ulong accountId, eGuildMemberRank rank)
		{
			foreach (Application application in mApplications.Where(a => a.AccountID == accountId).ToList())
				EndApplication(accountId, application.Info.ApplicationID, false);
			guild.Ranks[accountId] = rank;
			Send(accountId, new PushJoinedGuild());
			ToMembers(guild, new PushGuildMemberEntryAdded { MemberEntry = EntryOf(guild, accountId) }, accountId);
			ToMembers(guild, new PushGuildDetailUpdate { GuildDetail = DetailOf(guild) }, accountId);
			Notice(guild, eGuildOperationType.Joined, accountId, string.Empty);
		}

		/// <summary>
		/// An open guild takes the player at once; one accepting applications gets an application its leader and
		/// officers see. A player in a guild, a full or closed guild, or a second application are refused.
		/// </summary>
		void ApplyToGuild(ulong accountId, RequestApplyToGuild request)
		{
			Guild guild = mGuilds.FirstOrDefault(g => string.Equals(g.Name, request.GuildName, StringComparison.OrdinalIgnoreCase));
			eGuildOperationStatus status = guild == null ? eGuildOperationStatus.UnknownGuild
				: GuildOf(accountId) != null || !TakesNewMembers(guild) || mApplications.Any(a => a.AccountID == accountId && a.Info.GuildID == guild.ID) ? eGuildOperationStatus.Failed
				: eGuildOperationStatus.Success;
			Send(accountId, new ResponseApplyToGuild { Status = status });
			if (status != eGuildOperationStatus.Success)
				return;
			if (guild.OpenStatus == eGuildOpenStatus.Open)
			{
				JoinGuild(guild, accountId, eGuildMemberRank.Member);
				return;
			}
			Application application = new Application { AccountID = accountId, Info = new GuildApplication { ApplicationID = ++mLastID, GuildID = guild.ID, GuildName = guild.Name, GuildTag = guild.Tag, PlayerName = NameOf(accountId) } };
			mApplications.Add(application);
			Send(OfficersOf(guild).Concat(new[] { accountId }), new PushGuildApplicationAdded { AddedApplication = application.Info });
		}

		/// <summary>
		/// The applicant cancels its application, or (rejected) the guild's leader or an officer turns it down;
		/// the applicant and the guild's leader and officers are told.
		/// </summary>
		void EndApplication(ulong accountId, ulong applicationId, bool rejected)
		{
			Application application = mApplications.FirstOrDefault(a => a.Info.ApplicationID == applicationId);
			Guild guild = application != null ? mGuilds.First(g => g.ID == application.Info.GuildID) : null;
			if (application == null || (rejected ? !OfficersOf(guild).Contains(accountId) : application.AccountID != accountId))
				return;
			mApplications.Remove(application);
			Send(OfficersOf(guild).Concat(new[] { application.AccountID }), rejected ? (BotNetMessage)new PushGuildApplicationRejected { ApplicationID = applicationId } : new PushGuildApplicationCancelled { ApplicationID = applicationId });
		}

		void AcceptGuildApplication(ulong accountId, RequestAcceptGuildApplication request)
		{
			Application application = mApplications.FirstOrDefault(a => a.Info.ApplicationID == request.ApplicationID);
			Guild guild = GuildOf(accountId);
			Send(accountId, new ResponseAcceptGuildApplication());
			if (application != null && guild != null && application.Info.GuildID == guild.ID && OfficersOf(guild).Contains(accountId) && GuildOf(application.AccountID) == null && guild.Ranks.Count < FGuildManager.cMaxMemberCount)
				JoinGuild(guild, application.AccountID, eGuildMemberRank.Member);
		}

		/// <summary>
		/// The leader or an officer promotes (step 1) or demotes (step -1) another member between member and
		/// officer; nobody becomes or stops being leader this way.
		/// </summary>
		void ChangeRank(ulong accountId, ulong targetId, int step)
		{
			Guild guild = GuildOf(accountId);
			if (guild == null || targetId == accountId || !guild.Ranks.ContainsKey(targetId) || guild.Ranks[accountId] == eGuildMemberRank.Member || guild.Ranks[targetId] == eGuildMemberRank.Leader)
				return;
			eGuildMemberRank rank = guild.Ranks[targetId] + step;
			if (rank < eGuildMemberRank.Member || rank > eGuildMemberRank.Officer)
				return;
			guild.Ranks[targetId] = rank;
			ToMembers(guild, new PushGuildMemberEntryUpdated { MemberEntry = EntryOf(guild, targetId) });
			Notice(guild, step > 0 ? eGuildOperationType.Promoted : eGuildOperationType.Demoted, accountId, NameOf(targetId));
		}

		/// <summary>The leader hands the lead to another member and becomes an officer.</summary>
		void AssignGuildLeader(ulong accountId, RequestAssignGuildLeader request)
		{
			Guild guild = GuildOf(accountId);
			Send(accountId, new ResponseAssignGuildLeader());
			ulong targetId = request.TargetAccountSUID;
			if (guild == null || guild.Ranks[accountId] != eGuildMemberRank.Leader || targetId == accountId || !guild.Ranks.ContainsKey(targetId))
				return;
			guild.Ranks[targetId] = eGuildMemberRank.Leader;
			guild.Ranks[accountId] = eGuildMemberRank.Officer;
			ToMembers(guild, new PushGuildMemberEntryUpdated { MemberEntry = EntryOf(guild, targetId) });
			ToMembers(guild, new PushGuildMemberEntryUpdated { MemberEntry = EntryOf(guild, accountId) });
			Notice(guild, eGuildOperationType.LeaderAssigned, accountId, NameOf(targetId));
		}

		/// <summary>The leader or an officer removes a member or officer.</summary>
		void RemoveGuildMember(ulong accountId, RequestRemoveGuildMember request)
		{
			Guild guild = GuildOf(accountId);
			Send(accountId, new ResponseRemoveGuildMember());
			ulong targetId = request.TargetAccountSUID;
			if (guild == null || targetId == accountId || guild.Ranks[accountId] == eGuildMemberRank.Member || !guild.Ranks.ContainsKey(targetId) || guild.Ranks[targetId] == eGuildMemberRank.Leader)
				return;
			RemoveMember(guild, targetId);
			Notice(guild, eGuildOperationType.Kicked, accountId, NameOf(targetId));
		}

		/// <summary>A member leaves; the leader may only leave a guild it is alone in, which then ends.</summary>
		void LeaveGuild(ulong accountId, RequestLeaveGuild request)
		{
			Guild guild = GuildOf(accountId);
			Send(accountId, new ResponseLeaveGuild());
			if (guild == null || (guild.Ranks[accountId] == eGuildMemberRank.Leader && guild.Ranks.Count > 1))
				return;
			RemoveMember(guild, accountId);
			if (guild.Ranks.Count > 0)
				Notice(guild, eGuildOperationType.Left, accountId, string.Empty);
		}

		/// <summary>The player is out: told so and out of the guild's room; the members are told; the player's hosted match ends; an empty guild ends.</summary>
		void RemoveMember(Guild guild, ulong accountId)
		{
			foreach (FriendlyGameInfo game in mFriendlyGames.Where(f => f.HostSUID == accountId).ToList())
				EndFriendlyGame(guild, game, eFriendlyGameRequestStatus.Cancelled);
			guild.Ranks.Remove(accountId);
			Send(accountId, new PushLeftGuild());
			mServer.Chat.LeaveGuildRoom(accountId);
			ToMembers(guild, new PushGuildMemberEntryRemoved { RemovedPlayerAccountSUID = accountId });
			ToMembers(guild, new PushGuildDetailUpdate { GuildDetail = DetailOf(guild) });
			if (guild.Ranks.Count == 0)
				EndGuild(guild);
		}

		void EndGuild(Guild guild)
		{
			mGuilds.Remove(guild);
			mServer.Chat.RemoveRoom(guild.ChatRoomID);
			foreach (Application application in mApplications.Where(a => a.Info.GuildID == guild.ID).ToList())
			{
				mApplications.Remove(application);
				Send(application.AccountID, new PushGuildApplicationRejected { ApplicationID = application.Info.ApplicationID });
			}
			mDonationRequests.RemoveAll(d => d.GuildID == guild.ID);
			mFriendlyGames.RemoveAll(f => f.GuildID == guild.ID);
		}

		void DisbandGuild(ulong accountId, RequestDisbandGuild request)
		{
			Guild guild = GuildOf(accountId);
			Send(accountId, new ResponseDisbandGuild());
			if (guild == null || guild.Ranks[accountId] != eGuildMemberRank.Leader)
				return;
			foreach (ulong member in guild.Ranks.Keys.ToList())
			{
				Send(member, new PushGuildDisbanded());
				mServer.Chat.LeaveGuildRoom(member);
			}
			guild.Ranks.Clear();
			EndGuild(guild);
		}

		void SetGuildMOTD(ulong accountId, RequestSetGuildMOTD request)
		{
			Guild guild = GuildOf(accountId);
			Send(accountId, new ResponseSetGuildMOTD());
			if (guild == null || guild.Ranks[accountId] == eGuildMemberRank.Member)
				return;
			guild.MOTD = request.MOTD ?? string.Empty;
			ToMembers(guild, new PushGuildMOTD { MOTD = guild.MOTD });
		}

		void ChangeGuildOpenStatus(ulong accountId, RequestChangeGuildOpenStatus request)
		{
			Guild guild = GuildOf(accountId);
			Send(accountId, new ResponseChangeGuildOpenStatus());
			if (guild == null || guild.Ranks[accountId] != eGuildMemberRank.Leader)
				return;
			guild.OpenStatus = request.NewOpenStatus;
			ToMembers(guild, new PushGuildDetailUpdate { GuildDetail = DetailOf(guild) });
			Notice(guild, eGuildOperationType.OpenStatusChanged, accountId, ((int)guild.OpenStatus).ToString());
		}

		List<Donation> DonationsOf(ulong accountId)
		{
			List<Donation> donations;
			if (!mDonations.TryGetValue(accountId, out donations))
				mDonations[accountId] = donations = new List<Donation>();
			return donations;
		}

		/// <summary>The guild's open requests (not yet expired), the player's own, and what the player gave.</summary>
		void GetMyGuildDonations(ulong accountId, RequestGetMyGuildDonations request)
		{
			Guild guild = GuildOf(accountId);
			List<DonationRequest> open = mDonationRequests.Where(d => guild != null && d.GuildID == guild.ID && d.Request.ExpiresOn > DateTime.UtcNow).Select(d => d.Request).ToList();
			Send(accountId, new ResponseGetMyGuildDonations { Status = guild != null ? eGuildOperationStatus.Success : eGuildOperationStatus.NotInGuild,
				Requests = open, MyRequests = open.Where(r => r.PlayerID == accountId).ToList(), MyDonations = DonationsOf(accountId).ToList() });
		}

		/// <summary>A member asks the guild for shards of a card, one open request at a time; the members see it.</summary>
		void CreateGuildDonation(ulong accountId, RequestCreateGuildDonation request)
		{
			Guild guild = GuildOf(accountId);
			eGuildOperationStatus status = guild == null ? eGuildOperationStatus.NotInGuild
				: FMeta.GetMaxDonationAmount(request.ItemID) <= 0 ? eGuildOperationStatus.Donation_BadItem
				: mDonationRequests.Any(d => d.Request.PlayerID == accountId && d.Request.ExpiresOn > DateTime.UtcNow) ? eGuildOperationStatus.Donation_RequestPending
				: eGuildOperationStatus.Success;
			Send(accountId, new ResponseCreateGuildDonation { Status = status });
			if (status != eGuildOperationStatus.Success)
				return;
			DateTime now = DateTime.UtcNow;
			DonationEntry entry = new DonationEntry { GuildID = guild.ID, Request = new DonationRequest { DonationID = ++mLastID, PlayerID = accountId, ItemID = request.ItemID, CreatedOn = now, ExpiresOn = now.AddHours(cDonationRequestHours) } };
			mDonationRequests.Add(entry);
			ToMembers(guild, new PushGuildDonationUpdate { UpdatedDonation = entry.Request });
		}

		/// <summary>
		/// Another member gives shards of a card of the requested card's rarity: they leave the giver's profile
		/// and the asker's profile gains shards of the requested card, both told by an inventory push; the
		/// members see the request's new count and the room a notice. Each giver gives to a request once,
		/// within the rolling cap, and a request takes no more than its rarity's cap.
		/// </summary>
		void ContributeToDonation(ulong accountId, RequestContributeToDonation request)
		{
			DonationEntry entry = mDonationRequests.FirstOrDefault(d => d.Request.DonationID == request.DonationID);
			Guild guild = GuildOf(accountId);
			FSimProtoCard given = FSimProtoCardManager.GetProtoCardByDBID(request.ItemDonated);
			FPlayerMeta giver = MetaOf(accountId);
			int owned = 0;
			if (given != null && giver != null)
				giver.Shards.TryGetValue(given.Name, out owned);
			List<Donation> donations = DonationsOf(accountId);
			int amount = request.AmountDonated;
			int recent = donations.Where(d => DateTime.UtcNow - d.CreatedOn < FMeta.GetPlayerRollingDonationTimeout()).Sum(d => d.CurrentCount);
			eGuildOperationStatus status = entry == null || entry.Request.ExpiresOn <= DateTime.UtcNow ? eGuildOperationStatus.Donation_NoRequest
				: guild == null || guild.ID != entry.GuildID ? eGuildOperationStatus.Donation_BadGuild
				: entry.Request.PlayerID == accountId || amount <= 0 ? eGuildOperationStatus.Donation_DonationFailed
				: given == null ? eGuildOperationStatus.Donation_InvalidItem
				: !FMeta.CanDonateShardTypes(given, FSimProtoCardManager.GetProtoCardByDBID(entry.Request.ItemID)) ? eGuildOperationStatus.Donation_IncongruentTypes
				: owned < amount ? eGuildOperationStatus.Donation_NoItem
				: entry.Request.CurrentCount + amount > FMeta.GetMaxDonationAmount(entry.Request.ItemID) ? eGuildOperationStatus.Donation_RequestAlreadyFulfilled
				: donations.Any(d => d.DonationID == request.DonationID) ? eGuildOperationStatus.Donation_AlreadyDonated
				: recent + amount > FMeta.GetPlayerRollingDonationCap() ? eGuildOperationStatus.Donation_AtRollingCap
				: eGuildOperationStatus.Success;
			Send(accountId, new ResponseContributeToDonation { Status = status });
			if (status != eGuildOperationStatus.Success)
				return;
			FSimProtoCard requested = FSimProtoCardManager.GetProtoCardByDBID(entry.Request.ItemID);
			ulong askerId = entry.Request.PlayerID;
			giver.RemoveShard(given.Name, amount);
			MetaOf(askerId).AddShard(requested.Name, amount);
			entry.Request.CurrentCount += amount;
			donations.Add(new Donation { DonationID = entry.Request.DonationID, CurrentCount = amount, CreatedOn = DateTime.UtcNow });
			Send(accountId, new PushInventoryUpdate { Changes = { new InventoryUpdateDelta { ItemName = "Shard." + given.DBID, Amount = -amount } } });
			Send(askerId, new PushInventoryUpdate { Changes = { new InventoryUpdateDelta { ItemName = "Shard." + requested.DBID, Amount = amount } } });
			ToMembers(guild, new PushGuildDonationUpdate { UpdatedDonation = entry.Request });
			mServer.Chat.Post(guild.ChatRoomID, new ChatEntryDonationNoticeForNetwork { ShardType = given.DBID, DonationAmount = amount, DonorName = NameOf(accountId), RecipientName = NameOf(askerId) });
		}

		/// <summary>A member in no other open match hosts one; the guild's members see it.</summary>
		void HostFriendlyGame(ulong accountId, RequestHostFriendlyGame request)
		{
			Guild guild = GuildOf(accountId);
			bool hosted = guild != null && !mFriendlyGames.Any(f => f.HostSUID == accountId);
			Send(accountId, new ResponseHostFriendlyGame { Status = hosted ? eGuildOperationStatus.Success : eGuildOperationStatus.Failed });
			if (!hosted)
				return;
			FriendlyGameInfo game = new FriendlyGameInfo { DocID = Guid.NewGuid(), GuildID = guild.ID, HostSUID = accountId, HostDeckName = request.HostDeckName ?? string.Empty };
			mFriendlyGames.Add(game);
			ToMembers(guild, new PushFriendlyGameRequestUpdate { Status = eFriendlyGameRequestStatus.Created, FriendlyGame = game });
		}

		void CancelFriendlyGame(ulong accountId, RequestCancelFriendlyGame request)
		{
			FriendlyGameInfo game = mFriendlyGames.FirstOrDefault(f => f.DocID == request.DocID && f.HostSUID == accountId);
			Send(accountId, new ResponseCancelFriendlyGame { Status = game != null ? eGuildOperationStatus.Success : eGuildOperationStatus.Failed });
			if (game != null)
				EndFriendlyGame(GuildOf(accountId), game, eFriendlyGameRequestStatus.Cancelled);
		}

		/// <summary>Another member of the host's guild takes the open match: it is no longer open and both go to the game server.</summary>
		void AcceptFriendlyGame(ulong accountId, RequestAcceptFriendlyGame request)
		{
			FriendlyGameInfo game = mFriendlyGames.FirstOrDefault(f => f.DocID == request.DocID);
			Guild guild = GuildOf(accountId);
			bool accepted = game != null && guild != null && game.GuildID == guild.ID && game.HostSUID != accountId;
			Send(accountId, new ResponseAcceptFriendlyGame { Status = accepted ? eGuildOperationStatus.Success : eGuildOperationStatus.Failed });
			if (!accepted)
				return;
			game.GuestSUID = accountId;
			EndFriendlyGame(guild, game, eFriendlyGameRequestStatus.Accepted);
		}

		/// <summary>The match is no longer open: the members are told (its host's client hands them to the game server when accepted) and the room gets a notice.</summary>
		void EndFriendlyGame(Guild guild, FriendlyGameInfo game, eFriendlyGameRequestStatus status)
		{
			mFriendlyGames.Remove(game);
			ToMembers(guild, new PushFriendlyGameRequestUpdate { Status = status, FriendlyGame = game });
			mServer.Chat.Post(guild.ChatRoomID, new ChatEntryFriendlyGameNoticeForNetwork { Status = status, HostName = NameOf(game.HostSUID), GuestName = game.GuestSUID != 0 ? NameOf(game.GuestSUID) : string.Empty });
		}
	}
}
