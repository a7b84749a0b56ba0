/*
 * Each Send counts one attempt, then reports success, reply text and completion to the base
 * request.
 */
using System.Collections;
using UnityEngine;

public class AuthTransaction : NetworkRequest
{
	public AuthTransaction(string url) : base(url)
	{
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
}
