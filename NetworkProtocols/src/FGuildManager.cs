/*
 * Keeps the client's view of the player's guild in step with the meta server. The Send methods
 * build request messages and send them over FApp.MetaConnection. Replies and server pushes come
 * back through OnBotNetMessage, which picks a handler from the table Init fills, keyed by the
 * message's runtime type. Handlers store the guild detail, roster, applications, donation lists
 * and friendly-game list in fields, move CurrentState between Uninitialized, NoGuild and HasGuild,
 * and raise events that other code subscribes to through the Add/Remove method pairs. Some
 * handlers send further requests, such as loading donations and friendly games once a guild is
 * found, so one call to SendGetMyGuild can start several round trips.
 */
using NetworkProtocols;
using System;
using System.Collections.Generic;
using UnityEngine;
using prompt = PromptManager.FPromptManager;
using promptType = PromptManager.FPromptManager.eType;
using BXPCoreUtil;
using TangoSim;
using System.Linq;
using TangoMeta;

/// <summary>
/// Holds the guild state for the local player. Outside code reads it through the properties, which
/// hand back the live field references rather than snapshots, so a list read from a property
/// changes when later pushes add to it or remove from it.
/// </summary>
public class FGuildManager
{
	#region Members

	#region State
	/// <summary>
	/// Backing field for CurrentState. Write it through the property, not directly, so that
	/// CurrentStateChangedEvent fires with the old and new values.
	/// </summary>
	protected GuildManagerState mCurrentState;
	#endregion State

	/// <summary>
	/// Dispatch table used by OnBotNetMessage. The key is the exact runtime Type of the message, so
	/// a message whose type is not itself registered gets no handler, even if it derives from a
	/// registered type.
	/// </summary>
	protected Dictionary<Type, Action<BotNetMessage>> mMessageHandlers = new Dictionary<Type, Action<BotNetMessage>>();

	/// <summary>
	/// The events are protected, so outside code can only subscribe through the Add/Remove methods
	/// below. Handlers check each event for null before raising it, because an event with no
	/// subscribers is null.
	/// </summary>
	protected event Action<GuildManagerState, GuildManagerState> CurrentStateChangedEvent;
	protected event Action GuildDetailsChangedEvent;
	protected event Action GuildRosterChangedEvent;
	protected event Action GuildApplicationsChangedEvent;
	protected event Action GuildInvitationsChangedEvent;
	protected event Action<ResponseFindGuilds> FoundGuildsEvent;
	protected event Action<List <GuildLeaderboardInfoForNetwork>> RecommendedGuildsChangedEvent;

	protected event Action<eGuildOperationStatus> OnResponseCheckGuildTag;
	protected event Action<eGuildOperationStatus> OnResponseCheckGuildName;
	protected event Action<eGuildOperationStatus> OnResponseCreateGuild;
	protected event Action<GuildMemberEntry> OnGuildPresenceChanged;
	protected event Action OnDonationsReceived;
	protected event Action<eGuildOperationStatus> OnResponseCreateGuildDonation;
	protected event Action<eGuildOperationStatus> OnResponseContributeToDonation;
    protected event Action<eGuildOperationStatus> OnResponseApplyToGuild;
	protected event Action<UInt64, bool> OnDonationUpdated; 
	#endregion

	/// <summary>
	/// Runs Init so the dispatch table is full before the first message can arrive.
	/// </summary>
	public FGuildManager()
	{
		this.Init();
	}

	#region Properties

	/// <summary>
	/// Removing before adding makes subscribing idempotent. Calling this twice with the same
	/// delegate leaves one subscription, so the callback runs once per raise. Removing a delegate
	/// that was never added does nothing. Every Add method in this class follows the same pattern.
	/// </summary>
	public void AddCurrentStateChangedEvent(Action<GuildManagerState, GuildManagerState> action)
	{
		this.CurrentStateChangedEvent -= action;
		this.CurrentStateChangedEvent += action;
	}

	/// <summary>
	/// Safe to call for a delegate that was never added, because removing an absent delegate from
	/// an event is a no-op.
	/// </summary>
	public void RemoveCurrentStateChangedEvent(Action<GuildManagerState, GuildManagerState> action)
	{
		this.CurrentStateChangedEvent -= action;
	}

	public void AddGuildDetailsChangedEvent(Action action)
	{
		this.GuildDetailsChangedEvent -= action;
		this.GuildDetailsChangedEvent += action;
	}

	public void RemoveGuildDetailsChangedEvent(Action action)
	{
		this.GuildDetailsChangedEvent -= action;
	}

	public void AddGuildRosterChangedEvent(Action action)
	{
		this.GuildRosterChangedEvent -= action;
		this.GuildRosterChangedEvent += action;
	}

	public void RemoveGuildRosterChangedEvent(Action action)
	{
		this.GuildRosterChangedEvent -= action;
	}

	public void AddGuildApplicationsChangedEvent(Action action)
	{
		this.GuildApplicationsChangedEvent -= action;
		this.GuildApplicationsChangedEvent += action;
	}

	public void RemoveGuildApplicationsChangedEvent(Action action)
	{
		this.GuildApplicationsChangedEvent -= action;
	}

	public void AddGuildInvitationsChangedEvent(Action action)
	{
		this.GuildInvitationsChangedEvent -= action;
		this.GuildInvitationsChangedEvent += action;
	}

	public void RemoveGuildInvitationsChangedEvent(Action action)
	{
		this.GuildInvitationsChangedEvent -= action;
	}

	public void AddFoundGuildsEvent(Action<ResponseFindGuilds> action)
	{
		this.FoundGuildsEvent -= action;
		this.FoundGuildsEvent += action;
	}

	public void RemoveFoundGuildsEvent(Action<ResponseFindGuilds> action)
	{
		this.FoundGuildsEvent -= action;
	}


	public void AddRecommendedGuildsChangedEvent(Action<List<GuildLeaderboardInfoForNetwork>> action)
	{
		this.RecommendedGuildsChangedEvent -= action;
		this.RecommendedGuildsChangedEvent += action;
	}

	public void RemoveRecommendedGuildsChangedEvent(Action<List<GuildLeaderboardInfoForNetwork>> action)
	{
		this.RecommendedGuildsChangedEvent -= action;
	}


	public void AddOnResponseCheckGuildTag(Action<eGuildOperationStatus> action)
	{
		this.OnResponseCheckGuildTag -= action;
		this.OnResponseCheckGuildTag += action;
	}

	public void RemoveOnResponseCheckGuildTag(Action<eGuildOperationStatus> action)
	{
		this.OnResponseCheckGuildTag -= action;
	}

	public void AddOnResponseCheckGuildName(Action<eGuildOperationStatus> action)
	{
		this.OnResponseCheckGuildName -= action;
		this.OnResponseCheckGuildName += action;
	}

	public void RemoveOnResponseCheckGuildName(Action<eGuildOperationStatus> action)
	{
		this.OnResponseCheckGuildName -= action;
	}

	public void AddOnResponseCreateGuild(Action<eGuildOperationStatus> action)
	{
		this.OnResponseCreateGuild -= action;
		this.OnResponseCreateGuild += action;
	}

	public void RemoveOnResponseCreateGuild(Action<eGuildOperationStatus> action)
	{
		this.OnResponseCreateGuild -= action;
	}

	public void AddOnGuildPresenceChanged(Action<GuildMemberEntry> action)
	{
		this.OnGuildPresenceChanged -= action;
		this.OnGuildPresenceChanged += action;
	}

	public void RemoveOnGuildPresenceChanged(Action<GuildMemberEntry> action)
	{
		this.OnGuildPresenceChanged -= action;
	}

	public void AddOnDonationsReceived(Action action)
	{
		this.OnDonationsReceived -= action;
		this.OnDonationsReceived += action;
	}

	public void RemoveOnDonationsReceived(Action action)
	{
		this.OnDonationsReceived -= action;
	}

	public void AddOnResponseCreateGuildDonation(Action<eGuildOperationStatus> action)
	{
		this.OnResponseCreateGuildDonation -= action;
		this.OnResponseCreateGuildDonation += action;
	}

	public void RemoveOnResponseCreateGuildDonation(Action<eGuildOperationStatus> action)
	{
		this.OnResponseCreateGuildDonation -= action;
	}

	public void AddOnResponseContributeToDonation(Action<eGuildOperationStatus> action)
	{
		this.OnResponseContributeToDonation -= action;
		this.OnResponseContributeToDonation += action;
	}

	public void RemoveOnResponseContributeToDonation(Action<eGuildOperationStatus> action)
	{
		this.OnResponseContributeToDonation -= action;
	}

	/// <summary>
	/// Same remove-then-add pattern as the public Add methods, so repeated calls subscribe the
	/// delegate only once.
	/// </summary>
	internal void AddOnResponseApplyToGuild(Action<eGuildOperationStatus> action)
	{
        this.OnResponseApplyToGuild -= action;
        this.OnResponseApplyToGuild += action;
	}

    public GuildManagerState CurrentState
	{
		get
		{
			return mCurrentState;	
		}
		// Fires CurrentStateChangedEvent only on a real change, passing the old value first. For
		// example, Uninitialized to HasGuild raises (Uninitialized, HasGuild), while assigning
		// HasGuild again raises nothing.
		protected set
		{
			if(value != this.mCurrentState)
			{
				FCoreUtil.Log("Changing GuildManagerState.CurrentState from {0} to {1}", mCurrentState, value);
				// The old value is captured before the field is overwritten so that listeners
				// receive both ends of the transition.
				GuildManagerState oldState = this.mCurrentState;
				this.mCurrentState = value;

				if(CurrentStateChangedEvent != null)
				{
					CurrentStateChangedEvent(oldState, value);
				}
			}
		}
	}
	
