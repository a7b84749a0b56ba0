using System;
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// A first-in, first-out queue of values
/// </summary>
public class KragleNodeQueue : KragleNode
{
    // Values waiting to be popped, oldest first
    protected List<object> m_queue;

    /// <summary>
    /// Default constructor, does nothing
    /// </summary>
    public KragleNodeQueue() : base()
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

        // The queue starts empty on every reconstruction.
        m_queue = new List<object>();
    }

    /// <summary>
    /// Event handler for when a wire has been updated with a new piece of data
    /// </summary>
    /// <param name="socket">Socket that updated</param>
    /// <param name="connectionName">Internal hash name of connection</param>
    public override void OnSocketUpdated(KragleSocketBase socket, string connectionName)
    {
        if (socket.Name == "inTriggerPush")
        {
            // We're pushing something onto the queue
            if (socket.Value == m_environment.TriggerValue)
            {
                // Push stores inValue's current value at trigger time. Without an inValue socket
                // nothing is queued, but outTriggerPush still fires.
                KragleSocketBase inputData = GetInputSocket("inValue");
                if (inputData != null)
                {
                    // Null values are queued like any other value.
                    m_queue.Add(inputData.Value);
                }

                SendValue("outTriggerPush", m_environment.TriggerValue);
            }
        }
        else if (socket.Name == "inTriggerPop")
        {
            // We're popping something off the queue
            if (socket.Value == m_environment.TriggerValue)
            {
                if (m_queue.Count > 0)
                {
                    object retValue = m_queue[0];
                    // Removing index 0 shifts every remaining element, so each pop costs time
                    // proportional to the queue length.
                    m_queue.RemoveAt(0);

                    // outValue is sent before outTriggerPop, so anything driven by the pop trigger
                    // already sees the popped value.
                    SendValue("outValue", retValue);
                }
                else
                {
                    // An empty pop sends no outValue, so listeners keep the previous value.
                    Debug.LogError("Queue is empty!");
                }

                // Fire our trigger even on an error condition.  This lets people properly synchronize
                // push actions with pop actions so we don't run into a situation where a pop will 
                // read and old value because the push didn't fire.
                SendValue("outTriggerPop", m_environment.TriggerValue);
            }
        }
    }

    /// <summary>
    /// State Set; Called before a KragleGraph deletes this node.  
    /// Use this to clean up any "global state" or other objects
    /// </summary>
    public override void Cleanup()
    {
        m_queue = null;

        base.Cleanup();
    }
}
