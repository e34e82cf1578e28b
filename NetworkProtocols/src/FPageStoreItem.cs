/*
 * Builds and drives one tile in a store scroll list, which can show a purchasable pack, a reward
 * chest, a punch-card chest or a watch-to-earn video. The constructor creates every child node.
 * RefreshItem then reads the pack, chest or video state from player data and sets the art, name,
 * price text, banners, lock and buy-button state, and Layout places those nodes against the
 * current tile size. A press on the buy button goes through HandleBuyButton, which branches on
 * ItemType. For packs it picks a confirmation or marketing dialog, and DoPurchase checks
 * CanPurchase before it sends the buy command to the meta server. Tiles share the store page's
 * ItemInUse flag, which blocks overlapping purchases and claims, and they read the page's
 * FocusItem to grey out every item except the one in focus.
 */
using System;
using Assets.Scripts;
using UnityEngine;
using TangoSim;
using TangoTiles;
using TangoMeta;
using UnityEngine.Events;
using System.Text;
using System.Collections.Generic;

/// <summary>
/// A scroll-list button for one store entry. ID holds the name passed to the constructor and is the
/// key for every lookup in the proto-pack, reward-chest and punch-card managers, so a tile always
/// describes exactly one entry.
/// </summary>
public class FPageStoreItem : FUIScrollListItemButton
{
    public const string cFTUEPack = "BasicChestPurchase01";
    /// <summary>
    /// Chooses which branch of HandleBuyButton and RefreshItem runs. ItemType has a protected
    /// setter, and only the constructor sets it here, so a tile keeps its kind for its whole life.
    /// </summary>
    public enum StoreItemType
    {
        cPack,
        cRewardChest,
        cPunchCardChest,
        cWatchToEarn,
    }
    /// <summary>
    /// Fills the whole tile. While the hint is on, TurnOnHintButton hooks ColliderHint to its
    /// release signal, so a press anywhere on the tile opens the hint dialog, not only a press on
    /// the small hint button.
    /// </summary>
    protected FUICollider            mCollider;
    protected FSlicedSprite          mStoreBackground;
    protected FSprite                mItemArt;
    protected FSlicedSprite          mItemNameBackground;
    protected FLabel                 mItemNameLabel;
    /// <summary>
    /// Whatever its name suggests, this label carries the starter-pack countdown, the sale-discount
    /// text or the free-gold text. It is drawn along the banner curve as a child of
    /// mDisabledLabelBackground.
    /// </summary>
    protected FLabel                 mDisabledLabel;
    protected FSprite                mDisabledLabelBackground;
    /// <summary>
    /// Shows either the pack's adornment text or the Gem Pass claimed-day notice. RefreshItem and
    /// SetUpGemPassState both attach and detach its background, and the later call wins.
    /// </summary>
    protected FLabel                 mAdornmentText;
    protected FSprite                mAdornmentTextBackground;
    /// <summary>
    /// Size of both banner sprites. Layout docks them at this fixed size whatever the tile size,
    /// and the x of every control point of the text curve below is a fraction of this width.
    /// </summary>
    public static readonly Vector2   cSizeAdornmentBanner           = new Vector2(460.0f, 220.0f);
    public static readonly float     cSplineOffsetAdornmentBanner   = -1.5f;
    /// <summary>
    /// Catmull-Rom curve that both banner labels bend their text along. Each control point's x is
    /// its parameter from the second array times the 460-wide banner. For example, the point at 0.5
    /// sits at x = 230 with y = 7 - 1.5 = 5.5, and the ends run from y = -31.5 at the left to 48.5
    /// at the right.
    /// </summary>
    public static readonly FHermiteSpline<Vector2>   CurveTextAdornmentBanner               = FHermiteSpline<Vector2>.CreateCatmullRom(FVector2SplineHelper.Instance,
        new [] { new Vector2(0.0f  * cSizeAdornmentBanner.x, -30.0f + cSplineOffsetAdornmentBanner), 
                 new Vector2(0.125f* cSizeAdornmentBanner.x, -16.0f + cSplineOffsetAdornmentBanner), 
                 new Vector2(0.250f* cSizeAdornmentBanner.x,   5.0f + cSplineOffsetAdornmentBanner), 
                 new Vector2(0.325f* cSizeAdornmentBanner.x,  11.0f + cSplineOffsetAdornmentBanner), 
                 new Vector2(0.500f* cSizeAdornmentBanner.x,   7.0f + cSplineOffsetAdornmentBanner), 
                 new Vector2(0.625f* cSizeAdornmentBanner.x,   5.0f + cSplineOffsetAdornmentBanner), 
                 new Vector2(0.750f* cSizeAdornmentBanner.x,  14.0f + cSplineOffsetAdornmentBanner), 
                 new Vector2(0.875f* cSizeAdornmentBanner.x,  30.0f + cSplineOffsetAdornmentBanner),
                 new Vector2(1.0f  * cSizeAdornmentBanner.x,  50.0f + cSplineOffsetAdornmentBanner)
               },
        new [] { 0.0f, 0.125f, 0.25f, 0.325f, 0.5f, 0.625f, 0.75f, 0.875f, 1.0f }
        ,false);

    /// <summary>
    /// Its release handlers change at runtime. It normally uses HandleBuyButton, owned campaign and
    /// challenge packs use a play handler, and a claimable Gem Pass day uses the claim handler.
    /// Code that adds a handler here clears or removes first, so a handler is never registered
    /// twice.
    /// </summary>
    protected FUIButton              mBuyButton;
    /// <summary>
    /// Parented only while the hint is on. TurnOnHintButton and TurnOffHintButton attach and detach
    /// it, and SetUpGemPassState swaps its release handler for one that opens the Gem Pass page.
    /// </summary>
    protected FUIButton              mHintButton;
    protected bool                   mHintButtonOn;
    /// <summary>
    /// Set by RefreshItem when the pack's loot is exactly one card, and cleared when it is not.
    /// While it is non-null, Layout draws the card-slot column, and CanPurchase names this card in
    /// its maxed-out dialog.
    /// </summary>
    protected FSimProtoCard          mSimProtoCard;
    /// <summary>
    /// Created lazily by the first LayoutCardSlots call that has player data, then reused and
    /// cleared on every later call.
    /// </summary>
    protected FNodeStack             mCardSlotStack;
    /// <summary>
    /// Fixed at four entries, which caps the slot column at four whatever the card's DeckLimit. A
    /// sprite is created the first time its slot is needed and kept across layouts.
    /// </summary>
    protected FSprite[]              mCardSlots                             = new FSprite[4];
    /// <summary>
    /// Written only by LayoutCardSlots and read only by CanPurchase. It compares owned copies
    /// against DeckLimit as of the last layout pass.
    /// </summary>
    protected bool                   mCardMaxedOut;
    /// <summary>
    /// Created for every tile but attached only when the pack data marks it on sale at
    /// construction. Nothing in RefreshItem attaches or detaches it later.
    /// </summary>
    protected FLabel                 mOnSaleLabel;
    /// <summary>
    /// RefreshItem attaches it when the player's level is below the pack's unlock level and
    /// detaches it once that level is reached. Layout docks it inside the right edge of the buy
    /// button.
    /// </summary>
    protected FSprite                mLockedImage;
    /// <summary>
    /// RefreshItem attaches it for owned single-purchase packs that are neither campaign nor
    /// challenge packs. It shares the lock image's spot on the buy button, raised by 8.
    /// </summary>
    protected FSprite                mCheckMark;
    /// <summary>
    /// Claim state of the reward chest as of the last RefreshItem. HandleBuyButton reads it to
    /// choose between sending the claim and showing the cooldown dialog.
    /// </summary>
    protected bool                   mCanClaimSnackBox;
    /// <summary>
    /// True for a single-purchase pack with at least one recorded purchase. The dialog builders
    /// read it to replace the buy action with OK, or with Play for campaigns.
    /// </summary>
    protected bool                   mPurchased;
    /// <summary>
    /// True while the player's level is below the pack's unlock level. The dialogs then switch to
    /// an OK button that only closes and show the required level.
    /// </summary>
    protected bool                   mLocked;
    /// <summary>
    /// Attached only for a Gem Pass tile when the player owns a pass. It sits under the name label
    /// with the current day, or above the buy button when the day is negative.
    /// </summary>
    private FLabel                   mGemPassActiveDayText;

    #region Construction
    /// <summary>
    /// Builds every child node once. Optional parts such as the name background and the sale label
    /// are attached only when the pack data asks for them. The constructor ends with a refresh and
    /// a layout so the tile is complete from the start.
    /// </summary>
    public FPageStoreItem(string packName, StoreItemType itemType) : base(packName)
    {
        // ID is assigned first because the lookup on the next line, and every later lookup in the
        // class, keys on it.
        ID                          = packName;

        // The pack can be null. Every use below checks for that, and a null pack keeps the default
        // background, gives no name bar and leaves the sale label detached.
        FMetaProtoPack protoPack    = FMetaProtoPackManager.GetProtoPack(ID);
        ItemType                    = itemType;

        mCollider                   = new FUICollider(Name + ".PageStoreItem.Collider");
        mCollider.SetParent(this);
        mCollider.ExpandToFill(this);

        // The gold poster sprite is the default background. A pack with a StoreBackground replaces
        // it on the next lines.
        mStoreBackground            = new FSlicedSprite (Name + ".PageStoreItem.Background", "PosterStoreGold.png");
        mStoreBackground.SetParent  (this);
        mStoreBackground.ExpandToFill(this);

        if (((protoPack != null) && !string.IsNullOrEmpty(protoPack.StoreBackground)))
        {
            mStoreBackground.SetSprite(protoPack.StoreBackground);
        }

        // The art sprite has no image yet. RefreshItem sets it from the pack, chest or video data.
        mItemArt                    = new FSprite();
        mItemArt.SetParent( this );

        if (((protoPack != null) && !string.IsNullOrEmpty(protoPack.TitleBackgroundColor)))
        {
            // The colored name bar exists only when the pack names a title color. Layout therefore
            // checks it for null before docking it, and it is never created later.
            mItemNameBackground = new FSlicedSprite(Name + ".ItemNameBackground", "TextBannerColor.png");
            mItemNameBackground.Color = FUtil.FromHex(Color, protoPack.TitleBackgroundColor);
            mItemNameBackground.SetParent(this);
        }

        // The name text starts empty and is filled by RefreshItem. Wrapping lets long localised
        // titles break inside the docked name area.
        mItemNameLabel              = new FLabel(Name + ".PageStoreItem.ItemNameLabel", "DefaultStyleStroke", string.Empty, 48.0f, true, true, false);
        mItemNameLabel.Color        = FColorNames.Get("UIBody");
        mItemNameLabel.SetParent(this);
        mItemNameLabel.Wrap         = true;

        // The banner starts attached to the tile. RefreshItem later attaches or detaches it
        // depending on whether its label has text.
        mDisabledLabelBackground               = new FSprite(Name + ".PageStoreItem.DisabledLabelBackground", "StoreBanner001.png");
        mDisabledLabelBackground.SetParent(this);

        mDisabledLabel              = new FLabel(Name + ".PageStoreItem.DisabledLabel", "DefaultStyleStroke", string.Empty, 48.0f, true, true, false);
        mDisabledLabel.Color        = FColorNames.Get("UITitle");
        // The label is a child of its banner sprite, not of the tile. Detaching the banner in
        // RefreshItem therefore removes the text along with it.
        mDisabledLabel.SetParent(mDisabledLabelBackground);
        mDisabledLabel.TextParams.Spline = CurveTextAdornmentBanner;

        // The adornment banner uses the same sprite, and Layout docks it at the same spot as the
        // disabled-label banner, so the two overlap when both are attached.
        mAdornmentTextBackground = new FSprite(Name + ".PageStoreItem.AdornmentTextBackground", "StoreBanner001.png");
        mAdornmentTextBackground.SetParent(this);

        mAdornmentText              = new FLabel(Name + ".PageStoreItem.AdornmentText", "DefaultStyleStroke", string.Empty, 48.0f, true, true, false);
        mAdornmentText.Color        = FColorNames.Get("UITitle");
        mAdornmentText.SetParent(mAdornmentTextBackground);
        mAdornmentText.TextParams.Spline = CurveTextAdornmentBanner;

        // HandleBuyButton is registered here once. RefreshItem's enabled branch removes it and
        // adds it again, so the registration stays single across refreshes.
        mBuyButton                  = new FUIButton(Name + ".PageStoreItem.BuyButton");
        mBuyButton.SetBackground    ("SpindleButtonBlue.png");
        mBuyButton.SetForegroundColor(FColorNames.Get("UIBody"));
        mBuyButton.SetText          (string.Empty, "DefaultStyleStroke", 36.0f, 14.0f);
        mBuyButton.AddHandleRelease (HandleBuyButton);
        mBuyButton.SetParent        (this);

        // The hint button is not parented here. TurnOnHintButton attaches it only when the item
        // should offer a hint.
        mHintButton                 = new FUIButton("Hint");
        mHintButton.SetBackground   ("SpindleButtonHint.png");
        mHintButton.AddHandleRelease(HandleHintButton);
        
        // The sale label text is localised once, here, and is not changed by any later refresh.
        mOnSaleLabel                = new FLabel(Name + ".PageStoreItem.OnSaleLabel", "DefaultStyleStrokeDrop", FLoc.GetString("Store.OnSale", false), 72.0f, true, true, false);
        mOnSaleLabel.Color          = Color.green;
        mOnSaleLabel.SetRotation    (10.0f);
        mOnSaleLabel.Justify        (FNode.Sides.Bottom, FNode.Sides.Left);
        mOnSaleLabel.ClipAndWrap    (true);

        if (((protoPack != null) && protoPack.OnSale))
        {
            mOnSaleLabel.SetParent  ( this );
        }

        // Neither the lock image nor the check mark is parented yet. RefreshItem adds them only
        // when the pack state calls for them.
        mLockedImage                = new FSprite(Name + ".LockedImage", "Lock2.png");
        mCheckMark                  = new FSprite("CheckMark.png");

        // The Gem Pass day label stays unparented until SetUpGemPassState attaches it for a player
        // who owns a pass.
        mGemPassActiveDayText       = new FLabel(Name + ".PageStoreItem.GemPass", "DefaultStyleStroke", string.Empty, 36.0f);

        // RefreshItem runs before Layout, so mSimProtoCard and the banner parents are settled when
        // Layout docks the nodes and decides whether to draw the card slots. RefreshItem changes
        // nothing when there is no player data yet.
        RefreshItem                 ();
        Layout                      ();
        MarkDirtyRecursive          ();
    }
    #endregion

