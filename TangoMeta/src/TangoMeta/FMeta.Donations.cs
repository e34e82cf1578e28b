using System;
using TangoSim;

namespace TangoMeta
{
	/// <summary>
	/// The rules of guild shard donations.
	/// </summary>
	public static partial class FMeta
	{
		/// <summary>
		/// How many shards a request for the card can collect: its rarity's cap (0 for an unknown card).
		/// </summary>
		public static int GetMaxDonationAmount(int cardDBID)
		{
			FSimProtoCard card = FSimProtoCardManager.GetProtoCardByDBID(cardDBID);
			FSimProtoCardRarity rarity = card == null ? null : FSimProtoCardManager.GetCardRarity(card.Rarity);
			return rarity == null ? 0 : rarity.DonationsEarnedCap;
		}

		/// <summary>
		/// How far back a player's donations count toward the rolling cap.
		/// </summary>
		public static TimeSpan GetPlayerRollingDonationTimeout()
		{
			return TimeSpan.FromHours(GameVariables.PlayerRollingDonationHours);
		}

		/// <summary>
		/// How many shards a player may give within the rolling window.
		/// </summary>
		public static int GetPlayerRollingDonationCap()
		{
			return GameVariables.PlayerRollingDonationCap;
		}

		/// <summary>
		/// Shards of one card may go to a request for another card of the same rarity.
		/// </summary>
		public static bool CanDonateShardTypes(FSimProtoCard shardCard, FSimProtoCard requestedCard)
		{
			return shardCard.Rarity == requestedCard.Rarity;
		}
	}
}
