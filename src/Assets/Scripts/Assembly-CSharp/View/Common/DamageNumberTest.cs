/*
 * Test counterpart of the damage counter. AddDamageFromHit adds a preset hit value by index to a
 * running total. Each Update writes the number between the previous and new totals, set by
 * m_animatableDamageCounterTween, to the label.
 */
using UnityEngine;
using TMPro;

public class DamageNumberTest : MonoBehaviour {
	[SerializeField] private TextMeshPro m_damageLabel;
	[SerializeField] private int[] m_hitDamageNumbers;

	private Animator m_animator;
	
	private int m_damageStartNumber;
	private int m_damageEndNumber;
	private int m_totalDamage;
	
	[SerializeField] [HideInInspector] private float m_animatableDamageCounterTween = 1.0f;
	
	void Awake() {
		Reset();
	}
	
	public void Reset() {
		m_totalDamage = 0;
		m_damageStartNumber = 0;
		m_damageEndNumber = 0;
		m_damageLabel.text = string.Empty + m_totalDamage;
	}
	
	public void AddDamageFromHit(int index) {
		// An index outside m_hitDamageNumbers, or a null array, is ignored.
		if (m_hitDamageNumbers != null && index >= 0 && index < m_hitDamageNumbers.Length) {
			m_damageStartNumber = m_totalDamage;
			m_totalDamage += m_hitDamageNumbers[index];
			m_damageEndNumber = m_totalDamage;
		}
	}
	
	void Update() {
		// The label is only updated while both ends are non-negative. Unlike DamageNumberCounter,
		// a value of 0 here is shown as 0.
		if (m_damageStartNumber >= 0 && m_damageEndNumber >= 0) {
			int damageValue = (int)Mathf.Lerp(m_damageStartNumber, m_damageEndNumber, m_animatableDamageCounterTween);
			m_damageLabel.text = string.Empty + damageValue;
		}
	}
}