	/// <summary>
	/// Null until a successful GetMyGuild reply with a detail arrives. It is cleared when that
	/// reply reports no guild and by Reset, and replaced wholesale by PushGuildDetailUpdate.
	/// </summary>
	public GuildDetail Details
	{
		get
		{
			return this.mDetails;
		}
	}

	/// <summary>
	/// Set from the GetMyGuild reply. Member pushes edit this list in place, adding, removing or
	/// overwriting entries, so the list object stays the same between full reloads.
	/// </summary>
	public List<GuildMemberEntry> Roster
	{
		get
		{
			return this.mRoster;
		}
	}

	/// <summary>
	/// The roster entry whose AccountSUID matches the connection's account id, found when the
	/// GetMyGuild reply is processed. It is the same object as the entry in Roster, so presence and
	/// member-update pushes that modify that entry in place also change what this returns.
	/// </summary>
	public GuildMemberEntry MyMemberInfo
	{
		get
		{
			return this.mMyMemberInfo;
		}
	}

	/// <summary>
	/// The same field receives incoming applications to the guild (GetApplicationsForGuild) and the
	/// player's own outgoing applications (GetOutgoingGuildApplications). Whichever reply arrived
	/// last determines the contents.
	/// </summary>
	public List<GuildApplication> MyGuildApplications
	{
		get
		{
			return this.mMyGuildApplications;
		}
	}

	/// <summary>
	/// All open donation requests from the last donation reply. PushGuildDonationUpdate keeps it
	/// current by replacing entries one at a time.
	/// </summary>
	public List<DonationRequest> DonationRequests
	{
		get
		{
			return this.mDonationRequests;
		}
	}

	/// <summary>
	/// The player's own donation requests. CanPlayerMakeDonationRequest scans this list for one
	/// that has not yet expired.
	/// </summary>
	public List<DonationRequest> MyDonationRequests
	{
		get
		{
			return this.mMyDonationRequests;
		}
	}

	/// <summary>
	/// The player's past donations. CanDonate iterates this list to total the rolling donation
	/// count and to find an earlier donation to the same request.
	/// </summary>
	public List<Donation> MyDonations
	{
		get
		{
			return this.mMyDonations;
		}
	}

	public void AddOnDonationsUpdated(Action<UInt64, bool> action)
	{
		this.OnDonationUpdated -= action;
		this.OnDonationUpdated += action;
	}

	public void RemoveOnDonationsUpdated(Action<UInt64, bool> action)
	{
		this.OnDonationUpdated -= action;
	}

	#endregion

	/// <summary>
	/// These fields stay null until the matching reply has been processed. Code reading them
	/// through the properties must handle null.
	/// </summary>
	protected GuildDetail mDetails;
	protected List<GuildMemberEntry> mRoster;
	protected GuildMemberEntry mMyMemberInfo;
	protected List<GuildApplication> mMyGuildApplications;
	protected List<DonationRequest> mDonationRequests;
	protected List<DonationRequest> mMyDonationRequests;
	protected List<Donation> mMyDonations;

	#region Friendly Games
	/// <summary>
	/// Which friendly-game request is waiting for the server, if any. Only one can be pending at a
	/// time, and None means nothing is pending.
	/// </summary>
	public enum eFriendlyGameRequestType
	{
		None = 0,
		RequestingToHost,
		RequestingToCancel,
		RequestingToAccept
	}

	/// <summary>
	/// Set when a host request is sent successfully. For example, a send at time T blocks
	/// CanSendRequestToHostFriendlyGame until T plus 15000 ms.
	/// </summary>
	const int cFriendlyGameCooldownMS = 15000; // 15 second cooldown for friendly games
	/// <summary>
	/// Null means no host request has been sent yet. Once set, the value is never cleared; it is
	/// only compared against the current local time.
	/// </summary>
	DateTime? mFriendlyGameCooldownExpires = null;

	/// <summary>
	/// Set just before a friendly-game request is sent. It is cleared when the send fails, when a
	/// Failed reply of the matching kind arrives, or when a push shows the request's outcome. While
	/// it is not None, IsRequesting blocks new friendly-game requests.
	/// </summary>
	protected eFriendlyGameRequestType mCurrrentRequestType;
	public List<FriendlyGameInfo> FriendlyGames { get { return mFriendlyGames; } }
	protected List<FriendlyGameInfo> mFriendlyGames = new List<FriendlyGameInfo>();
	/// <summary>
	/// Document id of the friendly game this player currently hosts. Guid.Empty means the player is
	/// not hosting, which is what IsHosting tests.
	/// </summary>
	protected Guid mMyHostFGR = Guid.Empty;
	/// <summary>
	/// Document id of the friendly game this player has joined as guest. Guid.Empty means none.
	/// </summary>
	protected Guid mMyGuestFGR = Guid.Empty;
	/// <summary>
	/// The host deck name that the server recorded for the player's hosted game. It is kept so the
	/// same deck can be used when the game is accepted.
	/// </summary>
	protected string mMyHostDeckName = string.Empty;
	public string MyHostDeckName
	{
		get { return mMyHostDeckName; }
	}

	/// <summary>
	/// Raised after mFriendlyGames has been rebuilt by the GetFriendlyGames reply or changed by a
	/// friendly-game push.
	/// </summary>
	protected event Action OnFriendlyGamesUpdated;

	public void AddOnFriendlyGamesUpdated(Action action)
	{
		this.OnFriendlyGamesUpdated -= action;
		this.OnFriendlyGamesUpdated += action;
	}

	public void RemoveOnFriendlyGamesUpdated(Action action)
	{
		this.OnFriendlyGamesUpdated -= action;
	}
	#endregion

	public const int cMaxMemberCount = 50;

	#region Methods

