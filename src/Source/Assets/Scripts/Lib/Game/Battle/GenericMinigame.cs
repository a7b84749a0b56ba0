/*
 * Runs a timing minigame for one battle skirmish and then plays the attack. BeginMinigame lays out
 * one critical window per hit along a timeline, pools zone and feedback markers and places them
 * along the cursor path, then starts RunMainSequence. For player attacks that sequence runs intro,
 * main loop and outro; for other attacks it scores every hit Good. In either case it then plays
 * the attack through the attack controller. During the main loop an input mark is scored against
 * the current window, and a window left unmarked is scored once its good band has passed. Visual
 * damage and health events received from outside are stored and handed to the attack, and
 * ReportNextScore sends scores to the listener one at a time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using System;
using System.Collections;
using System.Collections.Generic;

public class GenericMinigame : BaseMinigame
{
  /// <summary>
  /// Outcome of one run, created fresh by BeginMinigame and read by the outro and by RunAttack.
  /// </summary>
  protected class MinigameResults
  {
    /// <summary>
    /// One entry per hit zone. Entries stay Miss until the main loop copies in the window scores,
    /// or become Good when the minigame is skipped.
    /// </summary>
    public TimingScore[]        Scores;
    /// <summary>
    /// True only when every score is Perfect; it picks the outro trigger and the whoosh sound.
    /// </summary>
    public bool                 PerfectCriticals;
    /// <summary>
    /// Sum of the damage from every visual damage event received since BeginMinigame.
    /// </summary>
    public uint                 TotalDamage;
    /// <summary>
    /// Only the latest event is kept; earlier ones are overwritten.
    /// </summary>
    public BattleEvent          VisualDamageEvent;
    public BattleEvent          VisualHealthEvent;
  }

  /// <summary>
  /// Per-skirmish inputs, built in BeginMinigame and exposed through MinigameAttackSequenceData.
  /// </summary>
  public class AttackSequenceData
  {
    public SkirmishParameters SkirmishParams;
    public UnitCard           AttackerCard;
    public UnitCard           DefenderCard;
    /// <summary>
    /// Sets the number of windows, zone markers and scores for the run.
    /// </summary>
    public int                NumHitZones;
    public bool               PlayerAttacking;
    /// <summary>
    /// Set only when the attacking unit is a player unit; otherwise the interactive phases are
    /// skipped.
    /// </summary>
    public bool               RunMinigame;
    public bool               RunVisuals;
  }

  /// <summary>
  /// Timing of one hit, in seconds from the start of the timeline. The times run in this order:
  /// cycle start, good start, perfect start, perfect end, good end, cycle end. The perfect band is
  /// centred in the good band.
  /// </summary>
  protected class CriticalWindow
  {
    public float ImpactTime = 0.0f;        // Absolute time artwork vents
    public float CycleStartTime = 0.0f;    // Times cursor is in this bin
    public float GoodStartTime = 0.0f;
    public float PerfectStartTime = 0.0f;
    public float PerfectEndTime = 0.0f;
    public float GoodEndTime = 0.0f;
    public float CycleEndTime = 0.0f;

    /// <summary>
    /// Stays Miss until DoMark scores the window.
    /// </summary>
    public TimingScore Score = TimingScore.Miss;

    /// <summary>
    /// Set by the first DoMark on this window; any later mark on it is ignored.
    /// </summary>
    public bool Marked = false;
  }

  /// <summary>
  /// Inactive before and after a run, Animating during the intro and attack playback, and
  /// MinigameActive only while the main loop accepts marks.
  /// </summary>
  protected enum MinigameState
  {
    Inactive,
    Animating,
    MinigameActive
  };

  protected const string AnimatorParamStreakTier       = "StreakTier";
  protected const string AnimatorTriggerMinigameIntro  = "MinigameIntro";
  protected const string AnimatorTriggerMinigameOutroNormal    = "MinigameOutroNormal";
  protected const string AnimatorTriggerMinigameOutroPerfect   = "MinigameOutroPerfect";

  /// <summary>
  /// ActualButtonMark ignores marks requested before this much minigame time has passed.
  /// </summary>
  protected const float MinHitWaitTime = 0.05f;

  /// <summary>
  /// Times before speed scaling, which BeginMinigame multiplies by the scale factor. Base covers
  /// one hit and AddOn each further hit; LeadIn is the opening stretch with no windows; MinBuffer
  /// is the smallest gap before a window and after the last one.
  /// </summary>
  [SerializeField]  protected float m_unscaledBaseTime          = 0.75f;
  [SerializeField]  protected float m_unscaledAddOnTime         = 0.25f;
  [SerializeField]  protected float m_unscaledLeadInTime        = 0.25f;
  [SerializeField]  protected float m_unscaledMinBufferTime     = 0.15f;

  [SerializeField]  protected GameObject  m_zoneControllerPrefab;
  [SerializeField]  protected GameObject  m_feedbackControllerPrefab;
  [SerializeField]  protected BaseCursorController m_cursorController;
  [SerializeField]  protected BaseAttackController  m_attackController;
  [SerializeField]  protected Transform   m_minigameHolder;
  [SerializeField]  protected Transform   m_cursorContainer;
  [SerializeField]  protected Transform   m_cursorStart;
  [SerializeField]  protected Transform   m_cursorEnd;
  [SerializeField]  protected SimpleButton3D m_markButton;

  /// <summary>
  /// The outro reads this as a fraction of the timeline to find where the shine sweep is.
  /// </summary>
  [HideInInspector] public float          AnimatableShineTween = 0.0f;

  protected MinigameState         m_state = MinigameState.Inactive;
  protected AttackSequenceData    m_attackSequenceData = null;
  protected MinigameResults       m_minigameResults = null;
  /// <summary>
  /// Pools that grow to the largest hit count seen and never shrink; entries beyond the current
  /// count are hidden or left unused.
  /// </summary>
  protected List<CriticalWindow>  m_criticalWindows = new List<CriticalWindow>();
  protected List<BaseZoneController> m_zoneControllers = new List<BaseZoneController>();
  protected List<BaseFeedbackController> m_feedbackControllers = new List<BaseFeedbackController>();
  protected Animator          m_animator = null;
  /// <summary>
  /// Full timeline length in seconds; the cursor's position is the current time divided by this.
  /// </summary>
  protected float m_startToEndTime = 0.0f;
  /// <summary>
  /// Derived each run from the critical window size; only its inverse is used, to scale the
  /// timeline.
  /// </summary>
  protected float m_speed = 0.0f;
  protected float m_currentTime = 0.0f;
  /// <summary>
  /// Index of the window being played; it advances once the current time passes that window's cycle
  /// end.
  /// </summary>
  protected int   m_currentAttack = 0;
  /// <summary>
  /// Set by ActualButtonMark and consumed on the next main loop frame.
  /// </summary>
  protected bool  m_requestMark = false;
  /// <summary>
  /// While set, minigame time stops advancing; when the cursor reaches a perfect band, time also
  /// jumps to that band's centre.
  /// </summary>
  protected bool  m_freezeTime = false;
  protected bool  m_minigameIntroDone = false;
  protected bool  m_minigameOutroDone = false;
  /// <summary>
  /// Last hit streak shown in the UI; the max value serves as "nothing shown yet", so the first
  /// report updates the display.
  /// </summary>
  protected uint  m_lastShowCritStreak = uint.MaxValue;
  /// <summary>
  /// Number of scores already sent to the listener, which are sent in order.
  /// </summary>
  protected int   m_numScoresReported = 0;

  public bool IsActive                        { get { return m_state != MinigameState.Inactive; } }

  public bool FreezeTime                      { get { return m_freezeTime; } set { m_freezeTime = value; } }
  public AttackSequenceData MinigameAttackSequenceData { get { return m_attackSequenceData; } }

  protected override void Awake()
  {
    // The intro and outro triggers need an Animator on this same object.
    m_animator = GetComponent<Animator>();

    m_state = MinigameState.Inactive;
    m_attackSequenceData = null;
    m_minigameResults = null;
    m_criticalWindows = new List<CriticalWindow>();
    m_zoneControllers = new List<BaseZoneController>();
    m_feedbackControllers = new List<BaseFeedbackController>();
  }

  protected override void Start()
  {
    // The main loop shows the button only while marks are accepted.
    m_markButton.gameObject.SetActive(false);
  }

  /// <summary>
  /// Returns the holder together with the cursor's start and end points, converted into the
  /// holder's local space.
  /// </summary>
  protected override void GetMinigameGuidelines(out Transform  mainHolder,
                                                out Vector3    leftPoint,
                                                out Vector3    rightPoint)
  {
    mainHolder = m_minigameHolder;
    leftPoint = m_minigameHolder.worldToLocalMatrix.MultiplyPoint(m_cursorStart.position);
    rightPoint = m_minigameHolder.worldToLocalMatrix.MultiplyPoint(m_cursorEnd.position);
  }

  public Vector3 GetCursorWorldPos()
  {
    return m_cursorController.transform.position;
  }

  public Vector3 GetCritWindowWorldPos()
  {
    // Returns the first zone marker's position, or the origin if no marker has been made yet.
    BaseZoneController zoneController = (m_zoneControllers.Count > 0) ? m_zoneControllers[0] : null;
    if (zoneController != null)
    {
      return zoneController.transform.position;
    }

    return Vector3.zero;
  }

  /// <summary>
  /// Prepares a run and starts it. NumAttacks must be at least one, because the first and last
  /// windows are indexed directly and the post-lead-in time is divided by the count.
  /// </summary>
  public override void BeginMinigame(SkirmishParameters skirmishParams)
  {
    base.BeginMinigame(skirmishParams);

    m_attackController.SimulationMaster = m_simulationMaster;
    m_freezeTime = false;

    // init data to hand to visual updates/minigame.. and to result in
    {
      {
        UnitInstance unit = m_battleSimulation.GetUnit(skirmishParams.AttackerId);
        UnitCard attackerCard = m_simulationMaster.GameBoard.GetUnitCard(skirmishParams.AttackerId);
        UnitCard defenderCard = m_simulationMaster.GameBoard.GetUnitCard(skirmishParams.DefenderId);

        AttackSequenceData newData = new AttackSequenceData();
        {
          newData.SkirmishParams = skirmishParams;
          newData.AttackerCard = attackerCard;
          newData.DefenderCard = defenderCard;
          newData.NumHitZones = (int)skirmishParams.NumAttacks;
          newData.PlayerAttacking = unit.IsPlayerUnit;
          // The minigame runs only for player attacks.
          newData.RunMinigame = unit.IsPlayerUnit;
          newData.RunVisuals = true;
        }
        m_attackSequenceData = newData;
      }

      {
        MinigameResults  newData = new MinigameResults();
        {
          newData.Scores = new TimingScore[m_attackSequenceData.NumHitZones];
          for(int i = 0; i < newData.Scores.Length; ++i)
          {
            newData.Scores[i] = TimingScore.Miss;
          }
        }
        m_minigameResults = newData;

        m_minigameResults.PerfectCriticals = false;
        m_minigameResults.VisualDamageEvent = null;
        m_minigameResults.VisualHealthEvent = null;
        m_minigameResults.TotalDamage = 0;
      }
    }

    m_startToEndTime = 0.0f;
    m_currentAttack = 0;
    m_currentTime = 0.0f;
    m_requestMark = false;
    m_speed = 1.0f;
    m_numScoresReported = 0;

    m_lastShowCritStreak = uint.MaxValue;

    // Only player attacks get a streak-based scale; all others use scale 1, the widest window.
    float critWindowScale = 1.0f;
    if (m_attackSequenceData.PlayerAttacking)
    {
      critWindowScale = BattleConstants.CalculateCriticalWindowScale(skirmishParams.HitStreak);
    }
    // The critical window shrinks from 0.25 s to 0.075 s as the scale drops from 1 to 0.
    float unscaledCritWindow = Mathf.Lerp(0.075f, 0.25f, critWindowScale);

    // Scale 1 gives a 0.25 s window, speed 1 and a scale factor of 1. Scale 0 gives 0.075 s, speed
    // about 3.33 and a factor of 0.3, so the timeline is 0.3 times as long while the window keeps
    // the same share of it.
    m_speed = 0.25f / unscaledCritWindow;
    float scaledSpeed = 1.0f / m_speed;

    int numAttacks = m_attackSequenceData.NumHitZones;
    // With the default fields and three hits: 0.75 + 0.25 × 2 = 1.25 s.
    float unscaledMinigameTime = m_unscaledBaseTime + m_unscaledAddOnTime * (numAttacks - 1);
    float scaledMinigameTime = unscaledMinigameTime * scaledSpeed;

    // This is the time after the lead-in, where the windows and gaps go. For 1.25 s at scale 1 it
    // is 1.0 s.
    float scaledLeadInTime = (unscaledMinigameTime - m_unscaledLeadInTime) * scaledSpeed;
    // Each good band is the critical window, capped just under an equal share of that time:
    // min(0.25, 1.0 / 3 × 0.99) = 0.25.
    float possibleCritTotal = Mathf.Min(unscaledCritWindow, (scaledLeadInTime / numAttacks) * 0.99f);
    // The perfect band grows from 0.0375 s to 0.075 s with the scale and never exceeds the good
    // band.
    float critWindowPerfect = Mathf.Min(possibleCritTotal, Mathf.Lerp(0.0375f,0.075f, critWindowScale));
    // Time left for the gaps: 1.0 − 3 × 0.25 = 0.25 s.
    float bufferTotal       = Mathf.Max(0.0f, scaledLeadInTime - (possibleCritTotal * numAttacks));
    float minBufferTime     = m_unscaledMinBufferTime * scaledSpeed;

    // Setup critical bins in the 0-1 range, they will be adjusted in aspect to the input range later
    List<float> bins = new List<float>();

    for(int i = 0; i < numAttacks; ++i)
    {
      // Random split points. After 0 and 1 are added and the list is sorted, consecutive
      // differences give each gap's share of the gap time; only the first n of the n+1 gaps are
      // used.
      bins.Add(UnityEngine.Random.Range(0.001f, 0.999f));
    }

    bins.Add(0.0f);
    bins.Add(1.0f);
    bins.Sort();

    // Setup per bin critical window with layering
    while(m_criticalWindows.Count < numAttacks)
    {
      // Reused windows are fully overwritten below; their cycle bounds are set afterwards.
      m_criticalWindows.Add(new CriticalWindow());
    }

    // Windows begin after the scaled lead-in, which is 0.25 s with the defaults at scale 1.
    float currentTime = scaledMinigameTime - scaledLeadInTime;

    for(int i = 0; i < numAttacks; ++i)
    {
      // Example: bins 0, 0.2, 0.5, 0.9, 1 with 0.25 s of gap time give gaps of 0.05, 0.075 and 0.1
      // s. Each is raised to the 0.15 s minimum, so the good bands are 0.4–0.65, 0.8–1.05 and
      // 1.2–1.45.
      float nextAttackSpacing = (bins[i+1] - bins[i]) * bufferTotal;

      if (nextAttackSpacing < minBufferTime)
      {
        nextAttackSpacing = minBufferTime;
      }

      float goodWindowStart  = currentTime + nextAttackSpacing;
      float goodWindowEnd    = goodWindowStart + possibleCritTotal;
      float goodWindowCenter = (goodWindowStart + goodWindowEnd) * 0.5f;

      CriticalWindow window = m_criticalWindows[i];
      {
        window.ImpactTime         = goodWindowCenter;
        window.GoodStartTime      = goodWindowStart;
        window.PerfectStartTime   = goodWindowCenter - critWindowPerfect * 0.5f;
        window.PerfectEndTime     = goodWindowCenter + critWindowPerfect * 0.5f;
        window.GoodEndTime        = goodWindowEnd;
        window.Marked             = false;
        window.Score              = TimingScore.Miss;
      }

      currentTime = goodWindowEnd;
    }

    // Cycles tile the whole timeline, so some window always owns the cursor. The first cycle
    // starts at zero, each boundary sits midway between neighbouring good bands, and the last
    // cycle ends at the timeline's end.
    m_criticalWindows[0].CycleStartTime = 0;

    for(int i = 1; i < numAttacks; ++i)
    {
      // Split at the center between
      float goodCycleDivider = (m_criticalWindows[i-1].GoodEndTime + m_criticalWindows[i].GoodStartTime) * 0.5f;

      m_criticalWindows[i-1].CycleEndTime = goodCycleDivider;
      m_criticalWindows[i].CycleStartTime = goodCycleDivider;
    }

    // Minimum gaps can push windows past the planned length. In the example above the last band
    // ends at 1.45 s, so the timeline grows from 1.25 s to 1.6 s.
    scaledMinigameTime          = Mathf.Max(scaledMinigameTime, m_criticalWindows[numAttacks-1].GoodEndTime + minBufferTime);
    m_criticalWindows[numAttacks-1].CycleEndTime = scaledMinigameTime;

    // Cache off controller adjust values
    float inverseStart = 1.0f / scaledMinigameTime;
    {
      m_startToEndTime = scaledMinigameTime;
    }

    // Instatiate zones
    while(m_zoneControllers.Count < numAttacks)
    {
      GameObject obj = GameUtil.InstantiateScale(m_zoneControllerPrefab);
      obj.transform.SetParent(m_cursorContainer, false);

      BaseZoneController objController = obj.GetComponent<BaseZoneController>();
      if (objController != null)
      {
        m_zoneControllers.Add(objController);
      }
      else
      {
        Debug.LogWarning("Zone prefab does not have component " + typeof(BaseZoneController));
      }
    }

    while(m_feedbackControllers.Count < numAttacks)
    {
      GameObject obj = GameUtil.InstantiateScale(m_feedbackControllerPrefab);
      obj.transform.SetParent(m_cursorContainer, false);

      BaseFeedbackController objController = obj.GetComponent<BaseFeedbackController>();
      if (objController != null)
      {
        m_feedbackControllers.Add(objController);
      }
      else
      {
        Debug.LogWarning("Feedback prefab does not have component " + typeof(BaseFeedbackController));
      }
    }

    // Configure visuals..
    {
      Vector3 origCursorPos           = m_cursorStart.localPosition;
      Vector3 cursorEndPoint          = m_cursorEnd.localPosition;
      Vector3 cursorPointsDirection   = cursorEndPoint - origCursorPos;
      float   cursorPointsMagnitude   = cursorPointsDirection.magnitude;

      // Markers beyond this run's hit count stay in the pool but are hidden.
      for(int i = 0; i < m_zoneControllers.Count; ++i)
      {
        BaseZoneController controller = m_zoneControllers[i];

        if (i < numAttacks)
        {
          CriticalWindow window = m_criticalWindows[i];
          controller.gameObject.SetActive(true);

          float goodTimeCenter = (window.GoodStartTime + window.GoodEndTime) * 0.5f;
          float goodTimeWidth = window.GoodEndTime - window.GoodStartTime;
          float perfectTimeCenter = (window.PerfectStartTime + window.PerfectEndTime) * 0.5f;
          float perfectTimeWidth = window.PerfectEndTime - window.PerfectStartTime;

          // Each marker sits at its good band's centre along the path; widths become distances by
          // scaling their fraction by the path length.
          float normalizedWindow = goodTimeCenter * inverseStart;
          float normalizedGoodWidth = goodTimeWidth * inverseStart;
          float normalizedImpactTime = perfectTimeCenter * inverseStart;
          float normalizedPerfWidth = perfectTimeWidth * inverseStart;

          controller.transform.localPosition = origCursorPos + (cursorPointsDirection * normalizedWindow);

          // The third argument is the perfect band's offset from the good band's centre, which is
          // zero for windows built as above.
          controller.Configure((normalizedGoodWidth * cursorPointsMagnitude),
                               (normalizedPerfWidth * cursorPointsMagnitude),
                               ((normalizedImpactTime - normalizedWindow) * cursorPointsMagnitude),
                               3);
        }
        else
        {
          controller.gameObject.SetActive(false);
        }
      }
    }

    // Hide all feedback markers..
    for(int i = 0; i < m_feedbackControllers.Count; ++i)
    {
      BaseFeedbackController controller = m_feedbackControllers[i];
      controller.gameObject.SetActive(false);
    }

    m_cursorController.transform.localPosition = m_cursorStart.localPosition;

    // Start it!
    IEnumerator wrapper = RunMainSequence();
    // The coroutine runs on this component, so the run continues over later frames.
    StartCoroutine(wrapper);
  }

  /// <summary>
  /// Intro, main loop and outro run only when RunMinigame is set; otherwise the sequence waits one
  /// frame and scores every hit Good. The attack always plays, after which the state becomes
  /// Inactive and the listener is told.
  /// </summary>
  private IEnumerator RunMainSequence()
  {
    IEnumerator next;

    if (m_attackSequenceData.RunMinigame)
    {
      m_animator.SetInteger(AnimatorParamStreakTier, 3);

      next = RunMinigameIntro();
      yield return StartCoroutine(next);

      m_simulationMaster.TutorialManager.OnTutorialEvent("eventMinigameVisible");

      next = RunMinigameMain();
      yield return StartCoroutine(next);
      
      next = RunMinigameOutro();
      yield return StartCoroutine(next);
    }
    else
    {
      yield return null;

      // Force auto-hits
      for(int i = 0; i < m_minigameResults.Scores.Length; ++i)
      {
        m_minigameResults.Scores[i] = TimingScore.Good;
      }
    }

    // Play the attack!
    {
      IEnumerator wrapper;

      wrapper = RunAttack();
      yield return StartCoroutine(wrapper);
    }

    // finito
    m_state = MinigameState.Inactive;
    if (m_listener != null)
    {
      m_listener.OnMinigameFinished(this);
    }
  }

  /// <summary>
  /// Waits until OnMinigameIntroFinishedAnimationCB sets the flag.
  /// </summary>
  protected virtual IEnumerator RunMinigameIntro()
  {
    m_state = MinigameState.Animating;
    m_minigameIntroDone = false;
    m_animator.SetTrigger(AnimatorTriggerMinigameIntro);

    while(!m_minigameIntroDone)
    {
      yield return null;
    }
  }

  protected void OnMinigameIntroFinishedAnimationCB()
  {
    m_minigameIntroDone = true;
  }

  /// <summary>
  /// Each frame advances minigame time, moves the cursor and processes only the current window.
  /// When the last cycle ends, the window scores are copied into the results.
  /// </summary>
  protected virtual IEnumerator RunMinigameMain()
  {
    m_state = MinigameState.MinigameActive;
    m_markButton.gameObject.SetActive(m_attackSequenceData.RunMinigame);

    while(true)
    {
      float prevFrameTime = m_currentTime;
      float dt            = Time.deltaTime;       // Always make "time" visually progress

      if (m_freezeTime)
      {
        // Zero dt stops both cursor movement and window progress while frozen.
        dt = 0.0f;
      }

      m_currentTime += dt;

      // Simulate window attacks...
      int numAttacks = (int)m_attackSequenceData.SkirmishParams.NumAttacks;
      {
        // Animate cursor
        m_cursorController.transform.localPosition = Vector3.Lerp(m_cursorStart.localPosition,
                                                                  m_cursorEnd.localPosition,
                                                                  m_currentTime / m_startToEndTime);

        if (m_currentAttack < numAttacks)
        {
          // Window progression - do early check on "requested marks" so input is kinda responsive.. but not
          //                      really..
          CriticalWindow window = m_criticalWindows[m_currentAttack];
          {
            // A requested mark is timed at the previous frame's time, before this frame's advance.
            // A request on a window that is already marked is dropped.
            if (m_requestMark)
            {
              m_requestMark = false;

              if (!window.Marked)
              {
                DoMark(m_currentAttack, prevFrameTime);
              }
            }

            // An unmarked window whose good band has passed is marked at the current time. That
            // time is at or past the good end, so it scores Miss unless cheats change it.
            if ((window.GoodEndTime <= m_currentTime) && !window.Marked)
            {
              DoMark(m_currentAttack, m_currentTime);
            }

            // At most one window advance happens per frame; passing the last window's cycle end
            // leaves the loop.
            if (window.CycleEndTime <= m_currentTime)
            {
              ++m_currentAttack;

              if (m_currentAttack >= numAttacks)
              {
                break;
              }
            }

            // Fires once per window, on the frame that crosses the perfect start. Under freeze,
            // time jumps to the perfect centre, so a later mark is timed there.
            if (prevFrameTime < window.PerfectStartTime && m_currentTime >= window.PerfectStartTime)
            {
              m_simulationMaster.TutorialManager.OnTutorialEvent("eventMinigameAtCrit");

              if (m_freezeTime)
              {
                m_currentTime = (window.PerfectStartTime + window.PerfectEndTime) * 0.5f;
              }
            }
          }
        }
      }

      yield return null;
    }

    m_markButton.gameObject.SetActive(false);

    // Stays true only if every copied score is Perfect.
    m_minigameResults.PerfectCriticals = true;
    for(int i = 0; i < m_minigameResults.Scores.Length; ++i)
    {
      TimingScore score = m_criticalWindows[i].Score;
      m_minigameResults.Scores[i] = score;
      m_minigameResults.PerfectCriticals &= (score == TimingScore.Perfect);
    }
  }

  private IEnumerator RunMinigameOutro()
  {
    m_minigameOutroDone = false;
    m_animator.SetTrigger(m_minigameResults.PerfectCriticals ? AnimatorTriggerMinigameOutroPerfect : AnimatorTriggerMinigameOutroNormal);

    if (m_minigameResults.PerfectCriticals)
    {
      GameMaster.Instance.DefaultSfxPlayer.PlaySound(m_simulationMaster.BattleAssets.MinigameWhooshSound);
    }

    // Upper limit of the zone scan, lowered each time a zone is converted.
    int lastConvertedIndex = m_criticalWindows.Count;

    while(!m_minigameOutroDone)
    {
      yield return null;

      {
        // Each frame converts only the first zone whose impact time is at or after the shine time,
        // then limits later scans to lower indices. Example: impacts 0.525, 0.925, 1.325 on a 1.6
        // s timeline. A tween of 0.75 gives 1.2, converting zone 2; a tween of 0.5 gives 0.8,
        // converting zone 1.
        float time = AnimatableShineTween * m_startToEndTime;

        for(int i = 0; i < lastConvertedIndex; ++i)
        {
          if (time <= m_criticalWindows[i].ImpactTime)
          {
            m_zoneControllers[i].SetPerfect();
            lastConvertedIndex = Mathf.Min(lastConvertedIndex, i);
          }
        }
      }
    }
  }

  private void OnMinigameOutroNearlyFinishedAnimationCB()
  {
    // Ends the outro wait, which lets the attack begin before the outro animation completes.
    m_minigameOutroDone = true;
  }

  private void OnMinigameOutroFinishedAnimationCB()
  {
  }

  /// <summary>
  /// Builds the attack parameters from the scores and streak, then waits for the attack controller
  /// to play the attack.
  /// </summary>
  private IEnumerator RunAttack()
  {
    m_state = MinigameState.Animating;

    // Report remaining scores
    while(m_numScoresReported < m_minigameResults.Scores.Length)
    {
      ReportNextScore();
    }

    // Have enough .. do wrap up visuals..
    int numCrits = 0;
    int numHits = 0;
    int numMisses = 0;

    for(int i = 0; i < m_attackSequenceData.NumHitZones; ++i)
    {
      numCrits += (m_minigameResults.Scores[i] == TimingScore.Perfect) ? 1 : 0;
      numHits += (m_minigameResults.Scores[i] == TimingScore.Good) ? 1 : 0;
      numMisses += (m_minigameResults.Scores[i] == TimingScore.Miss) ? 1 : 0;
    }

    // Recomputed here because the skipped-minigame path never sets PerfectCriticals; in that path
    // all scores are Good, so this is false.
    bool perfectCrits = (numCrits == m_attackSequenceData.NumHitZones);
    int streakTier = BattleConstants.CalculateTierForHitStreak(m_attackSequenceData.SkirmishParams.HitStreak);

    // Should the attack really be a hit??  If the player did not land any scoring hits then we
    //  need to avoid showing the hit animation.
    BaseAttackController.AttackParameters attackParams = new BaseAttackController.AttackParameters();
    {
      attackParams.AttackerCard = m_attackSequenceData.AttackerCard;
      attackParams.DefenderCard = m_attackSequenceData.DefenderCard;
      attackParams.VisualDamageEvent = m_minigameResults.VisualDamageEvent;
      attackParams.VisualHealthEvent = m_minigameResults.VisualHealthEvent;
      attackParams.Effectiveness = m_attackSequenceData.SkirmishParams.TypeEffectiveness;
      attackParams.DamageType = m_attackSequenceData.SkirmishParams.DamageType;
      attackParams.DoCameraZooms = m_attackSequenceData.PlayerAttacking;
      // Any Good or Perfect counts as a hit; all Misses play the attack as a non-hit.
      attackParams.Hit = ((numHits + numCrits) > 0) ? true : false;
      attackParams.TotalDamage = m_minigameResults.TotalDamage;
      // All Perfect gives tier 3; otherwise one below the streak tier, floored at 0. Example: tier
      // 2 gives 1, and tier 0 gives −1, raised to 0.
      attackParams.StreakTier = Mathf.Max(perfectCrits ? 3 : (streakTier - 1), 0);
      // Full critical effects need a player hit, plus either a nonzero streak tier or all Perfect
      // scores.
      attackParams.FullCritEffects = (attackParams.Hit && m_attackSequenceData.PlayerAttacking && ((streakTier > 0) || perfectCrits));
    }

    yield return m_attackController.PlayAttack(attackParams);

    // no exit animations
    yield return null;
  }

  /// <summary>
  /// Sends the next unreported score in order and refreshes the hit-streak UI when the local
  /// player's streak has changed. Once every score is reported it does nothing, so RunAttack can
  /// call it until all are sent.
  /// </summary>
  public void ReportNextScore()
  {
    if (m_numScoresReported < m_minigameResults.Scores.Length)
    {
      if (m_listener != null)
      {
        m_listener.OnMinigameScored(this, m_minigameResults.Scores[m_numScoresReported]);
      }

      if (m_battleSimulation != null)
      {
        BattlePlayer player = m_battleSimulation.GetPlayer(m_simulationMaster.LocalPlayerIndex);

        // Comparing against the last shown value avoids updating the UI again for an unchanged
        // streak.
        if (m_lastShowCritStreak != player.HitStreak)
        {
          m_lastShowCritStreak = player.HitStreak;
          m_simulationMaster.BattleUI.SetHitStreak((int)m_lastShowCritStreak, player.SuperPoints);
        }
      }

      ++m_numScoresReported;
    }
  }

  public override void OnVisualDamageEvent(BattleEvent be)
  {
    m_minigameResults.VisualDamageEvent = be;
    // Damage accumulates across every event, while only the latest event is kept.
    m_minigameResults.TotalDamage += be.UnitTookDamage_DamagePacket.Damage;
  }

  public override void OnVisualHealthEvent(BattleEvent be)
  {
    m_minigameResults.VisualHealthEvent = be;
  }

  private void OnOutroHideFeedbackMarkers()
  {
    // Markers are only shown when the minigame ran, so otherwise there is nothing to reset.
    if (m_attackSequenceData.RunMinigame)
    {
      for(int i = 0; i < m_feedbackControllers.Count; ++i)
      {
        BaseFeedbackController controller = m_feedbackControllers[i];

        controller.Reset();
        controller.gameObject.SetActive(false);
      }
    }
  }

  /// <summary>
  /// Marks directly, without the pointer check that OnButtonMark makes.
  /// </summary>
  public void DoProgramaticMark()
  {
    ActualButtonMark();
  }

  /// <summary>
  /// Ignores the press when any raycast result under the mouse has a Button component, so clicking
  /// a UI button does not also mark.
  /// </summary>
  private void OnButtonMark()
  {
    if (EventSystem.current != null)
    {
      PointerEventData pointerEvent = new PointerEventData(EventSystem.current);
      pointerEvent.position = Input.mousePosition;

      List<RaycastResult> hitList = new List<RaycastResult>();
      EventSystem.current.RaycastAll(pointerEvent, hitList);

      for(int i = 0; i < hitList.Count; ++i)
      {
        GameObject hitObj = hitList[i].gameObject;

        Button button = hitObj.GetComponent<Button>();
        if (button != null)
        {
          return;
        }
      }
    }

    ActualButtonMark();
  }

  private void ActualButtonMark()
  {
    // Marks count only while the main loop is active, a window remains, and more than
    // MinHitWaitTime has passed.
    if (m_state == MinigameState.MinigameActive)
    {
      if (m_currentAttack >= 0 && m_currentAttack < m_attackSequenceData.SkirmishParams.NumAttacks)
      {
        if (m_currentTime > MinHitWaitTime)
        {

          m_requestMark = true;

          // Mark *immediately* so there is at least feedback...
          m_cursorController.DoMark();
        }
      }
    }
  }

  /// <summary>
  /// Scores one window at the given time, once per window, then shows its zone and feedback result
  /// when the minigame is running.
  /// </summary>
  private void DoMark(int attackIndex, float timeOfMark)
  {
    if (m_state == MinigameState.MinigameActive)
    {
      if (attackIndex < m_attackSequenceData.SkirmishParams.NumAttacks)
      {
        CriticalWindow window = m_criticalWindows[attackIndex];

        if (!window.Marked)
        {
          window.Marked = true;

          // Marks made without the minigame count as Good; with it, a mark outside both bands is a
          // Miss.
          TimingScore score = m_attackSequenceData.RunMinigame ? TimingScore.Miss : TimingScore.Good;

          if (m_attackSequenceData.RunMinigame)
          {
            // Perfect is checked first because its band lies inside the good band. Both intervals
            // include their start and exclude their end.
            if ((window.PerfectStartTime <= timeOfMark) && (timeOfMark < window.PerfectEndTime))
            {
              score = TimingScore.Perfect;
            }
            else if ((window.GoodStartTime <= timeOfMark) && (timeOfMark < window.GoodEndTime))
            {
              score = TimingScore.Good;
            }

            if (m_simulationMaster.Cheats.CheatsEnabled)
            {
              score = m_simulationMaster.Cheats.ModifyScoreForHit(attackIndex, score);
            }

            m_zoneControllers[attackIndex].DoScore(score);
          }

          window.Score = score;

          if (m_attackSequenceData.RunMinigame)
          {
            BaseFeedbackController controller = m_feedbackControllers[attackIndex];
            controller.gameObject.SetActive(true);
            // The feedback marker is placed where the cursor was at the time of the mark.
            controller.transform.localPosition = Vector3.Lerp(m_cursorStart.localPosition,
                                                              m_cursorEnd.localPosition,
                                                              timeOfMark / m_startToEndTime);

            if (score == TimingScore.Perfect)
            {
              controller.DoCrit(BattleConstants.CalculateTierForHitStreak(m_attackSequenceData.SkirmishParams.HitStreak));
              GameMaster.Instance.DefaultSfxPlayer.PlaySound(m_simulationMaster.BattleAssets.MinigameCritSound);
            }
            else if(score == TimingScore.Good)
            {
              controller.DoHit();
              GameMaster.Instance.DefaultSfxPlayer.PlaySound(m_simulationMaster.BattleAssets.MinigameHitSound);
            }
            else
            {
              controller.DoMiss();
              GameMaster.Instance.DefaultSfxPlayer.PlaySound(m_simulationMaster.BattleAssets.MinigameMissSound);
            }
          }
        }
      }
    }
  }
}
