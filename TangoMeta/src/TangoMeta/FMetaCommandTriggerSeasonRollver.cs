/*
 * Ends the ranked season early for one account by setting RankedSeasonEndOn to the current UTC
 * time and saving the profile. The command names the account and is refused unless the manager has
 * a session belonging to it.
 */
using System;

namespace TangoMeta
{
	/// <summary>Ends the account's ranked season now, so its rollover is due; only the account's own session may.</summary>
	public class FMetaCommandTriggerSeasonRollver : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public ulong AccountID { get; set; }

		public FMetaCommandTriggerSeasonRollver()
		{
		}

		public FMetaCommandTriggerSeasonRollver(ulong accountID)
		{
			AccountID = accountID;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FMetaManager metaManager = GetMetaManager();
			// The null test comes first and short-circuits, so no session means a refusal rather
			// than an exception on the second GetSession() call.
			if (metaManager.GetSession() == null || metaManager.GetSession().AccountId != AccountID)
				return Result(FMetaCommandValidity.GenericError, "Account {0} is not this session's", AccountID);

			FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
			playerMeta.RankedSeasonEndOn = DateTime.UtcNow;
			playerMeta.Save(true);
			// The end date is set directly rather than through a change, so the success result
			// carries no delta.
			return Success(null);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			AccountID = reader.ReadUlong();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(AccountID);
		}
	}
}
