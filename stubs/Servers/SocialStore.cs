// Stand-in for the social side of the game's meta server (with GuildStore and ChatRooms): friends, friend requests, Facebook links and social
// rewards, kept in memory per account. It answers the client's friend and Facebook requests and pushes to the
// signed-in accounts concerned: a friend request, a new or removed friend, a friend's presence, a friend's rare
// card, a reward for an accepted invite.
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkProtocols;
using TangoMeta;
using TangoSim;

namespace TangoServers
{
	/// <summary>
	/// A part of the meta server that keeps its own records (with the accounts, so they outlive a server restart) and
	/// answers the NetworkProtocols requests it knows, by type, through the server it is attached to.
	/// </summary>
	public abstract class BotNetStore
	{
		protected MetaServer mServer;
		readonly Dictionary<Type, Action<ulong, BotNetMessage>> mHandlers = new Dictionary<Type, Action<ulong, BotNetMessage>>();

		public virtual void Attach(MetaServer server) { mServer = server; }

		/// <summary>Answers a request this store handles (false for any other).</summary>
		public bool Handle(ulong accountId, BotNetMessage message)
		{
			Action<ulong, BotNetMessage> handler;
			if (!mHandlers.TryGetValue(message.GetType(), out handler))
				return false;
			handler(accountId, message);
			return true;
		}

		protected void On<T>(Action<ulong, T> handler) where T : BotNetMessage { mHandlers[typeof(T)] = (id, message) => handler(id, (T)message); }

		protected void Send(ulong accountId, BotNetMessage message) { mServer.SendToAccount(accountId, message); }

		/// <summary>Pushes the message to each of the accounts.</summary>
		protected void Send(IEnumerable<ulong> accountIds, BotNetMessage message)
		{
			foreach (ulong accountId in accountIds.ToList())
				Send(accountId, message);
		}

		/// <summary>The name the player goes by (empty before one is chosen).</summary>
		protected static string NameOf(MetaAccountStore.Account account)
		{
			return (account.PlayerMeta != null ? account.PlayerMeta.UserName : account.Info.Username) ?? string.Empty;
		}

		protected string NameOf(ulong accountId) { return NameOf(mServer.Store.Get(accountId)); }

		/// <summary>The account's profile (null before its first batch).</summary>
		protected FPlayerMeta MetaOf(ulong accountId) { return mServer.Store.Get(accountId).PlayerMeta; }
	}

	public class SocialStore : BotNetStore
	{
		/// <summary>A card of a rarity whose DBID is above this is rare enough to tell friends of.</summary>
		const int cRareCardRarityDBID = 3;

		class Player
		{
			public readonly List<ulong> Friends = new List<ulong>();
			/// <summary>The accounts that asked to be friends, oldest first.</summary>
			public readonly List<ulong> Requests = new List<ulong>();
			public ulong FacebookID;
			/// <summary>The Facebook IDs of the player's Facebook friends, as the client last named them.</summary>
			public List<ulong> FacebookFriendIDs = new List<ulong>();
			/// <summary>Every reward given, claimed or not.</summary>
			public readonly List<PlayerSocialReward> Rewards = new List<PlayerSocialReward>();
			/// <summary>The cards the profile held after its last batch (null before the first).</summary>
			public HashSet<string> Cards;
			public bool Online;
		}

		readonly Dictionary<ulong, Player> mPlayers = new Dictionary<ulong, Player>();
		ulong mLastRewardID;