	/// <summary>
	/// Clears the table first because Dictionary.Add throws ArgumentException on a duplicate key,
	/// so calling Init a second time would otherwise fail at the first entry. Each message type can
	/// have only one handler.
	/// </summary>
	public void Init()
	{
		this.mMessageHandlers.Clear();
		this.mMessageHandlers.Add(typeof(ResponseGetMyGuild), this.Handle_ResponseGetMyGuild);
		this.mMessageHandlers.Add(typeof(ResponseRejectGuildApplication), this.Handle_ResponseRejectGuildApplication);
		this.mMessageHandlers.Add(typeof(ResponseRejectGuildInvite), this.Handle_ResponseRejectGuildInvite);
		this.mMessageHandlers.Add(typeof(ResponseCheckGuildName), this.Handle_ResponseCheckGuildName);
		this.mMessageHandlers.Add(typeof(ResponseCheckGuildTag), this.Handle_ResponseCheckGuildTag);
		this.mMessageHandlers.Add(typeof(ResponseCreateGuild), this.Handle_ResponseCreateGuild);
		this.mMessageHandlers.Add(typeof(ResponsePromoteGuildMember), this.Handle_ResponsePromoteGuildMember);
		this.mMessageHandlers.Add(typeof(ResponseDemoteGuildMember), this.Handle_ResponseDemoteGuildMember);
		this.mMessageHandlers.Add(typeof(ResponseApplyToGuild), this.Handle_ResponseApplyToGuild);
		this.mMessageHandlers.Add(typeof(ResponseGetApplicationsForGuild), this.Handle_ResponseGetApplicationsForGuild);
		this.mMessageHandlers.Add(typeof(ResponseGetGuildInvitesForGuild), this.Handle_ResponseGetGuildInvitesForGuild);
		this.mMessageHandlers.Add(typeof(ResponseAcceptGuildApplication), this.Handle_ResponseAcceptGuildApplication);
		this.mMessageHandlers.Add(typeof(ResponseSendGuildInvite), this.Handle_ResponseSendGuildInvite);
		this.mMessageHandlers.Add(typeof(ResponseAcceptGuildInvite), this.Handle_ResponseAcceptGuildInvite);
		this.mMessageHandlers.Add(typeof(ResponseCancelGuildApplication), this.Handle_ResponseCancelGuildApplication);
		this.mMessageHandlers.Add(typeof(ResponseCancelGuildInvite), this.Handle_ResponseCancelGuildInvite);
		this.mMessageHandlers.Add(typeof(ResponseRemoveGuildMember), this.Handle_ResponseRemoveGuildMember);
		this.mMessageHandlers.Add(typeof(ResponseLeaveGuild), this.Handle_ResponseLeaveGuild);
		this.mMessageHandlers.Add(typeof(ResponseDisbandGuild), this.Handle_ResponseDisbandGuild);
		this.mMessageHandlers.Add(typeof(ResponseGetGuildDetail), this.Handle_ResponseGetGuildDetail);
		this.mMessageHandlers.Add(typeof(ResponseGetPlayerProfile), this.Handle_ResponseGetPlayerProfile);
		this.mMessageHandlers.Add(typeof(ResponseSetGuildMOTD), this.Handle_ResponseSetGuildMOTD);
		this.mMessageHandlers.Add(typeof(ResponseSetGuildDescription), this.Handle_ResponseSetGuildDescription);
		this.mMessageHandlers.Add(typeof(ResponseAssignGuildLeader), this.Handle_ResponseAssignGuildLeader);
		this.mMessageHandlers.Add(typeof(ResponseGetIncomingGuildInvites), this.Handle_ResponseGetIncomingGuildInvites);
		this.mMessageHandlers.Add(typeof(ResponseGetOutgoingGuildApplications), this.Handle_ResponseGetOutgoingGuildApplications);
		this.mMessageHandlers.Add(typeof(ResponseChangeGuildOpenStatus), this.Handle_ResponseChangeGuildOpenStatus);
		this.mMessageHandlers.Add(typeof(ResponseRecommendedGuilds), this.Handle_ResponseRecommendedGuilds); 
		this.mMessageHandlers.Add(typeof(ResponseFindGuilds), this.Handle_ResponseFindGuilds);
		this.mMessageHandlers.Add(typeof(ResponseGetMyGuildDonations), this.Handle_ResponseGetMyGuildDonations);
		this.mMessageHandlers.Add(typeof(ResponseCreateGuildDonation), this.Handle_ResponseCreateGuildDonation);
		this.mMessageHandlers.Add(typeof(ResponseContributeToDonation), this.Handle_ResponseContributeToDonation);
		this.mMessageHandlers.Add(typeof(ResponseHostFriendlyGame), this.Handle_ResponseHostFriendlyGame);
		this.mMessageHandlers.Add(typeof(ResponseCancelFriendlyGame), this.Handle_ResponseCancelFriendlyGame);
		this.mMessageHandlers.Add(typeof(ResponseAcceptFriendlyGame), this.Handle_ResponseAcceptFriendlyGame);
		this.mMessageHandlers.Add(typeof(ResponseGetFriendlyGames), this.Handle_ResponseGetFriendlyGames);
		// Push messages arrive without any request from this side. They share the same table as
		// the replies, so OnBotNetMessage routes both kinds in the same way.
		this.mMessageHandlers.Add(typeof(PushJoinedGuild), this.Handle_PushJoinedGuild);
		this.mMessageHandlers.Add(typeof(PushLeftGuild), this.Handle_PushLeftGuild);
		this.mMessageHandlers.Add(typeof(GuildPresenceChanged), this.Handle_GuildPresenceChanged);
		this.mMessageHandlers.Add(typeof(PushGuildMOTD), this.Handle_PushGuildMOTD);
		this.mMessageHandlers.Add(typeof(PushGuildApplicationRejected), this.Handle_PushGuildApplicationRejected);
		this.mMessageHandlers.Add(typeof(PushGuildApplicationCancelled), this.Handle_PushGuildApplicationCancelled);
		this.mMessageHandlers.Add(typeof(PushGuildApplicationAdded), this.Handle_PushGuildApplicationAdded);
		this.mMessageHandlers.Add(typeof(PushGuildInviteRemoved), this.Handle_PushGuildInviteRemoved);
		this.mMessageHandlers.Add(typeof(PushGuildInviteAdded), this.Handle_PushGuildInviteAdded);
		this.mMessageHandlers.Add(typeof(PushGuildMemberEntryUpdated), this.Handle_PushGuildMemberEntryUpdated);
		this.mMessageHandlers.Add(typeof(PushGuildMemberEntryAdded), this.Handle_PushGuildMemberEntryAdded);
		this.mMessageHandlers.Add(typeof(PushGuildMemberEntryRemoved), this.Handle_PushGuildMemberEntryRemoved);
		this.mMessageHandlers.Add(typeof(PushGuildDetailUpdate), this.Handle_PushGuildDetailUpdate);
		this.mMessageHandlers.Add(typeof(PushGuildDisbanded), this.Handle_PushGuildDisbanded);
		this.mMessageHandlers.Add(typeof(PushGuildDonationUpdate), this.Handle_PushGuildDonationUpdate);
		this.mMessageHandlers.Add(typeof(PushInventoryUpdate), this.Handle_PushInventoryUpdate);
		this.mMessageHandlers.Add(typeof(PushFriendlyGameRequestUpdate), this.Handle_PushFriendlyGameRequestUpdate);
	}

	/// <summary>
	/// Sets the state through the property, so listeners see the move to Uninitialized. It leaves
	/// the handler table alone, so the manager keeps dispatching messages after a reset.
	/// </summary>
	public void Reset()
	{
		CurrentState = GuildManagerState.Uninitialized;
		mDetails = null;
		mRoster = null;
		mMyMemberInfo = null;
		mMyGuildApplications = null;
		mDonationRequests = null;
		mMyDonations = null;

		// Clears the friendly-game list in place instead of replacing it, because the
		// FriendlyGames property hands out this same list object.
		mFriendlyGames.Clear();
		mMyHostFGR = Guid.Empty;
		mMyGuestFGR = Guid.Empty;
		mMyHostDeckName = string.Empty;

		mCurrrentRequestType = eFriendlyGameRequestType.None;
	}

	#region Friendly Games
	/// <summary>
	/// Only a Failed reply is acted on. On success the pending flag stays set until the Created
	/// push arrives. The flag is cleared only if it still says RequestingToHost, so a late failure
	/// cannot wipe the flag of a different request that is now pending.
	/// </summary>
	protected void Handle_ResponseHostFriendlyGame(BotNetMessage msg)
	{
		ResponseHostFriendlyGame targetMsg = msg as ResponseHostFriendlyGame;
		if (targetMsg.Status == eGuildOperationStatus.Failed)
		{
			if (mCurrrentRequestType == eFriendlyGameRequestType.RequestingToHost)
			{
				mCurrrentRequestType = eFriendlyGameRequestType.None;
			}
		}
	}

	/// <summary>
	/// Same pattern as the host reply: a Failed status clears the pending flag only when that flag
	/// is still RequestingToCancel.
	/// </summary>
	protected void Handle_ResponseCancelFriendlyGame(BotNetMessage msg)
	{
		ResponseCancelFriendlyGame targetMsg = msg as ResponseCancelFriendlyGame;
		if (targetMsg.Status == eGuildOperationStatus.Failed)
		{
			if (mCurrrentRequestType == eFriendlyGameRequestType.RequestingToCancel)
			{
				mCurrrentRequestType = eFriendlyGameRequestType.None;
			}
		}
	}

	/// <summary>
	/// Same pattern: a Failed status clears the pending flag only when that flag is still
	/// RequestingToAccept.
	/// </summary>
	protected void Handle_ResponseAcceptFriendlyGame(BotNetMessage msg)
	{
		ResponseAcceptFriendlyGame targetMsg = msg as ResponseAcceptFriendlyGame;
		if (targetMsg.Status == eGuildOperationStatus.Failed)
		{
			if (mCurrrentRequestType == eFriendlyGameRequestType.RequestingToAccept)
			{
				mCurrrentRequestType = eFriendlyGameRequestType.None;
			}
		}
	}

	/// <summary>
	/// Clears the list and the player's host and guest ids before anything else. If there is no
	/// session, the method therefore leaves the player with no friendly games and raises no event.
	/// On a non-success status the state stays cleared, also without an event.
	/// </summary>
	protected void Handle_ResponseGetFriendlyGames(BotNetMessage msg)
	{
		mFriendlyGames.Clear();

		// Reset state
		mMyHostFGR = Guid.Empty;
		mMyGuestFGR = Guid.Empty;
		mMyHostDeckName = string.Empty;

		FTangoSession session = FApp.MetaManager.GetSession();
		if (session == null)
		{
			return;
		}
		
		ResponseGetFriendlyGames targetMsg = msg as ResponseGetFriendlyGames;
		if (targetMsg.Status == eGuildOperationStatus.Success)
		{
			// Copies the server's entries into the existing list rather than keeping the reply's
			// list, so FriendlyGames keeps returning the same object.
			mFriendlyGames.AddRange (targetMsg.FriendlyGames);
		
			// Scans every game for the player's account as host or guest. If several games name
			// the player as host, the last one in the list decides mMyHostFGR and the deck name.
			for (int i = 0; i < mFriendlyGames.Count; ++i)
			{
				if (mFriendlyGames [i].HostSUID == session.AccountId)
				{
					mMyHostFGR = mFriendlyGames [i].DocID;
					mMyHostDeckName = mFriendlyGames [i].HostDeckName;
				}
				if (mFriendlyGames [i].GuestSUID == session.AccountId)
				{
					mMyGuestFGR = mFriendlyGames [i].DocID;
				}
			}

			if (OnFriendlyGamesUpdated != null)
			{
				OnFriendlyGamesUpdated();
			}
		}
	}
	
	#endregion
	
	/// <summary>
	/// Returns Success when no request list has been loaded, and Donation_DonationFailed when the
	/// player has no roster entry. Otherwise it returns Donation_OnCooldown as soon as any request
	/// has not yet expired. For example, with one request that expired five minutes ago and one
	/// that expires in two hours, the first is skipped and the second returns OnCooldown.
	/// </summary>
	public eGuildOperationStatus CanPlayerMakeDonationRequest()
	{
		if(mMyDonationRequests == null)
		{
			return eGuildOperationStatus.Success;
		}

		if(MyMemberInfo == null)
		{
			return eGuildOperationStatus.Donation_DonationFailed;
		}

		for(int i = 0; i < mMyDonationRequests.Count; i++)
		{
			DonationRequest check = mMyDonationRequests[i];

			// Compares against UTC now, so ExpiresOn is read as a UTC time. A request whose expiry
			// is exactly now is still counted as active.
			if(check.ExpiresOn < DateTime.UtcNow)
			{
				continue;
			}
			else
			{
				return eGuildOperationStatus.Donation_OnCooldown;
			}
		}

		return eGuildOperationStatus.Success;
	}

