using UnityEngine;

/// <summary>The debug overlay: it holds the console when opened (and the frame-time graph); the BackQuote key opens or closes the console.</summary>
public class FPageDebug : FUIPage
{
	FPanelConsole mConsole;

	public FPageDebug(string name) : base(name)
	{
		Modal = false;
		Blocking = false;
	}

	public bool ConsoleOpen { get { return mConsole != null && mConsole.OnStage; } }

	/// <summary>Opens the console at the top of the screen (the page on top of the stack), or closes it.</summary>
	public void ToggleConsole()
	{
		if (ConsoleOpen)
		{
			mConsole.Unparent();
			return;
		}
		if (mConsole == null)
			mConsole = new FPanelConsole();
		FApp.HUD.PushPage(this);
		mConsole.SetParent(this);
		mConsole.DockInside(this, InnerDock.Top, mConsole.Size);
	}

	public override bool HandleInput()
	{
		if (!Input.GetKeyDown(KeyCode.BackQuote))
			return false;
		ToggleConsole();
		return true;
	}
}
