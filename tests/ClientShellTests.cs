/*
 * Checks the HUD's page stack and dialog buttons, the flow manager's gated priority levels, and
 * the console's error reporting. The HUD and flow tests build bare objects. Only the console test
 * starts an FApp, and it destroys that app in finally.
 */
using System.Linq;
using TangoMeta;
using UnityEngine;
using Xunit;
using static TestHost;

public class ClientShellTests
{
	[Fact]
	public void TheHudStacksPagesAndItsDialogButtonsRunTheirActionsAndClose()
	{
		FHUD hud = new FHUD();
		FUIPage bottom = new FUIPage("Bottom"), top = new FUIPage("Top"), under = new FUIPage("Under");
		hud.PushPage(bottom);
		hud.PushPage(top);
		hud.PushPageUnder(under, top);
		Assert.Same(top, hud.TopPage);
		// PushPageUnder puts a page directly below the given page, one index lower, and leaves
		// that page on top.
		Assert.Equal(hud.Pages.IndexOf(top) - 1, hud.Pages.IndexOf(under));

		int ok = 0, yes = 0, no = 0;
		FPageOkDialog dialog = hud.OpenOkDialog("Title", "Body", () => ok++);
		Assert.Same(dialog, hud.TopPage);
		Futile.TouchManager.Tap(dialog.Button0.ScreenCenter);
		Futile.TouchManager.Tap(dialog.Button0.ScreenCenter);
		// The button is tapped twice, yet ok counts 1: the dialog runs its action once and then
		// leaves the stage.
		Frames(30);
		Assert.Equal(1, ok);
		Assert.False(dialog.OnStage);

		FPageOkDialog question = hud.OpenYesNoDialog("Quit?", "Body", "Yes", () => yes++, "No", () => no++);
		// Escape on a yes/no dialog runs the No action and closes the dialog.
		Input.PressKey(KeyCode.Escape);
		Frames(30);
		Assert.Equal(new[] { 0, 1 }, new[] { yes, no });
		Assert.False(question.OnStage);
		foreach (FUIPage page in new[] { bottom, top, under })
			hud.RemovePage(page);
	}

	[Fact]
	public void AFlowRunsWhenItsLevelsConditionHoldsAndARemovedOneWaitsForRefresh()
	{
		FFlowManager flows = new FFlowManager();
		bool ready = false;
		int removedTries = 0, runs = 0;
		flows.AddFlow(() => { removedTries++; return FFlowDesc.FlowFuncReturnValue.FF_Remove; }, FlowProgress.None, false, false);
		// A flow added after IncrementPriorityLevel belongs to a level that runs only while ready
		// returns true. The first Update below therefore leaves runs at 0.
		flows.IncrementPriorityLevel(() => ready);
		flows.AddFlow(() => { runs++; return FFlowDesc.FlowFuncReturnValue.FF_Success; }, FlowProgress.None, false, false);
		flows.Update();
		Assert.Equal(0, runs);
		ready = true;
		flows.Update();
		Assert.Equal(new[] { 1, 1 }, new[] { removedTries, runs });
		// A flow that returned FF_Remove is not tried again until Refresh. After Refresh, both
		// flows run once more.
		flows.Refresh();
		flows.Update();
		Assert.Equal(new[] { 2, 2 }, new[] { removedTries, runs });
	}

	[Fact]
	public void TheConsoleRunsAFlowCommandAndReportsAnUnknownCommandAsAnError()
	{
		GameObject app = new GameObject("App");
		app.AddComponent<FApp>();
		Frames(2);
		try
		{
			FConsoleCore.Execute("flow nosuchflow", true);
			// An unknown flow name is reported as an error entry beginning "unable to start flow".
			// An unknown command word is reported as "Unknown command:" followed by the word.
			Assert.Contains(FConsoleCore.History, entry => entry.TextType == FConsoleHistoryType.Error && entry.Text.StartsWith("unable to start flow"));
			FConsoleCore.Execute("bogus 1", true);
			FConsoleHistoryEntry last = FConsoleCore.History.Last();
			Assert.Equal(FConsoleHistoryType.Error, last.TextType);
			Assert.Equal("Unknown command: bogus", last.Text);
		}
		finally
		{
			Object.Destroy(app);
			Frames(1);
		}
	}
}