		public SocialStore()
		{
			On<RequestGetFriends>((id, request) => Send(id, new ResponseGetFriends { Friends = FriendsOf(id) }));
			On<RequestGetFriendRequests>((id, request) => Send(id, new ResponseGetFriendRequests { FriendRequests = Get(id).Requests.Select(RequestItemOf).ToList() }));
			On<RequestCreateFriendRequestByName>(CreateFriendRequest);
			On<RequestAcceptFriendRequest>(AcceptFriendRequest);
			On<RequestDenyFriendRequest>((id, request) => Send(id, new ResponseDenyFriendRequest { AccountSUID = request.AccountSUID,
				Status = Get(id).Requests.Remove(request.AccountSUID) ? eDenyFriendRequestStatus.DenyFriendRequestStatus_Success : eDenyFriendRequestStatus.DenyFriendRequestStatus_Failure }));
			On<RequestDeleteFriend>(DeleteFriend);
			On<RequestConnectFacebookAccount>(ConnectFacebookAccount);
			On<RequestAppInviteAccepted>(AppInviteAccepted);
			On<RequestCheckForPlayerSocialRewards>((id, request) => Send(id, new PushPlayerSocialRewardAvailable { Rewards = UnclaimedRewards(id) }));
		}

		public override void Attach(MetaServer server)
		{
			base.Attach(server);
			server.PresenceChanged += OnPresenceChanged;
			server.BatchRun += OnBatchRun;
		}

		public ePlayerPresence PresenceOf(ulong accountId) { return Get(accountId).Online ? ePlayerPresence.PlayerPresence_Online : ePlayerPresence.PlayerPresence_Offline; }

		public IEnumerable<ulong> OnlineAccounts { get { return mPlayers.Where(p => p.Value.Online).Select(p => p.Key); } }

		Player Get(ulong accountId)
		{
			Player player;
			if (!mPlayers.TryGetValue(accountId, out player))
				mPlayers[accountId] = player = new Player();
			return player;
		}

		/// <summary>The accounts linked to the player's Facebook friends that are not friends made in the game.</summary>
		IEnumerable<ulong> FacebookFriendsOf(ulong accountId)
		{
			Player player = Get(accountId);
			return mPlayers.Where(p => p.Value.FacebookID != 0 && player.FacebookFriendIDs.Contains(p.Value.FacebookID) && !player.Friends.Contains(p.Key)).Select(p => p.Key).ToList();
		}

		/// <summary>The player's friends made in the game and its linked Facebook friends: those told of its presence and rare cards.</summary>
		IEnumerable<ulong> EveryFriendOf(ulong accountId) { return Get(accountId).Friends.Concat(FacebookFriendsOf(accountId)); }

		List<FriendItem> FriendsOf(ulong accountId)
		{
			return Get(accountId).Friends.Select(f => FriendItemOf(f, false)).Concat(FacebookFriendsOf(accountId).Select(f => FriendItemOf(f, true))).ToList();
		}

		FriendItem FriendItemOf(ulong accountId, bool facebookFriend)
		{
			MetaAccountStore.Account account = mServer.Store.Get(accountId);
			FPlayerMeta meta = account.PlayerMeta;
			GuildStore.Guild guild = mServer.Guilds.GuildOf(accountId);
			return new FriendItem
			{
				GuildName = guild != null ? guild.Name : string.Empty,
				GuildTag = guild != null ? guild.Tag : string.Empty,
				AccountSUID = accountId,
				FacebookID = facebookFriend ? Get(accountId).FacebookID : 0,
				PlayerName = NameOf(account),
				Level = meta != null ? meta.PlayerLevel : 0,
				AvatarDBID = meta != null ? meta.GetCurrentAvatarDBID() : 0,
				RankedScore = meta != null ? meta.RankedScore : 0,
				Presence = PresenceOf(accountId),
			};
		}

		FriendRequestItem RequestItemOf(ulong accountId)
		{
			FriendItem item = FriendItemOf(accountId, false);
			return new FriendRequestItem { AccountSUID = accountId, PlayerName = item.PlayerName, GuildName = item.GuildName, GuildTag = item.GuildTag, AvatarDBID = item.AvatarDBID, RankedScore = item.RankedScore };
		}

		/// <summary>The account "Name#n" names: n is its account number, Name its nickname; 0 when there is none.</summary>
		ulong FindByName(string fullName)
		{
			int hash = fullName.LastIndexOf('#');
			ulong accountId;
			if (hash < 0 || !ulong.TryParse(fullName.Substring(hash + 1), out accountId))
				return 0;
			MetaAccountStore.Account account = mServer.Store.Get(accountId);
			return account != null && string.Equals(account.Info.Username, fullName.Substring(0, hash).Trim(), StringComparison.OrdinalIgnoreCase) ? accountId : 0;
		}

