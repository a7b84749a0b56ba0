/*
 * Joins an integer literal, a dot and another integer literal into one decimal literal token.
 */
using System.Collections.Generic;

public class KragleKodeRuleFxLiteral : KragleKodeRuleBase
{
	
	public KragleKodeRuleFxLiteral()
	{
	}
	
	public override bool TryApplyRule(List<KragleEntityBase> entities, int index, out int newStartIndex)
	{
		newStartIndex = index;
		// Three entities must exist from index.
		if (index < entities.Count-2)
		{
			KragleEntityBase e1 = entities[index];
			KragleEntityBase e2 = entities[index+1];
			KragleEntityBase e3 = entities[index+2];
			
			if (DoesEntityFitCriteria(e1, "Int") && 
				DoesEntityFitCriteria(e1, "Lit") && 
				DoesEntityFitCriteria(e2, "Ctrl", ".") && 
				DoesEntityFitCriteria(e3, "Int") && 
				DoesEntityFitCriteria(e3, "Lit"))
			{
				KragleEntityToken int1 = e1 as KragleEntityToken;
				KragleEntityToken int2 = e3 as KragleEntityToken;
				// The joined text keeps both digit strings, e.g. 3 . 14 gives 3.14, and the new
				// token is tagged RVal, Dec and Lit, so rules that take values or literals accept
				// it.
				KragleEntityToken newLit = new KragleEntityToken(int1.Token + '.' + int2.Token);
				newLit.Tags = 8u | 256u | 262144u;
				entities[index] = newLit;
				
				entities.RemoveRange(index+1, 2);
				return true;				
			}
		}
		
		return false;
	}
}
