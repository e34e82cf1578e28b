using UnityEngine;

/// <summary>
/// A banner across the top of the screen telling of an error (red) or a message for some seconds; it does
/// not take touches. Showing another one replaces the text and restarts the time.
/// </summary>
public class FPageGenericError : FUIPage
{
	readonly FSlicedSprite mBackground;
	readonly FLabel mLabel;

	public FPageGenericError(string name) : base(name)
	{
		Modal = false;
		Blocking = false;
		mBackground = new FSlicedSprite(name + ".Background", "TextBackTitle.png");
		mBackground.SetParent(this);
		mLabel = new FLabel(name + ".Label", "DefaultStyleStroke", string.Empty, 40f);
		mLabel.Wrap = true;
		mLabel.SetParent(mBackground);
	}

	public string Text { get { return mLabel.Text; } }

	public void TurnOnError(string text, bool playSound, float duration = 3f) { TurnOn(text, Color.red, playSound ? "UIError" : null, duration); }

	public void TurnOnMessage(string text, bool playSound, float duration = 3f) { TurnOn(text, FUI.Colors.UIBody, playSound ? "UIButton" : null, duration); }

	void TurnOn(string text, Color color, string sound, float duration)
	{
		mLabel.Text = text;
		mLabel.Color = color;
		if (sound != null)
			FApp.SoundManager.PlaySoundSet(sound);
		FApp.HUD.PushPage(this);
		RemoveAllActions();
		AddAction(new FEntityActionSequence(new FEntityActionDelay(duration), new FEntityActionCallMethod(() => FApp.HUD.RemovePage(this))));
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		mBackground.DockInside(this, InnerDock.Top, new Vector2(Futile.Screen.Width * 0.6f, 128f), 0f, -64f);
		mLabel.ExpandToFill(mBackground, 32f, 8f);
		mLabel.ClipWidth = mLabel.Size.x;
	}
}

/// <summary>The menu's backdrop: a full-screen picture under the hub and its pages.</summary>
public class FPageBackground : FUIPage
{
	readonly FSprite mBackground;

	public FPageBackground(string name) : base(name)
	{
		Modal = false;
		mBackground = new FSprite(name + ".Image", "MainMenuBackground.png");
		mBackground.SetParent(this);
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		mBackground.DockInside(this, InnerDock.Center, new Vector2(Futile.Screen.Height * FApp.GetMaxAspectRatio(), Futile.Screen.Height));
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		LayoutPage();
	}

	/// <summary>The back key no page above took: on the hub it asks whether to quit.</summary>
	public override bool HandleInput()
	{
		if (!Input.GetKeyDown(KeyCode.Escape) || FApp.HUD.TopPage != FApp.HUD.PageBlade)
			return false;
		FApp.HUD.PageBlade.PromptQuitApp();
		return true;
	}
}
