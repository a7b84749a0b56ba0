/*
 * Evaluates one binary operator over two executable operands. Assign evaluates only the right side
 * and writes the result through the left operand. Every other operator evaluates the left side
 * first and may short-circuit LogicAnd or LogicOr on a bool. Otherwise it evaluates the right
 * side, rejects nulls and dispatches on the operand types: numbers are ints or Fx, and mixed pairs
 * are promoted to Fx. Type mismatches and zero integer divisors log an error and return false with
 * an Error stack task.
 */
using UnityEngine;

public class KragleExecutableBinaryOperator : KragleExecutableBase
{
	public enum Operator
	{
		None,
		
		Add,
		Sub,
		Mult,
		Div,
		Mod,
		
		LeftShift,
		RightShift,
		
		CompL,
		CompG,
		CompLE,
		CompGE,
		CompE,
		CompNE,
		
		BitAnd,
		BitXor,
		BitOr,
		
		LogicAnd,
		LogicOr,
		
		Assign,
	}

	/// <summary>
	/// For Assign this is the write target, reached through WriteValue rather than Execute.
	/// </summary>
	private KragleExecutableBase m_operandLeft;
	private KragleExecutableBase m_operandRight;
	private Operator m_operator;

	public KragleExecutableBinaryOperator(Operator op, KragleExecutableBase operandLeft, KragleExecutableBase operandRight)
	{
		m_operandLeft = operandLeft;
		m_operandRight = operandRight;
		m_operator = op;
	}
	
