/*
 * A modal dialog that offers to craft one card directly, showing the card, a description and a buy
 * button over a full-screen collider. The constructor derives a crafting item from the card's
 * rarity; every update the button either shows the recipe cost and is enabled only when the player
 * has the materials, or, while a crafting station is active, shows the gem cost to finish that
 * craft now. Pressing it closes the dialog and then starts the recipe, reports missing materials,
 * or opens a finish-now confirmation. While on stage the page shows its own copy of the HUD's
 * resource bar and hides the HUD's one, restoring it on removal.
 */
using System;
using System.Linq;
using TangoMeta;
using TangoSim;
using UnityEngine;
using Assets.Scripts;

#region FPageDirectBuy
public class FPageDirectBuy : FUIPage
{
  protected Vector2 mMargin = new Vector2(8f, 8f);
  private Vector2 mSize = new Vector2(1200f, 700f);
  protected FUICollider mBackgroundCollider;
  protected FNode mDialog;
  protected FSlicedSprite mBackground;
  protected FSlicedSprite mBackgroundBorder;
  protected FUITitleBar mTitleBar;
  protected FLabel mBodyLabel;
  protected FVisCard mCardVis;
  protected FSlicedSprite mShadow;
  protected FUIButton mDirectBuyButton;
  private FSimProtoCard mCard;
  protected FCraftingItem mCraftingItem;
  protected FResourceNode mResourceNode;

  public FPageDirectBuy(string name, FSimProtoCard card) : base(name)
  {
    mCard = card;
    // The crafting item is chosen by the card's rarity plus a fixed offset of 11.
    mCraftingItem = FCraftingItem.Create(mCard.Rarity + 11);
    TransitionDialogInEaseType = GoEaseType.QuadOut;
    TransitionDialogOutEaseType = GoEaseType.QuadInOut;
    TransitionDialogInTime = 0.15f;
    TransitionDialogOutTime = 0.15f;
    TransitionFadeInTime = 0.1f;
    TransitionFadeOutTime = 0.1f;
    TransitionStyle = TransitionStyles.ScalePosition;
    Modal = true;
    SepiaUnder = true;
    mBackgroundCollider = new FUICollider(Name + ".Collider", false);
    mBackgroundCollider.SetParent((FNode) this);
    mBackgroundCollider.AddSignalRelease(new Action<FUICollider, FTouch>(this.HandleScreenColliderTouchRelease));
    mDialog = new FNode(Name + ".Dialog");
    mDialog.SetParent((FNode) this);
    mBackground = new FSlicedSprite(Name + ".DialogBackground", "DialogBackground004.png", -1f);
    mBackground.SetParent(mDialog);

    mDirectBuyButton = FUI.Buttons.AllocateStandardButton2(Name + ".ButtonBuy", HandleBuyButton);
    mDirectBuyButton.SetBackground("SpindleButtonGreen.png");
    mDirectBuyButton.SetParent(mDialog);

    mTitleBar = new FUITitleBar(Name + ".TitleBar");
    mTitleBar.SetTitle(FLoc.GetString("PageDirectBuy.Title"));
    mTitleBar.SetCloseButton(CloseDialog, true);
    mTitleBar.SetParent(mDialog);

    mBodyLabel = new FLabel(this.Name + ".Body", "DefaultStyleLight", FLoc.GetString("PageDirectBuy.Body"), 36f);
    mBodyLabel.Color = FColorNames.Get("UIBody");
    mBodyLabel.SetParent(mDialog);

    mCardVis = new FVisCard(this.Name + ".SelectedCard", null, FVisCard.Modes.Self, FVisCard.DetailModes.Full, false);
    mCardVis.SetParent(mDialog);

    mShadow = new FSlicedSprite(Name + "SelectedCardShadow", "CardShadow.png", -1f);
    mShadow.SetParent(mDialog);
    mShadow.Alpha = 0.6f;

    // The page's own resource bar; it is filled and shown only when it reaches the stage.
    mResourceNode = new FResourceNode(Name + ".ResourceNode", true);
  }


