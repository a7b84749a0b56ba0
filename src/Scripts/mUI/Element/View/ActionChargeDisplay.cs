using UnityEngine;

/// <summary>
/// Manages the various displays of the action charge counter
/// - text
/// - charge card display
/// </summary>
public class ActionChargeDisplay : MonoBehaviour {

	[SerializeField]
	private AudioClip m_newActionChargeSound;
	[SerializeField]
	private TMPro.TextMeshProUGUI m_chargeText;
	[SerializeField]
	private Sprite m_inactiveOrbSprite;
	[SerializeField]
	private Sprite m_activeOrbSprite;
	[SerializeField]
	private Sprite m_missingOrbSprite;
	[SerializeField]
	private UnityEngine.UI.Image[] m_orbSpriteRenderers;

	/// <summary>
	/// -1 means nothing has been shown yet, so the first call plays no sound.
	/// </summary>
	private int m_lastKnownWholeCharges = -1;

	private void Awake() {
	}

	public void SetCharges(float charges, int hoverCost) {
		// The cast truncates: 2.7 charges shows as 2.
		int wholeCharges = (int)charges;
		if (wholeCharges != m_lastKnownWholeCharges) {
			if (wholeCharges > m_lastKnownWholeCharges && m_lastKnownWholeCharges >= 0) {
				GameMaster.Instance.DefaultSfxPlayer.PlaySound(m_newActionChargeSound);
			}
			m_lastKnownWholeCharges = wholeCharges;
		}

		m_chargeText.text = string.Empty + wholeCharges;

		// maintain only whole numbsers of orb sprites
		// calculate how much of orb should be displayed
		// 0-1 being inactive, 1 is max charge
		if (m_orbSpriteRenderers != null) {
			for (int i = 0; i < m_orbSpriteRenderers.Length; i++) {
				// Example: 2.5 charges gives fills 1, 1, 0.5, 0 for orbs 0 to 3.
				float renderAmount = Mathf.Clamp01(charges - i);
				
				bool showOrb = renderAmount > 0 || i < hoverCost;
				float fillAmount = renderAmount;
				if (i < hoverCost) {
					fillAmount = 1;
				}

				m_orbSpriteRenderers[i].enabled = showOrb;
				// Orbs covered by hoverCost show at full fill: active if that charge is complete,
				// missing otherwise. For example, hoverCost 3 with 2.5 charges shows orb 2 as
				// missing.
				m_orbSpriteRenderers[i].sprite = i < hoverCost
					? (renderAmount == 1 
						? m_activeOrbSprite 
						: m_missingOrbSprite)
					: m_inactiveOrbSprite;
				m_orbSpriteRenderers[i].fillAmount = fillAmount;
			}
		}
	}
}
