/*
 * Wraps one filter menu entry: a label read and written through FilterText, and a button whose
 * click listeners Cleanup removes.
 */
using UnityEngine;
using TMPro;

public class FilterItem : MonoBehaviour {
	[SerializeField] private TextMeshProUGUI	m_filterText;
	[SerializeField] private OkraButton			m_button;
	
	public OkraButton Button {
		get {
			return m_button;
		}
	}

	public string FilterText {
		get {
			return m_filterText.text;
		}
		set {
			m_filterText.text	= value;
		}
	}

	public void Cleanup() {
		m_button.onClick.RemoveAllListeners();
	}
}
