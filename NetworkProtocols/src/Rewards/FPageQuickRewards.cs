using System;
using System.Collections.Generic;
using TangoMeta;
using UnityEngine;

/// <summary>
/// A short rewards popup: one line per reward rises from where the reward came from (a point, or a node's
/// centre) and fades; the page closes by itself and then runs its remove actions once.
/// </summary>
public class FPageQuickRewards : FUIPage
{
	const float cShowTime = 2f;
	const float cRise = 160f;

	readonly List<FMetaChange> mRewards = new List<FMetaChange>();
	readonly List<FLabel> mLines = new List<FLabel>();
	Vector2 mOrigin = Vector2.zero;
	float mShownAt = -1f;

	public FPageQuickRewards(string name) : base(name)
	{
		Modal = true;
		DarkenPage = true;
		TransitionStyle = TransitionStyles.Fade;
	}

	/// <summary>Whether the pages below are darkened while the rewards show.</summary>
	public bool DarkenPage { get { return SepiaUnder; } set { SepiaUnder = value; } }

	/// <summary>Run once when the page has left the stage, then cleared.</summary>
	public event Action OnRemoveFromStageAction;

	public IList<FMetaChange> Rewards { get { return mRewards.AsReadOnly(); } }

	/// <summary>Shows the rewards rising from a point in global (stage) space.</summary>
	public void AddRewards(List<FMetaChange> rewards, Vector2 globalOrigin)
	{
		AddRewards(rewards, false, null);
		mOrigin = globalOrigin;
	}

	/// <summary>Shows the rewards, after clearing earlier ones when asked, rising from the source node (or the centre).</summary>
	public void AddRewards(List<FMetaChange> rewards, bool clear, FNode source)
	{
		if (clear)
		{
			mRewards.Clear();
			foreach (FLabel line in mLines)
				FNode.Cleanup(line);
			mLines.Clear();
		}
		mOrigin = source != null && source.HasParent ? source.Parent.LocalToGlobal(source.Extents.center) : Vector2.zero;
		if (rewards == null)
			return;
		foreach (FMetaChange reward in rewards)
		{
			mRewards.Add(reward);
			FLabel line = new FLabel(Name + ".Reward" + mRewards.Count, "DefaultStyleStrokeDrop", "+" + Math.Abs(reward.Quantity) + " " + FLoc.GetString(reward.GetLootString()), 56f);
			line.Color = FColorNames.Get("UIEmphasis");
			mLines.Add(line);
		}
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		Vector2 origin = GlobalToLocal(mOrigin);
		for (int i = 0; i < mLines.Count; i++)
		{
			FLabel line = mLines[i];
			line.SetParent(this);
			line.DockInside(this, InnerDock.Center, new Vector2(640f, 64f), origin.x, origin.y - i * 64f);
			line.Alpha = 1f;
			line.AddAction(new FEntityActionSequence(
				new FEntityActionTweenPropertyToFloat(cShowTime * 0.75f, "y", line.y + cRise, GoEaseType.QuadOut),
				new FEntityActionTweenPropertyToFloat(cShowTime * 0.25f, "Alpha", 0f)));
		}
		mShownAt = Time.time;
		FApp.SoundManager.PlaySoundSet("UI.QuickRewards");
		TransitionIn(this);
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		if (mShownAt >= 0f && !IsTransitioning && Time.time - mShownAt >= cShowTime)
		{
			mShownAt = -1f;
			TransitionOut(this);
		}
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		mRewards.Clear();
		foreach (FLabel line in mLines)
			FNode.Cleanup(line);
		mLines.Clear();
		Action removeAction = OnRemoveFromStageAction;
		OnRemoveFromStageAction = null;
		if (removeAction != null)
			removeAction();
	}
}
