/*
 * Parsed description of one node that the runtime later rebuilds from. It holds a name unique
 * within its module, a type string the node factory maps to a class or module, string properties,
 * and an input map from socket key to the wires that key listens on.
 */
using System.Collections.Generic;
using UnityEngine;

public class KragleNodeDefinition
{
    string m_name;
    string m_type;
    Dictionary<string, string> m_properties;
    /// <summary>
    /// Each key maps to a list because one input may listen to several wires; e.g. x = @ [a.out,
    /// b.out] stores both names in order.
    /// </summary>
    Dictionary<string, List<string>> m_inputMap;
    /// <summary>
    /// Holds a Kode entity for code-based nodes. The keyword parser in TryParseModule does not set
    /// it, so it stays null for definitions built there.
    /// </summary>
    KragleEntityBase m_kodeStatement;

    public KragleNodeDefinition()
    {
        m_name = string.Empty;
        m_type = string.Empty;
        m_properties = new Dictionary<string, string>();
        m_inputMap = new Dictionary<string, List<string>>();
        m_kodeStatement = null;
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

    public string Type
    {
        get
        {
            return m_type;
        }
        set
        {
            m_type = value;
        }
    }

    public Dictionary<string, string> Properties
    {
        get
        {
            return m_properties;
        }
        set
        {
            m_properties = value;
        }
    }

    public Dictionary<string, List<string>> InputMap
    {
        get
        {
            return m_inputMap;
        }
        set
        {
            m_inputMap = value;
        }
    }

    public KragleEntityBase KodeStatement
    {
        get
        {
            return m_kodeStatement;
        }
        set
        {
            m_kodeStatement = value;
        }
    }
}
