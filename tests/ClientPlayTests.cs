/*
 * Each test loads FMeta data, starts a fresh FApp, and installs empty stats and player meta, so
 * every test begins from a blank profile. The UI is driven by tapping a node's screen center
 * through the touch manager, with Frames advancing the app between steps. Dispose clears the
 * static VisWorld and PageVisWorld fields before destroying the app, so no test inherits another's
 * match page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TangoMeta;
using TangoSim;
using UnityEngine;
using Xunit;
using static TestHost;

/// <summary>The match page, the collection and the deck picker through their own handlers, on a started FApp.</summary>
public class ClientPlayTests : IDisposable
{
	readonly GameObject mApp;

	public ClientPlayTests()
	{
		// The tests below read FMeta data (factions, chests, game variables), so the load must
		// succeed before FApp starts.
		Assert.True(FMeta.Load());
		mApp = new GameObject("App");
		mApp.AddComponent<FApp>();
		// Two frames let the app start before its MetaManager is used.
		Frames(2);
		FApp.MetaManager.SetPlayerStats(new FPlayerStats(), true);
		FApp.MetaManager.SetPlayerMeta(new FPlayerMeta(), true);
	}

	public void Dispose()
	{
		// These are static fields. Clearing them keeps the next test's app from seeing this match.
		FApp.VisWorld = null;
		FApp.PageVisWorld = null;
		UnityEngine.Object.Destroy(mApp);
		Frames(1);
	}

	/// <summary>
	/// Walks depth-first, with each child followed by its own descendants. The node passed in is
	/// not included.
	/// </summary>
	static IEnumerable<FNode> Descendants(FNode node) { return node.Children.SelectMany(c => new[] { c }.Concat(Descendants(c))); }

	/// <summary>Taps the node with its page on top (the app's own dialogs may have come up meanwhile).</summary>
	static void Tap(FUIPage page, FNode node)
	{
		page.MoveToTop();
		Futile.TouchManager.Tap(node.ScreenCenter);
	}

	[Fact]
	public void EndTurnOnTheMatchPageSendsTheEndTurnCommandThroughTheVisWorld()
	{
		// An 8 by 8 world with a 60 s turn time. The two players added next get ids 0 and 1, and
		// the AI is player 1.
		FSimWorld world = new FSimWorld(8, 8, 1) { SimMode = SimModes.Server, TurnTime = (Fix64)60L };
		new FSimPlayer(world, "Me");
		new FSimPlayer(world, "AI") { IsAI = true };
		FApp.VisWorld = new FVisWorld(world, 0, null);
		FApp.PageVisWorld = new FPageVisWorld("PageVisWorld");
		FApp.PageVisWorld.SetParent(Futile.Stage);
		try
		{
			world.StartNextPlayerTurn();
			Frames(1);
			Tap(FApp.PageVisWorld, Futile.FindNode("PageVisWorld.TurnButton"));
			// The first tap only queues a command. It is applied on the next frame, which moves
			// the turn to player 1.
			Assert.True(world.HasPendingSimCommands);
			Frames(1);
			Assert.Equal(1, world.TurnPlayerID);
			Tap(FApp.PageVisWorld, Futile.FindNode("PageVisWorld.TurnButton"));
			FApp.VisWorld.SendSimCommand(new FSimCommandEndTurn(0, Fix64.Zero));
			FApp.VisWorld.SendSimCommand(new FSimCommandEndTurn(1, Fix64.Zero));
			Frames(1);
			// After the second tap, both end-turn commands and a frame, the turn is back with
			// player 0 and the round count has reached 2.
			Assert.Equal(0, world.TurnPlayerID);
			Assert.Equal(2, world.RoundCount);
		}
		finally
		{
			// Cleanup is in finally, so the page leaves the stage even when an assert fails.
			FNode.Cleanup(FApp.PageVisWorld);
		}
	}

	[Fact]
	public void TheCollectionListsAFactionsCardsWithTheCopiesTheProfileOwns()
	{
		FApp.PlayerMeta.AddCardSimple("Footman", 2);
		FApp.PlayerMeta.AddCardSimple("Knight", 1);
		FPageCollection page = FApp.HUD.PageCollection;
		page.LayoutPage();
		page.SetFaction(FSimFactionManager.GetFactionByDBID(1));
		// ToDictionary throws on a repeated card name, so each card must be listed once. Each
		// entry's PipsHave sprites count the owned copies: Footman 2, Knight 1, and 0 for the
		// unowned Archer and WardenChampion.
		Dictionary<string, int> pipsHave = Descendants(page).OfType<FCollectionEntry>()
			.ToDictionary(e => e.SimProtoCard.Name, e => Descendants(e).OfType<FSprite>().Count(s => s.ElementName == "PipsHave.png"));
		Assert.Equal(new Dictionary<string, int> { { "Archer", 0 }, { "Footman", 2 }, { "Knight", 1 }, { "WardenChampion", 0 } }, pipsHave);
	}

	[Fact]
	public void TheDeckEditorPickerListsThePlayersDecksAndPassesThePickedOne()
	{
		FApp.PlayerMeta.SimDecks.AddDeck(Guid.NewGuid(), "Alpha", 1);
		FApp.PlayerMeta.SimDecks.AddDeck(Guid.NewGuid(), "Beta", 2);
		FPageDeckEditorPicker page = FApp.HUD.PageDeckEditorPicker;
		string picked = null;
		// The picker reports the chosen index as a string. Beta is the second deck added, so the
		// tap at 585 gives "1".
		page.AddChoiceChangedEvent(index => picked = index);
		page.LayoutPage();
		page.SetParent(Futile.Stage);
		// Thirty frames let the list lay out before its entries are read.
		Frames(30);
		try
		{
			List<FDeckPickerEntry2> entries = page.DeckList.ListItems.OfType<FDeckPickerEntry2>().ToList();
			Assert.Equal(new[] { "Alpha", "Beta" }, entries.Where(e => e.Deck != null).Select(e => e.Deck.Name));
			// The list always has one entry more than MaxPlayerDecks. Entries with no Deck fill
			// the places beyond the two real decks.
			Assert.Equal(FMeta.GameVariables.MaxPlayerDecks + 1, entries.Count);
			Tap(page, entries.First(e => e.Deck != null && e.Deck.Name == "Beta"));
			Assert.Equal("1", picked);
		}
		finally
		{
			FNode.Cleanup(page);
		}
	}

	[Fact]
	public void ChestsFollowTheDayTheCooldownAndThePoints()
	{
		FPlayerMeta meta = new FPlayerMeta();
		FPunchCardChest daily = FMeta.RewardChestManager.GetPunchCardChest("PunchCardChest01");
		DateTime day1 = new DateTime(2020, 1, 1, 12, 0, 0, DateTimeKind.Utc);
		int seconds, level;
		Assert.True(daily.DeterminePunchStatus(day1, meta, out seconds, out level) && level == 0);
		meta.SetLastPunchTimeAndLevel("PunchCardChest01", day1, 3);
		// The punch is at 12:00 on day one, and the check is at 18:00, when the chest is not
		// ready. 18 h remain, which is the time until 12:00 the next day.
		Assert.False(daily.DeterminePunchStatus(day1.AddHours(6), meta, out seconds, out level));
		Assert.Equal(18 * 3600, seconds);
		// A full day after the punch the chest is ready again, at level 0 rather than the 3 that
		// was stored.
		Assert.True(daily.DeterminePunchStatus(day1.AddDays(1), meta, out seconds, out level) && level == 0);
		Assert.Equal("DailyChest2", daily.GetArtNameForLevel(5));

		FDuelChest chest;
		Assert.Equal(FPlayerMeta.DuelChestState.NoChest, meta.GetDuelChestState(out chest));
		meta.SetDuelChest(1, 9, DateTime.MinValue, 0, 0, 0, 0);
		// With 9 in the second argument the chest is Normal. With 10 it is Complete.
		Assert.Equal(FPlayerMeta.DuelChestState.Normal, meta.GetDuelChestState(out chest));
		meta.SetDuelChest(1, 10, DateTime.MinValue, 0, 0, 0, 0);
		Assert.Equal(FPlayerMeta.DuelChestState.Complete, meta.GetDuelChestState(out chest));
		meta.SetDuelChest(1, 10, DateTime.UtcNow.AddHours(1), 0, 0, 0, 0);
		// The same 10 with a time an hour ahead gives Cooldown, so the future time takes
		// precedence over the count.
		Assert.Equal(FPlayerMeta.DuelChestState.Cooldown, meta.GetDuelChestState(out chest));
	}
}
