/*
 * A modal main-menu page built on the shell page, with a title key and empty title details.
 */
using UnityEngine;

public class FPageMainMenu : FPageShell
{
	public FPageMainMenu(string name) : base(name, null, false)
	{
		Modal = true;

		mTitleText = "MainMenu.Title";
		mTitleDetailsText = string.Empty;
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		// Marks all children dirty after the base layout.
		MarkDirtyRecursive();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
	}

	protected override void OnCompleteTransitionIn(AbstractGoTween tween)
	{
		// intentionally do nothing
	}
}
