/*
 * Keeps the client's chat channels keyed by chat ID and keeps them in step with server push
 * messages. OnBotNetMessage looks up each message's runtime type in the handler table that Init
 * fills. The handlers create, clear, fill or remove entries in ChatHistory and track the current
 * guild and global chat IDs. Each incoming entry is turned into a localized display string by
 * AddChatEntryToChannelHistory before it is stored on its channel, and ChatChannelUpdated
 * subscribers are then told the channel ID. Outgoing chat and report requests go to the server
 * through the meta connection, and report replies reach ChatReportResponse subscribers.
 */
using System;
using System.Collections.Generic;
using NetworkProtocols;
using TangoMeta;
using TangoSim;

public class FChatManager
{
	/// <summary>
	/// Builds an empty history and fills the handler table, so OnBotNetMessage can dispatch
	/// messages right after construction.
	/// </summary>
	public FChatManager()
	{
		ChatHistory = new Dictionary<ulong, FChatChannel>();
		Init();
	}
    /// <summary>
    /// Raised with a channel ID after that channel's contents change or the channel is left;
    /// subscribers read the channel from ChatHistory.
    /// </summary>
    protected event Action<ulong> ChatChannelUpdated;
	protected event Action<eChatReportStatus> ChatReportResponse;

    /// <summary>
    /// Maps chat channel ID to channel. Reset replaces the whole dictionary, so a reference taken
    /// earlier no longer sees later changes.
    /// </summary>
    public Dictionary<ulong, FChatChannel> ChatHistory { get; protected set; }

    public void AddChatChannelUpdatedEvent(Action<ulong> action)
    {
        // Removing before adding keeps a handler from being subscribed twice when this is called
        // repeatedly; removing a delegate that is not subscribed does nothing.
        ChatChannelUpdated -= action;
        ChatChannelUpdated += action;
    }

    public void RemoveChatChannelUpdatedEvent(Action<ulong> action)
    {
        ChatChannelUpdated -= action;
    }

	public void AddChatReportResponseEvent(Action<eChatReportStatus> action)
	{
		// Same remove-then-add pattern, so a handler is never subscribed more than once.
		ChatReportResponse -= action;
		ChatReportResponse += action;
	}
	
	public void RemoveChatReportResponseEvent(Action<eChatReportStatus> action)
	{
		ChatReportResponse -= action;
	}

    /// <summary>
    /// Searches for associated chat with passed type.
    /// </summary>
    /// <param name="type"></param>
    /// <returns>Chat ID or zero if there is no chat with given type.</returns>
    public ulong GetChatChannelOfType(eChatRoomType type)
    {
        // Returns the first match in dictionary enumeration order. Zero is the not-found value,
        // which the rest of the class also treats as "no channel": SendChat refuses it and
        // Handle_PushReceivedChat ignores it.
        foreach (var channel in ChatHistory)
        {
            if (channel.Value.ChatRoomType == type)
            {
                return channel.Value.ChatChannelID;
            }
        }
        return 0;
    }

    #region Message Handlers
    ////////////////////////
    // Message Handler
    ///////////////////////
    protected void Handle_PushJoinedChat(BotNetMessage msg)
    {
        FCoreUtil.Log("PushJoinedChat received " + ((JoinChatRoomPush)msg).ChatID);
        // The room's ID is recorded by type before any early return, so GuildChatID or
        // GlobalChatID is set even when no history gets stored.
        JoinChatRoomPush joinResponse = (JoinChatRoomPush)msg;
        if (joinResponse.ChatRoomType == eChatRoomType.Guild)
        {
            this.GuildChatID = joinResponse.ChatID;
        }
        else if (joinResponse.ChatRoomType == eChatRoomType.Global)
        {
            this.GlobalChatID = joinResponse.ChatID;
        }

        // Make sure we have a chat history. 
        if (joinResponse.History == null)
        {
            return; // This shouldn't ever happen, since every member should have a chat history at join.
        }

        // Is player in a guild?
        if (joinResponse.ChatRoomType == eChatRoomType.Guild && FApp.GuildManager.CurrentState != GuildManagerState.HasGuild)
        {
            return; // Not a member of any guild, don't bother.
        }

        // Add the chat channel; if it exists already, just clear it.
        if (!ChatHistory.ContainsKey(joinResponse.ChatID))
        {
            FChatChannel chatChannel = new FChatChannel(joinResponse.ChatID, joinResponse.ChatRoomType);
            ChatHistory.Add(joinResponse.ChatID, chatChannel);
        }
        else
        {
            // A rejoin keeps the existing channel object but empties its entries and unread
            // entries before the server's history is replayed, so messages are not duplicated.
            ClearChannelHistory(joinResponse.ChatID);
        }

        // Add the messages.
        for (int i = 0; i < joinResponse.History.Count; i++)
        {
            // Passing true makes the second AddChat argument false for every replayed entry, which
            // sets them apart from live messages sent by others.
            AddChatEntryToChannelHistory(joinResponse.History[i], joinResponse.ChatID, true);
        }

        // Display the chat
        if (ChatChannelUpdated != null)
        {
            ChatChannelUpdated(joinResponse.ChatID);
        }
    }

