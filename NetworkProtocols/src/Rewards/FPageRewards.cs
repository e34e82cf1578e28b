using System;
using System.Collections.Generic;
using System.Linq;
using TangoMeta;
using UnityEngine;

/// <summary>
/// The rewards page: a title and one line per reward it is given, a gold or gems pile and the rank-up bar for
/// those rewards, its own resource bar, and Continue. Continue drains the piles into both resource bars
/// (counting them up), then runs the continue actions once and closes.
/// </summary>
public class FPageRewards : FUIPage
{
	const float cDrainTime = 2f;
	static readonly Vector2 cDialogSize = new Vector2(1200f, 760f);
	static readonly Vector2 cPileSize = new Vector2(240f, 240f);

	readonly FNode mDialog;
	readonly FSlicedSprite mBackground;
	readonly FLabel mTitle;
	readonly FNodeStack mRewardStack;
	readonly FNodeStack mPileStack;
	readonly FUIButton mContinueButton;
	readonly List<FMetaChange> mRewards = new List<FMetaChange>();
	readonly Dictionary<FRewardResourceNode, int> mPiles = new Dictionary<FRewardResourceNode, int>();
	Dictionary<string, int> mCardsOwnedBefore = new Dictionary<string, int>();
	string mStyle = string.Empty;
	float mDrainStart = -1f;
	int mDrainsLeft;

	public FPageRewards(string name) : base(name)
	{
		Modal = true;
		TransitionStyle = TransitionStyles.Scale;
		mDialog = new FNode(Name + ".Dialog");
		mDialog.SetParent(this);
		mBackground = new FSlicedSprite(Name + ".Background", "DialogBackground004.png");
		mBackground.SetParent(mDialog);
		mTitle = new FLabel(Name + ".Title", "DefaultStyleStroke", string.Empty, 64f);
		mTitle.SetParent(mDialog);
		mRewardStack = new FNodeStack(Name + ".Rewards", FNodeStack.Modes.Vertical, 8f);
		mRewardStack.SetParent(mDialog);
		mPileStack = new FNodeStack(Name + ".Piles", FNodeStack.Modes.Horizontal, 32f);
		mPileStack.SetParent(mDialog);
		mContinueButton = FUI.Buttons.AllocateStandardButton2(Name + ".ButtonContinue", HandleContinueButton);
		mContinueButton.SetParent(mDialog);
		ResourceNode = new FResourceNode(Name + ".ResourceNode", false);
	}

	/// <summary>Run once when the player continues past the rewards, then cleared.</summary>
	public event Action ContinuePressAction;

	public FResourceNode ResourceNode { get; private set; }
	/// <summary>Whether the resource bar shows the gains as counters.</summary>
	public bool ShowStats { get; set; }
	public bool IsSeasonReward { get; set; }
	/// <summary>The pack whose loot is shown, for the log; null for other rewards.</summary>
	public FMetaProtoPack PackToOpen { get; private set; }
	public IList<FMetaChange> Rewards { get { return mRewards.AsReadOnly(); } }

	public void SetupDisplay(string title, string style)
	{
		mTitle.Text = title;
		mStyle = style;
	}

	public void SetPackToOpen(FMetaProtoPack pack) { PackToOpen = pack; }

	/// <summary>Notes the cards the player owns before a pack opens, so cards new to the player are marked.</summary>
	public void SetupCardProgressPre()
	{
		mCardsOwnedBefore = FApp.PlayerMeta == null ? new Dictionary<string, int>() : new Dictionary<string, int>(FApp.PlayerMeta.Cards);
	}

	public void ClearRewards()
	{
		mRewards.Clear();
		mRewardStack.ClearStack(true);
		mPileStack.ClearStack(true);
		mPiles.Clear();
	}

	/// <summary>Adds the rewards to show, after clearing those shown before when asked.</summary>
	public void AddRewards(List<FMetaChange> rewards, bool clear = false)
	{
		if (clear)
			ClearRewards();
		if (rewards == null)
			return;
		foreach (FMetaChange reward in rewards)
		{
			mRewards.Add(reward);
			FLabel line = new FLabel(Name + ".Reward" + mRewards.Count, "DefaultStyle", RewardText(reward), 48f);
			line.Color = FColorNames.Get("UIBody");
			mRewardStack.StackChild(line, new Vector2(cDialogSize.x - 128f, 56f));
			AddRewardNode(reward);
		}
	}

	string RewardText(FMetaChange reward)
	{
		string text = FLoc.GetString(reward.GetLootString()) + (reward.Quantity != 0 ? " x" + Math.Abs(reward.Quantity) : string.Empty);
		FMetaChangeCard card = reward as FMetaChangeCard;
		if (card != null && !mCardsOwnedBefore.ContainsKey(card.CardName))
			text += " " + FLoc.GetString("RewardReveal.NewCard");
		return text;
	}

