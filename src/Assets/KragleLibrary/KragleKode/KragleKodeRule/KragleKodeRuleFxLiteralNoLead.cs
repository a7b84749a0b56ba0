/*
 * Turns a dot followed by an integer into a decimal literal with a leading zero, e.g. . 5 gives
 * 0.5, tagged RVal, Dec and Lit.
 */
using System.Collections.Generic;

public class KragleKodeRuleFxLiteralNoLead : KragleKodeRuleFlex
{
	public KragleKodeRuleFxLiteralNoLead() : base(CreatePrefixOperator, 
	                                              "Ctrl", ".", 
	                                              "Int", null)
	{		
	}

	public override bool TryApplyRule(List<KragleEntityBase> entities, int index, out int newStartIndex)
	{
		newStartIndex = index;

		// After an RVal the dot belongs to that value, as in 3 . 14 or a member access, so the
		// rule declines.
		if (index > 0 && index < entities.Count && DoesEntityFitCriteria(entities[index-1], "RVal"))
			return false;

		return base.TryApplyRule(entities, index, out newStartIndex);
	}
	
	private static KragleEntityBase CreatePrefixOperator(KragleEntityBase[] inputs)
	{
		KragleEntityToken int1 = inputs[1] as KragleEntityToken;
		KragleEntityToken newLit = new KragleEntityToken("0." + int1.Token);
		newLit.Tags = 8u | 256u | 262144u;
		return newLit;
	}
}
