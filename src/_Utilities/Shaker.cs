/*
 * Jiggles the object around the local position it had at Awake. The random x and y offsets shrink
 * linearly to zero over the duration of the shake.
 */
using UnityEngine;

public class Shaker : MonoBehaviour
{
    [SerializeField]
    private float m_defaultDuration = 0.3f;

    [SerializeField]
    private float m_distancePerIntensity = 0.05f;

    private Vector3 m_restPosition;
    private float m_intensity;
    private float m_duration;
    private float m_timeLeft;

    void Awake()
    {
        m_restPosition = transform.localPosition;
    }

    public void PlayShakeWithIntensity(float intensity)
    {
        PlayShakeWithIntensityAndDuration(intensity, m_defaultDuration);
    }

    public void PlayShakeWithIntensityAndDuration(float intensity, float duration)
    {
        // A new shake is ignored while the current one's remaining strength is greater. For
        // example, intensity 4 with half its time left counts as 2, so a request of 1 is dropped
        // and a request of 3 replaces it.
        if (m_timeLeft > 0.0f && m_intensity * (m_timeLeft / m_duration) > intensity)
        {
            return;
        }

        m_intensity = intensity;
        m_duration = duration;
        m_timeLeft = duration;
    }

    void LateUpdate()
    {
        if (m_timeLeft <= 0.0f)
        {
            return;
        }

        m_timeLeft -= Time.deltaTime;
        if (m_timeLeft <= 0.0f)
        {
            // On the frame the shake ends, the object snaps exactly back to its rest position.
            transform.localPosition = m_restPosition;
            return;
        }

        // The maximum offset on each axis is intensity times m_distancePerIntensity times the
        // fraction of time left. For example, 4 × 0.05 × 0.5 gives 0.1.
        float distance = m_intensity * m_distancePerIntensity * (m_timeLeft / m_duration);
        Vector3 offset = new Vector3(Random.Range(-distance, distance), Random.Range(-distance, distance), 0.0f);
        transform.localPosition = m_restPosition + offset;
    }
}
