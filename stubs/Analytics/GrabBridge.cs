// Stand-in for GrabBridge (Grab analytics SDK): logs each event and purchase, sends nothing.
using GrabAnalytics;
using UnityEngine;

public static class GrabBridge
{
	public static void CustomEvent(string eventName, JSONObject data)
	{
		Debug.Log("Grab event " + eventName + ": " + data);
	}

	public static void VerifyPurchase(string signature, JSONObject purchaseData, string price, string currency)
	{
		Debug.Log("Grab purchase " + price + " " + currency + ": " + purchaseData);
	}
}
