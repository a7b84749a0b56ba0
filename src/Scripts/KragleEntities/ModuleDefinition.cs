/*
 * Holds one parsed module: its name, its import and export connectors, and its node definitions.
 * The constructor starts with an empty name and empty lists, which the parsers fill through these
 * properties.
 */
using System.Collections.Generic;

public class KragleModuleDefinition
{
    private string m_name;
    private List<KragleConnectorDefinition> m_connectors;
	private List<KragleNodeDefinition> m_nodes;

    public KragleModuleDefinition()
    {
        m_name = string.Empty;
        m_connectors = new List<KragleConnectorDefinition>();
        m_nodes = new List<KragleNodeDefinition>();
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

    /// <summary>
    /// The setters replace the whole list, so code holding the previous list no longer sees the
    /// module's connectors or nodes.
    /// </summary>
    public List<KragleConnectorDefinition> Connectors
    {
        get
        {
            return m_connectors;
        }
        set
        {
            m_connectors = value;
        }
    }

    public List<KragleNodeDefinition> Nodes
    {
        get
        {
            return m_nodes;
        }
        set
        {
            m_nodes = value;
        }
    }

}
