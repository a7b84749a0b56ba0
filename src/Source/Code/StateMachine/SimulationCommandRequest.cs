/*
 * Describes one command aimed at a unit: what kind it is, the unit id, and either an ability
 * instance id or a move path. The constructor calls Cleanup, which resets the request to Type.None
 * with zero ids and no path. Each Init method sets the type and only its own fields, then returns
 * this, so a request can be built and handed on in one expression.
 */
using System;
using System.Collections.Generic;

public class SimulationCommandRequest
{
    public enum  Type
    {
        None,
        Move,
        Attack,
        UseAbility,
        ViewDetails
    }

    private Type                m_requestType;
    private uint                m_unitId;
    private uint                m_abilityInstanceId;
    private List<Vector2i>      m_movePath;
    private bool                m_playerCommand;

    //  public members

    public            SimulationCommandRequest()
    {
        Cleanup();
    }

    public Type RequestType
    {
        get
        {
            return m_requestType;
        }
    }

    public uint UnitId
    {
        get
        {
            return m_unitId;
        }
    }

    public uint AbilityInstanceId
    {
        get
        {
            return m_abilityInstanceId;
        }
    }

    public List<Vector2i> MovePath
    {
        get
        {
            return m_movePath;
        }
    }

    /// <summary>
    /// PlayerCommand is the only settable property, and no Init method touches it, so it keeps its
    /// value until it is set again or Cleanup runs.
    /// </summary>
    public bool PlayerCommand
    {
        get
        {
            return m_playerCommand;
        }
        set
        {
            m_playerCommand = value;
        }
    }

    public void Cleanup()
    {
        // Type.None together with zero ids and a null path marks an unused request.
        m_requestType           = Type.None;
        m_unitId                = 0;
        m_abilityInstanceId     = 0;
        m_movePath              = null;
        m_playerCommand         = false;
    }

    /// <summary>
    /// Only the type, unit id and path change here, so an ability id left from an earlier
    /// InitUseAbility survives unless Cleanup ran first.
    /// </summary>
    public SimulationCommandRequest InitMove(
        uint            unitId,
        List<Vector2i>  path)
    {
        m_requestType           = Type.Move;
        m_unitId                = unitId;
        // The list is stored by reference, so later changes the caller makes to it show up through
        // MovePath.
        m_movePath              = path;

        return this;
    }

    public SimulationCommandRequest InitAttack(
        uint            unitId)
    {
        m_requestType           = Type.Attack;
        m_unitId                = unitId;
        
        return this;
    }

    public SimulationCommandRequest InitUseAbility(
        uint            unitId,
        uint            abilityInstanceId)
    {
        m_requestType           = Type.UseAbility;
        m_unitId                = unitId;
        m_abilityInstanceId     = abilityInstanceId;

        return this;
    }

    public SimulationCommandRequest InitViewDetails(
        uint            unitId)
    {
        m_requestType           = Type.ViewDetails;
        m_unitId                = unitId;

        return this;
    }
}
