using System;


/// <summary>
/// A connection on either the parent or the node.
/// This allows us to know the types of connections we can make
/// as well as warn the user if they attempt to wire-up incorrect parenting sockets
/// </summary>
public class KragleConnectorDefinition
{
    // The type of the accepted output data for an output socket.  
    // If this socket is an input, this member holds no meaning 
    // (though it is a requirece that the type of the source connection can provide type M)
    private KragleType m_type;

    // The human-readable name of the socket.
    // This member cannot be null or empty
    private string m_name;

    // The optional name of the wire of which this socket is a proxy
    private string m_sourceWire;

    // Flag for determining if this socket goes into our node or comes out of our node
    private bool m_input;

    /// <summary>
    /// Default constructor defines a none-typed, unnamed output connector
    /// </summary>
    public KragleConnectorDefinition()
    {
        // Defaults describe an output connector (IsInput false) of type None with an empty name
        // and a null SourceWire, so a caller must still set Name before use.
        m_type = KragleType.None;
        m_name = string.Empty;
        m_sourceWire = null;
        m_input = false;
    }

    /// <summary>
    /// Get/Set the data type carried by this connector
    /// </summary>
    public KragleType Type
    {
        // Only meaningful for output connectors; for inputs the value is ignored.
        get { return m_type; }
        set { m_type = value; }
    }

    /// <summary>
    /// Get/Set the human-readable name of this connector
    /// </summary>
    public string Name
    {
        get { return m_name; }
        set { m_name = value; }
    }

    /// <summary>
    /// Get/Set the optional name of the wire this connector is a proxy of
    /// </summary>
    public string SourceWire
    {
        // Null means this connector proxies no wire, which is the default.
        get { return m_sourceWire; }
        set { m_sourceWire = value; }
    }

    /// <summary>
    /// Get/Set whether this connector goes into the node (true) or comes out of it (false)
    /// </summary>
    public bool IsInput
    {
        get { return m_input; }
        set { m_input = value; }
    }
}
