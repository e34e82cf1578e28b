// Stand-in for the Unity engine's audio (AudioClip, AudioSource). Not the engine: nothing is heard; a source
// holds its clip, volume, pitch, loop and distances, and isPlaying tells whether Play was called since the last Stop.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		/// <summary>The clip's length in seconds; a blank placeholder clip has none.</summary>
		public float length { get; set; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		/// <summary>0 for a sound heard the same everywhere (2D), 1 for one placed in the world (3D).</summary>
		public float spatialBlend { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
	}
}
