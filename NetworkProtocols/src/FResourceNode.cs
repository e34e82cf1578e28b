/*
 * Builds and lays out a player resource bar: an avatar button in the centre, gold, gems and ink
 * counters chained to its right, level and name on one side, rank on the other, and floating delta
 * labels above them. Counter values arrive through the SetDisplay methods, which compare the new
 * value with the number currently shown and add the difference to a per-resource delta. The delta
 * labels show that delta only while ShowDeltas is on. Tooltips, avatar, name, guild and rank are
 * refreshed from FApp.PlayerMeta and the guild manager by handlers that OnInitComplete hooks to
 * change events once the meta manager finishes initialising. Layout positions every child and runs
 * again whenever the guild name appears or disappears.
 */
using UnityEngine;
	
public class FResourceNode : FNode
{	
	/// <summary>
	/// Shared by every instance; Layout copies it into mSize, so changing it affects each node at
	/// its next Layout call. The y value also sets the side of the square avatar.
	/// </summary>
	public    static Vector2 cResourceNodeSize = new Vector2(1420f, 128f);
	/// <summary>
	/// Zero until Layout runs; only Layout assigns and reads it here.
	/// </summary>
	protected Vector2        mSize             = Vector2.zero;
	
	protected FSlicedSprite  mResourceNodeBackground;
	
	/// <summary>
	/// Collider behind the whole bar; Enable switches only this collider.
	/// </summary>
	protected FUICollider    mResourceCollider;
	protected FUIAvatarButton mButtonAvatar;
	
	protected FUICollider    mResourceGoldCollider;
	protected FLabel         mResourceGoldLabel;
	protected FSlicedSprite  mResourceGoldLabelBackground;
	protected FSprite        mResourceGoldAddMore;
	protected FUIButton      mButtonGold;
	
	protected FUICollider    mResourceGemsCollider;
	protected FLabel         mResourceGemsLabel;
	protected FSlicedSprite  mResourceGemsLabelBackground;
	protected FSprite        mResourceGemsAddMore;
	protected FUIButton      mButtonGems;
	
	protected FUICollider    mResourceInksCollider;
	protected FLabel         mResourceInksLabel;
	protected FSlicedSprite  mResourceInksLabelBackground;
	protected FUIButton      mButtonInks;
	
	protected FUIButton      mButtonPlayerLevel;
	protected FSlicedSprite  mPlayerNameBackground;
	protected FLabel         mPlayerName;
	protected FLabel         mPlayerGuild;
	protected FUIButton      mButtonPlayerRank;
	
	protected bool           mResponseOnTap;
	
	/// <summary>
	/// Baselines for SetDisplayRankedPoints and SetDisplayXP: each call adds the gap between the
	/// new value and this baseline to the matching delta, then moves the baseline to the new value.
	/// </summary>
	protected int            mStartRankedPoints = 0;
	protected int            mStartXP           = 0;
	
	/// <summary>
	/// Running totals of change since ShowDeltas was last set; the property setters also refresh
	/// the matching delta labels.
	/// </summary>
	private   int            _GoldDelta         = 0;
	private   int            _GemsDelta         = 0;
	private   int            _InksDelta         = 0;
	private   int            _XPDelta           = 0;
	private   int            _RankDelta         = 0;
	
	/// <summary>
	/// Gate for all five delta setters: while false the totals still accumulate but the labels are
	/// not touched.
	/// </summary>
	protected bool           mShowDeltas        = false;
	
	protected FLabel         mGoldDeltaLabel;
	protected FLabel         mGemsDeltaLabel;
	protected FLabel         mInksDeltaLabel;
	protected FLabel         mXPDeltaLabel;
	protected FLabel         mRankDeltaLabel;
	
