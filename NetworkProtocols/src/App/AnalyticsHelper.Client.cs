/*
 * Builds the client's analytics facts. Each CreateAndSend method hands a fixed fact name and its
 * own arguments, in parameter order, to the shared Send helper. Nothing is checked or converted on
 * the way. AnalyticsFactTangoClientWelcomeFlowInfo works differently: FillData copies the account
 * id and level from the app's global player state, and ToString then formats them. FillData has to
 * run first, or ToString prints the defaults: 0, 0 and False.
 */
using System;
using NetworkProtocols;
using RobotAnalyticsUnitySDK;
using TangoMeta;

namespace TangoMeta
{
	/// <summary>Where a guided tour stands, as its analytics fact reports it.</summary>
	public enum eTeachFlowState { Start, Step, Complete, FLOW_STATUS_FINISHED }

	/// <summary>
	/// Whether the player was satisfied; sent only in the finished form of a tour's fact.
	/// </summary>
	public enum eTeachFlowSatisfied { FLOW_SATISFIED_NO, FLOW_SATISFIED_YES }

	public enum eTeachFlowCompleted { FLOW_COMPLETED_NO, FLOW_COMPLETED_YES }
}

/// <summary>The client's analytics facts; like the rules' facts, each is logged.</summary>
public static partial class AnalyticsHelper
{
	/// <summary>
	/// The turn time goes out as the Fix64 it arrives as, together with the game and the
	/// controlling player.
	/// </summary>
	public static void CreateAndSendAnalyticsFactTangoClientBattleEventEndTurn(FMetaManager metaManager, Guid gameGuid, int controlPlayerID, Fix64 turnTime)
	{
		Send("TangoClientBattleEventEndTurn", gameGuid, controlPlayerID, turnTime);
	}

	/// <summary>
	/// Both times and the duration are sent as given. durationSeconds is not recomputed here from
	/// utcNow and openedUtc, so the caller must keep them consistent.
	/// </summary>
	public static void CreateAndSendAnalyticsFactTangoClientConnectingDialog(FMetaManager metaManager, string eventName, bool closed, DateTime utcNow, DateTime openedUtc, double durationSeconds, string title, string body)
	{
		Send("TangoClientConnectingDialog", eventName, closed, utcNow, openedUtc, durationSeconds, title, body);
	}

	/// <summary>
	/// Same layout as the connecting-dialog fact, with removed and addedUtc in place of closed and
	/// openedUtc.
	/// </summary>
	public static void CreateAndSendAnalyticsFactTangoClientPageLoad(FMetaManager metaManager, string eventName, bool removed, DateTime utcNow, DateTime addedUtc, double durationSeconds, string title, string body)
	{
		Send("TangoClientPageLoad", eventName, removed, utcNow, addedUtc, durationSeconds, title, body);
	}

	public static void CreateAndSendAnalyticsFactTangoClientDynamicHint(FMetaManager metaManager, string clientActionName)
	{
		Send("TangoClientDynamicHint", clientActionName);
	}

	public static void CreateAndSendAnalyticsFactTangoClientFTUEStep(FMetaManager metaManager, string step)
	{
		Send("TangoClientFTUEStep", step);
	}

	public static void CreateAndSendAnalyticsFactTangoMetaGameEvent(FMetaManager metaManager, string eventName)
	{
		Send("TangoMetaGameEvent", eventName);
	}

	public static void CreateAndSendAnalyticsFactTangoClientTechEvent(FMetaManager metaManager, string eventName, string detail = null)
	{
		// When detail is left out, its default of null is sent in that slot.
		Send("TangoClientTechEvent", eventName, detail);
	}

	/// <summary>A tour's start, step or end; the finished form gives satisfied/completed in place of the step numbers.</summary>
	public static void CreateAndSendAnalyticsFactTangoClientTeachFlow(FMetaManager metaManager, string eventName, string module, eTeachFlowState state, int step, int stepCount, string stepName = null)
	{
		// state, step and stepCount are passed through unchanged, so the caller decides what the
		// numbers mean in each state. stepName defaults to null.
		Send("TangoClientTeachFlow", eventName, module, state, step, stepCount, stepName);
	}

	public static void CreateAndSendAnalyticsFactTangoClientSocialToastShown(FMetaManager metaManager, ulong triggerAccountSUID, eToastType toastType, string analyticString)
	{
		Send("TangoClientSocialToastShown", triggerAccountSUID, toastType, analyticString);
	}

	public static void CreateAndSendAnalyticsFactTangoClientFacebookAppInviteRequest(FMetaManager metaManager, ulong facebookID, ulong accountID, ulong requestID, int recipientCount)
	{
		Send("TangoClientFacebookAppInviteRequest", facebookID, accountID, requestID, recipientCount);
	}

	/// <summary>
	/// Uses the same requestID parameter as the invite-request fact and sends it first, ahead of
	/// the invited id.
	/// </summary>
	public static void CreateAndSendAnalyticsFactTangoClientFacebookAppInviteRecipient(FMetaManager metaManager, ulong requestID, ulong invitedFacebookID)
	{
		Send("TangoClientFacebookAppInviteRecipient", requestID, invitedFacebookID);
	}

	/// <summary>
	/// One millisecond timing per stage (login, player info, friends info), followed by the friend
	/// count.
	/// </summary>
	public static void CreateAndSendAnalyticsFactTangoClientFacebookTimings(FMetaManager metaManager, ulong facebookID, double loginMilliseconds, double playerInfoMilliseconds, double friendsInfoMilliseconds, int friendCount)
	{
		Send("TangoClientFacebookTimings", facebookID, loginMilliseconds, playerInfoMilliseconds, friendsInfoMilliseconds, friendCount);
	}
}

/// <summary>How a new player's welcome went: whether it was recorded, with the account and its level.</summary>
public class AnalyticsFactTangoClientWelcomeFlowInfo : AnalyticsFact
{
	/// <summary>
	/// Stays 0 until FillData succeeds.
	/// </summary>
	ulong mAccountID;
	int mPlayerLevel;
	bool mRecorded;

	/// <summary>False when there is no profile to report on.</summary>
	public bool FillData(bool recorded)
	{
		// Both globals are needed: the account id comes from the connection and the level from the
		// player meta. On false, no field changes.
		if (FApp.PlayerMeta == null || FApp.MetaConnection == null)
			return false;
		mAccountID = FApp.MetaConnection.GetAccountId();
		mPlayerLevel = FApp.PlayerMeta.PlayerLevel;
		mRecorded = recorded;
		return true;
	}

	/// <summary>
	/// Example: account 42, level 7, recorded true gives "TangoClientWelcomeFlowInfo account 42,
	/// level 7, recorded True".
	/// </summary>
	public override string ToString() { return "TangoClientWelcomeFlowInfo account " + mAccountID + ", level " + mPlayerLevel + ", recorded " + mRecorded; }
}
