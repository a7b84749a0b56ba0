/*
 * Holds the battle HUD references set in the inspector and turns simulation state into display:
 * pause state and button sprite, feedback messages with colored text and a sound, one wave
 * indicator per wave, the super meter and hit streak text, and action point charges. The animator
 * receives triggers and integer levels. The last-known fields remember what was shown, so triggers
 * and tutorial events fire only on change. SimulationMaster must be assigned before SetPaused,
 * ShowFeedbackMessage or SetHitStreak run, since they read its assets and tutorial manager.
 * SetAPHoverCost only stores the cost, which appears on the next SetActionPoints.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

[System.Serializable]
public class BattleUI
{
    public bool IsPaused { get { return m_paused; } }
    public Fx KnownAP { get { return m_knownAP; } }
    public TutorialPointer[] TutorialPointers { get { return m_tutorialPointers; } }
    public TutorialDialog TutorialDialog { get { return m_tutorialDialog; } }
    public UIInputBlocker InputBlocker { get { return m_inputBlocker; } }
    public JITDialog JITDialog { get { return m_jitDialog; } }
    public GameObject CheatToggleObject { get { return m_cheatToggleObject; } }

    //
    //  Members
    //
    SimulationMaster    m_simulationMaster          = null;

    [SerializeField]
    Shaker              m_cameraShaker              = null;

    [SerializeField]
    PauseDisplay        m_pauseDisplay              = null;

    [SerializeField]
    Canvas              m_uiCanvas                  = null;

    [SerializeField]
    UnityEngine.UI.Button m_pauseButton             = null;

    bool m_paused                                   = false;
    bool m_allowPauseDisplay                        = true;

    [SerializeField]
    TextMeshProUGUI      m_hitStreakText            = null;

    [SerializeField]
    TextMeshProUGUI     m_debugText                 = null;

    [SerializeField]
    TextMeshProUGUI     m_feedbackMessageLabel      = null;

    [SerializeField]
    Color               m_feedbackColorNotice       = Color.white;

    [SerializeField]
    Color               m_feedbackColorError        = Color.white;

    [SerializeField]
    ActionChargeDisplay m_actionChargeDisplay       = null;

    [SerializeField]
    HitStreakIndicator  m_hitStreakIndicator        = null;

    [SerializeField]
    Animator            m_battleUIAnimator          = null;

    [SerializeField]
    RectTransform       m_waveContainer             = null;

    [SerializeField]
    float               m_waveIndicatorYStart       = 0.0f;

    [SerializeField]
    float               m_waveIndicatorYRepeat      = 0.0f;

    [SerializeField]
    GameObject          m_waveIndicatorPrefab       = null;

    [SerializeField]
    bool                m_showDebugStates           = false;

    [SerializeField]
    bool                m_showDebugTimes            = false;

    [SerializeField]
    Image               m_colorWheelRGB             = null;

    [SerializeField]
    Image               m_colorWheelYP              = null;

    [SerializeField]
    float               m_unitCardBleedSpeed        = 1.0f;

    [SerializeField]
    TutorialPointer[]   m_tutorialPointers          = null;

    [SerializeField]
    TutorialDialog      m_tutorialDialog            = null;

    [SerializeField]
    UIInputBlocker      m_inputBlocker              = null;

    [SerializeField]
    JITDialog           m_jitDialog                 = null;


    [SerializeField]
    GameObject          m_cheatToggleObject         = null;

    /// <summary>
    /// Minus one is below any level or point value computed here, so the first SetHitStreak always
    /// counts as a change and fires the animator triggers.
    /// </summary>
    int m_lastKnownStreakLevel                      = -1;
    int m_lastKnownStreakTextLevel                  = -1;
    Fx m_lastKnownSuperPoints                       = (Fx)(-1);

    /// <summary>
    /// Hover preview cost for the action charge display; only SetActionPoints reads it.
    /// </summary>
    int     m_apHoverCost                           = 0;
    Fx      m_knownAP                               = Fx.Zero;

    /// <summary>
    /// Indicators in wave-index order; SetWave grows or trims the list to match the wave count.
    /// </summary>
    List<WaveIndicator> m_waveIndicators            = null;
    //
    //  Constructor
    //

    public BattleUI()
    {
        //  No parameters.
        m_simulationMaster = null;
        m_paused = false;
        m_allowPauseDisplay = true;

        m_lastKnownStreakLevel = -1;
        m_lastKnownStreakTextLevel = -1;
        m_lastKnownSuperPoints = (Fx)(-1);

        m_apHoverCost = 0;
        m_knownAP = Fx.Zero;

        // The list is created here because SetWave reads its count before anything is added.
        m_waveIndicators = new List<WaveIndicator>();
    }

    //
    //  Accessors
    //
    public SimulationMaster SimulationMaster { get { return m_simulationMaster; } set { m_simulationMaster = value; } }
    public Shaker CameraShaker { get { return m_cameraShaker; } set { m_cameraShaker = value; } }
    public Canvas UICanvas { get { return m_uiCanvas; } }
    public ActionChargeDisplay APDisplay { get { return m_actionChargeDisplay; } }
    public TextMeshProUGUI DebugTextLabel { get { return m_debugText; } }
    public bool ShowDebugStates { get { return m_showDebugStates; } }
    public bool ShowDebugTimes { get { return m_showDebugTimes; } }
    public float UnitCardBleedSpeed { get { return m_unitCardBleedSpeed; } }
    public bool Paused { get { return m_paused; } }

    //
    //      -->In lieu of exposing a live RectTransform I will grant access to the real location of stuff
    //         that a user can interact with.
    //
    public Vector3 GetHitStreakWorldSpacePos()
    {
        // Each getter returns a transform position rather than the RectTransform, so callers get a
        // location but cannot move or resize the element.
        return m_hitStreakText.transform.position;
    }
    public Vector3 GetSuperMeterWorldSpacePos()
    {
        return m_hitStreakIndicator.transform.position;
    }
    public Vector3 GetAPMeterWorldSpacePos()
    {
        return m_actionChargeDisplay.transform.position;
    }
    public Vector3 GetElementWheelRGBWorldSpacePos()
    {
        return m_colorWheelRGB.transform.position;
    }
    public Vector3 GetElementWheelYPWorldSpacePos()
    {
        return m_colorWheelYP.transform.position;
    }
    public Vector3 GetPauseWorldSpacePos()
    {
        return m_pauseButton.transform.position;
    }
    public bool AllowPauseDisplay
    {
        get { return m_allowPauseDisplay; }
        set
        {
            m_allowPauseDisplay = value;
            // The pause overlay shows only when paused and allowed; re-applying it here makes a
            // change to the flag take effect at once while already paused.
            m_pauseDisplay.SetPaused(m_paused && m_allowPauseDisplay);
        }
    }

    public void SetPaused(bool paused)
    {
        // Returns early when nothing changes, so repeated calls neither re-apply the display nor
        // swap the sprite.
        if (m_paused != paused)
        {
            m_paused = paused;
            m_pauseDisplay.SetPaused(m_paused && m_allowPauseDisplay);
            // The sprite comes from SimulationMaster.BattleAssets, so the master must be set
            // before the first change of state.
            m_pauseButton.image.sprite = m_paused ? m_simulationMaster.BattleAssets.PausedSprite : m_simulationMaster.BattleAssets.UnpausedSprite;
        }
    }

    //
    //  Methods
    //

    public void ShowFeedbackMessage(string message, BattleConstants.FeedbackType type)
    {
        //  Set feeback message and color
        m_feedbackMessageLabel.text = message;
        // The trigger fires on every call, even when the same message is shown again.
        m_battleUIAnimator.SetTrigger("NewMessage");

        // Types other than Error and Notice fall through to white with no sound.
        Color color = Color.white;
        if (type == BattleConstants.FeedbackType.Error)
        {
            color = m_feedbackColorError;
            GameMaster.Instance.DefaultSfxPlayer.PlaySound(m_simulationMaster.BattleAssets.FeedbackErrorSound);
        }
        else if (type == BattleConstants.FeedbackType.Notice)
        {
            color = m_feedbackColorNotice;
            GameMaster.Instance.DefaultSfxPlayer.PlaySound(m_simulationMaster.BattleAssets.FeedbackNoticeSound);
        }
        m_feedbackMessageLabel.color = color;
    }

    public void SetWave(int currentWave, int totalWaves)
    {
        // Surplus indicators are destroyed from the end, so lowering the wave count keeps the
        // lowest-index ones.
        while (m_waveIndicators.Count > totalWaves)
        {
            GameObject.DestroyObject(m_waveIndicators[m_waveIndicators.Count - 1].gameObject);
            m_waveIndicators.RemoveAt(m_waveIndicators.Count - 1);
        }

        for(int i = 0; i < totalWaves; i++)
        {
            // Only missing indices are created; existing indicators keep their position and
            // repeatable flag.
            if (i >= m_waveIndicators.Count)
            {
                GameObject waveObj = GameObject.Instantiate(m_waveIndicatorPrefab) as GameObject;
                var wave = waveObj.GetComponent<WaveIndicator>();
                RectTransform rt = wave.transform as RectTransform;
                rt.SetParent(m_waveContainer, false);
                // Indicator i sits at yStart + yRepeat * i; for example, yStart 10 and yRepeat 40
                // put the third indicator (i = 2) at y 90.
                rt.anchoredPosition = new Vector2(0, m_waveIndicatorYStart + m_waveIndicatorYRepeat * i);
                // Only the first indicator is marked non-repeatable.
                wave.SetRepeatable(i > 0);
                m_waveIndicators.Add(wave);
            }

            var waveIndicator = m_waveIndicators[i];
            // The first flag marks the current wave and the second marks the waves before it, with
            // currentWave counted from zero. For currentWave 1 of 3, index 0 gets (false, true),
            // index 1 gets (true, false) and index 2 gets (false, false). A currentWave of
            // totalWaves or more marks every indicator as passed.
            waveIndicator.SetWaveStatus(i == currentWave, i < currentWave);
        }
    }

    public void SetHitStreak(int hitStreak, Fx superPoints)
    {
        m_hitStreakText.text = Localization.Instance.Get("strHitStreak", "streak", "" + hitStreak);

        int meterLevel = 0;
        Fx currentSegmentStart = 0;
        Fx currentSegmentEnd = 0;
        Fx currentSegmentPoints = superPoints;
        // Finds the highest segment whose start superPoints has reached, along with that segment's
        // bounds. With, say, MaxSuperPoints 300 and 100 per segment there are 3 segments;
        // superPoints 150 passes starts 0 and 100, stops at 200, and gives meterLevel 1, start 100
        // and end 200.
        for(int i = 0, segmentCount = (int)(BattleConstants.MaxSuperPoints / BattleConstants.SuperPointsPerSegment); i < segmentCount; i++)
        {
            Fx pointLevel = i * BattleConstants.SuperPointsPerSegment;   
            if (superPoints >= pointLevel)
            {
                meterLevel = i;
                currentSegmentStart = currentSegmentEnd = pointLevel;
                if (i < segmentCount)
                {
                    currentSegmentEnd = (i + 1) * BattleConstants.SuperPointsPerSegment;
                }   
            }
            else
            {
                // Segment starts only rise, so the first one not reached ends the search.
                break;
            }
        }

        int textStreakLevel = BattleConstants.CalculateTierForHitStreak((uint)hitStreak);

        m_battleUIAnimator.SetInteger("HitStreakLevel", meterLevel);
        m_battleUIAnimator.SetInteger("HitStreakTextLevel", textStreakLevel);
        if (meterLevel != m_lastKnownStreakLevel)
        {
            m_lastKnownStreakLevel = meterLevel;
            m_battleUIAnimator.SetTrigger("LevelUpdated");
        }

        if (textStreakLevel != m_lastKnownStreakTextLevel)
        {
            // The combo-streak tutorial event fires when the text tier goes from zero or the
            // initial -1 to 1 or more, and again each time it drops back to zero and rises.
            if (m_lastKnownStreakTextLevel <= 0 && textStreakLevel >= 1)
            {
                m_simulationMaster.TutorialManager.OnJITTutorialEvent("JITComboStreak");
            }
            m_lastKnownStreakTextLevel = textStreakLevel;
            m_battleUIAnimator.SetTrigger("TextLevelUpdated");
        }

        if (superPoints != m_lastKnownSuperPoints)
        {
            // The max-super tutorial event is raised on every change of points while at or above
            // the maximum, not only on first reaching it.
            if(superPoints >= BattleConstants.MaxSuperPoints)
            {
                m_simulationMaster.TutorialManager.OnJITTutorialEvent("JITMaxSuper");
            }
            m_lastKnownSuperPoints = superPoints;
        }
        Fx fillRange = currentSegmentEnd - currentSegmentStart;
        // Continuing the example, (150 - 100) / (200 - 100) gives 0.5, and 300 points in the last
        // segment 200..300 give 1.0. A zero range, as with negative points that reach no segment
        // start, reports a full 1.0. Points above the last segment's end give a value above 1.
        float fillPercent = fillRange > 0 ? (float)(currentSegmentPoints - currentSegmentStart) / (float)fillRange : 1.0f;

        m_hitStreakIndicator.SetMeterFill(hitStreak, meterLevel, fillPercent);
    }

    public void SetAPHoverCost(int hoverCost)
    {
        m_apHoverCost = hoverCost;
    }
    /// <summary>
    /// Stores the value for KnownAP and pushes it, with the last stored hover cost, to the charge
    /// display.
    /// </summary>
    public void SetActionPoints(Fx actionPoints)
    {
        m_knownAP = actionPoints;
        m_actionChargeDisplay.SetCharges((float)actionPoints, m_apHoverCost);
    }

    public void SetGameTime(string gameTimeText)
    {
    }
}
