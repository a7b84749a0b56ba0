/*
 * Loads an environment's room, boss room, vignette and static prefabs from Resources, then scrolls
 * two rooms and a vignette vertically while animation-driven fields ask for it. Two
 * RoomControllers trade roles: the active room sits at AnimatableRoomTween times the combined
 * height, the alternate room one full height away on the tween's sign side, and the vignette
 * between them. When movement stops the rooms swap, so the one that scrolled in becomes active;
 * SwitchToLastRoom makes the boss room the next alternate. The heights used for placement come
 * from CalculateOffset, which runs only at the end of LoadEnvironment.
 */
using UnityEngine;
using System.Collections;

public class EnvironmentRoomMover : MonoBehaviour {

	#region Inspector

	[SerializeField]
	private RoomController m_room0;
	[SerializeField]
	private RoomController m_room1;
	[SerializeField]
	private RoomController m_roomLast;
	[SerializeField]
	private RoomController m_vignette;
	#endregion

	#region Animatable

	/// <summary>
	/// The animatable fields are written by an animation and read in LateUpdate; the two bools act
	/// only when they change against the value stored on the previous frame.
	/// </summary>
	[HideInInspector]
	public float AnimatableRoomTween;
	[HideInInspector]
	public bool AnimatableEnableMovement;
	[HideInInspector]
	public bool AnimatableTransitionRoomTrigger;
	#endregion

	public float DynamicAnim;
	float m_roomHeight;
	float m_vignetteHeight;
	bool m_previouslyEnabled;
	RoomController m_activeRoom;
	RoomController m_altRoom;
	bool m_prevTransitionRoomTriggerValue;
	int m_numCrits;

	public float TransitionSpeedScale {
		get {
			// Adding 1 keeps the divisor positive when both heights are 0; for example, heights 9
			// and 1 give 20 / 11, about 1.82.
			return 20.0f / (1.0f + m_roomHeight + m_vignetteHeight);
		}
	}

	public bool Animating {
		get {
			return AnimatableEnableMovement;
		}
	}

	void Awake() {
		m_previouslyEnabled = false;
		m_activeRoom = m_room0;
		m_altRoom = m_room1;
		m_prevTransitionRoomTriggerValue = false;
		m_numCrits = 0;
	}

	public Coroutine LoadEnvironment(string environmentName) {
		return StartCoroutine(helperLoadEnvironment(environmentName));
	}

	IEnumerator helperLoadEnvironment(string environmentName) {
		// All four loads are started before any is awaited, so they can progress together; a
		// missing asset only logs a warning.
		ResourceRequest staticData = Resources.LoadAsync(environmentName + "_static");
		ResourceRequest roomData = Resources.LoadAsync(environmentName);
		ResourceRequest lastRoomData = Resources.LoadAsync(environmentName + "_boss");
		ResourceRequest vignetteData = Resources.LoadAsync(environmentName + "_vignette");

		yield return staticData;
		yield return roomData;
		yield return lastRoomData;
		yield return vignetteData;

		if (staticData != null && staticData.asset != null) {
			GameObject go = staticData.asset as GameObject;
			if (go != null) {
				GameObject clone = Instantiate(go) as GameObject;
				clone.transform.SetParent(transform, false);
			}
		} else {
			Debug.LogWarning("Could not load static data for environment " + environmentName);
		}

		if (roomData != null && roomData.asset != null) {
			GameObject go = roomData.asset as GameObject;
			if (go != null) {
				GameObject clone = Instantiate(go) as GameObject;
				// The same room prefab is cloned twice, so the active and alternate controllers
				// each hold their own copy and can be placed independently.
				m_room0.AddRoom(clone);
				GameObject clone1 = Instantiate(go) as GameObject;
				m_room1.AddRoom(clone1);
			}
		} else {
			Debug.LogWarning("Could not load room data for environment " + environmentName);
		}

		if (lastRoomData != null && lastRoomData.asset != null) {
			GameObject go = lastRoomData.asset as GameObject;
			if (go != null) {
				GameObject clone = Instantiate(go) as GameObject;
				m_roomLast.AddRoom(clone);
				// Turned on and straight back off, which leaves the boss room inactive until
				// LateUpdate activates it as the alternate room.
				m_roomLast.gameObject.SetActive(true);
				m_roomLast.gameObject.SetActive(false);
			}
		} else {
			Debug.LogWarning("Could not load boss room data for environment " + environmentName);
		}

		if (vignetteData != null && vignetteData.asset != null) {
			GameObject go = vignetteData.asset as GameObject;
			if (go != null) {
				GameObject clone = Instantiate(go) as GameObject;
				m_vignette.AddRoom(clone);
				m_vignette.gameObject.SetActive(true);
				m_vignette.gameObject.SetActive(false);
			}
		} else {
			Debug.LogWarning("Could not load vignette data for environment " + environmentName);
		}

		// Waits one frame before measuring, so the newly instantiated rooms are in place when
		// their renderer bounds are read.
		yield return null;
		CalculateOffset();
	}

