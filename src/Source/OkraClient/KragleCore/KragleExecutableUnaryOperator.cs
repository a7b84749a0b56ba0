/*
 * Evaluates one operand and applies a unary operation to the result according to its runtime type.
 * Negate accepts Fx and int, Not accepts bool, and BitInvert accepts int. Incr and Decr accept Fx
 * and int and write the new value back through the operand's WriteValue. Any other type, or the
 * None operator, ends with StackTask.Error and a false result.
 */
using System;
using UnityEngine;

/// <summary>
/// Represents an operator that acts on on operand to produce a modified value of the same return type
/// </summary>
public class KragleExecutableUnaryOperator : KragleExecutableBase
{
	public enum Operator :int {
		None = 0,
		Negate = 1,		// a = -a
		Positive =2,	// a = +a
		Not = 3,		// if(!a)
		BitInvert = 4,	// a = ~a
		Incr = 5,		// ++a or a++
		Decr = 6
	}

	///////////////////////////////////////////////////////////////////
	// Member data

	private KragleExecutableBase m_operand;
	private Operator m_operator;

	///////////////////////////////////////////////////////////////////
	// Methods

	public KragleExecutableUnaryOperator(Operator op, KragleExecutableBase operand)
	{
		m_operand = operand;
		m_operator = op;
	}

	public override bool Execute(KragleNodeKode context, out System.Object returnValue, out StackTask stackTask)
	{
		// "run" the operand
		if(!m_operand.Execute(context, out returnValue, out stackTask) || stackTask != StackTask.Normal) {
			// returnValue and stackTask come straight from the operand here, so an operand failure
			// or a non-Normal task such as a return stops execution before any operator is
			// applied.
			return false;
		}

		bool isFixpnt = returnValue is Fx;
		bool isInt = returnValue is int;
		bool isBool = returnValue is bool;

		bool isValidOp = true;
		switch(m_operator)
		{
		case Operator.Negate:
			if(isFixpnt) {
				returnValue = -((Fx)returnValue);
			} else if(isInt) {
				returnValue = -((int)returnValue);
			} else {
				isValidOp = false;
			}
			break;
		case Operator.Positive:
			// Positive leaves the value unchanged and is accepted for every type.
			break;
		case Operator.Not:
			if(isBool) {
				returnValue = !((bool)returnValue);
			} else {
				isValidOp = false;
			}
			break;
		case Operator.BitInvert:
			if(isInt) {
				returnValue = ~((int)returnValue);
			} else {
				isValidOp = false;
			}
			break;
		case Operator.Incr:
			if(isFixpnt) {
				// The incremented value is both stored and returned, so for a = 4 the operand
				// becomes 5 and this expression also yields 5.
				returnValue = ((Fx)returnValue) + (Fx)1;
				// When the write fails, the error task is set but returnValue keeps the new value.
				if(!m_operand.WriteValue(context, returnValue)) {		// if write fails, bail
					stackTask = StackTask.Error;
					return false;
				}
			} else if(isInt) {
				returnValue = ((int)returnValue) + 1;
				if(!m_operand.WriteValue(context, returnValue)) {		// if write fails, bail
					stackTask = StackTask.Error;
					return false;
				}
			} else {
				isValidOp = false;
			}
			break;
		case Operator.Decr:
			if(isFixpnt) {
				returnValue = ((Fx)returnValue) - (Fx)1;
				if(!m_operand.WriteValue(context, returnValue)) {		// if write fails, bail
					stackTask = StackTask.Error;
					return false;
				}
			} else if(isInt) {
				returnValue = ((int)returnValue) - 1;
				if(!m_operand.WriteValue(context, returnValue)) {		// if write fails, bail
					stackTask = StackTask.Error;
					return false;
				}
			} else {
				isValidOp = false;
			}
			break;
		default:
		// An unknown enum value falls into the same branch as None and is rejected.
		case Operator.None:
			isValidOp = false;
			break;
		}

		if(!isValidOp) {
			returnValue = VoidReturnValue;
			stackTask = StackTask.Error;
			Debug.LogError("Cannot use unary operator "+m_operator+" on type "+(returnValue != null ? returnValue.GetType().ToString() : "null"));
			return false;
		}

		stackTask = StackTask.Normal;
		return true;
	}


	public override string DebugPrint(int indentLevel)
	{
		string s = CreateIndent(indentLevel) + "Operator " + m_operator + "\n";
		s += m_operand.DebugPrint(indentLevel + 1);
		return s;
	}
}
