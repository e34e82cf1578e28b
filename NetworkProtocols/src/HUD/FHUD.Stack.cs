using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TransitionStyles = FUIPage.TransitionStyles;
using AndroidBackButtonType = FPageOkDialog.AndroidBackButtonType;

/// <summary>
/// The page stack: the pages on Futile's stage in drawing order, the top one last. A page leaves the stack
/// when it leaves the stage (its transition out ends, or it is removed).
/// </summary>
public partial class FHUD
{
	const int cPageDepthStep = 100;

	FPageLoad mPageLoad;
	bool mHackPageDepths;

	/// <summary>
	/// The debug overlay is on the stage from the start and stays above the pages pushed later, so its key opens
	/// the console; the season rollover page is made at once, as it listens for the server's rollover push.
	/// </summary>
	public FHUD()
	{
		PushPage(PageDebug);
		mPageSeasonRollOver = new FPageSeasonRollOver("PageSeasonRollOver");
	}

	/// <summary>The pages on the stage, the bottom one first.</summary>
	public List<FUIPage> Pages { get { return Futile.Stage.Children.OfType<FUIPage>().ToList(); } }

	/// <summary>The page drawn over all others, or null; overlays that neither block nor are modal (the debug page, error banners) do not count.</summary>
	public FUIPage TopPage { get { return Pages.LastOrDefault(page => page.Modal || page.Blocking); } }

	public bool PageOpen(FUIPage page) { return page != null && page.OnStage; }

	/// <summary>Puts a page on top of the stack (laid out first when asked); underTop puts it just under the top page.</summary>
	public void PushPage(FUIPage page, bool layout = true, bool underTop = false)
	{
		FUIPage top = TopPage;
		if (underTop && top != null && top != page)
		{
			PushPageUnder(page, top, layout);
			return;
		}
		StopLeaving(page);
		if (layout)
			page.LayoutPage();
		page.SetParent(Futile.Stage);
		page.MoveToTop();
		if (page != mPageDebug && PageOpen(mPageDebug))
			mPageDebug.MoveToTop();
		SyncPageDepths();
	}

	/// <summary>Puts a page in the stack just under another one (on top when that one is not on stage).</summary>
	public void PushPageUnder(FUIPage page, FUIPage under, bool layout = true)
	{
		if (under == null || !under.OnStage)
		{
			PushPage(page, layout);
			return;
		}
		StopLeaving(page);
		if (layout)
			page.LayoutPage();
		page.SetParent(Futile.Stage);
		List<FNode> children = Futile.Stage.Children;
		children.Remove(page);
		children.Insert(children.IndexOf(under), page);
		SyncPageDepths();
	}

	/// <summary>Takes a page off the stack: with its transition out, or at once.</summary>
	public void PopPage(FUIPage page, bool transition = true)
	{
		if (transition && page.OnStage)
			page.TransitionOut();
		else
			RemovePage(page);
	}

	/// <summary>A page pushed again while it is still going out leaves now, so it comes in again instead of leaving when that transition ends.</summary>
	static void StopLeaving(FUIPage page)
	{
		if (!page.OnStage || !page.TransitionOutInProgress)
			return;
		page.StopAllTransitions();
		page.Unparent();
	}

	/// <summary>Takes a page off the stage at once.</summary>
	public void RemovePage(FUIPage page)
	{
		if (page == null)
			return;
		page.Unparent();
		SyncPageDepths();
	}

	/// <summary>Gives each page a drawing depth by its place in the stack; while hacked, all pages share the lowest depth.</summary>
	public void SyncPageDepths()
	{
		List<FUIPage> pages = Pages;
		for (int i = 0; i < pages.Count; i++)
			pages[i].SetPageDepth(mHackPageDepths ? 0 : (i + 1) * cPageDepthStep);
	}

	/// <summary>While teaching, the pages share one depth so the teaching copies draw over all of them.</summary>
	public void HackAllPageDepths(bool hack)
	{
		mHackPageDepths = hack;
		SyncPageDepths();
	}

	/// <summary>The load screen with a tip; it leaves by itself once the game being started has started.</summary>
	public void ShowLoadScreen(string title, string body)
	{
		if (FTipManager.GetRandomTip() == null)
			FTipManager.Init();
		if (mPageLoad == null)
			mPageLoad = new FPageLoad("PageLoad");
		mPageLoad.Title = title;
		mPageLoad.Body = body;
		if (mPageLoad.OnStage)
			return;
		mPageLoad.CoroutineToWaitFor = WaitWhileStartingGame();
		PushPage(mPageLoad);
	}

	static IEnumerator WaitWhileStartingGame()
	{
		while (FApp.IsStartingGame)
			yield return null;
	}

	/// <summary>Account changes are refused while matchmaking or hosting a friendly game (with an error shown when asked).</summary>
	public bool CanModifyAccountSettings(bool showDialog = true)
	{
		GameServerState state = FApp.ServerGameManager.CurrentState;
		if (state != GameServerState.Matchmaking && state != GameServerState.HostingFriendlyGame)
			return true;
		if (showDialog)
		{
			PageGenericError.TurnOnError(FLoc.GetString("Persona.Error.Matchmaking"), false, 2f);
			FApp.SoundManager.PlaySoundSet("UIFail");
		}
		return false;
	}

	public FUIButton AllocateTextButton(string stringId, Action<FUIButton, FTouch> onRelease)
	{
		return FUI.Buttons.AllocateStandardButton(stringId, onRelease);
	}

	/// <summary>A "new things" badge: a round background holding the count label.</summary>
	public void AllocateNewCount(string name, out FLabel text, out FSprite background)
	{
		background = new FSprite(name + ".Background", "NewCount.png");
		text = new FLabel(name + ".Text", "DefaultStyleStroke", string.Empty, 28f);
		text.SetParent(background);
	}

	/// <summary>A pulse repeated forever: up to 1.2 and bouncing back, a second a beat.</summary>
	public FEntityAction CreateRepeatButtonBounceAction()
	{
		return new FEntityActionRepeat(-1, new FEntityActionSequence(
			new FEntityActionTweenPropertyToFloat(0.5f, "Scale", 1f, 1.2f, GoEaseType.Linear),
			new FEntityActionTweenPropertyToFloat(0.5f, "Scale", 1.2f, 1f, GoEaseType.BounceOut)));
	}
}
