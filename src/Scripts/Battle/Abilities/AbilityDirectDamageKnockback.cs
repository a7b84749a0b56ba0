/*
 * Hits the defending unit and pushes it one row back, to y + 1, when that tile lies on its board.
 * The unit that was on that tile is captured before the move and reported as the back defender.
 * The visual receives the front unit's start tile and end tile.
 */
using System.Collections;

public class AbilityDirectDamageKnockback : AbilityBase
{
    public AbilityDirectDamageKnockback()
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

        var ks = new VisualTaskKragleScript(GetCurrentTaskId(), "vfx_DirectDamageKnockback");
        SendVisualTask(ks);

        // endTile changes only when the move succeeds; otherwise both tiles stay at the defender's
        // position.
        TilePosition endTile = new TilePosition(target.Position, target.Board.BoardIndex);
        TilePosition startTile = new TilePosition(target.Position, target.Board.BoardIndex);
        Vector2i wantTile = new Vector2i(target.Position.x, target.Position.y + 1);
        UnitInstance swappedUnit = null;
        if (target.Board.IsWithinBounds(wantTile))
        {
            // Read before MoveUnit because after a successful move the target itself occupies this
            // tile.
            swappedUnit = m_unitInstance.Board.BattleSimulation.GetUnit(target.Board.GetUnitIdOnTile(wantTile));
            if (AceScripter.MoveUnit(target.Board, target, wantTile))
            {
                endTile.x = wantTile.x;
                endTile.y = wantTile.y;
            }
        }

        ks.AddParam("caster", m_unitInstance.Id);
        ks.AddParam("frontDefender", target.Id);
        ks.AddParam("backDefender", swappedUnit != null ? swappedUnit.Id : 0);
        ks.AddParam("frontDefenderTargetTile", startTile);
        ks.AddParam("backDefenderTargetTile", endTile);

        uint damageAmount = (uint)(m_metaData.DpsRatio * this.UnitInstance.StatsCard.DPSFinal);
        // Only the pushed unit takes damage, not the unit it displaced.
        SendAbilityDamageToEnemy(damageAmount, UnitInstance.UnitTypeFinal, target);
        yield break;
    }
}
