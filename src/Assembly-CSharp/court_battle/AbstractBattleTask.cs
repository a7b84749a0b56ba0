using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class AbstractBattleTask
{
    protected BattleSimulation m_battleSimulation;
    protected BattleTaskPriorityGroup m_priorityGroup;
    protected uint m_taskId;

    /// <summary>
    /// A new task has no simulation, Normal priority and the invalid id 0 until the runner adds it.
    /// PriorityGroup has no setter, so only a subclass can change the group, through the field.
    /// </summary>
    public AbstractBattleTask()
    {
        m_battleSimulation = null;
        m_priorityGroup = BattleTaskPriorityGroup.Normal;
        m_taskId = 0;
    }

    #region Properties
    
    /// <summary>
    /// The simulation class that created this BattleTask.  Only valid on the client that
    /// created it (and, at present, the server).
    /// </summary>
    public BattleSimulation BattleSimulation
    {
        get { return m_battleSimulation; }
        set { m_battleSimulation = value; }
    }

    public BattleTaskPriorityGroup PriorityGroup
    {
        get { return m_priorityGroup; }
    }
    
    /// <summary>
    /// A value assigned by the BattleTaskRunner to uniquely identify this task.  A unique id is generated
    /// when the task is added to the runner.  Id 0 is always considered an invalid id.  Ids may be reclaimed
    /// when a task is removed from the runner.  We also assume that someone using this id cannot execute any
    /// function in a different thread from the main thread, which preventing locking access to the id
    /// generator (at a small performance cost)
    /// </summary>
    public uint TaskId
    {
        get { return m_taskId; }
        set { m_taskId = value; }
    }
    #endregion //properties

    #region IN_COMMON_BATTLE_SIM_AND_VIEW

    /// <summary>
    /// Return a hashable set of data of the state of this task.  Should ONLY include
    /// value-type items
    /// </summary>
    public virtual SyncHash GetSyncHash()
    {
        // The base hash covers only the task id. Overrides that add state should build on this
        // result so the id stays part of the hash.
        SyncHash hash = new SyncHash(0);
        hash += m_taskId;

        return hash;
    }

    #endregion //IN_COMMON_BATTLE_SIM_AND_VIEW

    /// This is the primary method that you need to implement to create your task
    public abstract IEnumerator<BattleTaskProgress> RunTask();
} // BattleTask
