/*
 * Sets up a generic hit effect from data. The animator's StreakTier is set from streakTier, or to
 * -1 when it is missing. The impact spray is turned to sprayAngle only when rotateSpray is true.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamagedGenericEffect : SpecialEffectBase {
	[SerializeField] private Transform m_impactSprayRoot;
	
	Animator m_animator;
	
	protected override void Awake() {
		base.Awake();
		
		m_animator = GetComponent<Animator>();
	}
	
	public override void LoadFromData(Dictionary<string, object> data) {
		base.LoadFromData(data);
		
		int streakTier;
		if (JSONUtil.TryGetIntFromJSON(data,
									   "streakTier",
									   out streakTier) == false) {
			streakTier = -1; // No streak tier.
		}
		
		m_animator.SetInteger("StreakTier", streakTier);
		
		// Clearing the rotation first stops an angle from an earlier load carrying over when this
		// data asks for no rotation.
		m_impactSprayRoot.localRotation = Quaternion.identity;
		bool rotateSpray;
		float sprayAngle;
		if (JSONUtil.TryGetBoolFromJSON(data, "rotateSpray", out rotateSpray) &&
			rotateSpray == true &&
			JSONUtil.TryGetFloatFromJSON(data, "sprayAngle", out sprayAngle)) {
            // 180 degrees are added unless m_isRotated is set, so sprayAngle 30 gives z 210.
            m_impactSprayRoot.localRotation = Quaternion.Euler(0, 0, sprayAngle + (m_isRotated ? 0 : 180));
        }
	}
}
