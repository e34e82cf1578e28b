using Assets.Scripts;
using UnityEngine;

/// <summary>
/// A short notice across the top of the screen that touches nothing below it. It stays for the toast
/// manager's time to live, then leaves and lets the manager show the next one.
/// </summary>
public class FPageToast : FUIPage
{
	protected FNode mStrip;
	protected FSlicedSprite mBackground;
	protected FLabel mText;
	protected float mShownAt;
	protected float mTimeToLive;

	public FPageToast(FToastPayload payload, bool modal) : base("PageToast")
	{
		Modal = modal;
		Blocking = false;
		mStrip = new FNode(Name + ".Strip");
		mStrip.SetParent(this);
		mBackground = new FSlicedSprite(Name + ".Background", "TextBackTitle.png");
		mBackground.SetParent(mStrip);
		mText = new FLabel(Name + ".Text", "DefaultStyle", payload.Text, 40f, true, true, true);
		mText.SetParent(mStrip);
		mShownAt = Time.time;
		mTimeToLive = FApp.ToastManager.GetTimeToLive() / 1000f;
	}

	public bool HasExpired
	{
		get { return Time.time - mShownAt >= mTimeToLive; }
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		mStrip.DockInside(this, InnerDock.Top, new Vector2(1200f, 96f), 0f, -24f);
		mBackground.ExpandToFill(mStrip);
		mText.ExpandToFill(mStrip, 24f, 0f);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		mShownAt = Time.time;
		LayoutPage();
		TransitionIn(mStrip);
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		if (HasExpired)
		{
			FApp.HUD.RemovePage(this);
			FApp.ToastManager.UpdateActiveToast();
		}
	}
}
