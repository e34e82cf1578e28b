/*
 * Gives screen layout values for a fixed 150-unit letterbox bar subtracted twice; for example, a
 * screen 1080 high leaves 780 between the bars.
 */
using UnityEngine;

namespace FUI
{
	internal static class Screens
	{
		//--------------------
		// Macros
		//--------------------

        public static Vector2 LetterboxSize { get { return new Vector2(Futile.Screen.Width, cLetterboxHeight); } }
        public static float ScreenHeightMinusLetterboxes { get { return Futile.Screen.Height - cLetterboxHeight - cLetterboxHeight; } }

        public const float cLetterboxHeight = 150.0f;
	}
}
