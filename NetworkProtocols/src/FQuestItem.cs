/*
 * Shows one quest as a poster-style card and drives its lifecycle: empty, cooldown, active,
 * complete, redeeming and swapping to the next quest. The card stores only quest database IDs, and
 * the Quest and NextQuest getters look the live quest up in the player meta on every access, so a
 * card always reflects current server-side state. SetQuest decides which child nodes are attached
 * for the current state, Layout sizes them from the card size, and the per-frame update registered
 * while on stage refreshes timers and spawns reward projectiles after a redeem. Button handlers
 * send meta commands or navigate pages, and the dissolve and arrive effects sequence the swap to a
 * new quest using the IsSwapping and IsWaitingArrival flags.
 */
using System;
using System.Collections.Generic;

using Tango.Shared.Ext;
using TangoMeta;
using TangoSim;

using UnityEngine;

/// <summary>
/// Visibility is handled by attaching and detaching children with SetParent and Unparent rather
/// than by hiding them, so every state branch in SetQuest must both attach what it needs and detach
/// what the other states attached.
/// </summary>
public class FQuestItem : FNode
{
    /// <summary>
    /// This class only ever clears this flag, when the arrive scale tween finishes or when
    /// RemoveSwappingFXs cancels a swap.
    /// </summary>
    public bool IsSwapping;
    /// <summary>
    /// Set true when a redeem-driven dissolve has finished and a new quest has been requested;
    /// cleared by DoRewardAnimation and RemoveSwappingFXs.
    /// </summary>
    public bool IsWaitingArrival;

    /// <summary>
    /// Poster used for active and complete quests; the cooldown poster below is used for the empty
    /// and cooldown states, and SetQuest attaches only one of the two.
    /// </summary>
    protected FSprite mBackground;
    protected FSprite mCooldownBackground;

    /// <summary>
    /// Groups the reward icon and its quantity label so both can be docked and detached as one
    /// unit.
    /// </summary>
    protected FNode mRewardsNode;

    protected FNode mQuestNode;
    protected FLabel mTitle;
    protected FLabel mDetails;
    protected FSprite mRewardIcon;
    protected FSprite mCompletedRewardIcon;

    /// <summary>
    /// Not attached in the constructor; SetQuest attaches it only when the quest has wax-sealed
    /// text, and a successful redeem detaches it.
    /// </summary>
    protected FNode mWaxSealedNode;
    protected FSprite mWaxSealedIcon;
    protected FLabel mWaxSealedText;

    protected FLabel mRewardText;
    protected FLabel mProgressText;
    protected FUIProgressBar mProgress;
    protected FLabel mQuestCooldown;
    protected FSprite mQuestCooldownIcon;

    protected FUIButton mPlayButton;
    protected FUIButton mGoToButton;
    protected FSprite mNewPlayHintBackground;
    protected FLabel mNewPlayHintText;
    protected FSprite mNewGoToHintBackground;
    protected FLabel mNewGoToHintText;
    protected FSprite mNewRedeemHintBackground;
    protected FLabel mNewRedeemHintText;
    protected FUIButton mCancelButton;
    protected FUIButton mRedeemButton;
    protected FUIButton mSkipButton;

    /// <summary>
    /// True only while AnimateProgress is tweening; UpdateAnimation rewrites the progress text only
    /// while this is set.
    /// </summary>
    protected bool mProgressBarTweening;
    /// <summary>
    /// Set after a successful redeem and reset by SetQuest; it enables projectile spawning in
    /// HandleUpdate and stops the cooldown branch from requesting a new quest mid-redeem.
    /// </summary>
    protected bool mRedeeming;
    protected bool mRedeemAnimating;
    protected string mRewardResourceName;
    /// <summary>
    /// Cap on projectiles for one redeem, equal to the absolute reward quantity; a 25 gold reward
    /// allows up to 25, though the 0.5 second spawn window usually ends first.
    /// </summary>
    protected int mNumberProjectilesToSpawn;
    protected int mNumberProjectilesSpawned;
    protected float mProjectileStartTime;
    protected float mLastProjectileSpawn;
    /// <summary>
    /// Player's Gold or Gems balance read in the redeem callback; SpawnRewardProjectile sets the
    /// HUD counter to this value minus RewardQuantity.
    /// </summary>
    protected int mEndQuantity;


    /// <summary>
    /// Effect nodes below are recreated each time their effect starts, with any previous instance
    /// cleaned up first so only one of each exists.
    /// </summary>
    protected FGameObjectNode mRewardFX;
    protected FGameObjectNode mButtonReadyLoopFX;
    protected FGameObjectNode mButtonReadyPressFX;
    protected FGameObjectNode mQuestDissolveAboveFX;
    protected FGameObjectNode mQuestDissolveUnderFX;
    protected FGameObjectNode mQuestArriveAboveFX;
    protected FGameObjectNode mQuestArriveUnderFX;

    /// <summary>
    /// Base spacing unit; offsets are multiples of it, so cMargin * 6 narrows a width by 48 and
    /// cMargin * 4.5f shifts by 36.
    /// </summary>
    protected static float cMargin = 8f;

    /// <summary>
    /// Base reward icon size, scaled by 1.3, 1.8 or 2 depending on the layout case.
    /// </summary>
    protected Vector2 mRewardIconSize = new Vector2(96,96);

    /// <summary>
    /// -1 is written whenever the card is cleared; the Quest getter resolves this ID on each read.
    /// </summary>
    protected int mQuestDBID = -1;
    protected int mNextQuestDBID = -1;
    #region accessor
    public Vector2 Size { get; protected set; }
    /// <summary>
    /// True whenever Quest resolves to null, which covers both a cleared card and missing player
    /// meta.
    /// </summary>
    public bool IsAvailable { get { return Quest == null; } }
    public bool IsRedeeming { get { return mRedeeming; } }

    /// <summary>
    /// For a 440 wide card this gives a 264 by 64 progress bar.
    /// </summary>
    protected Vector2 mProgressSize { get { return new Vector2(Size.x * 0.6f, 64f); } }
    protected Vector2 mRewardTitleSize { get { return new Vector2(Size.x * 0.38f, 64f); } }

    public FUIButton PlayButton { get { return mPlayButton; } }
    public FUIButton GoToButton { get { return mGoToButton; } }

    /// <summary>
    /// Prev and Curr hold the start and target values of the progress tween; AnimateProgress tweens
    /// CurrAnimateProgress by its string name, so a rename must also change that string.
    /// </summary>
    public float PrevAnimateProgress { get; set; }
    public float CurrAnimateProgress { get; set; }
    protected float MaxAnimateProgress { get; set; }
    public int RewardQuantity { get; set; }

    public FNode QuestNode { get { return mQuestNode; } }
    public FUIButton RedeemButton { get { return mRedeemButton; } }

    // Returns Quest might be null
    public FQuest Quest
    {
        // Returns null with no player meta; otherwise each read is a fresh lookup, so methods that
        // read Quest repeatedly perform a lookup every time.
        get
        {
            if (FApp.PlayerMeta == null)
            {
                return null;
            }

            return FApp.PlayerMeta.Quests.GetQuestByDBID(mQuestDBID);
        }
    }
    /// <summary>
    /// Resolves the ID stored by SetNextQuest; SetQuest resets that ID to -1.
    /// </summary>
    public FQuest NextQuest
    {
        get
        {
            if (FApp.PlayerMeta == null)
            {
                return null;
            }

            return FApp.PlayerMeta.Quests.GetQuestByDBID(mNextQuestDBID);
        }
    }
    #endregion

