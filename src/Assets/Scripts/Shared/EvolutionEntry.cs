/*
 * Describes one evolution: a base unit id, a target unit id, a coin cost and the ids of units used
 * as material. All strings start empty and the cost starts at zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class EvolutionEntry
{
    public EvolutionEntry()
    {
        m_baseUnitMetaId = string.Empty;
        m_targetUnitMetaId = string.Empty;
        m_coinCost = 0;
        m_materialUnitMetaIds = new List<string>();
    }

    public string BaseUnitMetaId { get { return m_baseUnitMetaId; } set { m_baseUnitMetaId = value; } }
    public string TargetUnitMetaId { get { return m_targetUnitMetaId; } set { m_targetUnitMetaId = value; } }
    public uint CoinCost { get { return m_coinCost; } set { m_coinCost = value; } }
    /// <summary>
    /// Has a getter only, so callers fill the list in place.
    /// </summary>
    public List<string> MaterialUnitMetaIds { get { return m_materialUnitMetaIds; } }

    private string m_baseUnitMetaId;
    private string m_targetUnitMetaId;
    private uint m_coinCost;
    private List<string> m_materialUnitMetaIds;
}
