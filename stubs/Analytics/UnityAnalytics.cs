// Stand-in for UnityEngine.Cloud.Analytics.UnityAnalytics: logs each event and transaction, sends nothing.
using System.Collections.Generic;
using MiniJSON;

namespace UnityEngine.Cloud.Analytics
{
	public static class UnityAnalytics
	{
		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			Debug.Log("UnityAnalytics event " + customEventName + ": " + Json.Serialize(eventData));
		}

		public static void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
		{
			Debug.Log("UnityAnalytics transaction " + productId + ": " + amount + " " + currency);
		}
	}
}
