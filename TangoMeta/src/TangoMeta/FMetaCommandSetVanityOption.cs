/*
 * Puts a vanity option on a card. The card DBID must be in the card catalogue and the option DBID
 * among those the player owns; a Set change pairing them is then committed and its delta returned.
 */
using TangoSim;

namespace TangoMeta
{
	/// <summary>Dresses a card in a vanity option the player owns.</summary>
	public class FMetaCommandSetVanityOption : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public int CardDBID { get; set; }
		public int OptionDBID { get; set; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			// Only the catalogue is consulted for the card, so a card the player holds no copy of
			// can still be given an option.
			if (FSimProtoCardManager.GetProtoCardByDBID(CardDBID) == null)
				return Result(FMetaCommandValidity.InvalidCard, "Card {0} does not exist", CardDBID);
			if (!playerMeta.OwnsVanityOption(OptionDBID))
				return Result(FMetaCommandValidity.GenericError, "Vanity option {0} is not owned", OptionDBID);
			return Success(playerMeta.CommitChanges(new FMetaChangeVanityOption { Verb = MetaChangeVerb.Set, CardDBID = CardDBID, OptionDBID = OptionDBID }));
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			CardDBID = reader.ReadInt();
			// The card DBID comes before the option DBID, matching ChildBinWrite.
			OptionDBID = reader.ReadInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(CardDBID);
			writer.Write(OptionDBID);
		}
	}
}