	/// <summary>
	/// Creates every child and parents it to this node; positions are left to Layout. Each resource
	/// label starts with the text "0", which the SetDisplay methods parse as the previous value.
	/// </summary>
	public FResourceNode(string name, bool responseOnTap = true) : base(name)
	{
		mResponseOnTap = responseOnTap;
		
		mResourceCollider = new FUICollider(this.Name + ".ResourceCollider", false);
		mResourceCollider.SetParent(this);
		
		mResourceNodeBackground = new FSlicedSprite(this.Name + ".ResourceNodeBackground1", "FrameRoundedCorners.png");
		mResourceNodeBackground.SetParent(this);
		
		
		mButtonAvatar = new FUIAvatarButton(this.Name + ".Button.Avatar", "BlackSquare.png");
		mButtonAvatar.SetParent(this);
		
		
		mResourceGoldCollider = new FUICollider(this.Name + ".GoldCollider", false);
		mResourceGoldCollider.SetParent(this);
		
		mResourceGoldLabelBackground = new FSlicedSprite(this.Name + ".GoldLabelBackground", "TextBackTitle.png");
		mResourceGoldLabelBackground.SetParent(this);
		
		mResourceGoldAddMore = new FSprite(this.Name + ".GoldAddMore", "AddMoreIcon.png");
		mResourceGoldAddMore.SetParent(this);
		
		// The starting text must be an integer: SetDisplayGold parses the current text with
		// int.Parse, so non-numeric text would throw on the first update.
		mResourceGoldLabel = new FLabel(this.Name + ".GoldLabel", "DefaultStyle", "0", 36f);
		mResourceGoldLabel.Color = FColorNames.Get("UIBody");
		mResourceGoldLabel.SetParent(this);
		mResourceGoldLabel.Justify(FNode.Sides.Left, FNode.Sides.Bottom);
		
		mButtonGold = new FUIButton(this.Name + ".ButtonGold");
		mButtonGold.SetBackground("IconGold.96.png");
		mButtonGold.SetParent(this);


		mResourceGemsCollider = new FUICollider(this.Name + ".GemsCollider", false);
		mResourceGemsCollider.SetParent(this);

		mResourceGemsLabelBackground = new FSlicedSprite(this.Name + ".GemsLabelBackground", "TextBackTitle.png");
		mResourceGemsLabelBackground.SetParent(this);
		
		mResourceGemsAddMore = new FSprite(this.Name + ".GemAddMore", "AddMoreIcon.png");
		mResourceGemsAddMore.SetParent(this);
		
		mResourceGemsLabel = new FLabel(this.Name + ".GemLabel", "DefaultStyle", "0", 36f);
		mResourceGemsLabel.Color = FColorNames.Get("UIBody");
		mResourceGemsLabel.SetParent(this);
		mResourceGemsLabel.Justify(FNode.Sides.Left, FNode.Sides.Bottom);
								
		mButtonGems = new FUIButton(this.Name + ".ButtonGems");
		mButtonGems.SetBackground("IconGems.96.png");
		mButtonGems.SetParent(this);


		mResourceInksCollider = new FUICollider(this.Name + ".InksCollider", false);
		mResourceInksCollider.SetParent(this);

		mResourceInksLabelBackground = new FSlicedSprite(this.Name + ".InksLabelBackground", "TextBackTitle.png");
		mResourceInksLabelBackground.SetParent(this);		
		
		mResourceInksLabel = new FLabel(this.Name + ".InksLabel", "DefaultStyle", "0", 36f);
		mResourceInksLabel.Color = FColorNames.Get("UIBody");
		mResourceInksLabel.SetParent(this);
		mResourceInksLabel.Justify(FNode.Sides.Left, FNode.Sides.Bottom);
		
		mButtonInks = new FUIButton(this.Name + ".ButtonInks");
		mButtonInks.SetBackground("SealRarity4.72.png");		
		mButtonInks.SetParent(this);

		
		mButtonPlayerLevel = new FUIButton(this.Name + ".ButtonPlayerLevel");
		mButtonPlayerLevel.SetBackground("IconStar.96.png");
		mButtonPlayerLevel.SetParent(this);
		mButtonPlayerLevel.SetForegroundColor(FColorNames.Get("UIBody"));
		mButtonPlayerLevel.SetText("", "DefaultStyleStroke", 48f, 14f);
		mButtonPlayerLevel.TooltipDock = OuterDock.RightBottom;
		mButtonPlayerLevel.ColliderScale = new Vector2(1.5f, 1.5f);
		
		
		mPlayerNameBackground = new FSlicedSprite(this.Name + ".PlayerNameBackground", "TextBackTitle.png");
		mPlayerNameBackground.SetParent(this);
		
		mPlayerName = new FLabel(this.Name + ".PlayerName", "DefaultStyle", "", 36f);
		mPlayerName.Justify(FNode.Sides.Left, FNode.Sides.Bottom);
		mPlayerName.Color = FColorNames.Get("UIDetail");
		mPlayerName.SetParent(this);
		
		mPlayerGuild = new FLabel(this.Name + ".PlayerGuild", "DefaultStyle", "", 24);
		mPlayerGuild.Justify(FNode.Sides.Left, FNode.Sides.Bottom);
		mPlayerGuild.Color = FColorNames.Get("UIDetailGuild");
		mPlayerGuild.SetParent(this);
		
		
		mButtonPlayerRank = new FUIButton(this.Name + ".ButtonPlayerRank");
		mButtonPlayerRank.SetBackground("RankIcon.png");
		mButtonPlayerRank.SetParent(this);
		mButtonPlayerRank.SetForegroundColor(FColorNames.Get("UIBody"));
		mButtonPlayerRank.SetText("", "DefaultStyleStroke", 48f, 14f);
		mButtonPlayerRank.TooltipDock = OuterDock.RightBottom;
		
		
		// Delta labels start empty and are centred above their counters by Layout; their text
		// changes only through the delta properties.
		mGoldDeltaLabel = new FLabel(this.Name + ".GoldDeltaLabel", "DefaultStyleStrokeDrop", "", 72f, false, true, false);
		mGoldDeltaLabel.Color = FColorNames.Get("UITitle");
		mGoldDeltaLabel.SetParent(this);
		mGoldDeltaLabel.Justify(FNode.Sides.Center, FNode.Sides.Bottom);
		
		mGemsDeltaLabel = new FLabel(this.Name + ".GemsDeltaLabel", "DefaultStyleStrokeDrop", "", 72f, false, true, false);
		mGemsDeltaLabel.Color = FColorNames.Get("UITitle");
		mGemsDeltaLabel.SetParent(this);
		mGemsDeltaLabel.Justify(FNode.Sides.Center, FNode.Sides.Bottom);
		
		mInksDeltaLabel = new FLabel(this.Name + ".InksDeltaLabel", "DefaultStyleStrokeDrop", "", 72f, false, true, false);
		mInksDeltaLabel.Color = FColorNames.Get("UITitle");
		mInksDeltaLabel.SetParent(this);
		mInksDeltaLabel.Justify(FNode.Sides.Center, FNode.Sides.Bottom);
		
		mXPDeltaLabel = new FLabel(this.Name + ".XPDeltaLabel", "DefaultStyleStrokeDrop", "", 72f, false, true, false);
		mXPDeltaLabel.Color = FColorNames.Get("UITitle");
		mXPDeltaLabel.SetParent(this);
		mXPDeltaLabel.Justify(FNode.Sides.Center, FNode.Sides.Bottom);
		
		mRankDeltaLabel = new FLabel(this.Name + ".RankDeltaLabel", "DefaultStyleStrokeDrop", "", 72f, false, true, false);
		mRankDeltaLabel.Color = FColorNames.Get("UITitle");
		mRankDeltaLabel.SetParent(this);
		mRankDeltaLabel.Justify(FNode.Sides.Center, FNode.Sides.Bottom);
		
		
		mButtonPlayerRank.ColliderScale = new Vector2(1.5f, 1.5f);
		
		
		// Tap handlers are attached only when responseOnTap is true; otherwise the buttons and
		// colliders get no release handlers. Each counter has a button and a collider routed to
		// the same handler, so tapping the icon or the label area behaves alike.
		if (responseOnTap)
		{
			mButtonAvatar.AddHandleRelease(HandleAvatarButton);
			mButtonGold.AddHandleRelease(HandleButtonGoldRelease);
			mResourceGoldCollider.AddSignalRelease(HandleColliderGoldRelease);
			mButtonGems.AddHandleRelease(HandleButtonGemsRelease);
			mResourceGemsCollider.AddSignalRelease(HandleColliderGemsRelease);
			mButtonInks.AddHandleRelease(HandleButtonInksRelease);
			mResourceInksCollider.AddSignalRelease(HandleColliderInksRelease);
			mButtonPlayerLevel.AddHandleRelease(HandleButtonPlayerLevelRelease);
			mButtonPlayerRank.AddHandleRelease(HandleRankLabelRelease);
		}
		
		// Values, tooltips and change-event subscriptions are set up in OnInitComplete when this
		// event fires, not in the constructor.
		FApp.MetaManager.InitCompleteEvent += OnInitComplete;
	}
	
