/*
 * A chat panel that shows one chat channel's history in a scrolling list and sends typed lines to
 * that channel. The chat manager's channel-updated event sets a per-channel dirty flag. Each frame
 * update rebuilds the list only when the current channel is dirty, and for guild channels it
 * merges donation requests and friendly game entries in by timestamp. SetChatMode picks the
 * channel by room type, marks it dirty and notifies channel-change listeners. Layout stores the
 * sizes that RefreshHistory reuses, and the frame update is registered only while the panel is on
 * stage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FPanelChat : FNode
{
	/// <summary>
	/// With cNone, SetChatMode only changes the explanation text and leaves the channel and the
	/// report button as they were.
	/// </summary>
	public enum ChatMode
	{
		cNone,
		cGlobal,
		cGuild
	}

	protected FUICollider mCollider;

	protected FSlicedSprite mBackground;

	protected FUIScrollListGrid mHistoryList;

	protected FTextEntry mCommandLineEntry;

	protected FSlicedSprite mCommandLineBackground;

	protected FUIButton mReportButton;

	protected Vector2 mSize = Vector2.zero;

	protected Vector2 mHistoryListSize = Vector2.zero;

	protected Vector2 mHistoryListItemSize = Vector2.zero;

	protected Vector2 mHistoryScrollbarSize = Vector2.zero;

	/// <summary>
	/// Holds the scroll offset while the list sits short of its maximum Y so that a rebuild keeps
	/// the user's place; null means it was at the maximum, and a rebuild then scrolls to the
	/// bottom.
	/// </summary>
	private Vector2? mLastUserScrollPosition;

	protected float mChatSize = 36f;

	protected FPanelChat.ChatMode mChatMode;

	protected ulong mChatChannel;

	protected Action<ulong> mChannelChangeAction;

	/// <summary>
	/// A channel with no entry counts as clean, just as a false entry does.
	/// </summary>
	protected Dictionary<ulong, bool> mDirtyFlags = new Dictionary<ulong, bool>();

	/// <summary>
	/// Set by either chat button, so that adding the panel to the stage does not force guild mode
	/// back over the user's choice.
	/// </summary>
	protected bool mUserChangedModes;

    public FPanelChat(string name) : base(name)
	{
		// Both branches give 48, which sets the history row height and half the command line
		// height.
		this.mChatSize = (float)((!FApp.OnMobileSmallScreen()) ? 48 : 48);
		this.mCollider = new FUICollider(this.Name + ".Collider", false);
		this.mCollider.SetParent(this);
		this.mCollider.ExpandToFill(this, 0f, 0f);
		this.mBackground = new FSlicedSprite(this.Name + ".Background", "BlackSquare.png", -1f);
		this.mBackground.SetParent(this);
		// Each channel update marks that channel dirty so that the next HandleUpdate rebuilds the
		// list if the channel is the one shown.
		FApp.ChatManager.AddChatChannelUpdatedEvent(new Action<ulong>(this.MarkChatChannelDirtyFlag));
		this.mHistoryList = new FUIScrollListGrid(this.Name + ".HistoryList", FUIScrollListGrid.Orientations.Vertical, true);
		this.mHistoryList.SetParent(this);
		this.mHistoryList.ItemsUseScrollNodeAsRootMotionParent = true;
		this.mCommandLineBackground = new FSlicedSprite(this.Name + ".CommandLineBackground", "WhiteSquare.png", -1f);
		this.mCommandLineBackground.Color = new Color(0.1f, 0.1f, 0.2f);
		this.mCommandLineBackground.SetParent(this);
		this.mCommandLineEntry = new FTextEntry(this.Name + ".CommandLineEntry", "DefaultStyleLightStroke", this.mChatSize, HorizSide.Left, VertSide.Middle, 256, false, false);
		this.mCommandLineEntry.SetParent(this);
		this.mCommandLineEntry.AddHandleAppKeyboardFinished(new Action<FNode, string>(this.HandleAppKeyboardFinished));
		this.mReportButton = FUI.Buttons.AllocateStandardButton2(this.Name + ".ReportButton", new Action<FUIButton, FTouch>(this.HandleReportButton));
		this.mReportButton.SetBackground("SpindleButtonRed.png");
		this.mReportButton.SetParent(this);
	}

    public Vector2 Size
	{
		get
		{
			return this.mSize;
		}
	}

    public void AddChannelChangeAction(Action<ulong> changeAction)
	{
		// Removing before adding keeps a single subscription even if the same delegate is
		// registered repeatedly.
		this.mChannelChangeAction -= changeAction;
		this.mChannelChangeAction += changeAction;
	}

    public void MarkChatChannelDirtyFlag(ulong channelID)
	{
		if (this.mDirtyFlags.ContainsKey(channelID))
		{
			this.mDirtyFlags[channelID] = true;
		}
		else
		{
			this.mDirtyFlags.Add(channelID, true);
		}
	}

    protected bool IsChatChannelDirty(ulong channelID)
	{
		return this.mDirtyFlags.ContainsKey(channelID) && this.mDirtyFlags[channelID];
	}

    /// <summary>
    /// Keys that are absent stay absent, which already reads as clean.
    /// </summary>
    protected void ClearChatChannelDirtyFlag(ulong channelID)
	{
		if (this.mDirtyFlags.ContainsKey(channelID))
		{
			this.mDirtyFlags[channelID] = false;
		}
	}

    public void Layout(Vector2 size)
	{
		this.mSize = size;
		Vector2 margin = new Vector2(12f, 12f);
		int extraWidth = 330;
		Vector2 commandLineSize = new Vector2(this.mSize.x - 16f - (float)extraWidth, this.mChatSize * 2f);
		Vector2 commandLineEntrySize = new Vector2(commandLineSize.x - 16f, commandLineSize.y);
		this.mBackground.DockInside(this, InnerDock.Top, new Vector2(this.mSize.x, this.mSize.y - 120f), 0f, 0f);
		this.mHistoryListSize = new Vector2(this.mSize.x - margin.x * 2f, this.mSize.y - commandLineSize.y - margin.y * 3f);
		this.mHistoryListItemSize = new Vector2(this.mHistoryListSize.x, this.mChatSize);
		this.mHistoryScrollbarSize = new Vector2(32f, this.mHistoryListSize.y);
		this.mHistoryList.DockInside(this, InnerDock.Top, this.mHistoryListSize, 0f, -margin.y);
		this.mCommandLineBackground.DockInside(this, InnerDock.BottomLeft, commandLineSize, 8f, 8f);
		this.mCommandLineEntry.DockInside(this.mCommandLineBackground, InnerDock.Center, commandLineEntrySize, 0f, 0f);
		this.mReportButton.DockInside(this, InnerDock.BottomRight, new Vector2(280f, 96f), new Vector2(-28f, 10f));
		this.ClearCommandLine();
		this.RefreshHistory();
	}

    /// <summary>
    /// Reapplies the sizes stored by Layout, so it relies on Layout having run first.
    /// </summary>
    public void RefreshHistory()
	{
		this.mHistoryList.UpdateSizes(this.mHistoryListSize, this.mHistoryListItemSize, this.mHistoryScrollbarSize);
		this.mHistoryList.LayoutListContents(true, false);
		if (this.mLastUserScrollPosition.HasValue)
		{
			this.mHistoryList.SetScrollPosition(this.mLastUserScrollPosition.Value);
		}
		else
		{
			this.mHistoryList.ScrollToBottom();
		}
		this.mHistoryList.MarkDirtyRecursive();
		// Reapplying the current mode marks the channel dirty again and clears its unread entries;
		// HandleUpdate clears the flag right after this call.
		this.SetChatMode(this.mChatMode, true);
	}

    public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		Futile.Instance.AddSignalUpdate(new Action(this.HandleUpdate));
		// With no guild manager or no guild the panel falls back to global; with a guild it
		// switches to guild chat only if the user has not yet picked a mode.
		if (FApp.GuildManager == null || FApp.GuildManager.CurrentState != GuildManagerState.HasGuild)
		{
			this.SetChatMode(FPanelChat.ChatMode.cGlobal, true);
		}
		else if (!this.mUserChangedModes)
		{
			this.SetChatMode(FPanelChat.ChatMode.cGuild, true);
		}
	}

    public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		Futile.Instance.RemoveSignalUpdate(new Action(this.HandleUpdate));
	}

    public void SendChat(string text)
	{
		FApp.ChatManager.SendChat(text, this.mChatChannel);
	}

    public ulong GetChatChannel()
	{
		return this.mChatChannel;
	}

    public void SetChatMode(FPanelChat.ChatMode mode, bool syncButtons = true)
	{
		this.mChatMode = mode;
		// Stays 0 when the chat manager has no channel of the requested type; the explanation and
		// report button still update, but the channel, unread entries and listeners are left
		// alone.
		ulong channelID = 0UL;
		if (this.mChatMode == FPanelChat.ChatMode.cNone)
		{
			FApp.HUD.PageSocial.SetChatExplanation(FLoc.GetString("Social.NotInAnyChatChannel", false));
			return;
		}
		if (this.mChatMode == FPanelChat.ChatMode.cGlobal)
		{
			FApp.HUD.PageSocial.SetChatExplanation(FLoc.GetString("Social.WelcomeToGlobalChat", false));
			channelID = FApp.ChatManager.GetChatChannelOfType(NetworkProtocols.eChatRoomType.Global);
		}
		else if (this.mChatMode == FPanelChat.ChatMode.cGuild)
		{
			FApp.HUD.PageSocial.SetChatExplanation(FLoc.GetString("Social.WelcomeToGuildChat", false));
			channelID = FApp.ChatManager.GetChatChannelOfType(NetworkProtocols.eChatRoomType.Guild);
		}
		// The report button is shown only in global chat.
		this.mReportButton.Visible = (this.mChatMode == FPanelChat.ChatMode.cGlobal);
		if (channelID != 0UL)
		{
			this.mChatChannel = channelID;
			this.MarkChatChannelDirtyFlag(channelID);
			FApp.ChatManager.ChatHistory[channelID].ClearUnreadEntries();
			if (this.mChannelChangeAction != null)
			{
				this.mChannelChangeAction(channelID);
			}
		}
	}

    public void HandleGuildChatButtonPress()
	{
		this.mUserChangedModes = true;
		ulong chatChannelOfType = FApp.ChatManager.GetChatChannelOfType(NetworkProtocols.eChatRoomType.Guild);
		if (chatChannelOfType != 0UL)
		{
			// Sound and switch happen only when the panel is not already showing the guild channel
			// in guild mode, so repeat presses do nothing.
			if (this.mChatChannel != chatChannelOfType || this.mChatMode != FPanelChat.ChatMode.cGuild)
			{
				FApp.SoundManager.PlaySoundSet("UIButton");
				this.SetChatMode(FPanelChat.ChatMode.cGuild, false);
			}
		}
		else
		{
			// A 0 guild channel is taken to mean the player has no guild.
			FApp.HUD.PageGenericError.TurnOnError(FLoc.GetString("Social.GuildChat.NoGuild", false), true, 2f);
		}
	}

    public void HandleGlobalChatButtonPress()
	{
		this.mUserChangedModes = true;
		// Unlike the guild button, a missing global channel is passed over with no message.
		ulong chatChannelOfType = FApp.ChatManager.GetChatChannelOfType(NetworkProtocols.eChatRoomType.Global);
		if (chatChannelOfType != 0UL)
		{
			if (this.mChatChannel != chatChannelOfType || this.mChatMode != FPanelChat.ChatMode.cGlobal)
			{
				FApp.SoundManager.PlaySoundSet("UIButton");
				this.SetChatMode(FPanelChat.ChatMode.cGlobal, false);
			}
		}
	}

    public void UpdateChannelNewCounts()
	{
	}

    public override bool HandleInput()
	{
		// Escape empties the entry and reports the input as handled; every other key is passed on.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			this.ClearCommandLine();
			return true;
		}
		return false;
	}

    public void HandleAppKeyboardFinished(FNode node, string text)
	{
		// Sends the entry's current text rather than the text argument, and does nothing when
		// FCoreUtil.Valid rejects it.
		if (!FCoreUtil.Valid(this.mCommandLineEntry.Text))
		{
			return;
		}
		FApp.ChatManager.SendChat(this.mCommandLineEntry.Text, this.mChatChannel);
		this.ClearCommandLine();
	}

    public void HandleAppKeyboardPlayerReportFinished(FNode node, string text)
	{
	}

    protected void HandleReportButton(FUIButton button, FTouch touch)
	{
		FPageReportUser pageReportUser = FApp.HUD.PageReportUser;
		pageReportUser.SetChannelID(this.mChatChannel);
		FApp.HUD.PushPage(pageReportUser, true, false);
	}

    protected override void HandleUpdate()
	{
		// The scroll position is recorded before the base update runs, for RefreshHistory to
		// restore after a rebuild.
		if (this.mHistoryList.NodeToScroll.y < this.mHistoryList.GetMaxScrollY())
		{
			this.mLastUserScrollPosition = new Vector2?(new Vector2(this.mHistoryList.NodeToScroll.x, this.mHistoryList.NodeToScroll.y));
		}
		else
		{
			this.mLastUserScrollPosition = null;
		}
		base.HandleUpdate();
		// Until a channel is chosen, the panel adopts the global channel once one exists by
		// setting its fields directly, so no listener is called and no unread entries are cleared.
		if (this.mChatChannel == 0UL)
		{
			ulong chatChannelOfType = FApp.ChatManager.GetChatChannelOfType(NetworkProtocols.eChatRoomType.Global);
			if (chatChannelOfType != 0UL)
			{
				this.mChatChannel = chatChannelOfType;
				this.mChatMode = FPanelChat.ChatMode.cGlobal;
				FApp.HUD.PageSocial.SetChatExplanation(FLoc.GetString("Social.WelcomeToGlobalChat", false));
				this.MarkChatChannelDirtyFlag(chatChannelOfType);
			}
			else
			{
				return;
			}
		}
		if (!this.IsChatChannelDirty(this.mChatChannel))
		{
			return;
		}
		// The list is cleared before the lookup, so a missing channel leaves it empty with the
		// dirty flag still set, and the rebuild is tried again next frame.
		this.ClearHistory();
		FChatChannel chatChannel = null;
		if (!FApp.ChatManager.ChatHistory.TryGetValue(this.mChatChannel, out chatChannel) || chatChannel == null)
		{
			return;
		}
		List<FChatChannelEntry> channelHistory = chatChannel.ChannelHistory;
		int count = channelHistory.Count;
		List<FPanelChatItem> items = new List<FPanelChatItem>();
		for (int i = 0; i < count; i++)
		{
			items.Add(new FPanelChatItem(channelHistory[i].Text, channelHistory[i].TimeStamp));
		}
		// Each extra item is inserted before the first item with a later timestamp, or appended if
		// there is none. For example, with chat entries stamped 1 and 5, a donation stamped 3
		// lands at index 1, and one stamped 5 goes after the existing 5.
		if (chatChannel.ChatRoomType == NetworkProtocols.eChatRoomType.Guild)
		{
			if (FApp.GuildManager.DonationRequests != null && FApp.GuildManager.DonationRequests.Count > 0)
			{
				int requestCount = FApp.GuildManager.DonationRequests.Count;
				for (int j = 0; j < requestCount; j++)
				{
					NetworkProtocols.DonationRequest donationRequest = FApp.GuildManager.DonationRequests[j];
					FPanelDonationRequestItem donationItem = new FPanelDonationRequestItem(donationRequest, string.Empty, donationRequest.CreatedOn);
					// Only items whose UpdatePanel returns true are merged in.
					if (donationItem.UpdatePanel(donationRequest))
					{
						bool inserted = false;
						for (int k = 0; k < items.Count; k++)
						{
							if (donationItem.TimeStamp.CompareTo(items[k].TimeStamp) == -1)
							{
								items.Insert(k, donationItem);
								inserted = true;
								break;
							}
						}
						if (!inserted)
						{
							items.Add(donationItem);
						}
					}
				}
			}
			if (FApp.GuildManager.FriendlyGames != null && FApp.GuildManager.FriendlyGames.Count > 0)
			{
				int gameCount = FApp.GuildManager.FriendlyGames.Count;
				for (int l = 0; l < gameCount; l++)
				{
					NetworkProtocols.FriendlyGameInfo friendlyGameInfo = FApp.GuildManager.FriendlyGames[l];
					// Friendly game items are stamped with the current UTC time, so they land
					// after every entry stamped earlier.
					FPanelFriendlyGameRequestItem friendlyGameItem = new FPanelFriendlyGameRequestItem(friendlyGameInfo.DocID, string.Empty, DateTime.UtcNow);
					if (friendlyGameItem.UpdatePanel(friendlyGameInfo.DocID))
					{
						bool inserted = false;
						for (int m = 0; m < items.Count; m++)
						{
							if (friendlyGameItem.TimeStamp.CompareTo(items[m].TimeStamp) == -1)
							{
								items.Insert(m, friendlyGameItem);
								inserted = true;
								break;
							}
						}
						if (!inserted)
						{
							items.Add(friendlyGameItem);
						}
					}
				}
			}
		}
		for (int n = 0; n < items.Count; n++)
		{
			this.mHistoryList.AddItem(items[n]);
		}
		items.Clear();
		this.RefreshHistory();
		// Cleared after RefreshHistory so that the mark SetChatMode sets inside it does not cause
		// another rebuild next frame.
		this.ClearChatChannelDirtyFlag(this.mChatChannel);
	}

    public void ClearHistory()
	{
		// Removes all rows and marks the list for redraw; the next rebuild refills it.
		this.mHistoryList.RemoveItems(true);
		this.mHistoryList.MarkDirtyRecursive();
	}

    public void ClearCommandLine()
	{
		this.mCommandLineEntry.SetText(string.Empty, false);
	}
}
