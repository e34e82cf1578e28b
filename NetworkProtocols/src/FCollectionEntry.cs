/*
 * A scroll-list item that shows one card in the collection view. It holds the card visual, a row
 * of owned-copy pips, a "new" marker, and either a reward progress bar or a count badge. Child
 * nodes are built in Allocate, and Layout, LayoutCardSlots and UpdateProgress size them and show
 * or hide them from player data whenever RefreshEntry runs. Presses go through a collider whose
 * handler raises HandlePressed and plays a select sound. The reward-card effect is created when
 * the entry is added to the stage and disposed when it is removed.
 */
using System;
using UnityEngine;
using TangoSim;

public class FCollectionEntry : FUIScrollListItem
{
	/// <summary>
	/// The index keeps child node names unique and becomes part of Name.
	/// </summary>
	public FCollectionEntry(int index, FVisCard.Modes cardMode = FVisCard.Modes.Collection)
	{
        mIndex = index;
        mCardMode = cardMode;
	}

	public FSimProtoCard SimProtoCard
    {
        get { return mSimProtoCard; }
    }

	public Vector2 Size
	{
		get { return mSize; }
	}

	public FVisCard VisCard
	{
		get { return mCard; }
	}

    /// <summary>
    /// Raised with this entry and its card on press, and only when a card is set.
    /// </summary>
    protected event Action<FCollectionEntry, FSimProtoCard> HandlePressed;

    //-----------------------------------------------------------------------------------
    public void AddHandlePressed(Action<FCollectionEntry, FSimProtoCard> action)
    {
        // Remove-then-add keeps a handler from being subscribed twice.
        HandlePressed -= action;
        HandlePressed += action;
    }

    //-----------------------------------------------------------------------------------
    public void RemoveHandlePressed(Action<FCollectionEntry, FSimProtoCard> action)
    {
        HandlePressed -= action;
    }

    //-----------------------------------------------------------------------------------
    public override bool IsAllocated
    {
        get { return mAllocated; }
    }

    //-----------------------------------------------------------------------------------
	public FUICollider Collider
	{
		get { return mCollider; }
	}

    // -----------------------------------------------------------------------------
    public override void Allocate()
    {
        // Layout returns early until this flag is set, and SetProtoCard pushes the card into mCard
        // only once it exists.
        mAllocated = true;
		mCard = new FVisCard("CollectionEntry." + mIndex + ".Card", null, mCardMode, FVisCard.DetailModes.None, false);
        if (mSimProtoCard != null)
        {
			// A card assigned through SetProtoCard before allocation is applied here.
			mCard.SetSimProtoCard(null, mSimProtoCard);
        }
		// The card's own collider is turned off; all input goes through mCollider.
		mCard.EnableCollider(false);
        mCard.SetParent(this);
        
        UpdateRewardCardFX();

		mCollider = new FUICollider("DeckBuilderInventoryEntry." + mIndex + ".Collider", false);
		mCollider.SetParent(this);
		mCollider.AddSignalPress(HandlePress);
		mCollider.AddSignalCancel(HandleCancel);
		mCollider.AddSignalRelease(HandleRelease);
		// Sized as the full-detail card size scaled to the item width. For example, an item half
		// as wide as cSizeFullDetails.x gives a collider half the full size; Layout resizes it
		// later.
		mCollider.SetSize(FVisCard.cSizeFullDetails * (ItemSize.x / FVisCard.cSizeFullDetails.x));
        
        // A parent collider given before allocation was stored by SetParentContainerCollider and
        // is applied now.
        if (mParentCollider != null)
        {
            mCollider.SetParentContainerCollider(mParentCollider);
        }

        mNewSprite = new FSprite("DeckBuilderInventoryEntry." + mIndex + ".NewSprite", "NewThing.64.png");
        mNewSprite.SetParent(this);
		// Pips are laid out before progress because UpdateProgress detaches the pip stack whenever
		// a reward level is available.
		LayoutCardSlots();
		UpdateProgress();
    }

    // -----------------------------------------------------------------------------
    public const string cRewardPageSummonFX = "Prefabs/UI/FXRewardCardUnit";
    public const string cRewardPageSpellFX = "Prefabs/UI/FXRewardCardSpell";
    public const string cRewardPagePowerFX = "Prefabs/UI/FXRewardCardPower";
    public const string cRewardPageGearFX = "Prefabs/UI/FXRewardCardGear";

