using System;
using System.IO;
using System.Linq;
using TangoMeta;
using TangoServers;
using UnityEngine;
using Xunit;
using static TestHost;

/// <summary>
/// Controls a new player taps at their centre and labels that follow, on a started FApp against the
/// stand-in meta server: the hub's name after the welcome page, the Multiplayer tab's free chest, the add-friend
/// dialog's close button and an avatar among a chest's rewards.
/// </summary>
public class TapTargetsTests : IDisposable
{
	readonly MetaServer mServer;
	readonly GameObject mApp;

	public TapTargetsTests()
	{
		int port = FreePort();
		Environment.SetEnvironmentVariable("TANGO_META_URL", "ws://127.0.0.1:" + port + "/");
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", Path.Combine(Path.GetTempPath(), "tango-taps-" + Guid.NewGuid()));
		Environment.SetEnvironmentVariable("TANGO_GAME_CODES", "PORTRAIT=PortraitChest");
		mServer = new MetaServer(port);
		(mApp = new GameObject("App")).AddComponent<FApp>();
		Wait(() => FApp.InitComplete && FApp.HUD.PageWelcome.OnStage);
	}

	public void Dispose()
	{
		UnityEngine.Object.Destroy(mApp);
		EngineHost.Frame(1f / 60f);
		mServer.Dispose();
		foreach (string name in new[] { "TANGO_META_URL", "TANGO_DATA_DIR", "TANGO_GAME_CODES" })
			Environment.SetEnvironmentVariable(name, null);
	}


	/// <summary>Touches the named node at its centre once it is on screen and no page is coming in or going out; it must take the touch.</summary>
	static void Tap(string name, string taker = null)
	{
		Wait(() => Futile.FindNode(name) != null && !FApp.HUD.Pages.Any(p => p.IsTransitioning));
		FUICollider took = Futile.TouchManager.Tap(Futile.FindNode(name).ScreenCenter);
		Assert.Equal(taker ?? name + ".Collider", took == null ? null : took.Name);
		Frames(20);
	}


	[Fact]
	public void TheHubShowsTheNameTheWelcomePageStoresAtOnce()
	{
		Tap("Button.NextButton");
		Wait(() => FApp.PlayerMeta.UserName != null && mServer.Store.Get(FApp.MetaConnection.GetAccountId()).Info.Username == FApp.PlayerMeta.UserFriendlyName);
		Assert.Equal(FApp.PlayerMeta.UserFriendlyName, Text("PageBlade.ResourceNode.PlayerName"));
	}

	[Fact]
	public void TheFreeChestTheAddFriendDialogsCloseButtonAndAnAvatarRewardWorkAsShown()
	{
		FApp.HUD.PopPage(FApp.HUD.PageWelcome, false);
		Tap("PageBlade.ButtonMultiplayer.Button");
		Tap("PageMultiplayer.SnackBoxButton");
		Wait(() => FApp.HUD.PageRewards.OnStage && ((FUIButton)Futile.FindNode("Button.PageRewards.ButtonContinue")).Enabled);
		Tap("Button.PageRewards.ButtonContinue");
		Wait(() => !FApp.HUD.PageRewards.OnStage);

		Tap("PageBlade.ButtonSocial.Button");
		Tap("Button.Friends.AddFriendsButton");
		Tap("GuildCreate.TitleBar.CloseButton");
		Wait(() => Futile.FindNode("GuildCreate") == null);

		Redeem("PORTRAIT");
		Tap("PageBlade.ButtonMultiplayer.Button");
		Tap("PageMultiplayer.OpenPackButton");
		Wait(() => Futile.FindNode("PageRewards.Reward1") != null);
		Assert.Equal("ShadePortrait", Text("PageRewards.Reward1"));
	}
}
