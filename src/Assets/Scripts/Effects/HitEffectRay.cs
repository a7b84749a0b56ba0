using UnityEngine;

/*****

This class is used to generate a random ray for the HitEffect particle system.
It uses the SlashTrailController to handle the changing positions of the vertices.

*****/

internal class HitEffectRay {
	private SlashTrailController m_main;	// A SlashTrailController used to render the ray.
	
	private Transform m_jointA;				// One end of the ray.
	private Transform m_jointB;				// The other end of the ray.
	
	private float m_width;
	private float m_length;
	private float m_duration;
	
	private float m_startTime;				// The timestamp of the beginning of the effect.
	
	private State m_state;
	
	public HitEffectRay (Transform parent, Material material, Color startColor, Color endColor, bool is2D, float minDuration, float maxDuration, float minWidth, float maxWidth, float minLength, float maxLength) {
		// Create the GameObjects and initialize the SlashTrailController component.
		m_main = new GameObject().AddComponent<SlashTrailController>();
		m_main.transform.SetParent(parent, false);
		
		m_jointA = new GameObject().transform;
		m_jointA.SetParent(m_main.transform, false);
			
		m_jointB = new GameObject().transform;
		m_jointB.SetParent(m_main.transform, false);
			
		m_main.Initialize(m_jointA, m_jointB, material, startColor, endColor);
		// In 2D only the Z rotation is randomised, so the ray stays in the XY plane.
		m_main.transform.localEulerAngles = new Vector3(is2D ? 0f : Random.Range(0f, 360f), is2D ? 0f : Random.Range(0f, 360f), Random.Range (0f, 360f));
		
		// Generate the values for this instantiation of the effect.
		m_duration = Random.Range (minDuration, maxDuration);
		
		m_width = Random.Range (minWidth, maxWidth);
		m_length = Random.Range (minLength, maxLength);
		
		m_state = State.Ready;
		
		// The clock starts at construction, not at the first Update, so any delay before the first
		// Update counts toward the duration.
		m_startTime = Time.time;
	}
	
	public void Update () {
		// The first Update only starts the trail. The joints begin moving on the next call.
		if (m_state == State.Ready) {
			m_state = State.Active;
			
			m_main.StartTrail ();
			
		} else if (m_state == State.Active) {
			// Progress runs from 0 to 1 over the duration. For example, 0.25 s into a 0.5 s ray
			// gives 0.5.
			float interpolant = Mathf.Clamp((Time.time - m_startTime) / m_duration, 0, 1);
			
			// The joints spread to ±width/2 and out to length, and keep their Z. At width 2,
			// length 4 and progress 0.5 they sit at (-0.5, 2) and (0.5, 2).
			m_jointA.localPosition = new Vector3 (Mathf.Lerp (0, -m_width / 2, interpolant), Mathf.Lerp (0, m_length, interpolant), m_jointA.localPosition.z);
			m_jointB.localPosition = new Vector3 (Mathf.Lerp (0, m_width / 2, interpolant), Mathf.Lerp (0, m_length, interpolant), m_jointB.localPosition.z);
			
			// Once Complete, Update does nothing more. The object is only hidden here; Kill is
			// what destroys it.
			if (Mathf.Approximately (interpolant, 1)) {
				m_state = State.Complete;
				
				m_main.StopTrail ();
				
				m_main.gameObject.SetActive(false);
			}
		}
	}//End of Update()
	
	public State HitEffectRayState {
        get { return m_state; }
    }//End of HitEffectRayState{get}
	
	/// <summary>
	/// Kill may be called in any state. It clears the trail before destroying the objects.
	/// </summary>
	public void Kill() {
		m_main.ClearTrail();
		Object.Destroy(m_main.gameObject);
		Object.Destroy(m_jointA.gameObject);
		Object.Destroy(m_jointB.gameObject);
	}//End of Kill()
	
	public enum State {
		Ready,
		Active,
		Complete
	}//End of public enum State
}//End of internal class HitEffectRay
