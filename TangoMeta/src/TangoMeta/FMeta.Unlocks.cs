namespace TangoMeta
{
	public static partial class FMeta
	{
		/// <summary>Unlocks on the profile each player feature whose own requirement it now meets.</summary>
		public static void CheckUnlocks(FMetaRequirementData data)
		{
			if (data.PlayerMeta == null)
				return;
			foreach (FProtoPlayerFeature feature in PlayerFeatureManager.Features)
				if (feature.Requirement != null && (data.PlayerMeta.UnlockedPlayerFeatures & feature.Name) == 0 && feature.Requirement.Check(data))
					data.PlayerMeta.UnlockPlayerFeature(feature.Name, feature.LootTable);
		}
	}
}