	/// <summary>
	/// Measures the world-space vertical extent of the active room and of the vignette from their
	/// renderers, skipping objects with a ParticleSystem. If no renderer qualifies, min stays
	/// MaxValue and max stays MinValue, so the height overflows to negative infinity.
	/// </summary>
	void CalculateOffset() {
		GameObject minObject = null;
		GameObject maxObject = null;
		float minpos = float.MaxValue;
		float maxpos = float.MinValue;
		Renderer[] spriteRenderers = m_activeRoom.GetComponentsInChildren<Renderer>();
		foreach (Renderer spriteRenderer in spriteRenderers) {
			if (spriteRenderer.GetComponent<ParticleSystem> () == null) {
				minpos = Mathf.Min (minpos, spriteRenderer.bounds.min.y);
				maxpos = Mathf.Max (maxpos, spriteRenderer.bounds.max.y);
				// Equality right after Min or Max marks the renderer that set the new extreme;
				// these objects are used only for the debug log.
				if (spriteRenderer.bounds.min.y == minpos) {
					minObject = spriteRenderer.gameObject;
				}
				if (spriteRenderer.bounds.max.y == maxpos) {
					maxObject = spriteRenderer.gameObject;
				}
			}
		}
		m_roomHeight = maxpos - minpos;

		GameObject vignetteMinObject = null;
		GameObject vignetteMaxObject = null;
		float vignetteMinpos = float.MaxValue;
		float vignetteMaxpos = float.MinValue;
		// The vignette is enabled just for the query, because GetComponentsInChildren skips
		// inactive objects by default.
		m_vignette.gameObject.SetActive (true);
		Renderer[] vignetteSpriteRenderers = m_vignette.GetComponentsInChildren<Renderer> ();
		foreach (Renderer spriteRenderer in vignetteSpriteRenderers) {
			if (spriteRenderer.GetComponent<ParticleSystem> () == null) {
				vignetteMinpos = Mathf.Min (vignetteMinpos, spriteRenderer.bounds.min.y);
				vignetteMaxpos = Mathf.Max (vignetteMaxpos, spriteRenderer.bounds.max.y);
				if (spriteRenderer.bounds.min.y == vignetteMinpos) {
					vignetteMinObject = spriteRenderer.gameObject;
				}
				if (spriteRenderer.bounds.max.y == vignetteMaxpos) {
					vignetteMaxObject = spriteRenderer.gameObject;
				}
			}
		}
		m_vignette.gameObject.SetActive (false);
		m_vignetteHeight = vignetteMaxpos - vignetteMinpos;

		if (minObject != null && maxObject != null) {
			Debug.Log ("Room sizing: Max: " + maxObject.name + " " + maxpos + " Min: " + minObject.name + " " + minpos);
		}
		if (vignetteMinObject != null && vignetteMaxObject != null) {
			Debug.Log ("Vignette sizing: Max: " + vignetteMaxObject.name + " " + vignetteMaxpos + " Min: " + vignetteMinObject.name + " " + vignetteMinpos);
		}
	}

	public void SwitchToLastRoom() {
		// Switches only if the boss room received a prefab; otherwise the regular alternate room
		// keeps being reused.
		if (m_roomLast.transform.childCount > 0) {
			m_altRoom = m_roomLast;
		}
	}

	public void PlayCrit() {
		// The running count reaches the active room's animator before the crit trigger, and it is
		// reset to 0 when a new scroll starts.
		m_numCrits++;
		m_activeRoom.SetCrits(m_numCrits);
		m_activeRoom.PlayCrit();
	}

	void LateUpdate() {
		// Positions are still written on the frame movement turns off, since m_previouslyEnabled
		// is true then, so the rooms settle at the final tween before the swap.
		if (AnimatableEnableMovement || m_previouslyEnabled) {
			float sign = Mathf.Sign (AnimatableRoomTween);
			float roomHeight = m_roomHeight + m_vignetteHeight;
			m_activeRoom.transform.localPosition = new Vector3 (0, AnimatableRoomTween * roomHeight, 0);
			// With combined height 10 and tween -0.3, sign is -1: active at -3, alternate at (-0.3
			// + 1) × 10 = 7, vignette at 7 - 5 = 2. A tween of 0 gives sign 1.
			m_altRoom.transform.localPosition = new Vector3 (0, (AnimatableRoomTween - sign) * roomHeight, 0);
			m_vignette.transform.localPosition = new Vector3 (0, (AnimatableRoomTween - sign) * roomHeight + sign * (m_roomHeight + m_vignetteHeight) * 0.5f, 0);
		}
		if (m_previouslyEnabled != AnimatableEnableMovement) {
			// When movement starts, the crit count resets and both rooms and the vignette are
			// shown for the scroll.
			if (AnimatableEnableMovement) {
				m_numCrits = 0;
				m_activeRoom.gameObject.SetActive(true);
				m_altRoom.gameObject.SetActive(true);
				m_altRoom.SetCrits(m_numCrits);
				m_vignette.gameObject.SetActive(true);
			} else {
				// When movement stops, the rooms swap so the one that scrolled in becomes active;
				// the other room and the vignette are hidden.
				RoomController tempActiveRoom = m_activeRoom;
				m_activeRoom = m_altRoom;
				m_altRoom = tempActiveRoom;
				m_activeRoom.gameObject.SetActive(true);
				m_altRoom.gameObject.SetActive(false);
				m_vignette.gameObject.SetActive(false);
			}
			m_previouslyEnabled = AnimatableEnableMovement;
		}

		if (m_prevTransitionRoomTriggerValue != AnimatableTransitionRoomTrigger) {
			// The room transition plays only when the trigger changes from false to true; the
			// change back to false just records the value.
			if (AnimatableTransitionRoomTrigger) {
				m_activeRoom.PlayRoomTransition();
				if(m_vignette != null)
					m_vignette.PlayRoomTransition();
			}
			m_prevTransitionRoomTriggerValue = AnimatableTransitionRoomTrigger;
		}
	}
}
