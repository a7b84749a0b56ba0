/*
 * Matches a left operand, the given operator as a Ctrl token and a right operand, and folds the
 * three into one binary-operator entity, e.g. a * b.
 */
using UnityEngine;

public class KragleKodeRuleBinaryOperator : KragleKodeRuleFlex
{
	public KragleKodeRuleBinaryOperator(string left, string op, string right) : base(CreateBinaryOperator, left, null, "Ctrl", op, right, null)
	{
	}
	
	private static KragleEntityBase CreateBinaryOperator(KragleEntityBase[] inputs)
	{
		KragleEntityBase left = inputs[0];
		KragleEntityToken op = inputs[1] as KragleEntityToken;		
		KragleEntityBase right = inputs[2];
		KragleEntityBinaryOperator expr = new KragleEntityBinaryOperator(op.Token, left, right);
		return expr;
	}
}
