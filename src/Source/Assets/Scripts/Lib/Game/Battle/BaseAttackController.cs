/*
 * Plays one attack between two unit cards as a timed coroutine. PlayAttack runs the setup, sets
 * the Animator parameters and fires the Attack trigger, then waits m_impactTime. It then applies
 * the impact, waits for the rest of m_attackDuration and releases the tweens. While the attack
 * runs, LateUpdate evaluates each held tween's host stack every frame, after the Animator has
 * moved the group transforms. SimulationMaster must be assigned before PlayAttack, and the fields
 * hold the state of one attack at a time.
 */
using System.Collections;
using UnityEngine;

public abstract class BaseAttackController : MonoBehaviour
{
  public class AttackParameters
  {
    public UnitCard           AttackerCard;
    public UnitCard           DefenderCard;
    public BattleEvent        VisualDamageEvent;
    public BattleEvent        VisualHealthEvent;
    public TypeEffectiveness  Effectiveness;
    public DamageType         DamageType;
    public bool               DoCameraZooms;
    public bool               Hit;
    public uint               TotalDamage;
    public int                StreakTier;
    public bool               FullCritEffects;
  }

  protected const string AnimatorTriggerAttack      = "Attack";
  protected const string AnimatorParamHit           = "Hit";
  protected const string AnimatorParamStreakTier    = "StreakTier";
  protected const string AnimatorParamFullCrit      = "FullCritEffects";

  [SerializeField]  protected Transform m_attackerGroup;
  [SerializeField]  protected Transform m_defenderGroup;
  /// <summary>
  /// Seconds from the Attack trigger until DoImpact runs.
  /// </summary>
  [SerializeField]  protected float     m_impactTime = 0.4f;
  /// <summary>
  /// Total length of the attack in seconds. For example, 0.8 with an impact time of 0.4 gives 0.4 s
  /// before the impact and 0.4 s after it.
  /// </summary>
  [SerializeField]  protected float     m_attackDuration = 0.8f;
  [SerializeField]  protected float     m_impactShakeIntensity = 1.0f;

  protected SimulationMaster          m_simulationMaster = null;
  protected Animator                  m_animator = null;
  protected AttackParameters          m_attackParams = null;
  protected UnitCard.TweenController  m_attackerTween = null;
  protected UnitCard.TweenController  m_defenderTween = null;

  /// <summary>
  /// Card positions moved onto the active-card z layer, in the space of the attacker group's
  /// parent. The strike position starts equal to the start position, and subclasses may change it.
  /// </summary>
  protected Vector3 m_attackerLiftedStartPos;
  protected Vector3 m_attackerLiftedStrikePos;
  protected Vector3 m_defenderLiftedStartPos;

  public SimulationMaster SimulationMaster { get { return m_simulationMaster; } set { m_simulationMaster = value; } }

  protected virtual void Awake()
  {
    m_animator = GetComponent<Animator>();
  }

  public Coroutine PlayAttack(AttackParameters attackParams)
  {
    return StartCoroutine(RunAttack(attackParams));
  }

  protected virtual void SetupAttack(AttackParameters attackParams)
  {
    // Kept in a field because DoImpact reads these parameters later in the coroutine.
    m_attackParams = attackParams;

    m_attackerLiftedStartPos = LiftedLocalPosition(attackParams.AttackerCard);
    m_defenderLiftedStartPos = LiftedLocalPosition(attackParams.DefenderCard);
    m_attackerLiftedStrikePos = m_attackerLiftedStartPos;

    m_attackerGroup.localPosition = m_attackerLiftedStartPos;
    m_defenderGroup.localPosition = m_defenderLiftedStartPos;

    // The controllers are held until ReleaseTweens, so LateUpdate can evaluate their hosts on
    // every frame of the attack.
    m_attackerTween = attackParams.AttackerCard.CreateTweenController();
    m_attackerTween.VoodooDollTransform = m_attackerGroup;
    m_attackerTween.TweenValue = 1.0f;

    m_defenderTween = attackParams.DefenderCard.CreateTweenController();
    m_defenderTween.VoodooDollTransform = m_defenderGroup;
    m_defenderTween.TweenValue = 1.0f;
  }

