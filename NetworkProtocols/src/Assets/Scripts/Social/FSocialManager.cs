/*
 * Fronts the client's social features. It owns a Facebook manager and a friends manager, passes
 * their change notices on through its own events, and routes incoming server messages.
 * OnBotNetMessage first tries its own handler table, which handles only the social-reward push,
 * then offers the message to the friends manager and then to the Facebook manager. Pushed rewards
 * collect in SocialRewards with no repeated reward IDs, and ShowSocialRewardsPage passes them to
 * the HUD one at a time. Init has to run before sub-manager changes reach this manager's
 * listeners. Each Send method builds one request and sends it only when the meta connection allows
 * it.
 */
using System; 
using System.Collections.Generic;
using System.Linq;

using ValterenTangoConversions;
using NetworkProtocols;
using UnityEngine;
using TangoMeta;
using FB = Assets.Scripts.Facebook;

namespace Assets.Scripts.Social
{
	public class FSocialManager
	{
		/// <summary>
		/// Keyed by the message's exact runtime type, since lookup uses GetType, so a subclass of a
		/// registered message type finds no entry.
		/// </summary>
		private Dictionary<Type, System.Action<BotNetMessage>> mMessageHandlers = new Dictionary<Type, System.Action<BotNetMessage>>();

		public FSocialManager()
		{
			this.FacebookManager = new FB.FFacebookManager();
			this.FriendsManager = new FFriendsManager();

			this.SocialRewards = new List<PlayerSocialReward>();

			this.mMessageHandlers.Add(typeof(PushPlayerSocialRewardAvailable), this.Handle_PushPlayerSocialRewardAvailable);
		}

		public List<PlayerSocialReward> SocialRewards { get; set; }

		public bool HasFriends
		{
			get
			{
				return this.FriendsManager.Friends != null && this.FriendsManager.Friends.Count > 0;
			}
		}

		public bool HasFriendRequests
		{
			get
			{
				return this.FriendsManager.FriendRequests != null && this.FriendsManager.FriendRequests.Count > 0;
			}
		}

		public bool IsFacebookLoggedIn
		{
			get
			{
				return this.FacebookManager.IsLoggedIn;
			}
		}

		public bool HasFacebookID
		{
			get
			{
				// A Facebook ID of zero counts as no ID, both here and in the filter in
				// GetFriends.
				return this.FacebookManager.FacebookID != 0;
			}
		}

		FFriendsManager FriendsManager
		{
			get;
			set;
		}

		FB.FFacebookManager FacebookManager
		{
			get;
			set;
		}

		event System.Action OnFacebookStateChanged;

		event System.Action OnFriendsChanged;

		event System.Action OnSocialRewardsChanged;

		public void Init()
		{
			this.FacebookManager.Init();

			// The sub-managers raise this manager's events as they stand when a change comes, so
			// listeners added after Init are told too.
			this.FacebookManager.AddOnFacebookDataChanged(() => { if (this.OnFacebookStateChanged != null) this.OnFacebookStateChanged(); });
			this.FacebookManager.AddOnFriendsChanged(() => { if (this.OnFriendsChanged != null) this.OnFriendsChanged(); });

			// Both sub-managers feed the same OnFriendsChanged event, so its listeners hear friend
			// changes from either source.
			this.FriendsManager.AddOnFriendsChanged(() => { if (this.OnFriendsChanged != null) this.OnFriendsChanged(); });

			//Cross manager functionality
			this.FriendsManager.AddOnFriendAdded(this.FacebookManager.OnFriendAdded);
		}

		/// <summary>
		/// Returns true when some handler claims the message. This manager's own table is checked
		/// first, then the friends manager, then the Facebook manager, and || stops at the first
		/// one that returns true.
		/// </summary>
		public bool OnBotNetMessage(BotNetMessage message)
		{
			Type type = message.GetType();
			if(mMessageHandlers.ContainsKey(type))
			{
				mMessageHandlers[type](message);
				return true;
			}

			if(this.FriendsManager.OnBotNetMessage(message) ||
			   this.FacebookManager.OnBotNetMessage(message))
			{
				return true;
			}

			return false;
		}

		public void AddOnFriendPresenceChanged(System.Action<FriendPresenceChanged> action)
		{
			this.FriendsManager.AddOnFriendPresenceChanged(action);
		}

		public void AddOnFacebookStateChanged(System.Action action)
		{
			// Removing before adding keeps a handler from being subscribed twice, so repeated Add
			// calls with the same delegate still fire it once per event.
			this.OnFacebookStateChanged -= action;
			this.OnFacebookStateChanged += action;
		}

		public void AddOnFriendsChanged(System.Action action)
		{
			this.OnFriendsChanged -= action;
			this.OnFriendsChanged += action;
		}

		public void AddOnSocialRewardsChanged(System.Action action)
		{
			this.OnSocialRewardsChanged -= action;
			this.OnSocialRewardsChanged += action;
		}

		public void ShowSocialRewardsPage()
		{
			// Takes only the oldest pending reward, so each call shows at most one page. Listeners
			// are told even when the list was already empty.
			PlayerSocialReward playerSocialReward = this.SocialRewards.FirstOrDefault();

			if(playerSocialReward != null)
			{
				this.SocialRewards.Remove(playerSocialReward);

				FApp.HUD.PageSocialReward.SetSocialReward(playerSocialReward);

				FApp.HUD.PushPage(FApp.HUD.PageSocialReward, true, false);
			}

			if(this.OnSocialRewardsChanged != null)
			{
				this.OnSocialRewardsChanged();
			}
		}

