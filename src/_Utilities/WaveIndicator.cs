/*
 * Shows one wave's markers: a connector when the wave repeats, and current and done markers that
 * are set independently, so both can be on at once.
 */
using UnityEngine;

public class WaveIndicator : MonoBehaviour
{
    [SerializeField]
    private GameObject m_repeatConnector;

    [SerializeField]
    private GameObject m_currentMarker;

    [SerializeField]
    private GameObject m_doneMarker;

    public void SetRepeatable(bool repeatable)
    {
        m_repeatConnector.SetActive(repeatable);
    }

    public void SetWaveStatus(bool current, bool done)
    {
        m_currentMarker.SetActive(current);
        m_doneMarker.SetActive(done);
    }
}
