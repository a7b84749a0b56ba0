/*
 * Fires the Animator's DoLand trigger when one is attached, or ends the effect early.
 */
using UnityEngine;

public class ThrownEffect : SpecialEffectBase
{
	public void DoLand()
	{
        Animator animator = GetComponent<Animator>();

        if ( animator != null )
            animator.SetTrigger("DoLand");
	}
	
	public void FinishEarly()
	{
		finishEffect();
	}
}
