// Stand-in for the engine's UnityEngine.Screen: the window size in pixels (the UI's reference 1920 x 1080).
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
	}
}