    protected void Handle_PushLeftChat(BotNetMessage msg)
    {
        FCoreUtil.Log("PushLeftChat received");

        // The room type picks which tracked ID is dropped and zeroed. For any other type
        // CurrentChannelID stays 0, and Remove on a missing key just returns false.
        LeftChatRoomPush joinResponse = (LeftChatRoomPush)msg;
        ulong CurrentChannelID = 0;

        if (joinResponse.ChatRoomType == eChatRoomType.Guild)
        {
            CurrentChannelID = GuildChatID;
            GuildChatID = 0;
        }
        else if (joinResponse.ChatRoomType == eChatRoomType.Global)
        {
            CurrentChannelID = GlobalChatID;
            GlobalChatID = 0;
        }

        ChatHistory.Remove(CurrentChannelID);

        if (ChatChannelUpdated != null)
        {
            // Go Home.
            ChatChannelUpdated(CurrentChannelID);
        }
    }

    protected void Handle_PushReceivedChat(BotNetMessage msg)
    {
        FCoreUtil.Log("PushReceivedChat received");

        BroadcastChatToRoom sendNotice = (BroadcastChatToRoom)msg;
        if (sendNotice.ChatEntry == null)
        {
            // Do nothing.
            return;
        }

        // Room ID 0 is the class's "no channel" value, so such entries are dropped.
        if (sendNotice.ChatEntry.ChatRoomID == 0)
        {
            // Do nothing.
            return;
        }

        // This is a live entry, so fromJoinQueue keeps its default of false. The update event
        // below fires even when the channel is unknown and nothing was added.
        AddChatEntryToChannelHistory(sendNotice.ChatEntry, sendNotice.ChatEntry.ChatRoomID);

        // Display the chat
        if (ChatChannelUpdated != null)
        {
            ChatChannelUpdated(sendNotice.ChatEntry.ChatRoomID);
        }
    }

	protected void Handle_ResponseReportChatUser(BotNetMessage msg)
	{
		FCoreUtil.Log("ResponseReportChatUser received");

		ResponseReportChatUser sendNotice = (ResponseReportChatUser)msg;

		if (ChatReportResponse != null)
        {
            // The server's report status is passed through unchanged; this answers a request made
            // by SendChatReport.
            ChatReportResponse(sendNotice.Status);
        }
	}
    #endregion

    public void SendChat(string text, ulong channelID)
    {
        // Each guard below returns without a signal, so the caller cannot tell whether anything
        // was sent.
        if (!FApp.MetaConnection.CanSendMessage(true))
        {
            return;
        }

        if (String.IsNullOrEmpty(text))
        {
            return;
        }

        if (channelID == 0)
        {
            return;
        }

        FChatChannel channel = null;
        // Only joined channels, which are present in ChatHistory, can be chatted in.
        if (!ChatHistory.TryGetValue(channelID, out channel))
        {
            return;
        }

        if (channel == null)
        {
            return;
        }

        RequestSendChat request = new RequestSendChat();
        request.ChatID = (ulong)(channelID);
        request.ChatString = text;
        FApp.MetaConnection.SendMessageToServer(request);
    }

	public void SendChatReport(ulong mChannelID, string text, eChatReportReason mReportReason)
	{
		// Unlike SendChat there are no connection or channel checks here. The reported user's name
		// travels in text, and the reply arrives through Handle_ResponseReportChatUser.
		RequestReportChatUser request = new RequestReportChatUser();
		request.ChatID = mChannelID;
		request.Reason = mReportReason;
		request.Username = text;
		FApp.MetaConnection.SendMessageToServer(request);
	}


