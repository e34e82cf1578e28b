namespace TangoMeta
{
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>The profile reads and small changes the hub, the welcome and the account pages use.</summary>
public partial class FPlayerMeta
{
	const int cMinUsernameLength = 3;
	const int cMaxUsernameLength = 24;

	readonly HashSet<string> mFinishedStations = new HashSet<string>();

	/// <summary>
	/// Whether a player name may be used: 3 to 24 letters, digits, spaces or underscores, starting with a
	/// letter or digit. When not, reason is the string key telling why.
	/// </summary>
	public static bool IsValidUsername(string name, out string reason)
	{
		reason = null;
		if (string.IsNullOrEmpty(name) || name.Trim().Length < cMinUsernameLength)
			reason = "NicknameError.TooShort";
		else if (name.Length > cMaxUsernameLength)
			reason = "NicknameError.TooLong";
		else if (!char.IsLetterOrDigit(name[0]) || name.Any(c => !char.IsLetterOrDigit(c) && c != ' ' && c != '_'))
			reason = "NicknameError.InvalidCharacters";
		return reason == null;
	}

	public void SetUserName(string name) { UserName = name; }

	/// <summary>Forgets which things are new; with notify each cleared thing is announced.</summary>
	public void ResetNewThings(bool notify)
	{
		List<FNewThing> things = NewThingCollection.ToList();
		NewThingCollection = new FNewThingCollection();
		if (notify)
			foreach (FNewThing thing in things)
				FireStateChangeEvent(new FMetaChangeNewThing { Verb = MetaChangeVerb.Clear, Category = thing.Category, Value = thing.Value });
	}

	public bool IsNewThing(NewThingCategory category, int value) { return IsNewThing(new FNewThing(category, value)); }

	/// <summary>Whether the player's gem pass has run out (it runs one day per claimable day from its start).</summary>
	public bool HasExpiredGemPass()
	{
		return HasGemPass() && DateTime.UtcNow >= GemPass.StartTime.AddDays(GemPass.PassType);
	}

	/// <summary>The first pack that opens by itself, or null.</summary>
	public FPlayerPack GetNextAutoOpenPack()
	{
		return Packs.FirstOrDefault(p => p.GetProtoPack() != null && p.GetProtoPack().AutoOpen);
	}

	/// <summary>Whether a level of the campaign is unlocked (levels do not keep the difficulty's name, so any difficulty counts).</summary>
	public bool GetCampaignUnlocked(string campaign, string difficulty)
	{
		return mCampaignLevels.Values.Any(level => level.Group == campaign);
	}

	/// <summary>Notes crafting stations whose craft has finished; true when one finished since the last call.</summary>
	public bool UpdateCraftingStations()
	{
		bool finished = false;
		foreach (FCraftingStation station in OwnedCraftingStations.Values)
		{
			if (!station.Complete)
				mFinishedStations.Remove(station.StationGUID);
			else
				finished |= mFinishedStations.Add(station.StationGUID);
		}
		return finished;
	}

	/// <summary>Fusion stations run no timed work, so none ever finishes.</summary>
	public bool UpdateFusionStations() { return false; }
}

public partial class FNewThingCollection
{
	public List<FNewThing> ToList() { return mThings.ToList(); }
}

}
