using UnityEngine;

/// <summary>
/// Holds the game's start until the expansion file (OBB) with the game data is in place. This build ships its data
/// inside the install, so it reports finished on its first frame.
/// </summary>
public class AndroidOBBPatcher : MonoBehaviour
{
    public delegate void PatchFinishedDelegate();
    public event PatchFinishedDelegate OnPatchFinished;

    private bool m_finished = false;

    void Update()
    {
        if (!m_finished)
        {
            // Set before raising the event so it fires only once; a handler added after the first
            // Update never hears it.
            m_finished = true;
            if (OnPatchFinished != null)
            {
                OnPatchFinished();
            }
        }
    }
}
