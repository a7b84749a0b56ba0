/*
 * Sends a value on a named wire through the context. With a value expression it evaluates it and
 * calls FireValue; without one it calls FireTrigger with the name alone.
 */
using UnityEngine;

public class KragleExecutableFireWire : KragleExecutableBase
{
	private string m_name;
	private KragleExecutableBase m_value; // leaving this null means we will fire the environment trigger instead

	public KragleExecutableFireWire(string name, KragleExecutableBase value)
	{
		m_name = name;
		m_value = value;
	}
	
	public override bool Execute(KragleNodeKode context, out object returnValue, out StackTask stackTask)
	{
		returnValue = VoidReturnValue;

		if (m_value != null) 
		{
			object value = null;

			if (m_value.Execute(context, out value, out stackTask))
			{
				// A result equal to VoidReturnValue cannot be fired and is reported as an error.
				if (value != VoidReturnValue)
				{
					context.FireValue(m_name, value);
					stackTask = StackTask.Normal;
					return true;
				}
				else
				{
					Debug.LogError("Void values cannot be used as parameter for firing wire " + m_name);
					stackTask = StackTask.Error;
					return false;
				}
			}
			else
			{
				return false;
			}
		}
		else
		{
			context.FireTrigger(m_name);
			stackTask = StackTask.Normal;
			return true;
		}
	}
	
	public override string DebugPrint(int indentLevel)
	{
		string ret = CreateIndent(indentLevel) + "Fire " + m_name;
		
		if (m_value != null)
		{
			ret += ("\n" + m_value.DebugPrint(indentLevel + 1));
		}
		
		return ret;
	}
}
