/*
 * Checks FDownloadManager against a local HttpListener. A fetched URL is cached on disk under
 * TANGO_DATA_DIR and served from that cache after Init runs again. A 404 reaches Failed with the
 * status as its message. A cache entry with a time to live under one expires. RunUntil pumps
 * frames with 10 ms sleeps, up to 500 times, so callbacks raised from the frame loop can fire.
 * Each test uses its own temp folder and deletes it afterward.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class DownloadTests
{
	/// <summary>Serves /file (counting hits) and answers 404 to anything else, on 127.0.0.1.</summary>
	sealed class Server : IDisposable
	{
		readonly HttpListener mListener = new HttpListener();
		public int Hits;
		public readonly string Root;

		public Server()
		{
			// The port comes from the process id: for pid 4321 it is 18000 + 321 = 18321. Test
			// processes with different ids thus tend to get different ports.
			int port = 18000 + Environment.ProcessId % 1000;
			Root = "http://127.0.0.1:" + port + "/";
			mListener.Prefixes.Add(Root);
			mListener.Start();
			mListener.BeginGetContext(Serve, null);
		}

		void Serve(IAsyncResult result)
		{
			HttpListenerContext context;
			// EndGetContext throws once the listener is closed, which ends the chain of Serve
			// calls.
			try { context = mListener.EndGetContext(result); } catch (Exception) { return; }
			// The next BeginGetContext is queued before this request is handled, so a request
			// arriving meanwhile is still accepted.
			mListener.BeginGetContext(Serve, null);
			byte[] body = Encoding.UTF8.GetBytes("payload");
			if (context.Request.Url.AbsolutePath == "/file")
				Interlocked.Increment(ref Hits);
			else
				context.Response.StatusCode = 404;
			// The same body is written for a 404 as for /file.
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		public void Dispose() { mListener.Close(); }
	}

	static void RunUntil(Func<bool> done)
	{
		for (int i = 0; i < 500 && !done(); i++)
		{
			EngineHost.Frame(1f / 60f);
			Thread.Sleep(10);
		}
	}

	[Fact]
	public void AUrlIsDownloadedCachedAndServedFromTheCacheAndAFailureIsReported()
	{
		string dir = Path.Combine(Path.GetTempPath(), "tango-download-" + Guid.NewGuid());
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", dir);
		try
		{
			using (Server server = new Server())
			{
				FDownloadManager.Init();
				string url = server.Root + "file";
				string got = null;
				FDownloadEntry first = FDownloadManager.DownloadURL(url, true, true, -1f);
				first.Succeeded += entry => { got = Encoding.UTF8.GetString(entry.Bytes); return true; };
				RunUntil(() => got != null);
				Assert.Equal("payload", got);
				// The first download's bytes must be in the cache once Succeeded has run.
				Assert.True(FDownloadManager.IsInCache(url));

				FDownloadManager.Init();
				got = null;
				FDownloadEntry second = FDownloadManager.DownloadURL(url, true, true, -1f);
				// After Init runs again, the same URL must come from the cache. The server's hit
				// count must stay at 1, showing no second request went out.
				Assert.True(second.FromCache);
				second.Succeeded += entry => { got = Encoding.UTF8.GetString(entry.Bytes); return true; };
				RunUntil(() => got != null);
				Assert.Equal("payload", got);
				Assert.Equal(1, server.Hits);

				string error = null;
				FDownloadManager.DownloadURL(server.Root + "missing", false, false, 0f).Failed += (entry, message) => error = message;
				RunUntil(() => error != null);
				// The Failed message is the status code as text.
				Assert.Equal("404", error);
			}
		}
		finally
		{
			Environment.SetEnvironmentVariable("TANGO_DATA_DIR", null);
			Directory.Delete(dir, true);
		}
	}

	[Fact]
	public void ACacheEntryWithAFractionalTimeToLiveExpires()
	{
		string dir = Path.Combine(Path.GetTempPath(), "tango-download-" + Guid.NewGuid());
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", dir);
		try
		{
			FDownloadManager.Init();
			// The entry gets a time to live of 0.05 and the test sleeps 100 ms; after Init runs
			// again it must be gone.
			FDownloadManager.SaveToCache("http://127.0.0.1/short", new byte[] { 1 }, 0.05f);
			Thread.Sleep(100);
			FDownloadManager.Init();
			Assert.False(FDownloadManager.IsInCache("http://127.0.0.1/short"));
		}
		finally
		{
			Environment.SetEnvironmentVariable("TANGO_DATA_DIR", null);
			Directory.Delete(dir, true);
		}
	}
}
