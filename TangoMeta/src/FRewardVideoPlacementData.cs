/*
 * Stores reward-video state for one placement: its name, when its cooldown ends, the last reward
 * time and a count for the last day. The binary form is a version number followed by those four
 * values in that order. BinRead reads the version without using it and always returns true, so
 * read and write orders must stay matched.
 */
using System;
//=================================================================//
//=================================================================//
public class FRewardVideoPlacementData : IBinReadWrite
{
  public const uint cCurrentBinaryVersion = 0;

  public FRewardVideoPlacementData()
  {
  }

  //-----------------------------------------------------------------//
  public FRewardVideoPlacementData(string _placementName, DateTime _cooldownExpiration, DateTime _lastRewardTime, int _lastDayRewardCount)
  {
    PlacementName = _placementName;
    CooldownExpiration = _cooldownExpiration;
    LastRewardTime = _lastRewardTime;
    LastDayRewardCount = _lastDayRewardCount;
  }

  // IBinReadWrite
  //
  public bool BinRead(FBinReader reader)
  {
    uint version = reader.ReadUInt();
    PlacementName = reader.ReadString();
    CooldownExpiration = reader.ReadDateTime();
    LastRewardTime = reader.ReadDateTime();
    LastDayRewardCount = reader.ReadInt();
    return true;
  }

  //-----------------------------------------------------------------//
  public void BinWrite(FBinWriter writer)
  {
    // Field order here must match BinRead.
    writer.Write(cCurrentBinaryVersion);
    writer.Write(PlacementName);
    writer.Write(CooldownExpiration);
    writer.Write(LastRewardTime);
    writer.Write(LastDayRewardCount);
  }

  public string PlacementName { get; set; }
  public DateTime CooldownExpiration { get; set; }
  public DateTime LastRewardTime { get; set; }
  public int LastDayRewardCount { get; set; }
}
