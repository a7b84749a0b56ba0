/*
 * Holds a named statement with an optional value entity and compiles it into a
 * KragleExecutableFireWire. generateIntermediates runs the value through the pass and keeps
 * whatever entity comes back. GenerateExecutable then compiles that value and passes null when
 * there is none.
 */
using UnityEngine;


public class KragleEntityFireWire : KragleEntityBase
{
	///////////////////////////////////////////////////////////////////
	// Member data

	private string m_name;
	private KragleEntityBase m_value;


	///////////////////////////////////////////////////////////////////
	// Methods

	public KragleEntityFireWire(string name, KragleEntityBase value)
	{
		m_name = name;
		m_value = value;
		m_tags = KragleKodeTags.ENTITY_STATEMENT;
	}


	public override KragleEntityBase generateIntermediates(KragleKodeRuleSet rules, KragleKodeError errorLog)
	{
		// name never needs intermediates

		if(errorLog.HasError) return this;

		if(m_value != null) {
			// The pass may return a different entity than it was given, so the field is replaced
			// with the result rather than kept.
			m_value = m_value.generateIntermediates(rules, errorLog);
			if(errorLog.HasError) return this;
		}

		if(errorLog.HasError) return this;

		return this;
	}


	public override KragleExecutableBase GenerateExecutable(KragleKodeError errorLog)
	{
		KragleExecutableBase val = null;
		if(m_value != null) {
			val = m_value.GenerateExecutable(errorLog);
			if(errorLog.HasError) return null;
		}

		// The name is passed through unchanged, and val stays null when no value was set.
		return new KragleExecutableFireWire(m_name, val);
	}


	public override string DebugPrint(int indentLevel)
	{
		string s = CreateIndent(indentLevel) + "fire " + m_name;
		if(m_value != null) {
			s += "\n" + m_value.DebugPrint(indentLevel + 1);
		}
		return s;
	}
}
