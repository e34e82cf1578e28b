/*
 * A chat tab button with a localized label, an on/off toggle sprite and a count badge. Presses go
 * to whatever actions are registered, and setting Selected only swaps the toggle sprite.
 * SetNewCount shows the badge for positive counts and hides it otherwise.
 */
using System;

using UnityEngine;
using NetworkProtocols;

/// <summary>
/// Used to choose a tab between the guild, event, and match chat windows on the social panel.
/// </summary>
public class FChatChannelButton : FNode
{
	protected FUIButton mButton;
	protected FSprite mToggle;
	protected FSprite mCountBG;
	protected FLabel mCountLabel;
	protected Action mButtonPressAction;
	
	public FChatChannelButton(string name, eChatRoomType chatMode) : base(name)
	{
		mButton = new FUIButton(Name + ".ChatButton");
		mButton.SetBackground("SpindleButtonBlue.png");
		mButton.SetText(FLoc.GetString(name), "DefaultStyleLight", 72f, 14f);
		mButton.AddHandleRelease(HandleButtonPress);
		mButton.SetParent(this);
		mButton.ExpandToFill(this);
		
		mToggle = new FSprite(Name + ".ToggleSprite", "ButtonOff.png");
		mToggle.SetParent(mButton);
		
		FApp.HUD.AllocateNewCount(Name + ".Button.New", out mCountLabel, out mCountBG);
		mCountLabel.SetParent(mCountBG);

		ChatMode = chatMode;
	}

	public eChatRoomType ChatMode { get; private set; }
	
	public void AddButtonPressAction(Action action)
	{
		// Removing before adding keeps any one delegate registered at most once, so repeated calls
		// don't make it fire several times per press.
		mButtonPressAction -= action;
		mButtonPressAction += action;
	}
	
	public bool Selected
	{
		get
		{
			return !mButton.Enabled;
		}

		set
		{
			// True gives "ButtonOn.png" and false gives "ButtonOff.png"; the getter reads the
			// button's enabled state instead, which this setter does not change.
			string spriteName = String.Format("Button{0}.png", value ? "On" : "Off");
			mToggle.SetSprite(spriteName);
		}
	}

	public void RemoveButtonPressAction(Action action)
	{
		mButtonPressAction -= action;
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		mToggle.DockInside(mButton, InnerDock.Left, 32f, 32f, 32f);
	}
	
	public void SetNewCount(int count)
	{
		// The badge is attached only for positive counts; zero or a negative count detaches it,
		// and the old label text stays until the next positive count.
		if (count > 0)
		{
			mCountBG.SetParent(mButton);
			mCountBG.DockInside(mButton, InnerDock.TopRight, 48f, 48f, 16f, 8f);
			mCountLabel.Text = count.ToString();
		}
		else
		{
			mCountBG.Unparent();
		}
	}
	
	protected void HandleButtonPress(FUIButton button, FTouch touch)
	{
		// No action may be registered, or every registered one may have been removed.
		if (mButtonPressAction != null)
		{
			mButtonPressAction();
		}
	}
}
