/*
 * Grants Quantity more copies of one named card after checking that the card proto exists. The new
 * total is sent as an Ensure change and the profile is saved.
 */
using TangoSim;

namespace TangoMeta.MetaCommands.Restricted
{
	/// <summary>Gives copies of a card; the delta ensures the new count, so the predicting client finds it made.</summary>
	public class FMetaCommandGrantCard : FMetaCommand, IMetaCommandRestricted
	{
		const uint cCurrentBinaryVersion = 0;

		public string CardName { get; set; }
		public int Quantity { get; set; }

		public FMetaCommandGrantCard()
		{
		}

		public FMetaCommandGrantCard(string cardName, int quantity)
		{
			CardName = cardName;
			Quantity = quantity;
		}

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			// An unknown name returns InvalidCard before any delta is built, so nothing changes or
			// saves.
			if (FSimProtoCardManager.GetProtoCard(CardName) == null)
				return Result(FMetaCommandValidity.InvalidCard, "Card '{0}' does not exist", CardName);
			FMetaCommandDelta delta = new FMetaCommandDelta();
			// The target is CardsOwned plus Quantity. For example, 1 owned and Quantity 2 gives an
			// Ensure to 3.
			playerMeta.ApplyChange(new FMetaChangeCard { Verb = MetaChangeVerb.Ensure, CardName = CardName, Quantity = playerMeta.CardsOwned(CardName) + Quantity }, delta);
			playerMeta.Save(true);
			return Success(delta);
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			// The fields follow the version number in the order ChildBinWrite writes them: name,
			// then quantity.
			CardName = reader.ReadNullableString();
			Quantity = reader.ReadInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(CardName);
			writer.Write(Quantity);
		}
	}
}
