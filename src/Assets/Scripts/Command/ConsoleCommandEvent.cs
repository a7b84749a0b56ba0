/*
 * Wraps one console input line and splits it on spaces the first time any accessor runs. Token 0
 * is the command, and parameters are read by token index, so index 1 is the first argument.
 * Out-of-range or unparsable parameters return fixed fallbacks instead of throwing.
 */
using UnityEngine;
using System;

public class ConsoleCommandEvent
{
	private string m_command;
	private string[] m_tokens;

	public ConsoleCommandEvent(string command)
	{
		this.m_tokens = null;
		this.m_command = command;
	}

	protected void tokenize()
	{
		if (this.m_tokens == null)
		{
			char[] splitter = { ' ' };
			// Each space splits, so repeated spaces give empty tokens: "a  b" yields "a", "", "b".
			this.m_tokens = this.m_command.Split(splitter);
		}
	}

	public string getCommandToken()
	{
		this.tokenize();
		return this.m_tokens[0];
	}

	public bool getParamAsBool(int paramIdx)
	{
		this.tokenize();
		if (paramIdx < 0 || paramIdx >= this.m_tokens.Length)
		{
			return false;
		}

		// Any in-range token other than "0" or "false" in any case is true, so "no" counts as
		// true.
		string lowerCase = this.m_tokens[paramIdx].ToLower();
		if (lowerCase == "0" || lowerCase == "false")
		{
			return false;
		}

		return true;
	}

	public string getParamAsString(int paramIdx)
	{
		this.tokenize();
		if (paramIdx < 0 || paramIdx >= this.m_tokens.Length)
		{
			return string.Empty;
		}
		return this.m_tokens[paramIdx];
	}

	public float getParamAsNumber(int paramIdx)
	{
		this.tokenize();
		if (paramIdx < 0 || paramIdx >= this.m_tokens.Length)
		{
			// -1 is returned both for a missing index and for a parse failure.
			return -1f;
		}
		try
		{
			float num = Convert.ToSingle(this.m_tokens[paramIdx]);
			return num;
		}
		catch (Exception e)
		{
			Debug.LogWarning("ConsoleCommandEvent error converting param[" + paramIdx + "] " + this.m_tokens[paramIdx] + " to float\n" + e);
		}
		return -1f;
	}

	public int getParamAsInt(int paramIdx)
	{
		this.tokenize();
		if (paramIdx < 0 || paramIdx >= this.m_tokens.Length)
		{
			return -1;
		}
		try
		{
			int num = Convert.ToInt32(this.m_tokens[paramIdx]);
			return num;
		}
		catch (Exception e)
		{
			Debug.LogWarning("ConsoleCommandEvent error converting param[" + paramIdx + "] " + this.m_tokens[paramIdx] + " to int\n" + e);
		}
		return -1;
	}

	public int getNumParams()
	{
		this.tokenize();
		// Counts the tokens after the command; an empty line still splits into one token, giving
		// 0.
		return (this.m_tokens.Length - 1);
	}
}
