/*
 * A while statement built from a condition entity and a body entity. generateIntermediates
 * processes the condition before the body and stores each returned entity back. GenerateExecutable
 * compiles them in the same order into a KragleExecutableWhile and stops at the first error
 * reported to the log.
 */
using UnityEngine;

public class KragleEntityWhile : KragleEntityBase
{
	///////////////////////////////////////////////////////////////////
	// Member data

	private KragleEntityBase m_paramList;
	private KragleEntityBase m_body;


	///////////////////////////////////////////////////////////////////
	// Methods

	public KragleEntityWhile(KragleEntityBase paramList, KragleEntityBase body)
	{
		m_paramList = paramList;
		m_body = body;

		// set tags
		m_tags = KragleKodeTags.ENTITY_STATEMENT;
	}


	public KragleEntityBase ParamList
	{
		get { return m_paramList; }
		set { m_paramList = value; }
	}

	public KragleEntityBase Body
	{
		get { return m_body; }
		set { m_body = value; }
	}


	public override KragleEntityBase generateIntermediates(KragleKodeRuleSet rules, KragleKodeError errorLog)
	{
		if(m_paramList != null) {
			// The stored condition is replaced with the processed result, which may be a different
			// entity from the one passed in.
			m_paramList = m_paramList.generateIntermediates(rules, errorLog);
			if(errorLog.HasError) return this;
		}

		if(errorLog.HasError) return this;

		if(m_body != null) {
			m_body = m_body.generateIntermediates(rules, errorLog);
			if(errorLog.HasError) return this;
		}

		if(errorLog.HasError) return this;

		// Context passes
		return this;
	}


	public override KragleExecutableBase GenerateExecutable(KragleKodeError errorLog)
	{
		// The condition is compiled before the body, so if the condition reports an error the body
		// is never compiled.
		KragleExecutableBase paramList = m_paramList.GenerateExecutable(errorLog);
		if(errorLog.HasError) return null;

		KragleExecutableBase body = m_body.GenerateExecutable(errorLog);
		if(errorLog.HasError) return null;

		return new KragleExecutableWhile(paramList, body);
	}


	public override string DebugPrint(int indentLevel)
	{
		string s = CreateIndent(indentLevel) + "While";
		s += "\n" + m_paramList.DebugPrint(indentLevel + 1);
		s += "\n" + m_body.DebugPrint(indentLevel + 1);
		return s;
	}
}
