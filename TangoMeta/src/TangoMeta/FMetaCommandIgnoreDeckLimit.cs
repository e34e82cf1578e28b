/*
 * Sets or clears the player's IgnoreDeckLimit flag according to the command's bool and returns the
 * committed delta.
 */
namespace TangoMeta.MetaCommands.Restricted
{
	/// <summary>Restricted: lifts (or restores) the limit on how many decks the player may hold.</summary>
	public class FMetaCommandIgnoreDeckLimit : FMetaCommand, IMetaCommandRestricted
	{
		const uint cCurrentBinaryVersion = 0;

		public bool IgnoreDeckLimit { get; set; }

		public FMetaCommandIgnoreDeckLimit()
		{
		}

		public FMetaCommandIgnoreDeckLimit(bool ignoreDeckLimit) { IgnoreDeckLimit = ignoreDeckLimit; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			// True maps to Set and false to Clear, so the same command both lifts and restores the
			// limit.
			MetaChangeVerb verb = IgnoreDeckLimit ? MetaChangeVerb.Set : MetaChangeVerb.Clear;
			// CommitChanges applies the flag change and returns its delta, which goes straight
			// into Success.
			return Success(GetMetaManager().GetPlayerMeta().CommitChanges(new FMetaChangeFlag { Verb = verb, Flag = PlayerFlags.IgnoreDeckLimit }));
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			IgnoreDeckLimit = reader.ReadBool();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(IgnoreDeckLimit);
		}
	}
}