    #region Init / Layout
    /// <summary>
    /// Builds every child node once and attaches nearly all of them to mQuestNode; the wax seal
    /// node is left detached. SetQuest later detaches what the current state does not need, and
    /// Layout positions everything.
    /// </summary>
    public FQuestItem()
    {
        // Setup nodes for pass 1
        mQuestNode = new FNode("QuestNode");
        mQuestNode.SetParent(this);

        // Layout docks both posters larger than the card so the art overhangs its edges.
        mBackground = new FSprite("QuestItemBG", "PosterQuestActive.png"); //Dock: Middle Image: 440 x 700
        mBackground.SetParent(mQuestNode);

        mCooldownBackground = new FSprite("QuestItemCDBG", "PosterQuestInactive.png"); //Dock: Middle Image: 440 x 700
        mCooldownBackground.SetParent(mQuestNode);

        // Placeholder title until SetQuest writes the quest's localized title.
        mTitle = new FLabel("QuestItemName", "DefaultStyle", FLoc.GetString("NoQuest.Title"), 48f, true, true, false); //Dock: Top NOTE: Dependent on width of list
        mTitle.Color = FUI.Colors.UITitle;
        mTitle.SetParent(mQuestNode);

        mDetails = new FLabel("QuestItemDetails", "DefaultStyleLight", string.Empty, 36f, true, true, false); //Dock: Top  NOTE: Dependent on the width of list
        mDetails.Color = FColorNames.Get("UIBody");
        mDetails.Wrap = true;
        mDetails.JustificationY = FNode.Sides.Hi;
        mDetails.SetParent(mQuestNode);

        mProgress = new FUIProgressBar("ProgressBar", "ProgressBack2.png", "Progress2.png", "Progress2.png"); //Dock: Top  Size: 240 x 64
        mProgress.SetParent(mQuestNode);
        mProgress.SetBackgroundColor(FColorNames.Get("UIBlueButton"));
        mProgress.DefaultForegroundColor = FColorNames.Get("UIBlueButton");
        mProgress.SetForegroundColor(FColorNames.Get("UIBlueButton"));

        // Shared label for timer, counted and campaign progress; its text doubles as the signal
        // that stops timer updates once it shows the complete label.
        mProgressText = new FLabel("DefaultStyleLightStroke", "Reward", 36f, false, true, false); //Dock: Bottom
        mProgressText.SetParent(mQuestNode);

        mRewardsNode = new FNode("RewardsNode");
        mRewardsNode.SetParent(mQuestNode);

        mRewardIcon = new FSprite("RewardIcon", "IconGold.64.png"); //Dock: Top  Size: 96 x 96
        mRewardIcon.SetParent(mRewardsNode);

        mRewardText = new FLabel("DefaultStyleStroke", "Reward", 48f, true, true, false); //Dock: To the right of the icon.
        mRewardText.Justify(Sides.Lo, Sides.Mid);
        mRewardText.Color = FColorNames.Get("UIBody");
        mRewardText.SetParent(mRewardsNode);

        // Formatted with the current time only to fill the label; UpdateQuestTimer overwrites it
        // with the remaining cooldown.
        mQuestCooldown = new FLabel("QuestCooldown", "DefaultStyle", FLoc.Format("Quest.Cooldown", FApp.UtcNow), 48f, true, true, false); //Dock: Top NOTE: Dependent on width of list
        mQuestCooldown.Color = FColorNames.Get("UIBody");
        mQuestCooldown.Justify(Sides.Right, Sides.Mid);
        mQuestCooldown.Wrap = true;
        mQuestCooldown.SetParent(mQuestNode);

        mQuestCooldownIcon = new FSprite("QuestCooldownIcon", "Clock.256.png"); //Dock: Center Size: 256 x 256
        mQuestCooldownIcon.SetParent(mQuestNode);

        mSkipButton = new FUIButton("SkipButton"); //Dock: Top Right Size: 64 x 64
        mSkipButton.SetParent(mQuestNode);
        mSkipButton.SetBackground("ButtonTrash.png");
        // Each button's release handler is bound once here, so rebuilding state never re-registers
        // handlers.
        mSkipButton.AddHandleRelease(HandleSkipButton);

        mSkipButton.ClearTooltip();
        mSkipButton.AddSmartTooltipLine("QuestSkipButton.Rollover.Title");
        mSkipButton.AddSmartTooltipLine("QuestSkipButton.Rollover.Details");
        mSkipButton.TooltipDock = OuterDock.Top;
        
        mPlayButton = new FUIButton("PlayButton"); //Dock: Bottom Size: 240 (percent of) x 96
        mPlayButton.SetParent(mQuestNode);
        mPlayButton.SetBackground("SpindleButtonBlue.png");
        mPlayButton.AddHandleRelease(HandlePlayButton);
        mPlayButton.SetForegroundColor(FColorNames.Get("UIBody"));
        mPlayButton.SetText(FLoc.GetString("PlayButtonLowercase"), "DefaultStyleStroke", FUI.Buttons.ButtonPointSize, 14f);
        mPlayButton.ClearTooltip();
        mPlayButton.AddSmartTooltipLine("QuestPlayButton.Rollover.Title");
        mPlayButton.AddSmartTooltipLine("QuestPlayButton.Rollover.Details");
        mPlayButton.TooltipDock = OuterDock.Top;

        mGoToButton = new FUIButton("GoToButton");
        mGoToButton.SetParent(mQuestNode);
        mGoToButton.SetBackground("SpindleButtonBlue.png");
        mGoToButton.AddHandleRelease(HandleGoToButton);
        mGoToButton.SetForegroundColor(FColorNames.Get("UIBody"));
        mGoToButton.SetText(FLoc.GetString("LetsGoButton"), "DefaultStyleStroke", FUI.Buttons.ButtonPointSize, 14f);
        mGoToButton.ClearTooltip();
        mGoToButton.AddSmartTooltipLine("QuestPlayButton.Rollover.Title");
        mGoToButton.AddSmartTooltipLine("QuestPlayButton.Rollover.Details");
        mGoToButton.TooltipDock = OuterDock.Top;

        mRedeemButton = new FUIButton("RedeemButton"); //Dock: Lower middle Size: 240 (percent of) x 96
        mRedeemButton.SetParent(mQuestNode);
        mRedeemButton.SetBackground("SpindleButtonGreen.png");
        mRedeemButton.AddHandleRelease(HandleRedeemButton);
        mRedeemButton.SetForegroundColor(FColorNames.Get("UIBody"));
        mRedeemButton.SetText(FLoc.GetString("CollectButtonLowercase"), "DefaultStyleStroke", FUI.Buttons.ButtonPointSize, 14f);
        mRedeemButton.ClearTooltip();
        mRedeemButton.AddSmartTooltipLine("QuestRedeemButton.Rollover.Title");
        mRedeemButton.AddSmartTooltipLine("QuestRedeemButton.Rollover.Details");
        mRedeemButton.TooltipDock = OuterDock.Top;

        mCancelButton = new FUIButton("CancelButton"); //Dock: Bottom Size: 200/50% x 128
        mCancelButton.SetParent(mQuestNode);
        mCancelButton.SetBackground("SpindleButtonRed.png");
        mCancelButton.AddHandleRelease(HandleCancelButton);
        mCancelButton.SetText(FLoc.GetString("CancelButton"), "DefaultStyleLightStroke", FUI.Buttons.ButtonPointSize, 14f); //Dock: Center

        // The HUD returns the badge label and background through out parameters; parenting the
        // background to the button makes the badge move and detach with it.
        FApp.HUD.AllocateNewCount(Name + ".ButtonPlay.New", out mNewPlayHintText, out mNewPlayHintBackground);
        mNewPlayHintBackground.SetParent(mPlayButton);
        mNewPlayHintText.Text = "1";

        FApp.HUD.AllocateNewCount(Name + ".ButtonRedeem.New", out mNewRedeemHintText, out mNewRedeemHintBackground);
        mNewRedeemHintBackground.SetParent(mRedeemButton);
        mNewRedeemHintText.Text = "1";

        FApp.HUD.AllocateNewCount(Name + ".ButtonGoTo.New", out mNewGoToHintText, out mNewGoToHintBackground);
        mNewGoToHintBackground.SetParent(mGoToButton);
        mNewGoToHintText.Text = "1";

        mCompletedRewardIcon = new FSprite("CompletedRewardIcon", "StoreGoldPile.png"); //Dock: center Size: 140 x 140 from list on completed quest
        mCompletedRewardIcon.SetParent(mQuestNode);

        // Loop effect lives on the redeem button and is moved to the bottom of the button's
        // children; a redeem detaches it, so SetQuest reattaches it whenever a complete quest is
        // shown.
        mButtonReadyLoopFX = new FGameObjectNode("Prefabs/UI/FXQuestButtonLoop");
        mButtonReadyLoopFX.SetParent(mRedeemButton);
        mButtonReadyLoopFX.Scale = 0.025f;
        mButtonReadyLoopFX.MoveToBottom();

        mWaxSealedNode = new FNode("WaxSealedNode");
        mWaxSealedIcon = new FSprite("WaxSealedIcon", "WaxSeal.png");//Dock: Stack to the top Size: 128x128
        mWaxSealedIcon.SetParent(mWaxSealedNode);
        mWaxSealedIcon.Rotation = 10f;

        mWaxSealedText = new FLabel("DefaultStyleLightStroke", string.Empty, 36f, false, true, false);
        mWaxSealedText.Color = FUI.Colors.UITitle;
        mWaxSealedText.SetParent(mWaxSealedNode);
    }

    /// <summary>
    /// Fills the reward quantity text and an icon sprite name from a proto quest; both stay empty
    /// for a null quest, and the icon stays empty for reward kinds not handled here, which
    /// SetupRewards treats as a reason to hide rewards.
    /// </summary>
    public static void GetQuestRewardInfo(FProtoQuest quest, out string rewardString, out string iconString)
    {
        rewardString = string.Empty;
        iconString = string.Empty;

        if (quest == null)
        {
            return;
        }

        if (quest.Reward.Entity == MetaChangeEntity.Resource)
        {
            FMetaChangeResource resource = quest.Reward as FMetaChangeResource;
            // The scan has no early exit, so if several resource types share the name the last
            // one's icon wins.
            for (int i = 0; i < FApp.ResourceManager.ResourceTypes.Count; i++)
            {
                if (FApp.ResourceManager.ResourceTypes[i].Name == resource.ResourceName)
                {
                    iconString = FApp.ResourceManager.ResourceTypes[i].MediumIcon;
                }
            }
        }
        else if (quest.Reward.Entity == MetaChangeEntity.Pack)
        {
            FMetaChangePack pack = quest.Reward as FMetaChangePack;
            // Pack rewards use the proto pack's store image; an unknown pack leaves the icon
            // empty.
            FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(pack.PackName);
            if (protoPack != null)
            {
                iconString = protoPack.StoreImage;
            }
        }
        else if (quest.Reward.Entity == MetaChangeEntity.Card && !string.IsNullOrEmpty(quest.RewardIcon))
        {
            string rewardIconString = quest.RewardIcon;
            if (!rewardIconString.EndsWith(".png"))
            {
                rewardIconString += ".png";
            }
            iconString = rewardIconString;
        }

        // Quantity is always written for a non-null quest; a quantity of 1 gives "1", which
        // SetupRewards shows as a single enlarged icon.
        rewardString = quest.Reward.Quantity.ToString();
    }