		public void LogIntoFacebook()
		{
			// Any matchmaking or friendly-game hosting is cancelled before the Facebook login flow
			// starts.
			CancelMatchmakingAndFriendlyGameHosting();

			this.FacebookManager.LoginAndSyncSpitfire();
		}

		public void DisconnectFacebookAccount()
		{
			this.FacebookManager.DisconnectAndSync();
		}

		private void CancelMatchmakingAndFriendlyGameHosting()
		{
			// With no server game manager there is nothing to cancel, so it returns quietly.
			if(FApp.ServerGameManager == null)
			{
				return;
			}

			if(FApp.ServerGameManager.CurrentState == GameServerState.Matchmaking ||
			   FApp.ServerGameManager.CurrentState == GameServerState.HostingFriendlyGame)
			{
				FApp.ServerGameManager.Cancel();
			}
		}

		public void LogOut()
		{
			this.FacebookManager.LogOut();
		}

		public void ShowAppRequestDialog()
		{
			CancelMatchmakingAndFriendlyGameHosting();

			this.FacebookManager.ShowAppRequestDialog();
		}

		public List<FriendRequestItem> GetFriendRequests()
		{
			return FriendsManager.FriendRequests;
		}

		public List<FriendItem> GetFriends()
		{
			// ToList builds a new list, so the RemoveAll below leaves the friends manager's own
			// list untouched.
			List<FriendItem> friends = this.FriendsManager.Friends.ToList();

			if(!this.IsFacebookLoggedIn)
			{
				//If you're not logged in, then no friends should be on your facebook friends list
				friends.RemoveAll(x => x.FacebookID != 0);
			}

			return friends;
		}

		public SocialPlayerData GetMySocialPlayerData()
		{
			SocialPlayerData socialPlayerData = new SocialPlayerData();

			socialPlayerData.AccountSUID = FApp.MetaConnection.GetAccountId();
			socialPlayerData.FacebookName = FacebookManager.FacebookName;
			socialPlayerData.FacebookID = FacebookManager.FacebookID;

			return socialPlayerData;
		}

		public SocialPlayerData GetFacebookDataFor(ulong facebpplOD)
		{
			// FirstOrDefault returns null when no Facebook friend has that ID.
			return this.FacebookManager.Friends.FirstOrDefault(x => x.FacebookID == facebpplOD);
		}

		public void SendRequestCreateFriendRequestByName(string name)
		{
			// Each Send method checks CanSendMessage(true) first and returns without sending
			// anything when it fails.
			if(!FApp.MetaConnection.CanSendMessage(true))
			{
				return;
			}

			RequestCreateFriendRequestByName message = new RequestCreateFriendRequestByName();

			message.PlayerName = name;

			FApp.MetaConnection.SendMessageToServer(message);
		}

		public void SendRequestGetFriends()
		{
			if(!FApp.MetaConnection.CanSendMessage(true))
			{
				return;
			}

			RequestGetFriends message = new RequestGetFriends();

			FApp.MetaConnection.SendMessageToServer(message);
		}

		public void SendRequestGetFriendRequests()
		{
			if(!FApp.MetaConnection.CanSendMessage(true))
			{
				return;
			}

			RequestGetFriendRequests message = new RequestGetFriendRequests();

			FApp.MetaConnection.SendMessageToServer(message);
		}

		public void SendAcceptFriendRequest(ulong accountSUID)
		{
			if(!FApp.MetaConnection.CanSendMessage(true))
			{
				return;
			}

			RequestAcceptFriendRequest message = new RequestAcceptFriendRequest();

			message.AccountSUID = accountSUID;

			FApp.MetaConnection.SendMessageToServer(message);
		}

		public SocialPlayerData GetFacebookData(ulong accountSUID)
		{
			// List.Find returns null when no Facebook friend has that account ID.
			return this.FacebookManager.Friends.Find(x => x.AccountSUID == accountSUID);
		}

		public void SendDenyFriendRequest(ulong accountSUID)
		{
			if(!FApp.MetaConnection.CanSendMessage(true))
			{
				return;
			}

			RequestDenyFriendRequest message = new RequestDenyFriendRequest();

			message.AccountSUID = accountSUID;

			FApp.MetaConnection.SendMessageToServer(message);
		}

		public void SendRemoveFriend(ulong accountSUID)
		{
			if(!FApp.MetaConnection.CanSendMessage(true))
			{
				return;
			}

			RequestDeleteFriend message = new RequestDeleteFriend();

			message.AccountSUID = accountSUID;

			FApp.MetaConnection.SendMessageToServer(message);
		}

		void Handle_PushPlayerSocialRewardAvailable(BotNetMessage obj)
		{
			PushPlayerSocialRewardAvailable message = (PushPlayerSocialRewardAvailable)obj;

			for(int i = 0; i < message.Rewards.Count; ++i)
			{
				// Adds only rewards whose RewardID is not already pending, including those added
				// earlier in this same push. For example, pending IDs {1, 2} plus a push of {2, 3,
				// 3} leaves {1, 2, 3}.
				if(this.SocialRewards.All(x => x.RewardID != message.Rewards[i].RewardID))
				{
					this.SocialRewards.Add(message.Rewards[i]);
				}
			}

			// Listeners are told even when the push added nothing new.
			if(this.OnSocialRewardsChanged != null)
			{
				this.OnSocialRewardsChanged();
			}
		}
	}
}
