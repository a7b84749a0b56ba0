/*
 * Flips the enabled state of a list of components each time more than interval seconds pass,
 * giving a strobe. Start sets the reference time, and Update or LateUpdate checks it.
 */
using UnityEngine;

public class StrobeComponent : MonoBehaviour {
	#region Enums
	public enum UpdatePhase {
		Update,
		LateUpdate
	}
	#endregion
	
	#region Private Members
	/// <summary>
	/// Time of the last flip.
	/// </summary>
	private float m_lastUpdate = 0.0f;
	
	[SerializeField] private UpdatePhase m_updatePhase = UpdatePhase.LateUpdate;
	[SerializeField] private Component[] m_components = new Component[] {};
	#endregion
	
	#region Public Members
	public float interval = 0.05f;
	public bool isActive = true;
	#endregion
	
	#region MonoBehavior Functions
	void Start() {
		m_lastUpdate = Time.time;
	}
	
	void Update() {
		if (m_updatePhase == UpdatePhase.Update) {
			HandleUpdate();
		}
	}
	
	void LateUpdate() {
		if (m_updatePhase == UpdatePhase.LateUpdate) {
			HandleUpdate();
		}
	}
	
	void HandleUpdate() {
		// At most one flip per frame. With interval 0.05 and a frame time of 0.1, every frame
		// flips.
		if (isActive && Time.time - m_lastUpdate > interval) {
			m_lastUpdate = Time.time;
			
			for (int i = 0; i < m_components.Length; i++) {
				// Only MonoBehaviours and Renderers are flipped; other component types in the list
				// are skipped. Each entry is flipped on its own, so entries that start in opposite
				// states alternate.
				if (m_components[i] is MonoBehaviour) {
					MonoBehaviour component = (MonoBehaviour)m_components[i];
					component.enabled = !component.enabled;
				}
				else if (m_components[i] is Renderer) {
					Renderer component = (Renderer)m_components[i];
					component.enabled = !component.enabled;
				}
			}
		}
	}
	#endregion
}
