/*
 * Frame-driven actions for UI nodes. Update is the only entry point: it returns false once
 * stopped, calls Begin on the first call after construction or Reset, then calls Step, which
 * returns true when finished. Sequence, Spawn and Repeat are built from other actions and pass
 * Update, Reset and Stop down to their children. Delay, DelayFrame and CallMethod are leaves, and
 * the tween classes drive a node property through reflection. An action must be Reset before it is
 * replayed, since Begin runs only once per start.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>Something a node does over frames (AddAction); Futile runs the node's actions every frame.</summary>
public abstract class FEntityAction
{
	protected bool mStarted;
	protected bool mStopped;

	/// <summary>Runs one frame on the node; answers true when finished.</summary>
	internal bool Update(FNode node, float deltaTime)
	{
		// A stopped action never finishes: it returns false every frame until Reset.
		if (mStopped)
			return false;
		if (!mStarted)
		{
			mStarted = true;
			Begin(node);
		}
		return Step(node, deltaTime);
	}

	protected virtual void Begin(FNode node) { }
	protected abstract bool Step(FNode node, float deltaTime);

	/// <summary>Makes the action run again from its start.</summary>
	internal virtual void Reset() { mStarted = false; mStopped = false; }

	/// <summary>
	/// finish is not used at this level; the tween override uses it to jump to the end value.
	/// </summary>
	internal virtual void Stop(FNode node, bool finish) { mStopped = true; }
}

/// <summary>Runs its actions one after the other.</summary>
public class FEntityActionSequence : FEntityAction
{
	protected readonly List<FEntityAction> mActions = new List<FEntityAction>();
	/// <summary>
	/// Index of the child now running; every child before it has finished.
	/// </summary>
	int mCurrent;

	public FEntityActionSequence(params FEntityAction[] actions) { mActions.AddRange(actions); }

	public void AddAction(FEntityAction action) { mActions.Add(action); }

	protected override bool Step(FNode node, float deltaTime)
	{
		while (mCurrent < mActions.Count)
		{
			// A child that is not done ends the sequence's work for this frame.
			if (!mActions[mCurrent].Update(node, deltaTime))
				return false;
			mCurrent++;
			// The frame's time was spent on the finished child, so the following children start in
			// the same frame with zero time. Example: Delay(1) then CallMethod calls the method in
			// the frame the delay ends.
			deltaTime = 0f;
		}
		// An empty sequence finishes on its first step.
		return true;
	}

	internal override void Reset()
	{
		base.Reset();
		mCurrent = 0;
		// Children are reset too, so a replayed sequence runs each child's Begin again.
		foreach (FEntityAction action in mActions)
			action.Reset();
	}

	internal override void Stop(FNode node, bool finish)
	{
		base.Stop(node, finish);
		foreach (FEntityAction action in mActions)
			action.Stop(node, finish);
	}
}

/// <summary>Runs its actions side by side; done when all are.</summary>
public class FEntityActionSpawn : FEntityActionSequence
{
	public FEntityActionSpawn(params FEntityAction[] actions) : base(actions) { }

	protected override bool Step(FNode node, float deltaTime)
	{
		bool done = true;
		// Every child is updated every frame, even after it has reported done. &= does not
		// short-circuit the way && would.
		foreach (FEntityAction action in mActions)
			done &= action.Update(node, deltaTime);
		return done;
	}
}

/// <summary>Runs an action a number of times; -1 repeats it forever.</summary>
public class FEntityActionRepeat : FEntityAction
{
	readonly int mCount;
	readonly FEntityAction mAction;
	int mDone;

	public FEntityActionRepeat(int count, FEntityAction action)
	{
		mCount = count;
		mAction = action;
	}

	protected override bool Step(FNode node, float deltaTime)
	{
		if (!mAction.Update(node, deltaTime))
			return false;
		mDone++;
		mAction.Reset();
		// A count of -1 keeps this false forever. Example: count 3 finishes when the third run
		// completes. Each run is reset as soon as it ends, so the next one starts with Begin on
		// the following frame.
		return mCount >= 0 && mDone >= mCount;
	}

	internal override void Reset() { base.Reset(); mDone = 0; mAction.Reset(); }

	internal override void Stop(FNode node, bool finish) { base.Stop(node, finish); mAction.Stop(node, finish); }
}

/// <summary>Waits a time; scaledTime false waits real time (the same here).</summary>
public class FEntityActionDelay : FEntityAction
{
	readonly float mTime;
	float mElapsed;

	public FEntityActionDelay(float time, bool scaledTime = true) { mTime = time; }

	/// <summary>
	/// Elapsed restarts in Begin, so a reset delay waits its full time again.
	/// </summary>
	protected override void Begin(FNode node) { mElapsed = 0f; }

	protected override bool Step(FNode node, float deltaTime)
	{
		mElapsed += deltaTime;
		return mElapsed >= mTime;
	}
}

/// <summary>Waits a number of frames.</summary>
public class FEntityActionDelayFrame : FEntityAction
{
	readonly int mFrames;
	int mCount;

	public FEntityActionDelayFrame(int frames) { mFrames = frames; }

	protected override void Begin(FNode node) { mCount = 0; }

	/// <summary>
	/// Counting starts at 0, so it finishes on the step after mFrames steps. Example: 2 frames
	/// finishes on the third step.
	/// </summary>
	protected override bool Step(FNode node, float deltaTime) { return mCount++ >= mFrames; }
}

/// <summary>Calls a method once.</summary>
public class FEntityActionCallMethod : FEntityAction
{
	readonly Action mMethod;

	public FEntityActionCallMethod(Action method, bool scaledTime = true) { mMethod = method; }

	protected override bool Step(FNode node, float deltaTime)
	{
		// Runs in the frame its turn comes and finishes at once.
		mMethod();
		return true;
	}
}

/// <summary>Moves a float or Vector2 property of the node (by name) over a time with an easing curve.</summary>
public abstract class FEntityActionTweenProperty : FEntityAction
{
	readonly float mTime;
	readonly GoEaseType mEase;
	float mElapsed;
	PropertyInfo mInfo;
	protected object mFrom;
	protected object mTo;

	protected FEntityActionTweenProperty(float time, string property, GoEaseType ease)
	{
		mTime = time;
		Property = property;
		mEase = ease;
	}

	public string Property { get; private set; }

	protected override void Begin(FNode node)
	{
		mElapsed = 0f;
		// Looked up on the node's runtime type. It must be a public instance property of that
		// type, or GetProperty gives null and the GetValue call throws.
		mInfo = node.GetType().GetProperty(Property);
		Range(mInfo.GetValue(node));
	}

	/// <summary>Sets mFrom and mTo from the property's value at the start.</summary>
	protected abstract void Range(object current);

	protected override bool Step(FNode node, float deltaTime)
	{
		mElapsed += deltaTime;
		// A time of zero or less jumps to the end on the first step. Example: time 0.5 after 0.2 s
		// gives t = 0.4, which is then eased.
		float t = mTime > 0f ? Mathf.Clamp01(mElapsed / mTime) : 1f;
		Set(node, GoTween.Ease(mEase, t));
		return t >= 1f;
	}

	void Set(FNode node, float t)
	{
		// The boxed start value picks the arithmetic: a float start interpolates as float, and
		// anything else is cast to Vector2.
		if (mFrom is float)
			mInfo.SetValue(node, (float)mFrom + ((float)mTo - (float)mFrom) * t);
		else
			mInfo.SetValue(node, (Vector2)mFrom + ((Vector2)mTo - (Vector2)mFrom) * t);
	}

	internal override void Stop(FNode node, bool finish)
	{
		// Snaps to the end only if the tween began and was not already stopped. This must come
		// before base.Stop, which sets mStopped.
		if (finish && mStarted && !mStopped)
			Set(node, 1f);
		base.Stop(node, finish);
	}
}

public class FEntityActionTweenPropertyToFloat : FEntityActionTweenProperty
{
	/// <summary>
	/// Null when no start was given; the tween then starts from the property's value at Begin.
	/// </summary>
	readonly float? mStart;
	readonly float mEnd;

	public FEntityActionTweenPropertyToFloat(float time, string property, float to, GoEaseType ease = GoEaseType.Linear) : base(time, property, ease) { mEnd = to; }
	public FEntityActionTweenPropertyToFloat(float time, string property, float from, float to, GoEaseType ease = GoEaseType.Linear) : base(time, property, ease) { mStart = from; mEnd = to; }

	protected override void Range(object current)
	{
		mFrom = mStart ?? (float)current;
		mTo = mEnd;
	}
}

public class FEntityActionTweenPropertyByFloat : FEntityActionTweenProperty
{
	readonly float mBy;

	public FEntityActionTweenPropertyByFloat(float time, string property, float by, GoEaseType ease = GoEaseType.Linear) : base(time, property, ease) { mBy = by; }

	protected override void Range(object current)
	{
		mFrom = (float)current;
		// The range is read at Begin. Example: a property at 10 with by 5 moves to 15, and a
		// repeated run then moves from 15 to 20.
		mTo = (float)current + mBy;
	}
}

public class FEntityActionTweenPropertyToVector2 : FEntityActionTweenProperty
{
	readonly Vector2 mEnd;

	public FEntityActionTweenPropertyToVector2(float time, string property, Vector2 to, GoEaseType ease = GoEaseType.Linear) : base(time, property, ease) { mEnd = to; }

	protected override void Range(object current)
	{
		mFrom = (Vector2)current;
		mTo = mEnd;
	}
}
