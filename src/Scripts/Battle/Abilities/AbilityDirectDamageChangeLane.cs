/*
 * Hits the defending unit and shoves it one tile left or right, at random, within its board. If
 * the move succeeds, any unit now standing on the original tile is reported as the swapped
 * defender. The visual receives the caster, the defender, the swapped unit and the start and end
 * tiles. Damage equals the DPS ratio times the caster's final DPS.
 */
using System.Collections;
using System.Collections.Generic;

public class AbilityDirectDamageChangeLane : AbilityBase
{
    public AbilityDirectDamageChangeLane()
        : base()
    {
        m_activationRule = AbilityActivationRule.EnemySameLane;
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);
    }

    public override string GenerateContextualDescription()
    {
        return base.GenerateContextualDescription();
    }

    protected override IEnumerator MainAbilityAction()
    {
        UnitInstance target = AceScripter.GetDefendingUnit(UnitInstance);

        if (target == null)
        {
            yield break;
        }

        var ks = new VisualTaskKragleScript(GetCurrentTaskId(), "vfx_Roar");
        SendVisualTask(ks);

        // Both tiles start at the defender's position, and endTile changes only when MoveUnit
        // succeeds, so after a failed move start and end are equal.
        TilePosition startTile = new TilePosition(target.Position, target.Board.BoardIndex);
        TilePosition endTile = new TilePosition(target.Position, target.Board.BoardIndex);
        List<Vector2i> possibles = new List<Vector2i>();

        // Only horizontal neighbours inside the board are candidates; at an edge the one inside
        // neighbour is always the pick.
        Vector2i left = new Vector2i(startTile.x - 1, startTile.y);
        Vector2i right = new Vector2i(startTile.x + 1, startTile.y);
        if (target.Board.IsWithinBounds(left))
        {
            possibles.Add(left);
        }
        if (target.Board.IsWithinBounds(right))
        {
            possibles.Add(right);
        }

        Vector2i actual = possibles[AceScripter.RandomInt(possibles.Count)];

        UnitInstance swappedDefender = null;
        if (AceScripter.MoveUnit(target.Board, target, actual))
        {
            endTile.x = actual.x;
            endTile.y = actual.y;
            // Any unit found on the vacated tile after the move is reported as swapped; finding
            // none sends id 0.
            swappedDefender = AceScripter.GetUnitOnTile(target.Board, new Vector2i(startTile.x, startTile.y));
        }

        ks.AddParam("caster", m_unitInstance.Id);
        ks.AddParam("defender", target.Id);
        ks.AddParam("swappedDefender", (swappedDefender != null) ? swappedDefender.Id : 0);
        ks.AddParam("frontTile", startTile);
        ks.AddParam("sideTile", endTile);

        // Damage goes to the shoved unit only, whether or not the move succeeded.
        uint damageAmount = (uint)(m_metaData.DpsRatio * this.UnitInstance.StatsCard.DPSFinal);
        SendAbilityDamageToEnemy(damageAmount, UnitInstance.UnitTypeFinal, target);

        yield break;
    }
}
