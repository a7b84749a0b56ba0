/*
 * Fans each analytics event out to Unity Analytics, Grab and Mixpanel. Each sink sits behind its
 * own static switch, and all three are on by default.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SendAnalytic {

	private static bool m_sendUnity = true;
	private static bool m_sendGrab = true;
	private static bool m_sendMixpanel = true;
	
	public static bool SendUnity
	{
		get { return m_sendUnity; }
		set { m_sendUnity = value; }
	}
	
	public static bool SendGrab
	{
		get { return m_sendGrab; }
		set { m_sendGrab = value; }
	}
	
	public static bool SendMixpanel
	{
		get { return m_sendMixpanel; }
		set { m_sendMixpanel = value; }
	}
	
	public static void Send(string customEventName, IDictionary<string, object> eventData)
	{
		if(m_sendUnity)
		{
			// Each sink has its own try/catch, so an exception in one is logged and the remaining
			// sinks still get the event.
			try
			{
				UnityEngine.Cloud.Analytics.UnityAnalytics.CustomEvent(customEventName, eventData);
			}
			catch(Exception e)
			{
				Debug.LogError("Error in unity analytics: " + e + "\n" + e.StackTrace);
			}
		}
		if(m_sendGrab)
		{
			try
			{
				// Grab takes the event as a JSON object, so the dictionary is serialized and then
				// parsed into one first.
				string json = JSONUtil.Serialize(eventData);
				GrabAnalytics.JSONObject jsonObj = new GrabAnalytics.JSONObject(json,false);
				GrabBridge.CustomEvent(customEventName, jsonObj);
			}
			catch(Exception e)
			{
				Debug.LogError("Error in grab analytics: " + e + "\n" + e.StackTrace);
			}
		}
		if(m_sendMixpanel)
		{
			try
			{			
				bool send = true;
				// Event names listed in GameConstants.BlockMixpanelEvents reach the other two
				// sinks but never Mixpanel.
				if(GameConstants.BlockMixpanelEvents.Contains(customEventName))
					send = false;
				if(send)
					Mixpanel.SendEvent(customEventName, eventData);
			}
			catch(Exception e)
			{
				Debug.LogError("Error in mixpanel analytics: " + e + "\n" + e.StackTrace);
			}
		}
	}
	
	public static void SetProfileData(IDictionary<string, object> eventData)
	{
		try
		{
			// Profile data goes only to Mixpanel.
			if(m_sendMixpanel)
				Mixpanel.SetProfileData(eventData);
		}
		catch(Exception e)
		{
			Debug.LogError("Error in unity analytics: " + e + "\n" + e.StackTrace);
		}
	}
	
	public static void SetUserID(string id)
	{
		// This is set regardless of the Mixpanel switch.
		Mixpanel.DistinctID = id;
	}
}
