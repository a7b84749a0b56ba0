/*
 * Builds function calls: a Name or a member-access entity followed by a PG group becomes one call
 * entity that takes the group as its arguments.
 */
using System.Collections.Generic;
using UnityEngine;

public class KragleKodeRuleFunction : KragleKodeRuleBase
{
	public KragleKodeRuleFunction()
	{
	}

	public override bool TryApplyRule(List<KragleEntityBase> entities, int index, out int newStartIndex)
	{
		newStartIndex = index;
		if (index < entities.Count-1)
		{
			KragleEntityBase e1 = entities[index];
			KragleEntityBase e2 = entities[index + 1];
			
			if (DoesEntityFitCriteria(e1, "Name") && DoesEntityFitCriteria(e2, "PG"))
			{
				KragleEntityFunctionCall functionCall = new KragleEntityFunctionCall((e1 as KragleEntityToken).Token, e2 as KragleEntityExpression);
				entities[index] = functionCall;
				
				entities.RemoveRange(index+1, 1);
				return true;
			}
			else if (e1 is KragleEntityMember && DoesEntityFitCriteria(e2, "PG"))
			{
				KragleEntityMember member = e1 as KragleEntityMember;
				
				KragleEntityFunctionCall functionCall = new KragleEntityFunctionCall(member.Name, e2 as KragleEntityExpression);
				functionCall.Target = member.Target;

				entities[index] = functionCall;
				
				entities.RemoveRange(index+1, 1);
				return true;

			}
		}

		return false;
	}
}