  public override void HandleAddedToStage()
  {
    base.HandleAddedToStage();
    this.LayoutPage();
    this.TransitionIn(this.mDialog);
    // The bar is copied only when the HUD's resource bar and player data both exist; it copies the
    // displayed gold, gem and ink text and then hides the HUD bar by setting its alpha to 0.
    if (mResourceNode != null && FApp.HUD.PageBlade != null && FApp.HUD.PageBlade.ResourceNode != null && FApp.PlayerMeta != null)
    {
      FResourceNode resourceNode = FApp.HUD.PageBlade.ResourceNode;
      mResourceNode.SetDisplayGold(resourceNode.GoldLabel.Text);
      mResourceNode.SetDisplayGems(resourceNode.GemsLabel.Text);
      mResourceNode.SetDisplayInks(resourceNode.InksLabel.Text);
      mResourceNode.SetPlayerLevel(FApp.PlayerMeta.PlayerLevel);
      mResourceNode.HandleNameChanged();
      mResourceNode.HandleGuildDetailsChanged();
      mResourceNode.HandleRankChanged();
      this.mResourceNode.SetParent((FNode) this);
      this.mResourceNode.ClearPosition();
      this.mResourceNode.DockInside((FNode) this, InnerDock.Top, FResourceNode.cResourceNodeSize);
      this.mResourceNode.Layout();
      FApp.HUD.PageBlade.ResourceNode.Alpha = 0.0f;
    }
  }

  public override void HandleRemovedFromStage()
  {
    base.HandleRemovedFromStage();
    // Unparents the page's bar and makes the HUD bar visible again whenever that bar exists.
    if (mResourceNode != null && FApp.HUD.PageBlade != null && FApp.HUD.PageBlade.ResourceNode != null)
    {
      mResourceNode.Unparent();
      FApp.HUD.PageBlade.ResourceNode.Alpha = 1f;
    }
  }

  private void HandleScreenColliderTouchRelease(FUICollider collider, FTouch touch)
  {
    // Tapping outside the dialog closes it only on mobile.
    if (FApp.OnMobile())
      this.TransitionOut(this.mDialog);
  }

  public override void LayoutPage()
  {
    base.LayoutPage();
    mBackgroundCollider.SetSize(Futile.Screen.Size);
    mBackgroundCollider.DockInside((FNode) this, InnerDock.Center, Futile.Screen.Size);
    mDialog.DockInside((FNode) this, InnerDock.Center, mSize);
    mBackground.DockInside(mDialog, InnerDock.Center, mSize);

    Vector2 size1 = new Vector2(this.mSize.x, FUITitleBar.cDefaultHeight);
    this.mTitleBar.Layout(size1);
    this.mTitleBar.DockInside(mDialog, InnerDock.Top, size1, 0f, -mTitleBar.ExteriorMargin);

    mCardVis.SetDetailMode(FVisCard.DetailModes.Full);
    mCardVis.SetSimProtoCard(null, mCard);
    mCardVis.Layout();
    mCardVis.DockInside(this.mDialog, InnerDock.MiddleRight, mCardVis.Size, 96f, -48f);

    // Shadow size scales with the card's size relative to full detail size; at half size the
    // shadow is 18 high and 18 narrower than the card.
    float num = mCardVis.Size.x / FVisCard.cSizeFullDetails.x;
    Vector2 size2 = new Vector2(this.mCardVis.Size.x - 36f * num, 36f * num);
    mShadow.DockInside(this.mCardVis, InnerDock.Bottom, size2);
    mShadow.MoveToBottom();

    // The body text fills the dialog width left of the card, less 160.
    Vector2 size3 = new Vector2(size1.x - this.mCardVis.Size.x - 160f, 190f);
    this.mBodyLabel.DockInside(this.mDialog, InnerDock.TopLeft, size3, -32f, 96f);

    FProtoRecipe protoRecipe = this.mCraftingItem.ProtoRecipe;
    FPlayerMeta playerMeta = FApp.PlayerMeta;
    bool playerHasMaterials = playerMeta.HasMaterialsForRecipe(protoRecipe);
    this.mDirectBuyButton.DockOutside(mBodyLabel, OuterDock.BottomMiddle, new Vector2(306f, 96f + 48f), -24f, -48f);
  }

  private string GetCraftingCost()
  {
    // The recipe cost string, followed, when the item has an egg, by a clock icon and its hatch
    // time; the spacing is only inserted when the cost string is not empty.
    string input = mCraftingItem.ProtoRecipe.GetCraftingItemCostString();
    FProtoEgg protoEgg = this.mCraftingItem.ProtoEgg;
    if (protoEgg != null)
    {
      string str = FGameUtil.LocalizedTimeIntervalToShortString((float) protoEgg.HatchTimeInSeconds, 2, false, 1, 1, 1, 2, 1);
      if (input.Length > 0)
        input += FProtoRecipe.cIngredientSpacing;

      input += string.Format("<image name='Clock.64.png'/> <color name='UIBody'>{0}</color>", (object) str);
    }
    return input;
  }