	/// <summary>
	/// Exposes the rank and level buttons and the counter labels directly, so callers can change
	/// them outside this class.
	/// </summary>
	public FUIButton RankLabel
	{
		get { return mButtonPlayerRank; }
	}

	public FUIButton XPLabel
	{
		get { return mButtonPlayerLevel; }
	}

	public FLabel GoldLabel
	{
		get { return mResourceGoldLabel; }
	}
	
	public FLabel GemsLabel
	{
		get { return mResourceGemsLabel; }
	}
	
	public FLabel InksLabel
	{
		get { return mResourceInksLabel; }
	}
	
	public int StartRankedPoints
	{
		get { return mStartRankedPoints; }
		set { mStartRankedPoints = value; }
	}

	public int StartXP
	{
		get { return mStartXP; }
		set { mStartXP = value; }
	}

	/// <summary>
	/// Stores the total and, only when delta display is on, shows it with an explicit plus sign for
	/// positive values and restarts the bounce animation. Example: 25 gives "+25", -10 gives "-10"
	/// with the minus coming from the number itself, and 0 blanks the label. Without FApp.HUD the
	/// text still changes but no animation is added.
	/// </summary>
	public int GoldDelta
	{
		get { return _GoldDelta; }
		set
		{
			_GoldDelta = value;
			if (mGoldDeltaLabel != null && mShowDeltas)
			{
				if (_GoldDelta == 0)
				{
					mGoldDeltaLabel.Text = "";
				}
				else
				{
					string sign = _GoldDelta > 0 ? "+" : "";
					mGoldDeltaLabel.Text = sign + _GoldDelta;
					
					if (FApp.HUD != null)
                    {
						// Removing existing actions and resetting the scale first stops repeated
						// changes from stacking bounce actions or starting one from a mid-bounce
						// scale.
						mGoldDeltaLabel.RemoveAllActions();
						mGoldDeltaLabel.Scale = 1f;
						mGoldDeltaLabel.AddAction(FApp.HUD.CreateRepeatButtonBounceAction());
					}
				}
			}
		}
	}

	/// <summary>
	/// Same pattern as GoldDelta, applied to the gems delta label.
	/// </summary>
	public int GemsDelta
	{
		get { return _GemsDelta; }
		set
		{
			_GemsDelta = value;
			if (mGemsDeltaLabel != null && mShowDeltas)
			{
				if (_GemsDelta == 0)
				{
					mGemsDeltaLabel.Text = "";
				}
				else
				{
					string sign = _GemsDelta > 0 ? "+" : "";
					mGemsDeltaLabel.Text = sign + _GemsDelta;
					if (FApp.HUD != null)
					{
						mGemsDeltaLabel.RemoveAllActions();
						mGemsDeltaLabel.Scale = 1f;
						mGemsDeltaLabel.AddAction(FApp.HUD.CreateRepeatButtonBounceAction());
					}
				}
			}
		}
	}

	/// <summary>
	/// Same pattern as GoldDelta, applied to the ink delta label.
	/// </summary>
	public int InksDelta
	{
		get { return _InksDelta; }
		set
		{
			_InksDelta = value;
			if (mInksDeltaLabel != null && mShowDeltas)
			{
				if (_InksDelta == 0)
				{
					mInksDeltaLabel.Text = "";
				}
				else
				{
					string sign = _InksDelta > 0 ? "+" : "";
					mInksDeltaLabel.Text = sign + _InksDelta;
					if (FApp.HUD != null)
					{
						mInksDeltaLabel.RemoveAllActions();
						mInksDeltaLabel.Scale = 1f;
						mInksDeltaLabel.AddAction(FApp.HUD.CreateRepeatButtonBounceAction());
					}
				}
			}
		}
	}

	/// <summary>
	/// Same pattern as GoldDelta, applied to the XP delta label above the level button.
	/// </summary>
	public int XPDelta
	{
		get { return _XPDelta; }
		set
		{
			_XPDelta = value;
			if (mXPDeltaLabel != null && mShowDeltas)
			{
				if (_XPDelta == 0)
				{
					mXPDeltaLabel.Text = "";
				}
				else
				{
					string sign = _XPDelta > 0 ? "+" : "";
					mXPDeltaLabel.Text = sign + _XPDelta;
					if (FApp.HUD != null)
					{
						mXPDeltaLabel.RemoveAllActions();
						mXPDeltaLabel.Scale = 1f;
						mXPDeltaLabel.AddAction(FApp.HUD.CreateRepeatButtonBounceAction());
					}
				}
			}
		}
	}

	/// <summary>
	/// Same pattern as GoldDelta, applied to the rank delta label above the rank button.
	/// </summary>
	public int RankDelta
	{
		get { return _RankDelta; }
		set
		{
			_RankDelta = value;
			if (mRankDeltaLabel != null && mShowDeltas)
			{
				if (_RankDelta == 0)
				{
					mRankDeltaLabel.Text = "";
				}
				else
				{
					string sign = _RankDelta > 0 ? "+" : "";
					mRankDeltaLabel.Text = sign + _RankDelta;
					if (FApp.HUD != null)
					{
						mRankDeltaLabel.RemoveAllActions();
						mRankDeltaLabel.Scale = 1f;
						mRankDeltaLabel.AddAction(FApp.HUD.CreateRepeatButtonBounceAction());
					}
				}
			}
		}
	}

