// The start: does the host's part. It starts the stand-in servers on 127.0.0.1 (the meta server and the
// game server, at the ports TANGO_META_PORT and TANGO_GAME_PORT; not with TANGO_START_SERVERS=0), creates the app's root object (a
// GameObject with FApp), runs frames at their real pace and reads simple lines from standard input:
//   frames N    run N frames (1/60 s each)
//   tap Name    touch the named node at its on-screen centre, once the pages have come in; tap Name dx dy touches dx right and dy up of it
//   drag Name dx dy  press at the named node's centre, move dx right and dy up, release (a scroll list follows)
//   type text   type into the focused text entry
//   key Code    press a key (UnityEngine.KeyCode name) for the next frame
//   show        print what is on screen: the scene's objects (with the sound each plays) and the visible node tree with label texts
//   meta stop   stop the meta server (its accounts are kept); meta start starts it again
//   quit        end (so does the end of input)
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using TangoServers;
using UnityEngine;

static class Program
{
	const float cFrameTime = 1f / 60f;

	static readonly MetaAccountStore sAccounts = new MetaAccountStore();
	static MetaServer sMetaServer;

	static int Main(string[] args)
	{
		// A second player: only the client, joining the servers another example started (TANGO_START_SERVERS=0).
		if (FConfig.Setting("TANGO_START_SERVERS", "1") == "0")
			return Run();
		sMetaServer = new MetaServer(0, sAccounts);
		using (new GameServer())
			try
			{
				return Run();
			}
			finally
			{
				if (sMetaServer != null)
					sMetaServer.Dispose();
			}
	}

	static int Run()
	{
		new GameObject("App").AddComponent<FApp>();
		RunFrames(1);
		string line;
		while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
				continue;
			string command = line.Split(' ')[0];
			string rest = line.Substring(command.Length).Trim();
			switch (command)
			{
				case "frames":
					int count;
					RunFrames(int.TryParse(rest, out count) ? count : 1);
					break;
				case "tap":
				case "drag":
					Vector2 offset = Vector2.zero;
					string[] words = rest.Split(' ');
					if (words.Length > 2 && float.TryParse(words[words.Length - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out offset.x)
						&& float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out offset.y))
						rest = string.Join(" ", words, 0, words.Length - 2);
					else
						offset = Vector2.zero;
					// As a user would, it waits (up to 5 s) for the pages coming in or going out to settle.
					for (int i = 0; i < 300 && FApp.HUD != null && FApp.HUD.Pages.Any(p => p.IsTransitioning); i++)
						RunFrames(1);
					FNode node = Futile.FindNode(rest);
					if (node == null)
						Console.WriteLine("nothing on screen named " + rest);
					else
					{
						FUICollider took = command == "tap" ? Futile.TouchManager.Tap(node.ScreenCenter + offset) : Futile.TouchManager.Drag(node.ScreenCenter, offset);
						if (took == null)
							Console.WriteLine("nothing to touch at " + rest);
						RunFrames(1);
					}
					break;
				case "type":
					if (!Futile.TypeText(rest))
						Console.WriteLine("no text entry on screen");
					RunFrames(1);
					break;
				case "key":
					KeyCode key;
					if (Enum.TryParse(rest, out key))
					{
						Input.PressKey(key);
						RunFrames(1);
					}
					else
						Console.WriteLine("unknown key: " + rest);
					break;
				case "show":
					Show();
					break;
				case "meta":
					if (rest == "stop" && sMetaServer != null)
					{
						sMetaServer.Dispose();
						sMetaServer = null;
					}
					else if (rest == "start" && sMetaServer == null)
						sMetaServer = new MetaServer(0, sAccounts);
					break;
				case "quit":
					EngineHost.QuitRequested = true;
					break;
				default:
					Console.WriteLine("unknown line: " + line);
					break;
			}
		}
		EngineHost.Shutdown();
		return 0;
	}

	/// <summary>Runs the frames no faster than 60 a second, so the servers' answers come in as in a real run.</summary>
	static void RunFrames(int count)
	{
		Stopwatch clock = Stopwatch.StartNew();
		for (int i = 0; i < count && !EngineHost.QuitRequested; i++)
		{
			EngineHost.Frame(cFrameTime);
			int ahead = (int)((i + 1) * cFrameTime * 1000 - clock.ElapsedMilliseconds);
			if (ahead > 0)
				Thread.Sleep(ahead);
		}
	}

	static void Show()
	{
		Console.WriteLine("frame " + Time.frameCount + ", time " + Time.time.ToString("F2") + " s");
		foreach (GameObject go in EngineHost.RootObjects())
			ShowObject(go, 0);
		Console.Write(Futile.DescribeStage());
	}

	static void ShowObject(GameObject go, int depth)
	{
		AudioSource audio = go.GetComponent<AudioSource>();
		Console.WriteLine(new string(' ', depth * 2) + go.name + (audio != null && audio.isPlaying ? " (playing " + audio.clip.name + ", volume " + audio.volume.ToString("0.00") + ")" : ""));
		for (int i = 0; i < go.transform.childCount; i++)
			ShowObject(go.transform.GetChild(i).gameObject, depth + 1);
	}
}
