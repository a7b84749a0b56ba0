/*
 * Runtime base for nodes living in a KragleEnvironment. Reconstruct must run first: it takes an
 * instance id from the environment, copies the definition's properties, and creates the input
 * socket list with the standard inTrigger socket as its first entry. By default, OnSocketUpdated
 * forwards the environment's trigger value from inTrigger to the outTrigger output through
 * SendValue, which addresses wires by instance id. Subclasses read inputs and properties through
 * the TryGet helpers, and Cleanup drops the references again.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// 
/// Base class for all Kragle Node types. This class represents
/// the runtime instantiation of a node.
/// 
/// </summary>
public class KragleNode
{
    protected int m_instanceId;
    protected string m_name;
    protected KragleEnvironment m_environment;
    protected List<KragleSocketBase> m_inputs;
    protected Dictionary<string, string> m_properties;
    protected KragleSocketBase m_inTrigger;

    /// <summary>
    /// The collections stay null until Reconstruct, so GetInputSocket, AddInputSocket, ToString and
    /// the TryGet helpers throw NullReferenceException on a node never reconstructed or already
    /// cleaned up.
    /// </summary>
    public KragleNode()
    {
        m_instanceId = 0;
        m_name = string.Empty;
        m_environment = null;
        m_inputs = null;
        m_properties = null;
        m_inTrigger = null;
    }

    protected string StandardInTrigger
    {
        get
        {
            return "inTrigger";
        }
    }

    protected string StandardOutTrigger
    {
        get
        {
            return "outTrigger";
        }
    }

    protected object StandardTriggerValue
    {
        get
        {
            return m_environment.TriggerValue;
        }
    }

    public int InstanceId
    {
        get
        {
            return m_instanceId;
        }
        set
        {
            m_instanceId = value;
        }
    }

    public string Name
    {
        get
        {
            return m_name;
        }
        set
        {
            m_name = value;
        }
    }

    public KragleEnvironment Environment
    {
        get
        {
            return m_environment;
        }
        set
        {
            m_environment = value;
        }
    }

    public List<KragleSocketBase> Inputs
    {
        get
        {
            return m_inputs;
        }
    }

    public Dictionary<string, string> Properties
    {
        get
        {
            return m_properties;
        }
    }

    /// <summary>
    /// Linear search by name that returns the first match, or null when no socket has that name.
    /// </summary>
    public KragleSocketBase GetInputSocket (string socketName)
    {
        foreach (var socket in m_inputs)
        {
            if (socket.Name == socketName)
            {
                return socket;
            }
        }
        return null;
    }

    public void AddInputSocket(KragleSocketBase socket)
    {
        m_inputs.Add(socket);
    }
    
    // Reconstruct a node from nodeDefinition. This should
    // set up the node with all properties it needs.
    // Environment variable should be where this node 
    // lives in.
    public virtual void Reconstruct(KragleEnvironment environment, KragleNodeDefinition definition )
    {
        m_instanceId = environment.CreateNodeId();
        m_name = definition.Name;
        m_environment = environment;

        m_inputs = new List<KragleSocketBase>();

        m_properties = new Dictionary<string, string>();
        // Properties are copied into a new dictionary, so later changes to the definition's
        // dictionary don't reach this node.
        foreach (var p in definition.Properties)
        {
            m_properties.Add(p.Key, p.Value);
        }

        // The inTrigger socket sits first in the inputs, ahead of any socket added afterwards
        // through AddInputSocket.
        m_inTrigger = new KragleSocketBase(this, StandardInTrigger);
        m_inputs.Add(m_inTrigger);
    }

    public virtual void OnEnable ()
    {
    
    }

    public virtual void OnSocketUpdated(KragleSocketBase socket, string connectionName)
    {
        // Both tests must hold: a trigger value arriving on another socket, or a different value
        // on inTrigger, sends nothing.
        if (socket.Value == m_environment.TriggerValue &&  socket.Name == StandardInTrigger)
        {
            SendValue(StandardOutTrigger, m_environment.TriggerValue);
        }
    }

    protected void SendValue(string outputName, object value)
    {
        // Wire names use the numeric instance id rather than the node name; e.g. instance 7
        // sending outTrigger propagates on 7.outTrigger.
        m_environment.PropagateWireValue(m_instanceId + "." + outputName, value);
    }

    public virtual void Cleanup()
    {
        if(m_inputs != null)
        {
            m_inputs = null;
        }
        if(m_properties != null)
        {
            m_properties = null;
        }
        m_environment = null;
        m_instanceId = 0;
    }

    public override string ToString ()
    {

        string properties = "{";
        // Output looks like KragleNode { id=3 name=a properties={x->1, y->2} inSockets=[...] }.
        // The length test puts a separator before every pair except the first.
        foreach (var pair in m_properties)
        {
            if (properties.Length > 1)
            {
                properties += ", ";
            }
            properties += pair.Key + "->" + pair.Value;
        }
        properties += "}";

        string inputs = "[";
        for (int i = 0; i < m_inputs.Count; i++)
        {
            if (i > 0)
            {
                inputs += ", ";
            }
            inputs += m_inputs[i].ToString();
        }
        inputs += "]";

        return GetType () + " { id=" + m_instanceId + " name=" + m_name + " properties=" + properties + " inSockets=" + inputs + " }";
    }

    protected bool TryGetInputObject(string name, out object value)
    {
        foreach (var socket in m_inputs)
        {
            if (socket.Name == name)
            {
                value = socket.Value;
                return true;
            }
        }

        value = null;
        return false;
    }

    protected bool TryGetInputValue<T> (string name, out T value) {
        object socketObj;

        if (TryGetInputObject (name, out socketObj)) {
            // is T is false for null, so a socket holding null logs a wrong-type error and returns
            // false. A missing socket returns false without logging.
            if (socketObj is T) {
                value = (T)socketObj;
                return true;
            } else {
                Debug.LogError ("Found obj " + name + " but it was of wrong type. Expected " + typeof(T) + " but got " + (socketObj == null ? "null" : socketObj.GetType ().ToString ()));
            }
        }

        value = default(T);
        return false;
    }

    protected bool TryGetStringProperty(string name, out string value)
    {
        return m_properties.TryGetValue (name, out value);
    }

    protected bool TryGetIntProperty(string name, out int value)
    {
        string strValue;
        if (m_properties.TryGetValue (name, out strValue)) {
            // This int.TryParse overload uses the current culture, unlike the float parser below.
            return int.TryParse (strValue, out value);
        }
        value = 0;
        return false;
    }

    protected bool TryGetFloatProperty(string name, out float value)
    {
        string strValue;
        if (m_properties.TryGetValue (name, out strValue)) {
            // Invariant culture with thousands separators allowed, so 1,234.5 parses as 1234.5
            // regardless of the system locale.
            return float.TryParse (strValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
        }
        value = 0;
        return false;
    }


    protected bool TryGetBoolProperty(string name, out bool value)
    {
        string strValue;
        if (m_properties.TryGetValue (name, out strValue)) {
            // bool.TryParse accepts true or false in any letter case; values such as 1 or yes
            // fail.
            return bool.TryParse (strValue, out value);
        }
        value = false;
        return false;
    }
}
