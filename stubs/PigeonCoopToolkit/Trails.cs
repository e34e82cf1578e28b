// Stand-in for the trail-effects package (PigeonCoopToolkit.Effects.Trails): plain components that draw
// no trail; the project only names these types.
using UnityEngine;

namespace PigeonCoopToolkit.Effects.Trails
{
	public class Trail : MonoBehaviour { }
	public class SmoothTrail : MonoBehaviour { }
	public class SmokeTrail : MonoBehaviour { }
}
