// Replacement for the tween library the client uses (Go, GoTween, GoTweenConfig, GoEaseType, GoLoopType).
// Not the library: a small working replacement. A tween moves float, Vector2, Vector3 or Color properties
// of its target (found by name) over frame time with an easing curve, then fires its completion handlers.
// A hidden MonoBehaviour ticks the running tweens every frame of the engine stand-in's loop.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public enum GoEaseType { Linear, SineIn, SineOut, SineInOut, QuadIn, QuadOut, QuadInOut, QuarticOut, ExpoOut, CircIn, BackIn, BackOut, BounceOut }

public enum GoLoopType { RestartFromBeginning, PingPong }

public abstract class AbstractGoTween
{
	public object target { get; protected set; }
	public bool isComplete { get; protected set; }

	/// <summary>Advances by deltaTime; answers true once finished.</summary>
	internal abstract bool update(float deltaTime);
}

public class GoTweenConfig
{
	internal sealed class Prop
	{
		internal string Name;
		internal object End;
		internal object Start;
		internal PropertyInfo Info;
	}

	internal readonly List<Prop> mProps = new List<Prop>();
	internal float mDelay;
	internal GoEaseType mEase = GoEaseType.Linear;
	internal int mIterations = 1;
	internal GoLoopType mLoopType;
	internal Action<AbstractGoTween> mOnComplete;

	GoTweenConfig Add(string name, object end) { mProps.Add(new Prop { Name = name, End = end }); return this; }

	public GoTweenConfig floatProp(string name, float end) { return Add(name, end); }
	public GoTweenConfig vector2Prop(string name, Vector2 end) { return Add(name, end); }
	public GoTweenConfig vector3Prop(string name, Vector3 end) { return Add(name, end); }
	public GoTweenConfig colorProp(string name, Color end) { return Add(name, end); }
	public GoTweenConfig setDelay(float seconds) { mDelay = seconds; return this; }
	public GoTweenConfig setEaseType(GoEaseType ease) { mEase = ease; return this; }
	/// <summary>-1 loops forever.</summary>
	public GoTweenConfig setIterations(int iterations, GoLoopType loopType) { mIterations = iterations; mLoopType = loopType; return this; }
	public GoTweenConfig onComplete(Action<AbstractGoTween> handler) { mOnComplete += handler; return this; }
}

public class GoTween : AbstractGoTween
{
	readonly float mDuration;
	readonly GoTweenConfig mConfig;
	float mElapsed;
	bool mStarted;

	public GoTween(object target, float duration, GoTweenConfig config)
	{
		this.target = target;
		mDuration = duration;
		mConfig = config;
	}

	internal override bool update(float deltaTime)
	{
		mElapsed += deltaTime;
		float time = mElapsed - mConfig.mDelay;
		if (time < 0f)
			return false;
		if (!mStarted)
		{
			mStarted = true;
			foreach (GoTweenConfig.Prop prop in mConfig.mProps)
			{
				prop.Info = target.GetType().GetProperty(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				prop.Start = prop.Info.GetValue(target);
			}
		}
		int iteration = mDuration > 0f ? (int)(time / mDuration) : int.MaxValue;
		bool done = mConfig.mIterations >= 0 && iteration >= mConfig.mIterations;
		float t = done ? 1f : (time - iteration * mDuration) / mDuration;
		if (mConfig.mLoopType == GoLoopType.PingPong && (done ? mConfig.mIterations - 1 : iteration) % 2 == 1)
			t = 1f - t;
		float eased = Ease(mConfig.mEase, t);
		foreach (GoTweenConfig.Prop prop in mConfig.mProps)
			prop.Info.SetValue(target, Lerp(prop.Start, prop.End, eased));
		if (done)
		{
			isComplete = true;
			if (mConfig.mOnComplete != null)
				mConfig.mOnComplete(this);
		}
		return done;
	}

	static object Lerp(object a, object b, float t)
	{
		if (a is float)
			return (float)a + ((float)b - (float)a) * t;
		if (a is Vector2)
			return (Vector2)a + ((Vector2)b - (Vector2)a) * t;
		if (a is Vector3)
			return (Vector3)a + ((Vector3)b - (Vector3)a) * t;
		Color ca = (Color)a, cb = (Color)b;
		return new Color(ca.r + (cb.r - ca.r) * t, ca.g + (cb.g - ca.g) * t, ca.b + (cb.b - ca.b) * t, ca.a + (cb.a - ca.a) * t);
	}

	/// <summary>The usual easing curves: t runs 0..1.</summary>
	public static float Ease(GoEaseType ease, float t)
	{
		const float cBack = 1.70158f;
		switch (ease)
		{
			case GoEaseType.SineIn: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
			case GoEaseType.SineOut: return Mathf.Sin(t * Mathf.PI / 2f);
			case GoEaseType.SineInOut: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
			case GoEaseType.QuadIn: return t * t;
			case GoEaseType.QuadOut: return 1f - (1f - t) * (1f - t);
			case GoEaseType.QuadInOut: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
			case GoEaseType.QuarticOut: return 1f - Mathf.Pow(1f - t, 4f);
			case GoEaseType.ExpoOut: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case GoEaseType.CircIn: return 1f - Mathf.Sqrt(1f - t * t);
			case GoEaseType.BackIn: return t * t * ((cBack + 1f) * t - cBack);
			case GoEaseType.BackOut: t -= 1f; return t * t * ((cBack + 1f) * t + cBack) + 1f;
			case GoEaseType.BounceOut:
				if (t < 1f / 2.75f) return 7.5625f * t * t;
				if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
				if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
				t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
			default: return t;
		}
	}
}

public static class Go
{
	/// <summary>Ticks the running tweens once per frame.</summary>
	sealed class GoRunner : MonoBehaviour
	{
		/// <summary>
		/// Every tween here advances in Update by Time.deltaTime; the library also lets a config
		/// choose other update types, which this stub cannot select.
		/// </summary>
		void Update() { Tick(Time.deltaTime); }
	}

	static readonly List<AbstractGoTween> sTweens = new List<AbstractGoTween>();
	static GoRunner sRunner;

	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		GoTween tween = new GoTween(target, duration, config);
		addTween(tween);
		return tween;
	}

	public static void addTween(AbstractGoTween tween)
	{
		if (sRunner == null)
			sRunner = new GameObject("Go").AddComponent<GoRunner>();
		sTweens.Add(tween);
	}

	public static void killAllTweensWithTarget(object target) { sTweens.RemoveAll(t => t.target == target); }

	public static void killAllAbstractTweensWithTarget(object target) { killAllTweensWithTarget(target); }

	static void Tick(float deltaTime)
	{
		foreach (AbstractGoTween tween in sTweens.ToArray())
			if (sTweens.Contains(tween) && tween.update(deltaTime))
				sTweens.Remove(tween);
	}
}
