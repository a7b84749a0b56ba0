/*
 * Represents a unary operator applied to one operand entity. The intermediates pass processes the
 * operand and stores back the result. GenerateExecutable compiles the operand and then maps the
 * operator string to a KragleExecutableUnaryOperator.Operator value, reporting unknown text as an
 * error.
 */
using UnityEngine;

public class KragleEntityUnaryOperator : KragleEntityBase
{
	///////////////////////////////////////////////////////////////////
	// Member data

	// Info about the operator itself
	private string m_operator;

	// Operand
	private KragleEntityBase m_operand;


	///////////////////////////////////////////////////////////////////
	// Methods

	public KragleEntityUnaryOperator(string op, KragleEntityBase operand)
	{
		m_operator = op;
		m_operand = operand;

		m_tags = KragleKodeTags.ENTITY_EXPRESSIONV;
	}


	public override KragleEntityBase generateIntermediates(KragleKodeRuleSet rules, KragleKodeError errorLog)
	{
		if(m_operand != null) {
			// The operand may come back as a different entity, so the field is replaced with the
			// result.
			m_operand = m_operand.generateIntermediates(rules, errorLog);
			if(errorLog.HasError) return this;
		}
		
		return this;
	}


	public override KragleExecutableBase GenerateExecutable(KragleKodeError errorLog)
	{
		// generate operand command
		KragleExecutableBase operand = m_operand.GenerateExecutable(errorLog);
		if(errorLog.HasError) return null;

		KragleExecutableUnaryOperator.Operator oper = KragleExecutableUnaryOperator.Operator.None;
		// "++" and "--" each map to a single Incr or Decr value, with no prefix or postfix
		// distinction.
		if(m_operator == "+") {
			oper = KragleExecutableUnaryOperator.Operator.Positive;
		} else if(m_operator == "-") {
			oper = KragleExecutableUnaryOperator.Operator.Negate;
		} else if(m_operator == "!") {
			oper = KragleExecutableUnaryOperator.Operator.Not;
		} else if(m_operator == "~") {
			oper = KragleExecutableUnaryOperator.Operator.BitInvert;
		} else if(m_operator == "++") {
			oper = KragleExecutableUnaryOperator.Operator.Incr;
		} else if(m_operator == "--") {
			oper = KragleExecutableUnaryOperator.Operator.Decr;
		} else {
			// An unmapped string such as "**" is reported here, and no executable is built.
			errorLog.ReportError("Unknown unary operator "+m_operator);
			return null;
		}

		return new KragleExecutableUnaryOperator(oper, operand);
	}


	public override string DebugPrint(int indentLevel)
	{
		string s = CreateIndent(indentLevel) + "operator" + m_operator + "\n";
		s += m_operand.DebugPrint(indentLevel + 1);
		return s;
	}
}
