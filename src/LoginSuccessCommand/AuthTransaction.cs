using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public class AuthTransaction : NetworkRequest
{
	public AuthTransaction(string url) : base(url)
	{
	}

	public string AccessToken
	{
		get { return getStringFromJsonData(m_responseJsonData, "access_token"); }
	}

	public string RefreshToken
	{
		get { return getStringFromJsonData(m_responseJsonData, "refresh_token"); }
	}

	public IEnumerator Send()
	{
		m_attempts++;
		using (WWW www = CreateAndSendWWW())
		{
			yield return www;
			RequestAttempted(string.IsNullOrEmpty(www.error), 0, www.text);
		}
		RequestFinished();
	}

	public override NetworkRequestResolveAction RequestAttempted(bool success, int statusCode, string response)
	{
		NetworkRequestResolveAction action = base.RequestAttempted(success, statusCode, response);
		m_responseJsonData = Json.Deserialize(response) as Dictionary<string, object>;
		return action;
	}
}