    // -----------------------------------------------------------------------------
    protected void UpdateRewardCardFX()
    {
        // Called from Allocate and HandleAddedToStage. The null check on mRewardCardFX keeps this
        // to one effect until HandleRemovedFromStage disposes it.
        if (mSimProtoCard != null && mRewardCardFX == null && mCard != null)
        {
            var rewardCard = TangoMeta.FMeta.MetaCardManager.GetRewardCard(mSimProtoCard);
            if (rewardCard != null)
            {
                if (mSimProtoCard.IsTag("SummonCard"))
                {
                    mRewardCardFX = new FGameObjectNode(cRewardPageSummonFX);
                }
                else if (mSimProtoCard.IsTag("SpellCard"))
                {
                    mRewardCardFX = new FGameObjectNode(cRewardPageSpellFX);
                }
                else if (mSimProtoCard.IsTag("PowerCard"))
                {
                    mRewardCardFX = new FGameObjectNode(cRewardPagePowerFX);
                }
                else if (mSimProtoCard.IsTag("GearCard"))
                {
                    mRewardCardFX = new FGameObjectNode(cRewardPageGearFX);
                }
                // The effect is turned 180 degrees about the up axis and docked at the card's
                // centre with size 1 divided by the item scale, for example 2 when the item is
                // half the full-detail width.
                mRewardCardFX.GameObj.transform.Rotate(Vector3.up, 180f);
                mRewardCardFX.SetParent(mCard);
                mRewardCardFX.DockInside(mCard, InnerDock.Center, new Vector2(1f, 1f) / (ItemSize.x / FVisCard.cSizeFullDetails.x), 0.0f, 25f);
                mRewardCardFX.MoveToTop();
            }
        }
    }

    // -----------------------------------------------------------------------------
    protected void UpdateProgress()
    {
        FProtoRewardCard rewardCard = null;
        // The count badge is detached first and attached again only when the reward is complete.
        if (mNewNotifBackground != null)
        {
			mNewNotifBackground.Unparent();
        }

        if (mSimProtoCard != null)
        {
            rewardCard = TangoMeta.FMeta.MetaCardManager.GetRewardCard(mSimProtoCard);
        }

        FProtoRewardCardLevel level = null;
        if (rewardCard != null
            && FApp.PlayerMeta != null)
        {
            // level stays null when the card has no reward card or the player has no available
            // level for it; the bar is then hidden.
            level = FApp.PlayerMeta.GetCardRewardAvailable(rewardCard);
        }
        if (level == null)
        {
            if (mRewardProgressBar != null)
            {
                mRewardProgressBar.Unparent();
            }
        }
        else
        {
			if (mCardSlotStack != null)
			{
				// When a reward level exists, the pip stack is hidden and the bar or badge takes
				// its place.
				mCardSlotStack.Unparent();
			}

            int progress, cost;
            TangoMeta.FStatsManager statManager = FApp.MetaManager.GetStatsManager();
            TangoMeta.FMetaRequirementData reqData = new TangoMeta.FMetaRequirementData()
            {
                PlayerMeta = FApp.PlayerMeta,
                PlayerStats = statManager != null ? statManager.PlayerStatsReadable : null,
            };

            float overallScale = ItemSize.x / FVisCard.cSizeFullDetails.x;

            if (level.GetProgressInfo(reqData, out progress, out cost) == true)
            {
                float percentage = 0.0f;
                // A cost of 0 or less leaves the percentage at 0. Otherwise, for example, progress
                // 3 of cost 4 gives 0.75, clamped to the range 0 to 1.
                if (cost > 0)
                {
                    percentage = (float)progress / (float)cost;
                    percentage = FMath.Clamp01(percentage);
                }
                // At 100% a badge showing "1" replaces the bar.
                if (percentage >= 1f)
                {
                    if (mNewNotifBackground == null)
                    {
                        FApp.HUD.AllocateNewCount(Name + ".New", out mNewNotifText, out mNewNotifBackground);
                        mNewNotifBackground.DockInside(this, InnerDock.TopCenter, new Vector2(48f, 48f), 0f, 0f);
                        mNewNotifText.Text = "1";
                    }
                    mNewNotifBackground.SetParent(this);
                    if (mRewardProgressBar != null)
                    {
                        mRewardProgressBar.Unparent();
                    }
                }
                else
                {
                    if (mRewardProgressBar == null)
                    {
                        mRewardProgressBar = new FUIProgressBar(Name + ".SelectedRewardProgress", "ProgressBack3.png", "Progress3.png", "Progress3.png");
                        mRewardProgressBar.SetBackgroundColor(FUI.Colors.UITitle);
                    }
                    mRewardProgressBar.DefaultMidgroundColor = FUI.Colors.UITitle;
                    mRewardProgressBar.DefaultForegroundColor = FUI.Colors.UITitle;
                    mRewardProgressBar.SetParent(this);
                    // The bar width is 60% of the scaled no-detail card width.
                    mRewardProgressBar.DockInside(this, InnerDock.BottomCenter, mSize.x * overallScale * 0.6f, 20f, 0f, -4f);
                    mRewardProgressBar.SetPercentage(percentage, false, false);
                }
            }
        }
    }

