/*
 * Drives the UI layer through Futile's stage, touch manager and text input, plus Frames from
 * TestHost, to check tap handling, modal blocking, docking arithmetic, page transitions, text
 * entry, tips and stat merging. Facts that leave a page on Futile.Stage remove it in finally with
 * FNode.Cleanup so later facts start from a clear stage.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static TestHost;

public class UIFrameworkTests
{
	/// <summary>
	/// Counts OnCompleteTransitionIn calls after the base behaviour runs, letting the transition
	/// fact check it fires exactly once.
	/// </summary>
	class TestPage : FUIPage
	{
		public int CompletedIn;
		public TestPage(string name) : base(name) { }
		protected override void OnCompleteTransitionIn(AbstractGoTween tween) { base.OnCompleteTransitionIn(tween); CompletedIn++; }
	}

	static Vector2 ScreenCentre(string name) { return Futile.FindNode(name).ScreenCenter; }

	[Fact]
	public void AButtonOnAPageRunsItsHandlerWhenTappedOnItAndEnabledOnly()
	{
		FUIPage page = new FUIPage("ButtonPage");
		int runs = 0;
		FUIButton button = FUI.Buttons.AllocateStandardButton("Ok", (b, touch) => runs++);
		button.SetParent(page);
		// Bottom-right dock with size 200x100 and offsets -20, 20 puts the centre at x = 1920 - 20
		// - 100 = 1800 and y = 20 + 50 = 70.
		button.DockInside(page, FNode.InnerDock.BottomRight, new Vector2(200f, 100f), -20f, 20f);
		page.SetParent(Futile.Stage);
		try
		{
			Vector2 centre = ScreenCentre("Button_Ok");
			Assert.Equal(new Vector2(1920f - 20f - 100f, 20f + 50f), centre);
			Assert.Same(button.Collider, Futile.TouchManager.Tap(centre));
			// 150 to the right lies beyond the 100 half-width, so this tap misses and runs stays
			// 1.
			Futile.TouchManager.Tap(centre + new Vector2(150f, 0f));
			Assert.Equal(1, runs);
			button.Enable(false);
			// A disabled button ignores a tap on its centre.
			Futile.TouchManager.Tap(centre);
			Assert.Equal(1, runs);
			Assert.Contains("Button_Ok.Label \"Ok\"", Futile.DescribeStage());
		}
		finally
		{
			FNode.Cleanup(page);
		}
	}

	[Fact]
	public void ABlockingModalPageKeepsTouchesFromThePagesBelow()
	{
		FUIPage below = new FUIPage("Below");
		FUIButton button = new FUIButton("Below.Button");
		int runs = 0;
		button.AddHandleRelease((b, touch) => runs++);
		button.SetParent(below);
		button.DockInside(below, FNode.InnerDock.Center, new Vector2(100f, 100f));
		FUIPage modal = new FUIPage("Modal") { Modal = true };
		below.SetParent(Futile.Stage);
		modal.SetParent(Futile.Stage);
		try
		{
			Vector2 centre = ScreenCentre("Below.Button");
			// The modal page swallows the tap, so Tap returns null; with Blocking false the same
			// tap reaches the button even though Modal stays set.
			Assert.Null(Futile.TouchManager.Tap(centre));
			modal.Blocking = false;
			Futile.TouchManager.Tap(centre);
			Assert.Equal(1, runs);
		}
		finally
		{
			FNode.Cleanup(modal);
			FNode.Cleanup(below);
		}
	}

	[Fact]
	public void DockingPlacesAChildInsideOrBesideAnotherNode()
	{
		FNode parent = new FNode("Parent");
		parent.SetExtents(-200f, -100f, 400f, 200f);
		FNode corner = new FNode("Corner");
		corner.SetParent(parent);
		// Parent spans x -200 to 200 and y -100 to 100; NorthWest with offsets 10, -10 gives x =
		// -200 + 10 = -190 and y = 100 - 20 - 10 = 70.
		corner.DockInside(parent, FNode.InnerDock.NorthWest, new Vector2(40f, 20f), 10f, -10f);
		Assert.Equal(new Rect(-190f, 70f, 40f, 20f), corner.Extents);
		// Centred 40x20 is (-20, -10), shifted by 5, -5 to (-15, -15).
		corner.DockInside(parent, FNode.InnerDock.Center, 40f, 20f, 5f, -5f);
		Assert.Equal(new Rect(-15f, -15f, 40f, 20f), corner.Extents);
		FNode beside = new FNode("Beside");
		beside.SetParent(parent);
		// RightBottom with gap 8 gives x = -15 + 40 + 8 = 33, bottom-aligned at -15; Top stacks on
		// corner's top edge, y = -15 + 20 = 5.
		beside.DockOutside(corner, FNode.OuterDock.RightBottom, new Vector2(30f, 10f), 8f, 0f);
		Assert.Equal(new Rect(33f, -15f, 30f, 10f), beside.Extents);
		beside.DockOutside(corner, FNode.OuterDock.Top, 40f, 10f);
		Assert.Equal(new Rect(-15f, 5f, 40f, 10f), beside.Extents);
	}

	[Fact]
	public void APageTransitionCompletesAndCallsOnCompleteTransitionIn()
	{
		TestPage page = new TestPage("TransitionPage");
		page.SetParent(Futile.Stage);
		// TransitionIn starts at alpha 0; after 30 frames the callback has run once and alpha is
		// 1.
		page.TransitionIn();
		Assert.True(page.TransitionInInProgress);
		Assert.Equal(0f, page.Alpha);
		Frames(30);
		Assert.Equal(1, page.CompletedIn);
		Assert.False(page.IsTransitioning);
		Assert.Equal(1f, page.Alpha);
		page.TransitionStyle = FUIPage.TransitionStyles.Top;
		// With the Top style, 30 frames take the page off stage and its position ends at zero.
		page.TransitionOut();
		Frames(30);
		Assert.False(page.OnStage);
		Assert.Equal(Vector2.zero, page.Position);
	}

	[Fact]
	public void TypedTextGoesToTheFocusedEntryAndReturnFinishesIt()
	{
		FUIPage page = new FUIPage("EntryPage");
		FTextEntry entry = new FTextEntry("Entry", "DefaultStyle", 36f, FNode.HorizSide.Left, FNode.VertSide.Middle, 5);
		entry.SetParent(page);
		entry.DockInside(page, FNode.InnerDock.Top, new Vector2(400f, 60f));
		string finished = null;
		entry.AddHandleAppKeyboardFinished((node, text) => finished = text);
		page.SetParent(Futile.Stage);
		try
		{
			Futile.TouchManager.Tap(ScreenCentre("Entry"));
			Assert.Same(entry, Futile.Instance.FocusNode);
			// Typing seven characters leaves five, matching the final constructor argument.
			Futile.TypeText("abcdefg");
			Assert.Equal("abcde", entry.Text);
			// Each key press needs a frame to be processed; the backspace leaves abcd for the
			// finished handler.
			Input.PressKey(KeyCode.Backspace);
			Frames(1);
			Input.PressKey(KeyCode.Return);
			Frames(1);
			Assert.Equal("abcd", finished);
		}
		finally
		{
			FNode.Cleanup(page);
		}
	}

	[Fact]
	public void TipsLoadFromTheStringTableAndARandomOneIsReturned()
	{
		FTipManager.Init();
		HashSet<string> seen = new HashSet<string>();
		// A hundred random draws must cover exactly the three tips, each with Details equal to the
		// localized string of its Name.
		for (int i = 0; i < 100; i++)
		{
			FTip tip = FTipManager.GetRandomTip();
			Assert.Equal(FLoc.GetString(tip.Name), tip.Details);
			seen.Add(tip.Name);
		}
		Assert.Equal(new HashSet<string> { "Tip.0000", "Tip.0001", "Tip.0002" }, seen);
		// A missing key returns the key itself, or an empty string when the second argument is
		// true.
		Assert.Equal("Tip.9999", FLoc.GetString("Tip.9999"));
		Assert.Equal(string.Empty, FLoc.GetString("Tip.9999", true));
	}

	[Fact]
	public void ServerStatsAreMergedKeepingTheHighestValueAndEveryListItem()
	{
		Dictionary<string, ulong> stats = new Dictionary<string, ulong> { { "a", 3 }, { "b", 7 } };
		// The dictionary merge keeps the larger value per key and adds new keys; the list merge
		// appends only items not already present, keeping order.
		FStatCollectionUtil.ConsolidateStats(stats, new Dictionary<string, ulong> { { "a", 5 }, { "b", 1 }, { "c", 2 } });
		Assert.Equal(new Dictionary<string, ulong> { { "a", 5 }, { "b", 7 }, { "c", 2 } }, stats);
		List<string> seen = new List<string> { "x" };
		seen.ConsolidateStats(new List<string> { "y", "x", "z" });
		Assert.Equal(new List<string> { "x", "y", "z" }, seen);
	}
}
