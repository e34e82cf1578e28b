/*
 * Carries the social-reward and Facebook-link exchanges as BotNetMessage subclasses. Each has its
 * own packet type and a body written after WriteHeader and read back after ReadHeader in one fixed
 * field order. PlayerSocialReward is itself a message, and the push that announces rewards nests
 * whole reward messages in a list through WriteMessage and ReadMessage. The invite request and its
 * reply both carry AppRequestID in their leading position.
 */
using System;
using System.Collections.Generic;

// Social rewards and the Facebook account link.
namespace NetworkProtocols
{
	/// <summary>
	/// A reward the player earned through a friend (InvitedAccountSUID), claimed with its RewardID.
	/// </summary>
	public class PlayerSocialReward : BotNetMessage
	{
		/// <summary>
		/// Because this reward is a full BotNetMessage, it has a packet type of its own even when
		/// it only travels inside PushPlayerSocialRewardAvailable.
		/// </summary>
		public const uint cPacketType = 3391625160u;

		public PlayerSocialReward ()
		{
			PacketType = cPacketType;
		}

		public UInt64 RewardID { set; get; }

		public eSocialRewardType RewardType { set; get; }

		public UInt64 InvitedAccountSUID { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// The field order on the wire is RewardID, RewardType, InvitedAccountSUID, and
			// DeserializeMessage reads in exactly this order.
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, RewardID );
			ArrayManager.WriteeSocialRewardType ( ref _arr, ref _index, RewardType );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, InvitedAccountSUID );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			RewardID = ArrayManager.ReadUInt64 ( data, ref _index );
			RewardType = ArrayManager.ReadeSocialRewardType ( data, ref _index );
			InvitedAccountSUID = ArrayManager.ReadUInt64 ( data, ref _index );
		}
	}

	/// <summary>
	/// Server push: rewards the player can claim.
	/// </summary>
	public class PushPlayerSocialRewardAvailable : BotNetMessage
	{
		public const uint cPacketType = 499362598u;

		public PushPlayerSocialRewardAvailable ()
		{
			PacketType = cPacketType;
			// The list is empty by default, so a push built with no rewards still serializes.
			Rewards = new List<PlayerSocialReward> ();
		}

		public List<PlayerSocialReward> Rewards { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// Each reward goes through WriteMessage, so the element layout is whatever
			// PlayerSocialReward.SerializeMessage produces.
			ArrayManager.WriteList ( ref _arr, ref _index, Rewards, ArrayManager.WriteMessage );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			// The generic argument fixes the element type, so every entry is read back as a
			// PlayerSocialReward. The sender must put only those in this list.
			Rewards = ArrayManager.ReadList ( data, ref _index, ArrayManager.ReadMessage<PlayerSocialReward> );
		}
	}

	/// <summary>
	/// Asks the server to push the rewards the player can claim.
	/// </summary>
	public class RequestCheckForPlayerSocialRewards : BotNetMessage
	{
		public const uint cPacketType = 55577735u;

		public RequestCheckForPlayerSocialRewards ()
		{
			PacketType = cPacketType;
		}

		public UInt64 AccountSUID { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, AccountSUID );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			AccountSUID = ArrayManager.ReadUInt64 ( data, ref _index );
		}
	}

	/// <summary>
	/// Links the account to a Facebook ID (0 unlinks) and names the player's Facebook friends.
	/// </summary>
	public class RequestConnectFacebookAccount : BotNetMessage
	{
		public const uint cPacketType = 20999473u;

		public RequestConnectFacebookAccount ()
		{
			PacketType = cPacketType;
			FacebookIDs = new List<UInt64> ();
		}

		public UInt32 ErrorCount { set; get; }

		public UInt64 FacebookID { set; get; }

		public List<UInt64> FacebookIDs { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// The layout is the ErrorCount, then the account's own FacebookID, then the friends'
			// IDs as a list of UInt64.
			ArrayManager.WriteUInt32 ( ref _arr, ref _index, ErrorCount );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, FacebookID );
			ArrayManager.WriteList ( ref _arr, ref _index, FacebookIDs, ArrayManager.WriteUInt64 );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			ErrorCount = ArrayManager.ReadUInt32 ( data, ref _index );
			FacebookID = ArrayManager.ReadUInt64 ( data, ref _index );
			// These reads follow the serializer's order exactly. A UInt32 and a UInt64 lead the
			// body, so reading them in another order would misalign every later field.
			FacebookIDs = ArrayManager.ReadList ( data, ref _index, ArrayManager.ReadUInt64 );
		}
	}

	/// <summary>
	/// Reply to RequestConnectFacebookAccount: the linked ID and the Facebook friends who play.
	/// </summary>
	public class ResponseConnectFacebookAccount : BotNetMessage
	{
		public const uint cPacketType = 2701898242u;

		public ResponseConnectFacebookAccount ()
		{
			PacketType = cPacketType;
			FacebookFriends = new List<FriendItem> ();
		}

		/// <summary>
		/// Status has no explicit default, so a new instance carries the enum's default value.
		/// </summary>
		public eFacebookOperationStatus Status { set; get; }

		public UInt64 FacebookID { set; get; }

		public List<FriendItem> FacebookFriends { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteeFacebookOperationStatus ( ref _arr, ref _index, Status );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, FacebookID );
			ArrayManager.WriteList ( ref _arr, ref _index, FacebookFriends, ArrayManager.WriteMessage );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Status = ArrayManager.ReadeFacebookOperationStatus ( data, ref _index );
			FacebookID = ArrayManager.ReadUInt64 ( data, ref _index );
			FacebookFriends = ArrayManager.ReadList ( data, ref _index, ArrayManager.ReadMessage<FriendItem> );
		}
	}

	/// <summary>
	/// Reports that the player came through a Facebook invite.
	/// </summary>
	public class RequestAppInviteAccepted : BotNetMessage
	{
		public const uint cPacketType = 11191410u;

		public RequestAppInviteAccepted ()
		{
			PacketType = cPacketType;
			// Initialized to an empty string so a fresh instance never hands WriteString a null.
			AppRequestID = string.Empty;
		}

		public string AppRequestID { set; get; }

		public UInt64 InvitorFacebookID { set; get; }

		public UInt64 InvitedFacebookID { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// The string comes first, so the two IDs sit after a variable-length field and can
			// only be located by reading the string.
			ArrayManager.WriteString ( ref _arr, ref _index, AppRequestID );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, InvitorFacebookID );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, InvitedFacebookID );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			AppRequestID = ArrayManager.ReadString ( data, ref _index );
			InvitorFacebookID = ArrayManager.ReadUInt64 ( data, ref _index );
			InvitedFacebookID = ArrayManager.ReadUInt64 ( data, ref _index );
		}
	}

	/// <summary>
	/// Reply to RequestAppInviteAccepted.
	/// </summary>
	public class ResponseAppInviteAccepted : BotNetMessage
	{
		public const uint cPacketType = 194828215u;

		public ResponseAppInviteAccepted ()
		{
			PacketType = cPacketType;
			AppRequestID = string.Empty;
		}

		public string AppRequestID { set; get; }

		public eSocialRewardOperationStatus Status { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			// The reply places AppRequestID ahead of the status, in the same leading position it
			// has in the request.
			ArrayManager.WriteString ( ref _arr, ref _index, AppRequestID );
			ArrayManager.WriteeSocialRewardOperationStatus ( ref _arr, ref _index, Status );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			AppRequestID = ArrayManager.ReadString ( data, ref _index );
			Status = ArrayManager.ReadeSocialRewardOperationStatus ( data, ref _index );
		}
	}
}
