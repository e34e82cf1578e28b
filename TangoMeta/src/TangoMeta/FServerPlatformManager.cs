using System;
using System.Collections.Generic;
using System.Linq;

namespace TangoMeta
{
	/// <summary>The code redemption answers of the platform.</summary>
	public enum eGameCodeRedemptionStatus { Success, InvalidCode, UserAlreadyRedeemed, CampaignOver, CampaignNotStarted, ExceededMaxRedemptions }

	/// <summary>A web-shop purchase record: made before the checkout token is asked for, then given the token or marked failed.</summary>
	public class XsollaPurchaseDocument
	{
		public ulong ID { get; set; }
		public ulong AccountID { get; set; }
		public uint PackDBID { get; set; }
		public bool IsSandbox { get; set; }
		public string Token { get; set; }
		public bool Failed { get; set; }
	}

	/// <summary>
	/// The platform back end the server-side commands use, kept in memory: game-code campaigns and their
	/// redemptions, web-shop purchase documents and prices, and the payment service's settings
	/// (TANGO_PAYMENT_URL, TANGO_PAYMENT_PROJECT_ID, TANGO_PAYMENT_MERCHANT_ID, TANGO_PAYMENT_KEY).
	/// </summary>
	public class FServerPlatformManager
	{
		/// <summary>The checkout-token address when TANGO_PAYMENT_URL is unset; {0} is the merchant ID.</summary>
		public const string cDefaultPaymentUrl = "http://127.0.0.1:8931/merchant/merchants/{0}/token";

		class GameCode
		{
			public ulong CodeID;
			public ulong BatchID;
			public GameCodeCampaign Campaign;
			public DateTime StartsOn;
			public DateTime EndsOn;
			public int MaxRedemptions;
			public readonly HashSet<ulong> RedeemedBy = new HashSet<ulong>();
		}

		readonly Dictionary<string, GameCode> mGameCodes = new Dictionary<string, GameCode>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<ulong, XsollaPurchaseDocument> mPurchaseDocuments = new Dictionary<ulong, XsollaPurchaseDocument>();

		/// <summary>Adds a code of the campaign, valid from startsOn until endsOn for up to maxRedemptions accounts (0: no limit).</summary>
		public ulong AddGameCode(string code, GameCodeCampaign campaign, DateTime startsOn, DateTime endsOn, int maxRedemptions)
		{
			GameCode gameCode = new GameCode { CodeID = (ulong)mGameCodes.Count + 1, BatchID = 1, Campaign = campaign, StartsOn = startsOn, EndsOn = endsOn, MaxRedemptions = maxRedemptions };
			mGameCodes[code] = gameCode;
			return gameCode.CodeID;
		}

		public GameCodeRedemption ValidateCodeRedemption(ulong accountID, string code)
		{
			GameCode gameCode;
			if (!mGameCodes.TryGetValue(code, out gameCode))
				return new GameCodeRedemption(eGameCodeRedemptionStatus.InvalidCode);
			DateTime now = DateTime.UtcNow;
			if (gameCode.RedeemedBy.Contains(accountID))
				return new GameCodeRedemption(eGameCodeRedemptionStatus.UserAlreadyRedeemed);
			if (now < gameCode.StartsOn)
				return new GameCodeRedemption(eGameCodeRedemptionStatus.CampaignNotStarted);
			if (now >= gameCode.EndsOn)
				return new GameCodeRedemption(eGameCodeRedemptionStatus.CampaignOver);
			if (gameCode.MaxRedemptions > 0 && gameCode.RedeemedBy.Count >= gameCode.MaxRedemptions)
				return new GameCodeRedemption(eGameCodeRedemptionStatus.ExceededMaxRedemptions);
			return new GameCodeRedemption(eGameCodeRedemptionStatus.Success) { CampaignID = gameCode.Campaign.CampaignID, BatchID = gameCode.BatchID, CodeID = gameCode.CodeID };
		}

		public GameCodeCampaign GetGameCodeCampaign(ulong campaignID)
		{
			return mGameCodes.Values.Select(c => c.Campaign).FirstOrDefault(c => c.CampaignID == campaignID);
		}

		/// <summary>Records the account's redemption of the code; false for an unknown code.</summary>
		public bool RedeemGameCode(ulong accountID, ulong codeID)
		{
			GameCode gameCode = mGameCodes.Values.FirstOrDefault(c => c.CodeID == codeID);
			return gameCode != null && gameCode.RedeemedBy.Add(accountID);
		}

		/// <summary>The web-shop price of each in-app pack, in US dollars from its USDCost in cents.</summary>
		public Dictionary<string, XsollaLocalPrice> GetXsollaItemPrices(FTangoSession session)
		{
			return FMetaProtoPackManager.Packs.Where(p => p.IsIAP && FCoreUtil.Valid(p.StoreID))
				.ToDictionary(p => p.StoreID, p => new XsollaLocalPrice { Country = "US", ISOCurrency = "USD", Price = p.USDCost / 100m });
		}

		/// <summary>Records a pending purchase and returns its ID (never 0).</summary>
		public ulong InsertXsollaPurchaseDocument(ulong accountID, uint packDBID, bool isSandbox)
		{
			ulong id = (ulong)mPurchaseDocuments.Count + 1;
			mPurchaseDocuments[id] = new XsollaPurchaseDocument { ID = id, AccountID = accountID, PackDBID = packDBID, IsSandbox = isSandbox };
			return id;
		}

		public XsollaPurchaseDocument GetXsollaPurchaseDocument(ulong id)
		{
			XsollaPurchaseDocument document;
			mPurchaseDocuments.TryGetValue(id, out document);
			return document;
		}

		public bool AddXsollaGeneratedToken(ulong accountID, ulong purchaseID, string token)
		{
			XsollaPurchaseDocument document = GetXsollaPurchaseDocument(purchaseID);
			if (document == null || document.AccountID != accountID || document.Failed)
				return false;
			document.Token = token;
			return true;
		}

		public void SetXsollaPurchaseFailed(ulong accountID, ulong purchaseID)
		{
			XsollaPurchaseDocument document = GetXsollaPurchaseDocument(purchaseID);
			if (document != null && document.AccountID == accountID)
				document.Failed = true;
		}

		public string GetXsollaTokenUrl() { return Setting("TANGO_PAYMENT_URL", cDefaultPaymentUrl); }

		public int GetXsollaProjectID() { return int.Parse(Setting("TANGO_PAYMENT_PROJECT_ID", "0")); }

		public int GetXsollaMerchantID() { return int.Parse(Setting("TANGO_PAYMENT_MERCHANT_ID", "0")); }

		public string GetXsollaBasicAuthPassword() { return Setting("TANGO_PAYMENT_KEY", ""); }

		static string Setting(string name, string defaultValue)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? defaultValue : value;
		}

		/// <summary>The player's language; the platform keeps none per player here, so the default.</summary>
		public string GetPlayerLanguage(FTangoSession session) { return "en"; }

		/// <summary>No e-mail addresses are kept here, so the checkout leaves the address out.</summary>
		public string GetPlayerEmailAddress(ulong accountID) { return null; }

		/// <summary>Hands the rare-card push to the notification service; here it is logged.</summary>
		public void SendRequestPushRareCardNotification(ulong accountID, List<int> cardDBIDs)
		{
			FCoreUtil.Log("Push notification for account {0}: cards {1}", accountID, string.Join(",", cardDBIDs));
		}
	}
}
