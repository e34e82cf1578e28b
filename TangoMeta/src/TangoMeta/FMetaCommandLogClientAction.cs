/*
 * Carries a named client action to the server log without changing the profile. FClientAction
 * serializes only its name. The command writes that object after the version number and, when
 * executed on the server, logs the account id and the action name.
 */
namespace TangoMeta
{
	/// <summary>Something the player did on the client that the server's log should show.</summary>
	public class FClientAction : IBinReadWrite
	{
		public string Name { get; set; }

		public bool BinRead(FBinReader reader)
		{
			Name = reader.ReadNullableString();
			return true;
		}

		public void BinWrite(FBinWriter writer) { writer.WriteNullableString(Name); }
	}

	/// <summary>Writes a client action to the server's log; the profile does not change.</summary>
	public class FMetaCommandLogClientAction : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public FClientAction ClientAction { get; set; }

		public FMetaCommandLogClientAction()
		{
		}

		public FMetaCommandLogClientAction(FClientAction clientAction) { ClientAction = clientAction; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FMetaManager metaManager = GetMetaManager();
			// A missing action fails with MissingParameters, and this check runs on client and
			// server alike.
			if (ClientAction == null)
				return Result(FMetaCommandValidity.MissingParameters, "No client action");
			if (metaManager.IsServer)
				FCoreUtil.Log("Client action of account {0}: {1}", metaManager.GetSession() == null ? 0 : metaManager.GetSession().AccountId, ClientAction.Name);
			// Returns success with no delta, since nothing in the profile changes.
			return Success(null);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			ClientAction = reader.ReadBinaryObject<FClientAction>(true);
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(ClientAction, true);
		}
	}
}
