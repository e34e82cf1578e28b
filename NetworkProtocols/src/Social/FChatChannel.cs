using System;
using System.Collections.Generic;
using NetworkProtocols;

/// <summary>
/// One chat room the player is in: its lines, oldest first, and how many arrived unread.
/// </summary>
public class FChatChannel
{
	public FChatChannel(ulong chatChannelID, eChatRoomType chatRoomType)
	{
		ChatChannelID = chatChannelID;
		ChatRoomType = chatRoomType;
		ChannelHistory = new List<FChatChannelEntry>();
	}

	public ulong ChatChannelID { get; private set; }
	public eChatRoomType ChatRoomType { get; private set; }
	public List<FChatChannelEntry> ChannelHistory { get; private set; }
	public int NumUnreadEntries { get; private set; }

	/// <summary>
	/// Adds a line at the end; unread counts it for the tab badge until ClearUnreadEntries.
	/// </summary>
	public void AddChat(FChatChannelEntry entry, bool unread = false)
	{
		ChannelHistory.Add(entry);
		if (unread)
		{
			NumUnreadEntries++;
		}
	}

	public void ClearUnreadEntries()
	{
		NumUnreadEntries = 0;
	}
}

/// <summary>
/// One formatted chat line and when it was said.
/// </summary>
public class FChatChannelEntry
{
	public FChatChannelEntry(string text, DateTime timeStamp)
	{
		Text = text;
		TimeStamp = timeStamp;
	}

	public string Text { get; private set; }
	public DateTime TimeStamp { get; private set; }
}
