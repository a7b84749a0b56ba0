/*
 * Deletes comma and semicolon Ctrl tokens from the entity list.
 */
using System;
using System.Collections.Generic;

public class KragleKodeRuleComma : KragleKodeRuleBase
{
	
	public KragleKodeRuleComma()
	{
	}
	
	public override bool TryApplyRule(List<KragleEntityBase> entities, int index, out int newStartIndex)
	{
		newStartIndex = index;
		if (index < entities.Count)
		{
			KragleEntityBase e1 = entities[index];
			
			if (DoesEntityFitCriteria(e1, "Ctrl", ",") || 
			    DoesEntityFitCriteria(e1, "Ctrl", ";"))
			{
				entities.RemoveAt(index);
				
				// Backtracking by one lets the entity before the removed separator be checked
				// again against the one now beside it; at index 0 this yields -1.
				newStartIndex = index-1;
				return true;				
			}
		}
		
		return false;
	}
}
