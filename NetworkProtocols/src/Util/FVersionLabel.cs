using UnityEngine;

/// <summary>The client's version as shown to players (e.g. on the persona panel).</summary>
public static class FVersionLabel
{
	public static string GetVersionString() { return "v" + Application.version; }
}
