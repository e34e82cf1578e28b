using System.Linq;
using TangoSim;

namespace TangoMeta
{
	/// <summary>
	/// Sells one owned copy of a card for the Gold its rarity brings, unless every copy is in a deck; server only,
	/// as it grants currency. ItemID is carried as the caller gives it.
	/// </summary>
	public class FMetaCommandSellCard : FMetaCommand
	{
		const uint cCurrentBinaryVersion = 0;

		public string CardName { get; set; }
		public int ItemID { get; set; }

		public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

		protected override AwardProvider GetAwardProvider() { return AwardProvider.NoAwards; }

		protected override FMetaCommandResult ExecuteInternal()
		{
			FPlayerMeta playerMeta = GetMetaManager().GetPlayerMeta();
			FSimProtoCard card = FSimProtoCardManager.GetProtoCard(CardName);
			int price;
			if (card == null || !FMeta.GameVariables.CardSellGold.TryGetValue(card.Rarity, out price))
				return Result(FMetaCommandValidity.InvalidCard, "Card '{0}' cannot be sold", CardName);
			if (playerMeta.CardsOwned(CardName) <= playerMeta.SimDecks.Decks.Select(d => d.Cards.Count(c => c == CardName)).DefaultIfEmpty(0).Max())
				return Result(FMetaCommandValidity.InsufficientResources, "Player has no '{0}' to spare from the decks", CardName);
			return Success(playerMeta.CommitChanges(
				new FMetaChangeCard { Verb = MetaChangeVerb.Increment, CardName = card.Name, CardDBID = card.DBID, Quantity = -1 },
				new FMetaChangeResource { Verb = MetaChangeVerb.Decrement, ResourceName = "Gold", Quantity = price }));
		}

		protected override bool ChildBinRead(FBinReader reader)
		{
			reader.ReadUInt();
			CardName = reader.ReadNullableString();
			ItemID = reader.ReadInt();
			return true;
		}

		protected override void ChildBinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.WriteNullableString(CardName);
			writer.Write(ItemID);
		}
	}
}
