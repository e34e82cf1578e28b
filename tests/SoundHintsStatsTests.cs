/*
 * Starts FApp on a temporary data folder, with or without a MetaServer. It then checks the music
 * and effects played by the pooled audio helpers, in-match play-cards hints, lifetime stats kept
 * in Stats.xml, the frame-time graph and the Steam startup path. WithApp owns setup and teardown,
 * and hands its body a function that rebuilds the app. Match tests build a small FSimWorld
 * themselves and move turns on by sending end-turn commands through FApp.VisWorld.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using TangoMeta;
using TangoServers;
using TangoSim;
using UnityEngine;
using Xunit;
using static TestHost;

/// <summary>Sound, in-match hints, lifetime stats, the frame-time graph and Steam, on an FApp started as the host starts it.</summary>
public class SoundHintsStatsTests
{
	/// <summary>
	/// Runs the body with the app started on its own data folder (body's argument: it starts the app again); with a
	/// meta server, each start waits until the profile has loaded. The app is taken down after.
	/// </summary>
	static void WithApp(bool server, Action<Func<GameObject>, string> body)
	{
		// The URL is set even when no server is started.
		int port = FreePort();
		string dataDir = Path.Combine(Path.GetTempPath(), "tango-sound-" + Guid.NewGuid());
		Environment.SetEnvironmentVariable("TANGO_META_URL", "ws://127.0.0.1:" + port + "/");
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", dataDir);
		MetaServer metaServer = server ? new MetaServer(port) : null;
		GameObject app = null;
		// Destroys any previous app and runs a frame before building the next one, so two FApp
		// objects never coexist.
		Func<GameObject> start = () =>
		{
			if (app != null)
			{
				UnityEngine.Object.Destroy(app);
				Frames(1);
			}
			(app = new GameObject("App")).AddComponent<FApp>();
			Frames(3);
			// With a server, waits up to 500 frames at 10 ms each for init to complete; without
			// one, returns after three frames.
			for (int i = 0; i < 500 && server && !FApp.InitComplete; i++)
			{
				Frames(1);
				Thread.Sleep(10);
			}
			return app;
		};
		try
		{
			start();
			body(start, dataDir);
		}
		finally
		{
			// Cleared because StartMatch sets these globals and they outlive the app object.
			FApp.VisWorld = null;
			FApp.PageVisWorld = null;
			UnityEngine.Object.Destroy(app);
			Frames(1);
			if (metaServer != null)
				metaServer.Dispose();
			Environment.SetEnvironmentVariable("TANGO_META_URL", null);
			Environment.SetEnvironmentVariable("TANGO_DATA_DIR", null);
		}
	}

	/// <summary>What the pooled audio helpers play: "clip volume" each.</summary>
	static List<string> Playing()
	{
		// Uses the last root object of that name; each playing source appears as clip name and
		// volume to two decimals, sorted so asserts do not depend on pool order.
		Transform helpers = EngineHost.RootObjects().Last(go => go.name == "zzzzzzAudioHelpers").transform;
		return Enumerable.Range(0, helpers.childCount).Select(i => helpers.GetChild(i).GetComponent<AudioSource>())
			.Where(s => s.isPlaying).Select(s => s.clip.name + " " + s.volume.ToString("0.00")).OrderBy(s => s).ToList();
	}

	[Fact]
	public void TheHubsMusicFromTheShippedSoundSetsChangesIntensityAndCrossfadesToAnotherTheme()
	{
		WithApp(false, (start, dataDir) =>
		{
			FSoundManager sound = FApp.SoundManager;
			Frames(30);
			// The base theme plays at 0.40 and both extra layers play silently at 0.00.
			Assert.Equal(new[] { "Sounds/Music/MainMenuTheme 0.40", "Sounds/Music/MainMenuTheme.Layer2 0.00", "Sounds/Music/MainMenuTheme.Layer3 0.00" }, Playing());
			// Raising intensity brings layer 2 up to 0.40 over 250 frames; after the step back,
			// intensity reads 1 and layer 2 is silent again.
			sound.ChangeMusicIntensity(1);
			Frames(250);
			Assert.Contains("Sounds/Music/MainMenuTheme.Layer2 0.40", Playing());
			sound.ChangeMusicIntensity(-1);
			Frames(250);
			Assert.Equal(1, sound.MusicIntensity);
			Assert.Contains("Sounds/Music/MainMenuTheme.Layer2 0.00", Playing());

			// Thirty frames into the change, the new theme is still at 0.00 and the old one is
			// between 0.1 and 0.3; ninety frames later only the battle theme plays, at 0.30.
			sound.PlayMusic("BattleTheme");
			Frames(30);
			List<string> crossfading = Playing();
			Assert.Contains("Sounds/Music/BattleTheme 0.00", crossfading);
			Assert.InRange(float.Parse(crossfading.Single(s => s.StartsWith("Sounds/Music/MainMenuTheme ")).Split(' ')[1]), 0.1f, 0.3f);
			Frames(90);
			Assert.Equal(new[] { "Sounds/Music/BattleTheme 0.30" }, Playing());
		});
	}

	[Fact]
	public void VolumeSettingsApplyToPlayingLoopsAndALoopEndsWithItsLastUser()
	{
		WithApp(false, (start, dataDir) =>
		{
			FSoundManager sound = FApp.SoundManager;
			// Started twice, so the first stop keeps it playing and only the second ends it.
			sound.PlayExistSound("UI.QuestCollect");
			sound.PlayExistSound("UI.QuestCollect");
			Frames(30);
			Assert.Contains("Sounds/UI/QuestCollect 1.00", Playing());
			// The volumes multiply and apply at once to playing sources with no frames run: master
			// 0.5 halves music and effects, and effect 0.5 further halves only the effect to 0.25.
			sound.MasterVolume = 0.5f;
			Assert.Equal(new[] { "Sounds/Music/MainMenuTheme 0.20", "Sounds/Music/MainMenuTheme.Layer2 0.00", "Sounds/Music/MainMenuTheme.Layer3 0.00", "Sounds/UI/QuestCollect 0.50" }, Playing());
			sound.EffectVolume = 0.5f;
			Assert.Contains("Sounds/Music/MainMenuTheme 0.20", Playing());
			Assert.Contains("Sounds/UI/QuestCollect 0.25", Playing());
			sound.StopExistSound("UI.QuestCollect");
			Frames(30);
			Assert.Contains("Sounds/UI/QuestCollect 0.25", Playing());
			sound.StopExistSound("UI.QuestCollect");
			Frames(30);
			Assert.DoesNotContain(Playing(), s => s.StartsWith("Sounds/UI/QuestCollect"));
		});
	}

	[Fact]
	public void AMissingSoundFileOrSetIsReportedAndTheMusicPlayingGoesOn()
	{
		WithApp(false, (start, dataDir) =>
		{
			FSoundManager sound = FApp.SoundManager;
			// A missing set file returns false, and an unknown theme leaves the current music
			// playing.
			Assert.False(sound.AddSoundSets("NoSuchSounds"));
			sound.PlayMusic("NoSuchTheme");
			Frames(30);
			Assert.Contains("Sounds/Music/MainMenuTheme 0.40", Playing());

			XmlDocument document = new XmlDocument();
			document.LoadXml("<SoundSets><SoundSet Name=\"NoClip\"/><SoundSet Name=\"Chime\"><Sound Clip=\"Sounds/UI/Chime\"/></SoundSet></SoundSets>");
			// One set without a clip makes the load report false and that set is not kept, while
			// the valid set is.
			Assert.False(sound.LoadXml(document.DocumentElement));
			Assert.Null(sound.GetSoundSet("NoClip"));
			Assert.NotNull(sound.GetSoundSet("Chime"));
		});
	}

	/// <summary>A local match on the match page with a free summon card in the control player's hand, as FApp starts one.</summary>
	static FSimWorld StartMatch()
	{
		Frames(60);
		FSimWorld world = new FSimWorld(8, 8, 1) { SimMode = SimModes.Server };
		// Player 0 is the control player and holds one Footman card; the second player is an AI.
		new FSimPlayer(world, "Me").Piles.Hand.Add(new FSimCard(FSimProtoCardManager.GetProtoCard("Footman"), 0));
		new FSimPlayer(world, "AI") { IsAI = true };
		FApp.VisWorld = new FVisWorld(world, 0, null);
		FApp.PageVisWorld = new FPageVisWorld("PageVisWorld");
		FApp.HUD.PushPage(FApp.PageVisWorld);
		world.StartNextPlayerTurn();
		Frames(30);
		return world;
	}

	/// <summary>Each player ends its turn until the control player's turn in that round.</summary>
	static void PlayToRound(FSimWorld world, int round)
	{
		// Ends whichever player's turn it is, including the AI's, until the given round is reached
		// and it is player 0's turn.
		while (world.RoundCount < round || world.TurnPlayerID != 0)
		{
			FApp.VisWorld.SendSimCommand(new FSimCommandEndTurn(world.TurnPlayerID, Fix64.Zero));
			Frames(30);
		}
	}

	/// <summary>
	/// Counts the hint's text key in the stage description, so two copies would count as 2.
	/// </summary>
	static int HintsShown() { return Regex.Matches(Futile.DescribeStage(), "DynamicHint.PlayCards.Desc").Count; }

	[Fact]
	public void AHintHoldingThreeRoundsIsShownOnceOnThePlayersTurnAndGoesWhenTheTurnEnds()
	{
		WithApp(false, (start, dataDir) =>
		{
			FSimWorld world = StartMatch();
			// No hint by round 2; at round 3 exactly one appears, ending the turn removes it, and
			// it shows again in round 4.
			PlayToRound(world, 2);
			Assert.Equal(0, HintsShown());
			PlayToRound(world, 3);
			Frames(120);
			Assert.Equal(1, HintsShown());
			FApp.VisWorld.SendSimCommand(new FSimCommandEndTurn(0, Fix64.Zero));
			Frames(60);
			Assert.Equal(0, HintsShown());
			PlayToRound(world, 4);
			Assert.Equal(1, HintsShown());
		});
	}

	[Fact]
	public void ARoundWithoutAPlayableCardStartsTheHintsCountAgain()
	{
		WithApp(false, (start, dataDir) =>
		{
			FSimWorld world = StartMatch();
			List<FSimCard> hand = world.Players[0].Piles.Hand;
			FSimCard card = hand[0];
			PlayToRound(world, 2);
			// The hand is empty for a round, then the card returns; no hint appears through round
			// 5, and the count only reaches round 6 again.
			hand.Clear();
			PlayToRound(world, 3);
			hand.Add(card);
			PlayToRound(world, 5);
			Assert.Equal(0, HintsShown());
			PlayToRound(world, 6);
			Assert.Equal(1, HintsShown());
		});
	}

	[Fact]
	public void EachSignInCountsASessionAndTheStatsComeBackFromTheirXml()
	{
		WithApp(true, (start, dataDir) =>
		{
			// The first start counts one session; after a restart the count and the added win come
			// back from Stats.xml.
			Assert.Equal(1, FApp.Stat.SessionCount);
			FApp.Stat.WinGame.Add(2);
			start();
			Assert.Equal(2, FApp.Stat.SessionCount);
			Assert.Contains("SessionCount=\"2\"", File.ReadAllText(Path.Combine(dataDir, "Stats.xml")));
			Assert.Equal(2, FApp.Stat.WinGame.Value);

			FPlayerMeta meta = FApp.PlayerMeta;
			int time = FApp.Stat.LifetimeSessionTime;
			// A save time 300 seconds after the session start adds 300 on SessionStart; a save
			// time before the start adds nothing.
			meta.SessionSavedDateTime = meta.SessionStartDateTime.AddSeconds(300);
			FApp.Stat.SessionStart();
			Assert.Equal(time + 300, FApp.Stat.LifetimeSessionTime);
			meta.SessionSavedDateTime = meta.SessionStartDateTime.AddSeconds(-60);
			FApp.Stat.SessionStart();
			Assert.Equal(time + 300, FApp.Stat.LifetimeSessionTime);
		});
	}

	[Fact]
	public void TheFpsGraphOnTheDebugPageFollowsFrameTimes()
	{
		WithApp(true, (start, dataDir) =>
		{
			Frames(60);
			FFPSGraph.Enable(true);
			Frames(120);
			FLineNode graph = FFPSGraph.Instance.Graph;
			// After enabling, the graph hangs off the debug page and holds 100 points.
			Assert.Same(FApp.HUD.PageDebug, graph.Parent);
			Assert.Equal(100, graph.Points.Count);
			// One frame after a 250 ms pause, the last point is expected at (396, 400) in red.
			Thread.Sleep(250);
			Frames(1);
			Assert.Equal(new Vector2(396f, 400f), graph.Points[99]);
			Assert.Equal(Color.red, graph.Colors[99]);

			// Disabling detaches the graph and deactivates its object.
			FFPSGraph.Enable(false);
			Assert.Null(graph.Parent);
			Assert.False(FFPSGraph.Instance.gameObject.activeSelf);
		});
	}

	[Fact]
	public void WithSteamOnItsRestartCheckQuitsTheGameAndWithSteamOffNothingOfItRuns()
	{
		WithApp(false, (start, dataDir) =>
		{
			// Without TANGO_USE_STEAM no quit is requested and no zSteamManager exists.
			Assert.False(EngineHost.QuitRequested);
			Assert.Null(GameObject.Find("zSteamManager"));
		});
		// With the variable set, startup requests a quit and creates zSteamManager; the finally
		// block clears the variable and the flag and destroys that object.
		Environment.SetEnvironmentVariable("TANGO_USE_STEAM", "1");
		try
		{
			WithApp(false, (start, dataDir) =>
			{
				Assert.True(EngineHost.QuitRequested);
				Assert.NotNull(GameObject.Find("zSteamManager"));
			});
		}
		finally
		{
			Environment.SetEnvironmentVariable("TANGO_USE_STEAM", null);
			EngineHost.QuitRequested = false;
			UnityEngine.Object.Destroy(GameObject.Find("zSteamManager"));
			Frames(1);
		}
	}
}