  private Vector3 LiftedLocalPosition(UnitCard card)
  {
    Vector3 worldPos = m_simulationMaster.GameBoard.MoveLocalPointToZLayer(card.transform.localPosition, GameBoardVisual.LayerActiveUnitCard);
    // Both cards are converted into the attacker group's parent space. The defender group
    // therefore needs the same parent for its local position to match.
    return m_attackerGroup.parent.InverseTransformPoint(worldPos);
  }

  private IEnumerator RunAttack(AttackParameters attackParams)
  {
    SetupAttack(attackParams);

    // Parameters are set before the trigger, so the transition it fires reads this attack's
    // values.
    m_animator.SetInteger(AnimatorParamStreakTier, attackParams.StreakTier);
    m_animator.SetBool(AnimatorParamHit, attackParams.Hit);
    m_animator.SetBool(AnimatorParamFullCrit, attackParams.FullCritEffects);
    m_animator.SetTrigger(AnimatorTriggerAttack);

    yield return new WaitForSeconds(m_impactTime);

    DoImpact();

    // Mathf.Max stops the second wait from going negative when m_impactTime is longer than
    // m_attackDuration.
    yield return new WaitForSeconds(Mathf.Max(0.0f, m_attackDuration - m_impactTime));

    ReleaseTweens();
    m_attackParams = null;
  }

  protected virtual void DoImpact()
  {
    UnitCard defender = m_attackParams.DefenderCard;

    if (m_attackParams.Hit)
    {
      Vector3 direction = (defender.transform.position - m_attackParams.AttackerCard.transform.position).normalized;
      defender.DoImpact(direction, m_attackParams.FullCritEffects);
      // Shake strength grows by one per streak tier. For example, a base of 1.0 at tier 2 shakes
      // at 3.0.
      m_simulationMaster.BattleUI.CameraShaker.PlayShakeWithIntensity(m_impactShakeIntensity + m_attackParams.StreakTier);

      if (m_attackParams.FullCritEffects)
      {
        m_simulationMaster.EnvironmentController.PlayCrit();
      }
    }

    // The damage number and the health update do not depend on Hit, so a miss still shows them
    // when these events are supplied.
    if (m_attackParams.VisualDamageEvent != null)
    {
      VisualTaskDamageNumber damageTask = new VisualTaskDamageNumber(defender.UnitId, (int)m_attackParams.TotalDamage);
      damageTask.DamageType = m_attackParams.DamageType;
      m_simulationMaster.EnqueueVisualTask(damageTask);
    }

    if (m_attackParams.VisualHealthEvent != null)
    {
      BattleEvent be = m_attackParams.VisualHealthEvent;
      defender.UpdateHealth(be.UnitHealthChanged_NewHealth, be.UnitHealthChanged_NewArmor, be.UnitHealthChanged_NewBarrier);
    }
  }

  private void ReleaseTweens()
  {
    // Each controller is released once and then set to null. Calling this again does nothing, and
    // LateUpdate stops evaluating the controller.
    if (m_attackerTween != null)
    {
      m_attackerTween.Release();
      m_attackerTween = null;
    }

    if (m_defenderTween != null)
    {
      m_defenderTween.Release();
      m_defenderTween = null;
    }
  }

  protected virtual void LateUpdate()
  {
    if (m_attackerTween != null && m_attackerTween.Host != null)
    {
      m_attackerTween.Host.EvaluateTweenStack();
    }

    if (m_defenderTween != null && m_defenderTween.Host != null)
    {
      m_defenderTween.Host.EvaluateTweenStack();
    }
  }
}
