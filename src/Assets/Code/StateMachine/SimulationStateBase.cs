/*
 * Gives battle simulation states one base that implements both the simulation and game board
 * listener interfaces with do-nothing handlers, so a concrete state overrides only the callbacks
 * it cares about. Each state keeps references to the SimulationMaster and BattleSimulation, which
 * start null and are assigned through the properties. Lifecycle hooks, pause queries and board
 * input callbacks are all virtual, and the query methods default to false.
 */
using System.Collections.Generic;

using UnityEngine;

public class SimulationStateBase : IBattleSimulationListener, GameBoardListener
{
	protected SimulationMaster                                      m_simulationMaster;
    protected BattleSimulation                                      m_battleSim;

    //  public members

    public                                                          SimulationStateBase()
    {
        // Both references start null, so an override must not dereference them until they have
        // been assigned through the properties.
        m_simulationMaster = null;
        m_battleSim = null;
    }                

    public                  SimulationMaster                        SimulationMaster
    {
        get
        {
            return m_simulationMaster;
        }
        set
        {
            m_simulationMaster            = value;
        }
    }

    public                  BattleSimulation                        BattleSimulation
    {
        get
        {
            return m_battleSim;
        }
        set
        {
            m_battleSim                     = value;
        }
    }

    /// <summary>
    /// The lifecycle hooks are empty here, so a state that overrides none of them does nothing
    /// while added, active or removed.
    /// </summary>
    public virtual                  void                            OnAdded() { }
    public virtual                  void                            OnActivated() { }
    public virtual                  void                            Update() { }
    public virtual                  void                            OnInactivated() { }
    public virtual                  void                            OnRemoved() { }

    public virtual                  void                            TogglePause() { }
    /// <summary>
    /// By default a state reports that it is not paused, so a state without its own pause handling
    /// never counts as paused.
    /// </summary>
    public virtual                  bool                            IsPaused() { return false; }
    public virtual                  void                            BattleRewardContinue() { }

    public virtual                  void                            ToggleBreatherPause() { }
    /// <summary>
    /// As with IsPaused, the breather pause reports false unless a subclass overrides both this
    /// query and its toggle.
    /// </summary>
    public virtual                  bool                            IsBreatherPaused() { return false; }


    // Called when a feedback message is completed
    public virtual void OnFeedbackMessageDone()
    {
    }

    #region GameBoardListener

    public virtual               void                                OnCommandQueueingEnabledChanged(bool enabled) { }

    public virtual                 void                                  OnGameBoardFeedbackMessage(string strMessage, BattleConstants.FeedbackType type)
    {
    }

    /// <summary>
    /// The base answer is false for every unit id, so only a subclass can return true.
    /// </summary>
    public virtual               bool                                OnGameBoardUnitInteractionStarted(uint unitId) { return false; }

    public virtual               void                                OnGameBoardUnitTapped(uint unitId) { }

    public virtual               void                                OnGameBoardUnitDragged(uint unitId, Vector2i targetTile) { }

    /// <summary>
    /// The movement path arrives as a list of tiles, and the base handler ignores it.
    /// </summary>
    public virtual                    void                                  OnGameBoardUnitPathed(
        uint                unitId, 
        List<Vector2i>      movementPath) { }

    public virtual                  void                                    OnGameBoardUnitAbility(uint unitId, uint abilityInstanceId) { }

    public virtual                 void                                    OnGameBoardUnitDetails(uint unitId) { }
    
    public virtual               void                                    OnGameBoardUnitBuffs(uint unitId) { }

    public virtual                   void                                    OnGameBoardUnitInteractionEnded(uint unitId) { }

    /// <summary>
    /// This comes from IBattleSimulationListener rather than GameBoardListener, yet it sits in the
    /// same region and has the same empty default.
    /// </summary>
    public virtual             void                                OnBattleSimEvent(BattleEvent battleEvent) { }

    #endregion
}