    //Size: Width / height of the parent. From the Page display.
    public void Layout(Vector2 size, bool fromRewardPage = false)
    {
        Size = size;
        //******** USING PERCENTAGES ********
        Vector2 backgroundExtents = new Vector2(size.x + 64f * (size.x / 440f), size.y + 64f * (size.y / 700f));
        Vector2 questNodeExtents = new Vector2(size.x - 16f, 128f * (size.y / 700f));

        mQuestNode.DockInside(this, InnerDock.Mid, Size); 
        mBackground.DockInside(mQuestNode, InnerDock.Mid, backgroundExtents);  
        mCooldownBackground.DockInside(mQuestNode, InnerDock.Mid, backgroundExtents); 
        mTitle.DockInside(mQuestNode, InnerDock.Top, questNodeExtents, y: -12 * (size.y / 700f)); 

        // The reward page variant gives details 80 instead of 128 of height and sets the rewards
        // node 8 units lower.
        if (fromRewardPage)
        {
            mDetails.DockOutside(mTitle, OuterDock.Bottom, new Vector2(Size.x - cMargin * 6, 80), y: -cMargin * 2);
            mRewardsNode.DockInside(mQuestNode, InnerDock.Bottom, new Vector2(Size.x - cMargin * 6, 112), y: cMargin * 3.5f);
        }
        else
        {
            mDetails.DockOutside(mTitle, OuterDock.Bottom, new Vector2(Size.x - cMargin * 6, 128), y: -cMargin * 2);
            mRewardsNode.DockInside(mQuestNode, InnerDock.Bottom, new Vector2(Size.x - cMargin * 6, 112), y: cMargin * 4.5f);
        }
        // All four action buttons share the same centered rectangle; SetQuest leaves at most one
        // of them attached in any state.
        mPlayButton.DockInside(mQuestNode, InnerDock.Mid, Size.x * 0.6f, 96);
        mGoToButton.DockInside(mQuestNode, InnerDock.Mid, Size.x * 0.6f, 96);
        mRedeemButton.DockInside(mQuestNode, InnerDock.Mid, Size.x * 0.6f, 96);
        mCancelButton.DockInside(mQuestNode, InnerDock.Mid,  Size.x * 0.6f, 96);

        // Badges sit on each button's top-right corner, pushed 6 right and 4 up so they overhang
        // it.
        mNewPlayHintBackground.DockInside(mPlayButton, InnerDock.Top_Right, new Vector2(48, 48), x: 6, y: 4);
        mNewGoToHintBackground.DockInside(mGoToButton, InnerDock.Top_Right, new Vector2(48, 48), x: 6, y: 4);
        mNewRedeemHintBackground.DockInside(mRedeemButton, InnerDock.Top_Right, new Vector2(48, 48), x: 6, y: 4);

        // The cooldown label uses the title's exact slot; SetQuest never attaches both at once.
        mQuestCooldown.DockInside(mQuestNode, InnerDock.Top, questNodeExtents, y: -12 * (size.y / 700f)); //Dock: Top NOTE: Dependent on width of list
        mQuestCooldownIcon.DockInside(mQuestNode, InnerDock.Mid, new Vector2(256, 256), 0, 0);
        // Skip button sits outside the top-right corner, pulled back 16 horizontally and 40
        // vertically.
        mSkipButton.DockOutside(mQuestNode, OuterDock.Top_Right, new Vector2(64, 64), x: -cMargin * 2, y: -cMargin * 5); //Dock: Top Right Size: 64x64
        
        // Wax seal overhangs the right edge by 56 units.
        mWaxSealedNode.DockInside(mQuestNode, InnerDock.Top_Right, new Vector2(128, 128), x: 56, y: 16); //Dock: Top Right Size: 128x128
        mWaxSealedIcon.ExpandToFill(mWaxSealedNode);
        mWaxSealedText.DockInside(mWaxSealedNode, InnerDock.Top, new Vector2(128, 64), y: -12);

        // Same rectangle as the redeem button's width at 80 high, matching what
        // StartReadyButtonPressFX uses for the press effect.
        mButtonReadyLoopFX.DockInside(mRedeemButton, InnerDock.Mid, size.x * 0.6f, 80);
    }
    #endregion

