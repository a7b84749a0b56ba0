// Stand-in for the Mixpanel SDK: logs each event and profile update, sends nothing.
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public static class Mixpanel
{
	public static string DistinctID { get; set; }

	public static void SendEvent(string eventName, IDictionary<string, object> properties)
	{
		Debug.Log("Mixpanel event " + eventName + ": " + Json.Serialize(properties));
	}

	public static void SetProfileData(IDictionary<string, object> properties)
	{
		Debug.Log("Mixpanel profile " + DistinctID + ": " + Json.Serialize(properties));
	}
}
