using System.Collections.Generic;

/// <summary>
/// An input of a node (or an output of the environment when it has no owner).
/// The environment writes each value or trigger coming down a wire into it.
/// </summary>
public class KragleSocketBase
{
    private string m_name;
    private KragleNode m_owner;
    private object m_value;
    private List<string> m_inboundConnections;

    public KragleSocketBase() : this(null, string.Empty)
    {
    }

    public KragleSocketBase(KragleNode owner, string name)
    {
        m_owner = owner;
        m_name = name;
        m_value = null;
        m_inboundConnections = new List<string>();
    }

    public string Name
    {
        get { return m_name; }
        set { m_name = value; }
    }

    public KragleNode Owner
    {
        get { return m_owner; }
        set { m_owner = value; }
    }

    public object Value
    {
        get { return m_value; }
        set { m_value = value; }
    }

    // Names of the wires this socket listens on
    public List<string> InboundConnections
    {
        get { return m_inboundConnections; }
    }

    public override string ToString()
    {
        return m_name + " <- [" + string.Join(", ", m_inboundConnections) + "]";
    }
}
