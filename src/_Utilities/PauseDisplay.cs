/*
 * Shows or hides the paused overlay to match the flag.
 */
using UnityEngine;

public class PauseDisplay : MonoBehaviour
{
    [SerializeField]
    private GameObject m_pausedOverlay;

    public void SetPaused(bool paused)
    {
        m_pausedOverlay.SetActive(paused);
    }
}
