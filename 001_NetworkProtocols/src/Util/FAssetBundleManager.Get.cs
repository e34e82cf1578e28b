using UnityEngine;

/// <summary>The game's downloaded asset bundles.</summary>
public static partial class FAssetBundleManager
{
	/// <summary>The asset at that path, loaded through the engine.</summary>
	public static T Get<T>(string path) where T : Object { return Resources.Load<T>(path); }
}
