/*
 * Generic fixed-length pattern rule: pairs of criterion and token text are matched against
 * consecutive entities from index, and a match collapses into the single entity the handler
 * delegate builds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class KragleKodeRuleFlex : KragleKodeRuleBase
{
	public delegate KragleEntityBase CreateEntity(KragleEntityBase[] entities);

	private string[] m_masks;
	private string[] m_specifics;

	private CreateEntity m_handler;
	
	/// <summary>
	/// rules is read in pairs of criterion and required token text or null; a trailing odd item is
	/// ignored.
	/// </summary>
	public KragleKodeRuleFlex(CreateEntity handler, params object[] rules)
	{
		m_handler = handler;
		m_masks = new string[rules.Length/2];
		m_specifics = new string[rules.Length/2];

		for (int i = 0; i < rules.Length/2; i++)
		{
			m_masks[i] = (string)rules[2*i];
			m_specifics[i] = (string)rules[2*i+1];
		}
	}
	
	public override bool TryApplyRule(List<KragleEntityBase> entities, int index, out int newStartIndex)
	{
		newStartIndex = index;
		if (index + m_masks.Length <= entities.Count)
		{
			bool success = true;
			for (int i = 0; i < m_masks.Length && success; i++)
			{
				success &= DoesEntityFitCriteria(entities[index+i], m_masks[i], m_specifics[i]);
			}
			
			if (success)
			{
				KragleEntityBase[] subEntities = new KragleEntityBase[m_masks.Length];
				for (int i = 0; i < m_masks.Length; i++)
				{
					subEntities[i] = entities[index+i];
				}
				
				KragleEntityBase newEntity = m_handler(subEntities);
				
				if (m_masks.Length > 1)
				{
					// The first slot is overwritten rather than removed, so three matched entities
					// at index 2 leave the result at 2 and the list two shorter.
					entities.RemoveRange(index+1, m_masks.Length-1);
				}
				
				entities[index] = newEntity;
				return true;
			}
		}
		
		return false;		
	}
}
