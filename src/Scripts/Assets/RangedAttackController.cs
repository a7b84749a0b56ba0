/*
 * Aims and moves the projectile for a ranged attack. SetupAttack turns the projectile group to
 * face from attacker to defender, and each LateUpdate places it between the start and end points
 * according to a tween value set from outside.
 */
using UnityEngine;

public class RangedAttackController : BaseAttackController
{
    [SerializeField]
    private Transform m_projectileGroup;

    [SerializeField]
    private Transform m_projectileStartPoint;

    [SerializeField]
    private Transform m_projectileEndPoint;

	[HideInInspector]
	public float AnimatableProjectileGroupTween;

    protected override void SetupAttack(AttackParameters attackParams)
    {
        base.SetupAttack(attackParams);

        Vector3 projectileVector = m_defenderLiftedStartPos - m_attackerLiftedStartPos;
        // Z is zeroed so the rotation stays in the XY plane, with local up pointing at the
        // defender.
        m_projectileGroup.localRotation = Quaternion.FromToRotation(Vector3.up, projectileVector.ChangeZ(0.0f));
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        // Move the projectile along the start and end points
        Vector3 projectilePos = Vector3.Lerp(m_projectileStartPoint.position, 
                                             m_projectileEndPoint.position, 
                                             AnimatableProjectileGroupTween);

        m_projectileGroup.position = projectilePos;
    }
}
