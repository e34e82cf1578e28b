/*
 * Carries guild shard donations. The player can ask for the donation lists, open a request for a
 * card, or give to another member's request, and each of these gets a matching reply whose Status
 * starts as Failed. The server also pushes changes to single requests. DonationRequest and
 * Donation are full messages in their own right, and they also travel nested: the reply writes
 * them into its lists with ArrayManager.WriteMessage and reads them back with ReadMessage<T> of
 * the same type. Every class writes its header, then its fields in a fixed order, and reads them
 * back in that order from the index ReadHeader returns.
 */
using System;
using System.Collections.Generic;

// Shard donations inside a guild: the records, requests, replies and the update push.
namespace NetworkProtocols
{
	/// <summary>
	/// One member's open request for shards of a card (ItemID); CurrentCount is what was given so far.
	/// </summary>
	public class DonationRequest : BotNetMessage
	{
		public const uint cPacketType = 1175145445u;

		/// <summary>
		/// Only PacketType is set here. The ids and counts start at 0 and both DateTime fields at
		/// DateTime.MinValue until they are assigned.
		/// </summary>
		public DonationRequest ()
		{
			PacketType = cPacketType;
		}

		public UInt64 DonationID { set; get; }

		public UInt64 PlayerID { set; get; }

		public Int32 ItemID { set; get; }

		public Int32 CurrentCount { set; get; }

		public DateTime CreatedOn { set; get; }

		public DateTime ExpiresOn { set; get; }

