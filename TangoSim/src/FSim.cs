using UnityEngine;

namespace TangoSim
{
	/// <summary>The simulation's build number and its log lines.</summary>
	public static class FSim
	{
		/// <summary>The build both ends of the meta protocol must share; 0 accepts any.</summary>
		public static int EffectiveBuildNumber = 1;

		public static void Warning(string message) { Debug.LogWarning(message); }
		public static void Error(string message) { Debug.LogError(message); }
	}
}
