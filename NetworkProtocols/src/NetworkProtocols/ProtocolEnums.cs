namespace NetworkProtocols
{
	// The codes the server and the client exchange; each is written as a 4-byte int (ArrayManager).
	// Members are named where the client reads or sets them.

	public enum eMatchmakingType
	{
	}

	public enum eMatchmakingEvent
	{
	}

	public enum eApproximateWaitTime
	{
	}

	public enum eApproximatePopulation
	{
	}

	public enum ePartyJoinResponses
	{
	}

	public enum ePartyOperationStatus
	{
	}

	public enum eCreateFriendRequestStatus
	{
		CreateFriendRequestStatus_Success,
		CreateFriendRequestStatus_PlayerNotFound,
		CreateFriendRequestStatus_CannotAddSelf,
		CreateFriendRequestStatus_AlreadyFriends,
		CreateFriendRequestStatus_AlreadyRequested
	}

	public enum eDeleteFriendStatus
	{
	}

	public enum eAcceptFriendRequestStatus
	{
		AcceptFriendRequestStatus_Success,
		AcceptFriendRequestStatus_Failure
	}

	public enum eDenyFriendRequestStatus
	{
		DenyFriendRequestStatus_Success,
		DenyFriendRequestStatus_Failure
	}

	public enum eGetFriendRequestsStatus
	{
	}

	public enum eGetFriendsStatus
	{
	}

	public enum eFacebookOperationStatus
	{
		Success,
		Success_FacebookAccountDisconnected,
		Failure_AccountAssociatedToDifferentFacebookID,
		Failure_FacebookIDAssociatedToDifferentAccount
	}

	public enum eInviteFriendToParty
	{
	}

	/// <summary>
	/// The kind of a social reward; the reward catalogue (SocialReward Type) gives each its loot.
	/// </summary>
	public enum eSocialRewardType
	{
		FriendInviteAccepted
	}

	public enum eSocialRewardOperationStatus
	{
		Success,
		Failure
	}

	public enum eToastType
	{
		PresenceChanged,
		RareCard
	}

	/// <summary>
	/// Ranks compare by value: Member &lt; Officer &lt; Leader.
	/// </summary>
	public enum eGuildMemberRank
	{
		Member,
		Officer,
		Leader
	}

	public enum eGuildEnrollmentType
	{
	}

	public enum eGuildApplicationEvent
	{
	}

	public enum eGuildApplicationApprovalEvent
	{
	}

	public enum eGuildOperationStatus
	{
		Success,
		Failed,
		UnknownGuild,
		NotInGuild,
		Donation_AlreadyDonated,
		Donation_AtRollingCap,
		Donation_BadAccount,
		Donation_BadGuild,
		Donation_BadItem,
		Donation_DonationFailed,
		Donation_IncongruentTypes,
		Donation_InvalidID,
		Donation_InvalidItem,
		Donation_NoItem,
		Donation_NoRequest,
		Donation_NotCopyable,
		Donation_NotGuildDonationCard,
		Donation_NotYourRequest,
		Donation_OnCooldown,
		Donation_RequestAlreadyFulfilled,
		Donation_RequestPending,
		Donation_ServerCooldown
	}

	public enum eGuildOpenStatus
	{
		Open,
		InvitiationOnly,
		AcceptingApplications,
		ClosedNoApplications
	}

	public enum ePlayerPresence
	{
		PlayerPresence_Offline,
		PlayerPresence_Online
	}

	public enum eChatRoomType
	{
		Global,
		Guild
	}

	public enum eChatEntryType
	{
		Text,
		DonationNotice,
		GuildOperation,
		SystemMessage,
		FriendlyGameNotice
	}

	public enum eChatSystemMessageType
	{
		GlobalChatMuted,
		GlobalChatShadowMuted
	}

	public enum eChatReportReason
	{
		Harassment,
		Spam,
		Cheating
	}

	public enum eChatReportStatus
	{
		Success,
		Failure
	}

	/// <summary>
	/// What a guild notice in chat tells; the client builds the text key from the name.
	/// </summary>
	public enum eGuildOperationType
	{
		Joined,
		Left,
		Kicked,
		Promoted,
		Demoted,
		LeaderAssigned,
		OpenStatusChanged
	}

	public enum eFriendlyGameRequestStatus
	{
		Created,
		Cancelled,
		Accepted
	}
}