	// -----------------------------------------------------------------------------------
	protected void LayoutCardSlots()
	{
		if (mSimProtoCard == null)
		{
			return;
		}

		if (FApp.PlayerMeta == null)
		{
			return;
		}

		if (mCardSlotStack == null)
		{
			mCardSlotStack = new FNodeStack(Name + ".CardSlotStack", FNodeStack.Modes.BottomToTopButtonsAtBottom, 4f);
		}

		int cardsOwned = FApp.PlayerMeta.CardsOwned(mSimProtoCard.Name);
		// With no copies owned, the whole pip row is hidden.
		if (cardsOwned <= 0)
		{
			mCardSlotStack.Unparent();
		}
		else
		{
            mCardSlotStack.SetParent(this);
		}

		// One pip per allowed deck copy, capped at the four slot sprites. For example, DeckLimit 3
		// with 2 owned gives two PipsHave pips and one PipsDontHave pip.
		int numDots = Mathf.Min(mSimProtoCard.DeckLimit, mCardSlots.Length); 
		Vector2 dotSize = new Vector2(40f, 18f);
		// Each pip takes 44 units (40 wide plus 4 spacing), so 3 pips give a stack of 132 by 22.
		Vector2 stackSize = new Vector2(dotSize.x * numDots + 4 * numDots, dotSize.y + 4f);
		mCardSlotStack.DockInside(this, InnerDock.BottomCenter, stackSize, 0f, -6f);
		// The stack is cleared and refilled on every call so that changes in ownership or deck
		// limit show; the pip sprites are reused across calls.
		mCardSlotStack.ClearStack(false);
		for (int i = 0; i < mCardSlots.Length; ++i)
		{
			if (i >= numDots)
			{
				continue;
			}
			if (mCardSlots[i] == null)
			{
				mCardSlots[i] = new FSprite(Name + ".CardSlot_" + i, "BlackSquare.png");
			}

			if (i < cardsOwned)
			{
				mCardSlots[i].SetSprite("PipsHave.png");
			}
			else
			{
				mCardSlots[i].SetSprite("PipsDontHave.png");
			}
			mCardSlotStack.StackChild(mCardSlots[i], dotSize);
		}
	}

    //-----
    public void RefreshEntry()
    {
        Layout();
        LayoutCardSlots();
        UpdateProgress();
    }

    // ----------------
    public static Vector2 CalculateSize(float cardWidth, float cardHeight)
    {
        //NOTE: The + 18 is for the Stack of pips at the bottom.
        Vector2 size = new Vector2(cardWidth, cardHeight + 18f);

        return size;
    }

	// -----------------------------------------------------------------------------------
	public override void Layout()
	{
		if (mAllocated == false)
		{
			return;
		}

		// The item scale is item width over full-detail width, times mOverallScale of 0.9. For
		// example, an item exactly full-detail width gives 0.9.
		float overallScale = ItemSize.x / FVisCard.cSizeFullDetails.x * mOverallScale;

		int cardsOwned = 0;
		FProtoRewardCard rewardCard = null;
		if (FApp.PlayerMeta != null && mSimProtoCard != null)
		{
			cardsOwned = FApp.PlayerMeta.CardsOwned(mSimProtoCard.Name);
			rewardCard = TangoMeta.FMeta.MetaCardManager.GetRewardCard(mSimProtoCard);
		}

		if (mCard != null)
		{
            mCard.SetDetailMode(FVisCard.DetailModes.None);
			mCard.SetSimProtoCard(null, mSimProtoCard);
			// This could get expensive, but it might lead to weird portrait
			// update order issues if this is done in another layout pass.
			mCard.Layout();
			mCard.Scale = overallScale;
			// Centers the scaled card vertically by offsetting half the leftover item height.
			float newY = (ItemSize.y - mCard.Scale * mSize.y)/2;
			mCard.DockInside(this, InnerDock.Center, mSize, 0, newY);
		}

		// Cards that are neither owned nor tied to a reward card get a hex tint; all others are
		// drawn white.
		if (cardsOwned <= 0 && rewardCard == null)
		{
			mCard.Color = FUtil.ColorFromHex("b288a4");
		}
		else
		{
			mCard.Color = Color.white;
		}

		// The collider is the scaled full-detail size with 40 scaled units cut from its height.
		mCollider.SetSize(FVisCard.cSizeFullDetails * overallScale - new Vector2(0f, 40f * overallScale));
		

		mNewSprite.DockInside(this, InnerDock.Top, new Vector2(64f * overallScale, 64f * overallScale), 24f * overallScale, -24f * overallScale);

		if (mSimProtoCard != null)
		{
			// The "new" marker shows only while the player's new-inventory list holds this card's
			// DBID.
			if(FApp.PlayerMeta != null && FApp.PlayerMeta.HasNewInventory(TangoMeta.NewThingCategory.Card, mSimProtoCard.DBID))
			{
				mNewSprite.SetParent(this);
				mNewSprite.MoveToTop();
			}
			else
			{
				mNewSprite.Unparent();
			}
		}
		else
		{
			mNewSprite.Unparent();
		}
	}

