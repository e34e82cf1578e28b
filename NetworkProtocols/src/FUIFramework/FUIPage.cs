using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A screen page: a node covering the screen that transitions its dialog node in and out (fade, scale or a
/// slide) on the tween library. When a transition ends OnCompleteTransitionIn/Out run; after the way out the
/// page leaves the stage. A modal, blocking page keeps touches and keys from the pages below.
/// </summary>
public class FUIPage : FNode
{
	public enum TransitionStyles { None, Fade, Scale, ScalePosition, Top, Bottom, Right }

	public const float cLetterboxAnimTime = 0.25f;

	protected TransitionStyles mTransitionInStyle = TransitionStyles.Fade;
	protected TransitionStyles mTransitionOutStyle = TransitionStyles.Fade;
	protected bool mHackDepth;
	Action mOnStageUpdateAction;
	Vector2 mRestPosition;

	public FUIPage() : this(null) { Name = GetType().Name; }

	public FUIPage(string name) : base(name)
	{
		SetLocalRect(new Rect(-Futile.Screen.HalfWidth, -Futile.Screen.HalfHeight, Futile.Screen.Width, Futile.Screen.Height));
	}

	public bool Modal { get; set; }
	public bool Blocking { get; set; } = true;
	public bool TransitionInInProgress { get; protected set; }
	public bool TransitionOutInProgress { get; protected set; }
	public bool IsTransitioning { get { return TransitionInInProgress || TransitionOutInProgress; } }
	public TransitionStyles TransitionInStyle { get { return mTransitionInStyle; } set { mTransitionInStyle = value; } }
	public TransitionStyles TransitionOutStyle { get { return mTransitionOutStyle; } set { mTransitionOutStyle = value; } }
	public TransitionStyles TransitionStyle { get { return mTransitionInStyle; } set { mTransitionInStyle = value; mTransitionOutStyle = value; } }
	public float TransitionFadeInTime { get; set; } = 0.2f;
	public float TransitionFadeOutTime { get; set; } = 0.2f;
	public float TransitionDialogInTime { get; set; } = 0.3f;
	public float TransitionDialogOutTime { get; set; } = 0.2f;
	public GoEaseType TransitionDialogInEaseType { get; set; } = GoEaseType.BackOut;
	public GoEaseType TransitionDialogOutEaseType { get; set; } = GoEaseType.BackIn;

	public void SetDefaultTransitionInRight() { mTransitionInStyle = TransitionStyles.Right; }

	public virtual void LayoutPage() { }
	public int PageDepth { get; private set; }
	public virtual void SetPageDepth(int depth) { PageDepth = depth; }

	/// <summary>An action run every frame while the page is on stage.</summary>
	public void SetOnStageUpdateAction(Action action) { mOnStageUpdateAction = action; }

	public Coroutine StartCoroutine(IEnumerator routine) { return Futile.Instance.StartCoroutine(routine); }

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		Futile.Instance.AddSignalUpdate(HandleUpdate);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		if (mOnStageUpdateAction != null)
			mOnStageUpdateAction();
	}

	public virtual void TransitionIn() { TransitionIn(this); }
	public virtual void TransitionOut() { TransitionOut(this); }

	public virtual void StopAllTransitions() { Go.killAllTweensWithTarget(this); }

	/// <summary>Brings the node in with the in-style; OnCompleteTransitionIn runs at the end. Called again while it runs, it starts over from the same rest.</summary>
	protected virtual void TransitionIn(FNode node)
	{
		Go.killAllTweensWithTarget(node);
		if (TransitionInInProgress)
			node.Position = mRestPosition;
		TransitionInInProgress = true;
		TransitionOutInProgress = false;
		mRestPosition = node.Position;
		GoTweenConfig config = Transition(node, mTransitionInStyle, true).onComplete(OnCompleteTransitionIn);
		Go.to(node, Duration(mTransitionInStyle, TransitionFadeInTime, TransitionDialogInTime), config);
	}

	/// <summary>Takes the node out with the out-style; OnCompleteTransitionOut runs at the end, with the node back at its rest place and size.</summary>
	protected virtual void TransitionOut(FNode node)
	{
		Go.killAllTweensWithTarget(node);
		TransitionOutInProgress = true;
		TransitionInInProgress = false;
		mRestPosition = node.Position;
		GoTweenConfig config = Transition(node, mTransitionOutStyle, false).onComplete(tween =>
		{
			node.Position = mRestPosition;
			node.Scale = 1f;
			OnCompleteTransitionOut(tween);
		});
		Go.to(node, Duration(mTransitionOutStyle, TransitionFadeOutTime, TransitionDialogOutTime), config);
	}

	static float Duration(TransitionStyles style, float fade, float dialog) { return style == TransitionStyles.None ? 0f : style == TransitionStyles.Fade ? fade : dialog; }

	/// <summary>The tween of a transition: from the hidden state in, or to it out.</summary>
	GoTweenConfig Transition(FNode node, TransitionStyles style, bool enter)
	{
		GoTweenConfig config = new GoTweenConfig();
		Vector2 away = node.Position;
		switch (style)
		{
			case TransitionStyles.Fade:
				node.Alpha = enter ? 0f : node.Alpha;
				return config.floatProp("Alpha", enter ? 1f : 0f);
			case TransitionStyles.Scale:
			case TransitionStyles.ScalePosition:
				node.Scale = enter ? 0f : node.Scale;
				return config.floatProp("Scale", enter ? 1f : 0f).setEaseType(enter ? TransitionDialogInEaseType : TransitionDialogOutEaseType);
			case TransitionStyles.Top: away.y += Futile.Screen.Height; break;
			case TransitionStyles.Bottom: away.y -= Futile.Screen.Height; break;
			case TransitionStyles.Right: away.x += Futile.Screen.Width; break;
			default: return config.floatProp("Alpha", enter ? 1f : node.Alpha);
		}
		if (enter)
			node.Position = away;
		node.Alpha = 1f;
		return config.vector2Prop("Position", enter ? mRestPosition : away).setEaseType(enter ? TransitionDialogInEaseType : TransitionDialogOutEaseType);
	}

	protected virtual void OnCompleteTransitionIn(AbstractGoTween tween) { TransitionInInProgress = false; }

	protected void OnCompleteTransitionOut() { OnCompleteTransitionOut(null); }

	/// <summary>The way out is over: the page leaves the stage.</summary>
	protected virtual void OnCompleteTransitionOut(AbstractGoTween tween)
	{
		TransitionOutInProgress = false;
		Unparent();
	}
}
