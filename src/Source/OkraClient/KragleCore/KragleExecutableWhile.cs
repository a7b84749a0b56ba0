/*
 * Runs a loop that evaluates the condition before every pass and runs the body while the condition
 * is true. Body values are discarded, and a successful run always yields VoidReturnValue.
 */
using System;
using UnityEngine;


public class KragleExecutableWhile :  KragleExecutableBase
{
	///////////////////////////////////////////////////////////////////
	// Member data

	private KragleExecutableBase m_condition;
	private KragleExecutableBase m_body;

	///////////////////////////////////////////////////////////////////
	// Methods

	public KragleExecutableWhile(KragleExecutableBase condition, KragleExecutableBase body)
	{
		m_condition = condition;
		m_body = body;
	}

	public override bool Execute(KragleNodeKode context, out System.Object returnValue, out StackTask stackTask)
	{
		stackTask = StackTask.Normal;
		returnValue = KragleExecutableBase.VoidReturnValue;
		while(true) {
			// conditional
			System.Object condition;
			// A failed condition returns at once with the stack task that the condition produced.
			if(!m_condition.Execute(context, out condition, out stackTask)) {		// error, bail
				return false;
			} else if(condition is bool) {
				if((bool)condition) {												// true, do body
					// body
					StackTask st;
					System.Object o;
					if(m_body.Execute(context, out o, out st)) {
						if(st == StackTask.Normal || st == StackTask.Continue) {
							continue;
						} else if(st == StackTask.Break) {
							// Break is consumed here by resetting the task to Normal, so it does
							// not reach enclosing code.
							stackTask = StackTask.Normal;
							break;
						} else {
							// Any other task, such as a return, ends the loop and is passed up
							// with a true result.
							stackTask = st;
							break;
						}
					} else {
						stackTask = st;
						return false;
					}
				} else {															// false, bail
					break;
				}
			} else {																// bad conditional
				// A non-bool condition, including null, is an error; for example, an int 1 is not
				// taken as true.
				Debug.LogError("Expected bool in if condition but got "+(condition != null ? condition.GetType().ToString() : "null")+" instead");
				returnValue = KragleExecutableBase.VoidReturnValue;
				stackTask = StackTask.Error;
				return false;
			}
		}

		return true;
	}

	public override string DebugPrint(int indentLevel)
	{
		string s = CreateIndent(indentLevel) + "While";
		s += "\n" + m_condition.DebugPrint(indentLevel + 1);
		s += "\n" + m_body.DebugPrint(indentLevel + 1);
		return s;
	}
}
