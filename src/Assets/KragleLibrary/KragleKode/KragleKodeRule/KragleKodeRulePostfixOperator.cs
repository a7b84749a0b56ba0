/*
 * Folds an operand of the given criterion followed by the given operator as a Ctrl token into a
 * unary-operator entity, e.g. x ++.
 */
using UnityEngine;

public class KragleKodeRulePostfixOperator : KragleKodeRuleFlex
{
	public KragleKodeRulePostfixOperator(string operand, string op) : base(CreatePostfixOperator, operand, null, "Ctrl", op)
	{
	}
	
	private static KragleEntityBase CreatePostfixOperator(KragleEntityBase[] inputs)
	{
		KragleEntityBase operand = inputs[0];
		KragleEntityToken op = inputs[1] as KragleEntityToken;		
		KragleEntityUnaryOperator expr = new KragleEntityUnaryOperator(op.Token, operand);
		return expr;
	}
}
