/*
 * Sets the gem pass's HasShownRepurchaseFlow flag to the value the command carries, through a Set
 * change applied to a delta. The profile is saved at once and the delta returned. The binary form
 * is the version number followed by the flag.
 */
namespace TangoMeta
{
	/// <summary>Records whether the offer to buy a new gem pass has been shown for the current one.</summary>
	public class FMetaCommandSetGemPassHasShownRepurchaseFlow : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public bool HasShownRepurchaseFlow { get; set; }

		public FMetaCommandSetGemPassHasShownRepurchaseFlow()
		{
		}

		/// <summary>
		/// Fills the flag directly; the parameterless constructor leaves it false until
		/// ChildBinRead or the setter fills it.
		/// </summary>
		public FMetaCommandSetGemPassHasShownRepurchaseFlow(bool hasShownRepurchaseFlow)
		{
			HasShownRepurchaseFlow = hasShownRepurchaseFlow;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FMetaCommandDelta delta = new FMetaCommandDelta();
			// DBID and PassID are copied from the current pass so the change addresses that pass;
			// only the flag comes from the command.
			playerMeta.ApplyChange(new FMetaChangeGemPass { Verb = MetaChangeVerb.Set, DBID = playerMeta.GemPass.DBID, PassID = playerMeta.GemPass.PassID, DayToClaim = -1, HasShownRepurchaseFlow = HasShownRepurchaseFlow }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			HasShownRepurchaseFlow = reader.ReadBool();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(HasShownRepurchaseFlow);
		}
	}
}
