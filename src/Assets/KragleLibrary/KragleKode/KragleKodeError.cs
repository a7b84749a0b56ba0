/*
 * Carries one error flag and message; ReportError sets both, and a later report replaces the
 * earlier message while the flag stays set.
 */
using UnityEngine;

public class KragleKodeError
{
	private bool m_hasError;
	private string m_message;
	
	public KragleKodeError()
	{
		m_hasError = false;
		m_message = string.Empty;
	}

	public bool HasError
	{
		get { return m_hasError; }
		set { m_hasError = value; }
	}

	public string Message
	{
		get { return m_message; }
		set { m_message = value; }
	}

	public void ReportError(string message)
	{
		m_hasError = true;
		m_message = message;
	}
}
