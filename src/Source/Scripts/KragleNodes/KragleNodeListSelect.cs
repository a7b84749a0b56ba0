using System;
using System.Collections.Generic;


/// <summary>
/// A node for extracting a single element from a list
/// </summary>
public class KragleNodeListSelect : KragleNode
{
    protected int m_index;
    protected System.Collections.IList m_list;

    /// <summary>
    /// Default constructor, should not be used
    /// </summary>
    public KragleNodeListSelect() : base()
    {
    }

    /// <summary>
    /// State Get; Called whenever a KragleGraph wants to re-instantiate this node.  
    /// The ever-present <paramref name="definition"/> can be used to alter how the node reconstructs itself
    /// </summary>
    /// <param name="environment">Environment for which this node was created</param>
    /// <param name="definition">Definition used to obtain this node</param>
    public override void Reconstruct(KragleEnvironment environment, KragleNodeDefinition definition)
    {
        base.Reconstruct(environment, definition);

        // -1 and null mean "not yet received"; Repropagate sends nothing until both inputs are
        // valid.
        m_index = -1;
        m_list = null;
    }


    /// <summary>
    /// Event handler for when a wire has been updated with a new piece of data
    /// </summary>
    /// <param name="socket">Socket that updated</param>
    /// <param name="connectionName">Internal hash name of connection</param>
    public override void OnSocketUpdated(KragleSocketBase socket, string connectionName)
    {
        if (socket.Name == "inIntIndex")
        {
            if (socket.Value is int)
            {
                m_index = (int)socket.Value;
                // Each valid index or list re-emits the selection immediately, so the in-trigger
                // below only passes through and never sends outValue itself.
                Repropagate();
            }
            else
            {
                // A non-int index clears the stored one so a stale index is not reused.
                m_index = -1;
                UnityEngine.Debug.LogError("Index expected an int but got a " + socket.Value.GetType());
            }
        }
        else if (socket.Name == "inList")
        {
            if (socket.Value is System.Collections.IList)
            {
                m_list = (System.Collections.IList)socket.Value;
                Repropagate();
            }
            else
            {
                m_list = null;
                UnityEngine.Debug.LogError("list expected a list but got a " + socket.Value.GetType());
            }
        }
        else if (socket.Name == StandardInTrigger)
        {
            // Only the environment's trigger value is passed on; other values on this socket are
            // ignored.
            if (socket.Value == m_environment.TriggerValue)
            {
                // Pass through the result since we had something to process.
                SendValue(StandardOutTrigger, m_environment.TriggerValue);
            }
        }
    }

    protected void Repropagate()
    {
        if (m_list != null && m_index >= 0)
        {
            // An index past the end logs an error and sends nothing, so the previous outValue
            // stands.
            if (m_index < m_list.Count)
            {
                // The list is held by reference, so changes made to it elsewhere show up on the
                // next send.
                SendValue("outValue", m_list[m_index]);
            }
            else
            {
                UnityEngine.Debug.LogError("Index out of range: index=" + m_index + " count=" + m_list.Count);
            }
        }
    }

    /// <summary>
    /// State Set; Called before a KragleGraph deletes this node.  
    /// Use this to clean up any "global state" or other objects
    /// </summary>
    public override void Cleanup()
    {
        m_index = -1;
        m_list = null;

        base.Cleanup();
    }
}
