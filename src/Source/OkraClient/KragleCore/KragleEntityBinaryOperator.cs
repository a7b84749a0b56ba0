/*
 * Represents a binary operator as its operator text plus two operand entities. The intermediates
 * pass processes the left operand and then the right one, storing back each result.
 * GenerateExecutable compiles both operands and then maps the operator string to a
 * KragleExecutableBinaryOperator.Operator value. Text outside the mapped set is reported as an
 * error only at that stage, not at construction.
 */
using UnityEngine;


public class KragleEntityBinaryOperator : KragleEntityBase
{
	///////////////////////////////////////////////////////////////////
	// Member data

	// Info about the operator itself
	private string m_operator;

	// First operand
	private KragleEntityBase m_operandLeft;

	// Second operand
	private KragleEntityBase m_operandRight;


	///////////////////////////////////////////////////////////////////
	// Methods

	public KragleEntityBinaryOperator(string op, KragleEntityBase operandLeft, KragleEntityBase operandRight)
	{
		m_operator = op;
		m_operandLeft = operandLeft;
		m_operandRight = operandRight;

		// set tags
		m_tags = KragleKodeTags.ENTITY_EXPRESSIONV;
		// Only plain assignment is also tagged as a statement; a compound form such as "+=" keeps
		// just the expression tag.
		if(op == "=") m_tags |= KragleKodeTags.ENTITY_STATEMENT;
	}

	public string Operator
	{
		get { return m_operator; }
		set { m_operator = value; }
	}

	public KragleEntityBase OperandLeft
	{
		get { return m_operandLeft; }
		set { m_operandLeft = value; }
	}

	public KragleEntityBase OperandRight
	{
		get { return m_operandRight; }
		set { m_operandRight = value; }
	}

	public override KragleEntityBase generateIntermediates(KragleKodeRuleSet rules, KragleKodeError errorLog)
	{
		if(m_operandLeft != null) {
			// The operand is replaced by whatever its pass returns; a grouped expression that
			// reduces to one element may come back as that single element.
			m_operandLeft = m_operandLeft.generateIntermediates(rules, errorLog);
			if(errorLog.HasError) return this;
		}

		if(errorLog.HasError) return this;

		if(m_operandRight != null) {
			m_operandRight = m_operandRight.generateIntermediates(rules, errorLog);
			if(errorLog.HasError) return this;
		}

		if(errorLog.HasError) return this;

		return this;
	}

	public override KragleExecutableBase GenerateExecutable(KragleKodeError errorLog)
	{
		// Operands are compiled before the operator text is checked, so an operand error is
		// reported ahead of an unknown-operator error.
		KragleExecutableBase left = m_operandLeft.GenerateExecutable(errorLog);
		if(errorLog.HasError) return null;

		KragleExecutableBase right = m_operandRight.GenerateExecutable(errorLog);
		if(errorLog.HasError) return null;

		// Each case is a whole-string equality test, so "<=" maps to CompLE and is never taken for
		// "<" followed by something else.
		KragleExecutableBinaryOperator.Operator oper = KragleExecutableBinaryOperator.Operator.None;
		if(m_operator == "+") {
			oper = KragleExecutableBinaryOperator.Operator.Add;
		} else if(m_operator == "-") {
			oper = KragleExecutableBinaryOperator.Operator.Sub;
		} else if(m_operator == "*") {
			oper = KragleExecutableBinaryOperator.Operator.Mult;
		} else if(m_operator == "/") {
			oper = KragleExecutableBinaryOperator.Operator.Div;
		} else if(m_operator == "%") {
			oper = KragleExecutableBinaryOperator.Operator.Mod;
		} else if(m_operator == "<<") {
			oper = KragleExecutableBinaryOperator.Operator.LeftShift;
		} else if(m_operator == ">>") {
			oper = KragleExecutableBinaryOperator.Operator.RightShift;
		} else if(m_operator == "<") {
			oper = KragleExecutableBinaryOperator.Operator.CompL;
		} else if(m_operator == ">") {
			oper = KragleExecutableBinaryOperator.Operator.CompG;
		} else if(m_operator == "<=") {
			oper = KragleExecutableBinaryOperator.Operator.CompLE;
		} else if(m_operator == ">=") {
			oper = KragleExecutableBinaryOperator.Operator.CompGE;
		} else if(m_operator == "==") {
			oper = KragleExecutableBinaryOperator.Operator.CompE;
		} else if(m_operator == "!=") {
			oper = KragleExecutableBinaryOperator.Operator.CompNE;
		} else if(m_operator == "&") {
			oper = KragleExecutableBinaryOperator.Operator.BitAnd;
		} else if(m_operator == "^") {
			oper = KragleExecutableBinaryOperator.Operator.BitXor;
		} else if(m_operator == "|") {
			oper = KragleExecutableBinaryOperator.Operator.BitOr;
		} else if(m_operator == "&&") {
			oper = KragleExecutableBinaryOperator.Operator.LogicAnd;
		} else if(m_operator == "||") {
			oper = KragleExecutableBinaryOperator.Operator.LogicOr;
		} else if(m_operator == "=") {
			oper = KragleExecutableBinaryOperator.Operator.Assign;
		} else {
			// Unmapped text leaves oper at None, so the method reports the text and returns null
			// instead of building an executable.
			errorLog.ReportError("Unknown binary operator "+m_operator);
			return null;
		}

		return new KragleExecutableBinaryOperator(oper, left, right);
	}


	public override string DebugPrint(int indentLevel)
	{
		// No space separates the label from the operator, so "+" prints as "operator+", followed
		// by both operands one indent deeper.
		string s = CreateIndent(indentLevel) + "operator" + m_operator + "\n";
		s +=m_operandLeft.DebugPrint(indentLevel + 1) + "\n" + m_operandRight.DebugPrint(indentLevel + 1);
		return s;
	}
}
