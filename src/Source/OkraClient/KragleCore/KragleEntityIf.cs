/*
 * Represents an if statement with a condition, a true branch, and a false branch that can be set
 * only through IfFalse. The intermediates pass processes the condition, the true branch and the
 * false branch in that order, storing back each result and stopping at the first logged error.
 * GenerateExecutable compiles them in the same order and passes null for any branch that is unset.
 */
using UnityEngine;

public class KragleEntityIf : KragleEntityBase
{
	///////////////////////////////////////////////////////////////////
	// Member data

	private KragleEntityBase m_paramList;
	private KragleEntityBase m_ifTrue;
	private KragleEntityBase m_ifFalse;


	///////////////////////////////////////////////////////////////////
	// Methods

	public KragleEntityIf(KragleEntityBase paramList, KragleEntityBase ifTrue)
	{
		m_paramList = paramList;
		// m_ifFalse is not assigned here, so it stays null unless the IfFalse property sets it.
		m_ifTrue = ifTrue;

		// set tags
		m_tags = KragleKodeTags.ENTITY_STATEMENT | 0x1000u;
	}


	public KragleEntityBase ParamList
	{
		get { return m_paramList; }
		set { m_paramList = value; }
	}

	public KragleEntityBase IfTrue
	{
		get { return m_ifTrue; }
		set { m_ifTrue = value; }
	}

	public KragleEntityBase IfFalse
	{
		get { return m_ifFalse; }
		set { m_ifFalse = value; }
	}


	public override KragleEntityBase generateIntermediates(KragleKodeRuleSet rules, KragleKodeError errorLog)
	{
		if(m_paramList != null) {
			m_paramList = m_paramList.generateIntermediates(rules, errorLog);
			if(errorLog.HasError) return this;
		}

		if(errorLog.HasError) return this;

		if(m_ifTrue != null) {
			m_ifTrue = m_ifTrue.generateIntermediates(rules, errorLog);
			if(errorLog.HasError) return this;
		}

		if(errorLog.HasError) return this;

		if(m_ifFalse != null) {
			// This step is skipped when there is no else branch, so an if without else passes
			// through unchanged.
			m_ifFalse = m_ifFalse.generateIntermediates(rules, errorLog);
			if(errorLog.HasError) return this;
		}

		if(errorLog.HasError) return this;

		// Context passes
		return this;
	}


	public override KragleExecutableBase GenerateExecutable(KragleKodeError errorLog)
	{
		// The condition is always compiled; only the two branches are optional.
		KragleExecutableBase paramList = m_paramList.GenerateExecutable(errorLog);
		if(errorLog.HasError) return null;

		KragleExecutableBase ifTrue = null;
		if(m_ifTrue != null) {
			ifTrue = m_ifTrue.GenerateExecutable(errorLog);
			if(errorLog.HasError) return null;
		}

		KragleExecutableBase ifFalse = null;
		if(m_ifFalse != null) {
			ifFalse = m_ifFalse.GenerateExecutable(errorLog);
			if(errorLog.HasError) return null;
		}


		// A null ifFalse here means no else branch was given.
		return new KragleExecutableIf(paramList, ifTrue, ifFalse);
	}


	public override string DebugPrint(int indentLevel)
	{
		string s = CreateIndent(indentLevel) + "If";
		s += "\n" + m_paramList.DebugPrint(indentLevel + 1);
		s += "\n" + m_ifTrue.DebugPrint(indentLevel + 1);
		if(m_ifFalse != null) {
			s += "\n" + m_ifFalse.DebugPrint(indentLevel + 1);
		}
		return s;
	}
}
