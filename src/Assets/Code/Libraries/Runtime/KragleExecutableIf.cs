/*
 * Runs one of two optional branches depending on a condition. The condition must evaluate to an
 * actual bool: null or any other type, even an int 1, is an error.
 */
using UnityEngine;

public class KragleExecutableIf : KragleExecutableBase
{
	private KragleExecutableBase m_condition;
	private KragleExecutableBase m_ifTrue;
	private KragleExecutableBase m_ifFalse;

	public KragleExecutableIf(KragleExecutableBase condition, KragleExecutableBase ifTrue, KragleExecutableBase ifFalse)
	{
		m_condition = condition;
		m_ifTrue = ifTrue;
		m_ifFalse = ifFalse;
	}
	
	public override bool Execute(KragleNodeKode context, out object returnValue, out StackTask stackTask)
	{
		// make sure condition returns a bool
		if (!m_condition.Execute(context, out returnValue, out stackTask))
			return false;

		if (returnValue is bool)
		{
			if ((bool)returnValue == true)
			{
				if (m_ifTrue != null)
				{
					// The branch's value and task are returned unchanged, so a Break or Return
					// inside a branch reaches the enclosing statement list.
					return m_ifTrue.Execute(context, out returnValue, out stackTask);
				}
				else
				{
					// A missing branch counts as an empty statement: VoidReturnValue with a Normal
					// task.
					returnValue = VoidReturnValue;
					stackTask = StackTask.Normal;
					return true;
				}
			}
			else
			{
				if (m_ifFalse != null)
				{
					return m_ifFalse.Execute(context, out returnValue, out stackTask);
				}
				else
				{
					returnValue = VoidReturnValue;
					stackTask = StackTask.Normal;
					return true;
				}
			}
		}
		else
		{
			Debug.LogError("Expected bool in if condition but got " + (returnValue != null ? returnValue.GetType().ToString() : "null") + " instead");
			returnValue = VoidReturnValue;
			stackTask = StackTask.Error;
			return false;
		}
	}

	public override string DebugPrint(int indentLevel)
	{
		string ret = CreateIndent(indentLevel) + "If";
		
		ret += ("\n" + m_condition.DebugPrint(indentLevel + 1));
		
		if (m_ifTrue != null)
		{
			ret += ("\n" + m_ifTrue.DebugPrint(indentLevel + 1));
		}
		else
		{
			ret += ("\n" + CreateIndent(indentLevel + 1) + "nothing");
		}
		
		if (m_ifFalse != null)
		{
			ret += ("\n" + m_ifFalse.DebugPrint(indentLevel + 1));
		}
		else
		{
			ret += ("\n" + CreateIndent(indentLevel + 1) + "nothing");
		}
		
		return ret;
	}
}
