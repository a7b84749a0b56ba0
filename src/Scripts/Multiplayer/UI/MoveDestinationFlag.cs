/*
 * Sets a flag's cost label and swaps its sprite between the valid and invalid flag art assigned in
 * the inspector.
 */
using UnityEngine;

public class MoveDestinationFlag : MonoBehaviour {

	#region Inspector

	[SerializeField]
	private SpriteRenderer m_flagRenderer;
	[SerializeField]
	private TMPro.TextMeshPro m_costText;
	[SerializeField]
	private Sprite m_flagValidSprite;
	[SerializeField]
	private Sprite m_flagInvalidSprite;

	#endregion

	public void SetText(string text, bool valid) {
		m_costText.text = text;
		m_flagRenderer.sprite = valid
			? m_flagValidSprite
			: m_flagInvalidSprite;
	}
}
