namespace TangoMeta
{
using System;
using System.Collections.Generic;
using System.Linq;

public partial class FPlayerMeta
{
	/// <summary>The group's campaign levels the player has unlocked, in level-name order.</summary>
	public List<FLevelInfo> GetCampaignLevels(string group)
	{
		return mCampaignLevels.Values.Where(l => l.Group == group).OrderBy(l => l.LevelName, StringComparer.Ordinal).ThenBy(l => l.Difficulty).ToList();
	}
}
}
