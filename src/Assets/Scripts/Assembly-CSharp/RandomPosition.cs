/*
 * Moves this object toward a random target position picked within per-axis bounds, running each
 * step in Update or LateUpdate as chosen. Start picks the first target. Later, a change of
 * activate from false to true picks a new one, and a change of activateGroundPosition from false
 * to true stores the current position as a fixed base. Each step blends the controlled axes from
 * that base, or from the current position, toward the target by tween, in local or world space.
 */
using UnityEngine;

public class RandomPosition : MonoBehaviour {
	#region Enums
	public enum SIMULATION_SPACE {
        Local,
        World
    }
	
	public enum UPDATE_PHASE {
		Update,
		LateUpdate
	}
	#endregion
	
	#region Private Members
	[SerializeField] private SIMULATION_SPACE m_simulationSpace = SIMULATION_SPACE.Local;
	[SerializeField] private UPDATE_PHASE m_phase = UPDATE_PHASE.LateUpdate;
	
	[HideInInspector]
	public bool activate = false;
	/// <summary>
	/// Last seen value of activate, so only a change from false to true calls Randomize; activate
	/// must go back to false before it can fire again.
	/// </summary>
	private bool m_previousActivate = false;
	
	private bool m_groundPositionWasAssigned = false;
	[HideInInspector]
	public bool activateGroundPosition = false;
	private bool m_previousActivateGroundPosition = false;
	
	public float tween = 1.0f;
	[SerializeField] private Vector3 m_min = Vector3.zero;
	[SerializeField] private Vector3 m_max = Vector3.zero;
	private Vector3 m_target = Vector3.zero;
	
	[SerializeField] private bool m_controlX = true;
	[SerializeField] private bool m_controlY = true;
	[SerializeField] private bool m_controlZ = true;
	
	private Vector3 m_groundPosition = Vector3.zero;
	#endregion
	
	#region MonoBehavior Functions
	void Start() {
		Randomize();
	}
	
	void Update() {
		if (m_phase == UPDATE_PHASE.Update) {
			HandleUpdate();
		}
	}
	
	void LateUpdate() {
		if (m_phase == UPDATE_PHASE.LateUpdate) {
			HandleUpdate();
		}
	}
	
	void HandleUpdate() {
		if (activate != m_previousActivate) {
			if (activate) {
				Randomize();
			}
			
			m_previousActivate = activate;
		}
		
		if (activateGroundPosition != m_previousActivateGroundPosition) {
			if (activateGroundPosition) {
				SetGroundPosition();
			}
			
			m_previousActivateGroundPosition = activateGroundPosition;
		}
		
		Vector3 newPosition = new Vector3();
		
		// Once a ground position is stored it is the base for every later step, because nothing
		// here clears the flag. With ground x 0, target x 10 and tween 0.5, x is set to 5 every
		// frame instead of moving on toward 10. Axes that are not controlled take the ground
		// value.
		if (m_groundPositionWasAssigned) {
			newPosition = m_groundPosition;
		}
		else if (m_simulationSpace == SIMULATION_SPACE.Local) {
			newPosition = transform.localPosition;
		}
		else {
			newPosition = transform.position;
		}
		
		// Without a ground position the blend compounds: from x 0 toward 10 with tween 0.5 it
		// gives 5, 7.5, 8.75. A tween of 1 snaps straight to the target.
		if (m_controlX) {
			newPosition.x = Mathf.Lerp(newPosition.x, m_target.x, tween);
		}
		
		if (m_controlY) {
			newPosition.y = Mathf.Lerp(newPosition.y, m_target.y, tween);
		}
		
		if (m_controlZ) {
			newPosition.z = Mathf.Lerp(newPosition.z, m_target.z, tween);
		}
		
		if (m_simulationSpace == SIMULATION_SPACE.Local) {
			transform.localPosition = newPosition;
		}
		else {
			transform.position = newPosition;
		}
	}
	#endregion
	
	#region Other Functions
	/// <summary>
	/// Equal min and max on an axis fix that axis; with the default zero bounds the target is the
	/// origin.
	/// </summary>
	public void Randomize() {
		m_target = new Vector3();
		m_target.x = Random.Range(m_min.x, m_max.x);
		m_target.y = Random.Range(m_min.y, m_max.y);
		m_target.z = Random.Range(m_min.z, m_max.z);
	}
	
	public void SetGroundPosition() {
		if (m_simulationSpace == SIMULATION_SPACE.Local) {
			m_groundPosition = transform.localPosition;
		}
		else {
			m_groundPosition = transform.position;
		}
		
		m_groundPositionWasAssigned = true;
	}
	#endregion
}
