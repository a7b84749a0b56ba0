/// <summary>
/// Turns a node type name into a new ability node and copies this factory's OwnerAbility into it,
/// passing any name it does not recognise to the base KragleNodeFactory.
/// </summary>
public class AbilitiesKragleNodeFactory : KragleNodeFactory
{
    BattleSimulation m_battleSimulation = null;
    AbilityBase m_ownerAbility = null;
    public BattleSimulation BattleSimulation
    {
        get { return m_battleSimulation; }
        set { m_battleSimulation = value; }
    }
    public AbilityBase OwnerAbility
    {
        get { return m_ownerAbility; }
        set { m_ownerAbility = value; }
    }

    /// <summary>
    /// Type names are matched exactly and case-sensitively, one after another, so "kode" or " Kode"
    /// does not match and goes to the base factory.
    /// </summary>
    public override KragleNode CreateNode(string type)
    {
        if (type == "Kode")
        {
            // OwnerAbility is copied when the node is made, so it must be set before CreateNode;
            // assigning a different ability to the factory later leaves nodes already created
            // pointing at the old one.
            return new KragleNodeAbilitiesKode() { OwnerAbility = m_ownerAbility };
        }

        if (type == "ApplyAbility")
        {
            return new KragleNodeApplyAbility() { OwnerAbility = m_ownerAbility };
        }
        if (type == "RollChance")
        {
            return new KragleNodeRollChance() { OwnerAbility = m_ownerAbility };

        }
        if( type == "UnitInfo" )
        {
            return new KragleNodeUnitInfo() { OwnerAbility = m_ownerAbility };
        }

        if( type == "HasAbility")
        {
            return new KragleNodeHasAbility() { OwnerAbility = m_ownerAbility };
        }

        if( type == "BoardPositions")
        {
            return new KragleNodeBoardPositions() { OwnerAbility = m_ownerAbility };
        }

        if (type == "AdjacentPositions")
        {
            return new KragleNodeAdjacentPositions() { OwnerAbility = m_ownerAbility };
        }

        if (type == "IsTileValid")
        {
            return new KragleNodeIsTileValid() { OwnerAbility = m_ownerAbility };
        }

        if( type == "SendDamage")
        {
            return new KragleNodeSendDamage() { OwnerAbility = m_ownerAbility };
        }

        if (type == "UnitsOnTiles")
        {
            return new KragleNodeUnitsOnTiles() { OwnerAbility = m_ownerAbility };
        }

        if (type == "SendVisuals")
        {
            return new KragleNodeSendVisuals() { OwnerAbility = m_ownerAbility };
        }

        if( type == "Activate")
        {
            return new KragleNodeActivate() { OwnerAbility = m_ownerAbility };
        }

        // Any name not listed above, including null, is handled by the base factory.
        return base.CreateNode(type);
    }
}
