/*
 * Reads a named member of a target value through context.TryGetMember.
 */
using UnityEngine;

public class KragleExecutableMember : KragleExecutableBase
{
	private string m_name;
	private KragleExecutableBase m_target;

	public KragleExecutableMember(KragleExecutableBase target, string name)
	{
		m_name = name;
		m_target = target;
	}

	public override bool Execute(KragleNodeKode context, out object returnValue, out StackTask stackTask)
	{
		returnValue = VoidReturnValue;
		object target;

		// The target must succeed with a Normal task; a failed lookup logs an error and returns
		// null with an Error task.
		if (m_target.Execute(context, out target, out stackTask) && stackTask == StackTask.Normal)
		{
			if (context.TryGetMember(target, m_name, out returnValue))
			{
				stackTask = StackTask.Normal;
				return true;
			}
			else
			{
				Debug.LogError("Could not get member " + m_name + " on target " + target);
				returnValue = null;
				stackTask = StackTask.Error;
				return false;
			}
		}
		else
		{
			return false;
		}
	}
	
	public override string DebugPrint(int indentLevel)
	{
		return CreateIndent(indentLevel) + "Member " + m_name + "\n" + m_target.DebugPrint(indentLevel + 1);
	}
}
