/*
 * Turns this object's local Euler angles toward a random target angle picked per axis within
 * bounds, in Update or LateUpdate as chosen. Start picks the first target, and each change of
 * activate from false to true picks a new one. Each step moves the controlled axes toward that
 * target by the fraction tween.
 */
using UnityEngine;

public class RandomRotation : MonoBehaviour {
	#region Enums
	public enum UpdatePhase {
		Update,
		LateUpdate
	}
	#endregion
	
	#region Private Members
	[SerializeField] private UpdatePhase m_phase = UpdatePhase.LateUpdate;
	
	[HideInInspector]
	public bool activate = false;
	/// <summary>
	/// Holds the previous activate value so that only the change from false to true re-randomizes.
	/// </summary>
	private bool m_previousActivate = false;
	
	public float tween = 1.0f;
	[SerializeField] private Vector3 m_minAngle = Vector3.zero;
	[SerializeField] private Vector3 m_maxAngle = Vector3.zero;
	private Vector3 m_targetAngle = Vector3.zero;
	
	[SerializeField] private bool m_controlX = true;
	[SerializeField] private bool m_controlY = true;
	[SerializeField] private bool m_controlZ = true;
	#endregion
	
	#region MonoBehavior Functions
	void Start() {
		RandomizeAngle();
	}
	
	void Update() {
		if (m_phase == UpdatePhase.Update) {
			HandleUpdate();
		}
	}
	
	void LateUpdate() {
		if (m_phase == UpdatePhase.LateUpdate) {
			HandleUpdate();
		}
	}
	
	void HandleUpdate() {
		if (activate != m_previousActivate) {
			if (activate) {
				RandomizeAngle();
			}
			
			m_previousActivate = activate;
		}
		
		// LerpAngle takes the short way across the 360 wrap: from 350 toward 10 with tween 0.5 it
		// gives 360, which is 0 degrees, not 180.
		Vector3 newAngle = transform.localEulerAngles;
		
		if (m_controlX) {
			newAngle.x = Mathf.LerpAngle(newAngle.x, m_targetAngle.x, tween);
		}
		
		if (m_controlY) {
			newAngle.y = Mathf.LerpAngle(newAngle.y, m_targetAngle.y, tween);
		}
		
		if (m_controlZ) {
			newAngle.z = Mathf.LerpAngle(newAngle.z, m_targetAngle.z, tween);
		}
		
		transform.localEulerAngles = newAngle;
	}
	#endregion
	
	#region Other Functions
	public void RandomizeAngle() {
		m_targetAngle = new Vector3();
		m_targetAngle.x = Random.Range(m_minAngle.x, m_maxAngle.x);
		m_targetAngle.y = Random.Range(m_minAngle.y, m_maxAngle.y);
		m_targetAngle.z = Random.Range(m_minAngle.z, m_maxAngle.z);
	}
	#endregion
}
