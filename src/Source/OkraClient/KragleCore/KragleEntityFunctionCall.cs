/*
 * Describes a call by name with an optional target entity and a parameter expression, and compiles
 * it into a KragleExecutableCallFunction. The class has no intermediates override, so the base
 * pass returns this entity as it is. GenerateExecutable compiles the target first and then each
 * parameter element in order.
 */
using UnityEngine;

/// <summary>
/// Represents notation that can be compiled into a function object
/// </summary>
public class KragleEntityFunctionCall : KragleEntityBase
{
	///////////////////////////////////////////////////////////////////
	// Member data

	private string m_name;
	private KragleEntityBase m_target;
	private KragleEntityExpression m_paramList;		// an Expression.


	///////////////////////////////////////////////////////////////////
	// Methods

	public KragleEntityFunctionCall(string name, KragleEntityExpression paramList)
	{
		m_name = name;
		m_paramList = paramList;
		// The target starts unset and is filled in only through the Target property.
		m_target = null;

		m_tags = KragleKodeTags.ENTITY_EXPRESSIONV | KragleKodeTags.ENTITY_STATEMENT | 0x40u;
	}

	public string Name
	{
		get { return m_name; }
		set { m_name = value; }
	}

	public KragleEntityBase Target
	{
		get { return m_target; }
		set { m_target = value; }
	}

	public KragleEntityExpression ParamList
	{
		get { return m_paramList; }
		set { m_paramList = value; }
	}


	public override KragleExecutableBase GenerateExecutable(KragleKodeError errorLog)
	{
		KragleExecutableBase target = null;
		System.Collections.Generic.List<KragleExecutableBase> paramExecList = new System.Collections.Generic.List<KragleExecutableBase>();

		if(m_target != null) {
			target = m_target.GenerateExecutable(errorLog);
			if(errorLog.HasError) return null;
		}

		// A null parameter list yields an empty argument list.
		if(m_paramList != null) {
			for(int i = 0; i < m_paramList.Elements.Count; i++) {
				// Each element is compiled on its own rather than compiling the whole expression,
				// which would wrap them into one statement list; for example, elements [a, b] give
				// two parameter executables.
				paramExecList.Add(m_paramList.Elements[i].GenerateExecutable(errorLog));
				if(errorLog.HasError) return null;
			}
		}

		return new KragleExecutableCallFunction(target, m_name, paramExecList);
	}

	public override string DebugPrint(int indentLevel)
	{
		string s = CreateIndent(indentLevel) + "Function " + m_name;
		// add target
		if(m_target != null) {
			s += "\n" + m_target.DebugPrint(indentLevel + 1);
		}
		// append parameter list
		s += "\n" + m_paramList.DebugPrint(indentLevel + 1);
		return s;
	}
}
