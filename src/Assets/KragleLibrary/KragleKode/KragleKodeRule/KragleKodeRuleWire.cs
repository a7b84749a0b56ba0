/*
 * Turns @ followed by a Name, and optionally a dot and a second Name, into one wire token tagged
 * Wire and RVal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class KragleKodeRuleWire : KragleKodeRuleBase
{
	public KragleKodeRuleWire()
	{
	}

	public override bool TryApplyRule(List<KragleEntityBase> entities, int index, out int newStartIndex)
	{
		newStartIndex = index;
		if (index < entities.Count-1)
		{
			KragleEntityBase e1 = entities[index];
			KragleEntityBase e2 = entities[index + 1];

			KragleEntityBase e3 = null;
			KragleEntityBase e4 = null;

			// The dotted form is examined only when four entities exist from index; otherwise e3
			// and e4 stay null.
			if (index < entities.Count - 3)
			{
				e3 = entities[index + 2];
				e4 = entities[index + 3];
			}
			
			string wireName = null;
			if (DoesEntityFitCriteria(e1, "Ctrl", "@") && 
				DoesEntityFitCriteria(e2, "Name"))
			{
				wireName = (e2 as KragleEntityToken).Token;
				// E.g. [@, a, ., b] becomes the token a.b with three entities removed, while [@,
				// a] removes just one.
				if (e3 != null && e4 != null && DoesEntityFitCriteria(e3, "Ctrl", ".") && DoesEntityFitCriteria(e4, "Name"))
				{
					wireName += "." + (e4 as KragleEntityToken).Token;
					entities.RemoveRange(index+1, 3);
				}
				else
				{
					entities.RemoveRange(index+1, 1);
				}
			}
			
			if (!String.IsNullOrEmpty(wireName))
			{
				KragleEntityToken entityWire = new KragleEntityToken(wireName);
				entityWire.Tags = 512u | 8u;
				entities[index] = entityWire;

				return true;
			}
		}

		return false;
	}
}
