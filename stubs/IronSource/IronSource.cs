// Stand-in for the IronSource ad SDK (rewarded videos). Not the SDK: no ad network is reached and a rewarded
// video is never available; showing one fails at once. Only a test's own call to SetRewardedVideoAvailable may
// make one available: it then "plays" at once, rewards, and closes.
using System;

public class IronSource
{
	bool mRewardedVideoAvailable;

	public static IronSource Agent { get; } = new IronSource();

	/// <summary>For tests only: makes a rewarded video available (or not) from now on.</summary>
	public static void SetRewardedVideoAvailable(bool available) { Agent.mRewardedVideoAvailable = available; }

	public bool isRewardedVideoAvailable() { return mRewardedVideoAvailable; }

	public void showRewardedVideo(string placementName)
	{
		if (!mRewardedVideoAvailable)
		{
			IronSourceEvents.RaiseShowFailed(new IronSourceError("No ads to show"));
			return;
		}
		IronSourceEvents.RaiseRewarded(new IronSourcePlacement(placementName));
		IronSourceEvents.RaiseClosed();
	}
}

public static class IronSourceEvents
{
	public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
	public static event Action onRewardedVideoAdClosedEvent;
	public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;

	internal static void RaiseRewarded(IronSourcePlacement placement) { if (onRewardedVideoAdRewardedEvent != null) onRewardedVideoAdRewardedEvent(placement); }
	internal static void RaiseClosed() { if (onRewardedVideoAdClosedEvent != null) onRewardedVideoAdClosedEvent(); }
	internal static void RaiseShowFailed(IronSourceError error) { if (onRewardedVideoAdShowFailedEvent != null) onRewardedVideoAdShowFailedEvent(error); }
}

public class IronSourcePlacement
{
	readonly string mPlacementName;

	public IronSourcePlacement(string placementName) { mPlacementName = placementName; }

	public string getPlacementName() { return mPlacementName; }
}

public class IronSourceError
{
	readonly string mDescription;

	public IronSourceError(string description)
	{
		mDescription = description;
	}

	public string getDescription() { return mDescription; }
}
