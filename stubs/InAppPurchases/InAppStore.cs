// Stand-in for the platform's in-app purchase service (the store where real-money packs are paid for). Not the
// service: no payment is ever taken. Products answer the price the game lists for them, in US dollars, and every
// purchase answers unpaid (declined). Only a test's own call to SetAnswerPaid may make purchases answer paid.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace InAppPurchases
{
	/// <summary>A product as the store prices it.</summary>
	public class StoreProduct
	{
		public string ProductID { get; set; }
		public decimal Price { get; set; }
		public string ISOCurrencyCode { get; set; }
		public string PriceString { get; set; }
	}

	public static class InAppStore
	{
		static bool sAnswerPaid;

		/// <summary>For tests only: from now on purchases answer paid (or unpaid again).</summary>
		public static void SetAnswerPaid(bool paid) { sAnswerPaid = paid; }

		/// <summary>The store's products for the game's product IDs and their listed US-dollar prices.</summary>
		public static List<StoreProduct> FetchProducts(IDictionary<string, decimal> listedPrices)
		{
			return listedPrices.Select(p => new StoreProduct { ProductID = p.Key, Price = p.Value, ISOCurrencyCode = "USD", PriceString = "$" + p.Value.ToString("F2", CultureInfo.InvariantCulture) }).ToList();
		}

		/// <summary>Asks the player to pay for the product; the answer (product, paid, failure reason) comes back at once.</summary>
		public static void Purchase(string productID, Action<string, bool, string> onResult)
		{
			onResult(productID, sAnswerPaid, sAnswerPaid ? null : "PaymentDeclined");
		}
	}
}
