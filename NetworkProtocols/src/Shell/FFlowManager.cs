using System;
using System.Collections.Generic;
using TangoMeta;

/// <summary>A registered flow: its check, the progress flag it completes, and how the manager treats it.</summary>
public class FFlowDesc
{
	/// <summary>A check's answer: it started its flow, it cannot run now, or it is done for the session (until Refresh).</summary>
	public enum FlowFuncReturnValue { FF_Success, FF_Fail, FF_Remove }

	public Func<FlowFuncReturnValue> Check;
	public FlowProgress Progress;
	/// <summary>Tried even when its progress flag is already complete on the profile.</summary>
	public bool AlwaysAvailable;
	/// <summary>Held back while the manager's SkipFlowCheck is set (e.g. during a quest's collect animation).</summary>
	public bool Skippable;
	public bool Removed;
}

/// <summary>
/// The forced flows (guided tours, announcements) in priority levels. Update tries the flows in the order
/// they were added and stops at the first one that starts; a level is reached only while the condition
/// given when it was opened holds.
/// </summary>
public class FFlowManager
{
	readonly List<List<FFlowDesc>> mLevels = new List<List<FFlowDesc>> { new List<FFlowDesc>() };
	readonly List<Func<bool>> mLevelConditions = new List<Func<bool>> { null };
	readonly List<FFlowDesc> mStartupFlows = new List<FFlowDesc>();

	/// <summary>While set, skippable flows are not tried.</summary>
	public bool SkipFlowCheck { get; set; }

	/// <summary>A flow tried before all the others.</summary>
	public void AddStartupFlow(Func<FFlowDesc.FlowFuncReturnValue> check, bool alwaysAvailable)
	{
		mStartupFlows.Add(new FFlowDesc { Check = check, AlwaysAvailable = alwaysAvailable });
	}

	public void AddFlow(Func<FFlowDesc.FlowFuncReturnValue> check, FlowProgress progress, bool alwaysAvailable, bool skippable)
	{
		mLevels[mLevels.Count - 1].Add(new FFlowDesc { Check = check, Progress = progress, AlwaysAvailable = alwaysAvailable, Skippable = skippable });
	}

	/// <summary>Opens the next priority level: the flows added from now on are tried only while condition holds.</summary>
	public void IncrementPriorityLevel(Func<bool> condition)
	{
		mLevels.Add(new List<FFlowDesc>());
		mLevelConditions.Add(condition);
	}

	/// <summary>Tries the flows in order until one starts.</summary>
	public void Update()
	{
		if (TryFlows(mStartupFlows))
			return;
		for (int i = 0; i < mLevels.Count; i++)
		{
			if (mLevelConditions[i] != null && !mLevelConditions[i]())
				return;
			if (TryFlows(mLevels[i]))
				return;
		}
	}

	bool TryFlows(List<FFlowDesc> flows)
	{
		foreach (FFlowDesc flow in flows)
		{
			if (flow.Removed || (SkipFlowCheck && flow.Skippable))
				continue;
			if (!flow.AlwaysAvailable && flow.Progress != FlowProgress.None && FApp.PlayerMeta != null && FApp.PlayerMeta.IsFlowProgressComplete(flow.Progress))
				continue;
			FFlowDesc.FlowFuncReturnValue result = flow.Check();
			if (result == FFlowDesc.FlowFuncReturnValue.FF_Success)
				return true;
			if (result == FFlowDesc.FlowFuncReturnValue.FF_Remove)
				flow.Removed = true;
		}
		return false;
	}

	/// <summary>Lets the removed flows be tried again.</summary>
	public void Refresh()
	{
		foreach (FFlowDesc flow in mStartupFlows)
			flow.Removed = false;
		foreach (List<FFlowDesc> level in mLevels)
			foreach (FFlowDesc flow in level)
				flow.Removed = false;
	}
}
