/*
 * Updates the hit streak meter: its fill, its level text and two Animator integers, all at once.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HitStreakIndicator : MonoBehaviour
{
    [SerializeField]
    private Image m_meterFill;

    [SerializeField]
    private TextMeshProUGUI m_meterLevelText;

    private Animator m_animator;

    void Awake()
    {
        m_animator = GetComponent<Animator>();
    }

    public void SetMeterFill(int hitStreak, int meterLevel, float fillPercent)
    {
        // Fill is clamped to 0..1, so a value of 1.3 shows a full meter.
        m_meterFill.fillAmount = Mathf.Clamp01(fillPercent);
        m_meterLevelText.text = string.Empty + meterLevel;
        m_animator.SetInteger("HitStreak", hitStreak);
        m_animator.SetInteger("MeterLevel", meterLevel);
    }
}
