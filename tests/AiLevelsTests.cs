using System;
using System.IO;
using System.Linq;
using TangoServers;
using UnityEngine;
using Xunit;
using static TestHost;

/// <summary>
/// Levels against the AI for a new player with no deck, on a started FApp against the stand-in meta
/// server and game server, whose unlisted hosted games get the AI's seat: the first mission straight from the
/// welcome page, and a level picked on the Solo tab; each match shows its own players and turn.
/// </summary>
public class AiLevelsTests : IDisposable
{
	readonly MetaServer mMetaServer;
	readonly GameServer mGameServer;
	readonly GameObject mApp;

	public AiLevelsTests()
	{
		int metaPort = FreePort();
		Environment.SetEnvironmentVariable("TANGO_META_URL", "ws://127.0.0.1:" + metaPort + "/");
		Environment.SetEnvironmentVariable("TANGO_GAME_PORT", FreePort().ToString());
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", Path.Combine(Path.GetTempPath(), "tango-ai-" + Guid.NewGuid()));
		mMetaServer = new MetaServer(metaPort);
		mGameServer = new GameServer();
		(mApp = new GameObject("App")).AddComponent<FApp>();
		Wait(() => FApp.InitComplete && FApp.HUD.PageWelcome.OnStage && !FApp.HUD.Pages.Any(p => p.IsTransitioning));
	}

	public void Dispose()
	{
		FApp.QuitGame();
		FApp.PageVisWorld = null;
		UnityEngine.Object.Destroy(mApp);
		EngineHost.Frame(1f / 60f);
		mGameServer.Dispose();
		mMetaServer.Dispose();
		foreach (string name in new[] { "TANGO_META_URL", "TANGO_GAME_PORT", "TANGO_DATA_DIR" })
			Environment.SetEnvironmentVariable(name, null);
	}


	/// <summary>Touches the named node at its centre once it lies on the screen and its page has come in.</summary>
	static void Tap(string name)
	{
		Wait(() => OnScreen(name) && !PageOf(Futile.FindNode(name)).IsTransitioning);
		Assert.NotNull(Futile.TouchManager.Tap(Futile.FindNode(name).ScreenCenter));
		Frames(20);
	}

	static FUIPage PageOf(FNode node) { return node as FUIPage ?? PageOf(node.Parent); }

	/// <summary>The match against the AI on the map: behind the VS intro, then the player's turns and the AI's.</summary>
	static void PlayAgainstTheAI(string mapName, string mapTitle)
	{
		Wait(() => FApp.VisWorld != null && FApp.HUD.PageVSIntro.OnStage);
		Assert.Equal(mapName, FApp.VisWorld.SimWorld.MapName);
		Assert.Equal(new[] { FApp.PlayerMeta.UserFriendlyName, "AI" }, FApp.VisWorld.SimWorld.Players.Select(p => p.Name));
		Wait(() => ((FLabel)Futile.FindNode("PageVSIntro.DetailsNode.MapTitle")).Text == mapTitle);
		string name = FApp.PlayerMeta.UserFriendlyName;
		Wait(() => OnScreen("PageVisWorld.PlayerStatus") && Text("PageVisWorld.PlayerStatus") == name + "  AI");
		Assert.Null(Futile.FindNode("PageVisWorld.TurnTimer"));
		Tap("PageVSIntro.ReadyButton");
		Wait(() => !FApp.VisWorld.SimWorld.IsPregame && !FApp.HUD.PageVSIntro.OnStage && FApp.VisWorld.IsControlPlayersTurn());
		Wait(() => Text("PageVisWorld.PlayerStatus") == name + " *  AI" && OnScreen("PageVisWorld.NotifyText"));
		Frames(120);
		Assert.InRange((float)FApp.VisWorld.SimWorld.TurnTimeRemaining, 27.5f, 28.5f);
		for (int round = 2; round <= 3; round++)
		{
			Tap("PageVisWorld.TurnButton");
			Wait(() => FApp.VisWorld.RoundCount == round && FApp.VisWorld.IsControlPlayersTurn());
		}
	}

	/// <summary>The match page is reused: the Solo level after the first mission shows its own players and turn.</summary>
	[Fact]
	public void TheWelcomePageGoesOnIntoTheFirstMissionAgainstTheAIUntilThePlayerLeavesForTheHubAndTheNextMatchIsItsOwn()
	{
		Tap("Button.NextButton");
		PlayAgainstTheAI("MapStoryFTUE001", "The Academy Gates");
		Input.PressKey(KeyCode.Escape);
		Tap("YesNoDialog.Button0");
		Wait(() => FApp.VisWorld == null && !FApp.PageVisWorld.OnStage && FApp.HUD.PageBlade.OnStage && FApp.HUD.PageSolo.OnStage);
		Tap("PageSolo.Poster.FTUECampaign.Collider");
		Tap("Button.MapStoryFTUE001.VisibleName");
		Tap("PageSolo.PlayDeck.PlayButton");
		PlayAgainstTheAI("MapStoryFTUE001", "The Academy Gates");
	}

	[Fact]
	public void ANewPlayerPicksTheFirstLevelOfACampaignOnTheSoloTabAndPlaysItAgainstTheAI()
	{
		FApp.HUD.PopPage(FApp.HUD.PageWelcome, false);
		Tap("PageBlade.ButtonSolo.Button");
		Tap("PageSolo.Poster.FTUECampaign.Collider");
		Assert.Equal(new[] { "Button.MapStoryFTUE001.VisibleName" }, Futile.FindNode("PageSolo.Levels").Children.Select(c => c.Name));
		Tap("Button.MapStoryFTUE001.VisibleName");
		Tap("PageSolo.PlayDeck.PlayButton");
		PlayAgainstTheAI("MapStoryFTUE001", "The Academy Gates");
	}
}
