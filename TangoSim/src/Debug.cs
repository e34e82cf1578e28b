namespace TangoSim
{
	/// <summary>The sim's log; in the client it writes to the engine's log.</summary>
	public static class Debug
	{
		public static void LogWarning(object message) { UnityEngine.Debug.LogWarning(message); }

		public static void LogError(object message) { UnityEngine.Debug.LogError(message); }
	}
}
