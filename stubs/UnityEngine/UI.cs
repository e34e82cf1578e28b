// Stand-in for the Unity engine's UI components (UnityEngine.UI). Not the engine: plain components holding nothing.
namespace UnityEngine.UI
{
	public class LayoutElement : Behaviour
	{
	}
}