		void CreateFriendRequest(ulong accountId, RequestCreateFriendRequestByName request)
		{
			ulong targetId = FindByName(request.PlayerName);
			eCreateFriendRequestStatus status = targetId == 0 ? eCreateFriendRequestStatus.CreateFriendRequestStatus_PlayerNotFound
				: targetId == accountId ? eCreateFriendRequestStatus.CreateFriendRequestStatus_CannotAddSelf
				: Get(accountId).Friends.Contains(targetId) ? eCreateFriendRequestStatus.CreateFriendRequestStatus_AlreadyFriends
				: Get(targetId).Requests.Contains(accountId) ? eCreateFriendRequestStatus.CreateFriendRequestStatus_AlreadyRequested
				: eCreateFriendRequestStatus.CreateFriendRequestStatus_Success;
			if (status == eCreateFriendRequestStatus.CreateFriendRequestStatus_Success)
			{
				Get(targetId).Requests.Add(accountId);
				FriendRequestItem item = RequestItemOf(accountId);
				Send(targetId, new FriendRequestReceived { OriginatorAccountSUID = accountId, OriginatorName = item.PlayerName, GuildName = item.GuildName, GuildTag = item.GuildTag, AvatarDBID = item.AvatarDBID, RankedScore = item.RankedScore });
			}
			Send(accountId, new ResponseCreateFriendRequestByName { Status = status });
		}

		/// <summary>Both become friends (a request the other way goes too), and each is sent the other's entry.</summary>
		void AcceptFriendRequest(ulong accountId, RequestAcceptFriendRequest request)
		{
			ulong requesterId = request.AccountSUID;
			bool accepted = Get(accountId).Requests.Remove(requesterId);
			if (accepted)
			{
				Get(requesterId).Requests.Remove(accountId);
				Get(accountId).Friends.Add(requesterId);
				Get(requesterId).Friends.Add(accountId);
			}
			Send(accountId, new ResponseAcceptFriendRequest { AccountSUID = requesterId, Status = accepted ? eAcceptFriendRequestStatus.AcceptFriendRequestStatus_Success : eAcceptFriendRequestStatus.AcceptFriendRequestStatus_Failure });
			if (!accepted)
				return;
			Send(accountId, new PushFriendUpdate { UpdatedFriendItem = FriendItemOf(requesterId, false) });
			Send(requesterId, new PushFriendUpdate { UpdatedFriendItem = FriendItemOf(accountId, false) });
		}

		void DeleteFriend(ulong accountId, RequestDeleteFriend request)
		{
			bool removed = Get(accountId).Friends.Remove(request.AccountSUID);
			Get(request.AccountSUID).Friends.Remove(accountId);
			Send(accountId, new ResponseDeleteFriend { AccountSUID = request.AccountSUID });
			if (removed)
				Send(request.AccountSUID, new FriendRemoved { FriendAccountSUID = accountId });
		}

		/// <summary>
		/// Links the account to the Facebook ID (0 unlinks), unless the account has another ID or the ID another
		/// account; answers with the linked accounts among the named Facebook friends. The profile keeps the ID.
		/// </summary>
		void ConnectFacebookAccount(ulong accountId, RequestConnectFacebookAccount request)
		{
			Player player = Get(accountId);
			ResponseConnectFacebookAccount response = new ResponseConnectFacebookAccount { Status = eFacebookOperationStatus.Success, FacebookID = request.FacebookID };
			if (request.FacebookID == 0)
				response.Status = eFacebookOperationStatus.Success_FacebookAccountDisconnected;
			else if (player.FacebookID != 0 && player.FacebookID != request.FacebookID)
				response.Status = eFacebookOperationStatus.Failure_AccountAssociatedToDifferentFacebookID;
			else if (mPlayers.Any(p => p.Key != accountId && p.Value.FacebookID == request.FacebookID))
				response.Status = eFacebookOperationStatus.Failure_FacebookIDAssociatedToDifferentAccount;
			if (response.Status == eFacebookOperationStatus.Success || response.Status == eFacebookOperationStatus.Success_FacebookAccountDisconnected)
			{
				player.FacebookID = request.FacebookID;
				player.FacebookFriendIDs = request.FacebookIDs;
				response.FacebookFriends = FacebookFriendsOf(accountId).Select(f => FriendItemOf(f, true)).ToList();
				FPlayerMeta meta = MetaOf(accountId);
				if (meta != null)
					meta.FacebookID = player.FacebookID;
			}
			Send(accountId, response);
		}

