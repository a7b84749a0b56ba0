/*
 * Non-blocking task that pops a damage number over a unit card and starts an AP collect effect. It
 * is marked done when the number effect finishes, or at once when there is no card or nothing to
 * show. An attack task can call SetAttackParams before Start to set direction, crit, tier,
 * effectiveness and type. Without that call, or the DamageType setter, the type stays None and no
 * number appears.
 */
using UnityEngine;

public class VisualTaskDamageNumber : AbstractVisualTask
{
	private uint m_unitId;
	private int m_damage;
	private int m_streakTier;
	private bool m_isCrit;
	private TypeEffectiveness m_effectiveness;
	private DamageType m_damageType;

	private Vector3 m_attackDirection;
	private Transform m_spawnTarget;
	
	public VisualTaskDamageNumber(uint unitId, int damage)
		: base()
	{
		m_unitId = unitId;
		m_damage = damage;
		// Non-blocking, so later queued tasks need not wait for the number to finish.
		m_blocking = false;
		
		m_streakTier = -1;
		m_isCrit = false;
		m_effectiveness = TypeEffectiveness.Normal;
		m_attackDirection = Vector3.zero;
		m_damageType = DamageType.None;
	}
	
	public uint TargetUnitId
	{
		get { return m_unitId; }
	}
	
	public int Damage
	{
		get { return m_damage; }
	}
	
	public DamageType DamageType
	{
		get { return m_damageType; }
		set{ m_damageType = value; }
	}
	
	public override bool CanWorkAlongsideTask(AbstractVisualTask otherVisualTask)
	{
		
		return true;
	}
	
	public void SetAttackParams(Vector3 direction,
		bool crit, int tier, TypeEffectiveness effectiveness, DamageType damageType)
	{
		m_attackDirection = direction;
		m_isCrit = crit;
		m_streakTier = tier;
		m_effectiveness = effectiveness;
		m_damageType = damageType;
	}
	
	public void SetSpawnTarget(Transform spawnTarget)
	{
		m_spawnTarget = spawnTarget;
	}
	
	public override void Start()
	{
		UnitCard unitCard = this.SimulationMaster.GameBoard.GetUnitCard(m_unitId);
		if(unitCard != null)
		{
			// Zero damage and untyped or true damage show no number.
			if(m_damage != 0 && m_damageType != DamageType.None && m_damageType != DamageType.True)
			{
				DamageNumberEffect dmgNum = m_simulationMaster.EffectFactory.CreateNewEffect<DamageNumberEffect>("DamageNumberEffect");
				dmgNum.OnEffectFinished += this.OnDone;
				// A zero vector means no direction was set: the number goes down for player cards
				// and up for others.
				if(m_attackDirection == Vector3.zero)
				{
					m_attackDirection = new Vector3(0.0f, unitCard.IsPlayerUnit ? -1 : 1, 0.0f);
				}
				// The shown value is scaled against effectiveness, for example raw 10 gives 20
				// when NotEffective and 5 when SuperEffective, and raw 7 gives 3 by integer
				// division. SetDamage gets both the scaled and the raw value.
				int traitedDamage = m_damage;
				if(m_effectiveness == TypeEffectiveness.NotEffective)
					traitedDamage *= 2;
				else if(m_effectiveness == TypeEffectiveness.SuperEffective)
					traitedDamage /= 2;

				dmgNum.SetDamage(traitedDamage, m_damage);
				dmgNum.SetCrit(m_isCrit);
				dmgNum.SetTierLevel(m_streakTier);
				dmgNum.SetEffectiveness(m_effectiveness);
				dmgNum.SetDamageType(m_damageType);
				dmgNum.SetDirection(m_attackDirection, false);
				dmgNum.PositionOverCard(unitCard);
				// The spawn target overrides the placement done by PositionOverCard.
				if(m_spawnTarget != null)
				{
					dmgNum.transform.position = m_spawnTarget.position;
					dmgNum.transform.rotation = m_spawnTarget.rotation;
				}
				// The task doesn't wait for the AP effect. The effect is parented to the UI
				// effects camera at local z 1.
				APCollectEffect ap_collect = m_simulationMaster.EffectFactory.CreateNewEffect<APCollectEffect>("APCollectEffect");
				ap_collect.SetSource(unitCard.transform.localPosition);
				ap_collect.transform.SetParent(m_simulationMaster.UIEffectsCamera.transform, false);
				ap_collect.transform.localPosition = new Vector3(0f, 0f, 1f);
			}
			else
			{
				MarkDone();
			}
		}
		else
		{
			MarkDone();
		}
	}
	
	private void OnDone()
	{
		MarkDone();
	}
}