	/// <summary>
	/// Checks in a fixed order: whether the request is already full, then the player's rolling cap,
	/// then an earlier donation to the same request. The first check that fails decides the result.
	/// MyDonations has to be loaded by a donation reply before this is called, because the loop
	/// reads it directly.
	/// </summary>
	public eGuildOperationStatus CanDonate(DonationRequest donationRequest)
	{
		UInt16 maxDonationAmount = (UInt16)FMeta.GetMaxDonationAmount(donationRequest.ItemID);

		// For example, if the item's maximum is 10 and CurrentCount is already 10, the request is
		// full and the method returns before looking at the player's donations.
		if (donationRequest.CurrentCount >= maxDonationAmount)
		{
			return eGuildOperationStatus.Donation_RequestAlreadyFulfilled;
		}

		Donation findMyDonationForRequest = null;
		int totalCurrentDonatedCount = 0;
		TimeSpan donationWindow = FMeta.GetPlayerRollingDonationTimeout();

		foreach (Donation donation in MyDonations)
		{
			if (donation.DonationID == donationRequest.DonationID)
			{
				findMyDonationForRequest = donation;
			}

			// Only donations younger than the rolling window count toward the cap. With an 8-hour
			// window, a donation made 3 hours ago adds its CurrentCount, while one made 9 hours
			// ago does not.
			if (DateTime.UtcNow - donation.CreatedOn < donationWindow)
			{
				totalCurrentDonatedCount += donation.CurrentCount;
			}
		}

		// The remaining amount is cap minus the recent total. For example, a cap of 30 with 25
		// donated leaves 5 and passes, while 30 donated leaves 0 and returns
		// Donation_AtRollingCap. The remaining amount is not compared with the size of this
		// request.
		int playerRemainingDonations = FMeta.GetPlayerRollingDonationCap() - totalCurrentDonatedCount;

		if (playerRemainingDonations <= 0)
		{
			return eGuildOperationStatus.Donation_AtRollingCap;
		}
		
		if (findMyDonationForRequest != null)
		{
			// Any earlier donation with a count of 1 or more to this same request blocks another
			// one, even if the rolling cap still has room.
			if (findMyDonationForRequest.CurrentCount >= 1)
			{
				return eGuildOperationStatus.Donation_AlreadyDonated;
			}
		}

		return eGuildOperationStatus.Success;
	}
	
	#region Network accessors for common messages
	
	public void SendGetMyGuild()
	{
		// Every Send method here returns quietly when the connection cannot send. Nothing is
		// queued and the caller gets no error, so the reply event that would normally follow never
		// comes.
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}
		
