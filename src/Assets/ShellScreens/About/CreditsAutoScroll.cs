/*
 * Auto-scrolls a credits ScrollRect downward each frame at m_scrollSpeedPPS pixels per second.
 * Scrolling pauses while a manual drag is flagged; OnPointerDown and OnPointerUp only flip that
 * flag, and Update reads it.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsAutoScroll : MonoBehaviour {
#pragma warning disable 0649
	[SerializeField]
	private ScrollRect m_scrollRect;

	[SerializeField]
	private RectTransform m_mainPanel;
#pragma warning restore 0649
	private bool m_manuallyScrolling;

	[SerializeField]
	private float m_scrollSpeedPPS = 192;

	public void OnPointerDown() {
		m_manuallyScrolling = true;
	}

	public void OnPointerUp() {
		m_manuallyScrolling = false;
	}

	void Update() {
		if (!m_manuallyScrolling) {
			float pos = m_scrollRect.verticalNormalizedPosition;
			// Pixels per second become a normalized step by dividing by the panel height. For
			// example, 192 px/s over a 1/60 s frame on a 3840 px panel gives about -0.00083.
			float movement = -Time.deltaTime * m_scrollSpeedPPS / m_mainPanel.sizeDelta.y;
			if (pos < 0 || pos > 1.05f) {
				//don't update
			} else if (pos >= 0 && movement < 0) {
				m_scrollRect.verticalNormalizedPosition = Mathf.Max(pos + movement, 0);
			} else if (pos <= 1 && movement > 0) {
				m_scrollRect.verticalNormalizedPosition = Mathf.Min(pos + movement, 1);
			} else {
				m_scrollRect.verticalNormalizedPosition = pos + movement;
			}
		}
	}
}