		/// <summary>The player came in through an invite: its sender (by Facebook ID) gets a reward, once per invited account.</summary>
		void AppInviteAccepted(ulong accountId, RequestAppInviteAccepted request)
		{
			KeyValuePair<ulong, Player> invitor = mPlayers.FirstOrDefault(p => p.Key != accountId && p.Value.FacebookID != 0 && p.Value.FacebookID == request.InvitorFacebookID);
			bool rewarded = invitor.Value != null && Get(accountId).FacebookID == request.InvitedFacebookID && invitor.Value.Rewards.All(r => r.InvitedAccountSUID != accountId);
			if (rewarded)
			{
				PlayerSocialReward reward = new PlayerSocialReward { RewardID = ++mLastRewardID, RewardType = eSocialRewardType.FriendInviteAccepted, InvitedAccountSUID = accountId };
				invitor.Value.Rewards.Add(reward);
				Send(invitor.Key, new PushPlayerSocialRewardAvailable { Rewards = { reward } });
			}
			Send(accountId, new ResponseAppInviteAccepted { AppRequestID = request.AppRequestID, Status = rewarded ? eSocialRewardOperationStatus.Success : eSocialRewardOperationStatus.Failure });
		}

		/// <summary>The rewards whose claim (FMetaCommandClaimSocialReward's cooldown "SocialReward.id") is not on the profile.</summary>
		List<PlayerSocialReward> UnclaimedRewards(ulong accountId)
		{
			FPlayerMeta meta = MetaOf(accountId);
			return Get(accountId).Rewards.Where(r => meta == null || meta.GetCooldown("SocialReward." + r.RewardID) == DateTime.MinValue).ToList();
		}

		void OnPresenceChanged(ulong accountId, bool online)
		{
			Player player = Get(accountId);
			if (player.Online == online)
				return;
			player.Online = online;
			FriendPresenceChanged push = new FriendPresenceChanged { AccountSUID = accountId, PlayerName = NameOf(accountId), Presence = PresenceOf(accountId) };
			Send(EveryFriendOf(accountId), push);
			mServer.Guilds.OnPresenceChanged(accountId);
		}

		/// <summary>Cards new to the profile whose rarity is rare enough are told to the player's friends.</summary>
		void OnBatchRun(ulong accountId)
		{
			FPlayerMeta meta = MetaOf(accountId);
			Player player = Get(accountId);
			if (meta == null)
				return;
			HashSet<string> cards = new HashSet<string>(meta.Cards.Where(c => c.Value > 0).Select(c => c.Key));
			List<int> rareCards = player.Cards == null ? new List<int>() : cards.Except(player.Cards).Select(FSimProtoCardManager.GetProtoCard)
				.Where(c => c != null && FSimProtoCardManager.GetCardRarity(c.Rarity) != null && FSimProtoCardManager.GetCardRarity(c.Rarity).DBID > cRareCardRarityDBID).Select(c => c.DBID).ToList();
			player.Cards = cards;
			if (rareCards.Count == 0)
				return;
			PushFriendNotifications push = new PushFriendNotifications { FriendNotifications = { new RareCardNotification { AccountID = accountId, CardDBIDs = rareCards } } };
			Send(EveryFriendOf(accountId), push);
		}
	}
}