		RequestGetMyGuild msg = new RequestGetMyGuild();
		FApp.MetaConnection.SendMessageToServer(msg);
		// The state is set after the send, so listeners see the guild state become Uninitialized
		// until the reply arrives and Handle_ResponseGetMyGuild sets HasGuild or NoGuild. When the
		// send is skipped above, the state does not change.
		CurrentState = GuildManagerState.Uninitialized;
	}

	public void SendGuildCheckName(string name)
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}
		
		RequestCheckGuildName msg = new RequestCheckGuildName();
		msg.Name = name;
		FApp.MetaConnection.SendMessageToServer(msg);
	}

	public void SendGuildCheckTag(string tag)
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}
		
		RequestCheckGuildTag msg = new RequestCheckGuildTag();
		msg.Tag = tag;
		FApp.MetaConnection.SendMessageToServer(msg);
	}

	/// <summary>
	/// The reply only raises OnResponseCreateGuild with its status. Handle_ResponseCreateGuild does
	/// not load any guild state itself.
	/// </summary>
	public void SendGuildCreateMessage(string guildName, string guildTag, eGuildOpenStatus openStatus)
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}
		
		RequestCreateGuild msg = new RequestCreateGuild();
		msg.GuildName = guildName;
		msg.GuildTag = guildTag;
		msg.OpenStatus = openStatus;
		FApp.MetaConnection.SendMessageToServer(msg);
	}

	/// <summary>
	/// The outcome arrives through OnResponseApplyToGuild. The local application list is not
	/// changed here.
	/// </summary>
	public void SendGuildApplyMessage(string guildName, string msg)
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}
		
		RequestApplyToGuild request = new RequestApplyToGuild();
		request.GuildName = guildName;
		request.Message = msg;
		FApp.MetaConnection.SendMessageToServer(request);
	}

	public void SendGuildLeaveMessage()
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}
		
		RequestLeaveGuild msg = new RequestLeaveGuild();
		FApp.MetaConnection.SendMessageToServer(msg);
	}

	public void SendGuildDisbandMessage()
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}
		
		RequestDisbandGuild msg = new RequestDisbandGuild();
		FApp.MetaConnection.SendMessageToServer(msg);
	}

	/// <summary>
	/// The result is only passed to RecommendedGuildsChangedEvent subscribers; it is not stored on
	/// this object.
	/// </summary>
	public void SendGetRecommendedGuilds()
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}

		RequestRecommendedGuilds request = new RequestRecommendedGuilds();
		FApp.MetaConnection.SendMessageToServer(request);
	}

	/// <summary>
	/// The whole reply goes to FoundGuildsEvent subscribers, with no filtering and no stored copy.
	/// </summary>
	public void SendFindGuildsByName(string name)
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}
		
		RequestFindGuilds request = new RequestFindGuilds();
		request.GuildName = name;
		FApp.MetaConnection.SendMessageToServer(request);
	}
	
	public void SendChangeGuildOpenStatus(eGuildOpenStatus newOpenStatus)
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}
		
		RequestChangeGuildOpenStatus request = new RequestChangeGuildOpenStatus();
		request.NewOpenStatus = newOpenStatus;
		FApp.MetaConnection.SendMessageToServer(request);
	}

	public void SendSetGuildMOTD(string motd)
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}
		
		RequestSetGuildMOTD request = new RequestSetGuildMOTD();
		request.MOTD = motd;
		FApp.MetaConnection.SendMessageToServer(request);
	}

	/// <summary>
	/// The member is identified by the same account SUID that roster entries carry in AccountSUID.
	/// </summary>
	public void SendAssignGuildLeader(UInt64 memberSUID)
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}
		
		RequestAssignGuildLeader msg = new RequestAssignGuildLeader();
		msg.TargetAccountSUID = memberSUID;
		FApp.MetaConnection.SendMessageToServer(msg);
	}

	public void SendPromoteGuildMember(UInt64 memberSUID)
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}
		
		RequestPromoteGuildMember msg = new RequestPromoteGuildMember();
		msg.TargetAccountSUID = memberSUID;
		FApp.MetaConnection.SendMessageToServer(msg);
	}

	public void SendDemoteGuildMember(UInt64 memberSUID)
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}
		
		RequestDemoteGuildMember msg = new RequestDemoteGuildMember();
		msg.TargetAccountSUID = memberSUID;
		FApp.MetaConnection.SendMessageToServer(msg);
	}

	public void SendRemoveGuildMember(UInt64 memberSUID)
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}
		
		RequestRemoveGuildMember msg = new RequestRemoveGuildMember();
		msg.TargetAccountSUID = memberSUID;
		FApp.MetaConnection.SendMessageToServer(msg);
	}

	public void SendGetApplicationsForGuild()
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}

		RequestGetApplicationsForGuild msg = new RequestGetApplicationsForGuild();
		FApp.MetaConnection.SendMessageToServer(msg);
	}

	public void SendGetOutgoingGuildApplications()
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}

		RequestGetOutgoingGuildApplications msg = new RequestGetOutgoingGuildApplications();
		FApp.MetaConnection.SendMessageToServer(msg);
	}

	/// <summary>
	/// The application id matches the ApplicationID on the entries in MyGuildApplications.
	/// </summary>
	public void SendCancelGuildApplication(UInt64 applicationID)
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}

		RequestCancelGuildApplication msg = new RequestCancelGuildApplication();
		msg.ApplicationID = applicationID;
		FApp.MetaConnection.SendMessageToServer(msg);
	}
	
	public void SendRejectGuildApplication(UInt64 applicationID)
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}

		RequestRejectGuildApplication msg = new RequestRejectGuildApplication();
		msg.ApplicationID = applicationID;
		FApp.MetaConnection.SendMessageToServer(msg);
	}

	public void SendAcceptGuildApplication(UInt64 applicationID)
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}

		RequestAcceptGuildApplication msg = new RequestAcceptGuildApplication();
		msg.ApplicationID = applicationID;
		FApp.MetaConnection.SendMessageToServer(msg);
	}

	#region Guild Donations
	public void SendGetMyDonationsRequest()
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}

		RequestGetMyGuildDonations msg = new RequestGetMyGuildDonations();
		FApp.MetaConnection.SendMessageToServer(msg);
	}

	/// <summary>
	/// The shard id is sent as the request's ItemID. CanDonate later reads the same ItemID to look
	/// up the donation maximum.
	/// </summary>
	public void SendCreateDonationRequest(int shardID)
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}

		RequestCreateGuildDonation msg = new RequestCreateGuildDonation();
		msg.ItemID = shardID;
		FApp.MetaConnection.SendMessageToServer(msg);
	}
	
	public void SendContributeToDonationRequest(UInt64 donationID, int donatedShardID, int amountDonated)
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return;
		}

		RequestContributeToDonation msg = new RequestContributeToDonation();
		msg.DonationID = donationID;
		msg.ItemDonated = donatedShardID;
		// Narrowed to UInt16, so callers should keep the amount between 0 and 65535.
		msg.AmountDonated = (UInt16)amountDonated;
		FApp.MetaConnection.SendMessageToServer(msg);
	}
	#endregion
	#endregion

	#region Friendly Game Functionality
	/// <summary>
	/// The four flags below are built only from mCurrrentRequestType and the two document ids.
	/// Reset and the friendly-game handlers are what move them back to false.
	/// </summary>
	protected bool IsRequesting
	{ get { return (mCurrrentRequestType != eFriendlyGameRequestType.None); } }
	
	protected bool IsHosting
	{ get { return (mMyHostFGR != Guid.Empty); } }

	protected bool IsGuesting
	{ get { return (mMyGuestFGR != Guid.Empty); } }

	protected bool IsHostingOrGuesting
	{ get { return (IsHosting || IsGuesting); } }

	public bool IsHostingOrGuestingOrRequesting
	{ get { return (IsHosting || IsGuesting || IsRequesting); } }
	
	/// <summary>
	/// Checks run from the cheapest local state to lookups on other managers: cooldown, pending
	/// request, existing host or guest role, guild membership, no server game running, then a
	/// current deck whose faction resolves. The first check that fails returns false.
	/// </summary>
	public bool CanSendRequestToHostFriendlyGame ()
	{
		if (mFriendlyGameCooldownExpires.HasValue)
		{
			// Uses local time, matching how the expiry is set in SendRequestHostFriendlyGame.
			if (mFriendlyGameCooldownExpires.Value > DateTime.Now)
			{
				return false;
			}
		}

		if (IsRequesting)
		{
			return false;
		}
		
		if (IsHostingOrGuesting)
		{
			return false;
		}
		
		if (CurrentState != GuildManagerState.HasGuild)
		{
			return false;
		}
		
		FServerGameManager serverGameManager = FApp.ServerGameManager; 
		if (serverGameManager == null)
		{
			return false;
		}

		if (serverGameManager.CurrentState != GameServerState.None)
		{
			return false;
		}

		FPlayerMeta playerMeta = FApp.PlayerMeta; 
		if (playerMeta == null)
		{
			return false;
		}
		
		FSimDeck playerDeck = playerMeta.GetCurrentSimDeck();
		if (playerDeck == null)
		{
			return false;
		}
		
		FSimFaction playerFaction = FSimFactionManager.GetFactionByDBID(playerDeck.FactionID);
		if (playerFaction == null)
		{
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// Only a host with no pending request and no guest role can cancel. There is no cooldown or
	/// guild check here.
	/// </summary>
	public bool CanSendRequestToCancelFriendlyGame ()
	{
		if (IsRequesting)
		{
			return false;
		}
		
		if (!IsHosting)
		{
			return false;
		}

		if (IsGuesting)
		{
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Same gates as hosting, minus the cooldown and the deck and faction lookups.
	/// SendRequestAcceptFriendlyGame checks HasValidDeck separately.
	/// </summary>
	public bool CanSendRequestToGuestFriendlyGame ()
	{	
		if (IsRequesting)
		{
			return false;
		}
		
		if (IsHostingOrGuesting)
		{
			return false;
		}
		
		if (CurrentState != GuildManagerState.HasGuild)
		{
			return false;
		}

		FServerGameManager serverGameManager = FApp.ServerGameManager;		
		if (serverGameManager == null)
		{
			return false;
		}
		
		if (serverGameManager.CurrentState != GameServerState.None)
		{
			return false;
		}

		FPlayerMeta playerMeta = FApp.PlayerMeta; 
		if (playerMeta == null)
		{
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// Returns NotConnected for connection or session problems and InvalidState when the local
	/// checks refuse. The pending flag is set before sending so that other checks in the meantime
	/// see a request in flight, and it is rolled back if the send fails.
	/// </summary>
	public GameServerActionResult SendRequestHostFriendlyGame ()
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return GameServerActionResult.NotConnected;
		}
		
		FTangoSession session = FApp.MetaManager.GetSession();
		if ((session == null) || (FApp.PlayerMeta == null))
		{
			return GameServerActionResult.NotConnected;
		}
		
		if (!CanSendRequestToHostFriendlyGame())
		{
			return GameServerActionResult.InvalidState;
		}

		mCurrrentRequestType = eFriendlyGameRequestType.RequestingToHost;

		RequestHostFriendlyGame msg = new RequestHostFriendlyGame();
		msg.HostSUID = session.AccountId;
		// CanSendRequestToHostFriendlyGame has already confirmed that GetCurrentSimDeck returns a
		// deck, so reading Name here follows that check.
		msg.HostDeckName = FApp.PlayerMeta.GetCurrentSimDeck().Name;
		
		if (FApp.MetaConnection.SendMessageToServer(msg) == true)
		{
			FApp.LastStatsGameType = eStatsGameType.FG;
			// The cooldown starts only after a successful send, so a failed send does not block
			// the next attempt.
			mFriendlyGameCooldownExpires = DateTime.Now.AddMilliseconds(cFriendlyGameCooldownMS);

			return GameServerActionResult.OK;
		}
		else
		{
			mCurrrentRequestType = eFriendlyGameRequestType.None;

			return GameServerActionResult.NotConnected;
		}
	}

	/// <summary>
	/// Cancels the game recorded in mMyHostFGR. The pending flag stays RequestingToCancel until a
	/// Failed reply or the Cancelled push clears it.
	/// </summary>
	public GameServerActionResult SendRequestCancelFriendlyGame ()
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return GameServerActionResult.NotConnected;
		}
		
		FTangoSession session = FApp.MetaManager.GetSession();
		if (session == null)
		{
			return GameServerActionResult.NotConnected;
		}
		
		if (!CanSendRequestToCancelFriendlyGame())
		{
			return GameServerActionResult.InvalidState;
		}

		mCurrrentRequestType = eFriendlyGameRequestType.RequestingToCancel;

		RequestCancelFriendlyGame msg = new RequestCancelFriendlyGame();
		msg.HostSUID = session.AccountId;
		msg.DocID = mMyHostFGR;

		// GuildID is filled only when the hosted game is still in the local list; otherwise the
		// message keeps its default GuildID.
		FriendlyGameInfo friendlyGame = mFriendlyGames.Find(_fg=>_fg.DocID == mMyHostFGR);
		if (friendlyGame != null)
		{
			msg.GuildID = friendlyGame.GuildID;
		}

		if (FApp.MetaConnection.SendMessageToServer(msg) == true)
		{
			return GameServerActionResult.OK;
		}
		else
		{
			mCurrrentRequestType = eFriendlyGameRequestType.None;

			return GameServerActionResult.NotConnected;
		}
	}
	
	/// <summary>
	/// Accepts the friendly game with the given document id as guest. The id is not checked against
	/// mFriendlyGames; the server decides whether the game still exists.
	/// </summary>
	public GameServerActionResult SendRequestAcceptFriendlyGame (Guid _docID)
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return GameServerActionResult.NotConnected;
		}
		
		FTangoSession session = FApp.MetaManager.GetSession();
		if ((session == null) || (FApp.PlayerMeta == null))
		{
			return GameServerActionResult.NotConnected;
		}
		
		if (!CanSendRequestToGuestFriendlyGame())
		{
			return GameServerActionResult.InvalidState;
		}
		
		// A second deck check after CanSendRequestToGuestFriendlyGame, which only confirms that
		// PlayerMeta exists and does not look at the deck.
		if ((FApp.PlayerMeta == null) || (FApp.PlayerMeta.HasValidDeck() == false))
		{
			return GameServerActionResult.InvalidState;
		}

		mCurrrentRequestType = eFriendlyGameRequestType.RequestingToAccept;
		
		RequestAcceptFriendlyGame msg = new RequestAcceptFriendlyGame();
		msg.DocID = _docID;
		msg.GuestSUID = session.AccountId;
		msg.GuestDeckName = FApp.PlayerMeta.GetCurrentSimDeck().Name;
		if (FApp.MetaConnection.SendMessageToServer(msg) == true)
		{
			FApp.LastStatsGameType = eStatsGameType.FG;

			return GameServerActionResult.OK;
		}
		else
		{
			mCurrrentRequestType = eFriendlyGameRequestType.None;

			return GameServerActionResult.NotConnected;
		}
	}
	
	/// <summary>
	/// Sets no pending flag. The reply rebuilds the friendly-game list and the player's roles in
	/// Handle_ResponseGetFriendlyGames.
	/// </summary>
	public GameServerActionResult SendRequestGetFriendlyGames ()
	{
		if (!FApp.MetaConnection.CanSendMessage())
		{
			return GameServerActionResult.NotConnected;
		}
		
		FTangoSession session = FApp.MetaManager.GetSession();
		if (session == null)
		{
			return GameServerActionResult.NotConnected;
		}
		
		RequestGetFriendlyGames msg = new RequestGetFriendlyGames();
		msg.PlayerSUID = session.AccountId;
		if (FApp.MetaConnection.SendMessageToServer(msg) == true)
		{
			return GameServerActionResult.OK;
		}
		else
		{
			return GameServerActionResult.NotConnected;
		}
	}
	
	#endregion
	
	#region Message Handling (Responses)

	/// <summary>
	/// A success status with a detail stores the guild, finds the player's entry, asks for
	/// donations and friendly games, then sets HasGuild. Any other reply clears the guild fields,
	/// sets NoGuild and asks for recommended guilds and outgoing applications. Both paths then
	/// raise the details and roster events.
	/// </summary>
	protected void Handle_ResponseGetMyGuild(BotNetMessage msg)
	{
		ResponseGetMyGuild targetMsg = (ResponseGetMyGuild)msg;
		if (targetMsg.Status == eGuildOperationStatus.Success && targetMsg.GuildDetail != null)
		{
			mDetails = targetMsg.GuildDetail;
			mRoster = targetMsg.Roster;
			// Must run after mRoster is assigned, because it searches that list.
			mMyMemberInfo = GetMyMemberInfo();
			
			SendGetMyDonationsRequest();
			
			SendRequestGetFriendlyGames();
			
			// The state is set after the fields are filled, so CurrentStateChangedEvent listeners
			// already see the new detail and roster.
			CurrentState = GuildManagerState.HasGuild;
		}
		else
		{
			mDetails = null;
			mRoster = null;
			mMyMemberInfo = null;
			mMyGuildApplications = null;

			CurrentState = GuildManagerState.NoGuild;

			SendGetRecommendedGuilds();
			SendGetOutgoingGuildApplications();
		}

		if (this.GuildDetailsChangedEvent != null)
		{
			this.GuildDetailsChangedEvent();
		}

		if (this.GuildRosterChangedEvent != null)
		{
			this.GuildRosterChangedEvent();
		}

		FCoreUtil.Log("GetMyGuild response = {0}", targetMsg.Status);
	}

	/// <summary>
	/// Linear search of the roster for the connection's account id. It returns the first match, or
	/// null when the roster is not loaded or the player is not in it.
	/// </summary>
	protected GuildMemberEntry GetMyMemberInfo()
	{
		GuildMemberEntry retMemberInfo = null;

		if(mRoster != null)
		{
			for (int i = 0; i < mRoster.Count; i++)
			{
				if (mRoster[i].AccountSUID == FApp.MetaConnection.GetAccountId ()) 
				{
					retMemberInfo = mRoster[i];
					break;
				}
			}
		}

		return retMemberInfo;
	}

	/// <summary>
	/// Same linear search as GetMyMemberInfo, but for any account id. It returns null when the
	/// roster is not loaded.
	/// </summary>
	public GuildMemberEntry GetGuildMember(UInt64 memberID)
	{
		if(mRoster == null)
		{
			return null;
		}

		for(int i = 0; i < mRoster.Count; i++)
		{
			if(mRoster[i].AccountSUID == memberID)
			{
				return mRoster[i];
			}
		}

		return null;
	}
	
	protected void Handle_ResponseRejectGuildApplication(BotNetMessage msg)
	{
	}

	protected void Handle_ResponseRejectGuildInvite(BotNetMessage msg)
	{
	}
	
	/// <summary>
	/// Forwards the server's status to listeners as it is; nothing is stored.
	/// </summary>
	protected void Handle_ResponseCheckGuildName(BotNetMessage msg)
	{
		ResponseCheckGuildName targetMsg = (ResponseCheckGuildName)msg;

		if(OnResponseCheckGuildName != null)
		{
			OnResponseCheckGuildName(targetMsg.Status);
		}

		FCoreUtil.Log("CheckGuildName response = {0}", targetMsg.Status);
	}

	protected void Handle_ResponseCheckGuildTag(BotNetMessage msg)
	{
		ResponseCheckGuildTag targetMsg = (ResponseCheckGuildTag)msg;

		if(OnResponseCheckGuildTag != null)
		{
			OnResponseCheckGuildTag(targetMsg.Status);
		}

		FCoreUtil.Log("CheckGuildTag response = {0}", targetMsg.Status);
	}

	protected void Handle_ResponseCreateGuild(BotNetMessage msg)
	{
		ResponseCreateGuild targetMsg = (ResponseCreateGuild)msg;

		if(OnResponseCreateGuild != null)
		{
			OnResponseCreateGuild(targetMsg.Status);
		}

		FCoreUtil.Log("CreateGuild response = {0}", targetMsg.Status);
	}

	protected void Handle_ResponsePromoteGuildMember(BotNetMessage msg)
	{
	}

	protected void Handle_ResponseDemoteGuildMember(BotNetMessage msg)
	{
	}

	protected void Handle_ResponseApplyToGuild(BotNetMessage msg)
	{
        // Uses as, so a message of another type is skipped rather than throwing.
        ResponseApplyToGuild responseMsg = msg as ResponseApplyToGuild;

        if( responseMsg != null )
        {
		    FCoreUtil.Log("ResponseApplyToGuild received. Status={0}", responseMsg.Status);

		    if (OnResponseApplyToGuild != null)
			    OnResponseApplyToGuild(responseMsg.Status);
        }
	}

	protected void Handle_ResponseGetApplicationsForGuild(BotNetMessage msg)
	{
		ResponseGetApplicationsForGuild responseMsg = (ResponseGetApplicationsForGuild) msg;
        
        if( responseMsg == null )
        {
            return;
        }

		// A success reply with a list replaces the field and raises the event. Any other reply
		// clears the field without raising the event, so listeners are not told about that clear.
		if (responseMsg.Status == eGuildOperationStatus.Success && responseMsg.IncomingApplications != null)
		{
			mMyGuildApplications = responseMsg.IncomingApplications;

			if (GuildApplicationsChangedEvent != null)
			{
				GuildApplicationsChangedEvent();
			}
		}
        else
        {
            mMyGuildApplications = null;
        }
    }

	protected void Handle_ResponseGetGuildInvitesForGuild(BotNetMessage msg)
	{
		
	}

	protected void Handle_ResponseAcceptGuildApplication(BotNetMessage msg)
	{
	}
	
	protected void Handle_ResponseSendGuildInvite(BotNetMessage msg)
	{
	}

	protected void Handle_ResponseAcceptGuildInvite(BotNetMessage msg)
	{
	}

	protected void Handle_ResponseCancelGuildApplication(BotNetMessage msg)
	{
	}

	protected void Handle_ResponseCancelGuildInvite(BotNetMessage msg)
	{
	}

	protected void Handle_ResponseRemoveGuildMember(BotNetMessage msg)
	{
	}

	protected void Handle_ResponseLeaveGuild(BotNetMessage msg)
	{
	}

	protected void Handle_ResponseDisbandGuild(BotNetMessage msg)
	{
	}

	protected void Handle_ResponseGetGuildDetail(BotNetMessage msg)
	{
	}

	protected void Handle_ResponseGetPlayerProfile(BotNetMessage msg)
	{
	}

	protected void Handle_ResponseSetGuildMOTD(BotNetMessage msg)
	{
	}

	protected void Handle_ResponseSetGuildDescription(BotNetMessage msg)
	{
	}

	protected void Handle_ResponseAssignGuildLeader(BotNetMessage msg)
	{
	}

	protected void Handle_ResponseGetIncomingGuildInvites(BotNetMessage msg)
	{
	}

	protected void Handle_ResponseGetOutgoingGuildApplications(BotNetMessage msg)
	{
        // Writes the same field as the incoming-applications reply, with the same rule: replace
        // and raise on success, or clear silently otherwise.
        ResponseGetOutgoingGuildApplications responseMsg = (ResponseGetOutgoingGuildApplications)msg;

        if (responseMsg == null)
        {
            return;
        }

		if (responseMsg.Status == eGuildOperationStatus.Success && responseMsg.Applications != null)
		{
			mMyGuildApplications = responseMsg.Applications;

			if (GuildApplicationsChangedEvent != null)
			{
				GuildApplicationsChangedEvent();
			}
		}
        else
        {
            mMyGuildApplications = null;
        }
	}

	protected void Handle_ResponseChangeGuildOpenStatus(BotNetMessage msg)
	{
	}

	protected void Handle_ResponseRecommendedGuilds(BotNetMessage msg)
	{
		ResponseRecommendedGuilds responseMsg = (ResponseRecommendedGuilds)msg;

		// The event is raised only for a success status. The list goes straight to listeners and
		// is not kept.
		if(responseMsg.Status == eGuildOperationStatus.Success && RecommendedGuildsChangedEvent != null)
		{
			RecommendedGuildsChangedEvent(responseMsg.GuildList);
		}
	}

	protected void Handle_ResponseFindGuilds(BotNetMessage msg)
	{
		ResponseFindGuilds response = (ResponseFindGuilds)msg;

		// The response is forwarded whatever its status, so listeners must read the status
		// themselves.
		if(FoundGuildsEvent != null && response != null)
		{
			FoundGuildsEvent(response);
		}
	}

	protected void Handle_ResponseGetMyGuildDonations(BotNetMessage msg)
	{
		ResponseGetMyGuildDonations response = (ResponseGetMyGuildDonations)msg;

		if(response == null)
		{
			return;
		}

		// All three donation lists are replaced together on success.
		if(response.Status == eGuildOperationStatus.Success)
		{
			mDonationRequests = response.Requests;
			mMyDonationRequests = response.MyRequests;
			mMyDonations = response.MyDonations;
		}

		// Raised even when the status is not Success, in which case the lists keep their previous
		// values.
		if(OnDonationsReceived != null)
		{
			OnDonationsReceived();
		}
	}

	protected void Handle_ResponseCreateGuildDonation(BotNetMessage msg)
	{
		ResponseCreateGuildDonation response = (ResponseCreateGuildDonation)msg;

		if(response == null)
		{
			return;
		}

		// On success the full donation lists are requested again. The status event below fires
		// before that reply arrives, so listeners reading the lists at this point still see the
		// old data.
		if(response.Status == eGuildOperationStatus.Success)
		{
			SendGetMyDonationsRequest();
		}

		if (OnResponseCreateGuildDonation != null)
		{
			OnResponseCreateGuildDonation(response.Status);
		}
	}

	protected void Handle_ResponseContributeToDonation(BotNetMessage msg)
	{
		ResponseContributeToDonation response = (ResponseContributeToDonation)msg;

		if(response == null)
		{
			return;
		}

		// Same refresh on success as for creating a donation. The status event again fires before
		// the refreshed lists arrive.
		if(response.Status == eGuildOperationStatus.Success)
		{
			SendGetMyDonationsRequest();
		}
		else
		{
			
		}

		if (OnResponseContributeToDonation != null)
		{
			OnResponseContributeToDonation(response.Status);
		}
	}
	#endregion

	#region Message Handling (Pushes)
	
	protected void Handle_PushJoinedGuild(BotNetMessage msg)
	{
		FCoreUtil.Log("PushJoinedGuild received");
		// Reloads the whole guild rather than patching local state. SendGetMyGuild also sets the
		// state to Uninitialized until the reply arrives.
		SendGetMyGuild();
	}

	protected void Handle_PushLeftGuild(BotNetMessage msg)
	{
		FCoreUtil.Log("PushLeftGuild received");
		SendGetMyGuild();
	}

	protected void Handle_GuildPresenceChanged(BotNetMessage msg)
	{
		FCoreUtil.Log("GuildPresenceChanged received");

		GuildPresenceChanged push = (GuildPresenceChanged) msg;
		
		if(push == null)
		{
			return;
		}

		if(mRoster == null)
		{
			return;
		}

		// Updates the member's presence in place and raises only OnGuildPresenceChanged with that
		// member, not GuildRosterChangedEvent. A push for an account not in the roster is ignored.
		GuildMemberEntry member = mRoster.FirstOrDefault(x => x.AccountSUID == push.AccountSUID);

		if(member != null)
		{
			member.Presence = push.Presence;

			if(OnGuildPresenceChanged != null)
			{
				OnGuildPresenceChanged(member);
			}
		}
	}

	protected void Handle_PushGuildMOTD(BotNetMessage msg)
	{
		PushGuildMOTD targetMsg = (PushGuildMOTD) msg;
		
		// A MOTD push that arrives before the guild detail is loaded is only logged.
		if (mDetails != null)
		{
			mDetails.MOTD = targetMsg.MOTD;

			if (GuildDetailsChangedEvent != null)
			{
				GuildDetailsChangedEvent();
			}
		}

		FCoreUtil.Log("PushGuildMOTD received");
	}
	
	protected void Handle_PushGuildApplicationRejected(BotNetMessage msg)
	{
		FCoreUtil.Log("PushGuildApplicationRejected received");
		
		PushGuildApplicationRejected targetMsg = (PushGuildApplicationRejected) msg;
		if (targetMsg == null)
		{
			return;
		}
		
		// Removes the first application with a matching id and raises the event only when one was
		// found. An unknown id changes nothing.
		if (mMyGuildApplications != null)
		{
			for (int i = 0; i < mMyGuildApplications.Count; i++)
			{
				if (mMyGuildApplications[i].ApplicationID == targetMsg.ApplicationID)
				{
					mMyGuildApplications.RemoveAt(i);
					
					if (GuildApplicationsChangedEvent != null)
					{
						GuildApplicationsChangedEvent();
					}
					
					break;
				}
			}
		}
	}
	
	protected void Handle_PushGuildApplicationCancelled(BotNetMessage msg)
	{
		FCoreUtil.Log("PushGuildApplicationCanceled received");
		
		PushGuildApplicationCancelled targetMsg = (PushGuildApplicationCancelled) msg;
		if (targetMsg == null)
		{
			return;
		}
		
		// Same removal as for a rejected application: the first matching id is removed, and the
		// event fires only on a match.
		if (mMyGuildApplications != null)
		{
			for (int i = 0; i < mMyGuildApplications.Count; i++)
			{
				if (mMyGuildApplications[i].ApplicationID == targetMsg.ApplicationID)
				{
					mMyGuildApplications.RemoveAt(i);
					
					if (GuildApplicationsChangedEvent != null)
					{
						GuildApplicationsChangedEvent();
					}
					
					break;
				}
			}
		}
	}
	
	protected void Handle_PushGuildApplicationAdded(BotNetMessage msg)
	{
		FCoreUtil.Log("PushGuildApplicationAdded received");
		
		PushGuildApplicationAdded targetMsg = (PushGuildApplicationAdded) msg;
		if (targetMsg == null || targetMsg.AddedApplication == null)
		{
			return;
		}
		
		// Creates the list if none has been loaded, so an added application is kept even before
		// any application reply.
		if (mMyGuildApplications == null)
		{
			mMyGuildApplications = new List<GuildApplication>();
		}
		
		mMyGuildApplications.Add(targetMsg.AddedApplication);
		
		if (GuildApplicationsChangedEvent != null)
		{
			GuildApplicationsChangedEvent();
		}
	}
	
	protected void Handle_PushGuildInviteRemoved(BotNetMessage msg)
	{
		FCoreUtil.Log("PushGuildInviteRemoved received");

		// No local invite list is kept, so this only tells listeners to refresh.
		if (GuildInvitationsChangedEvent != null)
		{
			GuildInvitationsChangedEvent();
		}
	}
	
	protected void Handle_PushGuildInviteAdded(BotNetMessage msg)
	{
		FCoreUtil.Log("PushGuildInviteAdded received");
	}
	
	protected void Handle_PushGuildMemberEntryUpdated(BotNetMessage msg)
	{
		PushGuildMemberEntryUpdated push = (PushGuildMemberEntryUpdated) msg;
		
		if((mRoster != null) && (push.MemberEntry != null))
		{
			// Finds the existing entry by account and overwrites it by serializing the pushed
			// entry and deserializing into the old object. References to that object held
			// elsewhere, including mMyMemberInfo, therefore see the new values.
			GuildMemberEntry member = mRoster.FirstOrDefault(x => x.AccountSUID == push.MemberEntry.AccountSUID);

			if(member != null)
			{
				member.DeserializeMessage(push.MemberEntry.SerializeMessage ());

				if (GuildRosterChangedEvent != null)
				{
					GuildRosterChangedEvent();
				}
			}
		}

		FCoreUtil.Log("PushGuildMemberEntryUpdated received");
	}

	protected void Handle_PushGuildMemberEntryAdded(BotNetMessage msg)
	{
		PushGuildMemberEntryAdded push = (PushGuildMemberEntryAdded) msg;
		
		if((mRoster != null) && (push.MemberEntry != null))
		{
			// Appended without a duplicate check, so a push for an account already in the roster
			// adds a second entry for it.
			mRoster.Add(push.MemberEntry);

			if (GuildRosterChangedEvent != null)
			{
				GuildRosterChangedEvent();
			}
		}

		FCoreUtil.Log("PushGuildMemberEntryAdded received");
	}
	
	protected void Handle_PushGuildMemberEntryRemoved(BotNetMessage msg)
	{
		PushGuildMemberEntryRemoved push = (PushGuildMemberEntryRemoved) msg;
		
		if (mRoster != null)
		{
			// Removes only the first entry with that account id. The roster event fires only when
			// an entry was removed.
			GuildMemberEntry member = mRoster.FirstOrDefault(x=>x.AccountSUID == push.RemovedPlayerAccountSUID);

			if(member != null)
			{
				mRoster.Remove(member);
				
				if (GuildRosterChangedEvent != null)
				{
					GuildRosterChangedEvent();
				}
			}
		}

		FCoreUtil.Log("PushGuildMemberEntryRemoved received");
	}
	
	protected void Handle_PushGuildDetailUpdate(BotNetMessage msg)
	{
		PushGuildDetailUpdate targetMsg = (PushGuildDetailUpdate) msg;

		// Replaces the whole detail object with whatever the push carries, leaving the roster as
		// it is.
		mDetails = targetMsg.GuildDetail;
	
		if (GuildDetailsChangedEvent != null)
		{
			GuildDetailsChangedEvent();
		}

		FCoreUtil.Log("PushGuildDetailUpdate received");
	}

	protected void Handle_PushGuildDisbanded(BotNetMessage msg)
	{
		FCoreUtil.Log("PushGuildDisbanded received");
		// Reloads the guild. The GetMyGuild reply then clears the guild fields and sets NoGuild.
		SendGetMyGuild();
	}

	protected void Handle_PushGuildDonationUpdate(BotNetMessage msg)
	{
		FCoreUtil.Log("PushGuildDonationUpdate received");
		PushGuildDonationUpdate targetMsg = (PushGuildDonationUpdate)msg;

		// A push that arrives while mDonationRequests is not loaded is ignored; the next donation
		// reply brings the full list.
		if(targetMsg.UpdatedDonation != null && mDonationRequests != null)
		{
			// Replace by id: the old entry with the same id is removed and the new one appended,
			// so an updated request moves to the end of the list. When ShouldDelete is set, the
			// entry is only removed. For example, an update to id 7 removes the old id 7 and
			// appends the new one.
			for(int i = 0; i < mDonationRequests.Count; i++)
			{
				if(mDonationRequests[i].DonationID == targetMsg.UpdatedDonation.DonationID)
				{
					mDonationRequests.RemoveAt(i);
					break;
				}
			}

			if(!targetMsg.ShouldDelete)
			{
				mDonationRequests.Add(targetMsg.UpdatedDonation);
			}

			// Listeners get the donation id and whether it was deleted, so they can update one row
			// instead of rebuilding all of them.
			if(OnDonationUpdated != null)
			{
				OnDonationUpdated(targetMsg.UpdatedDonation.DonationID, targetMsg.ShouldDelete);
			}
		}
	}

	protected void Handle_PushInventoryUpdate(BotNetMessage msg)
	{
		FCoreUtil.Log("PushInventoryUpdate received");
		PushInventoryUpdate targetMsg = (PushInventoryUpdate)msg;

		// Item names are split on dots, and only entries whose first part is "Shard" are handled.
		// For example, "Shard.12" with Amount -3 calls RemoveShard(12, 3), and an Amount of 0 does
		// nothing.
		for (int i=0; i<targetMsg.Changes.Count; ++i)
		{
			InventoryUpdateDelta delta = targetMsg.Changes[i];

			string[] tokens = delta.ItemName.Split('.');

			switch (tokens [0])
			{
				case "Shard":
				{
					// continue moves on to the next change in the for loop when no player data is
					// loaded.
					if (FApp.PlayerMeta == null)
						continue;
				
					// Convert.ToInt32 throws FormatException if the second part is not a number,
					// and reading tokens[1] throws when the name has no dot.
					int shardID = Convert.ToInt32(tokens[1]);
                    if (delta.Amount > 0)
                    {
                        FApp.PlayerMeta.AddShard(shardID, delta.Amount);
                    }
                    else if (delta.Amount < 0)
                    {
                        FApp.PlayerMeta.RemoveShard(shardID, delta.Amount * -1);
                    }
                }
                break;
			}
		}
	}

	#region Friendly Games
	/// <summary>
	/// Handles three statuses. Created adds the game, and if the player is its host, records the
	/// ids, tells the server game manager and shows the host UI. Cancelled and Accepted remove the
	/// game, clear whichever of the player's ids match it, clear a pending flag that fits the
	/// player's role, and hide the host UI for the host. Accepted also starts the server game for
	/// the host or guest. Other statuses change nothing.
	/// </summary>
	protected void Handle_PushFriendlyGameRequestUpdate(BotNetMessage msg)
	{
		PushFriendlyGameRequestUpdate push = (PushFriendlyGameRequestUpdate) msg;
		
		// Request CREATED
		if (push.Status == eFriendlyGameRequestStatus.Created)
		{
			mFriendlyGames.Add(push.FriendlyGame);

			FTangoSession session = FApp.MetaManager.GetSession();
			if ((session != null) && (push.FriendlyGame.HostSUID == session.AccountId))
			{
				mMyHostFGR = push.FriendlyGame.DocID;
				mMyHostDeckName = push.FriendlyGame.HostDeckName;
				FApp.ServerGameManager.SetHostingFriendlyGame(push.FriendlyGame.HostDeckName);
				// This is where a successful host request ends its pending state, because the
				// success reply leaves the flag set.
				if (mCurrrentRequestType == eFriendlyGameRequestType.RequestingToHost)
				{
					mCurrrentRequestType = eFriendlyGameRequestType.None; 
				}

				FApp.HUD.PageSocial.ShowFriendlyHostStuff();
			}

			if (OnFriendlyGamesUpdated != null)
			{
				OnFriendlyGamesUpdated ();
			}
		}
		// Request CANCELLED
		else if (push.Status == eFriendlyGameRequestStatus.Cancelled)
		{
			// Removes every entry with this document id, not just the first.
			mFriendlyGames.RemoveAll(_fg=> {return (_fg.DocID == push.FriendlyGame.DocID);} );
			
			// The Guid.Empty test keeps a player with no hosted game from matching a push whose
			// DocID is also Guid.Empty.
			if (mMyHostFGR != Guid.Empty && mMyHostFGR == push.FriendlyGame.DocID)
			{
				mMyHostFGR = Guid.Empty;
				mMyHostDeckName = string.Empty;
				FApp.ServerGameManager.ClearHostingFriendlyGame();
			}
			if (mMyGuestFGR != Guid.Empty && mMyGuestFGR == push.FriendlyGame.DocID)
			{
				mMyGuestFGR = Guid.Empty;
			}

			FTangoSession session = FApp.MetaManager.GetSession();
			if (session != null)
			{
				// At most one branch can apply, because the flag holds one value. Each branch also
				// needs the player's account in the matching role on this game, so a push about
				// someone else's game leaves the player's pending request alone.
				if ((push.FriendlyGame.HostSUID == session.AccountId) && (mCurrrentRequestType == eFriendlyGameRequestType.RequestingToHost))
				{
					mCurrrentRequestType = eFriendlyGameRequestType.None; 
				}
				else
				if ((push.FriendlyGame.GuestSUID == session.AccountId) && (mCurrrentRequestType == eFriendlyGameRequestType.RequestingToAccept))
				{
					mCurrrentRequestType = eFriendlyGameRequestType.None; 
				}
				else
				if ((push.FriendlyGame.HostSUID == session.AccountId) && (mCurrrentRequestType == eFriendlyGameRequestType.RequestingToCancel))
				{
					mCurrrentRequestType = eFriendlyGameRequestType.None; 
				}

				if (push.FriendlyGame.HostSUID == session.AccountId)
				{
					FApp.HUD.PageSocial.HideFriendlyHostStuff();
				}
			}
			
			if (OnFriendlyGamesUpdated != null)
			{
				OnFriendlyGamesUpdated ();
			}
		}
		// Request ACCEPTED
		else if (push.Status == eFriendlyGameRequestStatus.Accepted)
		{
			// Same removal and id clearing as the Cancelled branch, done before the game starts so
			// the player is no longer counted as hosting or guesting.
			mFriendlyGames.RemoveAll(_fg=> {return (_fg.DocID == push.FriendlyGame.DocID);} );
			
			if (mMyHostFGR != Guid.Empty && mMyHostFGR == push.FriendlyGame.DocID)
			{
				mMyHostFGR = Guid.Empty;
				mMyHostDeckName = string.Empty;
				FApp.ServerGameManager.ClearHostingFriendlyGame();
			}
			if (mMyGuestFGR != Guid.Empty && mMyGuestFGR == push.FriendlyGame.DocID)
			{
				mMyGuestFGR = Guid.Empty;
			}

			FTangoSession session = FApp.MetaManager.GetSession();
			if (session != null)
			{
				if ((push.FriendlyGame.HostSUID == session.AccountId) && (mCurrrentRequestType == eFriendlyGameRequestType.RequestingToHost))
				{
					mCurrrentRequestType = eFriendlyGameRequestType.None; 
				}
				else
				if ((push.FriendlyGame.GuestSUID == session.AccountId) && (mCurrrentRequestType == eFriendlyGameRequestType.RequestingToAccept))
				{
					mCurrrentRequestType = eFriendlyGameRequestType.None; 
				}
				else
				if ((push.FriendlyGame.HostSUID == session.AccountId) && (mCurrrentRequestType == eFriendlyGameRequestType.RequestingToCancel))
				{
					mCurrrentRequestType = eFriendlyGameRequestType.None; 
				}

				if (push.FriendlyGame.HostSUID == session.AccountId)
				{
					FApp.HUD.PageSocial.HideFriendlyHostStuff();
				}

				// The host and the guest each ask the game server for the game named by the friendly game's id, which seats them together.
				if (push.FriendlyGame.HostSUID == session.AccountId || push.FriendlyGame.GuestSUID == session.AccountId)
				{
					// The host plays the deck name recorded in the game; the guest plays their
					// current deck.
					FApp.ServerGameManager.StartServerGame(push.FriendlyGame.HostSUID == session.AccountId ? push.FriendlyGame.HostDeckName : FApp.PlayerMeta.GetCurrentSimDeck().Name, null, true, false, push.FriendlyGame.DocID);
				}
			}
			
			if (OnFriendlyGamesUpdated != null)
			{
				OnFriendlyGamesUpdated ();
			}
		}

		return;
	}
	#endregion
	
	#endregion
	
	#region OnBotNetMessage
	/// <summary>
	/// Returns false for an unregistered message type so the caller can pass the message to another
	/// handler. It returns true after the handler has run; exceptions thrown by the handler
	/// propagate to the caller.
	/// </summary>
	public bool OnBotNetMessage(BotNetMessage message)
	{

		Type typeMessage = message.GetType();
		
		if (!mMessageHandlers.ContainsKey(typeMessage))
		{
			return false;
		}
		
		mMessageHandlers[typeMessage](message);
		return true;
	}
	
	#endregion
	
	#endregion
}