  protected override void HandleUpdate()
  {
    base.HandleUpdate();
    if (FApp.PlayerMeta == null)
      return;

    if (mResourceNode != null)
      mResourceNode.UpdateValues();
      
    // Only the first active crafting station is considered.
    FCraftingStation playerStation = FApp.PlayerMeta.GetActiveCraftingStations().FirstOrDefault<FCraftingStation>();
    if (playerStation == null)
    {
      mDirectBuyButton.Alpha = 1f;
      mDirectBuyButton.SetText(string.Format("{0}\n{1}", FLoc.GetString("PageDirectBuy.ButtonBuy"), GetCraftingCost()));

      if (this.mCraftingItem.ProtoRecipe != null)
      {
        // The button is enabled only when the player holds the recipe's materials; with no recipe
        // its enabled state is left unchanged.
        this.mDirectBuyButton.Enable(FApp.PlayerMeta.HasMaterialsForRecipe(this.mCraftingItem.ProtoRecipe));
      }
    }
    else
    {
      // While a station is busy the button is dimmed and offers finishing that craft for gems.
      this.mDirectBuyButton.Alpha = 0.8f;
      FProtoEgg protoEggByDbid = FMeta.CraftingManager.GetProtoEggByDBID(playerStation.EggDBID);
      if (protoEggByDbid == null)
        return;
      // Remaining seconds round up and are clamped between 0 and the egg's hatch time; for example
      // 90.2 seconds left gives 91, which a 60-second hatch time caps at 60.
      int secondsRemaining = Mathf.Clamp(Mathf.CeilToInt((float)(playerStation.EndTime - FApp.UtcNow).TotalSeconds), 0, protoEggByDbid.HatchTimeInSeconds);
      int hardLaunchGemCost = playerStation.GetCraftingFastForwardGemCost(FApp.PlayerMeta, secondsRemaining);
      string str = FLoc.Format("Crafting.FinishNowButton", (object) hardLaunchGemCost);
      this.mDirectBuyButton.SetText(str);
    }
  }

  protected void HandleBuyButton(FUIButton button, FTouch touch)
  {
    // The dialog closes before any action, so every outcome below happens after it has started
    // closing.
    this.CloseDialog();
    FPlayerMeta playerMeta = FApp.PlayerMeta;
    if (playerMeta == null)
      return;
    FCraftingStation playerStation = FApp.PlayerMeta.GetActiveCraftingStations().FirstOrDefault<FCraftingStation>();
    if (playerStation == null)
    {
      bool hasMats = playerMeta.HasMaterialsForRecipe(this.mCraftingItem.ProtoRecipe);
      if (hasMats)
      {
        // With no busy station and enough materials, the recipe is started on the crafting item's
        // station for this card.
        FPageCrafting.HandleRecipeButtonPress(this.mCraftingItem.CraftingStation.StationGUID, this.mCraftingItem.ProtoRecipe, this.mCard);
        return;
      }
      FApp.HUD.OpenOkDialog(FLoc.GetString("CraftingStation.NotEnoughMaterials.Title"), FLoc.GetString("CraftingStation.NotEnoughMaterials.Details"), (Action) null, (Action) null, (string) null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
    }
    else
    {
      // The egg lookup only guards against an unknown egg; the confirmation passes the station's
      // GUID to the fast-forward action.
      FProtoEgg craftingFastForwardGemCost = FMeta.CraftingManager.GetProtoEggByDBID(playerStation.EggDBID);
      if (craftingFastForwardGemCost == null)
        return;
      FApp.HUD.OpenCraftingFFDialog(FLoc.GetString("CraftingStation.FinishNowTitle"), string.Empty, FLoc.GetString("YesButton"),
        Assets.Scripts.FCraftingHelper.DoFastForward, FLoc.GetString("CancelButton"),
        (Action<FUICollider>) null, (Action) null, (Action) null, playerStation.StationGUID,
        FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
    }
  }

  protected void CloseDialog()
  {
    FApp.SoundManager.PlaySoundSet("UIButtonClose");
    this.TransitionOut(this.mDialog);
  }
}
#endregion