    /// <summary>
    /// Invoked when we receive a message from the server.  If we don't care about it, return false.
    /// </summary>
    /// <param name="message"></param>
    /// <returns></returns>
    public bool OnBotNetMessage(BotNetMessage message)
    {
        // Dispatch is by exact runtime type, so a subclass of a registered message type finds no
        // handler. Returns true only when a handler ran.
        Type t = message.GetType();
        if (mMessageHandlers.ContainsKey(t))
        {
            mMessageHandlers[t](message);
        }
        else
        {
            return false;
        }
        return true;
    }

    public void ClearChannelHistory(ulong channel)
    {
        // The channel must already be a key in ChatHistory; the dictionary indexer throws
        // KeyNotFoundException otherwise.
        ChatHistory[channel].ChannelHistory.Clear();
		// Clear Unread Entries too!
		ChatHistory[channel].ClearUnreadEntries();
    }

    // Format and add to Chat.
    protected void AddChatEntryToChannelHistory(ChatEntryForNetwork e, ulong channelID, bool fromJoinQueue = false)
    {
        // Entries for channels not in ChatHistory are dropped, not buffered, so entries that
        // arrive before the join push are lost.
        FChatChannel channel = null;
        if (!ChatHistory.TryGetValue(channelID, out channel))
        {
            return;
        }

        if (channel == null)
        {
            return;
        }

        // If we are not in a guild, don't even bother.
        if (channel.ChatRoomType == eChatRoomType.Guild && FApp.GuildManager.CurrentState != GuildManagerState.HasGuild)
        {
            return;
        }

        // Each entry type is downcast with as. If EntryType does not match the runtime class, t is
        // null and the entry is silently dropped.
        if (e.EntryType == eChatEntryType.Text)
        {
            ChatEntryTextForNetwork t = e as ChatEntryTextForNetwork;
            if (t != null)
            {
                if (channel.ChatRoomType == eChatRoomType.Guild)
                {
                    // 1. Get the Member Name.
                    string senderName = string.Empty;

                    // Guild text takes the sender's name from the current guild roster by sender
                    // ID. A sender missing from the roster gets the localized unknown-sender
                    // label.
                    GuildMemberEntry sender = FApp.GuildManager.GetGuildMember(t.SenderID);
                    if(sender == null)
                    {
                        senderName = FLoc.GetString("Social.GuildChat.UnknownSender");
                    }
                    else
                    {
                        senderName = sender.Name;
                    }
                    // 2. Format it.
                    GuildMemberEntry myInfo = FApp.GuildManager.MyMemberInfo;
                    string str = string.Empty;
                    // fromJoin here is true when the sender is this player. Own messages use the
                    // "Me" format and pass false as the second AddChat argument, as replayed
                    // history does.
                    bool fromJoin = (myInfo != null && t.SenderID == myInfo.AccountSUID);
                    if (fromJoin)
                    {
                        str = FLoc.FormatEscapeText("Social.GuildChat.Format.Me", senderName, t.Text);
                    }
                    else
                    {
                        str = FLoc.FormatEscapeText("Social.GuildChat.Format", senderName, t.Text);
                    }
                    // 3. Add it.
                    channel.AddChat(new FChatChannelEntry(str, t.CreatedOn), (!fromJoin && !fromJoinQueue));

                }
                else if (channel.ChatRoomType == eChatRoomType.Global)
                {
                    // Global chat needs the session's account ID for the same own-message check,
                    // so without a meta manager or session the entry is dropped.
                    if(FApp.MetaManager == null)
                    {
                        return;
                    }

                    FTangoSession Session = FApp.MetaManager.GetSession();
                    if(Session == null)
                    {
                        return;
                    }

                    string str = string.Empty;

                    // 2. Format it.
                    bool fromJoin = (t.SenderID == Session.AccountId);

                    // Global text carries its own sender name instead of a roster lookup. When a
                    // guild tag is present, the tag and name are combined through the
                    // Guild.Member.Name format.
                    var senderName = t.SenderName;
                    if (!String.IsNullOrEmpty(t.SenderGuildTag))
                        senderName = FLoc.Format("Guild.Member.Name", t.SenderGuildTag, senderName);

                    if (fromJoin)
                    {
                        str = FLoc.FormatEscapeText("Social.GlobalChat.Format.Me", senderName, t.Text);
                    }
                    else
                    {
                        str = FLoc.FormatEscapeText("Social.GlobalChat.Format", senderName, t.Text);
                    }
                    // 3. Add it.
                    channel.AddChat(new FChatChannelEntry(str, t.CreatedOn), (!fromJoin && !fromJoinQueue));

                }
            }
        }
        else if (e.EntryType == eChatEntryType.DonationNotice)
        {
            ChatEntryDonationNoticeForNetwork t = e as ChatEntryDonationNoticeForNetwork;
            if (t != null)
            {
                // The shard type is resolved to a proto card for its visible name; an unknown ID
                // drops the notice.
                FSimProtoCard card = FSimProtoCardManager.GetProtoCardByDBID(t.ShardType);
                if (card == null)
                {
                    return;
                }

                string str = string.Empty;
                // An amount of exactly 1 uses the singular string, which has no count. Any other
                // amount, 0 included, uses the plural string, which includes the count.
                if (t.DonationAmount == 1)
                {
                    str = FLoc.FormatEscapeText("Social.GuildChat.DonationNotice.Singular", t.DonorName, FLocUtil.VisibleName(card), t.RecipientName);
                }
                else
                {
                    str = FLoc.FormatEscapeText("Social.GuildChat.DonationNotice.Plural", t.DonorName, t.DonationAmount, FLocUtil.VisibleName(card), t.RecipientName);
                }

                // Donation notices have no own-message exemption; only replayed notices pass
                // false.
                channel.AddChat(new FChatChannelEntry(str, t.CreatedOn), (!fromJoinQueue));
            }
        }
        else if (e.EntryType == eChatEntryType.GuildOperation)
        {
            ChatEntryGuildOperationForNetwork t = e as ChatEntryGuildOperationForNetwork;
            if (t != null)
            {
                string ActeeName = t.ActeeName;

                // Localize Open State
                if (t.OpType == eGuildOperationType.OpenStatusChanged)
                {
                    int OpenState;
                    // For OpenStatusChanged the actee field holds the numeric open status as text.
                    // For example, the integer value of eGuildOpenStatus.Open maps to the
                    // Guild.OpenStatus.Open string, while non-numeric or unlisted values drop the
                    // entry.
                    if (!Int32.TryParse(ActeeName, out OpenState))
                    {
                        return;
                    }

                    switch((eGuildOpenStatus)OpenState)
                    {
                        case eGuildOpenStatus.Open:
                            ActeeName = FLoc.GetString("Guild.OpenStatus.Open");
                            break;

                        case eGuildOpenStatus.InvitiationOnly:
                            ActeeName = FLoc.GetString("Guild.OpenStatus.InviteOnly");
                            break;

                        case eGuildOpenStatus.AcceptingApplications:
                            ActeeName = FLoc.GetString("Guild.OpenStatus.Request");
                            break;

                        default:
                        {
                            return;
                        }
                    }
                }
                
                // The key is built from the enum name, so each eGuildOperationType value needs a
                // matching Social.GuildChat.Op string. The one-argument AddChat form is used here,
                // as for system and friendly-game notices.
                string str = FLoc.FormatEscapeText("Social.GuildChat.Op." + t.OpType.ToString(), t.ActorName, ActeeName);
                channel.AddChat(new FChatChannelEntry(str, t.CreatedOn));
            }
        }
        else if (e.EntryType == eChatEntryType.SystemMessage)
        {
            ChatEntrySystemMessageForNetwork t = e as ChatEntrySystemMessageForNetwork;
            if (t != null)
            {
                //Use Modified System Message for Global Shadow Muted Players.
				if (t.SystemMessage == eChatSystemMessageType.GlobalChatShadowMuted && FApp.PlayerMeta != null)
				{
					// A shadow-muted player is shown the mute details as if they were their own
					// global message, formatted with their user name and, if they have one, their
					// guild tag.
					string GlobalSenderName = FApp.PlayerMeta.UserName;
					if (FApp.GuildManager != null && FApp.GuildManager.MyMemberInfo != null && !String.IsNullOrEmpty(FApp.GuildManager.MyMemberInfo.GuildTag))
					{
						GlobalSenderName = FLoc.Format("Guild.Member.Name", FApp.GuildManager.MyMemberInfo.GuildTag, GlobalSenderName);
					}
				
					// 2. Format it.
					string str = string.Empty;
					str = FLoc.FormatEscapeText("Social.GlobalChat.Format.Me", GlobalSenderName, t.GlobalMuteDetails);
					// 3. Add it.
					channel.AddChat(new FChatChannelEntry(str, t.CreatedOn));
				}
				else if (t.SystemMessage == eChatSystemMessageType.GlobalChatMuted)
				{
					// 2. Format it.
					string str = FLoc.Format("Social.Chat.SystemMessage.GlobalChatMuted", t.GlobalMuteCooldown);
					// 3. Add it.
					channel.AddChat(new FChatChannelEntry(str, t.CreatedOn));
				}
				else
				{
					// Any other system message maps by its enum name to a
					// Social.Chat.SystemMessage string with no arguments.
					string str = FLoc.Format("Social.Chat.SystemMessage." + t.SystemMessage.ToString());
					channel.AddChat(new FChatChannelEntry(str, t.CreatedOn));
				}
            }
        }
        else if (e.EntryType == eChatEntryType.FriendlyGameNotice)
        {
            ChatEntryFriendlyGameNoticeForNetwork t = e as ChatEntryFriendlyGameNoticeForNetwork;
            if (t != null)
            {
                // Statuses other than Created, Cancelled and Accepted add nothing.
                if (t.Status == eFriendlyGameRequestStatus.Created)
                {
                    string str = FLoc.Format("Social.GuildChat.FriendlyGame.Hosted", t.HostName);
                    channel.AddChat(new FChatChannelEntry(str, t.CreatedOn));
                }
                else if (t.Status == eFriendlyGameRequestStatus.Cancelled)
                {
                    string str = FLoc.Format("Social.GuildChat.FriendlyGame.Cancelled", t.HostName);
                    channel.AddChat(new FChatChannelEntry(str, t.CreatedOn));
                }
                else if (t.Status == eFriendlyGameRequestStatus.Accepted)
                {
                    string str = FLoc.Format("Social.GuildChat.FriendlyGame.Accepted", t.GuestName, t.HostName);
                    channel.AddChat(new FChatChannelEntry(str, t.CreatedOn));
                }
            }
        }
    }

