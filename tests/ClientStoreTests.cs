/*
 * Exercises client services of a running FApp without a meta server: sound sets and music from the
 * shipped "Sounds" data, and the rewards page. The stats test instead builds an FStat directly,
 * saves it to XML and loads it back, with no app. WithApp creates the app, runs three frames, runs
 * the body and always destroys it afterward. Each app test therefore starts from a new FApp.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Xunit;
using static TestHost;

public class ClientStoreTests
{
	/// <summary>Runs the body with the app started as the host starts it, and takes the app down after.</summary>
	static void WithApp(System.Action body)
	{
		GameObject app = new GameObject("App");
		app.AddComponent<FApp>();
		try
		{
			// The bodies read FApp.SoundManager and FApp.HUD, which the tests expect to be usable
			// after these three frames.
			Frames(3);
			body();
		}
		finally
		{
			Object.Destroy(app);
			Frames(1);
		}
	}

	[Fact]
	public void ASoundSetFromTheShippedXmlPlaysInItsRangesAndAMissingSetPlaysNothing()
	{
		WithApp(() =>
		{
			FSoundManager sound = FApp.SoundManager;
			Assert.True(sound.AddSoundSets("Sounds"));
			Assert.True(sound.IsSoundSetDownloaded("MainMenuTheme"));
			// The shipped MainMenuTheme set defines intensities 2 and 3 only.
			Assert.Equal(new[] { 2, 3 }, sound.GetSoundSet("MainMenuTheme").Intensities.Keys);
			FAudioHelper helper = sound.PlaySoundSet("UIButton", 1f, 1f);
			AudioSource source = helper.GetComponent<AudioSource>();
			Assert.True(source.isPlaying);
			// With base volume and pitch of 1, the played values must land in these bounds: volume
			// 0.8 to 1 and pitch 0.95 to 1.05.
			Assert.InRange(source.volume, 0.8f, 1f);
			Assert.InRange(source.pitch, 0.95f, 1.05f);
			Frames(1);
			// After one frame the helper's game object must already be inactive.
			Assert.False(helper.gameObject.activeSelf);

			// A set that does not exist yields null from PlaySoundSet, and PlayExistSound and
			// StopExistSound on it must not throw.
			Assert.Null(sound.PlaySoundSet("NoSuchSet", 1f, 1f));
			Assert.False(sound.IsSoundSetDownloaded("NoSuchSet"));
			sound.PlayExistSound("NoSuchSet");
			sound.StopExistSound("NoSuchSet");
		});
	}

	[Fact]
	public void MusicFadesInItsIntensityLayersAndFollowsTheMusicVolume()
	{
		WithApp(() =>
		{
			FSoundManager sound = FApp.SoundManager;
			sound.AddSoundSets("Sounds");
			sound.PlayMusic("MainMenuTheme");
			sound.SetMusicIntensity(5);
			// Asking for intensity 5 gives 3, the highest intensity the set defines.
			Assert.Equal(3, sound.MusicIntensity);
			Frames(300);
			sound.MusicVolume = 0.25f;
			// 300 frames (5 s at 1/60) let the layers fade in. With MusicVolume at 0.25, both the
			// theme and its Layer3 report 0.20, that is 0.25 × 0.8.
			string music = sound.GetMusicDebugInfo("", " ");
			Assert.Contains("MainMenuTheme vol:0.20", music);
			Assert.Contains("MainMenuTheme.Layer3 vol:0.20", music);
			Assert.True(sound.FadeOutMusic(0.5f));
			Frames(60);
			// A 0.5 s fade-out followed by 60 frames (1 s) must leave no music playing.
			Assert.False(sound.IsMusicPlaying());
		});
	}

	[Fact]
	public void LifetimeStatsCountAndComeBackFromTheirXml()
	{
		FStat stats = new FStat();
		stats.Init();
		int changes = 0;
		stats.StatChangeEvent += () => changes++;
		stats.TrackDamageDone(5);
		stats.TrackDamageDone(7);
		stats.WinGame.Add(1);
		((FStatItemCounterInt)stats.GetOrCreateStat<FStatItemCounterInt>("CardsCrafted")).Add(4);
		Assert.Equal(12, stats.DamageDone.Value);
		// 12 is 5 + 7. The count of 3 comes from the two damage calls and the win. Adding to the
		// CardsCrafted counter made through GetOrCreateStat raises no StatChangeEvent here.
		Assert.Equal(3, changes);
		// SessionStart before saving is what gives the loaded copy a SessionCount of 1.
		stats.SessionStart();

		XmlDocument document = new XmlDocument();
		document.AppendChild(document.CreateElement("Profile"));
		stats.SaveXml(document.DocumentElement);
		FStat loaded = new FStat();
		loaded.Init();
		// The copy is loaded into a fresh, initialised FStat. CardsCrafted is read back with
		// GetStat, so a stat created at run time must survive the round trip.
		loaded.LoadXml(document.DocumentElement);
		Assert.Equal(1, loaded.SessionCount);
		Assert.Equal(12, loaded.DamageDone.Value);
		Assert.Equal(1, loaded.WinGame.Value);
		Assert.Equal(4, ((FStatItemCounterInt)loaded.GetStat("CardsCrafted")).Value);
	}

	[Fact]
	public void TheRewardsPageShowsItsLootAndContinuesOnce()
	{
		WithApp(() =>
		{
			FPageRewards page = FApp.HUD.PageRewards;
			page.AddRewards(new List<FMetaChange>
			{
				new FMetaChangeResource { ResourceName = "Gold", Quantity = 50 },
				new FMetaChangeCard { CardName = "Squire", Quantity = 2 },
			}, true);
			page.SetupDisplay("ChestOpened", "Good");
			int continued = 0;
			page.ContinuePressAction += () => continued++;
			FApp.HUD.PushPage(page);
			Frames(30);
			string stage = Futile.DescribeStage();
			// DescribeStage gives label texts in quotes, so the title and each loot line are
			// matched with their quotes.
			Assert.Contains("\"ChestOpened\"", stage);
			Assert.Contains("\"Gold x50\"", stage);
			Assert.Contains("\"Squire x2", stage);

			Futile.TouchManager.Tap(Futile.FindNode("Button.PageRewards.ButtonContinue").ScreenCenter);
			Frames(200);
			// One tap and 200 frames must fire ContinuePressAction exactly once and take the page
			// off the stage.
			Assert.Equal(1, continued);
			Assert.False(page.OnStage);
		});
	}
}