	/// <summary>
	/// Setting either value resets all five totals and the XP baseline. The flag is stored first,
	/// so turning deltas on blanks every delta label through the setters, while turning them off
	/// skips the label updates. mStartRankedPoints is not reset here.
	/// </summary>
	public bool ShowDeltas
	{
		get { return mShowDeltas; }
		set
		{
			mShowDeltas = value;
			
			GoldDelta = 0;
			GemsDelta = 0;
			InksDelta = 0;
			XPDelta = 0;
			RankDelta = 0;

			mStartXP = 0;			
		}
	}
	
	/// <summary>
	/// Pushes current player values into the display. The SetDisplay methods add the difference
	/// from the shown number to the deltas, so calling this after a change also feeds the delta
	/// labels. It reads FApp.PlayerMeta without a null check.
	/// </summary>
	internal void UpdateValues()
	{	
		SetDisplayGold(FApp.PlayerMeta.Gold);
		SetDisplayGems(FApp.PlayerMeta.Gems);
		SetDisplayInks(FApp.PlayerMeta.Ink);
		SetPlayerLevel(FApp.PlayerMeta.PlayerLevel);
		HandleNameChanged();
		HandleGuildDetailsChanged();
		HandleRankChanged();
	}

	/// <summary>
	/// The icon button and the label collider both route to HandleGemsCollider.
	/// </summary>
	void HandleButtonGemsRelease(FUIButton arg1, FTouch arg2)
	{
		HandleGemsCollider();
	}
	
	void HandleColliderGemsRelease(FUICollider arg1, FTouch arg2)
	{
		HandleGemsCollider();
	}
	
	/// <summary>
	/// Does nothing while a teaching sequence is in progress. Inside the store it switches the
	/// store to its gems section only when it is not already there; elsewhere it asks the page
	/// blade to open the store on gems next. The sound plays in both branches.
	/// </summary>
	protected void HandleGemsCollider()
	{
		if (FApp.HUD.PageBlade.TeachInProgress(true) == true)
		{
			return;
		}
		
		if (FApp.HUD.PageBlade.Mode == FPageBlade.Modes.Store)
		{
			FApp.SoundManager.PlaySoundSet("UI.Gems.Pressed");
			
			if (FApp.HUD.PageStore.IsInGems == false)
			{
				FApp.HUD.PageStore.SetMode("Gems", true);
			}
		}
		else
		{
			FApp.SoundManager.PlaySoundSet("UI.Gems.Pressed");
			
			FApp.HUD.PageBlade.SetNextMode(FPageBlade.Modes.Store, "Gems");
		}
	}

	void HandleButtonInksRelease(FUIButton arg1, FTouch arg2)
	{
		HandleInksCollider();
	}
	
	void HandleColliderInksRelease(FUICollider arg1, FTouch arg2)
	{
		HandleInksCollider();
	}
		
