using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// What this device keeps for the player between runs, in PlayerData.json under Application.persistentDataPath:
/// its own id (the device account signs in with it), the e-mail last used, UI flow marks and the console history.
/// </summary>
public class PlayerData
{
	const string cFileName = "PlayerData.json";
	const int cMaxConsoleCommands = 20;

	[JsonProperty] string mUniqueIdentifier;
	[JsonProperty] List<string> mRewardVideosToClaim = new List<string>();

	public string EmailAddress { get; set; } = string.Empty;
	public bool HasBeenAskedForRating { get; set; }
	public string LastCampaignLevelSetName { get; set; }
	public DateTime NextQuestAnnounceFlowTime { get; set; }
	public List<string> ConsoleCommands { get; private set; } = new List<string>();

	static string FilePath { get { return Path.Combine(Application.persistentDataPath, cFileName); } }

	/// <summary>The saved data, or new data (with a new id) when none is saved or it cannot be read.</summary>
	public static PlayerData Load()
	{
		PlayerData data = null;
		if (File.Exists(FilePath))
		{
			try
			{
				data = JsonConvert.DeserializeObject<PlayerData>(File.ReadAllText(FilePath));
			}
			catch (JsonException e)
			{
				Debug.LogWarning("PlayerData: " + FilePath + " could not be read: " + e.Message);
			}
		}
		data = data ?? new PlayerData();
		if (string.IsNullOrEmpty(data.mUniqueIdentifier))
		{
			data.mUniqueIdentifier = Guid.NewGuid().ToString("N");
			data.RealSave();
		}
		return data;
	}

	/// <summary>This device's id: made once and kept.</summary>
	public string GetUniqueIdentifier() { return mUniqueIdentifier; }

	public void AddConsoleCommand(string command)
	{
		ConsoleCommands.Remove(command);
		ConsoleCommands.Add(command);
		if (ConsoleCommands.Count > cMaxConsoleCommands)
			ConsoleCommands.RemoveAt(0);
	}

	/// <summary>The oldest rewarded video still to claim, or null.</summary>
	public string GetNextRewardVideoToClaim() { return mRewardVideosToClaim.Count > 0 ? mRewardVideosToClaim[0] : null; }

	/// <summary>Keeps a watched video's reward until the hub claims it.</summary>
	public void AddRewardVideoToClaim(string placement)
	{
		mRewardVideosToClaim.Add(placement);
		RealSave();
	}

	public void RemoveRewardVideoToClaim(string placement)
	{
		mRewardVideosToClaim.Remove(placement);
		RealSave();
	}

	/// <summary>Forgets the UI flow marks, as for another account.</summary>
	public void ResetUIFlow()
	{
		LastCampaignLevelSetName = null;
		NextQuestAnnounceFlowTime = DateTime.MinValue;
		RealSave();
	}

	public void Save() { RealSave(); }

	public void RealSave() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented)); }
}
