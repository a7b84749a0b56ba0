/*
 * Wraps one room prefab instance: AddRoom parents it and keeps its Animator, and later crit count,
 * crit and waveClear calls go to that Animator, doing nothing if there is none.
 */
using UnityEngine;

public class RoomController : MonoBehaviour {

	Animator m_roomAnimator;
	int m_numCrits;

	public void AddRoom(GameObject go) {
		m_roomAnimator = go.GetComponent<Animator>();
		go.transform.SetParent(transform, false);
	}

	public void SetCrits(int numCrits) {
		m_numCrits = numCrits;
		if (m_roomAnimator != null) {
			m_roomAnimator.SetInteger("critCount", m_numCrits);
		}
	}

	public void PlayCrit() {
		if (m_roomAnimator != null) {
			m_roomAnimator.SetTrigger("crit");
		}
	}

	public void PlayRoomTransition() {
		if (m_roomAnimator != null) {
			m_roomAnimator.SetTrigger("waveClear");
		}
	}
}
