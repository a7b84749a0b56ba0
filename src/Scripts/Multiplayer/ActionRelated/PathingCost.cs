/*
 * Shows a cost string on a TextMeshPro label, tinted with the given color.
 */
using UnityEngine;

public class PathingCost : MonoBehaviour {

	[SerializeField]
	private TMPro.TextMeshPro m_costTextfield;

	public void SetCost(string cost, Color color) {
		m_costTextfield.text = string.Empty + cost;
		m_costTextfield.color = color;
	}

}
