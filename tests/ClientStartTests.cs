/*
 * Checks that the app signs in to a local MetaServer, reached through TANGO_META_URL, by pumping
 * engine frames. One test covers a server that comes up late. The other covers a device that
 * starts a second time. Each test points TANGO_DATA_DIR at a new temp folder, so no saved state
 * from another run is seen. Both variables are cleared in finally. StartAppFor either creates the
 * app or keeps pumping one it is given, so the same instance can be carried across the server
 * coming up.
 */
using System;
using System.IO;
using System.Threading;
using TangoServers;
using UnityEngine;
using Xunit;
using static TestHost;

public class ClientStartTests
{
	/// <summary>Starts the app as the example does (or goes on with one) and runs frames until the profile has loaded and the hub shows it.</summary>
	static GameObject StartAppFor(int frames, GameObject app = null)
	{
		if (app == null)
			(app = new GameObject("App")).AddComponent<FApp>();
		// The loop ends early once the status is Online, the hub page is on stage and the XP label
		// has text; a non-empty level label shows the profile has reached the HUD. The method
		// never asserts, so a timeout only shows in the caller's checks.
		for (int i = 0; i < frames && !(FMetaManagerClient.ConnectivityStatus == ConnectivityStatus.Online && FApp.HUD.PageBlade.OnStage && FApp.HUD.PageBlade.ResourceNode.XPLabel.Text != ""); i++)
		{
			EngineHost.Frame(1f / 60f);
			// The sleep gives wall-clock time to work done off the frame loop, such as socket
			// traffic, between frames of 1/60 s.
			Thread.Sleep(10);
		}
		return app;
	}

	static void StopApp(GameObject app)
	{
		UnityEngine.Object.Destroy(app);
		// Unity's Destroy takes effect at the end of a frame, so one more frame is run to finish
		// tearing the app down.
		EngineHost.Frame(1f / 60f);
	}

	[Fact]
	public void WithTheMetaServerDownTheAppKeepsTryingAndSignsInOnceItIsUp()
	{
		int port = FreePort();
		Environment.SetEnvironmentVariable("TANGO_META_URL", "ws://127.0.0.1:" + port + "/");
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", Path.Combine(Path.GetTempPath(), "tango-start-" + Guid.NewGuid()));
		GameObject app = null;
		try
		{
			// For 60 frames nothing listens on the port, so the app must be neither logged in nor
			// Online.
			app = StartAppFor(60);
			Assert.False(FApp.MetaConnection.IsLoggedIn);
			Assert.NotEqual(ConnectivityStatus.Online, FMetaManagerClient.ConnectivityStatus);
			using (new MetaServer(port))
			{
				// The same app keeps running and must reach the server, now listening on the same
				// port, within 500 frames.
				StartAppFor(500, app);
				Assert.True(FApp.MetaConnection.IsLoggedIn);
				Assert.Equal(ConnectivityStatus.Online, FMetaManagerClient.ConnectivityStatus);
			}
		}
		finally
		{
			if (app != null)
				StopApp(app);
			Environment.SetEnvironmentVariable("TANGO_META_URL", null);
			Environment.SetEnvironmentVariable("TANGO_DATA_DIR", null);
		}
	}

	[Fact]
	public void ANewDeviceSignsInItsOwnAccountTheHubShowsItsProfileAndTheDeviceComesBackToIt()
	{
		int port = FreePort();
		Environment.SetEnvironmentVariable("TANGO_META_URL", "ws://127.0.0.1:" + port + "/");
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", Path.Combine(Path.GetTempPath(), "tango-start-" + Guid.NewGuid()));
		try
		{
			using (MetaServer server = new MetaServer(port))
			{
				GameObject app = StartAppFor(500);
				ulong accountId = FApp.MetaConnection.GetAccountId();
				MetaAccountStore.Account account = server.Store.Get(accountId);
				Assert.True(FApp.InitComplete);
				// The server account must record this device's unique identifier.
				Assert.Contains(FApp.PlayerData.GetUniqueIdentifier(), account.DeviceIds);
				FResourceNode resourceBar = FApp.HUD.PageBlade.ResourceNode;
				Assert.Equal(account.PlayerMeta.Gold.ToString(), resourceBar.GoldLabel.Text);
				Assert.Equal(account.PlayerMeta.Gems.ToString(), resourceBar.GemsLabel.Text);
				Assert.Equal(account.PlayerMeta.PlayerLevel.ToString(), resourceBar.XPLabel.Text);
				StopApp(app);

				// The second start uses the same TANGO_DATA_DIR and must come back with the same
				// account id, not a new account.
				app = StartAppFor(500);
				Assert.Equal(accountId, FApp.MetaConnection.GetAccountId());
				Assert.Equal(ConnectivityStatus.Online, FMetaManagerClient.ConnectivityStatus);
				StopApp(app);
			}
		}
		finally
		{
			Environment.SetEnvironmentVariable("TANGO_META_URL", null);
			Environment.SetEnvironmentVariable("TANGO_DATA_DIR", null);
		}
	}
}
