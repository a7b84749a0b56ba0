/*
 * Oscillates this object's local z rotation between rotationMin and rotationMax every frame,
 * leaving x and y as they are; elapsed time restarts after 2π seconds, so the pattern repeats.
 */
using UnityEngine;

public class FlappingController : MonoBehaviour {
    public float rotationMin;
    public float rotationMax;
    public float durationMin = 1.0f;
    public float durationMax = 1.0f;

    public float timeScale = 1.0f;

    private float m_timeStart;
    void Start () {
        m_timeStart = Time.time;
    }
    
    void Update () {

        float time = Time.time - m_timeStart;
        if (time > Mathf.PI * 2.0f)
        {
            time = 0f;
            m_timeStart = Time.time;
        }
        // The sine is mapped to 0..1 to pick a frequency in durationMin..durationMax; for example,
        // sine 0 with a range of 1..3 gives 2.
        float duration = (Mathf.Sin(time * timeScale) / 2.0f + 0.5f) * (durationMax - durationMin) + durationMin;
	    rotationAngle = (Mathf.Sin(time * duration) / 2.0f + 0.5f) * (rotationMax - rotationMin) + rotationMin;
	}

    private float rotationAngle
    {
        get
        {
            return transform.localEulerAngles.z;
        }
        set
        {
            transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, value);
        }
    }
}