    #region Updates
    /// <summary>
    /// Removing before adding keeps a single update subscription even if the card is added to the
    /// stage more than once.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        Futile.Instance.AddSignalUpdate(HandleUpdate);
    }
    /// <summary>
    /// Stops and removes this node's actions so pending dissolve or arrive sequences do not keep
    /// running off stage, then drops the per-frame subscription.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        StopAllActions(false);
        RemoveAllActions();

        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
    }
    protected override void HandleUpdate()
    {
        base.HandleUpdate();


        UpdateQuestTimer();

        //Spawns particles while the quest is redeeming
        //stops after 0.5 seconds
        //there is a max wait between each particle spawn
        //and each particle spawn is a random chance
        if (mRedeeming &&
            Time.time - mProjectileStartTime < 0.5f &&
            Time.time - mLastProjectileSpawn > 0.01f
            && FRandom.Generic.RandBool()
            )
        {
            // At 60 frames per second the 0.01 second spacing is always met, so roughly half the
            // frames in the 0.5 second window spawn, about 15, and SpawnRewardProjectile also
            // stops at mNumberProjectilesToSpawn.
            SpawnRewardProjectile(mRewardResourceName);
        }
    }
    /// <summary>
    /// Per-frame refresh with two cases: an active timer quest updates its bar and countdown text,
    /// and a quest on cooldown updates its countdown label until the refresh time passes.
    /// </summary>
    protected void UpdateQuestTimer()
    {
        if (Quest == null)
        {
            return;
        }

        // Once the progress text shows the complete label, which SetupProgressbar writes at 100
        // percent, this branch stops running every frame.
        if (Quest.IsTimerQuest && 
            !Quest.OnCooldown && 
            mProgressText.Text != FLoc.GetString("Quest.Progress.Complete"))
        {
            var statsManager = FApp.MetaManager.GetStatsManager();

            var data = new FMetaRequirementData()
            {
                PlayerMeta = FApp.PlayerMeta,
                PlayerStats = statsManager != null ? statsManager.PlayerStatsReadable : null
            };

            // Progress is re-checked first so the Complete reads below reflect this frame.
            Quest.CheckProgress(data);
            // Total span is elapsed plus remaining; a quest created 30 minutes ago with 90 minutes
            // left gives 1800 of 7200 seconds, so the bar shows 0.25.
            TimeSpan time = DateTime.UtcNow - Quest.QuestCreatedOnUTC;
            TimeSpan timeAmount = time + Quest.QuestTimeRemaining();
            int current = (int)time.TotalSeconds;
            int total = (int)timeAmount.TotalSeconds;

            // A zero or negative total would divide badly, so any positive value is substituted
            // and the clamp keeps the result within 0 to 1.
            if (total <= 0)
            {
                total = 101;
            }

            //Using 0-1 percentage within progress bar
            float progressPercentValue = Mathf.Clamp01((float)current / (float)total);

            if (Quest.Complete)
            {
                progressPercentValue = 1;
            }

            TimeSpan remainingTime = Quest.QuestTimeRemaining();
            float remainingSeconds = (float)remainingTime.TotalSeconds;

            string progressText = FGameUtil.LocalizedTimeIntervalToShortString((float)Math.Ceiling(remainingSeconds), 2);
            mProgress.SetPercentage(progressPercentValue, true, true);

            // On completion the quest page refreshes its cards, and the text is left as is so that
            // refresh can write the complete label.
            if (Quest.Complete)
            {
                FApp.HUD.PageQuest.RefreshQuestCards();
            }

            if (!Quest.Complete)
            {
                mProgressText.Text =  progressText;
            }
        }
        else if (Quest.OnCooldown && Quest.QuestRefreshTime > DateTime.MinValue)
        {
            if (Quest.QuestRefreshTime > FApp.UtcNow)
            {
                // Remaining seconds are rounded up, so 125.4 seconds is shown as 126 seconds in a
                // two-part short interval.
                TimeSpan time = Quest.QuestRefreshTime - FApp.UtcNow;
                float remainingSeconds = (float)time.TotalSeconds;
                string timeString = FGameUtil.LocalizedTimeIntervalToShortString((float)Math.Ceiling(remainingSeconds), 2);
                mQuestCooldown.Text = FLoc.Format("Quest.Cooldown", timeString);
            }
            else if (!mRedeeming)
            {
                FApp.HUD.PageQuest.CheckNewQuest();
                mQuestCooldown.Text = FLoc.GetString("Quest.Cooldown.GenericError"); // we should rarely see this
            }
        }
    }
    #endregion

    /// <summary>
    /// Stores only the next quest's ID for NextQuest to resolve; null clears it, and nothing is
    /// stored when there is no player meta.
    /// </summary>
    public void SetNextQuest(FQuest userQuest)
    {
        // Should only be executed in Online mode.
        if (FApp.PlayerMeta == null)
        {
            return;
        }
    
        if (userQuest == null)
        {
            mNextQuestDBID = -1;
        }
        else
        {
            mNextQuestDBID = userQuest.Quest.DBID;
        }
    }

    /// <summary>
    /// Central state switch. It records the quest ID, resets the redeem flag, alpha and next quest,
    /// then picks one of three layouts: empty, cooldown, or active with its complete sub-case. The
    /// reward screen variant ignores cooldown and never shows action or skip buttons.
    /// </summary>
    public void SetQuest(FQuest userQuest, bool fromRewardScreen = false)
    {
        // Should only be executed in Online mode.
        if (FApp.PlayerMeta == null) { return; }

        // userQuest may be null, which just clears the current quest.
        if (userQuest == null)
        {
            mQuestDBID = -1;
        }
        else
        {
            mQuestDBID = userQuest.Quest.DBID;
        }

        mRedeeming = false;
        // Alpha is restored because StartQuestDissolveFX sets it to zero partway through the
        // dissolve.
        mQuestNode.Alpha = 1f;
        mNextQuestDBID = -1;
        // Empty state: only the cooldown poster, the no-quest message and the clock icon stay
        // attached.
        if (Quest == null || FApp.MetaManager == null)
        {
            mCooldownBackground.SetParent(mQuestNode);
            mQuestCooldown.SetParent(mQuestNode);
            mQuestCooldown.Text = FLoc.GetString("NoQuest.Details");
            mQuestCooldownIcon.SetParent(mQuestNode);
            mRewardsNode.Unparent();
            mTitle.Unparent();
            mBackground.Unparent();
            mDetails.Unparent();
            mSkipButton.Unparent();
            mPlayButton.Unparent();
            mGoToButton.Unparent();
            mRedeemButton.Unparent();
            mCompletedRewardIcon.Unparent();
            mCancelButton.Unparent();
            mProgress.Unparent();
            mProgressText.Unparent();
        }
        else if (!fromRewardScreen && Quest.OnCooldown && Quest.QuestRefreshTime > DateTime.MinValue)
        {
            mCooldownBackground.SetParent(mQuestNode);
            mQuestCooldown.SetParent(mQuestNode);
            mQuestCooldownIcon.SetParent(mQuestNode);
            mRewardsNode.Unparent();
            mTitle.Unparent();
            mDetails.Unparent();
            mBackground.Unparent();
            mSkipButton.Unparent();
            mPlayButton.Unparent();
            mGoToButton.Unparent();
            mCancelButton.Unparent();
            mRedeemButton.Unparent();
            mCompletedRewardIcon.Unparent();
            mProgress.Unparent();
            mProgressText.Unparent();

        }
        else
        {
            mBackground.SetParent(mQuestNode);
            mTitle.SetParent(mQuestNode);
            mDetails.SetParent(mQuestNode);
            mRewardsNode.SetParent(mQuestNode);
            mQuestCooldown.Unparent();
            mQuestCooldownIcon.Unparent();
            mCooldownBackground.Unparent();

            // The proto quest, looked up by name, supplies the button flags and the skip rule used
            // below.
            FProtoQuest q = FMeta.QuestManager.GetQuest(Quest.Name);

            mTitle.Text = FLoc.GetString(Quest.Name + ".Title");
            mDetails.Text = FLoc.GetString(Quest.Name + ".Details");

            if (!string.IsNullOrEmpty(Quest.WaxSealedText))
            {
                mWaxSealedNode.SetParent(mQuestNode);
                mWaxSealedText.Text = Quest.WaxSealedText;
            }
            else
            {
                mWaxSealedNode.Unparent();
            }

            // Update the Current progress before setting up the UI.
            if (q.ShowPlayButton || q.ShowGoToButton)
            {
                var statsManager = FApp.MetaManager.GetStatsManager();

                var data = new FMetaRequirementData()
                {
                    PlayerMeta = FApp.PlayerMeta,
                    PlayerStats = statsManager != null ? statsManager.PlayerStatsReadable : null
                };

                Quest.CheckProgress(data);
            }

            // Action buttons appear only outside the reward screen, with a server game manager
            // present, and for incomplete quests; every other case detaches all of them.
            if (!fromRewardScreen && (q.ShowPlayButton || q.ShowGoToButton) && FApp.ServerGameManager != null && !Quest.Complete)
            {
                // While matchmaking, cancel replaces play and go-to so the player can back out of
                // the search.
                if (FApp.ServerGameManager.CurrentState == GameServerState.Matchmaking)
                {
                    mCancelButton.SetParent(mQuestNode);
                    mPlayButton.Unparent();
                    mGoToButton.Unparent();
                    mRedeemButton.Unparent();
                    mCompletedRewardIcon.Unparent();
                }
                else
                {
                    // When both flags are set, the go-to button wins.
                    if (q.ShowGoToButton)
                    {
                        mGoToButton.SetParent(mQuestNode);
                        mPlayButton.Unparent();
                    }
                    else if (q.ShowPlayButton)
                    {
                        mPlayButton.SetParent(mQuestNode);
                        mGoToButton.Unparent();
                    }

                    mCancelButton.Unparent();
                }
            }
            else
            {
                // Update buttons.
                mGoToButton.Unparent();
                mPlayButton.Unparent();
                mRedeemButton.Unparent();
                mCompletedRewardIcon.Unparent();
                mCancelButton.Unparent();
            }

            // Rewards and progress are built before the complete branch, which then detaches the
            // rewards node and progress bar for complete cards.
            SetupRewards(fromRewardScreen);

            SetupProgressbar(fromRewardScreen);

            if (!fromRewardScreen)
            {
                // Complete cards show the completed poster, the redeem button with its loop effect
                // reattached, the large reward icon and the pulse from SetupCompletedLayout.
                if (Quest.Complete)
                {
                    mBackground.SetSprite("PosterQuestComplete.png");
                    mRedeemButton.SetParent(mQuestNode);

                    mButtonReadyLoopFX.SetParent(mRedeemButton);
                    mButtonReadyLoopFX.MoveToBottom();

                    mCompletedRewardIcon.SetParent(mQuestNode);
                    FApp.HUD.PageQuest.SetCompleteFXs(this, true);
                    SetupCompletedLayout();

                    mPlayButton.Unparent();
                    mGoToButton.Unparent();
                    mCancelButton.Unparent();
                    mRewardsNode.Unparent();
                    mProgress.Unparent();
                    mProgressText.Unparent();
                }
                else
                {
                    mBackground.SetSprite("PosterQuestActive.png");
                    mRedeemButton.Unparent();
                    mCompletedRewardIcon.Unparent();
                    FApp.HUD.PageQuest.SetCompleteFXs(this, false);
                }
            }

            // Skip appears only for skippable, incomplete quests outside the reward screen.
            if (!fromRewardScreen && q.Skipable && !Quest.Complete)
            {
                mSkipButton.SetParent(mQuestNode);
            }
            else
            {
                mSkipButton.Unparent();
            }
        }
    }

    /// <summary>
    /// Chooses a progress source: elapsed time for active timer quests, a counted goal for quests
    /// with visible progress, or Normal wins across campaign level sets; otherwise the bar is
    /// detached. Docking runs at the end even when the bar is detached.
    /// </summary>
    protected void SetupProgressbar(bool fromRewardPage)
    {
        if (Quest == null)
        {
            return;
        }

        // The reward page shows no bar for finished quests.
        if (fromRewardPage && Quest.Complete)
        {
            mProgress.Unparent();
            mProgressText.Unparent();
            return;
        }

        if (Quest.IsTimerQuest && !Quest.OnCooldown)
        {
            mProgress.SetParent(mQuestNode);
            mProgressText.SetParent(mQuestNode);

            TimeSpan time = DateTime.UtcNow - Quest.QuestCreatedOnUTC;
            TimeSpan timeAmount = time + Quest.QuestTimeRemaining();
            int current = (int)time.TotalSeconds;
            int total = (int)timeAmount.TotalSeconds;

            if (total <= 0)
            {
                total = 101;
            }

            //No difference, using 0-1 percentage within progress bar
            float progressPercentValue = Mathf.Clamp01((float)current / (float)total);
            

            if (Quest.Complete)
            {
                progressPercentValue = 1;
            }

            TimeSpan remainingTime = Quest.QuestTimeRemaining();
            float remainingSeconds = (float)remainingTime.TotalSeconds;

            string progressText = FGameUtil.LocalizedTimeIntervalToShortString((float)Math.Ceiling(remainingSeconds), 2);
            mProgress.SetPercentage(progressPercentValue, true, true);
            // Writing the complete label at 100 percent is what stops UpdateQuestTimer from
            // updating this quest again.
            mProgressText.Text = progressPercentValue >= 1 ? FLoc.GetString("Quest.Progress.Complete") : progressText;
        }
        else if (Quest.HasVisibleProgress())
        {
            mProgress.SetParent(mQuestNode);
            mProgressText.SetParent(mQuestNode);

            // Counted progress; 3 of a goal of 10 gives 0.3 and a label formatted with 3 and 10.
            int current = Quest.GetCurrentProgress(FApp.PlayerMeta, FApp.MetaManager.GetStatsManager().PlayerStatsReadable);

            int total = Quest.Goal;

            if (total <= 0)
            {
                total = 101;
            }

            float progressPercentValue = Mathf.Clamp01((float)current / (float)total);
            if (Quest.Complete)
            {
                progressPercentValue = 1;
            }
            mProgress.SetPercentage(progressPercentValue, true, true);
            mProgressText.Text = progressPercentValue >= 1 ? FLoc.GetString("Quest.Progress.Complete") : FLoc.Format("Quest.Progress", current, total);
        }
        else if (Quest.Quest != null && !string.IsNullOrEmpty(Quest.Quest.QuestCampaign) && FApp.PlayerMeta != null)
        {
            FLevelGroupInfo campaign = FApp.PlayerMeta.GetCampaignLevelGroupInfo(Quest.Quest.QuestCampaign);
            FMetaProtoLevelGroup campaignSection = FMeta.LevelDefManager.GetCampaignGroup(Quest.Quest.QuestCampaign);

            //This quest is not correctly configured
            if (campaign == null || campaignSection == null)
            {
                mProgress.Unparent();
                mProgressText.Unparent();
            }
            else
            {
                mProgress.SetParent(mQuestNode);
                mProgressText.SetParent(mQuestNode);

                //done this way to reject if the player has created new levels in the campaign
                int numberLevelFinished = 0;
                // The denominator comes from the campaign definition, with 4 used when it lists no
                // level sets, and the clamp keeps extra player records from pushing the bar past
                // full.
                int maxLevel = 4;

                if (campaignSection.LevelSets != null)
                {
                    maxLevel = campaignSection.LevelSets.Count;
                }

                if (campaign.Levels != null)
                {
                    //Check to see how many sets you beat on Normal (not hard)
                    foreach (var levelSet in campaign.Levels.Values)
                    {
                        if (levelSet.Difficulties != null)
                        {
                            // A level set counts once it has at least one Normal win; 2 such sets
                            // out of 4 gives 0.5.
                            if (levelSet.Difficulties.ContainsKey("Normal") && levelSet.Difficulties["Normal"].Wins > 0)
                            {
                                numberLevelFinished++;
                            }
                        }
                    }
                }


                //No difference, using 0-1 percentage within progress bar
                if (maxLevel <= 0)
                {
                    maxLevel = 101;
                }

                float progressPercentValue = Mathf.Clamp01((float)numberLevelFinished / (float)maxLevel);

                mProgress.SetPercentage(progressPercentValue, true, true);
                mProgressText.Text = progressPercentValue >= 1 ? FLoc.GetString("Quest.Progress.Complete") : FLoc.Format("Quest.Progress", numberLevelFinished, maxLevel);
            }
        }
        else
        {
            //This quest doesnt use progress bars or is not initialized
            mProgress.Unparent();
            mProgressText.Unparent();
        }

        // Bar sits at the node's bottom lifted 24 units, with its label centered on it.
        mProgress.DockInside(mQuestNode, InnerDock.Bottom, mProgressSize, y: -cMargin * 3);
        mProgressText.DockInside(mProgress, InnerDock.Mid, mProgressSize);
    }

    /// <summary>
    /// Sets the reward icon and quantity label; an empty icon name detaches the rewards node and
    /// returns, and it stays detached until the next active-state SetQuest reattaches it.
    /// </summary>
    protected void SetupRewards(bool fromRewardPage)
    {
        if (Quest == null)
        {
            return;
        }


        string rewardString;
        string iconString;
        GetQuestRewardInfo(Quest.Quest, out rewardString, out iconString);
        if (!string.IsNullOrEmpty(iconString))
        {
            mRewardIcon.SetSprite(iconString);
        }
        else
        {
            mRewardsNode.Unparent();
            return;
        }

        //Don't show a single reward
        bool isSingleReward = rewardString == "1"; 
        mRewardText.Text = isSingleReward ? string.Empty : rewardString;


        if(isSingleReward)
        {
            if (fromRewardPage == true)
            {
                mRewardIcon.DockInside(mRewardsNode, InnerDock.Mid, mRewardIconSize * 1.3f);
            }
            else
            {
                mRewardIcon.DockInside(mRewardsNode, InnerDock.Mid, mRewardIconSize * 1.8f, y: cMargin * 4.5f);
            }
        }
        else
        {
            // With a quantity shown, the base 96 icon shifts 32 left and 40 up to leave room for
            // the label on its right.
            mRewardIcon.DockInside(mRewardsNode, InnerDock.Mid, mRewardIconSize, x: -cMargin * 4f, y: cMargin * 5f);
        }

        mRewardIcon.SelfResizeExtents();
        // Quantity label is docked to the icon's right with a width of 35 percent of the card.
        mRewardText.DockOutside(mRewardIcon, OuterDock.Right, new Vector2(Size.x * 0.35f, 64));
        mRewardText.SelfResizeExtents();
    }

    /// <summary>
    /// Picks the large reward image for a complete quest by reward type, docks it at the card
    /// bottom and starts a repeating scale pulse on mQuestNode.
    /// </summary>
    protected void SetupCompletedLayout()
    {

        if (Quest == null || Quest.Quest == null || FApp.PlayerMeta == null)
        {
            return;
        }
        
        if(Quest.Quest.Reward is FMetaChangeResource)
        {
            FMetaChangeResource curResource = Quest.Quest.Reward as FMetaChangeResource;
            // Only Gold and Gems switch the pile sprite; other resource names keep whatever sprite
            // was set before.
            if(curResource.ResourceName == "Gold")
            {
                mCompletedRewardIcon.SetSprite("StoreGoldPile.png");
            }

            if(curResource.ResourceName == "Gems")
            {
                mCompletedRewardIcon.SetSprite("StoreGemsPile2.png");
            }

            // Resource piles are sized from the card width, so a 440 wide card gets a 264 square.
            mCompletedRewardIcon.DockInside(mQuestNode, InnerDock.Bottom, Size.x * 0.6f, Size.x*0.6f, 0f, -cMargin * 2);
        }
        else if(Quest.Quest.Reward is FMetaChangePack)
        {
            string rewardString;
            string iconString;
            GetQuestRewardInfo(Quest.Quest, out rewardString, out iconString);

            // Packs without a store image fall back to a fixed card pack sprite.
            if (string.IsNullOrEmpty(iconString))
            {
                mCompletedRewardIcon.SetSprite("CardPack001.png");
            }
            else
            {
                mCompletedRewardIcon.SetSprite(iconString);
            }

            // Pack and card images are 192 square, twice the base icon size.
            Vector2 iconSize = mRewardIconSize  * 2;

            mCompletedRewardIcon.DockInside(mQuestNode, InnerDock.Bottom, iconSize, y: cMargin * 4); 
        }
        else if(Quest.Quest.Reward is FMetaChangeCard && !string.IsNullOrEmpty(Quest.Quest.RewardIcon))
        {

            string rewardIconString = Quest.Quest.RewardIcon;
            if(!rewardIconString.EndsWith(".png"))
            {
                rewardIconString += ".png";
            }

            mCompletedRewardIcon.SetSprite(rewardIconString);

            Vector2 iconSize = mRewardIconSize * 2;
            mCompletedRewardIcon.DockInside(mQuestNode, InnerDock.Bottom, iconSize, y: cMargin * 4);
        }

        mBackground.SetSprite("PosterQuestComplete.png");
        mBackground.RemoveAllActions();

        // One pulse cycle scales from 1 to 1.05 in 0.7 seconds and back in 0.7 seconds, 1.4
        // seconds in total.
        FEntityActionSequence completeBackgroundSequence = new FEntityActionSequence(new FEntityAction[]
        {
            new FEntityActionTweenPropertyToFloat(0.7f, "Scale", 1f,1.05f),
            new FEntityActionTweenPropertyToFloat(0.7f, "Scale", 1.05f,1f, GoEaseType.SineInOut),
        });

        // The repeat runs on mQuestNode until its actions are removed, which HandleRedeemButton
        // and RemoveSwappingFXs both do.
        FEntityActionRepeat completeBackgroundSpasm = new FEntityActionRepeat( -1, completeBackgroundSequence ) ;
        mQuestNode.AddAction(completeBackgroundSpasm);
    }

    //Doesnt replace loop fx, and will fade and do click animation, should use same location
    //as the mButtonReadyLoopFX
    protected void StartReadyButtonPressFX(string prefabName)
    {
        if (mButtonReadyPressFX != null)
        {
            FNode.Cleanup(mButtonReadyPressFX);
            mButtonReadyPressFX = null;
        }

        mButtonReadyPressFX = new FGameObjectNode(prefabName);
        mButtonReadyPressFX.SetParent(mRedeemButton);
        mButtonReadyPressFX.DockInside(mRedeemButton, InnerDock.Mid, Size.x * 0.6f, 80);
        mButtonReadyPressFX.Scale = 0.025f;

        FGameUtil.DelayExecute(1f, () => {
            mButtonReadyPressFX.Unparent();
        });
    }

    /// <summary>
    /// Same pattern as the press effect, docked at the bottom of the quest node at base icon size
    /// and detached after one second.
    /// </summary>
    protected void StartRewardFX(string prefabName)
    {
        if (mRewardFX != null)
        {
            FNode.Cleanup(mRewardFX);
            mRewardFX = null;
        }

        mRewardFX = new FGameObjectNode(prefabName);
        mRewardFX.SetParent(mQuestNode);
        mRewardFX.DockInside(mQuestNode, InnerDock.Bottom, mRewardIconSize, y: -cMargin * 2);

        FGameUtil.DelayExecute(1f, () => {
            mRewardFX.Unparent();
        });
    }
    /// <summary>
    /// Pushes a quick rewards page showing this quest's reward, starting at the card's center, and
    /// returns how long the caller should wait: 0 when nothing is shown, 2.5 seconds for resources,
    /// 1.5 seconds for anything else.
    /// </summary>
    public float DoRewardAnimation()
    {
        if (FMeta.QuestManager == null || !FApp.HUD.PageQuest.OnStage)
        {
            return 0f;
        }

        FProtoQuest quest = FMeta.QuestManager.GetQuestByDBID(mQuestDBID);
        if (quest == null)
        {
            return 0f;
        }
        IsWaitingArrival = false;
        FMetaChange reward = quest.Reward;

        FPageQuickRewards pageAward = new FPageQuickRewards("QuestItem.Redeem.QuickRewardPage");
        pageAward.DarkenPage = false;
        // Extents is read in the parent's space, so the parent converts the card's center to
        // global coordinates for the page.
        pageAward.AddRewards(new List<FMetaChange>() { reward }, mQuestNode.Parent.LocalToGlobal(mQuestNode.Extents.center));
        FApp.HUD.PushPage(pageAward);

        if (reward is FMetaChangeResource)
        {
            return 2.5f;
        }

        return 1.5f;
    }

    /// <summary>
    /// Each call first updates the HUD counter, then, while under the cap, launches one sprite from
    /// a random point on the completed reward icon that rises 150 units in 0.15 seconds and flies
    /// to the Gold or Gems label in 0.3 seconds.
    /// </summary>
    protected void SpawnRewardProjectile(string resourceName)
    {
        if (string.IsNullOrEmpty(resourceName))
        {
            return;
        }

        string spriteName = string.Empty;
        Vector2 endPosition = Vector2.zero;

        // Only Gold and Gems have a target label and sprite; other names leave the end position at
        // zero and the sprite name empty.
        if (resourceName == "Gold")
        {
            spriteName = "IconGold.64.png";
            var label = FApp.HUD.PageBlade.ResourceNode.GoldLabel;
            endPosition = label.Parent.LocalToGlobal(label.Position);

            FApp.HUD.PageBlade.ResourceNode.SetDisplayGold(mEndQuantity - RewardQuantity);
        }
        else if (resourceName == "Gems")
        {
            spriteName = "IconGems.64.png";
            var label = FApp.HUD.PageBlade.ResourceNode.GemsLabel;
            endPosition = label.Parent.LocalToGlobal(label.Position);

            FApp.HUD.PageBlade.ResourceNode.SetDisplayGems(mEndQuantity - RewardQuantity);
        }

        // The counter update above still runs after the cap is reached; only the spawn stops.
        if (mNumberProjectilesSpawned >= mNumberProjectilesToSpawn)
        {
            return;
        }
        mNumberProjectilesSpawned++;
        mLastProjectileSpawn = Time.time;

        // The blade and background pages are moved to the bottom of their parents' order before
        // the sprite is added.
        FApp.HUD.PageBlade.MoveToBottom();
        FApp.HUD.PageBackground.MoveToBottom();

        // The label position was made global above and is converted here with this node's
        // GlobalToLocal before being used as tween targets.
        endPosition = GlobalToLocal(endPosition);

        FSprite s = new FSprite(spriteName);
        s.SetParent(mQuestNode);
        // Start x is random across the icon's width, so a 264 wide icon gives an offset from -132
        // to 132, with y jittered by up to 20.
        s.DockInside(mCompletedRewardIcon, InnerDock.Mid, 64.0f, 64.0f, 
            FRandom.Generic.RangeFloat(-mCompletedRewardIcon.Extents.size.x / 2, mCompletedRewardIcon.Extents.size.x / 2),
            FRandom.Generic.RangeFloat(-20,20));

        FEntityActionSequence s1 = new FEntityActionSequence(
            new FEntityActionTweenPropertyToFloat(0.15f, "y", s.Position.y + 150, GoEaseType.QuadOut),
            new FEntityActionSpawn(
                new FEntityActionTweenPropertyToFloat(0.30f, "y", endPosition.y, FRandom.Generic.RandBool() ? GoEaseType.SineIn : GoEaseType.SineOut),
                new FEntityActionTweenPropertyToFloat(0.30f, "x", endPosition.x, GoEaseType.QuadIn)
            )
        );
        s.AddAction(s1);

        // Removal at 0.45 seconds matches the 0.15 second rise plus the 0.30 second flight.
        FGameUtil.DelayExecute(0.45f, () => { FNode.Cleanup(s); });
    }

    /// <summary>
    /// Redeems only quests in the Complete state, and aborts when TryConcernBlock returns true. The
    /// pulse is stopped before the server call, and the callback starts the button press effect,
    /// the dissolve and the projectile burst, or logs the error detail on failure.
    /// </summary>
    protected void HandleRedeemButton(FUIButton button, FTouch touch)
    {
        if (Quest == null || Quest.State != FQuest.States.Complete)
        {
            return;
        }

        if (FApp.MetaManager.TryConcernBlock())
        {
            return;
        }

        FApp.SoundManager.PlaySoundSet("UI.QuestCollect");
        mQuestNode.RemoveAllActions();
        FApp.MetaManager.CallRedeemQuest(Quest.Name, (returnedCommand, result) =>
        {

            FMetaCommandRedeemQuestResult redeemQuest = result as FMetaCommandRedeemQuestResult;
            if (result.WasSuccessful() && redeemQuest != null)
            {
                FConsoleCore.Output("Quest '" + redeemQuest.QuestName + "' Redeemed");
                mWaxSealedNode.Unparent();
                mButtonReadyLoopFX.Unparent();
                FApp.HUD.PageQuest.SetCompleteFXs(this, false);
                mQuestNode.Scale = 1;

                StartReadyButtonPressFX("Prefabs/UI/FXQuestButtonPress");
                // With a playtime of 3.6 the card fades at about 1.51 seconds and the new quest
                // check runs at 3.6 seconds.
                StartQuestDissolveFX(3.6f, true);
                //Animates the collection of resource/rewards

                mRedeeming = true;
                // Projectiles only fly for Gold and Gems rewards; Math.Abs keeps the count
                // positive even for a negative quantity.
                FMetaChangeResource reward = Quest.Quest.Reward as FMetaChangeResource;
                if (reward != null && (reward.ResourceName == "Gold" || reward.ResourceName == "Gems"))
                {
                    mRewardResourceName = reward.ResourceName;
                    RewardQuantity = mNumberProjectilesToSpawn = Math.Abs(reward.Quantity);
                    mEndQuantity = reward.ResourceName == "Gold" ? FApp.PlayerMeta.Gold : FApp.PlayerMeta.Gems;
                    mNumberProjectilesSpawned = 0;
                    mProjectileStartTime = Time.time;
                }
                // Stays set until RemoveSwappingFXs clears it.
                FApp.HUD.PageBlade.FlowManager.SkipFlowCheck = true;
            }
            else
            {
                FConsoleCore.Error(result.Detail);
            }
        });
    }

    /// <summary>
    /// Navigates to the quest's target, checking in order a campaign, a challenge, then a GoToPage
    /// of Multiplayer; other GoToPage values do nothing. While the blade page is teaching, guided
    /// navigation is used instead of the normal mode switch.
    /// </summary>
    protected void HandleGoToButton(FUIButton button, FTouch touch)
    {
        if (Quest == null)
        {
            return;
        }

        FApp.SoundManager.PlaySoundSet("UIButton");

        FProtoQuest protoQuest = FMeta.QuestManager.GetQuest(Quest.Name);

        if (protoQuest == null
            || (string.IsNullOrEmpty(protoQuest.QuestCampaign)
            && string.IsNullOrEmpty(protoQuest.QuestChallenge)
            && string.IsNullOrEmpty(protoQuest.GoToPage)))
        {
            return;
        }

        if (FApp.HUD.PageBlade.IsTeaching)
        {
            if (!string.IsNullOrEmpty(protoQuest.QuestCampaign))
            {
                // In teaching mode, a campaign quest starts the fixed tutorial map only when the
                // player has no Normal wins in that named campaign; otherwise nothing happens.
                if (FApp.PlayerMeta.GetNumberCampaignLevelsWon("CouncilCampaign", "Normal") == 0)
                {
                    FApp.HUD.PageSolo.HackStuffCampaignMode(protoQuest.QuestCampaign, "MapStoryFTUE003", "Normal");
                    FApp.HUD.PageSolo.SetMode(0, true);
                    FApp.HUD.PageSolo.HandlePlayEvent();
                }
            }
            else if (!string.IsNullOrEmpty(protoQuest.QuestChallenge))
            {
                FApp.HUD.PageBlade.TeachNagivateToChallenge(protoQuest.QuestChallenge);
            }
            else if (!string.IsNullOrEmpty(protoQuest.GoToPage) && protoQuest.GoToPage == "Multiplayer")
            {
                FApp.HUD.PageBlade.TeachNavigateToMultiplayerPage();
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(protoQuest.QuestCampaign))
            {
                // Outside teaching, the solo page opens in campaign mode before the quest's
                // campaign is selected.
                FApp.HUD.PageBlade.SetSubMode(FPageBlade.Modes.Solo, "Campaign");

                FApp.HUD.PageSolo.SelectCampaign(protoQuest.QuestCampaign);
            }
            else if (!string.IsNullOrEmpty(protoQuest.QuestChallenge))
            {
                FApp.HUD.PageBlade.SetSubMode(FPageBlade.Modes.Solo, "Challenge");
                FApp.HUD.PageSolo.SelectChallenge(protoQuest.QuestChallenge);
            }
            else if (!string.IsNullOrEmpty(protoQuest.GoToPage) && protoQuest.GoToPage == "Multiplayer")
            {
                FApp.HUD.PageBlade.SetNextMode(FPageBlade.Modes.Multiplayer, string.Empty);
            }
        }
    }

    /// <summary>
    /// Campaign and challenge quests start the first level set, in the dictionary's enumeration
    /// order, that has a Normal record with no wins; the method returns for these quests even when
    /// nothing launches. All other cases, including a null quest, start multiplayer play.
    /// </summary>
    protected void HandlePlayButton(FUIButton button, FTouch touch)
    {
        if (Quest != null)
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            FProtoQuest protoQuest = FMeta.QuestManager.GetQuest(Quest.Name);

            if (protoQuest != null && (!string.IsNullOrEmpty(protoQuest.QuestCampaign) || !string.IsNullOrEmpty(protoQuest.QuestChallenge)))
            {
                if (FApp.PlayerMeta != null)
                {

                    bool isCampaign = !string.IsNullOrEmpty(protoQuest.QuestCampaign);
                    bool isChallenge = !string.IsNullOrEmpty(protoQuest.QuestChallenge);

                    FLevelGroupInfo campaign = null;
                    FMetaProtoLevelGroup campaignSection = null;

                    if (isCampaign)
                    {
                        campaign = FApp.PlayerMeta.GetCampaignLevelGroupInfo(protoQuest.QuestCampaign);
                        campaignSection = FMeta.LevelDefManager.GetCampaignGroup(protoQuest.QuestCampaign);
                    }
                    else if (isChallenge)
                    {
                        campaign = FApp.PlayerMeta.GetChallengeLevelGroupInfo(protoQuest.QuestChallenge);
                        campaignSection = FMeta.LevelDefManager.GetChallengeGroup(protoQuest.QuestChallenge);
                    }

                    if (campaign != null && campaignSection != null && campaign.Levels != null)
                    {
                        // Level sets without a Normal entry are skipped rather than treated as
                        // unbeaten.
                        foreach (KeyValuePair<string, FLevelSetInfo> levelSet in campaign.Levels)
                        {
                            if (levelSet.Value.Difficulties != null)
                            {
                                if (levelSet.Value.Difficulties.ContainsKey("Normal") && levelSet.Value.Difficulties["Normal"].Wins <= 0)
                                {
                                    FMetaProtoLevelSet levelSetDef = campaignSection.GetLevelSetDef(levelSet.Key);

                                    if (levelSetDef != null)
                                    {
                                        FMetaProtoLevel level = levelSetDef.GetLevel("Normal");

                                        if (level != null)
                                        {
                                            if (isCampaign)
                                            {
                                                FApp.HUD.PageSolo.HackStuffCampaignMode(protoQuest.QuestCampaign, level.MapName, "Normal");
                                                FApp.HUD.PageBlade.SetSubMode(FPageBlade.Modes.Solo, "Campaign");
                                                FApp.HUD.PageSolo.HandlePlayEvent();
                                            }
                                            else
                                            {
                                                FApp.HUD.PageSolo.HackStuffChallengeMode(protoQuest.QuestChallenge, levelSetDef.Name, "Normal");
                                                FApp.HUD.PageBlade.SetSubMode(FPageBlade.Modes.Solo, "Challenge");
                                                FApp.HUD.PageSolo.HandlePlayEvent();
                                            }
                                        }
                                    }

                                    // The loop stops at the first unbeaten set even if its
                                    // definition or Normal level is missing, so later sets are
                                    // never tried.
                                    break;
                                }
                            }
                        }
                    }
                }

                return;
            }
        }

        if (FApp.HUD.PageMultiplayer != null)
        {
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "QuestPlayPressed");
            FApp.HUD.PageBlade.SetSubMode(FPageBlade.Modes.Multiplayer, string.Empty);
            FApp.HUD.PageMultiplayer.HandlePlayEvent();

            // SetQuest re-reads the server state, which shows the cancel button if matchmaking has
            // begun.
            SetQuest(Quest, false); // Ensure correct visuals for quest progress (mainly, in case of tutorial quest)
        }
    }

    /// <summary>
    /// Cancels the server game and rebuilds the card, which swaps cancel back to play or go-to once
    /// the state has left matchmaking.
    /// </summary>
    protected void HandleCancelButton(FUIButton button, FTouch touch)
    {
        if (FApp.ServerGameManager != null)
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoMetaGameEvent(FApp.MetaManager, "QuestPlayCanceled");
            FApp.ServerGameManager.Cancel();
            SetQuest(Quest, false);// Ensure correct visuals for quest progress (mainly, in case of tutorial quest canceled)
        }
    }

    /// <summary>
    /// Skipping needs a quest, a meta manager and no cooldown, and is refused when TryConcernBlock
    /// returns true; otherwise a confirmation dialog opens and declining does nothing.
    /// </summary>
    protected void HandleSkipButton(FUIButton button, FTouch touch)
    {
        if(Quest == null || FApp.MetaManager == null)
            return;

        if(Quest.OnCooldown)
            return;

        if (FApp.MetaManager.TryConcernBlock())
            return;

        string title = FLoc.GetString("Quests.SkipDialog.Title");
        string message = FLoc.GetString("Quests.SkipDialog.Body");
        string yesButtonText = FLoc.GetString("YesButton");
        string noButtonText = FLoc.GetString("NoButton");

        FApp.SoundManager.PlaySoundSet("UI.Quest.Skip");
        FApp.HUD.OpenYesNoDialog(title, message, yesButtonText, HandleSkipQuestConfirmed,
            noButtonText, null, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
    }

    private void HandleSkipQuestConfirmed()
    {
        // The card is rebuilt right after sending, and SkipQuestCallback rebuilds it again only
        // when the skip failed.
        FApp.MetaManager.CallSkipQuest(Quest.Name, SkipQuestCallback, false);
        SetQuest(Quest, false);
    }

    protected void SkipQuestCallback(FMetaCommand command, FMetaCommandResult result)
    {
        if (!result.WasSuccessful())
        {
            SetQuest(Quest, false);
        }
    }

    /// <summary>
    /// Plays the two-layer dissolve. With a playtime of 3.6 the card's alpha drops to zero at 1.512
    /// seconds, the under layer is removed at 3.6 seconds, where a redeem also requests the next
    /// quest, and the above layer is removed at 7.0 seconds.
    /// </summary>
    public void StartQuestDissolveFX(float playtime, bool fromRedeem = false)
    {
        if (mQuestDissolveAboveFX != null)
        {
            FNode.Cleanup(mQuestDissolveAboveFX);
            mQuestDissolveAboveFX = null;
        }
        if (mQuestDissolveUnderFX != null)
        {
            FNode.Cleanup(mQuestDissolveUnderFX);
            mQuestDissolveUnderFX = null;
        }

        // The above layer uses separate x and y scales, while the under layer uses a single
        // uniform scale.
        mQuestDissolveAboveFX = new FGameObjectNode("Prefabs/UI/FXQuestDissolveSortAbove");
        mQuestDissolveAboveFX.ScaleX = 0.0255f;
        mQuestDissolveAboveFX.ScaleY = 0.0175f;
        mQuestDissolveUnderFX = new FGameObjectNode("Prefabs/UI/FXQuestDissolveSortUnder");
        mQuestDissolveUnderFX.Scale = 0.025f;

        // Both layers are children of the card itself, siblings of mQuestNode, but are docked to
        // mQuestNode's rectangle.
        mQuestDissolveAboveFX.SetParent(this);
        mQuestDissolveUnderFX.SetParent(this);

        mQuestDissolveAboveFX.DockInside(mQuestNode, InnerDock.Mid, Size);
        mQuestDissolveUnderFX.DockInside(mQuestNode, InnerDock.Mid, Size);

        // The above layer goes to the top of the card's children and the under layer to the
        // bottom, bracketing the quest node.
        mQuestDissolveAboveFX.MoveToTop();
        mQuestDissolveUnderFX.MoveToBottom();

        AddAction(
            new FEntityActionSequence(
                new FEntityActionDelay(playtime * 0.42f),
                new FEntityActionCallMethod(() => {
                    mQuestNode.Alpha = 0f;
                }),
                new FEntityActionDelay(playtime * 0.58f),
                new FEntityActionCallMethod(() => {
                    if (mQuestDissolveUnderFX != null)
                    {
                        mQuestDissolveUnderFX.Unparent();
                    }

                    if (fromRedeem)
                    {
                        IsWaitingArrival = true;
                        FApp.HUD.PageQuest.CheckNewQuest();
                    }
                }),
                new FEntityActionDelay(3.4f),//this is the rest of duration of effect + 0.3
                new FEntityActionCallMethod(() => {
                    if (mQuestDissolveAboveFX != null)
                    {
                        mQuestDissolveAboveFX.Unparent();
                    }
            })
        ));
    }

    /// <summary>
    /// Plays the arrival of a new quest. After 0.1 seconds the sound plays, mQuestNode collapses to
    /// scale 0, SetQuest installs the quest and resets alpha, then the node pops to 1.1 over 0.3
    /// seconds and settles to 1.0 over 0.25 seconds before IsSwapping is cleared. With a playtime
    /// of 2 the under layer goes at 2 seconds and the above layer at 6.
    /// </summary>
    public void StartQuestArriveFX(FQuest q, float playtime)
    {
        if (mQuestArriveAboveFX != null)
        {
            FNode.Cleanup(mQuestArriveAboveFX);
            mQuestArriveAboveFX = null;
        }

        if (mQuestArriveUnderFX != null)
        {
            FNode.Cleanup(mQuestArriveUnderFX);
            mQuestArriveUnderFX = null;
        }

        mQuestArriveAboveFX = new FGameObjectNode("Prefabs/UI/FXQuestNewSortAbove");
        mQuestArriveAboveFX.ScaleX = 0.0255f;
        mQuestArriveAboveFX.ScaleY = 0.0175f;
        mQuestArriveUnderFX = new FGameObjectNode("Prefabs/UI/FXQuestNewSortUnder");
        mQuestArriveUnderFX.Scale = 0.025f;

        mQuestArriveAboveFX.SetParent(this);
        // The under layer is a child of mQuestNode, unlike in the dissolve, so it follows that
        // node's scale tween.
        mQuestArriveUnderFX.SetParent(mQuestNode);

        mQuestArriveAboveFX.DockInside(mQuestNode, InnerDock.Mid, Size);
        mQuestArriveUnderFX.DockInside(mQuestNode, InnerDock.Mid, Size);
        
        AddAction(
            new FEntityActionSequence(
                new FEntityActionDelay(0.1f),
                new FEntityActionCallMethod(() =>
                {
                    FApp.SoundManager.PlaySoundSet("UI.QuestReappear");
                    mQuestNode.Scale = 0f;
                    SetQuest(q, false);
                    mQuestNode.AddAction(new FEntityActionSequence(
                     new FEntityActionTweenPropertyToFloat(0.3f, "Scale", 1.1f, GoEaseType.Linear),
                     new FEntityActionTweenPropertyToFloat(0.25f, "Scale", 1.0f, GoEaseType.Linear),
                     new FEntityActionCallMethod(() =>
                     {
                         IsSwapping = false;
                     })
                     ));
                    if (mQuestArriveAboveFX != null)
                    {
                        mQuestArriveAboveFX.MoveToTop();
                    }

                    if (mQuestArriveUnderFX != null)
                    {
                        mQuestArriveUnderFX.MoveToBottom();
                    }
                }),
                new FEntityActionDelay(playtime - 0.1f),
                new FEntityActionCallMethod(() => {
                    if (mQuestArriveUnderFX != null)
                    {
                        mQuestArriveUnderFX.Unparent();
                    }
                }),
                new FEntityActionDelay(4f),
                new FEntityActionCallMethod(() => {
                    if (mQuestArriveAboveFX != null)
                    {
                        mQuestArriveAboveFX.Unparent();
                    }
                })
            ));
    }

    /// <summary>
    /// Cancels a swap in progress: detaches all four swap effects, stops mQuestNode's tweens and
    /// pulse, restores scale 1 and clears both swap flags and the flow check skip set by a redeem.
    /// </summary>
    public void RemoveSwappingFXs()
    {
        if (mQuestArriveUnderFX != null)
        {
            mQuestArriveUnderFX.Unparent();
        }

        if (mQuestArriveAboveFX != null)
        {
            mQuestArriveAboveFX.Unparent();
        }

        if (mQuestDissolveAboveFX != null)
        {
            mQuestDissolveAboveFX.Unparent();
        }

        if (mQuestDissolveUnderFX != null)
        {
            mQuestDissolveUnderFX.Unparent();
        }

        mQuestNode.StopAllActions(false);
        mQuestNode.RemoveAllActions();
        mQuestNode.StopTweenActionsOfProperty("Scale");
        mQuestNode.Scale = 1f;
        IsWaitingArrival = false;
        IsSwapping = false;
        FApp.HUD.PageBlade.FlowManager.SkipFlowCheck = false;
    }

    /// <summary>
    /// While AnimateProgress runs, the label shows the animated value rounded up, so 4.2 out of 10
    /// reads as 5 of 10.
    /// </summary>
    public void UpdateAnimation()
    {
        if (mProgressBarTweening)
        {
            mProgressText.Text = FLoc.Format("Quest.Progress", Mathf.CeilToInt(CurrAnimateProgress), MaxAnimateProgress);
        }
    }

    /// <summary>
    /// Sets the bar to last over max without animating, so 3, 5 and 10 give 0.3 and a label
    /// formatted with 3 and 10, then stores the three values for AnimateProgress.
    /// </summary>
    public void InitAnimateProgress(int lastProgress, int curProgress, int maxProgress)
    {
        if(mProgress == null && mProgressText == null)
        {
            return;
        }

        mProgress.SetPercentage((float)lastProgress / (float)maxProgress, false, false);
        mProgressText.Text = FLoc.Format("Quest.Progress", lastProgress, maxProgress);

        PrevAnimateProgress = lastProgress;
        CurrAnimateProgress = curProgress;
        MaxAnimateProgress = maxProgress;
    }

    /// <summary>
    /// Tweens the bar to CurrAnimateProgress divided by the quest goal over 0.2 seconds, so 5 of 10
    /// reaches 0.5, while CurrAnimateProgress itself tweens from the previous value, and the final
    /// label uses the quest goal.
    /// </summary>
    public void AnimateProgress()
    {
        mProgressBarTweening = true;

        FEntityActionSequence sequence = new FEntityActionSequence(
            new FEntityActionTweenPropertyToFloat(0.2f, "Percentage", CurrAnimateProgress / Quest.Goal)
        );
        mProgress.AddAction(sequence);

        sequence = new FEntityActionSequence(
            new FEntityActionTweenPropertyToFloat(0.2f, "CurrAnimateProgress", PrevAnimateProgress, CurrAnimateProgress),
            new FEntityActionCallMethod(() =>
            {
                mProgressBarTweening = false;
                mProgressText.Text = FLoc.Format("Quest.Progress", Mathf.CeilToInt(CurrAnimateProgress), Quest.Goal);
            })
        );

        AddAction(sequence);
    }

    /// <summary>
    /// After 0.3 seconds, overlays a dialog background fading to half alpha and a tilted complete
    /// label that shrinks from scale 3 to 1 over 0.2 seconds; neither node is stored on the card.
    /// </summary>
    public void AnimateComplete(int count, bool useProgress)
    {
        string textString;
        string iconString;
        GetQuestRewardInfo(Quest.Quest, out textString, out iconString);

        FGameUtil.DelayExecute(0.3f, () =>
        {
            FSlicedSprite background = new FSlicedSprite("DialogBackground001.png");
            background.SetParent(mQuestNode);
            background.DockInside(this, InnerDock.Mid, Size);
            background.Alpha = 0;
            background.AddAction(new FEntityActionTweenPropertyToFloat(0.2f, "Alpha", 0, 0.5f));
            
            FLabel text = new FLabel(Name + ".CompleteLabel", "DefaultStyleStroke", FLoc.GetString("CompleteExclamationButton"), 72, false, true, false);
            text.SetParent(mQuestNode);
            text.Color = FColorNames.Get("UIEmphasis");
            text.Rotation = -10;
            text.DockInside(this, InnerDock.Mid, new Vector2(256, 256));
            text.AddAction(new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 3, 1, GoEaseType.CircIn));
        });
    }
}
