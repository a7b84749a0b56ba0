/*
 * Holds store receipts in a persistent queue until the server confirms them. Each constructor call
 * saves its receipt into a JSON object kept in DataStore under one key and indexed by purchase id.
 * Send posts the item id and whichever platform receipts are present. A successful response
 * reports the purchase to analytics, removes the entry and saves the queue again.
 * ProcessUnverifiedReceipts rebuilds and sends a request for each queued entry, so receipts left
 * from an earlier run get another attempt.
 */
using UnityEngine;
using UnityEngine.Cloud.Analytics;
using Soomla.Store;
using MiniJSON;
using System.Collections.Generic;
using GrabAnalytics;

// sends the purchase info to the server to do several things,
// validates the purchase
// awards the appropriate unloacked items
// tells the client about updated player data
public class TVerifyPurchaseReceipt : YahooRequest {
	private string m_itemId;

	private const string DS_RECEIPTS_TO_VERIFY_KEY = "receiptsToVerify";	// key to save objects to verify
	private string m_iosReceipt;
	private string m_androidReceipt;
	
	private string m_purchaseId;
	
	public TVerifyPurchaseReceipt(string itemId, string iosReceipt, string androidReceipt, string purchaseId)
	{
		Init(itemId, iosReceipt, androidReceipt, purchaseId);
	}
	
	private void Init( string itemId, string iosReceipt, string androidReceipt, string purchaseId )
	{
    	m_itemId = itemId;
    	m_iosReceipt = iosReceipt;
    	m_androidReceipt = androidReceipt;
        m_purchaseId = purchaseId;	// the key to save the purchase obj, since some come back nulled

		// store the receipt locally until it gets verified
		// when we get a response, try to validate all stored receipts
		Dictionary<string, object> unverifiedReceipts = GetUnverifiedReceipts();
		// A repeated purchase id replaces the earlier entry after the warning; this is the
		// expected path when ProcessUnverifiedReceipts re-creates a request for an entry that is
		// already queued.
		if(unverifiedReceipts.ContainsKey(m_purchaseId))
		{
	        Debug.LogWarning("Warning: already have receipt for itemId: " + m_purchaseId + ". Overwriting.");
		}
		
		Dictionary<string, object> dict = new Dictionary<string, object>();
		// The entry is placed in the map before it is filled; since it is the same dictionary
		// object, the fields added below still end up in the saved entry.
		unverifiedReceipts[m_purchaseId] = dict;
    	dict.Add("itemId", itemId);
    	if(m_iosReceipt != null)
    	{
    		dict.Add("iosReceipt", m_iosReceipt);
    	}
    	if(m_androidReceipt != null)
    	{
    		dict.Add("androidReceipt", m_androidReceipt);
    	}
    	// Written in the constructor, before Send runs, so the receipt stays on record even if no
    	// response ever arrives.
    	SaveUnverifiedReceipts(unverifiedReceipts);				
	}

    public override void Send() {
    	Dictionary<string, object> jsonDict = new Dictionary<string, object>();
    	jsonDict.Add("itemId", m_itemId);
    	if(m_iosReceipt != null)
    	{
    		jsonDict.Add("iosReceipt", m_iosReceipt);
    	}
    	if(m_androidReceipt != null)
    	{
    		jsonDict.Add("androidReceipt", m_androidReceipt);
    	}
    	string jsonString = Json.Serialize(jsonDict);
    	Debug.Log("TVerifyPurchaseReceipt: " + m_itemId);
    	
        GameMaster.Instance.NetworkManager.NetworkConnection.Send(
            Transactions.TVerifyPurchaseReceipt,
            new object[] {this.SequenceCode, jsonString}
        );
    }
    
