/*
 * Makes a unit choose its attack target by column instead of taking the default. When no target is
 * supplied, it scans the front rows of the opposing board for the units whose column is nearest
 * its own and picks one of them at random. The targeting check only needs the opposing board to
 * hold at least one unit. When the chosen defender sits in a different column from the unit, the
 * ability is announced before the attack if AnnounceOnFire is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class AbilityFlanker : AbilityBase
{
    public AbilityFlanker()
    {

    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);
    }

    public override string GenerateContextualDescription()
    {
        return Localization.Instance.Get(m_metaData.StrInBattleDescription);
    }

    public override bool HasValidAttackTarget(bool currentConsensus)
    {
        return OpposingBoard.UnitCount != 0;
    }

    public override bool TryModifyAttackTarget(UnitInstance origTarget, out UnitInstance changedTarget)
    {
        BattleSimulation bSim = AceScripter.BattleSimulation;
        BattleBoard opp = OpposingBoard;

        UnitInstance defender = origTarget;

        if (defender == null)
        {
            List<UnitInstance> potentialDefenders = new List<UnitInstance>();

            // Starting at the board width means any unit found on the board is closer, so the
            // first unit found seeds the candidate list.
            int closestCenter = (int)opp.Width;

            // Only rows 0 to 2 are scanned, or fewer if the board is shorter.
            for (int y = 0; y < opp.Height && y < 3; y++)
            {
                for (int x = 0; x < opp.Width; x++)
                {
                    uint uId = opp.GetTile(new Vector2i(x, y)).UnitId;

                    if (uId != 0)
                    {
                        UnitInstance u = bSim.GetUnit(uId);

                        if (u != null)
                        {
                            // Only the column gap counts. For example, with this unit in column 2,
                            // enemies in columns 1 and 3 tie at distance 1 and both stay
                            // candidates.
                            Vector2i diff = u.Position - new Vector2i(m_unitInstance.Position.x, 0);
                            int dist = Mathf.Abs(diff.x);

                            if (dist < closestCenter)
                            {
                                potentialDefenders.Clear();
                                closestCenter = dist;

                                potentialDefenders.Add(u);
                            }
                            else if (dist == closestCenter)
                            {
                                potentialDefenders.Add(u);
                            }
                        }
                    }
                }
            }

            // Only set if we found a candidate.
            if (potentialDefenders.Count > 0)
            {
                defender = potentialDefenders[AceScripter.RandomInt(potentialDefenders.Count)];
            }
        }

        changedTarget = defender;
        // Returns true in every case; when no target was supplied and no candidate was found, the
        // target stays null.
        return true;
    }

    public override void OnIntentToAttack(UnitInstance defender, ref bool shouldAttack)
    {
        base.OnIntentToAttack(defender, ref shouldAttack);

        if (defender.Position.x != m_unitInstance.Position.x && m_metaData.AnnounceOnFire)
        {
            m_unitInstance.Board.BattleSimulation.PushTask(new BattleTaskAbilityActivated(m_unitInstance.Id, this, null));
        }
    }
}
