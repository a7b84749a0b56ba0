/*
 * A unit card that also exposes its serialized Animator for the show and open triggers.
 */
using UnityEngine;

public class RewardUnitCard : UnitCardController
{
	[SerializeField] private Animator m_animator = null;

	public Animator Animator { get { return m_animator; } }
}
