/*
 * Calls a function by name through the context. It first evaluates the optional target, then each
 * parameter in order, and finally hands the target, name and values to TryCallFunction.
 */
using System.Collections.Generic;
using UnityEngine;

public class KragleExecutableCallFunction : KragleExecutableBase
{
	private string m_name;
	private KragleExecutableBase m_target;
	private List<KragleExecutableBase> m_parameters;

	public KragleExecutableCallFunction(KragleExecutableBase target, string name, List<KragleExecutableBase> parameters)
	{
		m_name = name;
		m_target = target;
		m_parameters = parameters;
	}
	
	public override bool Execute(KragleNodeKode context, out object returnValue, out StackTask stackTask)
	{
		// figure out what we are calling on
		returnValue = VoidReturnValue;

		object target = null;

		// A null target means a global call: the target stays null, and DebugPrint shows "global".
		if (m_target != null)
		{
			if (!m_target.Execute(context, out target, out stackTask))
				return false;
		}

		// Parameters are evaluated left to right, and the first failure stops the call before
		// TryCallFunction runs.
		List<object> paramValues = new List<object>();

		if (m_parameters != null)
		{
			for (int i = 0; i < m_parameters.Count; i++)
			{
				object paramReturn = null;
					
				if (m_parameters[i].Execute(context, out paramReturn, out stackTask))
				{
					// VoidReturnValue is recognised by reference and cannot be passed as an
					// argument.
					if (paramReturn != VoidReturnValue)
					{
						paramValues.Add(paramReturn);
					}
					else
					{
						Debug.LogError("Void values cannot be used as parameters in function " + m_name);
						stackTask = StackTask.Error;
						return false;
					}
				}
				else
				{
					return false;
				}
			}
		}

		// On success the value comes from the context; on failure the call logs an error and
		// reports Error.
		if (context.TryCallFunction(target, m_name, paramValues, out returnValue))
		{
			stackTask = StackTask.Normal;
			return true;
		}
		else
		{
			Debug.LogError("Could not call function " + m_name + " on target " + target);
			returnValue = VoidReturnValue;
			stackTask = StackTask.Error;
			return false;
		}
	}
	
	public override string DebugPrint(int indentLevel)
	{
		string ret = CreateIndent(indentLevel) + "FunctionCall " + m_name;

		if (m_target != null)
		{
			ret += ("\n" + m_target.DebugPrint(indentLevel + 1));
		}
		else
		{
			ret += ("\n" + CreateIndent(indentLevel + 1) + "global");
		}

		for (int i = 0; i < m_parameters.Count; i++)
		{
			ret += ("\n" + m_parameters[i].DebugPrint(indentLevel + 1));
		}

		return ret;
	}
}