	public override bool Execute(KragleNodeKode context, out object returnValue, out StackTask stackTask)
	{
		returnValue = VoidReturnValue;
		stackTask = StackTask.Normal;

		// assignment is a one directional op
		if (m_operator == Operator.Assign)
		{
			// The write happens only if the right side succeeds with a Normal task; the result of
			// WriteValue is not checked, and the assigned value is returned.
			if (m_operandRight.Execute(context, out returnValue, out stackTask) && stackTask == StackTask.Normal)
			{
				m_operandLeft.WriteValue(context, returnValue);
				return true;
			}
			
			return false;
		}

		// all other ops are evaluated on both sides
		object left = null;

		// A failure or a non-Normal task such as Return from the left side stops evaluation, and
		// that task is passed up with false.
		if (m_operandLeft.Execute(context, out left, out stackTask))
		{
			if (stackTask != StackTask.Normal)
				return false;
		}
		else
		{
			return false;
		}

		// Only a bool left operand short-circuits; any other type falls through, evaluates the
		// right side and then fails the bool check further down.
		if (m_operator == Operator.LogicAnd && left is bool && (bool)left == false)
		{
			// shortcut evaluation
			returnValue = false;
			stackTask = StackTask.Normal;
			return true;
		}
		else if (m_operator == Operator.LogicOr && left is bool && (bool)left == true)
		{
			// shortcut evaluation
			returnValue = true;
			stackTask = StackTask.Normal;
			return true;
		}

		object right = null;

		if (m_operandRight.Execute(context, out right, out stackTask))
		{
			if (stackTask != StackTask.Normal)
				return false;
		}
		else
		{
			return false;
		}

		if (left == null || right == null)
		{
			Debug.LogError("Cannot use null operands for operator " + m_operator);
			returnValue = VoidReturnValue;
			stackTask = StackTask.Error;
			return false;
		}

		// figure out what we can work with
		bool isFxLeft  = left  is Fx;
		bool isIntLeft  = left  is int;
		bool isBoolLeft  = left  is bool;
		bool isStrLeft  = left  is string;
		
		bool isFxRight = right is Fx;
		bool isIntRight = right is int;
		bool isBoolRight = right is bool;
		bool isStrRight = right is string;
		
		// figure out validity of certain operations now
		Fx fxLeft  = (Fx)0;
		Fx fxRight = (Fx)0;
		int  intLeft  = 0;
		int  intRight = 0;
		
		// True when both sides are int or Fx; ints are promoted, so 3 paired with an Fx gives two
		// Fx values.
		bool nums = ((isFxLeft || isIntLeft) && (isFxRight || isIntRight));

		if (nums)
		{
			fxLeft  = isFxLeft  ? (Fx)left  : (Fx)(int)left;
			fxRight = isFxRight ? (Fx)right : (Fx)(int)right;
		}

		// Integer results are used only when both sides are int, so 7 / 2 gives 3, while 7 divided
		// by an Fx 2 uses Fx division.
		if (isIntLeft && isIntRight)
		{
			intLeft = (int)left;
			intRight = (int)right;
		}

		// == !=
		if (m_operator == Operator.CompE || m_operator == Operator.CompNE)
		{
			// Numeric equality goes through Fx, so int 2 equals an Fx 2; other pairs use Equals,
			// so an int and a string are never equal.
			if (nums)
			{
				returnValue = (fxLeft == fxRight) == (m_operator == Operator.CompE);
			}
			else
			{
				bool equals = left.Equals(right);
				bool invert = m_operator == Operator.CompE;
				// For CompE this yields equals itself; for CompNE it yields the negation.
				returnValue = equals == invert;              
			}
			stackTask = StackTask.Normal;
			return true;
		}
		// all comparisions that require type checks
		else if (m_operator == Operator.CompL || m_operator == Operator.CompLE || m_operator == Operator.CompG || m_operator == Operator.CompGE)
		{
			// Ordering is defined only for numbers; strings or bools here are an error.
			if (nums)
			{
				if (m_operator == Operator.CompL)
				{
					returnValue = fxLeft < fxRight;
				}
				else if (m_operator == Operator.CompLE)
				{
					returnValue = fxLeft <= fxRight;
				}
				else if (m_operator == Operator.CompG)
				{
					returnValue = fxLeft > fxRight;
				}
				else if (m_operator == Operator.CompGE)
				{
					returnValue = fxLeft >= fxRight;
				}
				else
				{
					Debug.LogError("Shouldnt be here");
					returnValue = false;
				}

				stackTask = StackTask.Normal;
				return true;
			}
			else
			{
				Debug.LogError("Cannot use operands " + left.GetType() + " and " + right.GetType() + " for operator " + m_operator);
				returnValue = VoidReturnValue;
				stackTask = StackTask.Error;
				return false;
			}
		} // Logical Or and Logical And
		else if (m_operator == Operator.LogicOr || m_operator == Operator.LogicAnd)
		{
			// Both sides must be bool; this is reached only when the left side did not
			// short-circuit.
			if (isBoolLeft && isBoolRight)
			{
				if (m_operator == Operator.LogicOr)
				{
					returnValue = (bool)left || (bool)right;
				}
				else // LogicAnd
				{
					returnValue = (bool)left && (bool)right;
				}

				return true;
			}
			else
			{
				Debug.LogError("Cannot use operator " + m_operator + " with types " + left.GetType() + " and " + right.GetType());
				returnValue = false;
				stackTask = StackTask.Error;
				return false;
			}
		}

		// now handle the bitwise operators
		bool isbit = false;
		
		// Mod is grouped with the bit operators, so it accepts only ints, like shifts and masks.
		switch (m_operator)
		{
		case Operator.Mod:
		case Operator.LeftShift:
		case Operator.RightShift:
		case Operator.BitAnd:
		case Operator.BitXor:
		case Operator.BitOr:
			isbit = true;
			break;
		}
		
		if (isbit)
		{
			// An Fx on either side is rejected for these operators; with ints, 1 << 3 gives 8.
			if (isIntLeft && isIntRight)
			{
				switch (m_operator)
				{
				case Operator.BitOr:
					returnValue = intLeft | intRight;
					break;
				case Operator.BitAnd:
					returnValue = intLeft & intRight;
					break;
				case Operator.BitXor:
					returnValue = intLeft ^ intRight;
					break;
				case Operator.LeftShift:
					returnValue = intLeft << intRight;
					break;
				case Operator.RightShift:
					returnValue = intLeft >> intRight;
					break;
				case Operator.Mod:
					// A zero divisor is caught here, since integer modulo by zero would throw in
					// C#.
					if (intRight == 0)
					{
						Debug.LogError("Cannot use operator " + m_operator + " with a zero right operand");
						returnValue = VoidReturnValue;
						stackTask = StackTask.Error;
						return false;
					}
					returnValue = intLeft % intRight;
					break;
				default:
					returnValue = VoidReturnValue;
					Debug.LogError("Forgot case " + m_operator);
					break;
				}

				stackTask = StackTask.Normal;
				return true;
			}
			else
			{
				Debug.LogError("Cannot use operator " + m_operator + " with types " + left.GetType() + " and " + right.GetType());
				returnValue = false;
				stackTask = StackTask.Error;
				return false;
			}
		}

		// now handle the addition/subtraction/multiply ops
		bool isMath = false;
		
		// Two ints stay int (2 + 3 gives 5), mixed numbers give Fx, and a string on either side
		// concatenates both ToString results, so "a" + 1 gives "a1".
		if (m_operator == Operator.Add)
		{
			if (nums)
			{
				if (isIntLeft && isIntRight)
				{
					returnValue = intLeft + intRight;
				}
				else
				{
					returnValue = (Fx)(fxLeft + fxRight);
				}
				
				isMath = true;
			}
			else if (isStrLeft || isStrRight)
			{
				// at least one operand is a string, so we have string concat
				returnValue = string.Empty + left.ToString() + right.ToString();
				isMath = true;
			}
		}
		else if (m_operator == Operator.Sub)
		{
			if (nums)
			{
				if (isIntLeft && isIntRight)
				{
					returnValue = intLeft - intRight;
				}
				else
				{
					returnValue = fxLeft - fxRight;
				}
				
				isMath = true;
			}
		}
		else if (m_operator == Operator.Mult)
		{
			if (nums)
			{
				if (isIntLeft && isIntRight)
				{
					returnValue = intLeft * intRight;
				}
				else
				{
					returnValue = fxLeft * fxRight;
				}

				isMath = true;
			}
		}
		else if (m_operator == Operator.Div)
		{
			if (nums)
			{
				if (isIntLeft && isIntRight)
				{
					if (intRight == 0)
					{
						Debug.LogError("Cannot use operator " + m_operator + " with a zero right operand");
						returnValue = VoidReturnValue;
						stackTask = StackTask.Error;
						return false;
					}
					returnValue = intLeft / intRight;
				}
				else
				{
					returnValue = fxLeft / fxRight;
				}
				
				isMath = true;
			}
		}
		else
		{
			Debug.LogError("Forgot case: " + m_operator);
			return false;
		}
		
		// The operator matched but the types did not, such as Sub with two strings or Add with two
		// bools.
		if(!isMath)
		{
			returnValue = VoidReturnValue;
			stackTask = StackTask.Error;
			Debug.LogError("Cannot use unary operator " + m_operator + " on type " + (returnValue != null ? returnValue.GetType().ToString() : "null"));
			return false;
		}

		stackTask = StackTask.Normal;
		return true;
	}

	/// <summary>
	/// Prints the operator, then each operand one level deeper.
	/// </summary>
	public override string DebugPrint(int indentLevel)
	{
		return CreateIndent(indentLevel) + "Operator " + m_operator + "\n"
				+ m_operandLeft.DebugPrint(indentLevel + 1) + "\n" 
				+ m_operandRight.DebugPrint(indentLevel + 1);
	}
}
