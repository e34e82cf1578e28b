using System;
using System.Collections.Generic;
using System.Linq;
using TangoMeta.Messages;

namespace TangoMeta
{
	/// <summary>A result that carries the whole profile, which replaces the client's copy.</summary>
	public interface IMetaCommandResultStateProvider
	{
		FPlayerMeta PlayerMeta { get; }
		IPlayerStats PlayerStats { get; }
		DateTime? UtcNow { get; }
	}

	/// <summary>The player's whole state, the server's time, whether the profile was just made, and the messages the server kept for the client.</summary>
	public class FMetaCommandInitResult : FMetaCommandResult, IMetaCommandResultStateProvider
	{
		const ushort cCurrentBinaryVersion = 0;

		public FPlayerMeta PlayerMeta { get; set; }
		public IPlayerStats PlayerStats { get; set; }
		public DateTime? UtcNow { get; set; }
		public bool IsNew { get; set; }
		/// <summary>Filled in by the server that sends the result.</summary>
		public List<BaseMessage> QueuedMessages { get; set; }

		public FMetaCommandInitResult()
		{
		}

		/// <summary>Holds copies, so the state sent is the state at this point of the batch.</summary>
		public FMetaCommandInitResult(FPlayerMeta playerMeta, FPlayerStats playerStats, bool isNew) : base(FMetaCommandValidity.Success, null)
		{
			PlayerMeta = FBinReader.Deserialize<FPlayerMeta>(FBinWriter.SerializeToBytes(playerMeta));
			PlayerStats = FBinReader.Deserialize<FPlayerStats>(FBinWriter.SerializeToBytes(playerStats));
			UtcNow = DateTime.UtcNow;
			IsNew = isNew;
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			base.ChildBinRead(reader);
			reader.ReadUshort();
			PlayerMeta = reader.ReadBinaryObject<FPlayerMeta>(true);
			PlayerStats = reader.ReadBinaryObject<FPlayerStats>(true);
			UtcNow = reader.ReadBool() ? reader.ReadDateTime() : (DateTime?)null;
			IsNew = reader.ReadBool();
			QueuedMessages = BaseMessage.ReadList(reader);
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			base.ChildBinWrite(writer);
			writer.Write(cCurrentBinaryVersion);
			writer.Write(PlayerMeta, true);
			writer.Write(PlayerStats as FPlayerStats, true);
			writer.Write(UtcNow.HasValue);
			if (UtcNow.HasValue)
				writer.Write(UtcNow.Value);
			writer.Write(IsNew);
			BaseMessage.WriteList(writer, QueuedMessages);
		}
	}

	/// <summary>
	/// Starts a session: the server answers with the player's whole state, making a new profile under the
	/// nickname (the first level of each campaign open to play) when the account has none yet, with the player features whose requirements it meets unlocked, and
	/// marking it registered once a session signs in with an e-mail address. Server only, and sent whatever the
	/// connection's state.
	/// </summary>
	public class FMetaCommandInit : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string Nickname { get; set; }

		public FMetaCommandInit()
		{
		}

		public FMetaCommandInit(string nickname) { Nickname = nickname; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		public override bool IgnoresConcernLevel() { return true; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FMetaManager metaManager = GetMetaManager();
			FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
			bool isNew = playerMeta == null;
			if (isNew)
			{
				playerMeta = new FPlayerMeta { UserName = Nickname };
				metaManager.SetPlayerMeta(playerMeta, true);
				// A new player may play the first level of each campaign.
				foreach (FMetaProtoLevelGroup campaign in FMeta.LevelDefManager.Campaigns.Where(c => c.LevelSets.Count > 0))
					playerMeta.UnlockCampaignLevel(campaign.Name, campaign.LevelSets[0].Name, 0);
			}
			FTangoSession session = metaManager.GetSession();
			if (session != null && (session.SessionAuthSystem & (AuthSystem.HackMeta | AuthSystem.Serenity)) != 0)
				playerMeta.IsRegistered = true;
			metaManager.SetPlayerStats(new FPlayerStats(), isNew);
			FMeta.CheckUnlocks(new FMetaRequirementData { PlayerMeta = playerMeta, PlayerStats = metaManager.GetStatsManager().PlayerStatsReadable });
			playerMeta.NumSessions++;
			// The client banks the last session's span, from its start to its last save (FStat.SessionStart).
			FMetaCommandInitResult result = new FMetaCommandInitResult(playerMeta, (FPlayerStats)metaManager.GetStatsManager().PlayerStatsReadable, isNew);
			playerMeta.SessionStartDateTime = DateTime.UtcNow;
			playerMeta.Save(overrideCommandProtection: true);
			return result;
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			Nickname = reader.ReadNullableString();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(Nickname);
		}
	}
}
