/*
 * Iterates over a list received on inList, sending the index, the value and a trigger for each
 * element, then outTriggerEnd. Starting copies the list's elements into a separate list, so later
 * inList updates do not change a running loop. If an inTriggerIncr socket exists, the loop pauses
 * after each element until that socket is triggered. Otherwise it runs through every element at
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Kragle node: For Each
/// </summary>
public class KragleNodeForEach : KragleNode
{
    protected int m_index;
    /// <summary>
    /// m_list holds the latest input, while m_activeList is the copy being iterated; null in
    /// m_activeList means no loop is running.
    /// </summary>
    protected IList m_list;
    protected List<object> m_activeList;
    /// <summary>
    /// Counts increments that arrive while this node is still sending an element's outputs;
    /// m_midStep marks that window.
    /// </summary>
    protected int m_autoIncr;
    protected bool m_midStep;

    public KragleNodeForEach()
	{
	}

    public override void Reconstruct(KragleEnvironment environment, KragleNodeDefinition definition)
    {
        base.Reconstruct(environment, definition);
        m_index = -1;
        m_list = null;
        m_activeList = null;
        m_autoIncr = 0;
        m_midStep = false;
    }

    public override void OnSocketUpdated(KragleSocketBase socket, string connectionName)
    {
        if (socket.Name == "inList")
        {
            if (socket.Value is IList)
            {
                m_list = (IList)socket.Value;
            }
            else
            {
                m_list = null;
                UnityEngine.Debug.LogError("list expected a list but got a " + socket.Value.GetType());
            }
            return;
        }
        else if (socket.Name == "inTriggerIncr")
        {
            if (socket.Value == m_environment.TriggerValue && m_activeList != null)
            {
                DoIteration(m_index);
            }
        }
        else if (socket.Name == StandardInTrigger && socket.Value == m_environment.TriggerValue)
        {
            if (m_activeList == null)
            {
                if (m_list != null)
                {
                    m_activeList = new List<object>();
                    foreach (object value in m_list)
                    {
                        m_activeList.Add(value);
                    }
                    m_index = 0;
                    DoIteration(m_index);
                }
                else
                {
                    UnityEngine.Debug.LogError("No list given to operate on!");
                }
                
            }
            else
            {
                UnityEngine.Debug.LogError("Cannot retrigger foreach loop yet, still in the middle of an iteration");
            }
        }
    }

    protected void DoIteration(int index)
    {
        // An increment triggered from inside this node's own outputs is not run recursively; it is
        // counted so the outer loop moves on without pausing.
        if (m_midStep)
        {
            m_autoIncr++;
            return;
        }

        bool incrWait = (GetInputSocket("inTriggerIncr") != null);

        while (index < m_activeList.Count)
        {
            m_midStep = true;
            SendValue("outIntIndex", index);
            SendValue("outValue", m_activeList[index]);
            SendValue("outTrigger", m_environment.TriggerValue);
            m_midStep = false;
            m_index = ++index;
            // For example, if one increment arrived during element 0's outputs, m_autoIncr is 1,
            // so the loop goes straight on to element 1.
            if (m_autoIncr > 0)
            {
                m_autoIncr--;
                continue;
            }
            else if (incrWait)
            {
                return;
            }
        }

        // Clearing the copy ends the loop so that the standard trigger can start a new one.
        m_activeList = null;
        m_autoIncr = 0;
        SendValue("outTriggerEnd", m_environment.TriggerValue);
    }

    public override void Cleanup()
    {
        m_index = -1;
        m_list = null;
        m_activeList = null;
        m_autoIncr = 0;
        m_midStep = false;
        base.Cleanup();
    }
}
