/*
 * Runs the live battle phase on each frame. It steps the battle simulation until a visual task
 * blocks it, then runs at most one queued command request, then sends a tick of real time when
 * nothing is holding time still. Simulation events come in through OnBattleSimEvent and become
 * visual tasks, UI updates and tutorial events. Three things can stop ticks: a hard pause mirrored
 * to BattleUI, a breather pause while the board is being used or the end screen is up, and a timed
 * brief pause set when a unit becomes ready or a feedback message appears. Feedback messages show
 * one at a time, and only the newest waiting message is kept.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Starts the sim.
/// </summary>
public class SimulationStateBattle : SimulationStateBase
{
    /// <summary>
    /// Holds a message's text and type while it waits behind the message on screen.
    /// </summary>
    private struct FeedbackMessage
    {
        public string Message;
        public BattleConstants.FeedbackType Type;

        public FeedbackMessage(string message, BattleConstants.FeedbackType type)
        {
            Message = message;
            Type = type;
        }
    }

    /// <summary>
    /// Requests waiting to run, first in first out. Update takes one per frame, and only when no
    /// task is blocking. AddCommandRequest keeps at most one player request in here.
    /// </summary>
    private List<SimulationCommandRequest> m_commandQueue;
    /// <summary>
    /// Requests that have been cleaned up and can be reused. CreateCommandRequest takes from the
    /// end of this list.
    /// </summary>
    private List<SimulationCommandRequest> m_commandRequestRecycleBin;
    /// <summary>
    /// Holds at most one message: EnqueueFeedbackMessage clears this list before adding to it.
    /// </summary>
    private List<SimulationStateBattle.FeedbackMessage> m_feedbackMessageQueue;
    /// <summary>
    /// Hard pause. SetPaused keeps it matched to BattleUI.
    /// </summary>
    private bool m_paused;
    /// <summary>
    /// Set while the player is working with a unit and while the end screen is up. Any of these
    /// three pause fields stops IsRealTimeFlowing.
    /// </summary>
    private bool m_inputBreatherPause;
    /// <summary>
    /// Seconds left in the brief pause. Update counts it down, and SetBriefPauseTime only ever
    /// makes it longer.
    /// </summary>
    private float m_briefPauseTime;
    private bool m_showingFeedbackMessage;

    /// <summary>
    /// Set on defeat so that BattleRewardContinue sends a revive before play goes on.
    /// </summary>
    private bool m_needReviveToContinue;
    /// <summary>
    /// Makes the "battleIntro" popup show only on the first player ready that has a target.
    /// </summary>
    private bool m_firstReady;

    public SimulationStateBattle()
    {
        m_commandQueue = new List<SimulationCommandRequest>();
        m_commandRequestRecycleBin = new List<SimulationCommandRequest>();
        m_feedbackMessageQueue = new List<FeedbackMessage>();
        m_showingFeedbackMessage = false;
        m_needReviveToContinue = false;
        m_firstReady = true;
    }

    public override void OnAdded()
    {
        // Sync pause initial state.
        m_paused = m_simulationMaster.BattleUI.Paused;
        // The start token is sent once, after the pause flag is synced from the UI that the intro
        // state may have toggled.
        m_simulationMaster.RunCommand(CommandTokenUtil.CreateStartToken());
    }

    public override void OnActivated()
    {
    }

    /// <summary>
    /// Order each frame: count down the brief pause, step to the next blocking point, refresh
    /// whether actions can be committed and the AP display, run one queued request, tick if time is
    /// flowing, step again, then set attack mode.
    /// </summary>
    public override void Update()
    {
        GameBoardVisual gameBoard = m_simulationMaster.GameBoard;
        BattleUI battleUI = m_simulationMaster.BattleUI;

        if (m_briefPauseTime > 0f)
        {
            // This may go below zero. That still counts as over, because the checks only test for
            // greater than zero.
            m_briefPauseTime -= Time.deltaTime;
        }

        // Need to commit allowed actions BEFORE running, since they may change
        // per step.
        StepSimulationUntilEvent();
        // Read after stepping, so it reflects any task the step just started.
        bool busyTask = m_simulationMaster.IsTaskBlocked();
        gameBoard.SetActionsCommitable(!busyTask);

        BattlePlayer player = m_battleSim.GetPlayer(m_simulationMaster.LocalPlayerIndex);
        // During a task the AP display only moves down, for example from a known 5 to 3. A rise to
        // 7 waits until the task ends.
        if (!busyTask || player.ActionPoints < battleUI.KnownAP)
        {
            battleUI.SetActionPoints(player.ActionPoints);
        }

        if (!busyTask && m_commandQueue.Count > 0)
        {
            // Only one request is taken each frame. The step after it makes its events and tasks
            // play out before any time tick.
            SimulationCommandRequest commandRequest = m_commandQueue[0];
            m_commandQueue.RemoveAt(0);
            ProcessCommandRequest(commandRequest);
            StepSimulationUntilEvent();
        }

        if (IsRealTimeFlowing())
        {
            m_simulationMaster.DebugTimerATB += Time.deltaTime;
            // Advances the simulation by one tick per frame, whatever the frame time. The debug
            // timers below only add up frame time.
            m_simulationMaster.RunCommand(CommandTokenUtil.CreateTickToken(1));
        }
        else
        {
            m_simulationMaster.DebugTimerPaused += Time.deltaTime;
        }
        m_simulationMaster.DebugTimerTotal += Time.deltaTime;

        // A second step processes whatever the tick produced.
        StepSimulationUntilEvent();

        // Attack mode is on only while a task blocks and the environment is not animating.
        m_simulationMaster.GameBoard.SetAttackMode(m_simulationMaster.IsTaskBlocked() && !m_simulationMaster.EnvironmentController.Animating);
    }

    public override void OnInactivated()
    {
    }

    public override void OnRemoved()
    {
    }

    /// <summary>
    /// When queueing is turned off, pending player requests are thrown away and non-player requests
    /// stay in the queue.
    /// </summary>
    public override void OnCommandQueueingEnabledChanged(bool enabled)
    {
        base.OnCommandQueueingEnabledChanged(enabled);

        // If we disabled command queueing we should remove ALL PLAYER
        // COMMANDS in the queue.
        if (enabled == false)
        {
            for (int index = 0; index < m_commandQueue.Count; ++index)
            {
                // Only care if its a player command.
                SimulationCommandRequest commandRequest = m_commandQueue[index];
                if (commandRequest.PlayerCommand)
                {
                    m_commandQueue.RemoveAt(index);
                    // Steps the index back after RemoveAt so the element that moved into this slot
                    // is still checked.
                    --index;
                    commandRequest.Cleanup();
                    m_commandRequestRecycleBin.Add(commandRequest);
                }
            }
        }
    }

    /// <summary>
    /// Reuses the last recycled request if there is one, cleaning it up again before setting the
    /// player flag. Otherwise it makes a new request. Callers then chain an Init method onto the
    /// result.
    /// </summary>
    private SimulationCommandRequest CreateCommandRequest(bool player)
    {
        if (m_commandRequestRecycleBin.Count > 0)
        {
            SimulationCommandRequest commandRequest = m_commandRequestRecycleBin[m_commandRequestRecycleBin.Count - 1];
            m_commandRequestRecycleBin.RemoveAt(m_commandRequestRecycleBin.Count - 1);
            commandRequest.Cleanup();
            commandRequest.PlayerCommand = player;
            return commandRequest;
        }

        return new SimulationCommandRequest
        {
            PlayerCommand = player
        };
    }

    /// <summary>
    /// Turns a queued request into a simulation command token. If the unit no longer exists, the
    /// request is dropped. A successful attack or ability by a player unit lifts the hard pause.
    /// Move results change no state here, and ViewDetails only opens a popup without running any
    /// command.
    /// </summary>
    private void ProcessCommandRequest(SimulationCommandRequest request)
    {
        SimulationCommandRequest.Type requestType = request.RequestType;
        uint unitId = request.UnitId;
        UnitInstance unitInst = m_battleSim.GetUnit(unitId);
        // Gone.
        if (unitInst == null)
        {
            return;
        }

        if (requestType == SimulationCommandRequest.Type.Attack)
        {
            bool success = m_simulationMaster.RunCommand(CommandTokenUtil.CreateAttackToken(unitId));
            if (success)
            {
                if (unitInst.IsPlayerUnit)
                {
                    SetPaused(false);
                }
            }
            else
            {
                if (unitInst.IsPlayerUnit && unitInst.AttackReady)
                {
                }
            }
        }
        else if (requestType == SimulationCommandRequest.Type.Move)
        {
            List<Vector2i> movementPath = request.MovePath;
            bool success = m_simulationMaster.RunCommand(CommandTokenUtil.CreateMoveToken(unitId, movementPath));
            if (!success && unitInst.IsPlayerUnit)
            {
            }
        }
        else if (requestType == SimulationCommandRequest.Type.UseAbility)
        {
            uint abilityInstanceId = request.AbilityInstanceId;
            bool success = m_simulationMaster.RunCommand(CommandTokenUtil.CreateAbilityToken(unitId, abilityInstanceId));
            if (success)
            {
                if (unitInst.IsPlayerUnit)
                {
                    SetPaused(false);
                }
            }
            else
            {
                if (unitInst.IsPlayerUnit)
                {
                }
            }
        }
        else if (requestType == SimulationCommandRequest.Type.ViewDetails)
        {
            // Showing details is purely visual, so no simulation command is run for it.
            m_simulationMaster.EnqueueVisualTask(new VisualTaskUnitInfoPopup(unitId));
        }
    }

    /// <summary>
    /// Player requests are dropped while queueing is off. Otherwise any earlier pending player
    /// requests are replaced, so only the newest one waits. The "queued" notice appears when the
    /// request will not run right away. Requests that are not from the player skip all of this and
    /// are always added.
    /// </summary>
    private void AddCommandRequest(SimulationCommandRequest commandRequest)
    {
        if (commandRequest.PlayerCommand)
        {
            if (!m_simulationMaster.CommandQueueingEnabled)
            {
                commandRequest.Cleanup();
                m_commandRequestRecycleBin.Add(commandRequest);
                return;
            }

            for (int index = 0; index < m_commandQueue.Count; ++index)
            {
                SimulationCommandRequest request = m_commandQueue[index];
                if (request.PlayerCommand)
                {
                    m_commandQueue.RemoveAt(index);
                    --index;

                    request.Cleanup();
                    m_commandRequestRecycleBin.Add(request);
                }
            }

            // Checked after the purge, so only requests that are not from the player and are ahead
            // in the queue, or a blocking task, mean a wait.
            if (m_commandQueue.Count > 0 || m_simulationMaster.IsTaskBlocked())
            {
                if (!m_simulationMaster.HideCommandQueueFeedback)
                {
                    EnqueueFeedbackMessage(Localization.Instance.Get("strFeedbackCommandQueued"), BattleConstants.FeedbackType.Notice);
                }
            }
        }

        m_commandQueue.Add(commandRequest);
    }

    /// <summary>
    /// Time flows only when none of the three pause sources is active and no task blocks the
    /// simulation.
    /// </summary>
    public bool IsRealTimeFlowing()
    {
        if (m_paused || m_inputBreatherPause || m_briefPauseTime > 0f)
        {
            return false;
        }

        return !m_simulationMaster.IsTaskBlocked();
    }

    public void DoReadyPause(float briefPauseTime)
    {
        // The style is a fixed local value, so only the brief-pause branch runs.
        GameOptions.ATBStyle atbStyle = GameOptions.ATBStyle.BriefPauseOnReady;
        if (atbStyle == GameOptions.ATBStyle.HardPauseOnReady)
        {
            SetPaused(true);
        }
        else if (atbStyle == GameOptions.ATBStyle.BriefPauseOnReady)
        {
            SetBriefPauseTime(briefPauseTime);
        }
    }

    public void SetBreatherPaused(bool tempPaused)
    {
        m_inputBreatherPause = tempPaused;
    }

    public void SetPaused(bool paused)
    {
        // BattleUI is told only when the value actually changes.
        if (m_paused != paused)
        {
            m_paused = paused;
            m_simulationMaster.BattleUI.SetPaused(m_paused);
        }
    }

    public void SetBriefPauseTime(float pauseTime)
    {
        // Takes the larger value, so a shorter request never cuts a pause short. With 0.3 s left,
        // a 0.7 request makes it 0.7. With 1.2 s left, a 0.7 request leaves it at 1.2.
        m_briefPauseTime = Mathf.Max(m_briefPauseTime, pauseTime);
    }

    /// <summary>
    /// Attached to the OnComplete of the board-switch and revive-units tasks that this state
    /// queues.
    /// </summary>
    private void OnNewBoardUnitsDoneSpawning(AbstractVisualTask task)
    {
        // New unit cards should be spawned at the start of board switching, so
        // we will pause while they spawn. The task doesn't signal when the
        // spawning effect is done, but we want an extra delay since you're
        // reintroducing all the enemies on the board. So, start the pause time,
        // which will end just after the unit cards finish spawning.
        DoReadyPause(1.2f);
    }

    public override void TogglePause()
    {
        SetPaused(m_paused == false);
    }

    /// <summary>
    /// Passed as the continue callback to VisualTaskGameFinished. It undoes what
    /// OnBattleSimFinished set, lifting the breather pause and turning input back on, and revives
    /// first after a defeat.
    /// </summary>
    public override void BattleRewardContinue()
    {
        if (m_needReviveToContinue)
        {
            // We manually clear this here, since it may not be cleared below.
            m_needReviveToContinue = false;
            m_simulationMaster.RunCommand(CommandTokenUtil.CreateReviveToken());
        }
        SetBreatherPaused(false);
        SimulationMaster.GameBoard.SetInputEnabled(true);
    }

    public override void ToggleBreatherPause()
    {
        SetBreatherPaused(m_inputBreatherPause == false);
    }

    public override bool IsBreatherPaused()
    {
        return m_inputBreatherPause;
    }

    public override bool IsPaused()
    {
        return m_paused;
    }

    /// <summary>
    /// Keeps running step tokens until a visual task blocks or a step reports failure. The second
    /// token argument is true only when no requests are queued. Afterwards every card on the player
    /// board is refreshed from its unit's ready state.
    /// </summary>
    public void StepSimulationUntilEvent()
    {
        int iterations = 0;
        bool success = true;

        while (!m_simulationMaster.IsTaskBlocked() && success)
        {
            // Do a step to progress to next thing.
            success = m_simulationMaster.RunCommand(CommandTokenUtil.CreateStepToken(1, m_commandQueue.Count == 0));
            ++iterations;
            // Guard against possible infinite loop.
            if (iterations > 10000)
            {
                // At 10001 steps the loop gives up and logs a warning, and the ready refresh below
                // still runs.
                Debug.LogWarning("Has stepped simulation for " + iterations + " iterations, with seemingly no end. Perhaps infinite loop?");
                break;
            }
        }

        // ATB updated in current step has now completed
        List<UnitInstance> units = m_battleSim.ScriptHelpers.GetUnitsOnBoard(m_battleSim.PlayerBoard);
        foreach (UnitInstance unit in units)
        {
            UnitCard unitCard = m_simulationMaster.GameBoard.GetUnitCard(unit.Id);
            if (unitCard != null)
            {
                bool isReady = unit.AttackReady;
                // The second flag is set only when the unit is ready and also has a valid attack
                // target.
                unitCard.SetReady(isReady, (isReady && unit.HasValidAttackTarget()));
            }
        }
    }

    /// <summary>
    /// If nothing is on screen, the message shows now. Otherwise it replaces any message already
    /// waiting. For example, if A is showing and B then C arrive, only C follows A.
    /// </summary>
    public void EnqueueFeedbackMessage(string message, BattleConstants.FeedbackType type)
    {
        SimulationStateBattle.FeedbackMessage feedbackMessage = new FeedbackMessage(message, type);
        if (!m_showingFeedbackMessage)
        {
            ShowFeedbackMessage(feedbackMessage);
        }
        else
        {
            // Removes all older ones, keeps newest one. This is so you get the
            // more recent one as soon as possible.
            m_feedbackMessageQueue.Clear();
            m_feedbackMessageQueue.Add(feedbackMessage);
        }
    }

    private void ShowFeedbackMessage(SimulationStateBattle.FeedbackMessage feedbackMessage)
    {
        m_showingFeedbackMessage = true;
        m_simulationMaster.BattleUI.ShowFeedbackMessage(feedbackMessage.Message, feedbackMessage.Type);
        // Each message shown holds time still for at least 0.7 s.
        SetBriefPauseTime(0.7f);
    }

    /// <summary>
    /// Clears the showing flag and then shows the one waiting message, if there is one.
    /// </summary>
    public override void OnFeedbackMessageDone()
    {
        m_showingFeedbackMessage = false;
        if (m_feedbackMessageQueue.Count > 0)
        {
            SimulationStateBattle.FeedbackMessage feedbackMessage = m_feedbackMessageQueue[0];
            m_feedbackMessageQueue.RemoveAt(0);
            ShowFeedbackMessage(feedbackMessage);
        }
    }

    public override void OnGameBoardFeedbackMessage(string strMessage, BattleConstants.FeedbackType type)
    {
        // The board passes a localization key, which is turned into display text here.
        EnqueueFeedbackMessage(Localization.Instance.Get(strMessage), type);
    }

    /// <summary>
    /// Both paths set the breather pause and return true, because blocked is always true.
    /// </summary>
    public override bool OnGameBoardUnitInteractionStarted(uint unitId)
    {
        if (!m_simulationMaster.IsTaskBlocked())
        {
            SetBreatherPaused(true);
            return true;
        }

        bool blocked = true;

        if (blocked)
        {
            SetBreatherPaused(true);
        }
        return blocked;
    }

    public override void OnGameBoardUnitTapped(uint unitId)
    {
        UnitInstance unit = m_battleSim.GetUnit(unitId);
        // Only a player unit that is ready and able to attack can have an attack queued. The
        // tutorial event fires before the request is queued.
        if (unit != null && unit.IsPlayerUnit && unit.AttackReady && unit.CanAttack)
        {
            m_simulationMaster.TutorialManager.OnTutorialEvent("eventUnitAttackStarted", unitId);
            AddCommandRequest(CreateCommandRequest(true).InitAttack(unitId));
        }
    }

    public override void OnGameBoardUnitDragged(uint unitId, Vector2i targetTile)
    {
    }

    public override void OnGameBoardUnitPathed(uint unitId, List<Vector2i> movementPath)
    {
        UnitInstance unit = m_battleSim.GetUnit(unitId);
        // An empty path queues nothing.
        if (unit != null && movementPath.Count > 0)
        {
            m_simulationMaster.TutorialManager.OnTutorialEvent("eventContextMenuMove", unitId);
            AddCommandRequest(CreateCommandRequest(true).InitMove(unitId, movementPath));
        }
    }

    public override void OnGameBoardUnitAbility(uint unitId, uint abilityInstanceId)
    {
        UnitInstance unit = m_battleSim.GetUnit(unitId);
        // Needs a unit with an active ability. The given ability instance id is passed through as
        // it is.
        if (unit != null && unit.ActiveAbility != null)
        {
            AddCommandRequest(CreateCommandRequest(true).InitUseAbility(unitId, abilityInstanceId));
        }
    }

    public override void OnGameBoardUnitDetails(uint unitId)
    {
        UnitInstance unit = m_battleSim.GetUnit(unitId);
        if (unit != null)
        {
            AddCommandRequest(CreateCommandRequest(true).InitViewDetails(unitId));

            if (!m_simulationMaster.IsTaskBlocked())
            {
            }
        }
    }

    public override void OnGameBoardUnitBuffs(uint unitId)
    {
    }

    public override void OnGameBoardUnitInteractionEnded(uint unitId)
    {
        // Lifts the breather pause that OnGameBoardUnitInteractionStarted set.
        SetBreatherPaused(false);
    }

    /// <summary>
    /// Sends each event type to its handler. Types not listed are ignored.
    /// </summary>
    public override void OnBattleSimEvent(BattleEvent battleEvent)
    {
        // Process the event!
        switch (battleEvent.EventType)
        {
            case BattleEvent.Type.FeedbackMessage:
                OnBattleSimFeedbackMessage(battleEvent);
                break;

            case BattleEvent.Type.NewActiveTask:
                OnBattleSimNewActiveTask(battleEvent);
                break;

            case BattleEvent.Type.NewActiveBoard:
                OnBattleSimNewActiveBoard(battleEvent);
                break;

            case BattleEvent.Type.UnitSpawned:
                OnBattleSimUnitSpawned(battleEvent);
                break;

            case BattleEvent.Type.RealTimeStarted:
                OnBattleSimRealTimeStarted(battleEvent);
                break;

            case BattleEvent.Type.UnitReady:
                OnBattleSimUnitReady(battleEvent);
                break;

            case BattleEvent.Type.UnitAbilityCharged:
                OnBattleSimUnitAbilityCharged(battleEvent);
                break;

            case BattleEvent.Type.UnitAbilityCastStarted:
                OnBattleSimUnitAbilityCastStarted(battleEvent);
                break;

            case BattleEvent.Type.UnitAbilityCastEnded:
                OnBattleSimUnitAbilityCastEnded(battleEvent);
                break;

            case BattleEvent.Type.UnitAbilityActivated:
                OnBattleSimUnitAbilityActivated(battleEvent);
                break;

            case BattleEvent.Type.UnitAbilityEffect:
                OnBattleSimUnitAbilityEffect(battleEvent);
                break;

            case BattleEvent.Type.UnitMovedAlongPath:
                OnBattleSimUnitMovedAlongPath(battleEvent);
                break;

            case BattleEvent.Type.UnitAttackStarted:
                OnBattleSimUnitAttackStarted(battleEvent);
                break;

            case BattleEvent.Type.UnitComboUpdated:
                OnBattleSimUnitComboUpdated(battleEvent);
                break;

            case BattleEvent.Type.UnitAttackEnded:
                OnBattleSimUnitAttackEnded(battleEvent);
                break;

            case BattleEvent.Type.UnitTookDamage:
                OnBattleSimUnitTookDamage(battleEvent);
                break;

            case BattleEvent.Type.UnitHealed:
                OnBattleSimUnitHealed(battleEvent);
                break;

            case BattleEvent.Type.UnitHealthChanged:
                OnBattleSimUnitHealthChanged(battleEvent);
                break;

            case BattleEvent.Type.UnitTransformed:
                OnBattleSimUnitTransformed(battleEvent);
                break;

            case BattleEvent.Type.UnitElementChanged:
                OnBattleSimUnitElementChanged(battleEvent);
                break;

            case BattleEvent.Type.UnitBuffChanged:
                OnBattleSimUnitBuffChanged(battleEvent);
                break;

            case BattleEvent.Type.UnitDied:
                OnBattleSimUnitDied(battleEvent);
                break;

            case BattleEvent.Type.Finished:
                OnBattleSimFinished(battleEvent);
                break;

            default:
                break;
        }
    }

    private void OnBattleSimFeedbackMessage(BattleEvent battleEvent)
    {
        string strMessage = battleEvent.FeedbackMessage_StrMessage;

        // Every feedback message from the simulation is shown as an error. One key also triggers a
        // just-in-time tutorial.
        EnqueueFeedbackMessage(Localization.Instance.Get(strMessage), BattleConstants.FeedbackType.Error);

        if (strMessage == "strFeedbackNoAttackTarget")
        {
            m_simulationMaster.TutorialManager.OnJITTutorialEvent("JITNoAttackTarget");
        }
    }

    private void OnBattleSimNewActiveTask(BattleEvent battleEvent)
    {
    }

    private void OnBattleSimNewActiveBoard(BattleEvent battleEvent)
    {
        uint newBoardIndex = battleEvent.NewActiveBoard_NewActiveBoardIndex;
        // A board change gets a switch animation only after real time has started and only for an
        // index above 0. When the task completes, it sets the 1.2 s ready pause.
        if (m_battleSim.RealTimeStarted && newBoardIndex > 0)
        {
            VisualTaskSwitchBoard visualTask = new VisualTaskSwitchBoard(newBoardIndex);
            visualTask.OnComplete += OnNewBoardUnitsDoneSpawning;
            m_simulationMaster.EnqueueVisualTask(visualTask);
        }
    }

    private void OnBattleSimUnitSpawned(BattleEvent battleEvent)
    {
        uint unitId = battleEvent.UnitSpawned_UnitId;
        // Before real time starts, no card is spawned here, so spawning is left to the intro's
        // spawn task.
        if (m_battleSim.RealTimeStarted)
        {
            m_simulationMaster.GameBoard.SpawnCard(unitId);
        }
    }

    private void OnBattleSimRealTimeStarted(BattleEvent battleEvent)
    {
        bool revived = battleEvent.RealTimeStarted_Revived;
        // A fresh start switches the view to the active board. A revive instead plays the revive
        // task on the player units. Either task ends in the 1.2 s pause.
        if (!revived)
        {
            VisualTaskSwitchBoard visualTask = new VisualTaskSwitchBoard(m_battleSim.ActiveBoardIndex);
            visualTask.OnComplete += OnNewBoardUnitsDoneSpawning;
            m_simulationMaster.EnqueueVisualTask(visualTask);
        }
        else
        {
            VisualTaskRevivePlayerUnits visualTask = new VisualTaskRevivePlayerUnits(0);
            visualTask.OnComplete += OnNewBoardUnitsDoneSpawning;
            m_simulationMaster.EnqueueVisualTask(visualTask);
        }
    }

    private void OnBattleSimUnitReady(BattleEvent battleEvent)
    {
        uint unitId = battleEvent.UnitReady_UnitId;
        UnitInstance unitInst = m_battleSim.GetUnit(unitId);
        if (unitInst != null)
        {
            // Only player units play the ready sound and set the brief pause. The tutorial event
            // below fires for any unit that is found.
            if (unitInst.IsPlayerUnit)
            {
                GameMaster.Instance.DefaultSfxPlayer.PlaySound(m_simulationMaster.BattleAssets.ReadySound);
                DoReadyPause(1.2f);

                if (m_firstReady && unitInst.HasValidAttackTarget())
                {
                    VisualTaskTutorialPopup tutorialPopupTask = new VisualTaskTutorialPopup("battleIntro");
                    m_simulationMaster.EnqueueVisualTask(tutorialPopupTask);
                    m_firstReady = false;
                }
            }
            m_simulationMaster.TutorialManager.OnTutorialEvent("eventUnitReady", unitId);
        }
    }

    private void OnBattleSimUnitAbilityCharged(BattleEvent battleEvent)
    {
        uint unitId = battleEvent.UnitAbilityCharged_UnitId;
        UnitInstance unitInst = m_battleSim.GetUnit(unitId);
        if (unitInst != null)
        {
        }
    }

    private void OnBattleSimUnitAbilityCastStarted(BattleEvent battleEvent)
    {
        BattlePlayer player = m_simulationMaster.BattleSimulation.GetPlayer(m_simulationMaster.LocalPlayerIndex);
        // Reads the hit streak and super points from the local player each time a cast starts.
        m_simulationMaster.BattleUI.SetHitStreak((int)player.HitStreak, player.SuperPoints);
    }

    private void OnBattleSimUnitAbilityCastEnded(BattleEvent battleEvent)
    {
    }

    private void OnBattleSimUnitAbilityActivated(BattleEvent battleEvent)
    {
        uint unitId = battleEvent.UnitAbilityActivated_UnitId;
        uint abilInstId = battleEvent.UnitAbilityActivated_AbilityInstanceId;

        m_simulationMaster.EnqueueVisualTask(new VisualTaskAbilityActivated(unitId, abilInstId));
    }

    private void OnBattleSimUnitAbilityEffect(BattleEvent battleEvent)
    {
        AbstractVisualTask visualTask = battleEvent.UnitAbilityEffect_VisualTask;
        // The simulation may attach no task to this event, in which case nothing is queued.
        if (visualTask != null)
        {
            m_simulationMaster.EnqueueVisualTask(visualTask);
        }
    }

    private void OnBattleSimUnitMovedAlongPath(BattleEvent battleEvent)
    {
        uint unitId = battleEvent.UnitMovedAlongPath_UnitId;
        List<UnitMoveEvent> movePath = battleEvent.UnitMovedAlongPath_Path;

        m_simulationMaster.EnqueueVisualTask(new VisualTaskMoveUnitAlongPath(unitId, movePath));
    }

    private void OnBattleSimUnitAttackStarted(BattleEvent battleEvent)
    {
        uint parentTaskId = battleEvent.ParentTaskId;
        uint attackerUnitId = battleEvent.UnitAttackStarted_AttackerId;
        uint defenderUnitId = battleEvent.UnitAttackStarted_DefenderId;
        SkirmishParameters skirParams = battleEvent.UnitAttackStarted_SkirmishParameters;

        // The attacker's card loses its ready look as soon as the attack starts. Player attackers
        // also play a sound and queue a popup before the attack task.
        UnitCard unitCard = m_simulationMaster.GameBoard.GetUnitCard(attackerUnitId);
        if (unitCard != null)
        {
            unitCard.SetReady(false, false);
            if (unitCard.IsPlayerUnit)
            {
                GameMaster.Instance.DefaultSfxPlayer.PlaySound(m_simulationMaster.BattleAssets.AttackCommandSentSound);
                m_simulationMaster.EnqueueVisualTask(new VisualTaskTutorialPopup("beforeMinigame"));
            }
        }

        m_simulationMaster.EnqueueVisualTask(new VisualTaskAttackUnit(parentTaskId, attackerUnitId, defenderUnitId, skirParams));
    }

    private void OnBattleSimUnitComboUpdated(BattleEvent battleEvent)
    {
    }

    private void OnBattleSimUnitAttackEnded(BattleEvent battleEvent)
    {
        uint defenderUnitId = battleEvent.UnitAttackEnded_DefenderId;
        SkirmishParameters skirParams = battleEvent.UnitAttackEnded_SkirmishParameters;

        UnitCard unitCard = m_simulationMaster.GameBoard.GetUnitCard(defenderUnitId);
        // The just-in-time tutorial fires only when a player unit was the defender and the hit was
        // super effective.
        if (unitCard != null && unitCard.IsPlayerUnit && skirParams.TypeEffectiveness == TypeEffectiveness.SuperEffective)
        {
            m_simulationMaster.TutorialManager.OnJITTutorialEvent("JITSuperEffective");
        }
    }

    private void OnBattleSimUnitTookDamage(BattleEvent battleEvent)
    {
        uint unitId = battleEvent.UnitTookDamage_UnitId;
        DamagePacket damage = battleEvent.UnitTookDamage_DamagePacket;

        // The damage amount is cast to int for display.
        VisualTaskDamageNumber damageTask = new VisualTaskDamageNumber(unitId, (int)damage.Damage);
        damageTask.DamageType = damage.DamageType;

        m_simulationMaster.EnqueueVisualTask(damageTask);
    }

    private void OnBattleSimUnitHealed(BattleEvent battleEvent)
    {
        uint unitId = battleEvent.UnitHealed_UnitId;
        uint healing = battleEvent.UnitHealed_Healing;

        // Healing is shown as a negative damage number, so healing of 25 shows as -25.
        m_simulationMaster.EnqueueVisualTask(new VisualTaskDamageNumber(unitId, -(int)healing));
    }

    private void OnBattleSimUnitHealthChanged(BattleEvent battleEvent)
    {
        uint unitId = battleEvent.UnitHealthChanged_UnitId;
        uint newHealth = battleEvent.UnitHealthChanged_NewHealth;
        uint newArmor = battleEvent.UnitHealthChanged_NewArmor;
        uint newBarrier = battleEvent.UnitHealthChanged_NewBarrier;

        m_simulationMaster.EnqueueVisualTask(new VisualTaskUpdateUnitHealth(unitId, newHealth, newArmor, newBarrier));
    }

    private void OnBattleSimUnitTransformed(BattleEvent battleEvent)
    {
        uint unitId = battleEvent.UnitTransformed_UnitId;

        // A transform is shown as a damage number of 0.
        VisualTaskDamageNumber damageTask = new VisualTaskDamageNumber(unitId, 0);

        m_simulationMaster.EnqueueVisualTask(damageTask);
    }

    private void OnBattleSimUnitElementChanged(BattleEvent battleEvent)
    {
        uint unitId = battleEvent.UnitElementChanged_UnitId;
        DamageType element = battleEvent.UnitElementChanged_NewElement;

        m_simulationMaster.EnqueueVisualTask(new VisualTaskUpdateUnitElement(unitId, element));
    }

    private void OnBattleSimUnitBuffChanged(BattleEvent battleEvent)
    {
        uint unitId = battleEvent.UnitBuffChanged_UnitId;
        bool hasBuff = battleEvent.UnitBuffChanged_HasBuff;

        m_simulationMaster.EnqueueVisualTask(new VisualTaskUpdateUnitBuff(unitId, hasBuff));
    }

    /// <summary>
    /// Deaths are split into boss-tier cards and all others, and each group gets its own grouping
    /// id for its destroy tasks. If a boss dies while the active board is the last one (index at
    /// least NumBoards minus 1, for example index 3 of 4), every other unit on opposing board 0 is
    /// destroyed too, in a staggered order.
    /// </summary>
    private void OnBattleSimUnitDied(BattleEvent battleEvent)
    {
        List<uint> unitIds = battleEvent.UnitDied_UnitIds;

        List<uint> nonUltimateBossDeaths = new List<uint>();
        List<uint> ultimateBossDeaths = new List<uint>();

        bool hasUltimateBoss = false;
        for (int index = 0; index < unitIds.Count; ++index)
        {
            uint unitId = unitIds[index];
            UnitCard unitCard = SimulationMaster.GameBoard.GetUnitCard(unitId);
            if (unitCard != null && unitCard.UnitTier == UnitStrengthTier.Boss)
            {
                ultimateBossDeaths.Add(unitId);
                // Every boss in the list sees the same board index, so whichever boss comes last
                // gives the same result.
                hasUltimateBoss = m_simulationMaster.BattleSimulation.ActiveBoardIndex >= m_simulationMaster.BattleSimulation.NumBoards - 1;
            }
            else
            {
                nonUltimateBossDeaths.Add(unitId);
            }
        }

        int groupingId = SimulationMaster.CreateGroupingId();

        for (int index = 0; index < nonUltimateBossDeaths.Count; ++index)
        {
            VisualTaskDestroyUnit visualTask = new VisualTaskDestroyUnit(nonUltimateBossDeaths[index], false);
            visualTask.GroupingId = groupingId;
            m_simulationMaster.EnqueueVisualTask(visualTask);
        }

        groupingId = SimulationMaster.CreateGroupingId();

        for (int index = 0; index < ultimateBossDeaths.Count; ++index)
        {
            VisualTaskDestroyUnit visualTask = new VisualTaskDestroyUnit(ultimateBossDeaths[index], false);
            visualTask.GroupingId = groupingId;
            m_simulationMaster.EnqueueVisualTask(visualTask);
        }

        if (hasUltimateBoss)
        {
            // Destroy tasks made here pass true as the second argument and share the boss group's
            // grouping id.
            List<uint> units = m_simulationMaster.BattleSimulation.GetOpposingBoard(0).Units;

            // Sort by tile row, highest first, with missing cards last.
            units.Sort(delegate (uint unitIdA, uint unitIdB)
            {
                UnitCard cardA = m_simulationMaster.GameBoard.GetUnitCard(unitIdA);
                UnitCard cardB = m_simulationMaster.GameBoard.GetUnitCard(unitIdB);
                // Also covers the case where both cards are null.
                if (cardA == cardB)
                {
                    return 0;
                }
                if (cardA == null)
                {
                    return 1;
                }
                if (cardB == null)
                {
                    return -1;
                }
                // Higher row first: with A at y 3 and B at y 1, this returns 1 minus 3, which is
                // -2, so A sorts before B.
                return cardB.TilePosition.y - cardA.TilePosition.y;
            });

            for (int index = 0; index < units.Count; ++index)
            {
                uint unitId = units[index];
                if (!unitIds.Contains(unitId))
                {
                    VisualTaskDestroyUnit visualTask = new VisualTaskDestroyUnit(unitId, true);
                    visualTask.GroupingId = groupingId;
                    // The delay uses the sorted position, counting units that are skipped. Index 0
                    // waits 0.5 s and index 2 waits 0.8 s.
                    visualTask.RemainingDelay = 0.5f + 0.15f * index;
                    m_simulationMaster.EnqueueVisualTask(visualTask);
                }
            }
        }
    }

    private void OnBattleSimFinished(BattleEvent battleEvent)
    {
        bool victory = battleEvent.Finished_PlayerVictory;

        // A defeat during an active tutorial sets auto revive and shows no end screen. Any other
        // finish turns off input, sets the breather pause and shows the end screen, whose continue
        // runs BattleRewardContinue.
        if (victory == false && m_simulationMaster.TutorialManager.TutorialActive)
        {
            m_needReviveToContinue = true;
            m_simulationMaster.ShouldAutoRevive = true;
            m_simulationMaster.TutorialManager.OnJITTutorialEvent("JITAutoRevive");
        }
        else
        {
            m_simulationMaster.TutorialManager.OnTutorialEvent("eventGameFinished");

            m_needReviveToContinue = (victory == false);
            SetBreatherPaused(true);
            SimulationMaster.GameBoard.SetInputEnabled(false);

            Debug.Log("Battle ended, victory=" + victory);

            m_simulationMaster.EnqueueVisualTask(new VisualTaskGameFinished(victory, BattleRewardContinue));
        }
    }

    public int RollDie(int nSided)
    {
        // The upper bound of the int Range is exclusive, so the result runs from 1 to nSided. For
        // 6 that is 1 to 6.
        return UnityEngine.Random.Range(1, nSided + 1);
    }

    /// <summary>
    /// A candidate unit for budget picking: its metadata, its power cost and its strength tier.
    /// </summary>
    private struct UnitItem
    {
        public UnitMetaData MetaData;
        public int Cost;
        public int Tier;
    }

    /// <summary>
    /// Adds the item only when its metadata was found and its cost is above zero. Each failed
    /// condition logs its own error, so both can be logged.
    /// </summary>
    private void AddUnitToKnapsack(
        List<UnitItem> sack,
        string metaId,
        int cost,
        int strengthTier)
    {
        UnitItem item = new UnitItem();
        item.MetaData = DataLibrary.Instance.GetUnitMeta(metaId);
        item.Cost = cost;
        item.Tier = strengthTier;
        if (item.MetaData != null && cost > 0)
        {
            sack.Add(item);
        }

        if (item.MetaData == null)
        {
            Debug.LogError("Could not find meta for unit id " + metaId);
        }

        if (item.Cost <= 0)
        {
            Debug.LogError("Unit " + metaId + " has no cost");
        }
    }

    /// <summary>
    /// Picks at random from a copy, so the caller's list is not changed, and the same item can be
    /// picked more than once. After each pick, candidates that cost more than what is left are
    /// removed. With budget 10 and costs 4 and 7: picking 7 leaves 3 and removes both, giving [7].
    /// Picking 4 leaves 6 and removes 7, then 4 again leaves 2, giving [4, 4].
    /// </summary>
    private List<UnitItem> PickWithPowerBudget(List<UnitItem> poolSet, uint powerBudget)
    {
        List<UnitItem> poolCopy = new List<UnitItem>(poolSet);
        uint powerLeft = powerBudget;
        List<UnitItem> powerSet = new List<UnitItem>();

        while(poolCopy.Count > 0 && powerLeft > 0)
        {
            // Pick.
            UnitItem pick = poolCopy[UnityEngine.Random.Range(0, poolCopy.Count)];
            powerSet.Add(pick);

            // Pop Item from candidates.
            powerLeft -= (uint)pick.Cost;
            if (pick.Cost <= 0)
            {
                poolCopy.Remove(pick);
            }
            for (int i = 0; i < poolCopy.Count; ++i)
            {
                if (poolCopy[i].Cost > (int)powerLeft)
                {
                    poolCopy.RemoveAt(i);
                    --i;
                }
            }
        }

        return powerSet;
    }
}
