// Stand-in for the analytics service's SDK (RobotAnalyticsUnitySDK): nothing is sent anywhere; each event
// the client enqueues is logged.
using UnityEngine;

namespace RobotAnalyticsUnitySDK
{
	/// <summary>An analytics event; its text is what the log shows.</summary>
	public abstract class AnalyticsFact
	{
	}

	public class RobotAnalyticsClient
	{
		public void EnqueueEvent(AnalyticsFact fact) { Debug.Log("Analytics event: " + fact); }
	}
}
