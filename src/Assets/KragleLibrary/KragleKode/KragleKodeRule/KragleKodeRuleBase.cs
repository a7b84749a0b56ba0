/*
 * Base for rewrite rules that reduce a flat list of parse entities: each rule checks the list at
 * one index and, on a match, rewrites the matched run in place and returns true. The shared helper
 * tests one entity against a named criterion, mostly one bit of its Tags word, with optional
 * required token text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class KragleKodeRuleBase
{
	//Returns true if the rule is triggered, sets newStartIndex to where we should backtrack to to reassess.
	//Do not run the code if the rule condition is not met.
	public abstract bool TryApplyRule(List<KragleEntityBase> entities, int index, out int newStartIndex);

	protected bool DoesEntityFitCriteria(KragleEntityBase entity, string criteria)
	{
		return DoesEntityFitCriteria(entity, criteria, null);
	}

	protected bool DoesEntityFitCriteria(KragleEntityBase entity, string criteria, string tokenValue)
	{
		// An empty criterion matches anything and a null entity matches only X; X itself matches
		// entities with neither the RVal bit (8) nor the LVal bit (16).
		if (criteria == string.Empty)
			return true;

		if (entity == null)
			return (criteria == "X");

		uint tags = entity.Tags;
		if (criteria == "X")
		{
			return (tags & 24u) == 0;
		}
		else if (criteria == "Key")
		{
			if ((tags & 1u) != 0)
			{
				if (tokenValue != null)
					return (entity is KragleEntityToken && (entity as KragleEntityToken).Token == tokenValue);
				else
					return true;
			}

			return false;

		}
		else if (criteria == "Name")
		{
			return (tags & 2u) != 0;
		}
		else if (criteria == "Int")
		{
			return (tags & 4u) != 0;
		}
		else if (criteria == "RVal")
		{
			return (tags & 8u) != 0;
		}
		else if (criteria == "LVal")
		{
			return (tags & 16u) != 0;
		}
		else if (criteria == "Ctrl")
		{
			// If the Ctrl bit is clear this branch does not return, so the token-text comparison
			// at the end still decides.
			if ((tags & 32u) != 0)
			{
				if (tokenValue != null)
					return (entity is KragleEntityToken && (entity as KragleEntityToken).Token == tokenValue);
				else
					return true;
			}
		}
		else if (criteria == "Func")
		{
			return (tags & 64u) != 0;
		}
		else if (criteria == "Str")
		{
			return (tags & 128u) != 0;
		}
		else if (criteria == "Dec")
		{
			return (tags & 256u) != 0;
		}
		else if (criteria == "Wire")
		{
			return (tags & 512u) != 0;
		}
		else if (criteria == "Node")
		{
			return (tags & 1024u) != 0;
		}
		else if (criteria == "Module")
		{
			return (tags & 2048u) != 0;
		}
		else if (criteria == "If")
		{
			return (tags & 4096u) != 0;
		}
		else if (criteria == "WList")
		{
			return (tags & 8192u) != 0;
		}
		else if (criteria == "Stmt")
		{
			return (tags & 16384u) != 0;
		}
		else if (criteria == "PG")
		{
			return (tags & 32768u) != 0;
		}
		else if (criteria == "CG")
		{
			return (tags & 65536u) != 0;
		}
		else if (criteria == "BG")
		{
			return (tags & 131072u) != 0;
		}		
		else if (criteria == "Lit")
		{
			return (tags & 262144u) != 0;
		}		
		else if (criteria == "Exp")
		{
			return (entity is KragleEntityExpression);
		}

		//Default behaviour
		KragleEntityToken token = entity as KragleEntityToken;
		if (tokenValue != null && token != null)
		{
			return (tokenValue == token.Token);
		}
		return false;
	}

}
