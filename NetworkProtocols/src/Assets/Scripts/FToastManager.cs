/*
 * Turns friend and guild presence changes, and friends' rare card notifications, into short
 * localized toast messages. Each one is queued and shown one at a time as a HUD page, and its text
 * is also added to the in-world chat history log. The constructor calls Init, which subscribes the
 * two presence handlers; HandleRareCardNotification has to be called from outside. Every enqueue
 * stamps the payload with the time and calls UpdateActiveToast at once. That method clears an
 * expired page and dequeues entries until one is shown, dropping entries that waited five seconds
 * or more. The queue and the active page are instance state that these methods share.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using NetworkProtocols;
using Assets.Scripts;
using TangoSim;

namespace Assets.Scripts
{
    /// <summary>
    /// Only TimeEnqueued has a public setter, so TryToEnqueue can stamp it; UpdateActiveToast reads
    /// it to discard stale entries.
    /// </summary>
    public class FToastPayload
    {
        public FToastPayload(ulong triggerAccountSUID, eToastType type, string text, string analyticString)
        {
            TriggerAccountSUID = triggerAccountSUID;
            Text = text;
            Type = type;
            AnalyticString = analyticString;
        }

        public ulong TriggerAccountSUID { get; protected set; }
        public string Text { get; protected set; }
        public eToastType Type { get; protected set; }
        public DateTime TimeEnqueued { get; set; }
        /// <summary>
        /// Sent with the shown-toast analytics fact. Presence toasts put the presence enum name
        /// here; rare card toasts put the card's visible name.
        /// </summary>
        public string AnalyticString { get; protected set; }
    }

    public class FToastManager
    {
        /// <summary>
        /// The toast page currently on the HUD, or null when none is showing; while it is non-null,
        /// queued payloads wait.
        /// </summary>
        private FPageToast mActiveToastPage;
        private Queue<FToastPayload> mToastQueue = new Queue<FToastPayload>();

        /// <summary>
        /// A rarity DBID must be strictly greater than this to produce a toast, so 4 is the lowest
        /// that qualifies; QueueFakeToast asks for threshold + 1 for that reason.
        /// </summary>
        private const int cCardRarityThresholdDBID = 3;
        private const int cToastTimeToLiveMS = 3000;
        private const string cGeneratorStringPool = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz#@$^*()";

        public FToastManager()
        {
            Init();
        }

        public int GetTimeToLive()
        {
            // Halves the display time while more toasts are waiting, so 3000 ms becomes 1500 ms
            // when there is a backlog.
            return mToastQueue.Any() ? FToastManager.cToastTimeToLiveMS / 2 : FToastManager.cToastTimeToLiveMS;
        }

        public void Init()
        {
            // Rare card notifications are not subscribed here; they arrive only through direct
            // calls to HandleRareCardNotification.
            FApp.SocialManager.AddOnFriendPresenceChanged(HandleFriendPresenceChanged);
            FApp.GuildManager.AddOnGuildPresenceChanged(HandleGuildPresenceChanged);
        }

        public void HandleGuildPresenceChanged(GuildMemberEntry entry)
        {
            if(entry == null)
                return;
            // Guild names are used as given, with no Facebook name lookup as friends get.
            TryToEnqueue(CreatePresenceToast(entry.AccountSUID, entry.Name, entry.Presence));            
        }

        public void HandleFriendPresenceChanged(FriendPresenceChanged msg)
        {
            var friendName = msg.PlayerName;
            // When Facebook data exists for the account, its name replaces the in-game player
            // name.
            var facebookFriendData = FApp.SocialManager.GetFacebookData(msg.AccountSUID);
            if (facebookFriendData != null)
            {
                friendName = facebookFriendData.FacebookName;
            }

            TryToEnqueue(CreatePresenceToast(msg.AccountSUID, friendName, msg.Presence));
        }

        public void HandleRareCardNotification(FriendNotification notification)
        {
            var rareCardNotif = notification as RareCardNotification;
            if (rareCardNotif == null)
                return;

            //make sure the friend is online
            var friend = FApp.SocialManager.GetFriends().Find(x => x.AccountSUID == rareCardNotif.AccountID);
            // Notifications from accounts missing from the friend list are dropped.
            if (friend == null)
                return;

            var username = friend.PlayerName;
            var facebookFriendData = FApp.SocialManager.GetFacebookData(friend.AccountSUID);
            if (facebookFriendData != null)
            {
                username = facebookFriendData.FacebookName;
            }

            // Returns null when no listed card has a rarity above the threshold.
            var newPayload = CreateRarecardNotification(notification.AccountID, username, rareCardNotif.CardDBIDs);
            //if the rarity isn't valid then just ignore the notification because this toast is lower priorty than the rarity toast
            if (newPayload != null)
            {
                TryToEnqueue(newPayload);
            }
        }

        internal void UpdateActiveToast()
        {
            if (mActiveToastPage != null && mActiveToastPage.HasExpired)
            {
                mActiveToastPage = null;
            }

            // Keeps dequeuing past skipped entries, so one stale entry does not block a fresher
            // one queued behind it.
            while (mActiveToastPage == null && mToastQueue.Any())
            {
                var newToast = mToastQueue.Dequeue();
                //skip empty toasts and toasts that waited too long in the queue
                if (newToast == null) { continue; }
                // This cutoff is fixed at 5000 ms, apart from cToastTimeToLiveMS. A payload
                // stamped at time t and first examined at t + 5 s or later is dropped; both sides
                // use local DateTime.Now.
                if (newToast.TimeEnqueued.AddMilliseconds(5000) <= DateTime.Now) continue;

                mActiveToastPage = new FPageToast(newToast, false);
                FApp.HUD.PushPage(mActiveToastPage, true, false);
                // The chat echo and the analytics fact happen only for toasts that are actually
                // shown, never for dropped ones.
                ShowToastAsIngameChat(newToast);
                AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientSocialToastShown(FApp.MetaManager, newToast.TriggerAccountSUID, newToast.Type, newToast.AnalyticString);
            }
        }

        private void TryToEnqueue(FToastPayload newPayload)
        {
            // The stamp must be set before the entry is queued. The immediate update shows the
            // toast right away when no page is active.
            newPayload.TimeEnqueued = DateTime.Now;
            mToastQueue.Enqueue(newPayload);
            UpdateActiveToast();
        }

        private void ShowToastAsIngameChat(FToastPayload toast)
        {
            // Without a world page the chat echo is skipped, but the HUD toast is still shown.
            if (FApp.PageVisWorld == null)
                return;

            FApp.PageVisWorld.AddToHistoryLog(toast.Text, false);
        }

        private FToastPayload CreatePresenceToast(ulong triggerAccountSUID, string username, ePlayerPresence newPresence)
        {
            var notificationString = FLoc.Format("Toasts.PresenceChanged", username, FriendlyPresenceName(newPresence));
            return new FToastPayload(triggerAccountSUID, eToastType.PresenceChanged, notificationString, newPresence.ToString());
        }

        private FToastPayload CreateRarecardNotification(ulong triggerAccountSUID, string username, List<int> cardDBIDs)
        {
            FSimProtoCard mostRareACard = null;
            FSimProtoCardRarity mostRareRarity = null;
            int highestRarityDBID = 0;
            foreach (var cardDBID in cardDBIDs)
            {
                var card = FSimProtoCardManager.GetProtoCardByDBID(cardDBID);
                if (card == null)
                    continue;

                var rarity = FSimProtoCardManager.GetCardRarity(card.Rarity);
                if (rarity == null)
                    continue;

                // Keeps the highest rarity DBID above the threshold, and the first card wins a
                // tie. For cards with rarity DBIDs 2, 5 and 4, the result is the rarity-5 card.
                if (rarity.DBID > FToastManager.cCardRarityThresholdDBID && rarity.DBID > highestRarityDBID)
                {
                    highestRarityDBID = rarity.DBID;
                    mostRareACard = card;
                    mostRareRarity = rarity;
                }
            }
            // Also reached for an empty list, or when every card or rarity lookup returned null.
            if (mostRareACard == null)
            {
                return null;
            }

            var notificationString = FLoc.Format("Toasts.RareCardEarned", username, mostRareRarity.ColorString, FLocUtil.VisibleName(mostRareACard));
            return new FToastPayload(triggerAccountSUID, eToastType.RareCard, notificationString, FLocUtil.VisibleName(mostRareACard));
        }

        private string FriendlyPresenceName(ePlayerPresence presence) {
            var presenceString = presence.ToString();
            // IndexOf returns -1 when there is no underscore, so startIndex becomes 0 and the
            // whole name is kept. Otherwise everything up to and including the first underscore is
            // removed, e.g. a name like X_LookingForGame gives "Looking For Game".
            var startIndex = presenceString.IndexOf("_") + 1;
            var sentence = presenceString.Substring(startIndex);
            var friendlyName = AddSpacesToSentence(sentence);
            return friendlyName;
        }

        private string AddSpacesToSentence(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            var newText = new StringBuilder(text.Length * 2);
            newText.Append(text[0]);
            for (int i = 1; i < text.Length; i++)
            {
                // A space goes before each uppercase letter not already preceded by a space, so
                // consecutive capitals are split too: "ABc" becomes "A Bc".
                if (char.IsUpper(text[i]) && text[i - 1] != ' ')
                    newText.Append(' ');
                newText.Append(text[i]);
            }
            return newText.ToString();
        }

        internal void QueueFakeToast(int amount)
        {
            Random rnd = new Random();
            int toastType = 0;

            for (int i=0; i<amount; ++i) {
                FToastPayload newPayload = null;

                // Even iterations build presence toasts and odd iterations build rare card toasts.
                toastType = i % 2;

                switch(toastType) {
                // Presence
                case 0:
                    Array values = Enum.GetValues(typeof(ePlayerPresence));
                    
                    ePlayerPresence presence = ((ePlayerPresence)values.GetValue(rnd.Next(values.Length)));

                    var username = GenerateRandomString(rnd);
                    newPayload = CreatePresenceToast(0, username, presence);
                    break;
                // Rare Cards
                case 1:
                    var username2 = GenerateRandomString(rnd);
                    // If no card exists at rarity threshold + 1, the odd iterations produce no
                    // toast.
                    var rareCard = FSimProtoCardManager.GetProtoCardsByRarity(cCardRarityThresholdDBID + 1).FirstOrDefault();
                    if (rareCard != null)
                    {
                        newPayload = CreateRarecardNotification(0, username2, new List<int> { rareCard.DBID });
                    }
                    break;
                }

                if (newPayload != null)
                {
                    // Each enqueue already runs UpdateActiveToast, so at most the first fake toast
                    // is shown right away and the rest wait in the queue.
                    TryToEnqueue(newPayload);
                }
            }
            UpdateActiveToast();
        }

        private string GenerateRandomString(Random rng, int minLength = 5, int maxLength = 30)
        {
            char[] chars = new char[maxLength];
            int setLength = cGeneratorStringPool.Length;

            // The upper bound of Next is exclusive, so lengths run from 5 to 30 inclusive and
            // always fit the maxLength buffer.
            int stringLength = rng.Next(minLength, maxLength + 1);

            for (int i = 0; i < stringLength; ++i)
            {
                chars[i] = cGeneratorStringPool[rng.Next(setLength)];
            }

            // Only the filled prefix of the buffer becomes the string.
            return new string(chars, 0, stringLength);
        }
    }
}
