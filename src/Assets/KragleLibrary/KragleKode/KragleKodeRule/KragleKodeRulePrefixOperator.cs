/*
 * Folds the given operator as a Ctrl token, followed by an operand of the given criterion, into a
 * unary-operator entity.
 */
using System.Collections.Generic;
using UnityEngine;

public class KragleKodeRulePrefixOperator : KragleKodeRuleFlex
{
	private bool m_allowPrecedingRVal;

	public KragleKodeRulePrefixOperator(string op, string operand, bool allowPrecedingRVal) : base(CreatePrefixOperator, "Ctrl", op, operand, null)
	{		
		m_allowPrecedingRVal = allowPrecedingRVal;
	}
	
	public override bool TryApplyRule(List<KragleEntityBase> entities, int index, out int newStartIndex)
	{
		newStartIndex = index;

		// When preceding RVals are not allowed, an operator after a value is left alone, so in a -
		// b the minus stays for the binary rule while a lone -b becomes unary.
		if (!m_allowPrecedingRVal && index > 0 && DoesEntityFitCriteria(entities[index-1], "RVal"))
			return false;

		return base.TryApplyRule(entities, index, out newStartIndex);
	}

	private static KragleEntityBase CreatePrefixOperator(KragleEntityBase[] inputs)
	{
		KragleEntityToken op = inputs[0] as KragleEntityToken;
		KragleEntityBase operand = inputs[1];		
		KragleEntityUnaryOperator expr = new KragleEntityUnaryOperator(op.Token, operand);
		return expr;
	}
}
