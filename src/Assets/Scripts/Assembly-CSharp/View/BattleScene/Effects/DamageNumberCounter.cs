/*
 * Shows a floating damage total over a target card that counts up with each hit. SetupEffect
 * places and colours the label. Each AddDamageFromHit sets the range to count across and fires the
 * animator. LateUpdate turns the range and m_animatableDamageCounterTween into the shown number.
 * DoFinish ends the animation and can spawn an element bonus effect. Reconstruct clears the
 * counters between uses.
 */
using UnityEngine;
using TMPro;

public class DamageNumberCounter : SpecialEffectBase {
	#region Properties
	[SerializeField] private TextMeshPro m_damageLabel;
	[SerializeField] private Material[] m_streakTierTextMaterials;
	[SerializeField] private Material m_normalTextMaterial;
	
	private Animator m_animator;
	
	private int m_damageStartNumber;
	private int m_damageEndNumber;
	private int m_totalDamage;
	/// <summary>
	/// Last value written to the label, so the text is only reassigned when the number changes.
	/// </summary>
	private int m_lastShownDamage;
	
	private DamageType m_damageType;
	private TypeEffectiveness m_typeEffectiveness;
	
	[SerializeField] private float m_damageCounterYOffset = 0.4f;
	
	/// <summary>
	/// Read only in LateUpdate and never written in this class. At its default of 1 the label shows
	/// the end number.
	/// </summary>
	[SerializeField] [HideInInspector] private float m_animatableDamageCounterTween = 1.0f;
	#endregion
	
	#region Accessors
	public DamageType DamageType {
		get { return m_damageType; }
		set { m_damageType = value; }
	}
	
	public TypeEffectiveness TypeEffectiveness {
		get { return m_typeEffectiveness; }
		set { m_typeEffectiveness = value; }
	}
	#endregion
	
	#region MonoBehavior Functions
	protected override void Awake() {
		base.Awake();
		
		m_animator = GetComponent<Animator>();
	}
	#endregion
	
	#region SpecialEffectBase Functions
	override public void Reconstruct() {
		base.Reconstruct();
		
		m_totalDamage = 0;
		m_damageStartNumber = 0;
		m_damageEndNumber = 0;
		m_lastShownDamage = 0;
		
		m_damageLabel.text = string.Empty;
	}
	#endregion
	
	#region Public Functions
	public void SetupEffect(UnitCard targetCard,
							int tier,
							DamageType damageType) {
		// The effectiveness is worked out from the damage type and the target's unit type, and
		// stored for DoFinish.
		TypeEffectiveness typeEffectiveness = BattleConstants.GetTypeEffectiveness(damageType,
																				   targetCard.UnitType);
		
		m_targetCard = targetCard;
		m_damageType = damageType;
		m_typeEffectiveness = typeEffectiveness;
		
		// Passing false keeps the local values set below, so they are relative to the game board.
		transform.SetParent(m_simulationMaster.GameBoard.transform, false);
		
		SetTier(tier);
		
		// The target's local position, flattened to z 0, is moved to the -1.2 z layer on the
		// board.
		Vector3 damageCounterSpawnPoint = m_simulationMaster.GameBoard.MoveLocalPointToZLayer(
													targetCard.transform.localPosition.ChangeZ(0.0f),
													-1.2f);
		
		// The label sits above player units and below enemy units by m_damageCounterYOffset.
		if (targetCard.IsPlayerUnit == true) {
			damageCounterSpawnPoint.y += m_damageCounterYOffset;
		}
		else {
			damageCounterSpawnPoint.y -= m_damageCounterYOffset;
		}

		transform.localPosition = damageCounterSpawnPoint;
	}
	
	public void SetTier(int tier) {
		// Any tier outside the array, such as -1, uses the normal material.
		if (tier >= 0 && tier < m_streakTierTextMaterials.Length) {
			Material tierMaterial = m_streakTierTextMaterials[tier];
			
			m_damageLabel.fontMaterial = tierMaterial;
		}
		else {
			m_damageLabel.fontMaterial = m_normalTextMaterial;
		}
	}
	
	/// <summary>
	/// Counts from the old total to the new one: a total of 100 and a hit of 50 give a range of 100
	/// to 150.
	/// </summary>
	public void AddDamageFromHit(uint damage) {
		m_damageStartNumber = m_totalDamage;
		m_totalDamage += (int)damage;
		m_damageEndNumber = m_totalDamage;
		
		m_animator.SetTrigger("AddDamage");
	}
	
	public void DoFinish() {
		m_animator.SetTrigger("DoFinish");
		
		// Finish damage 0 should not create effect either. There is a mechanism to prevent damage number from 
		// becoming zero because it looks bad.
		if (m_typeEffectiveness != TypeEffectiveness.NoBonus &&
			m_totalDamage > 0) {
			ElementBonusEffect elementBonusEffect = m_simulationMaster.EffectFactory.CreateNewEffect<ElementBonusEffect>("ElementBonusEffect");
			
			elementBonusEffect.SetupEffect(m_targetCard,
										   m_damageType,
										   m_typeEffectiveness);
		}
	}
	#endregion
	
	#region MonoBehavior Functions
	protected override void LateUpdate() {
		base.LateUpdate();
		
		// Attempt to prevent damage numbers from ever displaying 0 due to the animation.
		int damageValue = (int)Mathf.Lerp(m_damageStartNumber, m_damageEndNumber, m_animatableDamageCounterTween);
		if (damageValue == 0 && m_damageEndNumber != 0) {
			damageValue = (m_damageEndNumber > 0) ? 1 : -1;
		}
	
		if (damageValue != m_lastShownDamage) {
			m_lastShownDamage = damageValue;
			m_damageLabel.text = string.Empty + damageValue;
		}
	}
	#endregion
}
