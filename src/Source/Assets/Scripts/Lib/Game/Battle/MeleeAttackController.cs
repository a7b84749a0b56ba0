/*
 * Moves the attacker group for a melee strike, blending it each frame between its lifted start and
 * a strike point beside the defender.
 */
using UnityEngine;


public class MeleeAttackController : BaseAttackController
{
  [HideInInspector] public float          AnimatableAttackerGroupTween = 0.0f;

  [SerializeField]  private float         m_attackerDistanceFromDefender = 1.0f;

  protected override void SetupAttack(BaseAttackController.AttackParameters attackParams)
  {
    base.SetupAttack(attackParams);

    Vector3 direction = m_attackerLiftedStartPos - m_defenderLiftedStartPos;
    // The strike point lies on the line from the defender toward the attacker, at the configured
    // distance from the defender.
    m_attackerLiftedStrikePos = m_defenderLiftedStartPos + (direction.normalized * m_attackerDistanceFromDefender);
  }

  protected override void LateUpdate()
  {
    base.LateUpdate();

    // Update the positions..
    Vector3 posAttackHolder = Vector3.Lerp(m_attackerLiftedStartPos, m_attackerLiftedStrikePos, AnimatableAttackerGroupTween);

    m_attackerGroup.localPosition = posAttackHolder;
  }
}
