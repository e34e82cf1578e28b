using System;
using System.Xml;

/// <summary>How the quest page shows and drives a quest: its buttons, where it leads, its icon and seal, and a timer.</summary>
public partial class FProtoQuest
{
	public string RewardIcon { get; private set; }
	public bool ShowPlayButton { get; private set; }
	public bool ShowGoToButton { get; private set; }
	/// <summary>Whether the card shows a progress bar counting toward the goal.</summary>
	public bool ShowProgress { get; private set; }
	/// <summary>The campaign or challenge group the quest is played in, or the page it leads to (Multiplayer).</summary>
	public string QuestCampaign { get; private set; }
	public string QuestChallenge { get; private set; }
	public string GoToPage { get; private set; }
	/// <summary>The short text on the card's wax seal; empty for none.</summary>
	public string WaxSealedText { get; private set; }
	/// <summary>A timer quest completes this many seconds after it is given; 0 for none.</summary>
	public int TimerSeconds { get; private set; }

	void LoadClientXml(XmlElement element)
	{
		RewardIcon = element.GetAttrib("RewardIcon");
		ShowPlayButton = element.GetAttrib("ShowPlayButton", false);
		ShowGoToButton = element.GetAttrib("ShowGoToButton", false);
		ShowProgress = element.GetAttrib("ShowProgress", true);
		QuestCampaign = element.GetAttrib("QuestCampaign");
		QuestChallenge = element.GetAttrib("QuestChallenge");
		GoToPage = element.GetAttrib("GoToPage");
		WaxSealedText = element.GetAttrib("WaxSealedText", string.Empty);
		TimerSeconds = element.GetAttrib("TimerSeconds", 0);
	}
}

public partial class FQuest
{
	public bool IsTimerQuest { get { return Quest.TimerSeconds > 0; } }
	/// <summary>Whether the client has already asked the server to refresh this quest after its cooldown.</summary>
	public bool SentCoolDownDone { get; private set; }

	public void SetSentCoolDownDone() { SentCoolDownDone = true; }
	public string WaxSealedText { get { return Quest.WaxSealedText; } }

	public bool HasVisibleProgress() { return Quest.ShowProgress && Goal > 0; }

	/// <summary>The time left on a timer quest, never below zero.</summary>
	public TimeSpan QuestTimeRemaining()
	{
		TimeSpan left = QuestCreatedOnUTC.AddSeconds(Quest.TimerSeconds) - DateTime.UtcNow;
		return left > TimeSpan.Zero ? left : TimeSpan.Zero;
	}
}
