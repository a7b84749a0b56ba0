/*
 * Wraps a fixed value; Execute always succeeds and returns the stored value unchanged with a
 * Normal task, without reading the context.
 */
using UnityEngine;

public class KragleExecutableConst : KragleExecutableBase
{
	private object m_value;

	public KragleExecutableConst(object value)
	{
		m_value = value;
	}
	
	public override bool Execute(KragleNodeKode context, out object returnValue, out StackTask stackTask)
	{
		returnValue = m_value;
		stackTask = StackTask.Normal;
		return true;
	}
	
	public override string DebugPrint(int indentLevel)
	{
		return CreateIndent(indentLevel) + "Constant " + m_value.GetType() + " " + m_value;
	}	
}