    public int GetTotalUnread()
    {
        if(FApp.PlayerMeta == null)
        {
            return 0;
        }
        
        int total = 0;

        // Each tracked channel counts only if its chat feature is unlocked for the player and its
        // ID has a stored channel.
        if(FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.GlobalChat) &&
            ChatHistory.ContainsKey(GlobalChatID))
        {
            total += ChatHistory[GlobalChatID].NumUnreadEntries;
        }
        if(FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.GuildChat) &&
            ChatHistory.ContainsKey(GuildChatID))
        {
            total += ChatHistory[GuildChatID].NumUnreadEntries;
        }

        return total;
    }

    /// <summary>
    /// Set by join pushes and zeroed by leave pushes; 0 means this client is not in that room.
    /// </summary>
    protected ulong GuildChatID = 0;
    protected ulong GlobalChatID = 0;

    /// <summary>
    /// Maps a message's runtime type to its handler; filled by Init.
    /// </summary>
    protected Dictionary<Type, Action<BotNetMessage>> mMessageHandlers = new Dictionary<Type, Action<BotNetMessage>>();

    public void Init()
    {
        // Clearing first lets Init run again without Add throwing on duplicate keys.
        mMessageHandlers.Clear();
        mMessageHandlers.Add(typeof(JoinChatRoomPush), Handle_PushJoinedChat);
        mMessageHandlers.Add(typeof(LeftChatRoomPush), Handle_PushLeftChat);
        mMessageHandlers.Add(typeof(BroadcastChatToRoom), Handle_PushReceivedChat);
		mMessageHandlers.Add(typeof(ResponseReportChatUser), Handle_ResponseReportChatUser);
    }

    public void Reset()
    {
        // Drops all channels but leaves GuildChatID, GlobalChatID and the handler table as they
        // are.
        ChatHistory = new Dictionary<ulong, FChatChannel>();
    }
}