	/// <summary>
	/// Ink has no store section here: a tap opens an informational OK dialog with the current ink
	/// count. It does nothing without player data or during teaching.
	/// </summary>
	protected void HandleInksCollider()
	{
		if (FApp.HUD.PageBlade.TeachInProgress(true) == true)
		{
			return;
		}
		
		if (FApp.PlayerMeta == null)
		{
			return;
		}
		
		FApp.SoundManager.PlaySoundSet("UI.Ink.Pressed");
		
		FApp.HUD.OpenOkDialog(FLoc.GetString("PageBlade.PlayerInks.Dialog.Title"),
		                      FLoc.Format("PageBlade.PlayerInks.Dialog.Details", FApp.PlayerMeta.Ink), 
		                      null, null, null, 
		                      FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
	}

	void HandleButtonGoldRelease(FUIButton arg1, FTouch arg2)
	{
		HandleGoldCollider();
	}
	
	void HandleColliderGoldRelease(FUICollider arg1, FTouch arg2)
	{
		HandleGoldCollider();
	}
		
	/// <summary>
	/// Mirrors HandleGemsCollider for gold, with its own sound and store section.
	/// </summary>
	protected void HandleGoldCollider()
	{
		if (FApp.HUD.PageBlade.TeachInProgress(true) == true)
		{
			return;
		}
		
		if (FApp.HUD.PageBlade.Mode == FPageBlade.Modes.Store)
		{
			FApp.SoundManager.PlaySoundSet("UI.Gold.Pressed");
			
			if (FApp.HUD.PageStore.IsInGold == false)
			{
				FApp.HUD.PageStore.SetMode("Gold", true);
			}
		}
		else
		{
			FApp.SoundManager.PlaySoundSet("UI.Gold.Pressed");
			
			FApp.HUD.PageBlade.SetNextMode(FPageBlade.Modes.Store, "Gold");
		}
	}
	
	protected void HandleButtonPlayerLevelRelease(FUIButton button, FTouch touch)
	{
		HandlePlayerLevelCollider();
	}
	
	protected void HandleColliderPlayerLevelRelease(FUICollider collider, FTouch touch)
	{
		HandlePlayerLevelCollider();
	}
		
	/// <summary>
	/// Chooses between two dialogs by comparing the player level with the maximum level. At the cap
	/// the details show only the total XP. Below it they also show the XP still needed and the next
	/// level number, so level 7 names level 8 as the target. The three callbacks passed in do
	/// nothing.
	/// </summary>
	protected void HandlePlayerLevelCollider()
	{
		if (FApp.HUD.PageBlade.TeachInProgress(true) == true)
		{
			return;
		}
		
		if (FApp.PlayerMeta == null)
		{
			return;
		}
		
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		var xpToNextLevel = FApp.PlayerMeta.PlayerXpToNextLevel;
		
		if (FApp.PlayerMeta.PlayerLevel >= FApp.PlayerMeta.GetMaxPlayerLevel())
		{
			FApp.HUD.OpenOkDialog(FLoc.Format("PageBlade.PlayerLevel.Dialog.Title", FApp.PlayerMeta.PlayerLevel),
			                      FLoc.Format("PageBlade.PlayerLevel.Dialog.Details.Max", FApp.PlayerMeta.GetFullPlayerXp()),
			                      () => { return; },
			                      () => { return; },
			                      () => { return; },
			                      FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
		}
		else
		{
			FApp.HUD.OpenOkDialog(FLoc.Format("PageBlade.PlayerLevel.Dialog.Title", FApp.PlayerMeta.PlayerLevel),
			                      FLoc.Format("PageBlade.PlayerLevel.Dialog.Details", FApp.PlayerMeta.GetFullPlayerXp(), xpToNextLevel, FApp.PlayerMeta.PlayerLevel + 1),
			                      () => { return; },
			                      () => { return; },
			                      () => { return; },
			                      FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
		}
	}
	
	/// <summary>
	/// Runs through MetaManager.InitCompleteEvent. It first refreshes tooltips and the avatar from
	/// the data present now, then hooks change events so later updates keep them current. Name,
	/// rank and guild follow the same refresh-then-subscribe order. isNew is not read.
	/// </summary>
	public void OnInitComplete(bool isNew)
	{
		HandleXPChanged(null, null);
		HandleAvatarChanged("");
		HandleGoldChanged();
		HandleGemsChanged();
		HandleInksChanged();
		if (FApp.PlayerMeta != null)
		{
			// Removing before adding leaves one XP subscription for this handler even if init
			// completes more than once.
			FApp.PlayerMeta.XpChangedEvent -= HandleXPChanged;
			FApp.PlayerMeta.XpChangedEvent += HandleXPChanged;
			
			FApp.PlayerMeta.AddAvatarChangedEvent(HandleAvatarChanged);
			FApp.PlayerMeta.AddGoldChangedEvent(HandleGoldChanged);
			FApp.PlayerMeta.AddGemsChangedEvent(HandleGemsChanged);
			FApp.PlayerMeta.AddInkChangedEvent(HandleInksChanged);
		}
		
		HandleNameChanged();
		HandleRankChanged();
		HandleGuildDetailsChanged();
		if (FApp.PlayerMeta != null)
		{
			FApp.PlayerMeta.AddRankChangedEvent(HandleRankChanged);
		}
		// These two hooks do not depend on PlayerMeta and are registered in every case.
		FApp.GuildManager.AddGuildDetailsChangedEvent(HandleGuildDetailsChanged);
		FApp.HUD.PageNick.AddNameChangedEvent(HandleNameChanged);
	}

	/// <summary>
	/// Docks children in dependency order: each DockOutside call positions a node relative to one
	/// docked earlier, so moving a line above its anchor would place it from a stale position. The
	/// counters form a chain: gold sits at the avatar's right-bottom, gems right of the gold
	/// background, ink right of the gems background, with 40 unit gaps.
	/// </summary>
	public void Layout()
	{
		
		mSize = cResourceNodeSize;

		Vector2 extentInksLb = new Vector2(180f, 52f);
		Vector2 extentNormalLb = new Vector2(140f, 52f);
		Vector2 extentGoldFont = new Vector2(106f, 64f);
		Vector2 extentDeltaLabel = new Vector2(150f, 80f);

		// The background and the whole-bar collider share the same area, 110 units tall, slightly
		// shorter than the 128 unit node height.
		mResourceNodeBackground.DockInside(this, InnerDock.Center, new Vector2(mSize.x, 110f), 0f, 16f);
		mResourceCollider.DockInside(this, InnerDock.Center, new Vector2(mSize.x, 110f), 0f, 16f);
				
		// A square avatar sized to the node height, 128 by 128 with the default size.
		Vector2 extentAvatar = new Vector2(mSize.y, mSize.y);
		mButtonAvatar.Layout(extentAvatar);
		mButtonAvatar.DockInside(this, InnerDock.Center, extentAvatar, 0f, 0f);
		mButtonPlayerLevel.DockInside(this, InnerDock.Bottom, new Vector2(88f, 88f), 16f, -3f);
		mButtonPlayerLevel.SetTextExtents(new Vector2(96f, 96f), new Vector2(0f, 0f));
		
		mXPDeltaLabel.DockOutside(mButtonPlayerLevel, OuterDock.Top, extentDeltaLabel, -8f, -12f);
		
		// The collider and background get identical docking, so the tappable area matches the
		// visible counter box.
		mResourceGoldCollider.DockOutside(mButtonAvatar, OuterDock.RightBottom, extentInksLb, 46f, -18f);
		mResourceGoldLabelBackground.DockOutside(mButtonAvatar, OuterDock.RightBottom, extentInksLb, 46f, -18f);
		mButtonGold.DockInside(mResourceGoldLabelBackground, InnerDock.Left, new Vector2(72f, 72f), -32f, 0f);
		mResourceGoldAddMore.DockInside(mResourceGoldLabelBackground, InnerDock.EdgeCenterBottom, 40f, 44f, -4f, -4f);
		mResourceGoldLabel.DockInside(mResourceGoldLabelBackground, InnerDock.Left, extentGoldFont, 38f, 0f);
		mGoldDeltaLabel.DockOutside(mResourceGoldLabel, OuterDock.Top, extentDeltaLabel, -24f, -26f);
		
		mResourceGemsCollider.DockOutside(mResourceGoldLabelBackground, OuterDock.Right, extentInksLb, 40f, 0f);
		mResourceGemsLabelBackground.DockOutside(mResourceGoldLabelBackground, OuterDock.Right, extentInksLb, 40f, 0f);
		mButtonGems.DockInside(mResourceGemsLabelBackground, InnerDock.Left, new Vector2(72f, 72f), -32f, 0f);
		mResourceGemsAddMore.DockInside(mResourceGemsLabelBackground, InnerDock.EdgeCenterBottom, 40f, 44f, -4f, -4f);
		mResourceGemsLabel.DockInside(mResourceGemsLabelBackground, InnerDock.Left, extentGoldFont, 38f, 0f);
		mGemsDeltaLabel.DockOutside(mResourceGemsLabel, OuterDock.Top, extentDeltaLabel, -24f, -26f);
		
		// Ink uses the narrower 140 unit box and has no add-more icon.
		mResourceInksCollider.DockOutside(mResourceGemsLabelBackground, OuterDock.Right, extentNormalLb, 40f, 0f);
		mResourceInksLabelBackground.DockOutside(mResourceGemsLabelBackground, OuterDock.Right, extentNormalLb, 40f, 0f);

		mButtonInks.DockInside(mResourceInksLabelBackground, InnerDock.Left, new Vector2(72f, 72f), -32f, 0f);
		mResourceInksLabel.DockInside(mResourceInksLabelBackground, InnerDock.Left, extentGoldFont, 38f, 0f);
		mInksDeltaLabel.DockOutside(mResourceInksLabel, OuterDock.Top, extentDeltaLabel, -24f, -26f);

		Vector2 extentPlayerNameLarger = new Vector2(388f, 48f);
		Vector2 extentPlayerNameSmaller = new Vector2(388f, 36f);
		// With a guild name, the background grows to hold both lines, 48 + 36 = 84 units tall, and
		// the name is docked from the bottom of the node. Without one, a single-line background 52
		// units tall sits right of the level button. The guild label is docked above the name
		// either way and stays empty when there is no guild.
		if (mPlayerGuild.Text != string.Empty)
		{
			mPlayerNameBackground.DockInside(this, InnerDock.Bottom, extentPlayerNameLarger.x + 8f, extentPlayerNameLarger.y + extentPlayerNameSmaller.y, 128f, -4f);
			mPlayerName.DockInside(this, InnerDock.Bottom, extentPlayerNameLarger, 132f, -4f);
		}
		else
		{
			mPlayerNameBackground.DockOutside(mButtonPlayerLevel, OuterDock.Right, extentPlayerNameLarger.x + 8f, extentInksLb.y, 20f, 3f);
			mPlayerName.DockOutside(mButtonPlayerLevel, OuterDock.Right, extentPlayerNameLarger, 24f, 3f);
		}
		mPlayerGuild.DockOutside(mPlayerName, OuterDock.Top, extentPlayerNameSmaller, 0f, 0f);
		
		mButtonPlayerRank.DockOutside(mButtonAvatar, OuterDock.Left, new Vector2(88f, 88f), -16f, -3f);
		
		mButtonPlayerRank.SetTextExtents(new Vector2(96f, 96f), new Vector2(0f, 0f));
		
		mRankDeltaLabel.DockOutside(mButtonPlayerRank, OuterDock.Top, extentDeltaLabel, -8f, -12f);
	}
	
	/// <summary>
	/// Refreshes the XP tooltip and the avatar each time the node is shown. Switching deltas off
	/// also zeroes the totals and the XP baseline.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		HandleXPChanged(null, null);
		HandleAvatarChanged("");
		
		// don't permanently turn on deltas since every time we drill into learn
		// or come back from drilling into learn, we reset the label.
		// Thus, it is much simpler to turn on and off on individual pages only.
		ShowDeltas = false;
	}
	
	/// <summary>
	/// Unhooks the XP, avatar, gold, gems and ink handlers. The rank, guild and name hooks added in
	/// OnInitComplete stay in place.
	/// </summary>
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		
		if (FApp.PlayerMeta != null)
		{
			FApp.PlayerMeta.XpChangedEvent -= HandleXPChanged;
			
			FApp.PlayerMeta.RemoveAvatarChangedEvent(HandleAvatarChanged);
			FApp.PlayerMeta.RemoveGoldChangedEvent(HandleGoldChanged);
			FApp.PlayerMeta.RemoveGemsChangedEvent(HandleGemsChanged);
			FApp.PlayerMeta.RemoveInkChangedEvent(HandleInksChanged);
		}
	}
	
	/// <summary>
	/// Tints the node grey or white and switches only the whole-bar collider; the individual
	/// buttons keep their handlers.
	/// </summary>
	public void Enable(bool enable)
	{
		if (enable)
		{
			Color = Color.white;
			mResourceCollider.Enabled = true;
		}
		else
		{
			Color = Color.grey;
			mResourceCollider.Enabled = false;
		}
	}
	
	/// <summary>
	/// Converts the level to text; the string overload writes it as the level button's text.
	/// </summary>
	public void SetPlayerLevel(int level)
	{
		SetPlayerLevel("" + level);
	}
	
	public void SetPlayerLevel(string level)
	{
		if (mButtonPlayerLevel != null)
		{
			mButtonPlayerLevel.SetText("" + level);
		}
	}
	
	public void SetDisplayGems(int gems)
	{
		SetDisplayGems("" + gems);
	}
	
	/// <summary>
	/// Adds the change from the currently shown number to GemsDelta before replacing the text.
	/// Example: label "40" and new value "55" add 15, shown as "+15" when deltas are on. Both
	/// strings must parse as integers or int.Parse throws.
	/// </summary>
	public void SetDisplayGems(string gems)
	{
		if (mResourceGemsLabel != null)
		{
			GemsDelta += int.Parse(gems) - int.Parse(mResourceGemsLabel.Text);
			mResourceGemsLabel.Text = gems;
		}
	}
	
	public void SetDisplayInks(int Inks)
	{
		SetDisplayInks("" + Inks);
	}
	
	/// <summary>
	/// Same as SetDisplayGems, feeding InksDelta from the ink label.
	/// </summary>
	public void SetDisplayInks(string Inks)
	{
		if (mResourceInksLabel != null)
		{
			InksDelta += int.Parse(Inks) - int.Parse(mResourceInksLabel.Text);
			mResourceInksLabel.Text = Inks;
		}
	}
	
	public void SetDisplayGold(int gold)
	{
		SetDisplayGold("" + gold);
	}
	
	/// <summary>
	/// Same as SetDisplayGems, feeding GoldDelta from the gold label.
	/// </summary>
	public void SetDisplayGold(string gold)
	{
		if (mResourceGoldLabel != null)
		{
			GoldDelta += int.Parse(gold) - int.Parse(mResourceGoldLabel.Text);
			mResourceGoldLabel.Text = gold;
		}
	}
	
	/// <summary>
	/// No XP number is displayed here; only the delta and the baseline change. Example: baseline
	/// 500 and xp 650 add 150 to XPDelta and move the baseline to 650, so a second call with 650
	/// adds nothing.
	/// </summary>
	public void SetDisplayXP(int xp)
	{
		XPDelta += xp - mStartXP;
		mStartXP = xp;
	}
	
	public void SetDisplayRankedPoints(int points)
	{
		// points comes in misaligned with mStartRankedPoints
		// because this is called while the rank change dialog is showing, before wallet is switched to live changes
		RankDelta += points - mStartRankedPoints;
		// Moving the baseline means each later call adds only the change since this one.
		mStartRankedPoints = points;
	}
	
	/// <summary>
	/// Rebuilds the two-line tooltip on both the gold button and the gold collider from
	/// PlayerMeta.Gold, or clears both when there is no player data. Only the collider is marked
	/// dirty afterwards.
	/// </summary>
	public void HandleGoldChanged()
	{
		if (mButtonGold != null)
		{
			if (FApp.PlayerMeta != null)
			{
				string titleText = FLoc.Format("PageBlade.Gold.Rollover.Title", FApp.PlayerMeta.Gold);
				string bodyText = FLoc.Format("PageBlade.Gold.Rollover.Details", FApp.PlayerMeta.Gold);
				mButtonGold.ClearTooltip();
				mButtonGold.AddTooltipTextLine(titleText, false, FUI.Colors.UITitle);
				mButtonGold.AddTooltipTextLine(bodyText, false, FUI.Colors.UIBody);
				mButtonGold.TooltipDock = OuterDock.RightBottom;
			}
			else
			{
				mButtonGold.ClearTooltip();
			}
		}
		
		if (mResourceGoldCollider != null)
		{
			if (FApp.PlayerMeta != null)
			{
				string titleText = FLoc.Format("PageBlade.Gold.Rollover.Title", FApp.PlayerMeta.Gold);
				string bodyText = FLoc.Format("PageBlade.Gold.Rollover.Details", FApp.PlayerMeta.Gold);
				mResourceGoldCollider.ClearTooltip();
				mResourceGoldCollider.AddTooltipTextLine(titleText, false, FUI.Colors.UITitle);
				mResourceGoldCollider.AddTooltipTextLine(bodyText, false, FUI.Colors.UIBody);
				mResourceGoldCollider.TooltipDock = OuterDock.RightBottom;
				mResourceGoldCollider.MarkDirtyRecursive();
			}
			else
			{
				mResourceGoldCollider.ClearTooltip();
			}
		}
	}
	
	/// <summary>
	/// Same as HandleGoldChanged for gems, without marking the collider dirty.
	/// </summary>
	public void HandleGemsChanged()
	{
		if (mButtonGems != null)
		{
			if (FApp.PlayerMeta != null)
			{
				string titleText = FLoc.Format("PageBlade.Gems.Rollover.Title", FApp.PlayerMeta.Gems);
				string bodyText = FLoc.Format("PageBlade.Gems.Rollover.Details", FApp.PlayerMeta.Gems);
				mButtonGems.ClearTooltip();
				mButtonGems.AddTooltipTextLine(titleText, false, FUI.Colors.UITitle);
				mButtonGems.AddTooltipTextLine(bodyText, false, FUI.Colors.UIBody);
				mButtonGems.TooltipDock = OuterDock.RightBottom;
			}
			else
			{
				mButtonGems.ClearTooltip();
			}
		}
		
		if (mResourceGemsCollider != null)
		{
			if (FApp.PlayerMeta != null)
			{
				string titleText = FLoc.Format("PageBlade.Gems.Rollover.Title", FApp.PlayerMeta.Gems);
				string bodyText = FLoc.Format("PageBlade.Gems.Rollover.Details", FApp.PlayerMeta.Gems);
				mResourceGemsCollider.ClearTooltip();
				mResourceGemsCollider.AddTooltipTextLine(titleText, false, FUI.Colors.UITitle);
				mResourceGemsCollider.AddTooltipTextLine(bodyText, false, FUI.Colors.UIBody);
				mResourceGemsCollider.TooltipDock = OuterDock.RightBottom;
			}
			else
			{
				mResourceGemsCollider.ClearTooltip();
			}
		}
	}
	
	/// <summary>
	/// Same as HandleGemsChanged for ink, except that ink tooltips dock to the left while gold and
	/// gems dock right-bottom.
	/// </summary>
	public void HandleInksChanged()
	{
		if (mButtonInks != null)
		{
			if (FApp.PlayerMeta != null)
			{
				string titleText = FLoc.Format("PageBlade.Inks.Rollover.Title", FApp.PlayerMeta.Ink);
				string bodyText = FLoc.Format("PageBlade.Inks.Rollover.Details", FApp.PlayerMeta.Ink);
				mButtonInks.ClearTooltip();
				mButtonInks.AddTooltipTextLine(titleText, false, FUI.Colors.UITitle);
				mButtonInks.AddTooltipTextLine(bodyText, false, FUI.Colors.UIBody);
				mButtonInks.TooltipDock = OuterDock.Left;
			}
			else
			{
				mButtonInks.ClearTooltip();
			}
		}
		
		if (mResourceInksCollider != null)
		{
			if (FApp.PlayerMeta != null)
			{
				string titleText = FLoc.Format("PageBlade.Inks.Rollover.Title", FApp.PlayerMeta.Ink);
				string bodyText = FLoc.Format("PageBlade.Inks.Rollover.Details", FApp.PlayerMeta.Ink);
				mResourceInksCollider.ClearTooltip();
				mResourceInksCollider.AddTooltipTextLine(titleText, false, FUI.Colors.UITitle);
				mResourceInksCollider.AddTooltipTextLine(bodyText, false, FUI.Colors.UIBody);
				mResourceInksCollider.TooltipDock = OuterDock.Left;
			}
			else
			{
				mResourceInksCollider.ClearTooltip();
			}
		}
	}
	
	/// <summary>
	/// The argument only picks the tooltip text; an empty name falls back to
	/// PlayerMeta.CurrentAvatar. The icon always comes from GetCurrentAvatarIcon. Without player
	/// data the button shows BlackSquare.png and has no tooltip.
	/// </summary>
	public void HandleAvatarChanged(string avatar)
	{
		string avatarIcon = "BlackSquare.png";
		string defaultAvatar = string.Empty;
		if (FApp.PlayerMeta != null)
		{
			if (string.IsNullOrEmpty(avatar))
			{
				defaultAvatar = FApp.PlayerMeta.CurrentAvatar;
			}
			else 
			{
				defaultAvatar = avatar;
			}
			avatarIcon = FApp.PlayerMeta.GetCurrentAvatarIcon();
		}
		
		if (mButtonAvatar != null)
		{
			mButtonAvatar.SetBackground(avatarIcon);
			if (!string.IsNullOrEmpty(defaultAvatar))
			{
				string titleText = FLoc.Format("PageBlade.Avatar.Rollover.Title", defaultAvatar);
				string bodyText = FLoc.Format("PageBlade.Avatar.Rollover.Details", defaultAvatar);
				mButtonAvatar.ClearTooltip();
				mButtonAvatar.AddTooltipTextLine(titleText, false, FUI.Colors.UITitle);
				mButtonAvatar.AddTooltipTextLine(bodyText, false, FUI.Colors.UIBody);
				mButtonAvatar.TooltipDock = OuterDock.RightBottom;
			}
			else
			{
				mButtonAvatar.ClearTooltip();
			}
		}
	}	

	/// <summary>
	/// The sender and event args are ignored, so callers pass null to force a refresh. The tooltip
	/// shows only the current level.
	/// </summary>
	public void HandleXPChanged(object sender, PlayerXpChangedEvent e)
	{
		if (mButtonPlayerLevel == null)
		{
			return;
		}
		
		if (FApp.PlayerMeta == null)
		{
			return;
		}
		
		string titleText = FLoc.Format("PageBlade.PlayerLevel.Rollover.Title", FApp.PlayerMeta.PlayerLevel);

		mButtonPlayerLevel.ClearTooltip();
		mButtonPlayerLevel.AddTooltipTextLine(titleText, false, FUI.Colors.UITitle);
	}

	/// <summary>
	/// Opens the avatar picker after checks for teaching, player data, avatar manager and account
	/// settings. The sound plays before the last three checks, so a tap can play the sound and
	/// still open nothing.
	/// </summary>
	protected void HandleAvatarButton(FUIButton button, FTouch touch)
	{		
		if (FApp.HUD.PageBlade.TeachInProgress(true) == true)
		{
			return;
		}
		
		FApp.SoundManager.PlaySoundSet("UIButton");

		if (FApp.PlayerMeta == null || TangoMeta.FMeta.AvatarManager == null)
			return;

		if (FApp.HUD.CanModifyAccountSettings(true) == false)
			return;

		FPageAvatarPicker pageAvatarPicker = FApp.HUD.StartAvatarPicker();
		// Choices made in the picker reach AvatarChanged, which sends the change to the meta
		// manager.
		pageAvatarPicker.AddChoiceChangedEvent(AvatarChanged);
		FApp.HUD.FinishAvatarPicker(pageAvatarPicker);
	}
	
	/// <summary>
	/// Empty names and blocked requests are ignored. The icon is set from GetCurrentAvatarIcon
	/// right after the request is made, with null passed as the callback.
	/// </summary>
	protected void AvatarChanged(string avatarName)
	{	
		if (string.IsNullOrEmpty(avatarName))
		{
			return;
		}
		
		if (FApp.MetaManager.TryConcernBlock(true) == true)
		{
			return;
		}
		
		if (FApp.MetaManager != null)
		{
			FApp.MetaManager.CallSetCurrentAvatar(avatarName, null);
		}
		mButtonAvatar.SetBackground(FApp.PlayerMeta.GetCurrentAvatarIcon());
	}
	
	public void HandleNameChanged()
	{
		if (FApp.PlayerMeta != null)
			mPlayerName.Text = FApp.PlayerMeta.UserFriendlyName;
		else
			mPlayerName.Text = "";
	}
	
	/// <summary>
	/// Compares the previous guild text with the new text and runs Layout only when it changes,
	/// because Layout picks the name placement from whether the guild text is empty. A missing
	/// guild manager, a state other than HasGuild, or missing details all give an empty name.
	/// </summary>
	public void HandleGuildDetailsChanged()
	{
		string oldName = mPlayerGuild.Text;
		if (FApp.GuildManager != null && FApp.GuildManager.CurrentState == GuildManagerState.HasGuild
			&& FApp.GuildManager.Details != null)
		{
			mPlayerGuild.Text = FApp.GuildManager.Details.Name;
		}
		else
		{
			mPlayerGuild.Text = "";
		}
		
		if (oldName != mPlayerGuild.Text)
		{
			Layout();
		}
	}
	
	/// <summary>
	/// Without player data the score is taken as 0. The icon and the level text on the button both
	/// come from the rank lookup for that score.
	/// </summary>
	public void HandleRankChanged()
	{
		int rankedScore = 0;
		if (FApp.PlayerMeta != null)
		{
			rankedScore = FApp.PlayerMeta.RankedScore;
		}
		int rankLevel;
		string rankIcon = TangoMeta.FMeta.GetPregameRankIconForRankedScore(rankedScore, out rankLevel);
		mButtonPlayerRank.SetBackground(rankIcon);
		mButtonPlayerRank.SetText(rankLevel.ToString());		
	}
	
	/// <summary>
	/// Opens the rank status dialog unless a teaching sequence is in progress.
	/// </summary>
	protected void HandleRankLabelRelease(FUIButton button, FTouch touch)
	{
		if (FApp.HUD.PageBlade.TeachInProgress(true) == true)
		{
			return;
		}
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.OpenRankStatusDialog();
	}
}
