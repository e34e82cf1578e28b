using System;
using NetworkProtocols;

/// <summary>
/// Asks the meta server for the guild leaderboard and hands each reply to its listeners.
/// </summary>
public class FLeaderboardManager
{
	protected event Action<ResponseGuildLeaderboardInfo> LeaderboardInfoReceived;

	/// <summary>
	/// Removes the handler before adding it, so adding the same one twice keeps one subscription.
	/// </summary>
	public void AddOnLeaderboardInfoReceived(Action<ResponseGuildLeaderboardInfo> action)
	{
		LeaderboardInfoReceived -= action;
		LeaderboardInfoReceived += action;
	}

	public void SendRequestGuildLeaderboardInfo()
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}

		FApp.MetaConnection.SendMessageToServer(new RequestGuildLeaderboardInfo());
	}

	/// <summary>
	/// Takes the leaderboard reply (by exact type) and returns false for any other message.
	/// </summary>
	public bool OnBotNetMessage(BotNetMessage message)
	{
		if (message.GetType() != typeof(ResponseGuildLeaderboardInfo))
		{
			return false;
		}

		if (LeaderboardInfoReceived != null)
		{
			LeaderboardInfoReceived((ResponseGuildLeaderboardInfo)message);
		}
		return true;
	}
}
