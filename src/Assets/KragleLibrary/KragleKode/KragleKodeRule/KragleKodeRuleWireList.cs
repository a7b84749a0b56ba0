/*
 * Turns @ followed by a BG group into a wire-list entity, taking each element of the group as one
 * wire name.
 */
using System.Collections.Generic;
using UnityEngine;

public class KragleKodeRuleWireList : KragleKodeRuleBase
{
	public KragleKodeRuleWireList()
	{
	}
	
	public override bool TryApplyRule(List<KragleEntityBase> entities, int index, out int newStartIndex)
	{
		newStartIndex = index;
		if (index < entities.Count-1)
		{
			KragleEntityBase curly = entities[index];
			KragleEntityBase brackGroupIn = entities[index+1];
			
			if (DoesEntityFitCriteria(curly, "Ctrl", "@") && 
			    DoesEntityFitCriteria(brackGroupIn, "BG"))
			{
				KragleEntityExpression brackGroup = brackGroupIn as KragleEntityExpression;
				if (brackGroup != null)
				{
					KragleEntityWireList list = new KragleEntityWireList();
					
					for (int i = 0; i < brackGroup.Elements.Count; i++)
					{
						KragleEntityBase element = brackGroup.Elements[i];
						KragleEntityMember mem = element as KragleEntityMember;
						
						// An element may be a Name, taken as is, or a member whose target is a
						// Name, taken as target.name; e.g. a and b.c give the wires a and b.c.
						if (DoesEntityFitCriteria(element, "Name"))
						{
							list.Wires.Add((element as KragleEntityToken).Token);
						}
						else if (mem != null && DoesEntityFitCriteria(mem.Target, "Name"))
						{
							list.Wires.Add((mem.Target as KragleEntityToken).Token + "." + mem.Name);
						}
						else
						{
							// Any other element rejects the whole group and leaves the list
							// unchanged; an empty group yields an empty wire list.
							return false;
						}
					}
					
					entities[index] = list;
					entities.RemoveAt(index+1);
					return true;				
				}
			}
		}
		
		return false;
	}
}
