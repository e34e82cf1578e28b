namespace TangoMeta
{
using System;
using System.Collections.Generic;
using System.Linq;

public partial class FPlayerMeta
{
	/// <summary>The games the player has recorded, oldest first.</summary>
	public List<FGameRecord> GameRecords { get; private set; } = new List<FGameRecord>();

	[ChangeVerbHandler(MetaChangeVerb.Create), UsedImplicitly]public void HandleChangeCreateGameRecord(FMetaChangeGameRecord change) { GameRecords.Add(change.GameRecord); }

	[ChangeVerbHandler(MetaChangeVerb.Set), UsedImplicitly]public void HandleChangeSetGemPassRepurchaseFlow(FMetaChangeGemPass change) { GemPass.HasShownRepurchaseFlow = change.HasShownRepurchaseFlow; }

	/// <summary>Sets the attribute ("Attempts" or "Wins") of an unlocked level to Quantity.</summary>
	[ChangeVerbHandler(MetaChangeVerb.Set), UsedImplicitly]public void HandleChangeSetLevelAttribute(FMetaChangeLevel change)
	{
		FLevelInfo info = GetLevelInfo(change);
		if (info != null && change.Attribute == "Wins")
			info.Wins = change.Quantity;
		else if (info != null)
			info.Attempts = change.Quantity;
	}

	/// <summary>Applies the change here and records it in the delta for the other end.</summary>
	public FMetaChange ApplyChange(FMetaChange change, FMetaCommandDelta delta)
	{
		ApplyChange(change);
		delta.Changes.Add(change);
		return change;
	}

	/// <summary>Gives a pack with a new random seed, recorded in the delta.</summary>
	public FMetaChange AddRandomPack(string packName, FMetaCommandDelta delta)
	{
		return ApplyChange(new FMetaChangePack { Verb = MetaChangeVerb.Create, PackName = packName, Seed = FRandom.Generic.NextInt(), Quantity = 1 }, delta);
	}

	/// <summary>Sets the duel chest, its points and its cooldown, recorded in the delta.</summary>
	public FMetaChange ChangeDuelChest(int duelChestDBID, int points, DateTime cooldown, FMetaCommandDelta delta)
	{
		return ApplyChange(new FMetaChangeDuelChest { Verb = MetaChangeVerb.Set, DuelChestDBID = duelChestDBID, DuelChestPoints = points, DuelChestCooldown = cooldown }, delta);
	}

	/// <summary>Records the station's state in the delta, so the other end's copy takes it over.</summary>
	public void UpdateStation(FCraftingStation station, FMetaCommandDelta delta)
	{
		FCraftingStation copy = new FCraftingStation();
		copy.Update(station);
		ApplyChange(new FMetaChangeCraftingStation { Verb = MetaChangeVerb.Update, CraftingStationDBID = copy.ProtoCraftingStation.DBID, Guid = Guid.Parse(copy.StationGUID), CraftingStation = copy }, delta);
	}

	public void UpdateStation(FFusionStation station, FMetaCommandDelta delta)
	{
		FFusionStation copy = new FFusionStation();
		copy.Update(station);
		ApplyChange(new FMetaChangeFusionStation { Verb = MetaChangeVerb.Update, FusionStationDBID = copy.ProtoFusionStation.DBID, Guid = Guid.Parse(copy.StationGUID), FusionStation = copy }, delta);
	}

	/// <summary>When the named reward chest may next be claimed; DateTime.MinValue when it never was.</summary>
	public DateTime GetCooldown(string chestName)
	{
		DateTime cooldown;
		RewardChestCooldown.TryGetValue(chestName, out cooldown);
		return cooldown;
	}

	/// <summary>The level of the punch-card chest the next punch gives: the punches made, round its levels.</summary>
	public int GetNextPunchLevel(string chestName)
	{
		int punches;
		PunchCardChestLastPunchLevel.TryGetValue(chestName, out punches);
		FPunchCardChest chest = FMeta.RewardChestManager.GetPunchCardChest(chestName);
		return chest == null ? punches : punches % chest.LevelPacks.Count;
	}

	/// <summary>The levels of the challenge group the player has won.</summary>
	public int CountChallengeLevelsWon(string group) { return mChallengeLevels.Values.Count(l => l.Group == group && l.Wins > 0); }
}

}
