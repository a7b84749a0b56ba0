/*
 * Produces a fixed stack task such as Break or Return; Execute always succeeds with
 * VoidReturnValue, and enclosing statement lists stop and pass that task upward.
 */
using UnityEngine;

public class KragleExecutableStackControl : KragleExecutableBase
{
	private StackTask m_stackTask;
	
	public KragleExecutableStackControl(StackTask stackTask)
	{
		m_stackTask = stackTask;
	}
	
	public override bool Execute(KragleNodeKode context, out object returnValue, out StackTask stackTask)
	{
		returnValue = VoidReturnValue;
		stackTask = m_stackTask; // signal up the stack what just happened
		return true;
	}
	
	public override string DebugPrint(int indentLevel)
	{
		return CreateIndent(indentLevel) + "StackControl " + m_stackTask;
	}	
}
