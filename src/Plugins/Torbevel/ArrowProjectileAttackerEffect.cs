/*
 * Special effect whose arrow-shooting hook does nothing.
 */
using UnityEngine;

public class ArrowProjectileAttackerEffect : SpecialEffectBase
{

	public void ShootArrow()
	{
	}
}