    // -----------------------------------------------------------------------------
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        UpdateRewardCardFX();
	}

    // -----------------------------------------------------------------------------
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        // The effect is disposed and nulled so that UpdateRewardCardFX builds a fresh one on the
        // next stage add.
        if (mRewardCardFX != null)
        {
            mRewardCardFX.Unparent();
            mRewardCardFX.Dispose();
            mRewardCardFX = null;
        }
    }

	// -----------------------------------------------------------------------------------
	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
		// Before Allocate there is no collider, so the parent collider is stored for Allocate to
		// apply.
		if (mCollider != null)
		{
			mCollider.SetParentContainerCollider(parentCollider);
		}
		else
		{
			mParentCollider = parentCollider;
		}
	}

    // -----------------------------------------------------------------------------------
    public void SetProtoCard(FSimProtoCard simProtoCard, FVisCard.Modes cardMode = FVisCard.Modes.Collection)
    {
        mSimProtoCard = simProtoCard;
        mCardMode = cardMode;
        if (mSimProtoCard != null)
        {
            // Name is the card name followed by the index, for example "X5" for card "X" at index
            // 5. Child nodes created later use it as a prefix.
            Name = mSimProtoCard.Name + mIndex.ToString();
        }
        else
        {
            Name = "NullCardEntry" + mIndex.ToString();
        }

        // Before allocation only the fields change, and Allocate applies the card later.
        if (mCard != null)
        {
            mCard.SetUnit(mSimProtoCard, null, false, cardMode);
            Layout();
        }
    }

	// -----------------------------------------------------------------------------------
	public void ClearNew()
	{
		if (mNewSprite != null)
		{
			mNewSprite.Unparent();
		}
	}

	// -----------------------------------------------------------------------------------
	protected void HandlePress(FUICollider collider, FTouch touch)
	{
        // Inside a paged grid (the entry's grandparent), presses on entries outside the current
        // page are ignored.
        if(Parent != null)
        {
            if(Parent.Parent != null)
            {
                FUIScrollListGrid grid = Parent.Parent as FUIScrollListGrid;
                if(grid != null)
                {
                    if(PageNumber != grid.CurrentPage)
                    {
                        return;
                    }
                }
            }
        }

        // While the collection page is teaching, this collider is made the single touchable.
        if (FApp.HUD.PageCollection.IsTeaching)
        {
            // Forcibly Steal Focus.
            Futile.TouchManager.TheSingleTouchable = mCollider;
        }

        if (mSimProtoCard != null)
        {
			if(HandlePressed != null)
			{
				HandlePressed(this, mSimProtoCard);
			}

			// The sound depends on whether the card has a reward card.
			var rewardCard = TangoMeta.FMeta.MetaCardManager.GetRewardCard(mSimProtoCard);
			if (rewardCard != null)
			{
				FApp.SoundManager.PlaySoundSet("UISelectRewardCard");
			}
			else
			{
				FApp.SoundManager.PlaySoundSet("UISelect");
			}
		}
	}

	// -----------------------------------------------------------------------------------
	protected void HandleCancel(FUICollider collider, FTouch touch)
	{
	}

	// -----------------------------------------------------------------------------------
	protected void HandleRelease(FUICollider collider, FTouch touch)
	{
	}

	protected bool mAllocated = false;
	protected TangoSim.FSimProtoCard mSimProtoCard = null;
	protected FUICollider mCollider = null;
    protected FUICollider mParentCollider = null;
	protected FVisCard mCard = null;
	protected FSprite mNewSprite = null;
	protected FNodeStack mCardSlotStack = null;
	/// <summary>
	/// Four slots, so at most four pips are shown whatever the deck limit.
	/// </summary>
	protected FSprite[] mCardSlots = new FSprite[4];
	protected FUIProgressBar mRewardProgressBar = null;
    protected FLabel mNewNotifText = null;
    protected FSprite mNewNotifBackground = null;
    protected FGameObjectNode mRewardCardFX = null;
	protected int mIndex = -1;
	/// <summary>
	/// The extra 0.9 factor further shrinks cards in Layout.
	/// </summary>
	protected float mOverallScale = 1f*0.9f;
	/// <summary>
	/// The no-detail card size, used for docking the card and for the progress bar width.
	/// </summary>
	protected Vector2 mSize = new Vector2(FVisCard.cSizeNoDetails.x, FVisCard.cSizeNoDetails.y);
    protected FVisCard.Modes mCardMode = FVisCard.Modes.Collection;
}
