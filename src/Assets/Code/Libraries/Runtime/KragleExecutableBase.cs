/*
 * Base for executable tree nodes: Execute returns success, gives a value through returnValue, and
 * reports through stackTask whether control flows on normally or breaks, continues, returns or
 * errors.
 */
using UnityEngine;

public class KragleExecutableBase
{
	/// <summary>
	/// Shared marker for "no value", recognised by reference, so it is distinct from null.
	/// </summary>
	public static readonly object VoidReturnValue = new object();

	public enum StackTask
	{
		Normal,
		Break,
		Continue,
		Return,
		Error,
	}

	public virtual bool Execute(KragleNodeKode context, out object returnValue, out StackTask stackTask)
	{
		returnValue = VoidReturnValue;
		stackTask = StackTask.Normal;

		Debug.Log("Execute not implemented for type " + GetType());
		
		return false;
	}

	public virtual bool WriteValue(KragleNodeKode context, object value)
	{
		Debug.LogError("Cannot write to type " + GetType());
		
		return false;
	}
	
	public virtual string DebugPrint(int indentLevel)
	{
		return CreateIndent(indentLevel) + GetType();
	}

	/// <summary>
	/// Builds one tab per level, so 2 gives two tabs and 0 or less gives an empty string.
	/// </summary>
	protected string CreateIndent(int indents)
	{
		string indent = string.Empty;
		
		for (int i = 0; i < indents; i++)
		{
			indent += '\t';
		}
		
		return indent;
	}
}