    protected override void OnResponseSuccess(Dictionary<string, object> data) {
        base.OnResponseSuccess(data);

		// remove the receipt from the saved list
		Dictionary<string, object> unverifiedReceipts = GetUnverifiedReceipts();
		// Work happens only while the entry is still queued; a second success for the same
		// purchase id only logs a warning.
		if(unverifiedReceipts.ContainsKey(m_purchaseId))
		{
			MarketItem mi = DataLibrary.Instance.GetMarketItem(m_itemId);
        	// Prices are held in micros and divided by 1,000,000, e.g. 990000 becomes 0.99 in the
        	// item's currency.
        	Debug.Log("analytic receipt: " + mi.ProductId + ", " + (decimal)mi.MarketPriceMicros / 1000000.0M + ", " + mi.MarketCurrencyCode);

			string subscriptionReceipt = null;
			string subscriptionSignature = null;
			
		//	analytics!
			Dictionary<string, object> androidReceiptDict = Json.Deserialize(m_androidReceipt) as Dictionary<string, object>;
			// The Android receipt holds a nested originalJson string, which is parsed a second
			// time to reach purchase state, package, product, time and payload; missing values
			// fall back to empty strings or 0.
			string originalJsonString = JSONUtil.GetStringFromJSON(androidReceiptDict, "originalJson", string.Empty);
			Dictionary<string, object> originalJsonDict = Json.Deserialize(originalJsonString) as Dictionary<string, object>;

			JSONObject obj = new JSONObject();
			obj.AddField("orderId", JSONUtil.GetStringFromJSON(androidReceiptDict, "orderId", string.Empty) );
			obj.AddField("purchaseToken", JSONUtil.GetStringFromJSON(androidReceiptDict, "purchaseToken", string.Empty) );

			obj.AddField("purchaseState", JSONUtil.GetIntFromJSON(originalJsonDict, "purchaseState", 0) );
			obj.AddField("packageName", JSONUtil.GetStringFromJSON(originalJsonDict, "packageName", string.Empty) );
			obj.AddField("productId", JSONUtil.GetStringFromJSON(originalJsonDict, "productId", string.Empty) );
			// purchaseTime is read as a long and stored in the analytics object as a float.
			obj.AddField("purchaseTime", (float)JSONUtil.GetLongFromJSON(originalJsonDict, "purchaseTime", 0) );
			obj.AddField("developerPayload", JSONUtil.GetStringFromJSON(originalJsonDict, "developerPayload", string.Empty) );
			
			subscriptionReceipt = m_androidReceipt;
			subscriptionSignature = JSONUtil.GetStringFromJSON(androidReceiptDict, "signature", string.Empty);	
			// The same receipt and signature go to both GrabBridge and Unity Analytics, together
			// with the price converted to currency units.
			GrabBridge.VerifyPurchase(subscriptionSignature, obj, ((decimal)mi.MarketPriceMicros / 1000000.0M).ToString(), mi.MarketCurrencyCode);
			UnityAnalytics.Transaction(mi.ProductId, (decimal)mi.MarketPriceMicros / 1000000.0M, mi.MarketCurrencyCode, subscriptionReceipt, subscriptionSignature);
		

			Debug.Log("removing verified receipt: " + m_purchaseId);
			// The entry is removed and the queue saved only after both analytics calls return; if
			// either throws, the receipt stays queued.
			unverifiedReceipts.Remove(m_purchaseId);
			
			SaveUnverifiedReceipts(unverifiedReceipts);		
		}
		else
		{
			Debug.LogWarning("unabled to find unverified receipt: " + m_purchaseId);
		}
    }
    
    // validate all previously received receipts on startup
    public static void ProcessUnverifiedReceipts()
    {
    	// The queue is read once here; each request built in the loop reloads and re-saves the
    	// stored queue in its own constructor, so this dictionary is not changed while it is
    	// iterated.
    	Dictionary<string, object> unverifiedReceipts = GetUnverifiedReceipts();
    	Debug.Log("ProcessUnverifiedReceipts item count: " + unverifiedReceipts.Count);

		YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
		
    	foreach(KeyValuePair<string, object> kv in unverifiedReceipts)
    	{
    		Debug.Log("trying to verify receipt: " + kv.Key);
    		Dictionary<string, object> dict = kv.Value as Dictionary<string, object>;

			string iosReceipt = JSONUtil.GetStringFromJSON(dict, "iosReceipt", null);
			string androidReceipt = JSONUtil.GetStringFromJSON(dict, "androidReceipt", null);
			
    		// The stored itemId is used when present; otherwise the purchase id key stands in as
    		// the item id.
    		TVerifyPurchaseReceipt request = new TVerifyPurchaseReceipt(JSONUtil.GetStringFromJSON(dict, "itemId", kv.Key), iosReceipt, androidReceipt, kv.Key );
    		// One request is sent per queued entry; an empty queue sends nothing.
    		networkManager.SendRequest(request);
    	}
    }
    
    private static Dictionary<string, object> GetUnverifiedReceipts()
    {
    	// get the string data
  		string dataString = DataStore.Instance.Get<string>(DS_RECEIPTS_TO_VERIFY_KEY, "{}");
		
        // With nothing stored, the default "{}" deserializes to an empty dictionary.
        Dictionary<string, object> itemData = Json.Deserialize(dataString) as Dictionary<string, object>;	
	
        return itemData;
	}
    
    private static void SaveUnverifiedReceipts(Dictionary<string, object> itemData)
    {
    	DataStore dataStore = DataStore.Instance;
        string jsonString = Json.Serialize(itemData);
        dataStore.Save(DS_RECEIPTS_TO_VERIFY_KEY, jsonString);
        // SynchToDisk follows every save, so the queue is persisted after each change.
        dataStore.SynchToDisk();
    }
}