    #region Properties
    /// <summary>
    /// The pack or chest name this tile represents. Every manager lookup uses it, and FocusItem
    /// comparisons match against it.
    /// </summary>
    public string              ID { get; protected set; }
    public StoreItemType       ItemType { get; protected set; }
    /// <summary>
    /// Exposes the buy button itself, so callers reach the same node whose handlers RefreshItem and
    /// SetUpGemPassState keep swapping.
    /// </summary>
    public FUIButton           BuyButton
    { 
        get { return mBuyButton; }
    }
    #endregion

    #region Layout
    /// <summary>
    /// Recomputes size and center from the constraints and then runs Layout again, so the children
    /// follow the new size. It does nothing when there are no constraints or when CalculateExtents
    /// returns false.
    /// </summary>
    public override void SelfResizeExtents()
    {
        if (HasConstraints() && CalculateExtents())
        {
            Rect resizedExtents = GetExtentsForSelfResizeOverload();

            this.ItemSize           = resizedExtents.size;
            this.Position = resizedExtents.center;

            this.Layout();
        }
    }

    //****************************************************
    // Layout the store item. Called when the actions change and 
    // when the layout changes.
    //****************************************************
    public override void Layout()
    {
        // The sizes scale against a 440 x 700 reference tile. For example, a 700-high tile gives a
        // 128-high name bar, and a 350-high tile gives 64.
        Vector2 thisislarge = ItemSize;
        // The name area spans 80 percent of the tile width, so a 440-wide tile gives 352.
        float nameButtonWidth = thisislarge.x * 0.8f;

        Vector2 nameSize    = new Vector2(nameButtonWidth, 128.0f * ItemSize.y / 700.0f);
        Vector2 adornmentSize    = new Vector2(cSizeAdornmentBanner.x, cSizeAdornmentBanner.y);
        // Button width scales from 300 at a 440-wide tile, while its height stays at 96. For
        // example, a 660-wide tile gives a 450 by 96 button.
        Vector2 buttonSize  = new Vector2(300.0f * ItemSize.x / 440.0f, 96.0f);
        // The art is a square 70 percent of the tile width, so a 440-wide tile gives 308 by 308.
        // Tall tiles do not enlarge it.
        Vector2 iconSize    = new Vector2(ItemSize.x * 0.7f, ItemSize.x * 0.7f);

        mItemArt.DockInside( this, InnerDock.Middle, iconSize, 0.0f, 0.0f );

        if ( mItemNameBackground != null )
        {
            // The name bar's -48 offset is fixed, while the label's offset on the next docking
            // line scales with height, so on tiles other than 700 high the two drift apart
            // slightly.
            mItemNameBackground.DockInside( this, InnerDock.Top, nameSize, 0.0f, -48.0F );
        }

        mItemNameLabel.DockInside(this, InnerDock.Top, nameSize, 0.0f, -32.0F * ItemSize.y / 700.0f);
        // The buy button's bottom offset scales with height: 52 at 700 high and 26 at 350.
        float y = 52.0f * ItemSize.y / 700.0f;
        mBuyButton.DockInside(this, InnerDock.Bottom, buttonSize, 0.0f, y);

        // The hint button is docked to the name label, not the tile, so it follows the label's
        // position at a fixed 48 by 48 size.
        mHintButton.DockInside( mItemNameLabel, InnerDock.BottomRight, 48.0f, 48.0F, 0.0f, 4.0F );

        // The lock and the check mark share the buy button's right side at 64 by 64. The check
        // mark sits 8 units further on the vertical axis.
        mLockedImage.DockInside(mBuyButton, InnerDock.MiddleRight, 64.0f, 64.0f, -16.0f, 0.0f);
        mCheckMark.DockInside(mBuyButton, InnerDock.MiddleRight, 64.0f, 64.0f, -16.0f, 8.0f);
        // Both banners use the same dock and the same -144 offset at the fixed banner size, so
        // they sit in the same place whatever the tile size.
        mDisabledLabelBackground.DockInside(this, InnerDock.Middle, adornmentSize, 0.0f, -144.0f);

        mAdornmentTextBackground.DockInside(this, InnerDock.Middle, adornmentSize, 0.0f, -144.0f);

        mOnSaleLabel.DockInside(this, FNode.Middle, adornmentSize, 0.0f, 0.0f); 

        // Card slots are laid out only for single-card packs. Otherwise LayoutCardSlots is
        // skipped, and mCardMaxedOut keeps its last value.
        if (mSimProtoCard != null)
        {
            LayoutCardSlots();
        }
    }

    /// <summary>
    /// Shows one slot per allowed copy of the single card this pack gives, lit for each copy owned.
    /// It draws at most 4 slots, even when DeckLimit is higher. It also records mCardMaxedOut,
    /// which CanPurchase reads later.
    /// </summary>
    protected void LayoutCardSlots()
    {
        // Without player data the owned count cannot be read, so the slot column and mCardMaxedOut
        // are left as they were.
        if (FApp.PlayerMeta == null)
        {
            return;
        }

        if (mCardSlotStack == null)
        {
            mCardSlotStack = new FNodeStack(Name + ".CardSlotStack", FNodeStack.Modes.Vertical, 4.0f);
            mCardSlotStack.SetParent(this);
        }

        Vector2 cardSlotSize = new Vector2(24.0f, 24.0f);
        // The column sits just outside the art's right edge, 28 wide and 24 * 4 + 16 = 112 tall,
        // enough for four 24-pixel slots.
        mCardSlotStack.DockOutside(mItemArt, OuterDock.MiddleRight, cardSlotSize.x + 4.0f, cardSlotSize.y * 4.0f + 16.0f, 0.0f, 0.0f);

        //***************************************
        // Figure out how many card slots are filled
        //***************************************
        mCardSlotStack.ClearStack(false);
        // Both counts come from live data on each layout, so slots follow purchases only after
        // RefreshItem or a resize triggers Layout again.
        int numOwned = FApp.PlayerMeta.CardsOwned(mSimProtoCard.Name);
        int numMax = mSimProtoCard.DeckLimit;

        // The maxed flag compares against the full DeckLimit, even beyond the 4 slots that are
        // drawn.
        mCardMaxedOut = numOwned >= numMax;

        // Example: with DeckLimit 3 and 1 owned, slot 0 gets ButtonOn, slots 1 and 2 get
        // ButtonOff, and slot 3 is skipped and never stacked.
        for (int i = 0; i < mCardSlots.Length; i++)
        {
            if (i >= numMax)
            {
                continue;
            }

            if (mCardSlots[i] == null)
            {
                mCardSlots[i] = new FSprite(Name + ".CardSlot_" + i, "BlackSquare.png");
            }

            if (i < numOwned)
            {
                mCardSlots[i].SetSprite("ButtonOn.png");
            }
            else
            {
                mCardSlots[i].SetSprite("ButtonOff.png");
            }

            mCardSlotStack.StackChild(mCardSlots[i], cardSlotSize);
        }
    }
    #endregion

    #region Hint
    /// <summary>
    /// Detaches the hint button and unhooks the tile-wide collider, so a tap on the tile body no
    /// longer opens the hint dialog.
    /// </summary>
    protected void TurnOffHintButton()
    {
        mHintButtonOn = false;

        if (mHintButton.HasParent)
        {
            mHintButton.Unparent();
        }

        mCollider.RemoveSignalRelease(ColliderHint);
    }
    
    /// <summary>
    /// Collider release handler for taps anywhere on the tile. Unlike HandleHintButton, it plays no
    /// button sound before opening the hint.
    /// </summary>
    protected void ColliderHint(FUICollider c, FTouch t)
    {
        DoHint();
    }

    /// <summary>
    /// The collider handler is removed before it is added again, so repeated refreshes keep a
    /// single registration.
    /// </summary>
    protected void TurnOnHintButton()
    {
        mHintButtonOn = true;

        if (!mHintButton.HasParent)
        {
            mHintButton.SetParent(this);
        }

        // The hint handlers are cleared and set again because SetUpGemPassState may have swapped
        // in the Gem Pass handler.
        mHintButton.ClearHandleRelease();
        mHintButton.AddHandleRelease(HandleHintButton);

        mCollider.RemoveSignalRelease(ColliderHint);
        mCollider.AddSignalRelease(ColliderHint);
    }
    #endregion
    
    #region Callbacks
    /// <summary>
    /// Installed on the buy button by RefreshItem for owned campaign packs. It switches the blade
    /// to the solo campaign view and selects the campaign named by the pack's PlayGroupName. A
    /// missing pack or an empty group name makes the press do nothing, with no sound.
    /// </summary>
    protected void HandleCampaignPlayButton(FUIButton button, FTouch touch)
    {
        FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(ID);

        if (protoPack == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(protoPack.PlayGroupName))
        {
            return;
        }

        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PageBlade.SetSubMode(FPageBlade.Modes.Solo, "Campaign");
        FApp.HUD.PageSolo.SelectCampaign(protoPack.PlayGroupName);
    }

    /// <summary>
    /// The challenge counterpart of HandleCampaignPlayButton. It is installed for owned challenge
    /// packs and selects the challenge named by PlayGroupName, under the same null and empty
    /// checks.
    /// </summary>
    protected void HandleChallengePlayButton(FUIButton button, FTouch touch)
    {
        FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(ID);

        if (protoPack == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(protoPack.PlayGroupName))
        {
            return;
        }

        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PageBlade.SetSubMode(FPageBlade.Modes.Solo, "Challenge");
        FApp.HUD.PageSolo.SelectChallenge(protoPack.PlayGroupName);
    }

