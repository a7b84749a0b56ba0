/*
 * Holds battle cheat settings set in the inspector; ModifyScoreForHit hands back the serialized
 * forced score, whatever attack index and score it is given.
 */
using UnityEngine;

public class BattleCheats : MonoBehaviour
{
    public static bool ForceCheapScenery = false;

    [SerializeField] private bool m_cheatsEnabled = false;
    [SerializeField] private TimingScore m_forcedScore = TimingScore.Perfect;
    private bool m_inSync = true;

    public bool CheatsEnabled { get { return m_cheatsEnabled; } }

    public TimingScore ModifyScoreForHit(int attackIndex, TimingScore score)
    {
        return m_forcedScore;
    }

    public void SetInSync(bool inSync)
    {
        m_inSync = inSync;
    }
}
