/*
 * Keeps local friend and friend-request lists in step with server messages and tells subscribers
 * after changes. OnBotNetMessage looks up the message's exact runtime type in a handler table
 * filled by the constructor. Each handler casts the message, changes Friends or FriendRequests,
 * and then raises OnFriendsDataChanged. Some handlers also raise OnFriendAdded or
 * OnFriendPresenceChanged, and rare-card notices go to the toast manager. Get responses replace a
 * list object outright, so code holding the old list reference stops seeing later changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkProtocols;
namespace Assets.Scripts
{
    /// <summary>
    /// Keeps the friend and request lists in step with server messages and tells listeners after
    /// each change.
    /// </summary>
    public class FFriendsManager
    {
        /// <summary>
        /// Handle_ResponseGetFriendRequests replaces this object outright. The accept, deny and
        /// received handlers change whichever list is current.
        /// </summary>
        public List<FriendRequestItem> FriendRequests;
        /// <summary>
        /// Handle_ResponseGetFriends replaces this object outright. The presence, update and
        /// removal handlers search and change whichever list is current.
        /// </summary>
        public List<FriendItem> Friends;
        /// <summary>
        /// Handlers are keyed by exact runtime type, so a message subclass has no handler and
        /// OnBotNetMessage returns false.
        /// </summary>
        private Dictionary<Type, Action<BotNetMessage>> mMessageHandlers = new Dictionary<Type, Action<BotNetMessage>>();

        /// <summary>
        /// The lists start empty so pushes that arrive before the first get response have a list to
        /// work on. Dictionary.Add throws on a repeated key, so each message type can be registered
        /// only once.
        /// </summary>
        public FFriendsManager()
        {
            Friends = new List<FriendItem>();
            FriendRequests = new List<FriendRequestItem>();

            mMessageHandlers.Add(typeof(ResponseCreateFriendRequestByName), Handle_ResponseCreateFriendRequestByName);
            mMessageHandlers.Add(typeof(ResponseGetFriends), Handle_ResponseGetFriends);
            mMessageHandlers.Add(typeof(ResponseGetFriendRequests), Handle_ResponseGetFriendRequests);
            mMessageHandlers.Add(typeof(ResponseAcceptFriendRequest), Handle_ResponseAcceptFriendRequest);
            mMessageHandlers.Add(typeof(ResponseDenyFriendRequest), Handle_ResponseDenyFriendRequest);
            mMessageHandlers.Add(typeof(FriendPresenceChanged), Handle_FriendPresenceChanged);
            mMessageHandlers.Add(typeof(PushFriendUpdate), Handle_PushFriendUpdate);
            mMessageHandlers.Add(typeof(FriendRequestReceived), Handle_FriendRequestReceived);
            mMessageHandlers.Add(typeof(ResponseDeleteFriend), Handle_ResponseDeleteFriend);
            mMessageHandlers.Add(typeof(FriendRemoved), Handle_FriendRemoved);
            mMessageHandlers.Add(typeof(PushFriendNotifications), Handle_PushFriendNotifications);
        }

        /// <summary>
        /// These events are protected, so outside code subscribes through the Add methods. They are
        /// raised synchronously inside the handlers.
        /// </summary>
        protected event Action OnFriendsDataChanged;
        protected event Action<FriendItem> OnFriendAdded;
        protected event Action<FriendPresenceChanged> OnFriendPresenceChanged;

        internal void AddOnFriendPresenceChanged(Action<FriendPresenceChanged> action)
        {
            // Removing first keeps the same delegate from being added twice when a screen
            // registers again.
            OnFriendPresenceChanged -= action;
            OnFriendPresenceChanged += action;
        }

        /// <summary>
        /// Returns true when this manager owns the message type, so the caller can pass others on.
        /// </summary>
        public bool OnBotNetMessage(BotNetMessage message)
        {
            // The exact runtime type is the lookup key; a null message would throw here, before
            // any handler runs.
            Type messageType = message.GetType();
            if (mMessageHandlers.ContainsKey(messageType))
            {
                // The handler and every subscriber it raises run before this method returns true.
                mMessageHandlers[messageType](message);
            }
            else
            {
                // Unhandled types cause no change to lists or events.
                return false;
            }

            return true;
        }

        public void AddOnFriendsChanged(Action action)
        {
            // Removing a delegate that isn't subscribed does nothing, so calling this twice with
            // the same delegate still leaves a single subscription.
            OnFriendsDataChanged -= action;
            OnFriendsDataChanged += action;
        }

        public void AddOnFriendAdded(Action<FriendItem> action)
        {
            OnFriendAdded -= action;
            OnFriendAdded += action;
        }

        private void Handle_ResponseCreateFriendRequestByName(BotNetMessage obj)
        {
            ResponseCreateFriendRequestByName response = obj as ResponseCreateFriendRequestByName;
            if (response == null)
            {
                return;
            }

            // A refused request (no such player, already friends...) is told with the server's reason.
            if (response.Status != eCreateFriendRequestStatus.CreateFriendRequestStatus_Success)
            {
                // The localization key is the prefix plus the status enum's name.
                FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Friends.FriendRequestCreate." + response.Status), true);
            }

            // This fires whether or not the request succeeded, even though neither list changes in
            // this handler.
            if (OnFriendsDataChanged != null)
            {
                OnFriendsDataChanged();
            }
        }

        private void Handle_ResponseGetFriends(BotNetMessage obj)
        {
            // The 'as' cast makes this and the next three handlers return quietly on a message of
            // another type.
            ResponseGetFriends response = obj as ResponseGetFriends;
            if (response == null)
            {
                return;
            }

            // The server list replaces the local one wholesale, so a later null here would make
            // the presence and update handlers stop.
            Friends = response.Friends;

            if (OnFriendsDataChanged != null)
            {
                OnFriendsDataChanged();
            }
        }

        private void Handle_ResponseGetFriendRequests(BotNetMessage obj)
        {
            ResponseGetFriendRequests response = obj as ResponseGetFriendRequests;
            if (response == null)
            {
                return;
            }

            // As with Friends, a list that was handed out earlier keeps its old contents.
            FriendRequests = response.FriendRequests;
            if (OnFriendsDataChanged != null)
            {
                OnFriendsDataChanged();
            }
        }

        private void Handle_ResponseAcceptFriendRequest(BotNetMessage obj)
        {
            ResponseAcceptFriendRequest response = obj as ResponseAcceptFriendRequest;

            // Failed accepts leave the request listed so it can be retried.
            if (response == null || response.Status != eAcceptFriendRequestStatus.AcceptFriendRequestStatus_Success)
            {
                return;
            }

            // Only the first request with this account is removed, if duplicates ever came in.
            FriendRequestItem friendRequest = FriendRequests.FirstOrDefault(x => x.AccountSUID == response.AccountSUID);

            // If no pending request matches the account, nothing is removed and no event fires.
            if (friendRequest != null)
            {
                FriendRequests.Remove(friendRequest);
                if (OnFriendsDataChanged != null)
                {
                    OnFriendsDataChanged();
                }
            }
        }

        private void Handle_ResponseDenyFriendRequest(BotNetMessage obj)
        {
            ResponseDenyFriendRequest response = obj as ResponseDenyFriendRequest;

            // The same rule as for accepts applies: a failed deny keeps the request in the list.
            if (response == null || response.Status != eDenyFriendRequestStatus.DenyFriendRequestStatus_Success)
            {
                return;
            }

            // Requests are matched by AccountSUID alone.
            FriendRequestItem friendRequest = FriendRequests.FirstOrDefault(x => x.AccountSUID == response.AccountSUID);

            if (friendRequest != null)
            {
                FriendRequests.Remove(friendRequest);
                if (OnFriendsDataChanged != null)
                {
                    OnFriendsDataChanged();
                }
            }
        }

        private void Handle_FriendPresenceChanged(BotNetMessage msg)
        {
            // This is a direct cast, so a wrong type throws rather than becoming null; the null
            // check only catches a null message.
            var push = (FriendPresenceChanged)msg;

            if (push == null)
            {
                return;
            }

            if (Friends == null)
            {
                return;
            }

            // A presence change for an account not in the list is dropped, and no event fires.
            FriendItem friend = Friends.FirstOrDefault(x => x.AccountSUID == push.AccountSUID);

            if (friend != null)
            {
                // The list's own FriendItem is changed in place, so every holder of that object
                // sees the new presence.
                friend.Presence = push.Presence;
                // The general change event fires before the presence-specific one, so list views
                // are refreshed before presence listeners run.
                if (OnFriendsDataChanged != null)
                {
                    OnFriendsDataChanged();
                }

                if (OnFriendPresenceChanged != null)
                {
                    OnFriendPresenceChanged(push);
                }
            }
        }

        private void Handle_PushFriendUpdate(BotNetMessage msg)
        {
            // The direct cast throws on a wrong type, as in the presence handler.
            var push = (PushFriendUpdate)msg;

            if (push == null)
            {
                return;
            }

            if (Friends == null)
            {
                return;
            }

            // An unknown account is added as a new friend, so this push serves both for updating
            // and for a newly accepted friend.
            FriendItem friend = Friends.FirstOrDefault(x => x.AccountSUID == push.UpdatedFriendItem.AccountSUID);

            // The existing object is updated field by field, so references held elsewhere stay
            // valid. AccountSUID is not rewritten because it is the field that matched.
            if (friend != null)
            {
                friend.FacebookID = push.UpdatedFriendItem.FacebookID;
                friend.PlayerName = push.UpdatedFriendItem.PlayerName;
                friend.Level = push.UpdatedFriendItem.Level;
                friend.GuildName = push.UpdatedFriendItem.GuildName;
                friend.GuildTag = push.UpdatedFriendItem.GuildTag;
                friend.AvatarDBID = push.UpdatedFriendItem.AvatarDBID;
                friend.RankedScore = push.UpdatedFriendItem.RankedScore;
                friend.Presence = push.UpdatedFriendItem.Presence;
            }
            else
            {
                // A new copy is stored instead of the pushed object, so later pushes change this
                // copy and not the message's item.
                FriendItem item = new FriendItem();
                item.AccountSUID = push.UpdatedFriendItem.AccountSUID;
                item.FacebookID = push.UpdatedFriendItem.FacebookID;
                item.PlayerName = push.UpdatedFriendItem.PlayerName;
                item.Level = push.UpdatedFriendItem.Level;
                item.GuildName = push.UpdatedFriendItem.GuildName;
                item.GuildTag = push.UpdatedFriendItem.GuildTag;
                item.AvatarDBID = push.UpdatedFriendItem.AvatarDBID;
                item.RankedScore = push.UpdatedFriendItem.RankedScore;
                item.Presence = push.UpdatedFriendItem.Presence;
                Friends.Add(item);
            }

            // OnFriendAdded fires for updates too.
            if (OnFriendAdded != null)
            {
                // Subscribers receive the pushed item, not the list entry. For example, for an
                // unknown account the list gets a copy while listeners get the message's own
                // object.
                OnFriendAdded(push.UpdatedFriendItem);
            }

            if (OnFriendsDataChanged != null)
            {
                OnFriendsDataChanged();
            }
        }

        private void Handle_FriendRequestReceived(BotNetMessage msg)
        {
            // The direct cast throws on a wrong type, so the null check only returns for a null
            // message.
            FriendRequestReceived message = (FriendRequestReceived)msg;
            if (message == null)
            {
                return;
            }

            // Requests are added without checking for the same account, so a repeated push lists
            // it twice.
            FriendRequests.Add(new FriendRequestItem()
                {
                    AccountSUID = message.OriginatorAccountSUID,
                    PlayerName = message.OriginatorName,
                    GuildTag = message.GuildTag,
                    GuildName = message.GuildName,
                    AvatarDBID = message.AvatarDBID,
                    RankedScore = message.RankedScore,
                }
                );

            // This fires on every received request, including repeated ones.
            if (OnFriendsDataChanged != null)
            {
                OnFriendsDataChanged();
            }
        }

        private void Handle_ResponseDeleteFriend(BotNetMessage msg)
        {
            // Unlike accept and deny, this handler reads no status. Any delete response with a
            // matching AccountSUID removes the friend.
            ResponseDeleteFriend response = (ResponseDeleteFriend)msg;
            if (response == null)
            {
                return;
            }

            // Friends is searched without a null check, unlike in the presence and update
            // handlers.
            FriendItem friendItem = Friends.FirstOrDefault(x => x.AccountSUID == response.AccountSUID);
            // If no friend has that account, nothing changes and no event fires.
            if (friendItem != null)
            {
                Friends.Remove(friendItem);
                if (OnFriendsDataChanged != null)
                {
                    OnFriendsDataChanged();
                }
            }
        }

        private void Handle_FriendRemoved(BotNetMessage msg)
        {
            // This handles the push sent when the other side ends the friendship. Its account
            // field is FriendAccountSUID, not AccountSUID.
            FriendRemoved response = (FriendRemoved)msg;
            if (response == null)
            {
                return;
            }

            // The first friend with the pushed account is removed, and only that one.
            FriendItem friendItem = Friends.FirstOrDefault(x => x.AccountSUID == response.FriendAccountSUID);
            if (friendItem != null)
            {
                Friends.Remove(friendItem);
                if (OnFriendsDataChanged != null)
                {
                    OnFriendsDataChanged();
                }
            }
        }

        private void Handle_PushFriendNotifications(BotNetMessage msg)
        {
            PushFriendNotifications message = (PushFriendNotifications)msg;
            if (message == null)
            {
                return;
            }

            // Only RareCardNotification entries are acted on; other notification kinds are
            // skipped. No list changes here, so OnFriendsDataChanged is never raised.
            foreach (FriendNotification notif in message.FriendNotifications)
            {
                if (notif is RareCardNotification)
                {
                    // A rare-card notice is only shown for accounts that are still in the friend
                    // list.
                    FriendItem friendItem = Friends.FirstOrDefault(x => x.AccountSUID == notif.AccountID);
                    if (friendItem != null)
                    {
                        // The notification itself is passed on, not the matching FriendItem.
                        FApp.ToastManager.HandleRareCardNotification(notif);
                    }
                }
            }
        }
    }
}
