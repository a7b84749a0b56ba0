/*
 * A floating damage or heal number that the caller configures after Reconstruct, since Reconstruct
 * zeroes the numbers and restarts play. SetDamage and the other Set* calls feed Animator
 * parameters and the label's text, color, font material and rotation. Update then moves the object
 * along m_direction for m_duration while counting the shown number from the start value to the end
 * value, and finally calls finishEffect once.
 */
using UnityEngine;
using TMPro;

public class DamageNumberEffect : SpecialEffectBase
{
	[SerializeField] private TextMeshPro m_damageLabel;
	[SerializeField] private Material[] m_streakTierTextMaterials;
	[SerializeField] private Material m_normalTextMaterial;
	[SerializeField] private Color m_damageColor = Color.white;
	[SerializeField] private Color m_healColor = Color.green;
	[SerializeField] private float m_countTime = 0.3f;
	[SerializeField] private float m_duration = 1.0f;
	[SerializeField] private float m_travelDistance = 0.5f;

	private Animator m_animator;

	private int m_damageStartNumber;
	private int m_damageEndNumber;
	private int m_lastShownDamage;
	private Vector3 m_direction;
	private Vector3 m_startLocalPosition;
	private float m_elapsed;
	private bool m_playing;

	protected override void Awake()
	{
		base.Awake();

		m_animator = GetComponent<Animator>();
	}

	public override void Reconstruct()
	{
		base.Reconstruct();

		m_damageStartNumber = 0;
		m_damageEndNumber = 0;
		m_lastShownDamage = 0;
		m_direction = Vector3.up;
		m_elapsed = 0f;
		m_playing = true;

		m_damageLabel.text = string.Empty;
	}

	public void SetDamage(int traitedDamage, int damage)
	{
		// Both values are shown as magnitudes; only the sign of damage picks the color, with a
		// negative value shown in the heal color. For example, SetDamage(120, 150) shows 120 at
		// once, and Update counts it up to 150.
		m_damageStartNumber = Mathf.Abs(traitedDamage);
		m_damageEndNumber = Mathf.Abs(damage);
		m_lastShownDamage = m_damageStartNumber;
		m_damageLabel.text = string.Empty + m_damageStartNumber;
		m_damageLabel.color = (damage < 0) ? m_healColor : m_damageColor;
	}

	public void SetCrit(bool crit)
	{
		m_animator.SetBool("Crit", crit);
	}

	public void SetTierLevel(int tier)
	{
		m_animator.SetInteger("StreakTier", tier);

		// A tier of -1, or one past the array, falls back to the normal material, while the
		// Animator still receives the raw value.
		if (tier >= 0 && tier < m_streakTierTextMaterials.Length)
		{
			m_damageLabel.fontMaterial = m_streakTierTextMaterials[tier];
		}
		else
		{
			m_damageLabel.fontMaterial = m_normalTextMaterial;
		}
	}

	public void SetEffectiveness(TypeEffectiveness effectiveness)
	{
		m_animator.SetInteger("Effectiveness", (int)effectiveness);
	}

	public void SetDamageType(DamageType damageType)
	{
		m_animator.SetInteger("DamageType", (int)damageType);
	}

	public void SetDirection(Vector3 direction, bool alignToDirection)
	{
		m_direction = direction.normalized;

		if (alignToDirection)
		{
			// Turns the label so that its up axis points along the travel direction.
			m_damageLabel.transform.localRotation = Quaternion.FromToRotation(Vector3.up, m_direction);
		}

		m_animator.SetFloat("DirectionX", m_direction.x);
		m_animator.SetFloat("DirectionY", m_direction.y);
	}

	protected override void Update()
	{
		base.Update();

		if (!m_playing)
		{
			return;
		}

		// The start position is captured on the first playing frame, not in Reconstruct, so the
		// effect can still be placed after it is configured and before its first Update.
		if (m_elapsed == 0f)
		{
			m_startLocalPosition = transform.localPosition;
		}

		m_elapsed += Time.deltaTime;

		float t = Mathf.Clamp01(m_elapsed / m_duration);
		transform.localPosition = m_startLocalPosition + m_direction * (m_travelDistance * t);

		// The count runs on its own clock: with m_countTime 0.3 and m_duration 1, the number stops
		// changing at 0.3 s while the label keeps moving until 1 s. The cast cuts toward zero, and
		// the text is rebuilt only when the whole number changes.
		int damageValue = (int)Mathf.Lerp(m_damageStartNumber, m_damageEndNumber, Mathf.Clamp01(m_elapsed / m_countTime));
		if (damageValue != m_lastShownDamage)
		{
			m_lastShownDamage = damageValue;
			m_damageLabel.text = string.Empty + damageValue;
		}

		if (m_elapsed >= m_duration)
		{
			// m_playing is cleared first, so later Update calls return early and finishEffect runs
			// once.
			m_playing = false;
			finishEffect();
		}
	}
}
