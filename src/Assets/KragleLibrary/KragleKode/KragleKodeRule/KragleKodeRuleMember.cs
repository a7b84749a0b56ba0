/*
 * Folds a value, a dot and a Name into a member-access entity, e.g. a . b.
 */
using System.Collections.Generic;
using UnityEngine;

public class KragleKodeRuleMember : KragleKodeRuleBase
{
	public KragleKodeRuleMember()
	{
	}

	public override bool TryApplyRule(List<KragleEntityBase> entities, int index, out int newStartIndex)
	{
		newStartIndex = index;
		// Three entities must exist from index, and the left side must be an RVal; a dot after a
		// non-value is left for other rules such as the leading-dot literal.
		if (index < entities.Count - 2)
		{
			KragleEntityBase e1 = entities[index];
			KragleEntityBase e2 = entities[index + 1];
			KragleEntityBase e3 = entities[index + 2];

			if (DoesEntityFitCriteria(e2, "Ctrl", ".") && 
				DoesEntityFitCriteria(e1, "RVal") && 
				DoesEntityFitCriteria(e3, "Name"))
			{
				KragleEntityMember member = new KragleEntityMember(e1, (e3 as KragleEntityToken).Token);
				entities[index] = member;

				entities.RemoveRange(index+1, 2);
				
				newStartIndex = index;
				return true;
			}
		}
		
		return false;
	}
}
