using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The host's part the tests share: frames run back to back (not paced to real time) or at real pace until a
/// condition holds, a tap on a node once its page has come in, and a free port for a stand-in server.
/// </summary>
static class TestHost
{
	/// <summary>Runs frames (at real pace, so the servers' answers arrive) until the condition holds.</summary>
	public static void Wait(Func<bool> done, int frames = 1500)
	{
		for (int i = 0; i < frames && !done(); i++)
		{
			EngineHost.Frame(1f / 60f);
			Thread.Sleep(5);
		}
		Assert.True(done());
	}

	/// <summary>Touches the named node at its centre once it is on screen and no page is coming in or going out.</summary>
	public static void Tap(string name)
	{
		Wait(() => OnScreen(name) && !FApp.HUD.Pages.Any(p => p.IsTransitioning));
		Assert.NotNull(Futile.TouchManager.Tap(Futile.FindNode(name).ScreenCenter));
		Frames(20);
	}

	/// <summary>Whether the named node is up and its centre lies on the screen, where a finger can touch it.</summary>
	public static bool OnScreen(string name)
	{
		FNode node = Futile.FindNode(name);
		return node != null && Futile.Screen.WithinScreen(node.ScreenCenter.x, node.ScreenCenter.y, 0f);
	}

	/// <summary>Redeems the game code on the persona panel's game-code page and dismisses the answer.</summary>
	public static void Redeem(string code)
	{
		Tap("PageBlade.ButtonOptions");
		Tap("Button_Persona.GameCodeButton");
		Assert.True(Futile.TypeText(code));
		Tap("Button.PageGameCode.SubmitButton");
		Tap("OkDialog.Button0");
	}

	public static string Text(string name) { return ((FLabel)Futile.FindNode(name)).Text; }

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
