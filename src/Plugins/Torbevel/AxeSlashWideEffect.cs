/*
 * Lets callers move the effect's target marker to a world position.
 */
using UnityEngine;

public class AxeSlashWideEffect : SpecialEffectBase
{

	[UnityEngine.SerializeField]
	private UnityEngine.Transform m_targetLocation;

	public void SetTargetLocation(UnityEngine.Vector3 worldPosition)
	{
		m_targetLocation.position = worldPosition;
	}
}