    /// <summary>
    /// Takes the place of HandleHintButton once SetUpGemPassState runs. It pushes the Gem Pass page
    /// instead of opening the pack info dialog.
    /// </summary>
    protected void HandleGemPassStateButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageGemPass, true, false);
    }
    #endregion

    /// <summary>
    /// Runs the buy logic without a real touch. A default FTouch is passed, and none of the buy
    /// branches read the touch.
    /// </summary>
    public void SimulateClickBuyButton()
    {
        HandleBuyButton(mBuyButton, default(FTouch));
    }

    #region UI Handling
    /// <summary>
    /// Builds a touch at the buy button's position plus half its size and calls the hint handler
    /// with the buy button as sender. HandleHintButton ignores both arguments, so this acts the
    /// same as a real hint tap.
    /// </summary>
    public void SimulateClickHintButton()
    {
        if (mHintButton == null)
            return;

        FTouch touch = new FTouch();
        touch.Position = mBuyButton.Position + (mBuyButton.Extents.size * 0.5f);

        HandleHintButton(mBuyButton, touch);
    }

    /// <summary>
    /// Runs the buy or claim action for this tile's item type. It is ignored while another store
    /// item is in use. Only the reward-chest branch sets ItemInUse from its return value. The
    /// punch-card and video branches do not set it.
    /// </summary>
    protected void HandleBuyButton(FUIButton button, FTouch touch)
    {
        // The store page is read from the HUD on each press, because its ItemInUse and FocusItem
        // are shared by every tile.
        FPageStore pageStore = FApp.HUD.PageStore;

        //***************************************
        // If we're already using the store, then we don't want to busy yet again
        //***************************************
        if (pageStore.ItemInUse)
        {
            return;
        }
        
        if (ItemType == StoreItemType.cPack)
        {
            // Pack purchases handle ItemInUse on their own, through DoPurchase, DoCancelPurchase
            // and the dialog close actions.
            HandleBuyButtonPack(button, touch);
        }
        else if (ItemType == StoreItemType.cRewardChest)
        {
            // mCanClaimSnackBox is set during RefreshItem, so this check uses the state from the
            // last refresh.
            if (mCanClaimSnackBox)
            {
                pageStore.ItemInUse = HandleBuyButtonRewardChest(button, touch);
            }
            else
            {
                FApp.SoundManager.PlaySoundSet("UIFail");
                // On cooldown the dialog body shows the time left from the player's cooldown entry
                // under the chest's name, the same value RefreshItem puts on the button.
                FRewardChest rewardChest = FMeta.RewardChestManager.GetRewardChest(ID);
                FApp.HUD.OpenOkDialog(FLoc.GetString("SnackBox.Cooldown.Title", false), FLoc.Format("SnackBox.Cooldown.Body", FApp.PlayerMeta.GetCooldown(rewardChest.Name).GetTimeLeft()));
            }
        }
        else if (ItemType == StoreItemType.cPunchCardChest)
        {
            HandleBuyButtonPunchCardChest(button, touch);
        }
        else if (ItemType == StoreItemType.cWatchToEarn)
        {
            FApp.SoundManager.PlaySoundSet("UIButton");

            // A video is started only when it is ready to launch. Otherwise the press just plays
            // the button sound.
            if (FPageIronSourceVideoBackground.GetIronSourceVideoStatus("GoldVideo") == IronSourceVideoStatus.ReadyToLaunch)
            {
                FPageIronSourceVideoBackground.LaunchIronSourceVideo("GoldVideo");
            }
        }
    }

    /// <summary>
    /// Opens the info or marketing dialog for a pack ID. Tiles whose ID has no proto pack get
    /// nothing. The dialog choice follows HandleBuyButtonPack's order without the low-friction
    /// case, and the title is the plain localised store name, not the purchase-title format.
    /// </summary>
    protected void DoHint()
    {
        FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(ID);

        if (protoPack != null)
        {
            string name = FLoc.GetString(protoPack.StoreName, false);
            // With both costs set, the gem price wins. For example, a pack costing 10 gems and 500
            // gold shows the 10-gem text.
            string price = ((protoPack.GemsCost > 0) ? FLoc.Format("Store.PurchaseItem.Gems", protoPack.GemsCost) : FLoc.Format("Store.PurchaseItem.Gold", protoPack.GoldCost));

            int saleQuantity = 0;
            int salePrice = 0;
            ResourceType resourceType;
            // A sale replaces the price text with the sale price in the sale's own currency, so
            // the text can switch from gold to gems.
            bool onSale = FMetaProtoPackManager.GetItemSaleInfo(FApp.MetaManager, protoPack.Name, out saleQuantity, out salePrice, out resourceType);

            if (onSale)
            {
                price = (resourceType == ResourceType.Gems) ? FLoc.Format("Store.PurchaseItem.Gems", salePrice) : FLoc.Format("Store.PurchaseItem.Gold", salePrice);
            }

            if (protoPack.IsCampaign)
            {
                ShowCampaignMarketingDialog(protoPack, name, price, DoPurchase1, DoCancelPurchase);
            }
            else if (protoPack.Name.Contains("StarterPack"))
            {
                ShowStarterPackDialog(protoPack, name, price, DoPurchase1, DoCancelPurchase);
            }
            else if (protoPack.AllowMultiPurchase)
            {
                ShowMultiPurchaseInfoDialog(protoPack, name, FLoc.GetString(protoPack.StoreDescription, false), DoCancelPurchase);
            }
            else
            {
                ShowInfoDialog(protoPack, name, FLoc.GetString(protoPack.StoreDescription, false), price, DoPurchase1, DoCancelPurchase);
            }
        }
    }

    /// <summary>
    /// Hint button release handler. It plays the button sound and then opens the same dialog as a
    /// tap on the tile body.
    /// </summary>
    protected void HandleHintButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        DoHint();
    }

    #region Punch Card Chests
    /// <summary>
    /// Opens the punch-card page for this chest and returns true. It returns false without any
    /// sound or dialog when the chest is unknown, and with the wrong-item dialog while a different
    /// item is in focus.
    /// </summary>
    protected bool HandleBuyButtonPunchCardChest(FUIButton button, FTouch touch)
    {
        FPunchCardChest pc = FMeta.RewardChestManager.GetPunchCardChest(ID);

        if (pc == null)
        {
            return false;
        }

        // An empty FocusItem lets any item through. A non-empty one allows only the item whose ID
        // matches it.
        if (!string.IsNullOrEmpty(FApp.HUD.PageStore.FocusItem) && (ID != FApp.HUD.PageStore.FocusItem))
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            string title = FLoc.GetString("Store.WrongItem.Title", false);
            string body = FLoc.GetString("Store.WrongItem.Description", false);
            FApp.HUD.OpenOkDialog(title, body);
            return false;
        }

        FApp.SoundManager.PlaySoundSet("UIButton");

        FApp.HUD.PagePunchCardChest.SetPunchCardChest(ID);
        FApp.HUD.PushPage(FApp.HUD.PagePunchCardChest, true, false);

        return true;
    }
    #endregion

    #region Reward Chests
    /// <summary>
    /// Sends the claim command and returns true at once, before the server answers, so
    /// HandleBuyButton marks the store busy. It returns false with no command when the chest is
    /// unknown or another item is in focus.
    /// </summary>
    protected bool HandleBuyButtonRewardChest(FUIButton button, FTouch touch)
    {
        FRewardChest chest = FMeta.RewardChestManager.GetRewardChest(ID);

        if (chest == null)
        {
            return false;
        }

        if (!string.IsNullOrEmpty(FApp.HUD.PageStore.FocusItem) && (ID != FApp.HUD.PageStore.FocusItem))
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            string title = FLoc.GetString("Store.WrongItem.Title", false);
            string body = FLoc.GetString("Store.WrongItem.Description", false);
            FApp.HUD.OpenOkDialog(title, body);
            return false;
        }

        FApp.SoundManager.PlaySoundSet("UIButton");

        // The claim result arrives later through the callback. On success, ItemInUse stays set
        // until the rewards page is continued. Only the two listed invalid reasons free it right
        // away.
        FApp.MetaManager.CallClaimRewardChest(ID, delegate(FMetaCommand returnedCommand, FMetaCommandResult result)
        {
            // On success the multiplayer page refreshes its open-pack button and opens the claimed
            // pack right away.
            if (result.WasSuccessful())
            {
                FApp.HUD.PageMultiplayer.RefreshOpenPackButton();
                FApp.HUD.PageMultiplayer.HandleOpenPack();

                // The handler is added with +=, so it joins whatever ContinuePressAction already
                // holds instead of replacing it.
                FApp.HUD.PageRewards.ContinuePressAction += delegate ()
                {
                    FApp.HUD.PageStore.ItemInUse = false;

                    // A local-notification request is raised only when the player has unlocked
                    // that feature. Without player data the request is skipped.
                    if ((FApp.PlayerMeta != null) && FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.LocalNotifications))
                    {
                        FApp.HUD.PageBlade.RequestLocalNotifs = true;
                    }
                };
            }
            else if (result.Validity == FMetaCommandValidity.InvalidRewardChest)
            {
                string title = FLoc.GetString("Store.InvalidRewardChest.Title", false);
                string body = FLoc.Format("Store.InvalidRewardChest.Description", FLoc.GetString(chest.StoreName, false));
                FApp.HUD.OpenOkDialog(title, body);
                FApp.HUD.PageStore.ItemInUse = false;
            }
            else if (result.Validity == FMetaCommandValidity.InvalidRewardChestClaimTime)
            {
                string title = FLoc.GetString("Store.InvalidClaimTime.Title", false);
                string body = FLoc.Format("Store.InvalidClaimTime.Description", FLoc.GetString(chest.StoreName, false));
                FApp.HUD.OpenOkDialog(title, body);
                FApp.HUD.PageStore.ItemInUse = false;
            }
        });

        //***************************************
        // Then we don't need to behave like we're in a store page
        //***************************************
        return true;
    }
    #endregion

    #region Packs
    /// <summary>
    /// Checks run in a fixed order and the first failure is returned, so the order decides which
    /// dialog DoPurchase shows. For example, a player who is below the unlock level and also short
    /// of gold gets No_PlayerLevelTooLow. The card-maxed check is the only one that opens a dialog
    /// itself. Because of that, every call, including the per-frame calls from the dialog
    /// stage-update actions, can open that dialog again.
    /// </summary>
    protected eCanPurchase CanPurchase(int quantity = 1)
    {
        // A null pack or missing player data both give No_General, so DoPurchase shows no dialog
        // for them.
        FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(ID);

        if (protoPack == null)
            return eCanPurchase.No_General;
        
        FPlayerMeta playerMeta = FApp.PlayerMeta;
        
        if (playerMeta == null)
            return eCanPurchase.No_General;

        // The feature gates come before the level check. A player with a locked store therefore
        // gets No_StoreLocked whatever else would fail.
        if (!FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.Store))
        {
            return eCanPurchase.No_StoreLocked;
        }

        // Packs in the Pets category also need crafting to be available. Other categories skip
        // this gate.
        if (protoPack.StoreCategory == "Pets" && !FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.Crafting))
        {
            return eCanPurchase.No_CraftingLocked;
        }

        if (playerMeta.PlayerLevel < protoPack.UnlockedAtLevel)
            return eCanPurchase.No_PlayerLevelTooLow;

        // mCardMaxedOut is set only by LayoutCardSlots, so it reflects the last layout pass, not a
        // fresh count.
        if (mCardMaxedOut)
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("Store.RotationCardFull.Title", false), FLoc.Format("Store.RotationCardFull.Description", FLocUtil.VisibleName(mSimProtoCard)));
            return eCanPurchase.No_CardMaxedOut;
        }

        // A pack with no gold, gem or real-money cost counts as already owned, not as free.
        if (protoPack.GoldCost <= 0 && protoPack.GemsCost <= 0 && protoPack.Cost <= Mathf.Epsilon)
        {
            return eCanPurchase.No_AlreadyOwnPriceError;
        }

        // The experiment is looked up by a name derived from the pack name. A player with no such
        // experiment skips the availability check.
        FExperimentVariant storeItemExperiement = playerMeta.GetExperimentVariant(FMetaProtoPack.GetExperimentNameForStoreItemAvailable(protoPack.Name));

        if (storeItemExperiement != null)
        {
            bool available = true;
            // If the experiment variant cannot be read, the item stays available. Only an explicit
            // false hides it.
            if (!storeItemExperiement.GetVariantValue(out available, available))
            {
                available = true;
            }

            if (!available)
            {
                return eCanPurchase.No_ItemNotAvailable;
            }
        }

        // The same requirement data serves CheckRequirements here and the HaveAllData check
        // further down.
        FMetaRequirementData data = new FMetaRequirementData()
        {
            PlayerMeta = FApp.MetaManager.GetPlayerMeta(),
            PlayerStats = FApp.MetaManager.GetStatsManager().PlayerStatsReadable
        };

        // A disabled flag and failed requirements give the same result, No_ItemDisabled, and the
        // same dialog.
        if (protoPack.Disabled || !protoPack.CheckRequirements(data))
        {
            return eCanPurchase.No_ItemDisabled;
        }

        //***************************************
        // This is to force people to have to resolve the ftue before they do anything else
        //***************************************
        if (!string.IsNullOrEmpty(FApp.HUD.PageStore.FocusItem) && (ID != FApp.HUD.PageStore.FocusItem))
        {
            return eCanPurchase.No_WrongItem;
        }

        // The IAP price state is read here, but it only counts after the connection, concern-level
        // and data checks below have passed.
        bool priceIsLoaded = false;

        if (protoPack.IsIAP)
        {
            FMetaProtoPack iapPack = FIAPManager.GetPackByPackName(protoPack.Name);

            if (iapPack != null)
            {
                priceIsLoaded = iapPack.ExternalCostLoaded;
            }
        }

        // The connection and concern-level results are the only two that the dialogs' stage-update
        // actions turn into a greyed button.
        if (FApp.MetaConnection.ConnectionState != MetaConnectionState.Connected)
        {
            return eCanPurchase.No_NotConnected;
        }

        //***************************************
        // The should block check removes the ability to purchase
        //***************************************
        if (FApp.MetaManager.GetConcernLevel() == MetaConcernLevel.Block)
        {
            return eCanPurchase.No_ConcernLevelBlock;
        }

        if (!data.HaveAllData)
        {
            return eCanPurchase.No_DoNotHaveAllData;
        }

        // IAP packs stop here while any IAP is already in progress, and before that, they stop on
        // an unloaded price.
        if (protoPack.IsIAP && FIAPManager.IAPInProgress)
        {
            return eCanPurchase.No_IAPInProgress;
        }

        if (protoPack.IsIAP && !priceIsLoaded)
        {
            return eCanPurchase.No_IAPCostNotLoaded;
        }

        // The sale replaces only the currency named by resourceType. For example, a pack costing
        // 100 gold and 20 gems with a 15-gem sale still needs 100 gold but only 15 gems.
        int packGoldCost = protoPack.GoldCost;
        int packGemCost = protoPack.GemsCost;

        int saleQuantity = 0;
        int salePrice = 0;
        ResourceType resourceType = 0;
        bool onSale = FMetaProtoPackManager.GetItemSaleInfo(FApp.MetaManager, protoPack.Name, out saleQuantity, out salePrice, out resourceType);
        
        if (onSale)
        {
            if (resourceType == ResourceType.Gems)
            {
                packGemCost = salePrice;
            }
            if (resourceType == ResourceType.Gold)
            {
                packGoldCost = salePrice;
            }
        }

        // quantity scales the effective price, including a sale price. For example, a sale price
        // of 40 gems bought 8 times needs 320 gems. A quantity of zero or less leaves the
        // single-item price.
        if (quantity > 0)
        {
            packGemCost = packGemCost * quantity;
            packGoldCost = packGoldCost * quantity;
        }
        

        // This is checked after the price is computed, but before the balance checks, so a pack
        // with no cost set never reports not enough gold or gems.
        if (!protoPack.HasCostSpecified && !protoPack.IsIAP)
            return eCanPurchase.No_CostNotSpecified;

        int playerGold = playerMeta.Gold;
        int playerGems = playerMeta.Gems;

        // Gold is checked before gems, so a pack that costs both reports missing gold first.
        if ((packGoldCost > 0) && (playerGold < packGoldCost))
            return eCanPurchase.No_NotEnoughGold;

        if ((packGemCost > 0) && (playerGems < packGemCost))
            return eCanPurchase.No_NotEnoughGems;

        // A single-purchase campaign also counts as owned when the feature named by PlayGroupName
        // is already unlocked, even with no recorded purchase.
        if (protoPack.IsCampaign && protoPack.SinglePurchase)
        {
            // Any recorded purchase of the pack counts as owned for single-purchase campaigns.
            if (playerMeta.GetNumberPackPurchases(protoPack.Name) > 0)
            {
                return eCanPurchase.No_AlreadyPurchasedCampaign;
            }
            else
            {
                // If PlayGroupName is empty or does not parse as a PlayerFeatures name, only the
                // purchase count decides.
                PlayerFeatures campaignFeature = PlayerFeatures.None;

                if (!string.IsNullOrEmpty(protoPack.PlayGroupName) &&
                    FEnum.TryParse(protoPack.PlayGroupName, ref campaignFeature) &&
                    playerMeta.IsPlayerFeatureUnlocked(campaignFeature))
                {
                    return eCanPurchase.No_AlreadyPurchasedCampaign;
                }
            }
        }

        // Reaching here means every gate passed for the given quantity, and it is the only path to
        // Yes.
        return eCanPurchase.Yes;
    }

    /// <summary>
    /// Starts a pack purchase from the buy button. A non-IAP pack is bought at once or gets one
    /// dialog, chosen in this order: low-friction yes/no, campaign marketing, starter pack,
    /// multi-purchase, and then the plain info dialog.
    /// </summary>
    protected void HandleBuyButtonPack(FUIButton button, FTouch touch)
    {
        FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(ID);
        
        if (protoPack == null)
            return;

        // IAP packs skip CanPurchase and every dialog here and go straight to the platform
        // purchase flow.
        if (protoPack.IsIAP)
        {
            FApp.SoundManager.PlaySoundSet("UI.Store.PurchaseGems");
            FCoreUtil.Log("Calling FIAPManager.BuyPack.");

            // The platform purchase is started with the pack's StoreID, not with the tile ID.
            FIAPManager.BuyPack(protoPack.StoreID);
        }
        else
        {
            FApp.SoundManager.PlaySoundSet("UI.Store.PackSelection");
            // The price text follows the same rule as DoHint: gems when the pack costs gems, else
            // gold, and the sale price replaces either.
            string price = ((protoPack.GemsCost > 0) ? FLoc.Format("Store.PurchaseItem.Gems", protoPack.GemsCost) : FLoc.Format("Store.PurchaseItem.Gold", protoPack.GoldCost));
            string title = FLoc.Format("Store.PurchaseItem.Title", FLoc.GetString(protoPack.StoreName, false));


            int saleQuantity = 0;
            int salePrice = 0;
            ResourceType resourceType;
            bool onSale = FMetaProtoPackManager.GetItemSaleInfo(FApp.MetaManager, protoPack.Name, out saleQuantity, out salePrice, out resourceType);

            if (onSale)
            {
                price = (resourceType == ResourceType.Gems) ? FLoc.Format("Store.PurchaseItem.Gems", salePrice) : FLoc.Format("Store.PurchaseItem.Gold", salePrice);
            }

            // The confirmation rule uses base prices, while the dialog text shows the sale price
            // when there is one.
            if (!PurchaseNeedsConfirmation(protoPack, protoPack.GoldCost, protoPack.GemsCost))
            {
                DoPurchase1();
            }
            else if (protoPack.LessFriction)
            {
                string details = FLoc.Format("Store.PurchaseItem.Details", FLoc.GetString(protoPack.StoreName, false), price);

                // DoPurchase1 is passed for the yes action and DoCancelPurchase for the no action,
                // each twice. The Android back button is mapped to the first button.
                FApp.HUD.OpenYesNoDialog(title, details,
                    FLoc.GetString("YesButton", false), DoPurchase1,
                    FLoc.GetString("NoButton", false), DoCancelPurchase,
                    DoPurchase1, DoCancelPurchase,
                    FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1
                );
            }
            else if (protoPack.IsCampaign)
            {
                // Special marketing dialog for campaigns
                ShowCampaignMarketingDialog(protoPack, title, price, DoPurchase1, DoCancelPurchase);
            }
            else if (protoPack.Name.Contains("StarterPack"))
            {
                // Special marketing dialog for starter packs
                ShowStarterPackDialog(protoPack, title, price, DoPurchase1, DoCancelPurchase);
            }
            else if (protoPack.AllowMultiPurchase)
            {
                // Special dialog for multi-purchases
                ShowMultiPurchaseInfoDialog(protoPack, title, FLoc.GetString(protoPack.StoreDescription, false), DoCancelPurchase);
            }
            else
            {
                ShowInfoDialog(protoPack, title, FLoc.GetString(protoPack.StoreDescription, false), price, DoPurchase1, DoCancelPurchase);
            }
        }
    }

    /// <summary>
    /// Shows a dialog with four buy buttons for 1, 8, 15 and 35 copies, each wired to DoPurchase
    /// with that quantity. The labels show the quantity and total, so a 40-gem pack shows 8 for 320
    /// and 35 for 1400. A sale price replaces the totals the same way, in the sale's currency.
    /// </summary>
    protected void ShowMultiPurchaseInfoDialog(FMetaProtoPack protoPack, string title, string bodyText, System.Action closeAction = null)
    {
        string purchaseT1 = ((protoPack.GemsCost > 0) ? FLoc.Format("Store.PurchaseItem.Multiple.Gems", 1, protoPack.GemsCost) : FLoc.Format("Store.PurchaseItem.Multiple.Gold", 1, protoPack.GoldCost));
        string purchaseT8 = ((protoPack.GemsCost > 0) ? FLoc.Format("Store.PurchaseItem.Multiple.Gems", 8, protoPack.GemsCost * 8) : FLoc.Format("Store.PurchaseItem.Multiple.Gold", 8, protoPack.GoldCost * 8));
        string purchaseT15 = ((protoPack.GemsCost > 0) ? FLoc.Format("Store.PurchaseItem.Multiple.Gems", 15, protoPack.GemsCost * 15) : FLoc.Format("Store.PurchaseItem.Multiple.Gold", 15, protoPack.GoldCost * 15));
        string purchaseT35 = ((protoPack.GemsCost > 0) ? FLoc.Format("Store.PurchaseItem.Multiple.Gems", 35, protoPack.GemsCost * 35) : FLoc.Format("Store.PurchaseItem.Multiple.Gold", 35, protoPack.GoldCost * 35));

        int saleQuantity = 0;
        int salePrice = 0;
        ResourceType resourceType;
        bool onSale = FMetaProtoPackManager.GetItemSaleInfo(FApp.MetaManager, protoPack.Name, out saleQuantity, out salePrice, out resourceType);

        // The sale totals use salePrice times each count. For example, a 25-gold sale shows 15 for
        // 375.
        if (onSale)
        {
            purchaseT1 = (resourceType == ResourceType.Gems) ? FLoc.Format("Store.PurchaseItem.Multiple.Gems", 1, salePrice) : FLoc.Format("Store.PurchaseItem.Multiple.Gold", 1, salePrice);
            purchaseT8 = (resourceType == ResourceType.Gems) ? FLoc.Format("Store.PurchaseItem.Multiple.Gems", 8, salePrice * 8) : FLoc.Format("Store.PurchaseItem.Multiple.Gold", 8, salePrice * 8);
            purchaseT15 = (resourceType == ResourceType.Gems) ? FLoc.Format("Store.PurchaseItem.Multiple.Gems", 15, salePrice * 15) : FLoc.Format("Store.PurchaseItem.Multiple.Gold", 15, salePrice * 15);
            purchaseT35 = (resourceType == ResourceType.Gems) ? FLoc.Format("Store.PurchaseItem.Multiple.Gems", 35, salePrice * 35) : FLoc.Format("Store.PurchaseItem.Multiple.Gold", 35, salePrice * 35);
        }

        Vector2 imageSize = new Vector2(370, 370);
        Vector2 imageOffset = new Vector2(-350, 0);
        // This icon comes only from StoreImage. ShowInfoDialog can also fall back to InfoImage.
        FSprite icon = new FSprite(protoPack.StoreImage);

        string buttonBackground = "SpindleButtonBlue.png";
        
        // When the description is empty, the pack's store title is used as the body text.
        if (string.IsNullOrEmpty(bodyText))
        {
            bodyText = FLoc.GetString(protoPack.StoreTitle, false);
        }

        var dialog = new FPageOkDialog("StoreItemInfoDialog");
        dialog.SetupBackground(new Vector2(1100.0f, 832.0f), "DialogBackground004.png", string.Empty, 32);

        // The close button and the screen collider both run closeAction, which the callers pass as
        // DoCancelPurchase to free the store.
        dialog.TurnOnCloseButton(true, closeAction);
        dialog.SetupScreenCollider(true, closeAction);

        dialog.SetupVisual(icon, imageSize, imageOffset);
        dialog.SetupText(title, bodyText, 48, FColorNames.Get("UIBody"), true, new Vector2(700, 500.0f), new Vector2(-32.0f, 0.0f), FNode.MiddleRight);

        dialog.SetupQuadButton(purchaseT1, DoPurchase1, purchaseT8, DoPurchase8, purchaseT15, DoPurchase15, purchaseT35, DoPurchase35,
                        FColorNames.Get("UIBody"), buttonBackground, new Vector2(300, 96), DoPurchase1, closeAction);

        // This runs every stage update. It calls CanPurchase each time and greys the buttons only
        // for the connection and concern-level reasons.
        dialog.SetOnStageUpdateAction(() =>
        {
            FUIButton button = null;

            // Visits Button0 through Button3 in turn. A null button is skipped.
            for (int i = 0; i < 4; i++)
            {
                switch (i)
                {
                    case 0:
                        button = dialog.Button0;
                        break;
                    case 1:
                        button = dialog.Button1;
                        break;
                    case 2:
                        button = dialog.Button2;
                        break;
                    case 3:
                        button = dialog.Button3;
                        break;
                }

                if (button != null)
                {
                    // CanPurchase is called once per button on every update with the default
                    // quantity of 1. Only the connection and concern-level results grey a button,
                    // so a lack of gold or gems leaves all four enabled, and the refusal appears
                    // when one is pressed.
                    eCanPurchase canPurchase = CanPurchase();

                    if ((canPurchase == eCanPurchase.No_ConcernLevelBlock) ||
                        (canPurchase == eCanPurchase.No_NotConnected))
                    {
                        button.Color = Color.grey;
                        button.Enable(false, false);
                    }
                    else
                    {
                        button.Color = Color.white;
                        button.Enable(true, false);
                    }
                }
            }
        });

        // The dialog is finished before it is pushed, and it fades in.
        dialog.Finish();
        dialog.TransitionStyle = FUIPage.TransitionStyles.Fade;

        FApp.HUD.PushPage(dialog, true, false);
    }

    /// <summary>
    /// Shows the single-button info dialog. btnPressAction falls back to closeAction when it is not
    /// given. The icon comes from StoreImage, then InfoImage, or is left out. A locked pack has the
    /// unlock level appended to the body, so an unlock level of 10 adds a paragraph formatted with
    /// 10.
    /// </summary>
    protected void ShowInfoDialog(FMetaProtoPack protoPack, string title, string bodyText, string buttonText,
                                    System.Action btnPressAction = null, System.Action closeAction = null)
    {
        if (btnPressAction == null)
        {
            btnPressAction = closeAction;
        }

        Vector2 imageSize = new Vector2(370, 370);
        Vector2 imageOffset = new Vector2(-350, 0);
        FSprite icon = null;

        if (!string.IsNullOrEmpty(protoPack.StoreImage))
        {
            icon = new FSprite(protoPack.StoreImage);
        }
        else if (!string.IsNullOrEmpty(protoPack.InfoImage))
        {
            icon = new FSprite(protoPack.InfoImage);
        }

        if (string.IsNullOrEmpty(bodyText))
        {
            bodyText = FLoc.GetString(protoPack.StoreTitle, false);
        }

        string buttonBackground = "SpindleButtonBlue.png";


        // Purchased single packs, Gem Pass, IAP and locked items get an OK button that only closes
        // the dialog, so no purchase can start from here.
        if ((protoPack.SinglePurchase && mPurchased) ||
            (protoPack.IsGemPass || protoPack.IsIAP || mLocked))
        {
            buttonBackground = "SpindleButtonGreen.png";
            buttonText = FLoc.GetString("OkButton", false);
            btnPressAction = closeAction;
        }

        if (mLocked)
        {
            bodyText = bodyText + "\n\n" + FLoc.Format("Store.PurchaseItem.LevelLimit", protoPack.UnlockedAtLevel);
        }

        var dialog = new FPageOkDialog("StoreItemInfoDialog");
        dialog.SetupBackground(new Vector2(1100.0f, 700), "DialogBackground004.png", string.Empty, 32);

        dialog.TurnOnCloseButton(true, closeAction);
        dialog.SetupScreenCollider(true, closeAction);

        if (icon != null)
        {
            dialog.SetupVisual(icon, imageSize, imageOffset);
        }

        dialog.SetupText(title, bodyText, 48, FColorNames.Get("UIBody"), true, new Vector2(700, 500.0f), new Vector2(-32.0f, 0.0f), FNode.MiddleRight);
        // The button runs btnPressAction for both of its action slots and closeAction for the
        // third, so an OK button only closes.
        dialog.SetupSingleButton(buttonText, FColorNames.Get("UIBody"), buttonBackground, new Vector2(300, 96), btnPressAction, btnPressAction, closeAction);

        // Same per-update rule as the multi-purchase dialog. Only connection loss or a
        // concern-level block greys the button.
        dialog.SetOnStageUpdateAction(() =>
        {
            FUIButton button = dialog.Button0;

            if (button != null)
            {
                eCanPurchase canPurchase = CanPurchase();

                if ((canPurchase == eCanPurchase.No_ConcernLevelBlock) ||
                    (canPurchase == eCanPurchase.No_NotConnected))
                {
                    button.Color = Color.grey;
                    button.Enable(false, false);
                }
                else
                {
                    button.Color = Color.white;
                    button.Enable(true, false);
                }
            }
        });

        dialog.Finish();
        dialog.TransitionStyle = FUIPage.TransitionStyles.Fade;

        FApp.HUD.PushPage(dialog, true, false);
    }

    /// <summary>
    /// Shows the campaign marketing dialog with the map image and a title keyed by the pack-name
    /// prefix. Four known prefixes add two reward rows; any other prefix gets none. For example, a
    /// pack named CouncilRescueCampaignPack gives the prefix CouncilRescue and the title key
    /// Store.CampaignMarketing.Title.CouncilRescue.
    /// </summary>
    protected void ShowCampaignMarketingDialog(FMetaProtoPack protoPack, string title, string buttonText,
                                    System.Action btnPressAction = null, System.Action closeAction = null)
    {
        // This assumes the pack name contains "Campaign". IndexOf returns -1 otherwise, and
        // Substring then throws.
        string packprefix = protoPack.Name.Substring(0, protoPack.Name.IndexOf("Campaign"));


        var dialog = new FPageCampaignMarketingDialog("StoreMarketingDialog");
        dialog.SetupBackground(new Vector2(1280.0f, 768), "DialogBackground004.png", string.Empty, 32);

        dialog.SetupTitleBar(title, closeAction, true);
        dialog.SetupScreenCollider(true, closeAction);
               
        string levelMapName = protoPack.CampaignMapImage;

        dialog.SetupLevelMapSprite(levelMapName);

        dialog.SetupLevelMapTitleLabel(FLoc.GetString("Store.CampaignMarketing.Title." + packprefix, false), "DefaultStyle", 48.0f, FColorNames.Get("UIBody"), true, Vector2.zero);

        if (packprefix == "CouncilRescue")
        {
            // The reward keys append Reward01 and Reward02 to the prefix, as in
            // Store.CampaignMarketing.Title.CouncilRescueReward01 and the matching Details key.
            dialog.AddReward(FLoc.GetString("Store.CampaignMarketing.Title." + packprefix + "Reward01", false), FLoc.GetString("Store.CampaignMarketing.Details." + packprefix + "Reward01", false), "CardPackCouncil.png", 3, 10, -20, false);
            dialog.AddReward(FLoc.GetString("Store.CampaignMarketing.Title." + packprefix + "Reward02", false), FLoc.GetString("Store.CampaignMarketing.Details." + packprefix + "Reward02", false), "CrystalCouncilVanity.png", 1, 0, 0, true);
        }
        else if (packprefix == "Detention")
        {
            dialog.AddReward(FLoc.GetString("Store.CampaignMarketing.Title." + packprefix + "Reward01", false), FLoc.GetString("Store.CampaignMarketing.Details." + packprefix + "Reward01", false), "CardPackVermin.png", 3, 10, -20, false);
            dialog.AddReward(FLoc.GetString("Store.CampaignMarketing.Title." + packprefix + "Reward02", false), FLoc.GetString("Store.CampaignMarketing.Details." + packprefix + "Reward02", false), "CrystalCheeseWedge.png", 1, 0, 0, true);
        }
        else if (packprefix == "MakingOfMarax")
        {
            dialog.AddReward(FLoc.GetString("Store.CampaignMarketing.Title." + packprefix + "Reward01", false), FLoc.GetString("Store.CampaignMarketing.Details." + packprefix + "Reward01", false), "CardPackDE.png", 3, 10, -20, false);
            dialog.AddReward(FLoc.GetString("Store.CampaignMarketing.Title." + packprefix + "Reward02", false), FLoc.GetString("Store.CampaignMarketing.Details." + packprefix + "Reward02", false), "CrystalDarkElfVanity.png", 1, 0, 0, true);
        }
        else if (packprefix == "WispsOfWarden")
        {
            dialog.AddReward(FLoc.GetString("Store.CampaignMarketing.Title." + packprefix + "Reward01", false), FLoc.GetString("Store.CampaignMarketing.Details." + packprefix + "Reward01", false), "CardPackWarden.png", 3, 10, -20, false);
            dialog.AddReward(FLoc.GetString("Store.CampaignMarketing.Title." + packprefix + "Reward02", false), FLoc.GetString("Store.CampaignMarketing.Details." + packprefix + "Reward02", false), "CrystalWardenVanity.png", 1, 0, 0, true);
        }

        string buttonBackground = "SpindleButtonBlue.png";


        if (protoPack.SinglePurchase && mPurchased)
        {
            // Unlike HandleCampaignPlayButton, which uses PlayGroupName, this play action derives
            // the campaign name from the pack name. For example, MakingOfMaraxCampaignPack becomes
            // MakingOfMaraxCampaign.
            System.Action playAction = () =>
            {
                string campaignName = protoPack.Name;
                // The campaign name is the pack name with its last four characters removed, which
                // assumes the name ends in "Pack".
                campaignName = campaignName.Remove(campaignName.Length - ("Pack").Length);

                FApp.SoundManager.PlaySoundSet("UIButton");
                FApp.HUD.PageBlade.SetSubMode(FPageBlade.Modes.Solo, "Campaign");
                FApp.HUD.PageSolo.SelectCampaign(campaignName);
            };

            buttonText = FLoc.GetString("PlayButtonLowercase", false);
            buttonBackground = "SpindleButtonGreen.png";
            btnPressAction = playAction;
        }


        // The locked state is applied after the purchased state, so a locked tile shows OK even
        // when it was already bought.
        if (mLocked)
        {
            buttonText = FLoc.GetString("OkButton", false);
            buttonBackground = "SpindleButtonGreen.png";
            btnPressAction = closeAction;

            // For a locked pack the map title label is set up again with the unlock-level text in
            // the emphasis color, replacing the campaign title.
            dialog.SetupLevelMapTitleLabel(FLoc.Format("Store.PurchaseItem.LevelLimit", protoPack.UnlockedAtLevel), "DefaultStyle", 48.0f, FColorNames.Get("UIEmphasis"), true, Vector2.zero);
        }

        dialog.SetupButton(buttonText, FColorNames.Get("UIBody"), buttonBackground, new Vector2(300, 96),
                           InnerDock.Bottom, new Vector2(0, 32), btnPressAction, btnPressAction, closeAction);

        // Same per-update rule as the other dialogs. The single button greys only when
        // disconnected or blocked.
        dialog.SetOnStageUpdateAction(() =>
        {
            FUIButton button = dialog.Button;

            if (button != null)
            {
                eCanPurchase canPurchase = CanPurchase();

                if ((canPurchase == eCanPurchase.No_ConcernLevelBlock) ||
                    (canPurchase == eCanPurchase.No_NotConnected))
                {
                    button.Color = Color.grey;
                    button.Enable(false, false);
                }
                else
                {
                    button.Color = Color.white;
                    button.Enable(true, false);
                }
            }
        });

        dialog.Finish();
        dialog.TransitionStyle = FUIPage.TransitionStyles.Fade;

        FApp.HUD.PushPage(dialog, true, false);
    }

    /// <summary>
    /// Shows the marketing dialog for starter packs and returns at once for any other pack name.
    /// StarterPack01 and StarterPack02 each get their own background, icon and text boxes. Any
    /// other starter-pack name gets only the title bar and the button.
    /// </summary>
    protected void ShowStarterPackDialog(FMetaProtoPack protoPack, string title, string buttonText,
                                    System.Action btnPressAction, System.Action closeAction)
    {
        if (!protoPack.Name.Contains("StarterPack"))
            return;

        var dialog = new FPageFancyMarketingDialog("StoreMarketingDialog." + protoPack.Name);

        dialog.SetupTitleBar(title, "BlackSquare.png", 0.5f, 8.0f, closeAction, true);
        dialog.SetupScreenCollider(true, closeAction);
        
        // Same OK rule as ShowInfoDialog. Owned single packs, Gem Pass, IAP and locked packs get a
        // green OK button that runs closeAction for every action.
        if ((protoPack.SinglePurchase && mPurchased) ||
            (protoPack.IsGemPass || protoPack.IsIAP || mLocked))
        {
            dialog.SetupButton(FLoc.GetString("OkButton", false), FColorNames.Get("UIBody"), "SpindleButtonGreen.png", new Vector2(300, 96),
                InnerDock.BottomRight, new Vector2(-174.0f, 24.0f), closeAction, closeAction, closeAction);
        }
        else
        {
            dialog.SetupButton(buttonText, FColorNames.Get("UIBody"), "SpindleButtonBlue.png", new Vector2(300, 96),
                        InnerDock.BottomRight, new Vector2(-174.0f, 24.0f), btnPressAction, btnPressAction, closeAction);
        }

        // One list is cleared and refilled before each SetupTextBox call, and every box uses the
        // same 600 by 96 layout.
        List<FUITextLine> lines = new List<FUITextLine>();
        FUILayoutData layout = new FUILayoutData(new Vector2(600.0f, 96.0f), FNode.Middle, new Vector2(0.0f,0.0f));

        if (protoPack.Name == "StarterPack01")
        {
            dialog.SetupBackground(new Vector2(1160.0f, 780.0f), "GreenFancy.png", "FrameAvatar.png");
            // The text boxes are stacked vertically in a 600 by 600 area on the right, 32 apart,
            // and the icon sits on the left.
            dialog.SetupStack(new FUILayoutData(new Vector2(600.0f, 600.0f), FNode.MiddleRight, new Vector2(-24.0f, 0.0f)), FNodeStack.Modes.Vertical, 32.0f);

            dialog.SetupIcon("StarterPackIcon", new FUILayoutData(new Vector2(512.0f, 512.0f), FNode.MiddleLeft, new Vector2(-48.0f, 0.0f)), "StarterPack001.png");

            lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack01.Title1", false), "DefaultStyle", 36.0f, FColorNames.Get("UITitle"), FNode.Left, true, false ));
            lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack01.Details1", false), "DefaultStyle", 36.0f, FColorNames.Get("FancyMarketingDialogSale"), FNode.Left, true, false));
            dialog.SetupTextBox("Sale", layout, true, lines, fTextBoxLineOffsetY: 16.0f);

            lines.Clear();
            lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack01.Title2", false), "DefaultStyle", 36.0f, FColorNames.Get("UITitle"), FNode.Left, true, false));
            lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack01.Details2", false), "DefaultStyleLight", 36.0f, FColorNames.Get("UIBody"), FNode.Left, true, false));
            dialog.SetupTextBox("PremiumPacks", layout, true, lines, fTextBoxLineOffsetY: 16.0f);

            lines.Clear();
            lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack01.Title3.1", false), "DefaultStyleLight", 36.0f, FColorNames.Get("UIBody"), FNode.Left, true, false));
            lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack01.Title3.2", false), "DefaultStyleLight", 36.0f, FColorNames.Get("UIBody"), FNode.Left, true, false));
            dialog.SetupTextBox("Loot", layout, true, lines, fTextBoxLineOffsetY: 16.0f);

        }
        else if (protoPack.Name == "StarterPack02")
        {
            // StarterPack02 uses a taller 880 background than StarterPack01 for its fourth text
            // box, and a larger icon docked to the bottom left.
            dialog.SetupBackground(new Vector2(1160.0f, 880.0f), "GreenFancy.png", "FrameAvatar.png");
            dialog.SetupStack(new FUILayoutData(new Vector2(600.0f, 600.0f), FNode.MiddleRight, new Vector2(-24.0f, 0.0f)), FNodeStack.Modes.Vertical, 32.0f);

            dialog.SetupIcon("CarePackageIcon", new FUILayoutData(new Vector2(768.0f, 768.0f), FNode.BottomLeft, new Vector2(-96.0f, -16.0f)), "CarePackage.png");

            lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack02.Title1", false), "DefaultStyle", 36.0f, FColorNames.Get("FancyMarketingDialogSale"), FNode.Left, true, false));
            dialog.SetupTextBox("Sale", layout, true, lines, fTextBoxLineOffsetY: 16.0f);

            lines.Clear();
            lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack02.Title2", false), "DefaultStyle", 36.0f, FColorNames.Get("UITitle"), FNode.Left, true, false));
            lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack02.Details2", false), "DefaultStyleLight", 36.0f, FColorNames.Get("UIBody"), FNode.Left, true, false));
            dialog.SetupTextBox("UltraPacks", layout, true, lines, fTextBoxLineOffsetY: 16.0f);

            lines.Clear();
            lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack02.Title3", false), "DefaultStyle", 36.0f, FColorNames.Get("UITitle"), FNode.Left, true, false));
            lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack02.Details3", false), "DefaultStyleLight", 36.0f, FColorNames.Get("UIBody"), FNode.Left, true, false));
            dialog.SetupTextBox("PremiumPacks", layout, true, lines, fTextBoxLineOffsetY: 16.0f);

            lines.Clear();
            lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack02.Title4.1", false), "DefaultStyleLight", 36.0f, FColorNames.Get("UIBody"), FNode.Left, true, false));
            lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack02.Title4.2", false), "DefaultStyleLight", 36.0f, FColorNames.Get("UIBody"), FNode.Left, true, false));
            lines.Add(new FUITextLine(FLoc.GetString("Store.StarterPack02.Title4.3", false), "DefaultStyleLight", 36.0f, FColorNames.Get("UIBody"), FNode.Left, true, false));
            dialog.SetupTextBox("Loot", layout, true, lines, fTextBoxLineOffsetY: 16.0f);
        }

        dialog.SetOnStageUpdateAction(() =>
        {
            FUIButton button = dialog.Button;

            if (button != null)
            {
                eCanPurchase canPurchase = CanPurchase();

                if ((canPurchase == eCanPurchase.No_ConcernLevelBlock) ||
                    (canPurchase == eCanPurchase.No_NotConnected))
                {
                    button.Color = Color.grey;
                    button.Enable(false, false);
                }
                else
                {
                    button.Color = Color.white;
                    button.Enable(true, false);
                }
            }
        });

        dialog.Finish();
        dialog.TransitionStyle = FUIPage.TransitionStyles.Fade;

        FApp.HUD.PushPage(dialog, true, false);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
    }

    /// <summary>
    /// Decides whether a pack purchase goes straight through. Tutorial mode always skips
    /// confirmation. Pets always confirm. Otherwise, gold-only prices under 5000 skip it: 4999 gold
    /// buys at once, 5000 gold asks first, and any gem cost asks. The caller passes the base
    /// prices, not the sale price.
    /// </summary>
    protected bool PurchaseNeedsConfirmation(FMetaProtoPack protoPack, int goldCost, int gemsCost)
    {
        if (FApp.HUD.PageStore.IsTeaching)
        {
            return false;
        }

        if (protoPack.StoreCategory == "Pets")
        {
            return true;
        }

        // A gem cost of zero with 4999 gold skips confirmation, while 5000 gold, or any non-zero
        // gem cost, asks first.
        if (gemsCost == 0 && goldCost < 5000)
        {
            return false;
        }

        return true;
    }
    #endregion
    #endregion

    /// <summary>
    /// Same as SimulateClickBuyButton but passes a null button. None of the buy branches read the
    /// button.
    /// </summary>
    public void SimulateBuyButton()
    { 
        this.HandleBuyButton(null, default(FTouch));
    }

    #region Refresh
    /// <summary>
    /// Rebuilds the tile for the current item type and player state: art, name, price text, sale or
    /// countdown banner, lock, check mark and buy-button state. It returns early, changing nothing,
    /// until player data exists. Reward-chest and punch-card branches also return early when their
    /// feature is locked.
    /// </summary>
    public void RefreshItem()
    {
        FPlayerMeta playerMeta = FApp.PlayerMeta;

        if (playerMeta == null)
            return;

        #region Pack
        if (ItemType == StoreItemType.cPack)
        {
            // A cPack tile with no matching proto pack leaves the tile as the constructor built
            // it.
            FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(ID);

            if (protoPack != null)
            {
                if (!string.IsNullOrEmpty(protoPack.StoreImage))
                {
                    // Without a StoreImage the art node is detached rather than given an empty
                    // sprite.
                    mItemArt.SetSprite(protoPack.StoreImage);
                }
                else
                {
                    mItemArt.Unparent();
                }

                mItemNameLabel.Text                 = FLoc.GetString(protoPack.StoreTitle, false);

                // goldFactor comes from the category experiment and scales gold and gem prices.
                // With a factor of 1.2 and a gold cost of 100, Ceiling gives 120.
                float goldFactor                    = 1.0f;

                if (FApp.PlayerMeta != null)
                {
                    FExperimentVariant variantExp = FApp.PlayerMeta.GetExperimentVariant(FMetaProtoPack.GetExperimentNameForCategory(protoPack.StoreCategory));
                    if (variantExp != null)
                    {
                        variantExp.GetVariantValue(out goldFactor, goldFactor);
                    }
                }

                int normalGold = protoPack.GoldCost;
                int normalGems = protoPack.GemsCost;


                // A sale-price variant replaces each currency only when that currency already has
                // a cost, so a gold-only pack never gains a gem price.
                FExperimentVariant onSaleVarianceExp = FApp.PlayerMeta.GetExperimentVariant(FMetaProtoPack.GetExperimentNameForStoreItemSalePrice(protoPack.Name));
                if (onSaleVarianceExp != null)
                {
                    int variantPrice = 0;
                    // An unreadable variant counts as 0, and a price of 0 leaves the base cost in
                    // place.
                    if (!onSaleVarianceExp.GetVariantValue(out variantPrice, variantPrice))
                        variantPrice = 0;

                    if (normalGold > 0 && variantPrice > 0)
                        normalGold = variantPrice;

                    if (normalGems > 0 && variantPrice > 0)
                        normalGems = variantPrice;
                }

                // The "original" prices are the base costs with the factor applied but without the
                // sale variant. The difference between them drives the discount banner below.
                int originalGold = (int)Math.Ceiling(protoPack.GoldCost * goldFactor);
                int originalGems = (int)Math.Ceiling(protoPack.GemsCost * goldFactor);

                // Both price pairs use Ceiling after the factor. With a factor of 1.5, a base of
                // 100 gold and a sale variant of 80, the original is 150 and the normal price is
                // 120.
                normalGold = (int) Math.Ceiling(normalGold * goldFactor);
                normalGems = (int) Math.Ceiling(normalGems * goldFactor);

                bool priceIsLoaded  = false;
                string buttonText   = string.Empty;

                if (protoPack.IsIAP)
                {
                    FMetaProtoPack iapPack = FIAPManager.GetPackByPackName(protoPack.Name);

                    if (iapPack != null)
                    {
                        if (iapPack.ExternalCostLoaded)
                        {
                            // When the price is loaded, the store's own formatted price string is
                            // used as the button text.
                            buttonText = iapPack.ExternalCostString;
                            // This falls back to the ISO currency code plus a two-decimal amount
                            // when the button font cannot draw the store's currency symbol.
                            if (mBuyButton.Label.Font.HasMissingChars(buttonText))
                                buttonText = FLoc.FormatRaw("{0} {1:F2}", iapPack.ISOCurrencyCode, (decimal)iapPack.Cost);
                            priceIsLoaded = true;
                        }
                        else
                        {
                            // Until the price loads, the button reads Loading, and priceIsLoaded
                            // stays false, which greys the button further down.
                            buttonText = FLoc.GetString("Loading", false);
                            priceIsLoaded = false;
                        }
                    }
                    else
                    {
                        // When the IAP manager has no pack for this name, the button reads
                        // NotAvailable and is greyed like an unloaded price.
                        buttonText = FLoc.GetString("NotAvailable", false);
                        priceIsLoaded = false;
                    }
                }

                FMetaRequirementData data = new FMetaRequirementData()
                {
                    PlayerMeta = FApp.MetaManager.GetPlayerMeta(),
                    PlayerStats = FApp.MetaManager.GetStatsManager().PlayerStatsReadable
                };

                // The hint is offered only when the pack has a description and ShowHintButton is
                // set.
                if (string.IsNullOrEmpty(protoPack.StoreDescription) || !protoPack.ShowHintButton)
                {
                    TurnOffHintButton();
                }
                else
                {
                    TurnOnHintButton();
                }

                //***************************************
                // If it's disabled, then we can't buy it.
                //***************************************
                bool disabled = protoPack.Disabled;
                // mPurchased is reset on every refresh and set again only for single-purchase
                // packs that have at least one recorded purchase.
                mPurchased = false;

                if ((FApp.PlayerMeta != null) && protoPack.SinglePurchase &&
                    (FApp.PlayerMeta.GetNumberPackPurchases(protoPack.Name) > 0))
                {
                    disabled = true;
                    mPurchased = true;
                }

                // mLocked and the lock image are only cleared here. They are set in the
                // button-state chain further down.
                if (playerMeta.PlayerLevel >= protoPack.UnlockedAtLevel)
                {
                    mLockedImage.Unparent();
                    mLocked = false;
                }

                FSimProtoCard protoCard = null;
                // A true result with a null card leaves mSimProtoCard unchanged, so only a found
                // card replaces it.
                bool isSinglePackLoot = GetIsSingleCardLoot(out protoCard);

                if (isSinglePackLoot)
                {
                    if (protoCard != null)
                    {
                        mSimProtoCard = protoCard;
                        this.MarkDirtyRecursive();
                    }
                }
                else
                {
                    mSimProtoCard = null;
                }

                // An IAP price text set above stays when the pack has no gold or gem price and a
                // real-money cost, because no branch here matches. A purchased pack or a zero-cost
                // pack shows the purchased text instead.
                if (mPurchased)
                {
                    buttonText = FLoc.GetString("Store.Cost.Purchased", false);
                }
                else if (normalGold <= 0 && normalGems <= 0 && protoPack.Cost <= Mathf.Epsilon)
                {
                    buttonText = FLoc.GetString("Store.Cost.Purchased", false);
                }
                else if (normalGold > 0 && normalGems > 0)
                {
                    // A pack with both prices shows both, for example 120 with the gold icon and
                    // 30 with the gems icon.
                    buttonText = string.Format("{0} <image name='IconGold.32.png'/>, {1} <image name='IconGems.32.png'/>", normalGold, normalGems);
                }
                else if (normalGold > 0)
                {
                    buttonText = string.Format("{0} <image name='IconGold.32.png'/>", normalGold);
                }
                else if (normalGems > 0)
                {
                    buttonText = string.Format("{0} <image name='IconGems.32.png'/>", normalGems);
                }

                mBuyButton.SetText(buttonText);

                // The starter-pack countdown uses the largest whole unit. For example, 2 days 5
                // hours shows "2 days", 1 day shows the singular form, and under a second shows
                // zero seconds. The countdown takes priority over the sale banner.
                if (protoPack.Name.Contains("StarterPack") && (playerMeta.StarterPackExpiration != DateTime.MinValue) && (DateTime.UtcNow <= playerMeta.StarterPackExpiration))
                {
                    TimeSpan expireIn = FApp.PlayerMeta.StarterPackExpiration - DateTime.UtcNow;
                    string expireInString = string.Empty;

                    if (expireIn.Days >= 1)
                    {
                        if (expireIn.Days > 1)
                        {
                            expireInString = FLoc.Format("Countdown.DaysLeft", expireIn.Days);
                        }
                        else
                        {
                            expireInString = FLoc.Format("Countdown.DaysLeft.Singular", expireIn.Days);
                        }
                    }
                    else if (expireIn.Hours >= 1)
                    {
                        expireInString = FLoc.Format("Countdown.HoursLeft", expireIn.Hours);
                    }
                    else if (expireIn.Minutes >= 1)
                    {
                        expireInString = FLoc.Format("Countdown.MinutesLeft", expireIn.Minutes);
                    }
                    else if (expireIn.Seconds >= 1)
                    {
                        expireInString = FLoc.Format("Countdown.SecondsLeft", expireIn.Seconds);
                    } 
                    else
                    {
                        expireInString = FLoc.Format("Countdown.SecondsLeft", 0);
                    }
                    
                    mDisabledLabel.Text = expireInString;
                }
                else if ((originalGold > normalGold) && (normalGold > 0) && (originalGold > 0))
                {
                    float percentDiscount = ((float)(originalGold - normalGold) / (float)(originalGold)) * 100;
                    int percentageDiscountAsInt = (int)Math.Ceiling(percentDiscount);
                    mDisabledLabel.Text = FLoc.Format("Store.GoldSale", percentageDiscountAsInt, originalGold);
                }
                else if ((originalGems > normalGems) && (normalGems > 0) && (originalGems > 0))
                {
                    float percentDiscount = ((float)(originalGems - normalGems) / (float)(originalGems)) * 100;
                    int percentageDiscountAsInt = (int)Math.Ceiling(percentDiscount);
                    mDisabledLabel.Text = FLoc.Format("Store.GemsSale", percentageDiscountAsInt, originalGems);
                }
                else
                {
                    mDisabledLabel.Text = string.Empty;
                }

                // The banner is attached only when some text was chosen. The countdown, the
                // discount or the constructor's empty text decides it.
                if (!string.IsNullOrEmpty(mDisabledLabel.Text))
                {
                    if (mDisabledLabelBackground.Parent == null)
                    {
                        mDisabledLabelBackground.SetParent(this);
                    }
                }
                else
                {
                    mDisabledLabelBackground.Unparent();
                }
             
                // The adornment banner follows its own text and is unrelated to the disabled-label
                // banner.
                if (!string.IsNullOrEmpty(protoPack.AdornmentText))
                {
                    mAdornmentText.Text = FLoc.GetString(protoPack.AdornmentText, false);

                     if (mAdornmentTextBackground.Parent == null)
                    {
                        mAdornmentTextBackground.SetParent(this);
                     }
                }
                else
                {
                    mAdornmentTextBackground.Unparent();
                }

                // The buy-button state follows a priority chain. An IAP in progress or an unloaded
                // price wins over purchased, locked, disabled and focus-item states.
                if (FIAPManager.IAPInProgress || (protoPack.IsIAP && !priceIsLoaded))
                {
                    mBuyButton.Color     = Color.gray;
                    mBuyButton.Enable    (false, false);
                }
                else if (mPurchased)
                {
                    // Owned campaign and challenge packs turn the buy button into a green Play
                    // button.
                    if (protoPack.IsCampaign || protoPack.IsChallenge)
                    {
                        string buttonString = FLoc.GetString("PlayButtonLowercase", false);
                        mBuyButton.SetText(buttonString);

                        mBuyButton.Enable(true, false);                    
                        mBuyButton.SetBackground("SpindleButtonGreen.png");

                        // This removes every release handler, HandleBuyButton included, before the
                        // matching play handler is added.
                        mBuyButton.ClearHandleRelease();

                        if (protoPack.IsCampaign)
                        {
                            mBuyButton.AddHandleRelease(HandleCampaignPlayButton);
                        }
                        else
                        {
                            mBuyButton.AddHandleRelease(HandleChallengePlayButton);
                        }
                    }
                    else
                    {
                        // Other owned packs get a disabled grey button with the check mark
                        // attached.
                        mBuyButton.Color = Color.grey;
                        mBuyButton.Enable(false, false);
                        mCheckMark.SetParent(this);
                    }
                }
                else if (playerMeta.PlayerLevel < protoPack.UnlockedAtLevel)
                {
                    mBuyButton.Color     = Color.grey;
                    mBuyButton.Enable    (false, false);
                    mLockedImage.SetParent  (this);
                    mLocked = true;
                }
                else if (disabled ||
                         !data.HaveAllData ||
                         !protoPack.CheckRequirements(data) ||
                        (FApp.MetaConnection.ConnectionState != MetaConnectionState.Connected) ||
                        (FApp.MetaManager.GetConcernLevel() == MetaConcernLevel.Block))
                {
                    mBuyButton.Color     = Color.grey;
                    mBuyButton.Enable    (false, false);
                }
                else if ((FApp.HUD.PageStore != null) && !string.IsNullOrEmpty(FApp.HUD.PageStore.FocusItem) && (FApp.HUD.PageStore.FocusItem != ID))
                {
                    mBuyButton.Color     = Color.grey;
                    mBuyButton.Enable    (false, false);
                }
                else
                {
                    mBuyButton.Color     = Color.white;
                    mBuyButton.SetBackground("SpindleButtonBlue.png");
                    mBuyButton.Enable    (true, false);

                    // The handler is removed before it is added, so refreshes keep a single
                    // registration.
                    mBuyButton.RemoveHandleRelease(HandleBuyButton);
                    mBuyButton.AddHandleRelease(HandleBuyButton);
                }

                // Gem Pass handling runs after the chain above and can override the button. When
                // the player already has a pass, SetUpGemPassState replaces the handlers.
                if (protoPack.IsGemPass)
                {
                    // A second focus check for Gem Pass tiles, which also stops any flash.
                    if ((FApp.HUD.PageStore != null) && !string.IsNullOrEmpty(FApp.HUD.PageStore.FocusItem) && (FApp.HUD.PageStore.FocusItem != ID))
                    {
                        mBuyButton.Color = Color.grey;
                        mBuyButton.Enable(false, false);
                        ClearFlash();
                    }
                    if (playerMeta.HasGemPass())
                    {
                        SetUpGemPassState(playerMeta.GemPass);
                    }
                    else
                    {
                        // Without a pass the day label is detached. The name and button set above
                        // are kept.
                        mGemPassActiveDayText.Unparent();
                    }
                }
            }
        }
        #endregion
        #region Reward
        else if (ItemType == StoreItemType.cRewardChest)
        {
            // The chest is looked up by ID. Art and name are updated only when they differ from
            // what is already shown.
            FRewardChest chest = FMeta.RewardChestManager.GetRewardChest(ID);

            if (chest != null)
            {
                if (mItemArt.ElementName != chest.StoreImage)
                {
                    mItemArt.SetSprite(chest.StoreImage);
                }

                string name = FLoc.GetString(chest.StoreName, false);

                if (mItemNameLabel.Text != name)
                {
                    mItemNameLabel.Text = name;
                }

                // The hint state depends on the pack the chest points to through chest.Pack, not
                // on the tile's ID.
                FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(chest.Pack);

                // On reward chests the hint logic is the opposite of packs: a description turns
                // the hint off.
                if ((protoPack != null) && !string.IsNullOrEmpty(protoPack.StoreDescription))
                {
                    TurnOffHintButton();
                }
                else
                {
                    TurnOnHintButton();
                }

                // A locked feature returns before the cooldown check, so mCanClaimSnackBox keeps
                // its value from an earlier refresh.
                if (!FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.SnackBox))
                {
                    mDisabledLabelBackground.Unparent();
                    mBuyButton.SetText(FLoc.GetString("PlayerFeature.Locked", false));
                    mBuyButton.Color = Color.grey;
                    mBuyButton.Enable(false, false);
                    return;
                }
                

                // The chest can be claimed once the stored cooldown time has passed, compared
                // against UTC.
                mCanClaimSnackBox = (FApp.PlayerMeta.GetCooldown(chest.Name) <= DateTime.UtcNow);

                if (mCanClaimSnackBox)
                {
                    mDisabledLabelBackground.Unparent();
                    mBuyButton.SetText(FLoc.GetString("Store.ClaimButton", false));

                    // A claimable chest flashes only when no other item is in focus. Otherwise it
                    // is greyed and the flash is stopped.
                    if ((FApp.HUD.PageStore != null) && !string.IsNullOrEmpty(FApp.HUD.PageStore.FocusItem) && (FApp.HUD.PageStore.FocusItem != ID))
                    {
                        mBuyButton.Color = Color.grey;
                        mBuyButton.Enable(false, false);
                        ClearFlash();
                    }
                    else
                    {
                        mBuyButton.Color = Color.white;
                        mBuyButton.Enable(true, false);
                        Flash();
                    }
                }
                else
                {
                    // During the cooldown the button shows the time left but stays enabled, so a
                    // press reaches HandleBuyButton and opens the cooldown dialog.
                    mDisabledLabelBackground.Unparent();
                    mBuyButton.SetText(FApp.PlayerMeta.GetCooldown(chest.Name).GetTimeLeft());
                    mBuyButton.Color = Color.white;
                    mBuyButton.Enable(true, false);
                    ClearFlash();
                }
            }
        }
        #endregion
        #region Punch Card Chests
        else if (ItemType == StoreItemType.cPunchCardChest)
        {
            FPunchCardChest pc = FMeta.RewardChestManager.GetPunchCardChest(ID);

            if (pc != null)
            {
                if (mItemArt.ElementName != pc.StoreImage)
                {
                    mItemArt.SetSprite(pc.StoreImage);
                }

                string name = FLoc.GetString(pc.StoreName, false);

                if (mItemNameLabel.Text != name)
                {
                    mItemNameLabel.Text = name;
                }

                if (FApp.PlayerMeta != null)
                {
                    // The hint follows the pack for the player's next punch level. That pack's
                    // description turns the hint off, as with reward chests.
                    int nextLevel = FApp.PlayerMeta.GetNextPunchLevel(ID);
                    string packName = pc.GetPackNameForLevel(nextLevel);
                    FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(packName);
                    
                    if ((protoPack != null) && !string.IsNullOrEmpty(protoPack.StoreDescription))
                    {
                        TurnOffHintButton();
                    }
                    else
                    {
                        TurnOnHintButton();
                    }
                }
                // As with reward chests, a locked feature shows the locked text on a grey,
                // disabled button and stops the refresh.
                if (!FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.PunchCardChest))
                {
                    mDisabledLabelBackground.Unparent();
                    mBuyButton.SetText(FLoc.GetString("PlayerFeature.Locked", false));
                    mBuyButton.Color = Color.grey;
                    mBuyButton.Enable(false, false);
                    return;
                }

                int nextReward = 0;
                int patternIndex = 1;
                DateTime utcNow = FApp.UtcNow;
                // Returns whether a reward is ready now. When it is not, nextReward gives the wait
                // that the else branch formats.
                bool ready = pc.DeterminePunchStatus(utcNow, FApp.PlayerMeta, out nextReward, out patternIndex);

                if (ready)
                {
                    mDisabledLabelBackground.Unparent();
                    mBuyButton.SetText(FLoc.GetString("PunchCard.RewardReady", false));

                    if ((FApp.HUD.PageStore != null) && !string.IsNullOrEmpty(FApp.HUD.PageStore.FocusItem) && (FApp.HUD.PageStore.FocusItem != ID))
                    {
                        mBuyButton.Color = Color.grey;
                        mBuyButton.Enable(false, false);
                        ClearFlash();
                    }
                    else
                    {
                        mBuyButton.Color = Color.white;
                        mBuyButton.Enable(true, false);
                        Flash();
                    }
                }
                else
                {
                   // nextReward is treated as a number of seconds and formatted with at most two
                   // units.
                   TimeSpan nextSpan = new TimeSpan(0, 0, nextReward);
                    mDisabledLabelBackground.Unparent();
                    float timeAsSeconds = Mathf.Ceil((float)nextSpan.TotalSeconds);
                    string timeString = FGameUtil.LocalizedTimeIntervalToShortString(timeAsSeconds, setMaxUnitsTo: 2, truncateToZeroes: false, d: 1, h: 1, m: 1, s: 1, ms: 1);
                    mBuyButton.SetText(timeString);
                    mBuyButton.Color = Color.white;
                    mBuyButton.Enable(true, false);
                    ClearFlash();
                }
            }
        }
        #endregion
        else if (ItemType == StoreItemType.cWatchToEarn)
        {
            // Video tiles use fixed art and a fixed localised name instead of pack data.
            if (mItemArt.ElementName != "VideoButtonFG.png")
            {
                mItemArt.SetSprite("VideoButtonFG.png");
            }

            string name = FLoc.GetString("HomePage.WatchVideoReward", false);

            if (mItemNameLabel.Text != name)
            {
                mItemNameLabel.Text = name;
            }

            // Video tiles never offer a hint, and the free-gold banner is always attached.
            TurnOffHintButton();

            mDisabledLabel.Text = FLoc.GetString("WatchVideo.FreeGold", false);

            mDisabledLabelBackground.SetParent(this);

            string play = FLoc.GetString("PlayAdButton", false);
            mBuyButton.SetText(play);


            bool available = false;
            bool readyToShow = false;
            int unlockLevel = 0;
            // reactivateTime is only read when the video is available but not ready to show.
            DateTime reactivateTime = DateTime.MaxValue;

            DateTime utcNow = FApp.UtcNow;
            // If the video status cannot be read, the button is disabled and the label stays at
            // the play text.
            bool success = playerMeta.GetRewardVideoStatus("GoldVideo", utcNow, out available, out readyToShow, out unlockLevel, out reactivateTime);

            if (!success)
            {
                mBuyButton.Enable(false, false);
                return;
            }

            mBuyButton.Enable(true, false);

            if (available)
            {
                mBuyButton.Enable(true, false);

                if (readyToShow)
                {
                    mBuyButton.SetText(play);
                }
                else
                {
                    // While the video is cooling down, the button stays enabled and shows the time
                    // left until reactivation.
                    TimeSpan cooldown = reactivateTime - utcNow;
                    // The remaining cooldown is passed as seconds with at most two units. Unlike
                    // the punch-card branch, it is not rounded up first.
                    string timeLeft = FGameUtil.LocalizedTimeIntervalToShortString((float)cooldown.TotalSeconds, setMaxUnitsTo: 2, truncateToZeroes: false, d: 1, h: 1, m: 1, s: 1, ms: 1);
                    mBuyButton.SetText(timeLeft);
                }
            }
            else
            {
                mBuyButton.SetText(FLoc.GetString("PlayerFeature.Locked", false));
                mBuyButton.Enable(false, false);
            }
        }
    }

    /// <summary>
    /// Switches a Gem Pass tile to its owned state. A period of -1 restores the normal buy handler.
    /// Otherwise the claim-window text is shown, and only a claimable day gets the claim handler.
    /// The hint button is redirected to the Gem Pass page.
    /// </summary>
    protected void SetUpGemPassState(FGemPass gemPass)
    {
        mItemNameLabel.Text = FLoc.GetString("Store.ActiveGemPass.Title", false);
        int period;
        int day;
        DateTime utcNow = FApp.UtcNow;
        // period and day are both filled here. period drives the claim-window text, and day picks
        // the banner state below.
        bool claimable = gemPass.DetermineClaimStatus(utcNow, out period, out day);

        // period is treated as seconds before it is formatted as a time span.
        TimeSpan cooldown = new TimeSpan(0, 0, period);
        float timeAsSeconds = Mathf.Ceil((float)cooldown.TotalSeconds);
        string timeString = FGameUtil.LocalizedTimeIntervalToShortString(timeAsSeconds, setMaxUnitsTo: 2, truncateToZeroes: false, d: 1, h: 1, m: 1, s: 1, ms: 1);

        // Every release handler is removed first, so each branch below decides the button's only
        // handler. A non-claimable window leaves it with none and disabled.
        mBuyButton.ClearHandleRelease();
        if (period == -1)
        {
            mBuyButton.AddHandleRelease(HandleBuyButton);
            mBuyButton.Enable(true, false);
        }
        else
        {
            // The localisation key ends with the bool's text, so it is "GemPass.ClaimWindow.True"
            // or "GemPass.ClaimWindow.False".
            mBuyButton.SetText(FLoc.Format("GemPass.ClaimWindow." + claimable, timeString));
            if (claimable)
            {
                mBuyButton.SetBackground("SpindleButtonGreen.png");
                mBuyButton.AddHandleRelease(HandleClaimGemPassDay);
                mBuyButton.Enable(true, false);
            }
            else
            {
                mBuyButton.Enable(false, false);
            }
        }

        // The hint button now opens the Gem Pass page instead of the pack dialog. TurnOnHintButton
        // swaps it back on the next refresh that calls it.
        mHintButton.RemoveHandleRelease(HandleHintButton);
        mHintButton.AddHandleRelease(HandleGemPassStateButton);

        // A negative day skips the day-claimed banner and the DayPeriods lookup entirely.
        if (day < 0)
        {
            mGemPassActiveDayText.Text = "this has expired";
            mGemPassActiveDayText.SetParent(this);
            mGemPassActiveDayText.DockOutside(mBuyButton, OuterDock.TopMiddle, new Vector2(ItemSize.x, 60.0f), 0.0f, 40.0f);
        }
        else
        {
            // DayPeriods is indexed by the zero-based day, and a true entry shows the claimed
            // banner.
            if (gemPass.DayPeriods[day])
            {
                mAdornmentText.Text = FLoc.GetString("GemPass.ActiveClaimDay.IsClaimed", false);

                if (mAdornmentTextBackground.Parent == null)
                {
                    mAdornmentTextBackground.SetParent(this);
                }
            }
            else
            {
                mAdornmentTextBackground.Unparent();
            }
            // day is zero-based, so the label shows day + 1.
            mGemPassActiveDayText.Text = FLoc.Format("GemPass.ActiveClaimDay", day + 1, ((int)gemPass.PassType));
            mGemPassActiveDayText.SetParent(this);
            // The day label is docked below the name label at the tile's width and 60 high.
            mGemPassActiveDayText.DockOutside(mItemNameLabel, OuterDock.BottomLeft, new Vector2(ItemSize.x, 60.0f), 0.0f, 0.0f);
        }
    }

    /// <summary>
    /// Claim handler installed by SetUpGemPassState. It hands the claim to the Gem Pass page.
    /// </summary>
    protected void HandleClaimGemPassDay(FUIButton button, FTouch touch)
    {
        FApp.HUD.PageGemPass.HandleProcessClaimGemPassDay();
    }
    #endregion

    #region Flash
    /// <summary>
    /// The tint pulses between these two additive colors. Both have zero alpha.
    /// </summary>
    public static readonly Color HintTint = new Color(0.5f, 0.7f, 0.5f, 0.0f);
    public static readonly Color BaseTint = new Color(0.0f, 0.0f, 0.0f, 0.0f);

    /// <summary>
    /// Set by Flash and cleared by ClearFlash. It keeps the two calls idempotent.
    /// </summary>
    protected bool mFlashing;

    /// <summary>
    /// Starts an endlessly repeating ping-pong tint on the buy button. mFlashing stops a second
    /// call from stacking tweens, and the existing tweens are killed and the tint reset first, so
    /// the loop always starts from BaseTint.
    /// </summary>
    public void Flash()
    {
        if (mFlashing)
        {
            return;
        }

        // Tweens are killed before the tint is reset, so a running tween cannot write over
        // BaseTint.
        Go.killAllTweensWithTarget(mBuyButton);

        //***************************************
        // Reset the additive tint color
        //
        mBuyButton.AdditiveTintColor = BaseTint;

        // Each leg of the ping-pong takes one second, and -1 iterations repeat it until ClearFlash
        // kills it.
        GoTween tween = new GoTween(mBuyButton, 1.0f, new GoTweenConfig().colorProp("AdditiveTintColor", HintTint).setIterations(-1, GoLoopType.PingPong));
        Go.addTween(tween);

        mFlashing = true;
    }

    /// <summary>
    /// Stops the flash and restores the base tint. It does nothing when no flash is running.
    /// </summary>
    public void ClearFlash()
    {
        if (!mFlashing)
        {
            return;
        }

        // After killing the tween, the tint is reset, so the button does not keep a partly tinted
        // color.
        Go.killAllAbstractTweensWithTarget(mBuyButton);
        mBuyButton.AdditiveTintColor = BaseTint;
        mFlashing = false;
    }
    #endregion

    /// <summary>
    /// Passes the parent container's collider to the tile collider and to both buttons' colliders,
    /// including the hint button while it is unparented.
    /// </summary>
    public override void SetParentContainerCollider(FUICollider parentCollider)
    {
        if (mCollider != null)
        {
            mCollider.SetParentContainerCollider(parentCollider);
        }

        if (mBuyButton != null)
        {
            mBuyButton.Collider.SetParentContainerCollider(parentCollider);
        }

        if (mHintButton != null)
        {
            mHintButton.Collider.SetParentContainerCollider(parentCollider);
        }
    }

    #region Callbacks
    /// <summary>
    /// The four quantity wrappers exist so that each multi-purchase button can take a parameterless
    /// action.
    /// </summary>
    protected void DoPurchase1()
    {
        DoPurchase(1);        
    }

    protected void DoPurchase8()
    {
        DoPurchase(8);        
    }

    protected void DoPurchase15()
    {
        DoPurchase(15);        
    }

    protected void DoPurchase35()
    {
        DoPurchase(35);        
    }

    /// <summary>
    /// Runs CanPurchase for the chosen quantity and either sends the buy command or shows the
    /// dialog that matches the refusal reason. DoCancelPurchase always runs at the end. So on the
    /// success path ItemInUse is set to true and then cleared again in the same call, before the
    /// server replies. The reply handlers clear it again later.
    /// </summary>
    protected void DoPurchase(int quantity)
    {
        eCanPurchase canPurchase = CanPurchase(quantity);

        if (canPurchase == eCanPurchase.Yes)
        {
            // The pack is looked up again because the purchase callback reads IsGemPass and
            // QuickBuy from it.
            FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(ID);

            if (protoPack == null)
                return;

            //***************************************
            // Doing a final check to see if we're in concern level block
            // This should show a dialog about the connection issue and do nothing else
            //***************************************
            if (FApp.MetaManager.TryConcernBlock())
                return;

            // ItemInUse is set right before the server call, so HandleBuyButton ignores further
            // presses while the command is in flight.
            FApp.HUD.PageStore.ItemInUse = true;
            FApp.SoundManager.PlaySoundSet("UI.Store.Purchase");
            FApp.MetaManager.CallBuyPack(ID, quantity, delegate(FMetaCommand returnedCommand, FMetaCommandResult result)
            {
                if (result.WasSuccessful())
                {
                    // The tile refreshes as soon as the purchase succeeds, so owned, price and
                    // lock states update before the rewards are shown.
                    RefreshItem();

                    // The busy flag is released only when the player dismisses the rewards page.
                    // Clearing it earlier would let a second purchase start while rewards are
                    // still showing.
                    FApp.HUD.PageRewards.ContinuePressAction += new System.Action(() =>
                    {
                        FApp.HUD.PageStore.ItemInUse = false;
                        FApp.HUD.PageStore.RefreshLists = true;
                    });

                    //***************************************
                    // Reset the battle pass lists if we purchase the battle pass
                    //***************************************
                    if (protoPack.IsGemPass)
                    {
                        // A Gem Pass purchase goes to the multiplayer page's Gem Pass handler and
                        // skips every pack-opening path.
                        FApp.HUD.PageMultiplayer.HandleBuyGemPass();
                    }
                    else
                    {
                        FApp.HUD.PageMultiplayer.RefreshOpenPackButton();

                        if (protoPack.QuickBuy)
                        {
                            // QuickBuy packs also free the store when the quick rewards page
                            // leaves the stage.
                            FApp.HUD.PageQuickRewards.OnRemoveFromStageAction += new System.Action(() =>
                            {
                                FApp.HUD.PageStore.ItemInUse = false;
                            });

                            // With QuickBuy, every new pack except the last is sent to
                            // HandleOpenPackResult with null command and result. Only the last
                            // pack issues a real open-pack call, and its result is then forwarded
                            // to the same handler.
                            for (int i = 0; i < result.PlayerDelta.NewPacks.Count; i++)
                            {
                                if (i == result.PlayerDelta.NewPacks.Count - 1)
                                {
                                    FApp.HUD.PageMultiplayer.HandleOpenPack(result.PlayerDelta.NewPacks[i], (FMetaCommand c, FMetaCommandResult r) =>
                                    {
                                        FApp.HUD.PageMultiplayer.HandleOpenPackResult(this.Name + ".StoreRewardNode.", c, r, true);
                                    }, false);
                                }
                                else
                                {
                                    FApp.HUD.PageMultiplayer.HandleOpenPackResult(this.Name + ".StoreRewardNode.", null, null, false) ;
                                }
                            }
                        }
                        else if (quantity <= 1)
                        {
                            FApp.HUD.PageMultiplayer.HandleOpenPack();
                        }
                    }
                }
                else if (result.Validity == FMetaCommandValidity.InvalidPack)
                {
                    string title = FLoc.GetString("Store.PurchaseFailure.Title", false);
                    string details = FLoc.GetString("Store.PurchaseFailure.Details", false);
                    FApp.HUD.OpenOkDialog(title, details);

                    FApp.HUD.PageStore.ItemInUse = false;
                }
            });
        }
        else if (canPurchase == eCanPurchase.No_NotEnoughGems)
        {
            FApp.SoundManager.PlaySoundSet("UIFail");

            // When the player is already on the store's gem view, an OK dialog says so. Otherwise
            // a yes/no dialog offers to go and buy more gems.
            if ((FApp.HUD.PageBlade.Mode == FPageBlade.Modes.Store) && FApp.HUD.PageStore.IsInGems)
            {
                string title = FLoc.GetString("Store.NotEnoughGems.Title", false);
                string details = FLoc.GetString("Store.NotEnoughGems.Description.AlreadyOnPage", false);
                FApp.HUD.OpenOkDialog(title, details);
            }
            else
            {
                string title = FLoc.GetString("Store.NotEnoughGems.Title", false);
                string details = FLoc.GetString("Store.NotEnoughGems.Description", false);
                string yesT = FLoc.GetString("YesButton", false);
                string noT = FLoc.GetString("NoButton", false);
                FApp.HUD.OpenYesNoDialog(title, details, yesT, DoBuyMoreGems, noT, null, DoBuyMoreGems, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
            }
        }
        else if (canPurchase == eCanPurchase.No_NotEnoughGold)
        {
            FApp.SoundManager.PlaySoundSet("UIFail");

            if ((FApp.HUD.PageBlade.Mode == FPageBlade.Modes.Store) && FApp.HUD.PageStore.IsInGold)
            {
                string title = FLoc.GetString("Store.NotEnoughGold.Title", false);
                string details = FLoc.GetString("Store.NotEnoughGold.Description.AlreadyOnPage", false);
                FApp.HUD.OpenOkDialog(title, details);
            }
            else
            {
                string title = FLoc.GetString("Store.NotEnoughGold.Title", false);
                string details = FLoc.GetString("Store.NotEnoughGold.Description", false);
                string yesT = FLoc.GetString("YesButton", false);
                string noT = FLoc.GetString("NoButton", false);
                FApp.HUD.OpenYesNoDialog(title, details, yesT, DoBuyMoreGold, noT, null, DoBuyMoreGold, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
            }
        }
        else if (canPurchase == eCanPurchase.No_ItemDisabled)
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            string title = FLoc.GetString("Store.CannotPurchase.Title", false);
            string details = FLoc.GetString("Store.CannotPurchase.Description.NotAvailable", false);
            FApp.HUD.OpenOkDialog(title, details);
        }
        else if (canPurchase == eCanPurchase.No_CostNotSpecified)
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            string title = FLoc.GetString("Store.CannotPurchase.Title", false);
            string details = FLoc.GetString("Store.CannotPurchase.NoCost", false);
            FApp.HUD.OpenOkDialog(title, details);
        }
        else if (canPurchase == eCanPurchase.No_WrongItem)
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            string title = FLoc.GetString("Store.WrongItem.Title", false);
            string body = FLoc.GetString("Store.WrongItem.Description", false);
            FApp.HUD.OpenOkDialog(title, body);
        }
        else if (canPurchase == eCanPurchase.No_ItemNotAvailable)
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            string title = FLoc.GetString("Store.CannotPurchase.Title", false);
            string details = FLoc.GetString("Store.CannotPurchase.Description.NotAvailable", false);
            FApp.HUD.OpenOkDialog(title, details);
        }
        else if (canPurchase == eCanPurchase.No_StoreLocked)
        {
            // Store and crafting locks show the feature's own locked text. The store lock plays no
            // sound.
            FApp.HUD.OpenOkDialog(FVisPlayerFeatureHelper.GetFeatureString(PlayerFeatures.Store), FVisPlayerFeatureHelper.GetFeatureLockedString(PlayerFeatures.Store));
        }
        else if (canPurchase == eCanPurchase.No_CraftingLocked)
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            FApp.HUD.OpenOkDialog(FVisPlayerFeatureHelper.GetFeatureString(PlayerFeatures.Crafting), FVisPlayerFeatureHelper.GetFeatureLockedString(PlayerFeatures.Crafting));
        }
        else if (canPurchase == eCanPurchase.No_AlreadyOwnPriceError)
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            FApp.HUD.OpenOkDialog(FLoc.GetString("Store.AlreadyOwn.Title", false), FLoc.GetString("Store.AlreadyOwn.Details", false));
        }

        // Runs for every outcome. Reasons with no branch above, such as No_PlayerLevelTooLow or
        // No_IAPCostNotLoaded, show no dialog and only free the store here.
        DoCancelPurchase();

    }

    /// <summary>
    /// Clears the store-wide busy flag. The dialogs pass it as their close action, so dismissing a
    /// dialog also frees the store.
    /// </summary>
    protected void DoCancelPurchase()
    {
        FApp.HUD.PageStore.ItemInUse = false;
    }

    /// <summary>
    /// Yes action of the not-enough-gold dialog. It sends the blade to the gold purchase page.
    /// </summary>
    protected void DoBuyMoreGold()
    {
        FApp.HUD.PageBlade.GoToBuyGoldPage();
    }

    /// <summary>
    /// Yes action of the not-enough-gems dialog. It sends the blade to the gem purchase page.
    /// </summary>
    protected void DoBuyMoreGems()
    {
        FApp.HUD.PageBlade.GoToBuyGemsPage();
    }
    #endregion

    /// <summary>
    /// Result of CanPurchase. Yes is the only value that lets DoPurchase send the buy command, and
    /// the declaration order here does not set the order of the checks.
    /// </summary>
    public enum eCanPurchase
    {
        Yes,
        No_General,
        No_StoreLocked,
        No_CraftingLocked,
        No_PlayerLevelTooLow,
        No_CardMaxedOut,
        No_ItemNotAvailable,
        No_ItemDisabled,
        No_WrongItem,
        No_CostNotSpecified,
        No_NotEnoughGold,
        No_NotEnoughGems,
        No_AlreadyPurchasedCampaign,
        No_IAPCostNotLoaded,
        No_IAPInProgress,
        No_NotConnected,
        No_ConcernLevelBlock,
        No_DoNotHaveAllData,
        No_AlreadyOwnPriceError,
    }

    #region Sim

    /// <summary>
    /// Reports whether the pack's loot table flattens to exactly one card entry. It returns true
    /// when that entry is a card change, even if the card lookup gives null. RefreshItem only keeps
    /// a non-null card.
    /// </summary>
    protected bool GetIsSingleCardLoot(out FSimProtoCard simCard)
    {
        FMetaProtoPack protoPack        = FMetaProtoPackManager.GetProtoPack(ID);
        simCard                         = null;
        
        if (protoPack == null)
        {
            return false;
        }
        List<FCraftingMetaChangeDesc> cards     = new List<FCraftingMetaChangeDesc>();

        // The loot table is looked up by the pack's LootTableName and walked from its root.
        GetAllLoots(FMeta.LootTableManager.GetLootTable(protoPack.LootTableName).Root, cards);

        // No leaves, or more than one leaf, including several leaves for the same card, all return
        // false.
        if (cards.Count != 1)
        {
            return false;
        }

        // A single leaf that is not a card change returns false with simCard left null.
        FMetaChangeCard item = cards[0].MetaChange as FMetaChangeCard;

        if (item == null)
        {
            return false;
        }

        simCard = FSimProtoCardManager.GetProtoCardByDBID(item.CardDBID);

        return true;
    }    
    
    /// <summary>
    /// Walks the loot tree depth-first and collects every leaf change. Each leaf keeps the weight
    /// of its direct OR entry, or 1 when it has none. Weights from higher levels are not multiplied
    /// in.
    /// </summary>
    protected void GetAllLoots(FLootNode<FMetaRequirementData, FMetaChange> item, List<FCraftingMetaChangeDesc> loots, int weight = 1)
    {
        // List nodes recurse into each entry. Every other node is checked as a leaf.
        FLootNodeList<FMetaRequirementData, FMetaChange> listItem = item as FLootNodeList<FMetaRequirementData, FMetaChange>;
        if (listItem != null)
        {
            List<FLootNodeListEntry<FMetaRequirementData, FMetaChange>> items = listItem.Entries;
            foreach (FLootNodeListEntry<FMetaRequirementData, FMetaChange> item2 in items)
            {
                FLootNodeListEntryOr<FMetaRequirementData, FMetaChange> orItem  = item2 as FLootNodeListEntryOr<FMetaRequirementData, FMetaChange>;
                // An OR entry of weight 5 that points straight at a leaf gives that leaf weight 5.
                // A plain entry passes 1.
                GetAllLoots(item2.Node, loots, (orItem != null)? orItem.Weight : 1);
            }
        }
        else
        {
            // Nodes that are neither lists nor string nodes add nothing to the list.
            FMetaLootNodeString item3 = item as FMetaLootNodeString;
            if (item3 != null)
            {
                loots.Add(new FCraftingMetaChangeDesc()
                {
                    MetaChange = item3.Result,
                    Weight = weight
                });
            }
        }
    }
    #endregion
}
