/*
 * Absorbs an assignment that directly follows a Node into that node, one per call; the node stays
 * at index, so it can take the next assignment.
 */
using System.Collections.Generic;
using UnityEngine;

public class KragleKodeRuleNodeValue : KragleKodeRuleBase
{
	public KragleKodeRuleNodeValue()
	{
	}

	public override bool TryApplyRule(List<KragleEntityBase> entities, int index, out int newStartIndex)
	{
		newStartIndex = index;
		if (index < entities.Count - 1)
		{
			KragleEntityBase e1 = entities[index];
			KragleEntityBinaryOperator assign = entities[index+1] as KragleEntityBinaryOperator;
			
			if (DoesEntityFitCriteria(e1, "Node") && 
				assign != null && 
				assign.Operator  == "=")
			{
				KragleEntityNode node = e1 as KragleEntityNode;
				KragleEntityBinaryOperator op = assign;

				if (DoesEntityFitCriteria(op.OperandLeft, "Name"))
				{
					string constName = ((op.OperandLeft as KragleEntityToken).Token);
					// A literal, wire or wire-list value becomes a named connection; this test
					// comes first, so even a kode assignment with such a value is stored as a
					// connection.
					if (DoesEntityFitCriteria(op.OperandRight, "Lit") || 
						DoesEntityFitCriteria(op.OperandRight, "Wire") || 
						DoesEntityFitCriteria(op.OperandRight, "WList"))
					{
						node.Connections.Add(new KeyValuePair<string, KragleEntityBase>(constName, op.OperandRight));
						
						entities.RemoveAt(index+1);
						return true;
					}
					else if (constName == "kode")
					{
						if (DoesEntityFitCriteria(op.OperandRight, "Stmt"))
						{
							node.Kode = op.OperandRight;
							entities.RemoveAt(index+1);
							return true;
						}
						else
						{
							Debug.LogError("kode not assigned to a statement");
						}
					}
					else
					{
						Debug.LogError("An assign after a node, but somehow still cannot be absorbed?");
					}
				}
			}
		}
		
		return false;
	}
}
