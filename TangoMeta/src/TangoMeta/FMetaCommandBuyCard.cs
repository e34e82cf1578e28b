/*
 * Sells one card for Gold. The price comes from FMeta.GameVariables.CardBuyGold, keyed by the
 * card's rarity. A card that is unknown, barred from decks, or of an unpriced rarity is refused as
 * InvalidCard.
 */
using TangoSim;

namespace TangoMeta
{
	/// <summary>Buys one copy of a card for the Gold its rarity costs; server only, as it spends currency.</summary>
	public class FMetaCommandBuyCard : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string CardName { get; set; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.InGameStore; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FSimProtoCard card = FSimProtoCardManager.GetProtoCard(CardName);
			int price;
			if (card == null || !card.UseableInPlayerDecks || !FMeta.GameVariables.CardBuyGold.TryGetValue(card.Rarity, out price))
				return Result(FMetaCommandValidity.InvalidCard, "Card '{0}' is not for sale", CardName);
			// Exactly enough Gold is accepted: with 100 Gold and a price of 100, the purchase goes
			// ahead.
			if (playerMeta.Gold < price)
				return Result(FMetaCommandValidity.InsufficientResources, "Card '{0}' costs {1} Gold, but player has {2}", CardName, price, playerMeta.Gold);
			// The cost is recorded on the award context first. The Gold and card changes are then
			// committed together in one CommitChanges call.
			GetAwardContext().SetCost(AwardCurrencyType.Gold, price);
			return Success(playerMeta.CommitChanges(
				new FMetaChangeResource { Verb = MetaChangeVerb.Decrement, ResourceName = "Gold", Quantity = -price },
				new FMetaChangeCard { Verb = MetaChangeVerb.Increment, CardName = card.Name, CardDBID = card.DBID, Quantity = 1 }));
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			CardName = reader.ReadNullableString();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(CardName);
		}
	}
}
