using TangoMeta;
using TangoSim;

/// <summary>What the pages show of the player's feature and faction locks.</summary>
public static class FVisPlayerFeatureHelper
{
	public static bool GetFeatureAvailable(PlayerFeatures feature) { return FApp.PlayerMeta != null && FApp.PlayerMeta.IsPlayerFeatureUnlocked(feature); }

	/// <summary>The level that unlocks the feature; past the top level when no level does (it waits on a release).</summary>
	public static int GetFeatureLockedLevel(PlayerFeatures feature)
	{
		FProtoPlayerFeature proto = FMeta.PlayerFeatureManager.GetProtoPlayerFeature(feature);
		return proto != null && proto.Level > 0 ? proto.Level : FMetaProtoPlayerLevelManager.MaxLevel + 1;
	}

	public static string GetFeatureString(PlayerFeatures feature) { return FLoc.GetString("PlayerFeature." + feature); }

	public static string GetFeatureLockedString(PlayerFeatures feature)
	{
		int level = GetFeatureLockedLevel(feature);
		return level > FMetaProtoPlayerLevelManager.MaxLevel ? FLoc.Format("PageBlade.FeatureLockedRelease") : FLoc.Format("PageBlade.FeatureLockedUntilLevel", level);
	}

	/// <summary>A faction of the catalogue.</summary>
	public static bool GetFactionAvailable(int factionDBID) { return FSimFactionManager.GetFactionByDBID(factionDBID) != null; }
}
