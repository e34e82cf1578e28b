// Stand-in for the Unity engine's WWW download object. Not the engine: a file:// URL is read at once,
// any other URL is fetched in the background over System.Net.Http; a coroutine that yields it waits
// until it is done, at least to the next frame as with the engine's downloads. Textures made from the bytes are blank placeholders.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		static readonly HttpClient sClient = new HttpClient();
		volatile bool mDone;
		readonly int mFrame = Time.frameCount;

		public WWW(string url)
		{
			this.url = url;
			if (url.StartsWith("file://"))
			{
				Fetch(() => Task.FromResult(File.ReadAllBytes(url.Substring("file://".Length)))).Wait();
				return;
			}
			Fetch(() => sClient.GetByteArrayAsync(url));
		}

		async Task Fetch(Func<Task<byte[]>> read)
		{
			try
			{
				bytes = await read();
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			mDone = true;
		}

		public string url { get; private set; }
		public byte[] bytes { get; private set; }
		public string error { get; private set; }
		public bool isDone { get { return mDone; } }
		public override bool keepWaiting { get { return !mDone || Time.frameCount == mFrame; } }

		public Texture2D textureNonReadable
		{
			get
			{
				Texture2D texture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
				texture.LoadImage(bytes);
				return texture;
			}
		}
	}
}
