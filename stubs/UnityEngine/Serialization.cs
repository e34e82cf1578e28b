// Stand-in for the Unity engine's asset and inspector types (ScriptableObject, the serialization callback,
// the inspector attributes, Resources). Not the engine: no asset is shipped, so Resources gives a blank
// placeholder texture or audio clip named after its path and nothing for other types.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
	}

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class RangeAttribute : Attribute
	{
		public RangeAttribute(float min, float max) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	public static class Resources
	{
		public static T Load<T>(string path) where T : Object
		{
			if (typeof(T) == typeof(AudioClip))
				return new AudioClip { name = path } as T;
			return typeof(T) == typeof(Texture2D) ? new Texture2D(1, 1) { name = path } as T : null;
		}
	}
}
