/*
 * On each Reconstruct, gives an optional dummy root a random Z rotation between the two angles;
 * PlayCrit triggers a crit animation when an Animator is present.
 */
using UnityEngine;

public class AttackHitEffect : SpecialEffectBase
{

	[UnityEngine.SerializeField]
	private float m_minAngle;

	[UnityEngine.SerializeField]
	private float m_maxAngle;

	[UnityEngine.SerializeField]
	private UnityEngine.Transform m_dummyRoot;

	private UnityEngine.Animator m_animator;

	protected override void Awake()
	{
		base.Awake();
		m_animator = base.GetComponent<UnityEngine.Animator>();
	}

	public override void Reconstruct()
	{
		base.Reconstruct();
		if (m_dummyRoot != null)
		{
			float angle = UnityEngine.Random.Range(m_minAngle, m_maxAngle);
			// A negative angle about -Z equals the positive angle about +Z.
			m_dummyRoot.transform.localRotation = UnityEngine.Quaternion.AngleAxis(-angle, new UnityEngine.Vector3(0f, 0f, -1f));
		}
	}

	public void PlayCrit()
	{
		if (m_animator != null)
		{
			m_animator.SetTrigger("DoCrit");
		}
	}
}
