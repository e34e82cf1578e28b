using System.Net;
using System.Net.Sockets;
using UnityEngine;

/// <summary>The host's part the tests share: frames run back to back (not paced to real time), and a free port for a stand-in server.</summary>
static class TestHost
{
	public static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
			EngineHost.Frame(1f / 60f);
	}

	public static int FreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}
}
