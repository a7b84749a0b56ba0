/*
 * Turns fire followed by a binary-operator entity whose left operand is a Name into a fire entity,
 * using that name as the wire and the right operand as the value.
 */
using System.Collections.Generic;

public class KragleKodeRuleFireValue : KragleKodeRuleBase
{
	
	public KragleKodeRuleFireValue()
	{
	}
	
	public override bool TryApplyRule(List<KragleEntityBase> entities, int index, out int newStartIndex)
	{
		newStartIndex = index;
		// Two entities must exist from index; e.g. [fire, (x = 5)] becomes one fire entity for x
		// carrying 5.
		if (index < entities.Count-1)
		{
			KragleEntityBase e1 = entities[index];
			KragleEntityBinaryOperator op = entities[index+1] as KragleEntityBinaryOperator;
			
			if (DoesEntityFitCriteria(e1, "Key", KragleKodeKeywords.Fire) && op != null && DoesEntityFitCriteria(op.OperandLeft, "Name"))
			{
				KragleEntityToken wire = op.OperandLeft as KragleEntityToken;
				KragleEntityFireWire fire = new KragleEntityFireWire(wire.Token, op.OperandRight);
				
				entities[index] = fire;
				
				entities.RemoveAt(index+1);
				return true;
			}
		}
		
		return false;
	}
}
