/*
 * Places this object halfway between two transforms in Update or LateUpdate. If m_rotate is set,
 * it also points the object's forward axis at the second transform. If m_stretchAlongZ is also
 * set, it sets the object's z scale to the distance between the two.
 */
using UnityEngine;

public class StretchBetweenObjects : MonoBehaviour {
	#region Enums
	public enum UpdatePhase {
		Update,
		LateUpdate
	}
	#endregion
	
	#region Private Members
	[SerializeField] private Transform m_object1;
	[SerializeField] private Transform m_object2;
	[SerializeField] private bool m_stretchAlongZ = false;
	[SerializeField] private UpdatePhase m_phase = UpdatePhase.LateUpdate;
	[SerializeField] private bool m_rotate = true;
	#endregion
	
	#region MonoBehavior Functions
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
		// Does nothing until both transforms are assigned.
		if (m_object1 != null && m_object2 != null) {
			Vector3 object1Position = m_object1.position;
			Vector3 object2Position = m_object2.position;
			Vector3 newPosition = Vector3.Lerp(object1Position, object2Position, 0.5f);
			
			transform.position = newPosition;
			
			if (m_rotate) {
				Vector3 directionVector = (object2Position - newPosition).normalized;
				Quaternion newRotation = Quaternion.LookRotation(directionVector);
				
				transform.rotation = newRotation;
				
				// The stretch only runs inside the rotate branch. Because the world distance goes
				// into localScale.z, the object spans both ends only if its mesh is one unit long
				// on z and its parent is unscaled.
				if (m_stretchAlongZ) {
					Vector3 newScale = transform.localScale;
					newScale.z = Vector3.Distance(object1Position, object2Position);
					
					transform.localScale = newScale;
				}
			}
		}
	}
	#endregion
}
