/*
 * Deals ability damage to every enemy in the caster's column on the opposing board, and may shove
 * each one a tile sideways. For each target it picks left or right at random among the neighbours
 * that are in bounds, tries the move when a Chance roll succeeds, then sends the damage. Target
 * ids, start and end tiles, and the id left on each vacated tile are gathered into index-aligned
 * lists for the Howl visual task.
 */
using System.Collections;
using System.Collections.Generic;

public class AbilityLaneDamageChangeLane : AbilityBase
{
    private Fx m_chance;

    public AbilityLaneDamageChangeLane()
    {
        // The activation rule is fixed here rather than read from metadata.
        m_activationRule = AbilityActivationRule.EnemySameLane;
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);
        m_chance = abilityMetaData.GetFloatVariable("Chance");
    }

    public override string GenerateContextualDescription()
    {
        return base.GenerateContextualDescription();
    }

    protected override IEnumerator MainAbilityAction()
    {
        // Damage is DpsRatio times final DPS, truncated; for example, 1.5 × 40 gives 60 for each
        // target.
        uint damageAmount = (uint)(m_metaData.DpsRatio * UnitInstance.StatsCard.DPSFinal);

        List<UnitInstance> enemies = AceScripter.GetUnitsOnBoard(AceScripter.GetOpposingBoard(m_unitInstance));
        enemies = AceScripter.FilterUnitsInSameCol(enemies, m_unitInstance.Position.x);

        VisualTaskKragleScript ks = new VisualTaskKragleScript(GetCurrentTaskId(), "vfx_Howl");

        ks.AddParam("caster", m_unitInstance.Id);

        SendVisualTask(ks);

        var defenders = new List<uint>();
        var swappedDefenders = new List<uint>();
        var startTiles = new List<TilePosition>();
        var endTiles = new List<TilePosition>();

        foreach (var target in enemies)
        {
            var startTile = new TilePosition(target.Position, target.Board.BoardIndex);
            var endTile = new TilePosition(target.Position, target.Board.BoardIndex);

            List<Vector2i> possibles = new List<Vector2i>();
            Vector2i left = new Vector2i(startTile.x - 1, startTile.y);
            Vector2i right = new Vector2i(startTile.x + 1, startTile.y);

            if (target.Board.IsWithinBounds(left)) possibles.Add(left);
            if (target.Board.IsWithinBounds(right)) possibles.Add(right);
            Vector2i actual = possibles[AceScripter.RandomInt(possibles.Count)];

            uint swappedId = 0;
            // The roll is checked first, so MoveUnit is tried only on success; a failed roll or
            // move leaves the end tile equal to the start tile.
            if (AceScripter.RandomFloat() < m_chance && AceScripter.MoveUnit(target.Board, target, actual))
            {
                endTile.x = actual.x;
                endTile.y = actual.y;
                // Whatever id now sits on the vacated start tile is recorded as the swapped unit;
                // it stays 0 when no move happened.
                swappedId = target.Board.GetUnitIdOnTile(startTile.Position);
            }

            defenders.Add(target.Id);
            swappedDefenders.Add(swappedId);
            startTiles.Add(startTile);
            endTiles.Add(endTile);

            SendAbilityDamageToEnemy(damageAmount, UnitInstance.UnitTypeFinal, target);
        }

        ks.AddParam("defenders", defenders);
        ks.AddParam("swappedDefenders", swappedDefenders);
        ks.AddParam("startTiles", startTiles);
        ks.AddParam("endTiles", endTiles);
        
        yield break;
    }
}
