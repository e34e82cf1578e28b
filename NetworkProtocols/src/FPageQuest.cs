/*
 * Builds and runs a tabbed quest page that shows one quest card per active quest slot, each paired
 * with a looping ready effect. LayoutPage sizes the cards from the contents height and screen
 * height, then stacks them horizontally inside a framed background with a season-end label below.
 * FillQuests takes candidates from GetNewQuests, which drops quests already held or reserved by a
 * card, and hands them to free cards in slot order, either directly or through staggered dissolve
 * and arrive animations. While on stage the page shows its own resource node in place of the blade
 * page's, listens for new-quest events and tells the server quests are no longer new;
 * HandleRemovedFromStage undoes these steps. It also counts quests that need attention and sets up
 * teaching steps that point at redeem or go-to buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using static Futile;
using UnityEngine;
using TangoMeta;
using BXPCoreUtil;
using TangoAsServiceApi.protodef;

public class FPageQuest : FPageTabbed
{
	/// <summary>
	/// Framed panel that the quest stack, the season label and any shown ready effects are docked
	/// into.
	/// </summary>
	protected FSlicedSprite mContentsBackground;
	protected FNode mQuestsNode;
	protected FNodeStack mQuestStack;
	protected FResourceNode mResourceNode;
	protected Vector2 mContentsBackgroundSize = Vector2.zero;
	/// <summary>
	/// mQuestItems and mQuestReadyLoopFXs are filled together in the constructor, so index i of one
	/// always belongs to index i of the other; SetCompleteFXs and LayoutPage rely on this pairing.
	/// </summary>
	protected List<FQuestItem> mQuestItems = new List<FQuestItem>();
	protected List<FGameObjectNode> mQuestReadyLoopFXs = new List<FGameObjectNode>();
	protected FLabel mSeasonEndLabel;

	public FPageQuest(string name)
		: base(name, false)
	{
		// ContentsBackground
		mContentsBackground = new FSlicedSprite(Name + ".Background", "FrameLight3.png", -1f);
		mContentsBackground.SetParent(mContents);

		// ResourceNode
		mResourceNode = new FResourceNode(Name + ".ResourceNode", true);

		// QuestStack
		mQuestStack = new FNodeStack(Name + ".QuestStack", FNodeStack.Modes.Horizontal, 64.0f);
		mQuestStack.SetParent(mContents);

		// Effects are created without a parent and stay invisible until SetCompleteFXs attaches
		// them.
		for (int iQuestItem = 0; iQuestItem < FQuestManager.MaxActiveQuests; iQuestItem++)
		{
			mQuestItems.Add(new FQuestItem());

			// Add QuestReadyLoopFX
			mQuestReadyLoopFXs.Add(new FGameObjectNode("Prefabs/UI/FXQuestReadyLoop"));
			mQuestReadyLoopFXs[iQuestItem].Scale = 0.025f;
		}

		// SeasonEndLabel
		mSeasonEndLabel = new FLabel(Name + ".SeasonEnd", "DefaultStyleLight", string.Empty, 36, true);
		mSeasonEndLabel.SetParent(mContents);
		mSeasonEndLabel.Color = FColorNames.Get("UIBody");
	}

	public List<FQuestItem> QuestItems { get { return mQuestItems; } }
	public FResourceNode ResourceNode { get { return mResourceNode; } }

	public override void LayoutPage()
	{
		base.LayoutPage();

		const float InnerMargin = 32.0f;
		string seasonEndString = FApp.SeasonManager.GetSeasonEndNotificationString();
		// Contents height is scaled by cGridScale and floored, and it drives every other size
		// computed below.
		int contentsHeight = Mathf.FloorToInt(mContentsSize.y * cGridScale);

		// Background size based on inner margin
		mContentsBackgroundSize = new Vector2(mContentsSize.x - 72.0f, contentsHeight);
		// Card height is contents height minus 16% of screen height, capped at 656, and width
		// keeps a fixed ratio; e.g. contentsHeight 900 on a 1080 screen gives 900 - 172 = 728,
		// capped to 656, and width floor(656 * 0.659375) = 432.
		int inHeight = contentsHeight - Mathf.FloorToInt(Futile.Screen.Height * 0.16f);
		inHeight = Mathf.Min(inHeight, 656);
		Vector2 inSize = new Vector2(Mathf.FloorToInt(inHeight * 0.659375f), inHeight);
		// Stack width is the card width times the slot count, e.g. 432 * 3 = 1296 if there were
		// three slots.
		Vector2 totalSize = new Vector2(inSize.x * FQuestManager.MaxActiveQuests, inSize.y);

		// Grows by 0.3 per screen pixel above 1080 and goes negative below it (1440 gives 108, 720
		// gives -108), shifting the stack's vertical offset.
		float extraPadding = (Futile.Screen.Height - 1080) * 0.3f;

		// Dock background
		mContentsBackground.DockInside(mContents, InnerDock.Center, mContentsBackgroundSize, 0, Mathf.Floor(72 * mContentsSize.y / cDefaultContentsHeight));

		// Dock stack
		mQuestStack.DockInside(mContentsBackground, InnerDock.Left, totalSize, -InnerMargin - 16.0f, -48 - extraPadding);
		// Gap between cards comes from a third of the contents width minus a card width; e.g.
		// width 1920 with cards 432 wide gives 640 - 432 - 138 = 70.
		mQuestStack.BetweenItemDefaultMargin = Mathf.FloorToInt(mContentsSize.x / 3.0f - inSize.x) - 138;

		mSeasonEndLabel.Text = seasonEndString;
		mSeasonEndLabel.DockInside(mContentsBackground, InnerDock.Bottom, new Vector2(mContentsBackgroundSize.x - InnerMargin*2, 56), 0, 16f);

		// Layout and pad quest items in the stack
		for (int questItem = 0; questItem < mQuestItems.Count; questItem++)
		{
			// Layout items
			mQuestItems[questItem].Layout(inSize);
			// Each card must be laid out at inSize before stacking, since the stack places it by
			// that size.
			mQuestStack.StackChild(mQuestItems[questItem], inSize, new Vector2(InnerMargin * 3, 0));

			// Rearrange quest ready loop fx
			mQuestReadyLoopFXs[questItem].DockInside(mQuestItems[questItem], InnerDock.Center, inSize, -64, inSize.y * 0.05f);
		}

		// Fixes z-order for LWideShadowTile node inside rows that would otherwise appear on top of the child rows
		for (int i = mQuestItems.Count-1; i >= 0; i--)
			mQuestItems[i].MoveToTop();

		// Docking changed positions and sizes of many nodes, so the whole subtree is marked for
		// redraw.
		MarkDirtyRecursive();
	}

	public void SetCompleteFXs(FQuestItem questItem, bool show)
	{
		// Cards are matched by reference; a card not in the list leaves -1 and the call does
		// nothing.
		int questItemsIndex = -1;
		for (int i = 0; i < mQuestItems.Count; i++)
		{
			if (mQuestItems[i] == questItem)
			{
				questItemsIndex = i;
				break;
			}
		}

		if (questItemsIndex != -1)
		{
			// The effect is parented to the background rather than the card, keeping the position
			// that LayoutPage docked it to; hiding only detaches it.
			if (show)
				mQuestReadyLoopFXs[questItemsIndex].SetParent(mContentsBackground);
			else
				mQuestReadyLoopFXs[questItemsIndex].Unparent();
		}
	}

	public override void Refresh()
	{
		// Layout runs before filling so cards already have their size when quests are set on them.
		base.Refresh();
		LayoutPage();
		FillQuests();
	}

	public void RefreshQuestCards()
	{
		for(int i = 0; i < mQuestItems.Count; i++) 
		{
			// Cards that hold a quest are re-set with the same quest to redraw them; free cards
			// are left alone.
			if(!mQuestItems[i].IsAvailable)
			mQuestItems[i].SetQuest(mQuestItems[i].Quest, false);
		}
	}

	public void CheckNewQuest() 
	{
		// Same sequence as Refresh, but filling uses the swap animations instead of setting quests
		// at once.
		base.Refresh();
		LayoutPage();
		FillQuests(true);
	}

	public void GetNewQuests(out List<FQuest> newQuests)
	{
		newQuests = new List<FQuest>();

		// With no player meta or quest list the result is an empty list, so FillQuests clears free
		// cards.
		if (FApp.PlayerMeta == null || FApp.PlayerMeta.Quests == null)
		{
			return;
		}

		// Sorting first makes candidates come out in slot order, which FillQuests uses when it
		// hands them to cards one by one.
		FApp.PlayerMeta.Quests.SortQuestBySlotOrder();

		// Start debug logging
		LogQuestsStatus("PageQuest.Pre-FillQuest():");

		// Query new quests from meta
		for (int index = 0; index < FApp.PlayerMeta.Quests.Count; index++) 
		{
			// Keeps quests that are not on cooldown, and on-cooldown quests whose refresh time is
			// still in the future.
			if(!FApp.PlayerMeta.Quests[index].OnCooldown || FApp.PlayerMeta.Quests[index].QuestRefreshTime > DateTime.UtcNow) 
			{
				newQuests.Add(FApp.PlayerMeta.Quests[index]);
			}
		}

		// Logic from FillQuest, eliminates active and swapping quests from new quest list
		for (int idx = 0; idx < mQuestItems.Count; idx++) 
		{
			// Current quests match?
			if (mQuestItems[idx].IsSwapping || mQuestItems[idx].IsRedeeming)
			{
				if (mQuestItems[idx].NextQuest != null)
				{
					// A swapping or redeeming card reserves its next quest, so it is removed by
					// DBID and the held-quest check is skipped; if NextQuest is null the card
					// falls through to that check.
					newQuests.RemoveAll(q => q.Quest.DBID == mQuestItems[idx].NextQuest.Quest.DBID);
					continue;
				}
			}

			// No pending active quest, we can change.
			if (!mQuestItems[idx].IsAvailable) 
			{
				// A card that is not available keeps its current quest, so that quest is removed
				// to stop it being given to a second card.
				newQuests.RemoveAll(q => q.Quest.DBID == mQuestItems[idx].Quest.Quest.DBID);
				continue;
			}
		}
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		LayoutPage();
		FillQuests();
		// Runs after layout and filling so the transition plays on cards that are already placed
		// and filled.
		TransitionIn(mDialog);
		RefreshQuestCards();

		// We will use the resource node from the loot drop page
		if (mResourceNode != null && FApp.HUD.PageBlade != null && FApp.HUD.PageBlade.ResourceNode != null && FApp.PlayerMeta != null)
		{
			FResourceNode otherResourceNode = FApp.HUD.PageBlade.ResourceNode;

			// Setup our resource node data and visuals
			mResourceNode.SetDisplayGold(FApp.PlayerMeta.Gold);
			mResourceNode.SetDisplayGems(FApp.PlayerMeta.Gems);
			mResourceNode.SetDisplayInks(FApp.PlayerMeta.Ink);
			mResourceNode.SetPlayerLevel(FApp.PlayerMeta.PlayerLevel);
			mResourceNode.HandleNameChanged();
			mResourceNode.HandleGuildDetailsChanged();
			mResourceNode.HandleRankChanged();

			// Hook up events and layout with the other node we will use its position
			mResourceNode.SetParent(this);

			// Clearing the position first keeps any earlier offset from adding to the left dock.
			mResourceNode.ClearPosition();
			mResourceNode.DockInside(this, InnerDock.Left, FResourceNode.cResourceNodeSize, 0, 0);
			mResourceNode.Layout();

			// The blade page's node is hidden rather than removed, so only this page's node is
			// visible; HandleRemovedFromStage sets it back to 1.
			FApp.HUD.PageBlade.ResourceNode.Alpha = 0.0f;
		}

		CheckAndPlayNewQuestFXs();
		// The server takes in the quests' progress; the cards then show the quests finished since ready to collect.
		FApp.MetaManager.CallUpdateQuests((command, result) => { if (OnStage) RefreshQuestCards(); });
		FApp.MetaManager.CallSetQuestsNotNew(null);

		// This subscription is undone in HandleRemovedFromStage, so each add has a matching
		// remove.
		if (FApp.PlayerMeta != null && FApp.PlayerMeta.Quests != null)
			FApp.PlayerMeta.Quests.AddGotNewQuestEvent(HandleGotNewQuestEvent);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		FApp.MetaManager.CallSetQuestsNotNew(null);

		// Unhook resource node
		if (mResourceNode != null && FApp.HUD.PageBlade != null && FApp.HUD.PageBlade.ResourceNode != null)
		{
			mResourceNode.Unparent();

			FApp.HUD.PageBlade.ResourceNode.Alpha = 1.0f;
		}

		// Kill any actions
		for (int i = 0; i < mQuestItems.Count; i++)
		{
			// Stops queued animation sequences so their delegates do not fire on cards that are
			// off stage.
			mQuestItems[i].StopAllActions(false);
			mQuestItems[i].RemoveAllActions();
			mQuestItems[i].RemoveSwappingFXs();
		}

		if (FApp.PlayerMeta != null && FApp.PlayerMeta.Quests != null)
			FApp.PlayerMeta.Quests.RemoveGotNewQuestEvent(HandleGotNewQuestEvent);
	}

	protected void HandleGotNewQuestEvent()
	{
		// If any card is mid-redeem, refilling is skipped so its reward animation is not cut
		// short.
		bool inAnimation = false;
		for (int i = 0; i < mQuestItems.Count; ++i)
			inAnimation = inAnimation || mQuestItems[i].IsRedeeming;
		// Refills only when the blade page is on top; otherwise the quests are filled the next
		// time this page is added to the stage.
		if (FApp.HUD.TopPage == FApp.HUD.PageBlade && !inAnimation)
		{
			CheckNewQuest();
		}

		if (FApp.HUD.PageQuest.OnStage)
			FApp.MetaManager.CallSetQuestsNotNew(null);
	}

	protected void LogQuestsStatus(string status)
	{
		FConsoleCore.Output(status);
		for (int i = 0; i < mQuestItems.Count; i++)
		{
			// For a swapping card the next quest is logged, since that is what the card is about
			// to show.
			FQuest quest = mQuestItems[i].IsSwapping ? mQuestItems[i].NextQuest : mQuestItems[i].Quest;
			if (quest != null)
				FConsoleCore.Output("\t\tPageQuest.QuestItem[" + i + "]: " + quest.Name + ", " + quest.State + ", " + quest.QuestRefreshTime);
			else
				FConsoleCore.Output("\t\tPageQuest.QuestItem[" + i + "]: null");
		}
		if (FApp.PlayerMeta == null || FApp.PlayerMeta.Quests == null)
			return;
		for (int i = 0; i < FApp.PlayerMeta.Quests.Count; i++)
		{
			FQuest quest = FApp.PlayerMeta.Quests[i];
			if (quest != null)
				FConsoleCore.Output("\t\tPlayerMeta.Quests[" + i + "]: " + quest.Name + ", " + quest.State + ", " + quest.QuestRefreshTime);
			else
				FConsoleCore.Output("\t\tPlayerMeta.Quests[" + i + "]: null");
		}
	}


	protected void FillQuests(bool doSawpEffect = false)
	{
		// Debug
		List<FQuest> newQuests;
		GetNewQuests(out newQuests);
		for(int qnidx = 0; qnidx < newQuests.Count;qnidx ++)
			FConsoleCore.Output("newQuests['" + qnidx + "']:"+newQuests[qnidx].Name);

		// Index into newQuests; candidates are handed out in order, one per free card.
		int mNewQuestCounter = 0;
		// Staggers swap animations per card: the first starts at 0.1 s, the second at 3.9 s, the
		// third at 7.7 s.
		float delay = 0.1f;
		// Query new quests first
		for (int q = 0; q < FQuestManager.MaxActiveQuests && q< mQuestItems.Count; q++)
		{
			// The loop variable is shared by every delegate created in the loop, so the card is
			// copied into a local for the closures.
			FQuestItem qi = mQuestItems[q];

			// No pending active quest, we can change.
			if (mQuestItems[q].IsAvailable && !mQuestItems[q].IsSwapping)
			{
				// No New Quest QUery, Clean Quest Slot.
				FQuest nq = null;

				// Once the candidates run out, the remaining free cards get null, which empties
				// them.
				if (mNewQuestCounter < newQuests.Count)
				{
					nq = newQuests[mNewQuestCounter];
					mNewQuestCounter++;
				}
				// Without the swap effect the card is set directly and no animation is queued.
				if (!doSawpEffect)
				{
					mQuestItems[q].SetQuest(nq);
				}
				else
				{
					// Because active quest cannot be redeemed.
					// We don't need to check isRedeeming here.
					if (mQuestItems[q].IsWaitingArrival)
					{
						// A waiting card takes the new candidate as its next quest, or keeps its
						// existing NextQuest when none is left, then plays the reward animation
						// and the arrive effect after it.
						if (nq != null)
							mQuestItems[q].SetNextQuest(nq);
						else
							nq = mQuestItems[q].NextQuest;
						mQuestItems[q].AddAction(new FEntityActionSequence(

							// Wait for fly burst coming back
							new FEntityActionDelay(mQuestItems[q].DoRewardAnimation()),

							// Show new quest come out
							new FEntityActionCallMethod(delegate {
								qi.StartQuestArriveFX(nq, 4.5f);
							})
						));
					}
					else if (mQuestItems[q].IsRedeeming)
					{
						// A redeeming card only has its next quest queued; the redeem flow shows
						// it later.
						mQuestItems[q].SetNextQuest(nq);
					}
					else if (mQuestItems[q].Quest != nq)
					{
						// Set Action to do
						mQuestItems[q].IsSwapping = true;
						mQuestItems[q].SetNextQuest(nq);
						// Earlier sequences are cleared so an old arrive effect cannot overwrite
						// this swap.
						mQuestItems[q].StopAllActions(false);
						mQuestItems[q].RemoveAllActions();
						// Sequence: wait the stagger delay, play the collect sound with a 3.6 s
						// dissolve, wait 3.6 s, then run a 4.5 s arrive of the new quest.
						mQuestItems[q].AddAction(
							new FEntityActionSequence(
								new FEntityActionDelay(delay),
								new FEntityActionCallMethod(
									delegate {
									    FApp.SoundManager.PlaySoundSet("UI.QuestCollect");
										qi.StartQuestDissolveFX(3.6f);
									}),
								new FEntityActionDelay(3.6f),
								new FEntityActionCallMethod(
									delegate {
										qi.StartQuestArriveFX(nq, 4.5f);
									})
							)
						);
						// 3.6f - time disappear - time appear
						delay += (3.6f + 0.2f);
					}
				}
			}

			// No animation card, go for reward animation.
			// Only called when closed quest and "isWaitngArrival and !isAvailable" only after
			// Add Only Reward animation.
			else if (!mQuestItems[q].IsAvailable
				&& mQuestItems[q].Quest.OnCooldown
				&& mQuestItems[q].IsWaitingArrival
				)
			{
				FQuest nq;
				// When the refresh time has already passed, the slot arrives empty; otherwise the
				// same quest is shown again after the reward animation.
				nq = qi.Quest.QuestRefreshTime < FApp.UtcNow ? null : qi.Quest;
				mQuestItems[q].AddAction(new FEntityActionSequence(
					new FEntityActionDelay(qi.DoRewardAnimation()),
					new FEntityActionCallMethod(
						delegate {
							qi.StartQuestArriveFX(nq, 4.5f);
						}
					)
				));
			}
		}
		// Cards may have changed state or children, so the page is marked for redraw before the
		// status is logged.
		MarkDirtyRecursive();
		LogQuestsStatus("PageQuest.Post-FillQuest():");
	}

	public bool IsAllQuestsSettled()
	{
		// Returns true for an empty list; any card that is swapping, redeeming or waiting on an
		// arrival makes it false.
		for (int q = 0; q < mQuestItems.Count; q++)
		{
			if (mQuestItems[q].IsSwapping) return false;
			if (mQuestItems[q].IsRedeeming) return false;
			if (mQuestItems[q].IsWaitingArrival) return false;
		}
		return true;
	} 

	private void CheckAndPlayNewQuestFXs() {
		for (int q = 0; q < mQuestItems.Count; q++)
		{
			if (mQuestItems[q].Quest == null) continue;
			// New quests are hidden (alpha 0) and revealed by the arrive effect after 0.3 s.
			if (mQuestItems[q].Quest.IsNew)
			{
				mQuestItems[q].StopAllActions(false);
				mQuestItems[q].RemoveAllActions();
				FQuestItem qi = mQuestItems[q];
				qi.QuestNode.Alpha = 0;
				FEntityActionSequence seq = new FEntityActionSequence(
					new FEntityActionDelay(0.3f),
					new FEntityActionCallMethod(
						delegate {
							qi.StartQuestArriveFX(qi.Quest, 4.5f);
						})
				);
				mQuestItems[q].AddAction(seq);
				// Marking the card as swapping makes FillQuests skip it and IsAllQuestsSettled
				// report false while the effect runs.
				mQuestItems[q].IsSwapping = true;
			}
		}
	}

	/// <summary>
	/// Returns the # of things that are considered new for the player e.g. quests they can start or claim rewards for and not ticking quests that needs checking
	/// and goto notifs
	/// </summary>
	/// <returns></returns>
	public override int GetNewStuffCount()
	{
		int newStuff = 0;

		if (FApp.PlayerMeta != null)
		{
		    if (mResourceNode != null)
		        mResourceNode.SetPlayerLevel(FApp.PlayerMeta.PlayerLevel);

            for (int i = 0, count = FApp.PlayerMeta.Quests.Count; i < count; ++i)
			{
				FQuest quest = FApp.PlayerMeta.Quests[i];
				if (quest == null)
				{
					continue;
				}

				// Only quests in progress or redeemable can count.
				if (quest.State != FQuest.States.InProgress && quest.State != FQuest.States.Redeemable)
				{
					continue;
				}

			    if (quest.Quest == null)
			    {
					continue;
			    }

				// Timer quests are re-checked against current stats before Complete is read; if
				// there is no stats manager the stats passed are null.
				if (quest.IsTimerQuest)
				{
					FStatsManager statsManager = FApp.MetaManager.GetStatsManager();
					FMetaRequirementData requirementData = new FMetaRequirementData
					{
						PlayerMeta = FApp.PlayerMeta,
						PlayerStats = statsManager?.PlayerStatsReadable
					};

					quest.CheckProgress(requirementData);
				}

				// Each quest adds at most one, for the first condition that holds.
				if (quest.Complete)
				{
					++newStuff;
				}
				else if (quest.Quest.ShowPlayButton)
				{
					++newStuff;
				}
				else if (quest.Quest.ShowGoToButton)
				{
					++newStuff;
				}
				else if (quest.IsNew)
				{
					++newStuff;
				}
			}
		}

		return newStuff;
	}

	public FQuestItem GetQuestItem(int questDBID)
	{
		foreach (FQuestItem questItem in mQuestItems)
		{
			// Returns the first card whose quest DBID matches, skipping cards with null at any
			// step of the chain.
			if (questItem != null
			    && questItem.Quest != null
			    && questItem.Quest.Quest != null
			    && questItem.Quest.Quest.DBID == questDBID)
			{
				return questItem;
			}
		}

		return null;
	}

    public override void BeginTeaching(string module, Action completeAction = null)
    {
        // A module request is ignored while another teaching is running.
        if (mIsTeaching)
            return;

        if (module == "RedeemQuest")
        {
            // When a setup finds no target, teaching ends at once; only the council module also
            // invokes completeAction in that case.
            if (!SetupRedeemQuest())
            {
                CompleteTeaching();
                return;
            }
        }
        else if (module == "RedeemTeachingQuest")
        {
            if(!SetupRedeemTeachingQuest())
            {
                CompleteTeaching();
                return;
            }
        }
        else if (module == "CouncilCampaignAnnounce")
        {
            if (!SetupCouncilCampaignAnnounce())
            {
                CompleteTeaching();
                completeAction?.Invoke();
                return;
            }
        }

        // Other module names, and setups that found a target, go straight to the base teaching
        // flow.
        base.BeginTeaching(module, completeAction);
    }

    private bool SetupRedeemTeachingQuest()
    {
        bool redeemAvailable = false;

        for (int i = 0, count = mQuestItems.Count; i < count; i++)
        {
            if (mQuestItems[i].Quest == null || mQuestItems[i].RedeemButton == null)
                continue;

            // The first card with a completed teaching-type quest and a shown redeem button gets a
            // dialogue, a required click on that button and a close step; break keeps it to one
            // card.
            if (mQuestItems[i].Quest.Complete && mQuestItems[i].RedeemButton.OnStage && mQuestItems[i].Quest.Quest.QuestType == FProtoQuest.QuestTypes.ModuleprogressTeaching)
            {
                redeemAvailable = true;

                string text = FLoc.GetString("FlowProgress.TeachingQuestRedemption.Teach002.Details");

                // The mobile text replaces the desktop text when running on mobile.
                if (FApp.OnMobile())
                    text = FLoc.GetString("FlowProgress.TeachingQuestRedemption.Teach002.Details.Mobile");

                AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), text, null, null);
                AddTeachClick(mQuestItems[i].RedeemButton, mQuestItems[i].RedeemButton.Collider);
                AddTeachDialogueClose();
                break;
            }
        }

        return redeemAvailable;
    }

    private bool SetupRedeemQuest()
    {
        bool redeemAvailable = false;

        for (int i = 0, count = mQuestItems.Count; i < count; i++)
        {
            if (mQuestItems[i].Quest == null || mQuestItems[i].RedeemButton == null)
                continue;

            // Same steps as SetupRedeemTeachingQuest, but any completed quest with a shown redeem
            // button qualifies.
            if (mQuestItems[i].Quest.Complete && mQuestItems[i].RedeemButton.OnStage)
            {
                redeemAvailable = true;
                
                string text = FLoc.GetString("FlowProgress.QuestRedemption.Teach002.Details");

                if (FApp.OnMobile())
                    text = FLoc.GetString("FlowProgress.QuestRedemption.Teach002.Details.Mobile");

                AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), text, null, null);
                AddTeachClick(mQuestItems[i].RedeemButton, mQuestItems[i].RedeemButton.Collider);
                AddTeachDialogueClose();
                break;
            }
        }

        return redeemAvailable;
    }

    private bool SetupCouncilCampaignAnnounce()
    {
        // The card is looked up through the HUD's quest page by a fixed DBID; if no card holds
        // that quest, the setup reports false.
        var questItem = FApp.HUD.PageQuest.GetQuestItem(34);

        if (questItem == null)
            return false;

        AddTeachDialogueNonModal(FPageBlade.cTeachAvatar, FLoc.GetString("FTUE.Headmaster"), FLoc.GetString("FlowProgress.CouncilCampaignAnnounce.Teach002.Details"), null, questItem.GoToButton);
        AddTeachClick(questItem.GoToButton, questItem.GoToButton.Collider);
        AddTeachDialogueClose();

        return true;
    }
}
