/*
 * Base for URL-based requests. It holds the target URL, optional form data, attempt count and last
 * response, builds a Unity WWW call, and raises OnComplete once RequestFinished marks it done.
 * Each attempt's result goes to RequestAttempted, whose returned action decides what happens next.
 * RebuildRequest lets subclasses reset themselves before a resend.
 */
using System.Collections.Generic;
using UnityEngine;

public class NetworkRequest
{
	public delegate void NetworkRequestDelegate(NetworkRequest request, NetworkRequestStatus status);
	public event NetworkRequestDelegate OnComplete;
	protected string m_url;
	protected WWWForm m_postData;
	protected int m_attempts;
	protected bool m_done;
	protected NetworkRequestStatus m_responseStatus;
	protected string m_responseText;
	protected Dictionary<string, object> m_responseJsonData;
	
	
	public NetworkRequest()
	{
		m_url = string.Empty;
		m_postData = null;
		m_attempts = 0;
		m_done = false;
		m_responseStatus = NetworkRequestStatus.Ok;
		m_responseText = null;
		m_responseJsonData = null;
	}
	
	public NetworkRequest(string url)
	{
		m_url = url;
		m_postData = null;
		m_attempts = 0;
		m_done = false;
		m_responseStatus = NetworkRequestStatus.Ok;
		m_responseText = null;
		m_responseJsonData = null;
	}
	
	
	public NetworkRequest(string url, WWWForm postData)
	{
		m_url = url;
		m_postData = postData;
		m_attempts = 0;
		m_done = false;
		m_responseStatus = NetworkRequestStatus.Ok;
		m_responseText = null;
		m_responseJsonData = null;
	}
	
	public string URL
	{
		get { return m_url; }
		set { m_url = value; }
	}
	
	public WWWForm PostData
	{
		get { return m_postData; }
		set { m_postData = value; }
	}
	
	public int Attempts
	{
		get { return m_attempts; }
		set { m_attempts = value; }
	}
	
	public bool Done
	{
		get { return m_done; }
	}
	
	public NetworkRequestStatus ResponseStatus
	{
		get { return m_responseStatus; }
	}
	
	public string ResponseText
	{
		get { return m_responseText; }
	}
	
	public Dictionary<string, object> ResponseJsonData
	{
		get { return m_responseJsonData; }
	}
	
	public virtual void RebuildRequest() {
		// Rebuilds the request to be resent from beggining
	}
	
	public WWW CreateAndSendWWW()
	{
		WWW www = null;
		
		// Without form data a GET is made; with it, a POST carrying the form fields.
		if (m_postData == null) {
			www = new WWW(m_url);
		}
		else {
			www = new WWW(m_url, m_postData);
		}
		
		return www;
	}
	
	public virtual NetworkRequestResolveAction RequestAttempted(bool success, int statusCode, string response)
	{
		// The base version keeps the raw text, clears any parsed JSON and always ends the request.
		// It ignores statusCode, and any failure maps to UnknownNetworkError.
		m_responseStatus = success ? NetworkRequestStatus.Ok : NetworkRequestStatus.UnknownNetworkError;
		m_responseText = response;
		m_responseJsonData = null;
		return NetworkRequestResolveAction.Done;
	}
	
	public virtual void RequestFinished()
	{
		// Done is set before handlers run, so a handler that reads Done sees true.
		m_done = true;
		fireOnComplete(m_responseStatus);
	}
	
	
	protected void fireOnComplete(NetworkRequestStatus status)
	{
		// With no subscribers, nothing is raised.
		if (OnComplete != null) {
			OnComplete(this, status);
		}
	}
	
	protected string getStringFromJsonData(Dictionary<string, object> jsonData, string key)
	{
		object value = null;
		// Non-string values, missing keys and a null dictionary all return null.
		if (jsonData != null && jsonData.TryGetValue(key, out value) && value is string) {
			return value as string;
		}
		return null;
	}
	
	protected bool getBoolFromJsonData(Dictionary<string, object> jsonData, string key, bool defaultValue)
	{
		object value = null;
		if (jsonData != null && jsonData.TryGetValue(key, out value) && value is bool) {
			return (bool)value;
		}
		return defaultValue;
	}
	
	protected int getIntFromJsonData(Dictionary<string, object> jsonData, string key, int defaultValue)
	{
		object value = null;
		// Only boxed long values count, which is how MiniJSON stores integers; a double or int
		// value returns the default. Larger longs wrap in the cast, so 4294967297 gives 1.
		if (jsonData != null && jsonData.TryGetValue(key, out value) && value is long) {
			return (int)((long)value);
		}
		return defaultValue;
	}
}