	void AddRewardNode(FMetaChange reward)
	{
		FMetaChangeResource resource = reward as FMetaChangeResource;
		if (resource != null)
		{
			FRewardResourceNode pile = new FRewardResourceNode(Name + ".Pile" + mRewards.Count);
			if (pile.Setup(cPileSize, resource.ResourceName, Math.Abs(resource.Quantity)))
			{
				mPiles.Add(pile, pile.RewardQuantity);
				mPileStack.StackChild(pile, cPileSize);
			}
			return;
		}
		FMetaChangeRankedScore ranked = reward as FMetaChangeRankedScore;
		if (ranked != null)
		{
			FRewardRankedUpNode rank = new FRewardRankedUpNode(Name + ".Rank" + mRewards.Count);
			if (rank.Setup(new Vector2(560f, 130f), ranked.Quantity, ranked.Bonus))
			{
				mPileStack.StackChild(rank, new Vector2(700f, 130f));
				rank.StartAnimation();
			}
		}
	}

	public override void LayoutPage()
	{
		base.LayoutPage();
		mDialog.DockInside(this, InnerDock.Center, cDialogSize);
		mBackground.ExpandToFill(mDialog);
		mTitle.Color = IsSeasonReward ? FColorNames.Get("UIEmphasis") : FColorNames.Get("UITitle");
		mTitle.DockInside(mDialog, InnerDock.Top, new Vector2(cDialogSize.x, 96f), 0f, -24f);
		mRewardStack.DockInside(mDialog, InnerDock.Top, new Vector2(cDialogSize.x - 128f, 260f), 0f, -136f);
		mPileStack.DockInside(mDialog, InnerDock.Center, new Vector2(cDialogSize.x - 128f, cPileSize.y), 0f, -110f);
		mContinueButton.DockInside(mDialog, InnerDock.Bottom, new Vector2(300f, 96f), 0f, 32f);
		ResourceNode.DockInside(this, InnerDock.Top, FResourceNode.cResourceNodeSize);
		ResourceNode.Layout();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		ResourceNode.SetParent(this);
		ResourceNode.ShowDeltas = ShowStats;
		if (FApp.PlayerMeta != null)
		{
			// The piles have not drained yet, so the bar starts without their amounts.
			ResourceNode.SetDisplayGold(FApp.PlayerMeta.Gold - PileTotal("Gold"));
			ResourceNode.SetDisplayGems(FApp.PlayerMeta.Gems - PileTotal("Gems"));
			ResourceNode.SetDisplayInks(FApp.PlayerMeta.Ink);
			ResourceNode.SetPlayerLevel(FApp.PlayerMeta.PlayerLevel);
			ResourceNode.HandleNameChanged();
		}
		LayoutPage();
		mContinueButton.Enable(false);
		FApp.SoundManager.PlaySoundSet("UI.RewardReveal." + mStyle);
		TransitionIn(mDialog);
	}

	/// <summary>The page has come in: now the player may continue.</summary>
	protected override void OnCompleteTransitionIn(AbstractGoTween tween)
	{
		base.OnCompleteTransitionIn(tween);
		mContinueButton.Enable(true);
	}

	int PileTotal(string resourceName)
	{
		return mRewards.OfType<FMetaChangeResource>().Where(r => r.ResourceName == resourceName).Sum(r => Math.Abs(r.Quantity));
	}

	protected void HandleContinueButton(FUIButton button, FTouch touch)
	{
		if (IsTransitioning || mDrainStart >= 0f)
			return;
		FApp.SoundManager.PlaySoundSet("UIButton");
		mContinueButton.Enable(false);
		if (mPiles.Count == 0)
		{
			Finish();
			return;
		}
		mDrainStart = Time.time;
		mDrainsLeft = mPiles.Count;
		foreach (FRewardResourceNode pile in mPiles.Keys)
		{
			pile.StartSpin(true);
			pile.StartDrain(() =>
			{
				if (--mDrainsLeft == 0)
					Finish();
			});
		}
	}

	/// <summary>While draining, each pile's amount falls to zero over the drain time, so the bars count up.</summary>
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		if (mDrainStart < 0f)
			return;
		float left = 1f - Mathf.Clamp01((Time.time - mDrainStart) / cDrainTime);
		foreach (KeyValuePair<FRewardResourceNode, int> pile in mPiles)
			pile.Key.RewardQuantity = Mathf.CeilToInt(pile.Value * left);
	}

	void Finish()
	{
		mDrainStart = -1f;
		foreach (FRewardResourceNode pile in mPiles.Keys)
			pile.StopSpin();
		Action continueAction = ContinuePressAction;
		ContinuePressAction = null;
		if (continueAction != null)
			continueAction();
		TransitionOut(mDialog);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		ResourceNode.Unparent();
	}
}
