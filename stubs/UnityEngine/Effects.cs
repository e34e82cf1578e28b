// Stand-in for the Unity engine's effect, animation and drawing types (particles, trails, lights, projectors,
// animation, render textures, Graphics/GL, Gizmos, Matrix4x4, Vector4, AnimationCurve).
// Not the engine: nothing is drawn or animated; components hold the values set on them, and
// AnimationCurve and Matrix4x4 do their real arithmetic.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Vector4
	{
		public float x, y, z, w;

		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
	}

	/// <summary>An affine transform matrix (the bottom row is 0 0 0 1).</summary>
	public struct Matrix4x4
	{
		public Vector3 column0, column1, column2, column3;

		public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale)
		{
			return new Matrix4x4 { column0 = rotation * new Vector3(scale.x, 0f, 0f), column1 = rotation * new Vector3(0f, scale.y, 0f), column2 = rotation * new Vector3(0f, 0f, scale.z), column3 = position };
		}
	}

	public struct Keyframe
	{
		public float time, value;

		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	/// <summary>A curve through its keys, straight between them and flat beyond the ends.</summary>
	public class AnimationCurve
	{
		readonly List<Keyframe> mKeys;

		public AnimationCurve(params Keyframe[] keys) { mKeys = new List<Keyframe>(keys); mKeys.Sort((a, b) => a.time.CompareTo(b.time)); }

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}

		public float Evaluate(float time)
		{
			if (mKeys.Count == 0)
				return 0f;
			if (time <= mKeys[0].time)
				return mKeys[0].value;
			for (int i = 1; i < mKeys.Count; i++)
				if (time <= mKeys[i].time)
					return Mathf.Lerp(mKeys[i - 1].value, mKeys[i].value, Mathf.InverseLerp(mKeys[i - 1].time, mKeys[i].time, time));
			return mKeys[mKeys.Count - 1].value;
		}
	}

	public static class Gizmos
	{
		public static Matrix4x4 matrix { get; set; }
		public static Color color { get; set; }

		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public enum RenderTextureFormat { ARGB32 }
	public enum TextureWrapMode { Repeat, Clamp }

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }

		public static RenderTexture active { get; set; }
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest, Material material) { }
	}

	public static class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
	}

	public class Projector : Behaviour
	{
		public bool orthographic { get; set; }
		public float nearClipPlane { get; set; }
		public float farClipPlane { get; set; }
		public float orthographicSize { get; set; }
		public float aspectRatio { get; set; }
		public int ignoreLayers { get; set; }
		public Material material { get; set; }
	}

	public class ParticleSystem : Component { }
	public class ParticleSystemRenderer : Renderer { }
	public class TrailRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }
	public class Light : Behaviour { }
	public class Cloth : Component { }
	public class Animation : Behaviour { }
	public class Animator : Behaviour { }
	public class AnimationClip : Object { }
	public class Avatar : Object { }
	public class Cubemap : Texture { }
	public class Font : Object { }
	public class TextMesh : Component { }
}
