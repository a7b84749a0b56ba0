/*
 * Runs statements in order, dropping their values, so the list itself always yields
 * VoidReturnValue. An empty list gives a Normal task.
 */
using System.Collections.Generic;
using UnityEngine;

public class KragleExecutableStatementList : KragleExecutableBase
{
	private List<KragleExecutableBase> m_statements;

	public KragleExecutableStatementList(List<KragleExecutableBase> statements)
	{
		m_statements = statements;
	}
	
	public override bool Execute(KragleNodeKode context, out object returnValue, out StackTask stackTask)
	{
		returnValue = VoidReturnValue;
		
		for (int i = 0; i < m_statements.Count; i++)
		{
			object currentReturn;

			if (m_statements[i].Execute(context, out currentReturn, out stackTask))
			{
				// A non-Normal task still counts as success: the list stops here, returns true and
				// passes the task up through stackTask, while a failure returns false.
				if (stackTask != StackTask.Normal)
				{
					// signal we are bailing from this statement list early
					return true;
				}
			}
			else
			{
				return false;
			}
		}
		
		stackTask = StackTask.Normal;
		return true;
	}
	
	public override string DebugPrint(int indentLevel)
	{
		string ret = CreateIndent(indentLevel) + "Statements";
		
		for (int i = 0; i < m_statements.Count; i++)
		{
			ret += ("\n" + m_statements[i].DebugPrint(indentLevel + 1));
		}
		
		return ret;
	}
}
