/*
 * Drives a tabbed store page that sorts purchasable packs into four modes (chests, gems, gold,
 * campaigns) and shows them in one horizontal scroll grid. The constructor builds one
 * FPageStoreItem per pack from the pack manager lists and keeps them in mItems for the page's
 * lifetime. LayoutContent rebuilds the grid from mItems each time, filtering by the current mode,
 * availability, purchase limits and experiments, and then records where each category starts in
 * the grid. HandleUpdate runs on each update signal while the page is on stage and refreshes items
 * whose state can change over time. A focus item, set by SetFocusItem or by teaching, picks the
 * mode before layout and is scrolled to and flashed after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TangoMeta;
using BXP.Util;


public class FPageStore : FPageTabbed
{
	/// <summary>
	/// Minimum gold for the FTUEBuyChest teaching; with less, BeginTeaching completes that module
	/// at once without showing it.
	/// </summary>
	public const int cFTUEGoldRequirement = 1500;
	/// <summary>
	/// Minimum gold for the FTUESecondBuyChest teaching, checked the same way as
	/// cFTUEGoldRequirement.
	/// </summary>
	public const int cFTUE1GoldRequirement = 2500;

	/// <summary>
	/// Mode ids returned by AddMode in AddTabs. They stay -1 until AddTabs runs, so mode
	/// comparisons match nothing before then.
	/// </summary>
	protected int mModeChests = -1;
	protected int mModeGems = -1;
	protected int mModeGold = -1;
	protected int mModeCampaigns = -1;

	/// <summary>
	/// Last seen value of FIAPManager.IAPInProgress; HandleUpdate compares against it so items are
	/// refreshed only on the update where the purchase state flips.
	/// </summary>
	protected bool mLastFrameIAPInProgress = false;
	/// <summary>
	/// Every store item built by the constructor, in category order chests, special chests, gems,
	/// gold, campaigns. The grid shows a filtered subset, so an index into this list and an index
	/// into the grid are not interchangeable.
	/// </summary>
	protected List<FPageStoreItem> mItems = new List<FPageStoreItem>();

	protected FSlicedSprite mFeatureLockedBackground = null;
	protected FLabel mFeatureLockedLabel = null;

	protected FUIScrollListGrid mItemGrid = null;
	/// <summary>
	/// The GoldVideoReward item, set in the constructor when that pack exists; otherwise it stays
	/// null.
	/// </summary>
	protected FPageStoreItem mFreeGoldItem = null;

	/// <summary>
	/// Grid index where each category's items start, written by UpdateItemIndices after each
	/// layout. The tab handlers ignore clicks while these are still -1, before the first layout.
	/// </summary>
	protected int mPackIndex = -1;
	protected int mGemIndex = -1;
	protected int mGoldIndex = -1;
	protected int mSoloIndex = -1;

	/// <summary>
	/// Whether the starter pack counted as expired on the previous update; a change sets
	/// RefreshLists so the grid is rebuilt.
	/// </summary>
	protected bool mStarterPackExpired = false;

	protected FSlicedSprite mContentsBackground;

	public FPageStore (string name) : base(name, false)
	{
		// The background parents the item grid; the locked-feature view takes it out of mContents
		// and puts it back when unlocked.
		mContentsBackground = new FSlicedSprite(name + ".Background", "FrameLight3.png");
		mContentsBackground.SetParent(mContents);

		mFeatureLockedBackground = new FSlicedSprite(name + ".FeatureLockedBackground", "DialogBackground004.png");
		mFeatureLockedLabel = new FLabel(name + ".FeatureLockedLabel", "DefaultStyle", string.Empty, 48, true, true, false);
		mFeatureLockedLabel.Color = FColorNames.Get("UIBody");

		FocusItem = string.Empty;

		RefreshLists = false;

		mItemGrid = new FUIScrollListGrid("ChestsList", FUIScrollListGrid.Orientations.Horizontal, false);
		mItemGrid.ClipToExtents = true;
		mItemGrid.ItemMargin = new Vector2(0, 0);
		mItemGrid.SetParent(mContentsBackground);
		
		// Set up chest items.
		List<FMetaProtoPack> chestItems = FMetaProtoPackManager.ChestItems;
		for (int i = 0, iMax = chestItems.Count; i < iMax; ++i)
		{
			FPageStoreItem item = new FPageStoreItem(chestItems[i].Name, FPageStoreItem.StoreItemType.cPack);
			item.SetParentContainerCollider(mItemGrid.Collider);
			mItems.Add(item);
		}

		// Special Chest Items
		List<FMetaProtoPack> specialChestItems = FMetaProtoPackManager.SpecialChestItems;
		for (int i = 0, iMax = specialChestItems.Count; i < iMax; ++i)
		{
			FPageStoreItem item = new FPageStoreItem(specialChestItems[i].Name, FPageStoreItem.StoreItemType.cPack);
			item.SetParentContainerCollider(mItemGrid.Collider);
			mItems.Add(item);
		}

		// Set up gems items.
		List<FMetaProtoPack> gemsItems = FMetaProtoPackManager.GemsItems;
		for (int i = 0, iMax = gemsItems.Count; i < iMax; ++i)
		{
			FPageStoreItem item = new FPageStoreItem(gemsItems[i].Name, FPageStoreItem.StoreItemType.cPack);
			item.SetParentContainerCollider(mItemGrid.Collider);
			mItems.Add(item);
		}

		// Set up gold items.
		List<FMetaProtoPack> goldItems = FMetaProtoPackManager.GoldItems;
		for (int i = 0, iMax = goldItems.Count; i < iMax; ++i)
		{
			var storeItemType = FPageStoreItem.StoreItemType.cPack;
			
			// The video reward pack is the only one typed as watch-to-earn. HandleUpdate refreshes
			// items of that type on every update, and FilterWithItemType routes it to the Gold tab
			// by feature unlock rather than by its pack category.
			if (goldItems[i].Name == "GoldVideoReward") {
				// free gold
				storeItemType = FPageStoreItem.StoreItemType.cWatchToEarn;
			}

			var item = new FPageStoreItem(goldItems[i].Name, storeItemType);
			if (goldItems[i].Name == "GoldVideoReward")
			{
				mFreeGoldItem = item;
			} 
			item.SetParentContainerCollider(mItemGrid.Collider);
			mItems.Add(item);
		}

		List<FMetaProtoPack> soloItems = FMetaProtoPackManager.CampaignItems;
		for (int i = 0, iMax = soloItems.Count; i < iMax; ++i)
		{
			FPageStoreItem item = new FPageStoreItem(soloItems[i].Name, FPageStoreItem.StoreItemType.cPack);
			item.SetParentContainerCollider(mItemGrid.Collider);
			mItems.Add(item);
		}
	}

	public bool IsInChests { get { return mMode == mModeChests; } }
	public bool IsInGems { get { return mMode == mModeGems; } }
	public bool IsInGold { get { return mMode == mModeGold; } }
	public bool IsInCampaigns { get { return mMode == mModeCampaigns; } }

	public bool ItemInUse { get; set; }

	public string FocusItem { get; protected set; }

	/// <summary>
	/// Hides the tabs and the item area and shows a centered panel about the lock. A level above
	/// the highest player level cannot be reached by levelling, so the release text replaces the
	/// level; e.g. with MaxLevel 50, level 51 gives the release text and level 12 gives the
	/// level-12 text.
	/// </summary>
	protected void TurnOnFeatureLockedLabel(int lockedUntilLevel)
	{
		ShowTabs(false);

		mContentsBackground.Unparent();

		mFeatureLockedBackground.DockInside(mContents, InnerDock.Center, 1024, 256);
		mFeatureLockedBackground.SetParent(mContents);

		if (lockedUntilLevel > FMetaProtoPlayerLevelManager.MaxLevel) {
			mFeatureLockedLabel.Text = FLoc.Format("PageBlade.FeatureLockedRelease");
		} else {
			mFeatureLockedLabel.Text = FLoc.Format("PageBlade.FeatureLockedUntilLevel", lockedUntilLevel);
		}
		mFeatureLockedLabel.DockInside(mFeatureLockedBackground, InnerDock.Center, 1024, 256);
		mFeatureLockedLabel.SetParent(mFeatureLockedBackground);
	}

	/// <summary>
	/// Undoes TurnOnFeatureLockedLabel. LayoutContent calls it on every unlocked layout, so it runs
	/// even when the lock was never shown.
	/// </summary>
	protected void TurnOffFeatureLockedLabel()
	{
		ShowTabs(true);

		mContentsBackground.SetParent(mContents);

		mFeatureLockedBackground.Unparent();
	}

	/// <summary>
	/// Clears the flash on the previous focus item, switches to the mode holding the new one, then
	/// lays out with the focus steps around LayoutContent. Passing null or empty clears the focus;
	/// the mode then stays as it is and nothing is flashed.
	/// </summary>
	public void SetFocusItem(string packName)
	{
		if (!string.IsNullOrEmpty(FocusItem))
		{
			var si = GetStoreItemById(FocusItem);
			if (si != null)
				si.ClearFlash();
		}

		FocusItem = packName;

		var item = GetStoreItemById(FocusItem);
		if (item != null)
			SetMode(FindModeWithItem(item), true);

		RefreshAllItems();

		ForceFocusItem1();

		LayoutContent();

		ForceFocusItem2();
	}

	public bool RefreshLists { get; set; }

	/// <summary>
	/// The chests tab always starts at grid index 0, so it scrolls fully left; the other tab
	/// handlers scroll to their start index from UpdateItemIndices.
	/// </summary>
	protected void HandleButtonPack(FUIButton button, FTouch touch)
	{
		if (mPackIndex >= 0)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			mItemGrid.StopMovement();
			mItemGrid.ScrollToLeft();
			SetMode(mModeChests, false);
		}
	}
	
	protected void HandleButtonGems(FUIButton button, FTouch touch)
	{
		if (mGemIndex >= 0)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			mItemGrid.StopMovement();
			mItemGrid.ScrollIndexToLeft(mGemIndex);
			SetMode(mModeGems, false);
		}
	}

	protected void HandleButtonGold(FUIButton button, FTouch touch)
	{
		if (mGoldIndex >= 0)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			mItemGrid.StopMovement();
			mItemGrid.ScrollIndexToLeft(mGoldIndex);
			SetMode(mModeGold, false);
		}
	}

	protected void HandleButtonSolo(FUIButton button, FTouch touch)
	{
		if (mSoloIndex >= 0)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			mItemGrid.StopMovement();
			mItemGrid.ScrollIndexToLeft(mSoloIndex);
			SetMode(mModeCampaigns, false);
		}
	}

	/// <summary>
	/// Registers the four modes and their tab buttons, keeping each mode id so the IsIn properties,
	/// filters and handlers can compare against mMode. Chests is the default mode.
	/// </summary>
	protected override void AddTabs()
	{
		Vector2 sizeIcon = new Vector2(80f, 80f);

		mModeChests = AddMode("Chests");
		mModeGems = AddMode("Gems");
		mModeGold = AddMode("Gold");
		mModeCampaigns = AddMode("Campaigns");

		// Button set up.
		FPageTabbedTab buttonTab;
		
		buttonTab = AllocateTabButton("PageStore.PackButton", mModeChests, HandleButtonPack);
		buttonTab.SetTextJustify(Sides.Left, Sides.Bottom);
		buttonTab.SetTextOffset(16, -2f);
		buttonTab.SetSprite("CardPack001.png", sizeIcon, 8, 0, true);
		mButtonTabs.Add(buttonTab);

		buttonTab = AllocateTabButton("PageStore.GemsButton", mModeGems, HandleButtonGems);
		buttonTab.SetTextJustify(Sides.Left, Sides.Bottom);
		buttonTab.SetTextOffset(16, -2f);
		buttonTab.SetSprite("IconGems.64.png", sizeIcon, 8, 0, true);
		mButtonTabs.Add(buttonTab);

		buttonTab = AllocateTabButton("PageStore.GoldButton", mModeGold, HandleButtonGold);
		buttonTab.SetTextJustify(Sides.Left, Sides.Bottom);
		buttonTab.SetTextOffset(24, -2f);
		buttonTab.SetSprite("IconGold.64.png", sizeIcon, 8, 0, true);
		mButtonTabs.Add(buttonTab);

		buttonTab = AllocateTabButton("PageStore.SoloButton", mModeCampaigns, HandleButtonSolo);
		buttonTab.SetTextJustify(Sides.Left, Sides.Bottom);
		buttonTab.SetTextOffset(0f, -2f);
		buttonTab.SetSprite("SpindleButtonSolo.png", sizeIcon, 8, 0, true);
		mButtonTabs.Add(buttonTab);

		mDefaultMode = mModeChests;

		FinishAddTabs(null, 304f, 96f);
	}

	/// <summary>
	/// Only starter packs can expire. They are invalid with no player meta, or when an expiration
	/// is set and the current UTC time has reached it; an unset expiration (DateTime.MinValue)
	/// leaves them valid. Any other pack name is valid.
	/// </summary>
	protected bool ValidForExpiration(string packName)
	{
		if (packName.Contains("StarterPack"))
		{
			// if you don't have a metaManager or a playermeta, you can't purchase starter packs!
			if (FApp.PlayerMeta == null || (FApp.PlayerMeta.StarterPackExpiration != DateTime.MinValue && (DateTime.UtcNow >= FApp.PlayerMeta.StarterPackExpiration)))
				return false;
		}

		return true;
	}

	/// <summary>
	/// Focus mode is forced before tabs and content are laid out, and scrolling to the focus item
	/// happens only after the grid is rebuilt.
	/// </summary>
	protected override void OnSetMode(int prevMode, int currentMode)
	{
		ForceFocusItem1();

		LayoutTabs();

		LayoutContent();

		ForceFocusItem2();
	}

	protected override void OnPlayerMetaStateReceived ()
	{
		base.OnPlayerMetaStateReceived ();

		RefreshAllItems();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		RefreshAllItems();

		// Removing each handler before adding it keeps a single subscription when the page is
		// added to the stage more than once; HandleRemovedFromStage removes them again.
		Futile.Instance.SignalUpdate -= HandleUpdate;
		Futile.Instance.SignalUpdate += HandleUpdate;

		ForceFocusItem1();

		LayoutContent();

		ForceFocusItem2();

		FApp.MetaConnection.ConnectedEvent -= OnConnected;
		FApp.MetaConnection.ConnectedEvent += OnConnected;
		FApp.MetaConnection.LostConnectionEvent -= OnLostConnection;
		FApp.MetaConnection.LostConnectionEvent += OnLostConnection;
		FMetaManagerClient.AddConcernLevelChangedHandler(OnConcernLevelChanged);

		ItemInUse = false;

		// The store view is reported only while the player has not yet viewed it, and only when
		// the PageStore feature is available.
		if (FApp.PlayerMeta != null)
		{
			if (!FApp.PlayerMeta.HasUIViewedQuest("PageStore") && FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.PageStore))
				FApp.MetaManager.CallUIViewed("PageStore", null);
		}		
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		// During teaching the grid is held still and scrolling disabled; scrolling is enabled
		// again on the first update after teaching ends.
		if (IsTeaching)
		{
			mItemGrid.StopMovement();
		}

		mItemGrid.CanScrollX = !IsTeaching;
		mItemGrid.CanScrollY = !IsTeaching;

		// Handle expiring starter packs.
		var check = FApp.PlayerMeta == null || FApp.PlayerMeta.StarterPackExpiration == DateTime.MinValue || (DateTime.UtcNow >= FApp.PlayerMeta.StarterPackExpiration);
		// Here an unset expiration also counts as expired. A flip of this value in either
		// direction forces a grid rebuild in this same update.
		if (check != mStarterPackExpired)
		{
			RefreshLists = true;
			mStarterPackExpired = check;
		}

		if (RefreshLists)
		{
			LayoutContent();
			RefreshLists = false;
		}

		// While a starter pack may be on offer, its items are refreshed on every update; GemPass
		// items are likewise refreshed every update while the player holds a gem pass.
		if (!mStarterPackExpired)
		{
			for (int i = 0, iMax = mItems.Count; i < iMax; ++i)
			{
				if (mItems[i].ID.Contains("StarterPack"))
					mItems[i].RefreshItem();
			}
		}

		if (FApp.PlayerMeta != null && FApp.PlayerMeta.HasGemPass())
		{
			for (int i = 0, iMax = mItems.Count; i < iMax; ++i)
			{
				if (mItems[i].ID.Contains("GemPass"))
					mItems[i].RefreshItem();
			}
		}

		// Handle chaning IAP in progress state while the page is open.
		bool bIAPInProgress = FIAPManager.IAPInProgress;
		// Refreshes all items once when an IAP starts or finishes, not on every update while it
		// runs.
		if (bIAPInProgress != mLastFrameIAPInProgress)
		{
			for (int i = 0, iMax = mItems.Count; i < iMax; ++i)
				mItems[i].RefreshItem();
		}
		mLastFrameIAPInProgress = bIAPInProgress;

		// Watch-to-earn items are refreshed on every update regardless of other state.
		for (int i = 0; i < mItems.Count; i++) {
			if (mItems[i].ItemType == FPageStoreItem.StoreItemType.cWatchToEarn) {
				mItems[i].RefreshItem();
			}
		}
	}
	
	public void RefreshAllItems()
	{
		for (int i = 0, iMax = mItems.Count; i < iMax; ++i)
			mItems[i].RefreshItem();
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		Futile.Instance.SignalUpdate -= HandleUpdate;

		FApp.MetaConnection.ConnectedEvent -= OnConnected;
		FApp.MetaConnection.LostConnectionEvent -= OnLostConnection;
		FMetaManagerClient.RemoveConcernLevelChangedHandler(OnConcernLevelChanged);
	}

	/// <summary>
	/// Rebuilds the grid for the current mode. When the Store feature is locked only the lock panel
	/// is shown. With no player meta the background is sized but the grid keeps whatever items it
	/// held. Otherwise each item in mItems is re-tested and the survivors added in mItems order, so
	/// grid order follows category order.
	/// </summary>
	protected override void LayoutContent()
	{
		base.LayoutContent();

		var gateLocked = false;
		var gateLevel = -1;

		// Feature Locked Entirely
		if (!FVisPlayerFeatureHelper.GetFeatureAvailable(PlayerFeatures.Store))
		{
			gateLocked = true;
			gateLevel = FVisPlayerFeatureHelper.GetFeatureLockedLevel(PlayerFeatures.Store);
		}

		// Handle Feature Locked
		if (gateLocked)
		{
			TurnOnFeatureLockedLabel(gateLevel);
			return;
		}

		TurnOffFeatureLockedLabel();

		// The container is 72 units narrower than the contents and cGridScale times its height.
		// Its vertical offset scales 72 by contents height over cDefaultContentsHeight and is
		// floored; e.g. height 540 against a default of 720 gives 54.
		Vector2 containerSize = new Vector2(mContentsSize.x - 72f, mContentsSize.y * cGridScale);
		mContentsBackground.DockInside(mContents, InnerDock.Center, containerSize, 0, Mathf.Floor(72f * mContentsSize.y / cDefaultContentsHeight));

		FPlayerMeta meta = FApp.PlayerMeta;
		if (meta == null)
			return;

		var itemLayoutMargin = new Vector2(4f, 4f);
		Vector2 itemSize = new Vector2(containerSize.x - itemLayoutMargin.x, containerSize.y - itemLayoutMargin.y);
		// Detail width is 0.62857143 of the item height, e.g. an item 350 high gives 220 wide.
		Vector2 idealDetailSize = new Vector2(0.62857143f * itemSize.y, itemSize.y);
		Vector2 cellMarginSize = new Vector2(itemSize.x, 32);
		
		// Items are only detached from the grid; they remain in mItems and are re-added below if
		// they pass the filters.
		mItemGrid.RemoveItems(false);

		for (int i = 0; i < mItems.Count; i++) {
			string itemName = mItems[i].ID;
			FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(itemName);
			if (protoPack == null)
				continue;

			// 없어졌으면 안보여줌..
			if (ValidForExpiration(itemName) == false)
				continue;

			// A PurchaseLimit of 0 or less means no limit. Otherwise the pack is hidden once the
			// player's bought count reaches the limit, e.g. limit 1 with one bought hides it.
			if (protoPack.PurchaseLimit > 0 && FApp.MetaManager.GetStatsManager ().PlayerStatsReadable.CardPacksBought.ContainsKey(itemName) &&
				FApp.MetaManager.GetStatsManager ().PlayerStatsReadable.CardPacksBought [itemName] >= protoPack.PurchaseLimit)
				continue;

			if (FilterItemWithMode(mItems[i], mMode) == false)
				continue;

			// 비디오 보상을 조건에 따라 Block되도록 함.
			if (mItems [i].Name == "GoldVideoReward" && meta.IsPlayerFeatureUnlocked(PlayerFeatures.GoldVideoReward) == false)
				continue;

			// Filter out ones that aren't supposed to be in the store
			FExperimentVariant variant = meta.GetExperimentVariant(FMetaProtoPack.GetExperimentNameForStoreItemAvailable(itemName));
			// Packs without an availability experiment are shown. With one, the variant value
			// decides, and a value that cannot be read counts as available.
			if (variant != null)
			{
				bool storeItemAvailable;
				if (!variant.GetVariantValue(out storeItemAvailable, true))
					storeItemAvailable = true;

				if (!storeItemAvailable)
					continue;
			}
			mItemGrid.AddItem(mItems[i]);
		}
		
		mItemGrid.DockInside(mContentsBackground, InnerDock.Center, itemSize, 0, 0);
		mItemGrid.UpdateSizes(itemSize, idealDetailSize, cellMarginSize);
		mItemGrid.LayoutListContents(true, false);
		// After a rebuild the grid starts at the left; any focus scrolling happens afterwards in
		// ForceFocusItem2.
		mItemGrid.ScrollToLeft();

		// Find start and ends of our categories.
		UpdateItemIndices();
	}
	
	/// <summary>
	/// Chests mode accepts both chest categories; each other mode accepts its single category. A
	/// mode of -1 or any other value accepts nothing.
	/// </summary>
	protected bool FilterItemWithMode(FUIScrollListItem item, int mode)
	{
		if (mode == mModeChests) {
			if (FilterWithItemType(item, "Chests") || FilterWithItemType(item, "SpecialChests")){
				return true;
			}
		}
		if (mode == mModeGems && FilterWithItemType(item, "Gems")) {
			return true;
		}
		if (mode == mModeGold && FilterWithItemType(item, "Gold")) {
			return true;
		}
		if (mode == mModeCampaigns && FilterWithItemType(item, "Campaign")) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// True when the item belongs to the given category. The video reward is handled first: it
	/// belongs to Gold only while its feature is unlocked, and its pack category is not consulted.
	/// </summary>
	protected bool FilterWithItemType(FUIScrollListItem item, string type)
	{
		FPageStoreItem storeItem = item as FPageStoreItem;
		if (storeItem == null)
			return false;

		if (storeItem.ItemType == FPageStoreItem.StoreItemType.cWatchToEarn && storeItem.Name == "GoldVideoReward" && type == "Gold") {
			if (FApp.PlayerMeta != null && FApp.PlayerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.GoldVideoReward)) {
				return true;
			}
			return false;
		}

		FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(storeItem.ID);
		if (protoPack == null)
			return false;

		if (protoPack.StoreCategory != type)
			return false;
		
		return true;
	}

	/// <summary>
	/// The grid holds only the current mode's items, so each category outside it counts zero. E.g.
	/// in Chests mode with 3 chests and 1 special chest, mPackIndex is 0 and the gem, gold and solo
	/// indices are all 4.
	/// </summary>
	protected void UpdateItemIndices()
	{
		int index = 0;
		mPackIndex = index;
		index += mItemGrid.ListItems.Count(i => FilterWithItemType(i, "Chests"));
		index += mItemGrid.ListItems.Count(i => FilterWithItemType(i, "SpecialChests"));
		mGemIndex = index;
		index += mItemGrid.ListItems.Count(i => FilterWithItemType(i, "Gems"));
		mGoldIndex = index;
		index += mItemGrid.ListItems.Count(i => FilterWithItemType(i, "Gold"));
		mSoloIndex = index;
		index += mItemGrid.ListItems.Count(i => FilterWithItemType(i, "Campaign"));
	}

	/// <summary>
	/// Does nothing unless FocusItem names a known pack with a non-empty category. It assigns mMode
	/// directly instead of going through SetMode.
	/// </summary>
	protected void ForceFocusItem1()
	{
		if (string.IsNullOrEmpty(FocusItem))
		{
			return;
		}

		var protoPack = FMetaProtoPackManager.GetProtoPack(FocusItem);
		if (protoPack == null)
		{
			return;
		}

		string prevMode = protoPack.StoreCategory;
		if (string.IsNullOrEmpty(prevMode))
		{
			return;
		}

		// A focused pack with a category forces the mode of its category, or Chests when no tab matches.
		// ForceFocusItem2 must run after LayoutContent, because scrolling needs the grid that the
		// layout rebuilds.
		int focusMode = FindModeWithItem(GetStoreItemById(FocusItem));
		mMode = focusMode >= 0 ? focusMode : mModeChests;
	}

	/// <summary>
	/// Applies the same checks as ForceFocusItem1, then scrolls to and flashes the focus item in
	/// the freshly built grid.
	/// </summary>
	protected void ForceFocusItem2()
	{
		if (string.IsNullOrEmpty(FocusItem))
		{
			return;
		}

		var protoPack = FMetaProtoPackManager.GetProtoPack(FocusItem);
		if (protoPack == null)
		{
			return;
		}

		string prevMode = protoPack.StoreCategory;
		if (string.IsNullOrEmpty(prevMode))
		{
			return;
		}

		ScrollToStoreItem(FocusItem);
	}

	/// <summary>
	/// Matches by ID; the first match in mItems wins, or null when none matches.
	/// </summary>
	private FPageStoreItem GetStoreItemById(string id)
	{
		for(int i = 0, imax = mItems.Count; i < imax; ++i)
		{
			var si = mItems[i];
			if (si != null && si.ID == id)
				return si;
		}

		return null;
	}

	/// <summary>
	/// Matches by Name, not ID, and returns the position in mItems, not in the grid.
	/// </summary>
	protected bool FindIndexForStoreItem(string packName, out int outItemIndexInList, out FPageStoreItem outStoreItem)
	{
		for (int i = 0; i < mItems.Count; i++)
		{
			FPageStoreItem item = mItems[i];
			if (item == null || item.Name != packName)
				continue;

			outItemIndexInList = i;
			outStoreItem = item;
			return true;
		}

		outItemIndexInList = -1;
		outStoreItem = null;
		return false;
	}

	/// <summary>
	/// Connection and concern-level changes only refresh item contents; they do not rebuild the
	/// grid.
	/// </summary>
	protected void OnConnected(FTangoSession session)
	{
		RefreshAllItems();
	}

	protected void OnLostConnection()
	{
		RefreshAllItems();
	}

	protected void OnConcernLevelChanged()
	{
		RefreshAllItems();
	}

	public FPageStoreItem GetItem(string ID)
	{
		return mItems.FirstOrDefault(i => i.ID == ID);
	}

	/// <summary>
	/// Both FTUE modules rely on FocusItem naming an item in mItems before the call, since its buy
	/// button becomes the click target. When there is no player meta or gold is short, teaching is
	/// completed and the callback run here, and the base BeginTeaching is not reached. Any other
	/// module name goes straight to the base.
	/// </summary>
	public override void BeginTeaching(string module, System.Action completeAction = null)
	{
		if (mIsTeaching)
		{
			return;
		}

		switch (module)
		{
		case "FTUEBuyChest":
		{
			if (FApp.PlayerMeta == null || FApp.PlayerMeta.Gold < cFTUEGoldRequirement)
			{
				CompleteTeaching();

				if (completeAction != null)
				{
					completeAction();
				}

				return;
			}
			
			FPageStoreItem item = GetStoreItemById(FocusItem);

			AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("Store.FTUEBuyChest.Teach001.Dialogue"));
			AddTeachClick(item.BuyButton, item.BuyButton.Collider, FLoc.GetString("Store.FTUEBuyChest.Teach002.Objective"));
			AddTeachDialogueClose();
		} break;
		case "FTUESecondBuyChest":
		{
			if (FApp.PlayerMeta == null || FApp.PlayerMeta.Gold < cFTUE1GoldRequirement)
			{
				CompleteTeaching();
				
				if (completeAction != null)
				{
					completeAction();
				}
				
				return;
			}

			FPageStoreItem item = GetStoreItemById(FocusItem);

			AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("Store.FTUESecondBuyChest.Teach001.Dialogue"));
			AddTeachClick(item.BuyButton, item.BuyButton.Collider, FLoc.GetString("Store.FTUESecondBuyChest.Teach002.Objective"));
			AddTeachDialogueClose();
		} break;
		}

		base.BeginTeaching(module, completeAction);
	}

	public override void CompleteTeaching()
	{
		// Clearing the focus item removes its flash and stops focus-driven mode forcing in later
		// layouts.
		SetFocusItem(null);
		base.CompleteTeaching();
	}

	/// <summary>
	/// Finds the first item with this Name that has a pack and reports its index in mItems, usable
	/// with TrySellItem, and whether the pack allows purchase. Returns false with -1 when nothing
	/// matches or there is no player meta.
	/// </summary>
	public bool CanPurchase(string name, out int itemID)
	{
		for (int i = 0; i < mItems.Count; i++)
		{
			if (mItems[i] != null && mItems[i].Name == name)
			{
				var item = FMetaProtoPackManager.GetProtoPack(mItems[i].ID);

				if (item != null && FApp.PlayerMeta != null)
				{
					itemID = i;
					return item.CanPurchase(FApp.PlayerMeta);
				}
			}
		}

		itemID = -1;
		return false;
	}

	/// <summary>
	/// Returns the buy button text of the first item with this Name, or an empty string when none
	/// matches.
	/// </summary>
	public string GetCostString(string name)
	{
		string cost = string.Empty;

		for (int i = 0; i < mItems.Count; i++)
		{
			if (mItems[i] != null && mItems[i].Name == name)
			{
				cost = mItems[i].BuyButton.Text;
				break;
			}
		}

		return cost;
	}

	/// <summary>
	/// Searches only the items now in the grid, so only the current mode's packs. Each pack's loot
	/// table is evaluated with the generic random source, looking for a crafting station change
	/// with this DBID. The returned index is a grid index, for TryShowHintDialog. A match on a pack
	/// above the player's level ends the search with false.
	/// </summary>
	public bool CanPurchasePet(uint DBID, out int itemID)
	{
		for (int i=0; i < mItemGrid.ListItems.Count; i++)
		{
			FPageStoreItem item = mItemGrid.GetItem(i) as FPageStoreItem;
			if (item != null && item.ItemType == FPageStoreItem.StoreItemType.cPack)
			{
				FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(item.ID);
				FMetaLootTable itemLootTable = FMeta.LootTableManager.GetLootTable(protoPack.LootTableName);

				FMetaRequirementData requirementData = new FMetaRequirementData();
				List<FMetaChange> outputList = new List<FMetaChange>();

				requirementData.PlayerMeta = FApp.MetaManager.GetPlayerMeta();
				requirementData.PlayerStats = FApp.MetaManager.GetStatsManager().PlayerStatsReadable;

				itemLootTable.Evaluate(requirementData, outputList, FRandom.Generic);

				foreach (FMetaChange output in outputList)
				{
					string str = output.GetLootString();
					if (str.Contains("CraftingStation.Earn"))
					{
						FMetaChangeCraftingStation change = output as FMetaChangeCraftingStation;
						if (change != null)
						{
							if (change.CraftingStationDBID == DBID)
							{
								if (protoPack.UnlockedAtLevel > 0 && FApp.PlayerMeta != null && FApp.PlayerMeta.PlayerLevel < protoPack.UnlockedAtLevel)
								{
									itemID = -1;
									return false;
								}

								itemID = i;
								return true;
							}
						}
					}
				}
			}
		}

		itemID = -1;
		return false;
	}

	/// <summary>
	/// Maps a pack's category to its tab mode; returns -1 for a null item, an unknown pack or a
	/// category with no tab.
	/// </summary>
	protected int FindModeWithItem(FPageStoreItem item)
	{
		if (item == null)
			return -1;

		var item2 = FMetaProtoPackManager.GetProtoPack(item.ID);
		if (item2 == null)
			return -1;

		if (item2.StoreCategory == "Chests" || item2.StoreCategory == "SpecialChests")
			return mModeChests;

		if (item2.StoreCategory == "Gems")
			return mModeGems;

		if (item2.StoreCategory == "Gold")
			return mModeGold;

		if (item2.StoreCategory == "Campaign")
			return mModeCampaigns;

		return -1;
	}

	/// <summary>
	/// itemIndex indexes mItems, as CanPurchase returns. Switches to the item's mode, then presses
	/// its buy button.
	/// </summary>
	public void TrySellItem(int itemIndex)
	{
		FPageStoreItem item = mItems[itemIndex];
		if (item != null)
		{
			SetMode(FindModeWithItem(item), true);
			item.SimulateClickBuyButton();
		}
	}

	/// <summary>
	/// itemIndex indexes the grid, as CanPurchasePet returns; the grid is scrolled to it before the
	/// hint button is pressed.
	/// </summary>
	public void TryShowHintDialog(int itemIndex)
	{
		FPageStoreItem item = mItemGrid.GetItem(itemIndex) as FPageStoreItem;
		if (item != null)
		{
			mItemGrid.ScrollToIndex(itemIndex, false);
			item.SimulateClickHintButton();
		}
	}

	/// <summary>
	/// The match is found by Name in mItems and its position in the grid gives the scroll target.
	/// The flash stays until SetFocusItem clears it.
	/// </summary>
	public void ScrollToStoreItem(string itemID)
	{
		int index = -1;
		FPageStoreItem itemMatch = null;

		if (FindIndexForStoreItem(itemID, out index, out itemMatch))
		{
			mItemGrid.StopMovement();

			// Subtracting two leaves a couple of cells to the left of the match, so the flashed
			// item does not sit at the very edge. The index is the match's cell in the filtered grid.
			mItemGrid.ScrollToIndex(mItemGrid.ListItems.IndexOf(itemMatch) - 2, false);
			itemMatch.Flash();
		}
	}
}
