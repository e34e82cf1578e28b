// Stand-in for the Unity engine's rendering objects (textures, materials, shaders, meshes, renderers).
// Not the engine: nothing is drawn; these hold the values set on them and art loads as blank placeholders.
namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

		public void LoadRawTextureData(byte[] data) { }
		public void Apply() { }
		/// <summary>Nothing is decoded: the texture stays a blank placeholder.</summary>
		public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Gives a new shader for any name, even one that matches no shader; Unity returns null for
		/// an unknown name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; }

		public Shader shader { get; set; }
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }

		readonly System.Collections.Generic.Dictionary<string, object> mProperties = new System.Collections.Generic.Dictionary<string, object>();

		public void SetTexture(string name, Texture value) { mProperties[name] = value; }
		public void SetColor(string name, Color value) { mProperties[name] = value; }
		public void SetVector(string name, Vector4 value) { mProperties[name] = value; }
		public void SetFloat(string name, float value) { mProperties[name] = value; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public int[] triangles { get; set; } = new int[0];
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public Material material { get; set; }
		/// <summary>
		/// Both properties share one Material here; in Unity, reading material makes a per-renderer
		/// copy.
		/// </summary>
		public Material sharedMaterial { get { return material; } set { material = value; } }
	}

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}

	public class MeshRenderer : Renderer
	{
	}
}
