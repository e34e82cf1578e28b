/*
 * Turns surplus card copies into ink. For each card held above GameVariables.MaxCardCopies, the
 * surplus copies are removed and valued by the CardInk entry for the card's rarity. The total is
 * then granted in one resource change by the static Convert, which the seal conversion also uses.
 * The result type carries that ink change apart from the delta.
 */
using System.Collections.Generic;
using System.Linq;
using TangoSim;

namespace TangoMeta
{
	/// <summary>What a conversion gave: the ink change.</summary>
	public class FMetaCommandConvertExtraCardsResult : FMetaCommandResult
	{
		const ushort cCurrentBinaryVersion = 0;

		public List<FMetaChange> ConvertResults { get; set; }

		/// <summary>
		/// Base fields first, then this class's version word and the change list, in the order
		/// ChildBinWrite writes them.
		/// </summary>
		protected override bool ChildBinRead(FBinReader reader)
		{
			base.ChildBinRead(reader);
			reader.ReadUshort();
			ConvertResults = FMetaChange.ReadList(reader, true);
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			base.ChildBinWrite(writer);
			writer.Write(cCurrentBinaryVersion);
			FMetaChange.WriteList(writer, ConvertResults);
		}
	}

	/// <summary>Converts the copies of each card beyond the copies worth keeping into ink, by the card's rarity.</summary>
	public class FMetaCommandConvertExtraCards : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FMetaCommandDelta delta = new FMetaCommandDelta();
			int ink = 0;
			// Snapshot of the over-limit cards, since the card changes below may alter Cards
			// during the loop.
			foreach (KeyValuePair<string, int> card in playerMeta.Cards.Where(c => c.Value > FMeta.GameVariables.MaxCardCopies).ToList())
			{
				FSimProtoCard protoCard = FSimProtoCardManager.GetProtoCard(card.Key);
				int extra = card.Value - FMeta.GameVariables.MaxCardCopies, cardInk;
				// The key is the proto card's Rarity plus 1, or 0 for an unknown card, and a
				// missing key leaves cardInk at 0. Example: 5 copies, a limit of 3 and 10 ink per
				// copy give 2 extra copies and 20 ink.
				FMeta.GameVariables.CardInk.TryGetValue(protoCard == null ? 0 : protoCard.Rarity + 1, out cardInk);
				ink += extra * cardInk;
				// An Increment by the negative surplus brings the count down to the limit.
				playerMeta.ApplyChange(new FMetaChangeCard { Verb = MetaChangeVerb.Increment, CardName = card.Key, CardDBID = protoCard == null ? 0 : protoCard.DBID, Quantity = -extra }, delta);
			}
			return Convert(playerMeta, ink, delta);
		}

		/// <summary>Gives the ink, saves and answers it as the conversion's result.</summary>
		public static FMetaCommandResult Convert(FPlayerMeta playerMeta, int ink, FMetaCommandDelta delta)
		{
			// The change that ApplyChange returns is the one reported in ConvertResults.
			FMetaChange inkChange = playerMeta.ApplyChange(new FMetaChangeResource { Verb = MetaChangeVerb.Decrement, ResourceName = "Ink", Quantity = ink }, delta);
			playerMeta.Save(true);
			return new FMetaCommandConvertExtraCardsResult { Validity = FMetaCommandValidity.Success, PlayerDelta = delta, ConvertResults = new List<FMetaChange> { inkChange } };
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
