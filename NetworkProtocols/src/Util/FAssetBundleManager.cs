using System;
using UnityEngine;

/// <summary>
/// The game's asset bundles and their background download. This build ships no bundles to download: what
/// the client loads comes with it, so downloading is finished from the start and every map can start.
/// </summary>
public static class FAssetBundleManager
{
	/// <summary>Raised with a download phase's number when that phase has finished (-1: all of them).</summary>
	public static event Action<int> OnDownloadPhaseComplete;

	public static bool IsDownloadError { get { return false; } }
	public static bool IntrospectingBundles { get { return false; } }
	public static bool IsFinishedDownloading { get { return true; } }

	/// <summary>The share of a phase (-1: of everything) downloaded, from 0 to 1.</summary>
	public static float GetPhaseDownloadedPercent(int phase) { return 1f; }

	public static bool CanStartMap(string mapName) { return IsFinishedDownloading; }

	/// <summary>The asset at that path, loaded through the engine.</summary>
	public static T Get<T>(string path) where T : UnityEngine.Object { return Resources.Load<T>(path); }
}