		/// <summary>
		/// The layout is two UInt64 ids, two Int32s, then CreatedOn and ExpiresOn. Each pair shares
		/// one type, so swapping either pair in only one of the two methods would exchange values
		/// without any read error.
		/// </summary>
		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, DonationID );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, PlayerID );
			ArrayManager.WriteInt32 ( ref _arr, ref _index, ItemID );
			ArrayManager.WriteInt32 ( ref _arr, ref _index, CurrentCount );
			ArrayManager.WriteDateTime ( ref _arr, ref _index, CreatedOn );
			ArrayManager.WriteDateTime ( ref _arr, ref _index, ExpiresOn );
			return TrimArray ( _arr, _index );
		}

		/// <summary>
		/// The reply's lists and the update push carry this same type, so a change to this layout
		/// reaches those messages as well.
		/// </summary>
		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			DonationID = ArrayManager.ReadUInt64 ( data, ref _index );
			PlayerID = ArrayManager.ReadUInt64 ( data, ref _index );
			ItemID = ArrayManager.ReadInt32 ( data, ref _index );
			CurrentCount = ArrayManager.ReadInt32 ( data, ref _index );
			CreatedOn = ArrayManager.ReadDateTime ( data, ref _index );
			ExpiresOn = ArrayManager.ReadDateTime ( data, ref _index );
		}
	}

	/// <summary>
	/// What the player gave to one donation request.
	/// </summary>
	public class Donation : BotNetMessage
	{
		public const uint cPacketType = 3365135350u;

		public Donation ()
		{
			PacketType = cPacketType;
		}

		public UInt64 DonationID { set; get; }

		public Int32 CurrentCount { set; get; }

		public DateTime CreatedOn { set; get; }

		/// <summary>
		/// This layout is shorter than DonationRequest's (id, count, date only), so the two types
		/// are not interchangeable in the reply's lists.
		/// </summary>
		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, DonationID );
			ArrayManager.WriteInt32 ( ref _arr, ref _index, CurrentCount );
			ArrayManager.WriteDateTime ( ref _arr, ref _index, CreatedOn );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			DonationID = ArrayManager.ReadUInt64 ( data, ref _index );
			CurrentCount = ArrayManager.ReadInt32 ( data, ref _index );
			CreatedOn = ArrayManager.ReadDateTime ( data, ref _index );
		}
	}

	/// <summary>
	/// Asks for the own guild's donation requests and the player's donations.
	/// </summary>
	public class RequestGetMyGuildDonations : HeaderOnlyMessage
	{
		public const uint cPacketType = 3098487694u;

		/// <summary>
		/// This class declares no fields and overrides neither serializer, so everything on the
		/// wire beyond PacketType comes from HeaderOnlyMessage.
		/// </summary>
		public RequestGetMyGuildDonations ()
		{
			PacketType = cPacketType;
		}
	}

	/// <summary>
	/// Reply to RequestGetMyGuildDonations: the guild's open requests, the player's own requests and the player's donations.
	/// </summary>
	public class ResponseGetMyGuildDonations : BotNetMessage
	{
		public const uint cPacketType = 2325496429u;

		/// <summary>
		/// Status starts as Failed, so a reply sent without setting it reports failure. The three
		/// lists start empty, so a bare reply serializes them as empty lists rather than passing
		/// null to WriteList.
		/// </summary>
		public ResponseGetMyGuildDonations ()
		{
			PacketType = cPacketType;
			Status = eGuildOperationStatus.Failed;
			Requests = new List<DonationRequest> ();
			MyRequests = new List<DonationRequest> ();
			MyDonations = new List<Donation> ();
		}

		public eGuildOperationStatus Status { set; get; }

		public List<DonationRequest> Requests { set; get; }

		public List<DonationRequest> MyRequests { set; get; }

		public List<Donation> MyDonations { set; get; }

		/// <summary>
		/// Status comes first, then Requests, MyRequests and MyDonations, each written element by
		/// element with WriteMessage. Requests and MyRequests share one element type, so swapping
		/// them in only one method would move the lists about without any read error.
		/// </summary>
		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteeGuildOperationStatus ( ref _arr, ref _index, Status );
			ArrayManager.WriteList ( ref _arr, ref _index, Requests, ArrayManager.WriteMessage );
			ArrayManager.WriteList ( ref _arr, ref _index, MyRequests, ArrayManager.WriteMessage );
			ArrayManager.WriteList ( ref _arr, ref _index, MyDonations, ArrayManager.WriteMessage );
			return TrimArray ( _arr, _index );
		}

		/// <summary>
		/// ReadList rebuilds each list with the reader for its element type. These assignments
		/// replace the lists the constructor built.
		/// </summary>
		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Status = ArrayManager.ReadeGuildOperationStatus ( data, ref _index );
			Requests = ArrayManager.ReadList ( data, ref _index, ArrayManager.ReadMessage<DonationRequest> );
			MyRequests = ArrayManager.ReadList ( data, ref _index, ArrayManager.ReadMessage<DonationRequest> );
			MyDonations = ArrayManager.ReadList ( data, ref _index, ArrayManager.ReadMessage<Donation> );
		}
	}

	/// <summary>
	/// Asks the guild for shards of a card.
	/// </summary>
	public class RequestCreateGuildDonation : BotNetMessage
	{
		public const uint cPacketType = 1732027157u;

		public RequestCreateGuildDonation ()
		{
			PacketType = cPacketType;
		}

		public Int32 ItemID { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteInt32 ( ref _arr, ref _index, ItemID );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			ItemID = ArrayManager.ReadInt32 ( data, ref _index );
		}
	}

	/// <summary>
	/// Reply to RequestCreateGuildDonation.
	/// </summary>
	public class ResponseCreateGuildDonation : BotNetMessage
	{
		public const uint cPacketType = 1427098358u;

		/// <summary>
		/// Status defaults to Failed, so the reply reports anything else only when it is set
		/// explicitly.
		/// </summary>
		public ResponseCreateGuildDonation ()
		{
			PacketType = cPacketType;
			Status = eGuildOperationStatus.Failed;
		}

		public eGuildOperationStatus Status { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteeGuildOperationStatus ( ref _arr, ref _index, Status );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Status = ArrayManager.ReadeGuildOperationStatus ( data, ref _index );
		}
	}

	/// <summary>
	/// Gives shards of the card ItemDonated to a member's request.
	/// </summary>
	public class RequestContributeToDonation : BotNetMessage
	{
		public const uint cPacketType = 354767222u;

		public RequestContributeToDonation ()
		{
			PacketType = cPacketType;
		}

		public UInt64 DonationID { set; get; }

		public Int32 ItemDonated { set; get; }

		/// <summary>
		/// UInt16, so one contribution carries at most 65535 shards and can never be negative on
		/// the wire.
		/// </summary>
		public UInt16 AmountDonated { set; get; }

		/// <summary>
		/// The order is DonationID, ItemDonated, AmountDonated. The widths differ (64, 32 and 16
		/// bits), so reordering them on one side misaligns every read after the change.
		/// </summary>
		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt64 ( ref _arr, ref _index, DonationID );
			ArrayManager.WriteInt32 ( ref _arr, ref _index, ItemDonated );
			ArrayManager.WriteUInt16 ( ref _arr, ref _index, AmountDonated );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			DonationID = ArrayManager.ReadUInt64 ( data, ref _index );
			ItemDonated = ArrayManager.ReadInt32 ( data, ref _index );
			AmountDonated = ArrayManager.ReadUInt16 ( data, ref _index );
		}
	}

	/// <summary>
	/// Reply to RequestContributeToDonation.
	/// </summary>
	public class ResponseContributeToDonation : BotNetMessage
	{
		public const uint cPacketType = 739561949u;

		public ResponseContributeToDonation ()
		{
			PacketType = cPacketType;
			Status = eGuildOperationStatus.Failed;
		}

		public eGuildOperationStatus Status { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteeGuildOperationStatus ( ref _arr, ref _index, Status );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			Status = ArrayManager.ReadeGuildOperationStatus ( data, ref _index );
		}
	}

	/// <summary>
	/// Server push: a donation request changed, or is gone when ShouldDelete is set. UpdatedDonation may be null.
	/// </summary>
	public class PushGuildDonationUpdate : BotNetMessage
	{
		public const uint cPacketType = 2343162324u;

		/// <summary>
		/// Neither property is set here: UpdatedDonation starts null and ShouldDelete starts false.
		/// </summary>
		public PushGuildDonationUpdate ()
		{
			PacketType = cPacketType;
		}

		public DonationRequest UpdatedDonation { set; get; }

		public bool ShouldDelete { set; get; }

		/// <summary>
		/// UpdatedDonation goes through WriteOptionalMessage rather than WriteMessage, and
		/// ReadOptional pairs with it on the reading side. ShouldDelete is written after it, so
		/// where the bool lands depends on what the optional writer emitted.
		/// </summary>
		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteOptionalMessage ( ref _arr, ref _index, UpdatedDonation );
			ArrayManager.WriteBool ( ref _arr, ref _index, ShouldDelete );
			return TrimArray ( _arr, _index );
		}

		/// <summary>
		/// ReadOptional wraps ReadMessage&lt;DonationRequest&gt;. The bool has to be read after it
		/// because its position follows the optional record's bytes.
		/// </summary>
		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			UpdatedDonation = ArrayManager.ReadOptional ( data, ref _index, ArrayManager.ReadMessage<DonationRequest> );
			ShouldDelete = ArrayManager.ReadBool ( data, ref _index );
		}
	}
}
