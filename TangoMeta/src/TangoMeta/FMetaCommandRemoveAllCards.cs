/*
 * Strips every owned card by applying one Remove change per card name into a delta, then saves the
 * profile and returns that delta; with no cards, an empty delta still succeeds.
 */
using System.Linq;

namespace TangoMeta.MetaCommands.Restricted
{
	/// <summary>Takes every card away.</summary>
	public class FMetaCommandRemoveAllCards : FMetaCommand, IMetaCommandRestricted
	{
		const uint cCurrentBinaryVersion = 0;

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FMetaCommandDelta delta = new FMetaCommandDelta();
			// The keys are copied to a list first because the applied changes may alter Cards, and
			// changing a dictionary while it is enumerated makes the enumeration throw.
			foreach (string cardName in playerMeta.Cards.Keys.ToList())
				playerMeta.ApplyChange(new FMetaChangeCard { Verb = MetaChangeVerb.Remove, CardName = cardName }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
		}
	}
}
