/*
 * Runs on the master to ask Xsolla for a checkout token for one store product, then returns the
 * token to the client. ExecuteInternal checks the product, session, pricing and sale availability,
 * then records a purchase document. It builds the request body with the nested JSON node classes,
 * POSTs it with HTTP Basic authentication and stores the returned token against that purchase.
 * Once the purchase document exists, every path that does not return success marks it failed. Log
 * writes only on the server and only while DEBUG_IAP is defined, as it is at the top of this file.
 */
#define DEBUG_IAP

using System;
using System.Net;
using System.Collections.Generic;
using System.IO;    
using System.Diagnostics;
using System.Text;
using System.Globalization;

using TangoMeta;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class FMetaCommandGenerateXsollaToken : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    public string ProductID { get; set; }
    public string ProductLocalizedName { get; set; }

    /// <summary>
    /// Because of the Conditional attribute, calls to Log, including the evaluation of their
    /// arguments, are removed wherever DEBUG_IAP is not defined.
    /// </summary>
    [Conditional("DEBUG_IAP")]
    public void Log(string str)
    {
        // This stays 0 in the log line when there is no session.
        ulong accountSUID = 0;

        var mm = GetMetaManager();
        if (mm == null)
        {
            return;
        }

        if (!mm.IsServer)// this is only used for debugging IAP on the server, so no reason to log on client
        {
            return;
        }
        
        
        var session = mm.GetSession();

        if (session != null)
        {
            accountSUID = session.AccountId;
        }

        var productID = "";
        if (!string.IsNullOrEmpty(ProductID))
        {
            productID = ProductID;
        }

        var productLocalized = "";
        if (!string.IsNullOrEmpty(ProductLocalizedName))
        {
            productLocalized = ProductLocalizedName;
        }

        var store = "Xsolla";

        FCoreUtil.Log(string.Format("DEBUG_IAP: AccountSUID={0}, ProductID={1}, ProductLocalizedName={2}, Store={3}, Message={4}",
                                        accountSUID, productID, productLocalized, store, str));
    }

    // PARENT CLASS FOR SERIALIZATION API:
    public abstract class XsollaJsonGeneratorNode
    {
        /// <summary>
        /// The constructor is protected, so nodes are only created through the concrete node
        /// classes below.
        /// </summary>
        protected XsollaJsonGeneratorNode()
        {
        }
    }

    /// <summary>
    /// ToString writes each entry as a quoted key, a colon and the value's own ToString, with a
    /// comma before every entry except the first. For example, AddBool("hidden", true) followed by
    /// AddInt("n", 3) gives {"hidden":true,"n":3} when the entries enumerate in that order. An
    /// empty node prints {}.
    /// </summary>
    public class XsollaJsonGeneratorObjectNode : XsollaJsonGeneratorNode
    {
        /// <summary>
        /// Keys go through Dictionary.Add, so adding the same name twice to one node throws
        /// ArgumentException.
        /// </summary>
        public Dictionary<string, object> Obj = new Dictionary<string, object>();

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            var count = 0;
            foreach (var kvp in Obj)
            {
                if (count > 0)
                {
                    sb.Append(",");
                }
                sb.Append("\"" + kvp.Key + "\":");
                sb.Append(kvp.Value.ToString());
                count++;
            }
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// This returns the new child rather than this, so callers fill the nested object through
        /// the returned node.
        /// </summary>
        public XsollaJsonGeneratorObjectNode AddObj(string name)
        {
            var newNode = new XsollaJsonGeneratorObjectNode();
            Obj.Add(name, newNode);
            return newNode;
        }

        /// <summary>
        /// The scalar adders return this, so several fields can be chained onto the same object.
        /// </summary>
        public XsollaJsonGeneratorObjectNode AddBool(string name, bool val)
        {
            var newNode = new XsollaJsonGeneratorBoolNode(val);
            Obj.Add(name, newNode);
            return this;
        }

        public XsollaJsonGeneratorObjectNode AddInt(string name, int val)
        {
            var newNode = new XsollaJsonGeneratorIntNode(val);
            Obj.Add(name, newNode);
            return this;
        }

        public XsollaJsonGeneratorObjectNode AddFloat(string name, float val)
        {
            var newNode = new XsollaJsonGeneratorFloatNode(val);
            Obj.Add(name, newNode);
            return this;
        }

        public XsollaJsonGeneratorObjectNode AddString(string name, string val)
        {
            // A null value is stored as an empty string, so the field prints as "" instead of
            // being left out.
            if (val == null)
            {
                val = "";
            }
            var newNode = new XsollaJsonGeneratorStringNode(val);
            Obj.Add(name, newNode);
            return this;
        }
    }

    public class XsollaJsonGeneratorBoolNode : XsollaJsonGeneratorNode
    {
        public bool Val;

        public XsollaJsonGeneratorBoolNode(bool v)
        {
            Val = v;
        }

        /// <summary>
        /// Writes lowercase true or false as JSON requires; bool.ToString would give True or False
        /// instead.
        /// </summary>
        public override string ToString()
        {
            if (Val == true)
            {
                return "true";
            }
            return "false";
        }
    }

    public class XsollaJsonGeneratorIntNode : XsollaJsonGeneratorNode
    {
        public int Val;

        public XsollaJsonGeneratorIntNode(int v)
        {
            Val = v;
        }

        public override string ToString()
        {
            return Val.ToString();
        }
    }

    public class XsollaJsonGeneratorFloatNode : XsollaJsonGeneratorNode
    {
        public float Val;

        public XsollaJsonGeneratorFloatNode(float v)
        {
            Val = v;
        }

        public override string ToString()
        {
            // The invariant culture keeps a dot as the decimal separator, for example 4.99 rather
            // than 4,99 under a comma-decimal locale, so the output stays valid JSON.
            return Val.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class XsollaJsonGeneratorStringNode : XsollaJsonGeneratorNode
    {
        public string Val;

        public XsollaJsonGeneratorStringNode(string v)
        {
            Val = v;
        }

        public override string ToString()
        {
            // JsonConvert.ToString wraps the text in double quotes and escapes characters such as
            // quotes and backslashes.
            return JsonConvert.ToString(Val);
        }
    }


    public FMetaCommandGenerateXsollaToken()
        : base()
    {
    }

    /// <summary>
    /// A call with no arguments binds to the parameterless constructor above, which leaves both
    /// product fields null and logs nothing.
    /// </summary>
    public FMetaCommandGenerateXsollaToken(string _productID="", string _productLocalizedName="")
        : base()
    {
        ProductID = _productID;
        ProductLocalizedName = _productLocalizedName;
        Log("FMetaCommandGenerateXsollaToken - CONSTRUCTOR");
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.MasterOnly;
    }

    public override bool RequireAckedResponse()
    {
        return false;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        Log("FMetaCommandGenerateXsollaToken - BEGIN");

        // Each check from here up to the purchase insert returns before any purchase document
        // exists, so none of these paths needs to mark a purchase failed.
        if (string.IsNullOrEmpty(ProductID))
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - Invalid ProductID");
            return Result(FMetaCommandValidity.MissingParameters, "FAILURE - Invalid ProductID");
        }

        // The pack is looked up by its store ID, and its DBID is what goes into the purchase
        // document later.
        var pack = FMetaProtoPackManager.GetProtoPackByStoreID(ProductID);
        if (pack == null)
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - Invalid ProductID");
            return Result(FMetaCommandValidity.MissingParameters, "Invalid ProductID");
        }

        var metaManager = GetMetaManager();
        if (metaManager == null)
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - metaManager is null.");
            return Result(FMetaCommandValidity.InternalError, "metaManager is null.");
        }

        var session = metaManager.GetSession();
        if (session == null)
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - session is null.");
            return Result(FMetaCommandValidity.InternalError, "session is null.");
        }
        
        var accountID = session.AccountId;
        if (accountID == 0)
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - AccountID == 0");
            return Result(FMetaCommandValidity.InternalError, "AccountID == 0");
        }

        var serverPlatformManager = metaManager.GetServerPlatformManager();
        if (serverPlatformManager == null)
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - serverPlatformManager is null.");
            return Result(FMetaCommandValidity.InternalError, "serverPlatformManager is null.");
        }

        // get the prices:
        var storePrices = serverPlatformManager.GetXsollaItemPrices(session);
        if (storePrices == null)
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - no storePrices returned.");
            return Result(FMetaCommandValidity.InternalError, "no storePrices returned.");
        }

        // Prices are keyed by ProductID, the same store ID used for the pack lookup.
        XsollaLocalPrice localizedPricingData;
        if (!storePrices.TryGetValue(ProductID, out localizedPricingData))
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - No pricing specified.");
            return Result(FMetaCommandValidity.InternalError, "No pricing specified.");
        }

        // Rejects a missing entry, a missing currency code, or a price of 0.1 or less in that
        // currency: 0.10 fails and 0.11 passes.
        if (localizedPricingData == null || string.IsNullOrEmpty(localizedPricingData.ISOCurrency)
            || localizedPricingData.Price <= 0.1m) // make sure the price is greater than $.1
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - Bad pricing data.");
            return Result(FMetaCommandValidity.InternalError, "Bad pricing data.");
        }
        
        // The language is not null-checked; AddString later turns a null language into "".
        var playerLanguage = serverPlatformManager.GetPlayerLanguage(session);

        var playerMeta = metaManager.GetPlayerMeta();
        if (playerMeta == null)
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - playerMeta is null.");
            return Result(FMetaCommandValidity.InternalError, "playerMeta is null.");
        }
        
        var statsManager = metaManager.GetStatsManager();
        if (statsManager == null)
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - statsManager is null.");
            return Result(FMetaCommandValidity.InternalError, "statsManager is null.");
        }

        // make sure the pack is actually available for purchase
        bool isPackAvailableForPurchase = FMetaProtoPackManager.IsItemAvailableForSale(playerMeta, statsManager, pack);
        // Availability is judged from the player's meta and stats, which is why both are
        // null-checked just above.
        if (!isPackAvailableForPurchase)
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - Pack not currently available for sale.");
            return Result(FMetaCommandValidity.InternalError, "Pack not currently available for sale.");
        }

        // This flag drives three things: the purchase document, the "mode":"sandbox" setting and
        // IsSandbox on the result.
        var sandboxToken = playerMeta.AllowSandboxIAP;
        // A returned ID of 0 means the insert failed. Any other ID becomes the external_id sent to
        // Xsolla and the key used later to store the token or mark the purchase failed.
        var xsollaPurchaseID = serverPlatformManager.InsertXsollaPurchaseDocument(accountID, pack.DBID, sandboxToken);
        if (xsollaPurchaseID == 0)
        {
            Log("FMetaCommandGenerateXsollaToken - FAILURE - Unable to insert xsolla purchase document.");
            return Result(FMetaCommandValidity.InternalError, "Unable to insert xsolla purchase document.");
        }


        var xsollaProjectID = serverPlatformManager.GetXsollaProjectID();
        var xsollaMerchantID = serverPlatformManager.GetXsollaMerchantID();
        var xsollaAPIKey = serverPlatformManager.GetXsollaBasicAuthPassword();
        // This stays null unless the response contains a token.
        string xsollaToken = null;

        try
        {
            // The body has four parts: user (id, name, optional email, country), settings
            // (project, currency, language, external_id, optional mode, ui), purchase (checkout
            // amount and currency, description) and custom_parameters.
            var jsonGen = new XsollaJsonGeneratorObjectNode();
            
            // USER information
            var root_User = jsonGen.AddObj("user");

            var userID = root_User.AddObj("id");
            // The account ID is sent as a string and marked hidden.
            userID.AddString("value", accountID.ToString());
            userID.AddBool("hidden", true);

            var userName = root_User.AddObj("name");
            userName.AddString("value", playerMeta.UserFullName);

            var userEmail = serverPlatformManager.GetPlayerEmailAddress(accountID);
            // The email object is only added when an address exists, so the user object may lack
            // it.
            if (!string.IsNullOrEmpty(userEmail))
            {
                var user_Email = root_User.AddObj("email");
                user_Email.AddString("value", userEmail);
                user_Email.AddBool("hidden", false);
            }

            var userCountry = root_User.AddObj("country");
            userCountry.AddString("value", localizedPricingData.Country);
            // The country comes from the same price entry that supplies the currency and the
            // amount.
            userCountry.AddBool("allow_modify", false);


            // SETTINGS
            var root_Settings = jsonGen.AddObj("settings");
            root_Settings.AddInt("project_id", xsollaProjectID);

            root_Settings.AddString("currency", localizedPricingData.ISOCurrency);
            root_Settings.AddString("language", playerLanguage);
            // This ties the Xsolla transaction back to the purchase document inserted above.
            root_Settings.AddString("external_id", xsollaPurchaseID.ToString());

            // Without the sandbox flag, no mode key is sent at all.
            if (sandboxToken)
            {
                root_Settings.AddString("mode", "sandbox");
            }

            var settings_UI = root_Settings.AddObj("ui");
            settings_UI.AddString("size", "medium");
            settings_UI.AddString("theme", "default");


            // PURCHASE
            var root_Purchase = jsonGen.AddObj("purchase");

            var purchase_Checkout = root_Purchase.AddObj("checkout");
            // Price is a decimal; it is cast to float here, and the float node prints it with the
            // invariant culture.
            purchase_Checkout.AddFloat("amount", (float)localizedPricingData.Price);
            purchase_Checkout.AddString("currency", localizedPricingData.ISOCurrency);

            var purchase_Description = root_Purchase.AddObj("description");
            // ProductLocalizedName may be null, in which case AddString sends "".
            purchase_Description.AddString("value", ProductLocalizedName);

            // CUSTOM PARAMATERS
            var root_CustomParamaters = jsonGen.AddObj("custom_parameters");
            root_CustomParamaters.AddString("session_token", session.SessionToken.ToString());

            // Serialize:
            var dataS = jsonGen.ToString();
            // ContentLength below uses this byte count rather than dataS.Length, because non-ASCII
            // text such as a localized name takes several bytes per character.
            var request_data = Encoding.UTF8.GetBytes(dataS);
            // The configured token URL is a format string whose {0} receives the merchant ID.
            var url_string = String.Format(serverPlatformManager.GetXsollaTokenUrl(), xsollaMerchantID);

        
            // Builds HTTP Basic authentication: the merchant ID and API key are joined by a colon,
            // Base64-encoded and prefixed with "Basic ".
            string userPassCombo = xsollaMerchantID + ":" + xsollaAPIKey;
            string encodedAuthentication = Convert.ToBase64String(Encoding.ASCII.GetBytes(userPassCombo));
            string basicAuthHeader = "Basic " + encodedAuthentication;

            // The HttpWebRequest casts below need an http or https URL; any other request type
            // throws an InvalidCastException inside the try.
            var request = WebRequest.Create(url_string);
            ((HttpWebRequest)request).Method = "POST";
            ((HttpWebRequest)request).ContentType = "application/json";
            ((HttpWebRequest)request).ContentLength = request_data.Length;
            request.Headers["Authorization"] = basicAuthHeader;

            using (var stream = request.GetRequestStream())
            {
                stream.Write(request_data, 0, request_data.Length);
                stream.Flush();

                // GetResponse sends the request. An HTTP error status throws a WebException, which
                // the catch turns into a failed purchase.
                WebResponse response = request.GetResponse();
                using (var sr = new StreamReader(response.GetResponseStream()))
                {
                    string r = sr.ReadToEnd().Trim();

                    // A body that is not a JSON object makes Parse throw, which lands in the
                    // catch.
                    JObject json = JObject.Parse(r);
                    var dict = json.ToObject<Dictionary<string, object>>();

                    // A response without a token key leaves the using blocks and falls through to
                    // the catch-all failure after the try.
                    if (dict.ContainsKey("token"))
                    {
                        xsollaToken = dict["token"].ToString();
                        // Stores the token against the purchase document. If this returns false,
                        // the purchase is marked failed instead of the token being returned.
                        var storeTransactionID = serverPlatformManager.AddXsollaGeneratedToken(accountID, xsollaPurchaseID, xsollaToken);
                        
                        if (storeTransactionID)
                        {
                            var delta = new FMetaCommandDelta();
                            // The delta is empty, because generating a token does not yet change
                            // the player's state.
                            var result = FMetaCommandGenerateXsollaTokenResult.GetSuccessResult(xsollaToken, sandboxToken, delta);
                            Log("FMetaCommandGenerateXsollaToken - SUCCESS");
                            return result;
                        }

                        serverPlatformManager.SetXsollaPurchaseFailed(accountID, xsollaPurchaseID);
                        Log("FMetaCommandGenerateXsollaToken - FAILURE - CatchAll Failure Case");
                        return Result(FMetaCommandValidity.InternalError, "CatchAll Failure Case");
                    }
                }
            }
        }
        catch
        {
            // Any exception from building, sending or parsing the request marks the purchase
            // failed, including one thrown by AddXsollaGeneratedToken.
            serverPlatformManager.SetXsollaPurchaseFailed(accountID, xsollaPurchaseID);
            Log("FMetaCommandGenerateXsollaToken - FAILURE - Threw Exception Parsing Results Of Token Generation");
            return Result(FMetaCommandValidity.InternalError, "Threw Exception Parsing Results Of Token Generation");
        }

        // This is reached when the response had no token.
        serverPlatformManager.SetXsollaPurchaseFailed(accountID, xsollaPurchaseID);
        Log("FMetaCommandGenerateXsollaToken - FAILURE - CatchAll Failure Case");
        return Result(FMetaCommandValidity.InternalError, "CatchAll Failure Case");
    }

    /// <summary>
    /// Reads in the order ChildBinWrite writes: a uint version, then the two nullable strings. No
    /// base fields are read or written here.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        reader.ReadUInt();

        ProductID = reader.ReadNullableString();
        ProductLocalizedName = reader.ReadNullableString();

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        // The version is written as a uint, matching the ReadUInt in ChildBinRead.
        writer.Write(cCurrentBinaryVersion);

        writer.WriteNullableString(ProductID);
        writer.WriteNullableString(ProductLocalizedName);

    }
}
