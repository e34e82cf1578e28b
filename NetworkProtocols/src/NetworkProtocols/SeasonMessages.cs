using System;

namespace NetworkProtocols
{
	/// <summary>
	/// Server push: the ranked season ended. It carries the old season with the player's score and peak,
	/// the new season, and whether the peak earned season rewards.
	/// </summary>
	public class PushSeasonRollOver : BotNetMessage
	{
		public const uint cPacketType = 1283037105u;

		public PushSeasonRollOver ()
		{
			PacketType = cPacketType;
		}

		public UInt32 OldSeasonID { set; get; }

		public UInt32 OldScore { set; get; }

		public UInt32 PeakScore { set; get; }

		public UInt32 NewSeasonID { set; get; }

		public bool EligibleForRewards { set; get; }

		public override byte[] SerializeMessage ()
		{
			byte[] _arr = WriteHeader ( out int _index );
			ArrayManager.WriteUInt32 ( ref _arr, ref _index, OldSeasonID );
			ArrayManager.WriteUInt32 ( ref _arr, ref _index, OldScore );
			ArrayManager.WriteUInt32 ( ref _arr, ref _index, PeakScore );
			ArrayManager.WriteUInt32 ( ref _arr, ref _index, NewSeasonID );
			ArrayManager.WriteBool ( ref _arr, ref _index, EligibleForRewards );
			return TrimArray ( _arr, _index );
		}

		public override void DeserializeMessage ( byte[] data )
		{
			int _index = ReadHeader ( data );
			OldSeasonID = ArrayManager.ReadUInt32 ( data, ref _index );
			OldScore = ArrayManager.ReadUInt32 ( data, ref _index );
			PeakScore = ArrayManager.ReadUInt32 ( data, ref _index );
			NewSeasonID = ArrayManager.ReadUInt32 ( data, ref _index );
			EligibleForRewards = ArrayManager.ReadBool ( data, ref _index );
		}
	}
}
