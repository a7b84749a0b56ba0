/*
 * Shared summoning pipeline for abilities that place new units on the caster's board.
 * InitWithMetaData reads the counts, the tier text and the soulbound flag. OnAdd parses the unit
 * list and fixes the spawn board. ExecuteSummons runs the loop through the overridable Stage_
 * hooks for setup, tile choice, unit choice and stats. Each successful spawn is recorded by id, so
 * that SoulboundDeath can damage the summons still alive when a soulbound owner dies.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class AbilitySummonBase : AbilityBase
{
    /// <summary>
    /// Unit types that can be summoned, parsed from SummonUnitIDs in OnAdd.
    /// </summary>
    protected List<UnitMetaData> m_listUnitMetaData;
    protected List<Vector2i> m_validSpawnTiles;
    protected BattleBoard m_spawnBoard;
    protected uint m_numSummons;
    protected string m_xlsDesiredTier;
    protected UnitStrengthTier m_desiredTier;
    /// <summary>
    /// Extra copies of each unit type in the pool; 999 is only the starting value before
    /// InitWithMetaData overwrites it.
    /// </summary>
    protected uint m_numDuplicates;
    protected bool m_soulbound;

    /// <summary>
    /// Ids of units this ability summoned; OnUnitDying removes them and SoulboundDeath reads them.
    /// </summary>
    protected List<uint> m_listOfSummonedUnitIDs;

    /// <summary>
    /// Name of the visual script played for each summon; subclasses may replace it in
    /// InitWithMetaData.
    /// </summary>
    protected string m_vfxKragleScript;

    public AbilitySummonBase()
        : base()
    {
        m_listUnitMetaData = new List<UnitMetaData>();
        m_validSpawnTiles = null;
        m_spawnBoard = null;
        m_numSummons = 0;
        m_xlsDesiredTier = string.Empty;
        m_desiredTier = UnitStrengthTier.Normal;
        m_numDuplicates = 999;
        m_soulbound = false;
        m_listOfSummonedUnitIDs = new List<uint>();
        m_vfxKragleScript = "vfx_Summon";
    }

    /// <summary>
    /// Need this instead of using the constructor because this class is never instantiated directly, its children are
    /// </summary>
    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);

        m_numDuplicates = (uint)abilityMetaData.GetIntVariable("NumDuplicates");
        m_numSummons = (uint)abilityMetaData.GetIntVariable("NumSummons");
        // Kept as text because an empty string selects the inheritance path in
        // Stage_SelectStatsCard.
        m_xlsDesiredTier = abilityMetaData.GetStringVariable("DesiredTier");
        m_soulbound = abilityMetaData.GetBoolVariable("Soulbound");
    }

    public override void OnAdd()
    {
        string unitIds = MetaData.GetStringVariable("SummonUnitIDs");

        m_listUnitMetaData = AceScripter.BreakdownStringIntoListOfUnitMetaData(unitIds);
        m_validSpawnTiles = new List<Vector2i>();
        // Summons go to the board the owner is on when the ability is added.
        m_spawnBoard = UnitInstance.Board;
        m_desiredTier = AceScripter.ConvertStringToStrengthTier(m_xlsDesiredTier);
    }

    public override string GenerateContextualDescription()
    {
        return "ToDo: Description of " + this.GetType();
    }

    public override void OnDeath()
    {
        base.OnDeath();

        if (m_soulbound)
        {
            SoulboundDeath();
        }
    }

    public override void OnUnitDying(UnitInstance unit)
    {
        base.OnUnitDying(unit);
        m_listOfSummonedUnitIDs.Remove(unit.Id);
    }

    protected IEnumerator ExecuteSummons()
    {
        List<UnitMetaData> listOfAvailableUnits = new List<UnitMetaData>();

        // Each type appears NumDuplicates + 1 times; for example, 2 types with NumDuplicates 1
        // give a pool of 4.
        for (int i = 0; i < m_numDuplicates + 1; i++)
        {
            foreach (UnitMetaData umd in m_listUnitMetaData)
            {
                listOfAvailableUnits.Add(umd);
            }
        }

        if (listOfAvailableUnits.Count == 0)
        {
            yield break;
        }

        // Hook that lets subclasses inspect or reorder the pool before summoning; it does nothing
        // here.
        Stage_SetupLoop(listOfAvailableUnits);

        // Runs up to NumSummons times, but ends early when no tile, no pool entry or no stats card
        // is left.
        for (int i = 0; i < m_numSummons; i++)
        {
            Vector2i summonTile = new Vector2i();
            summonTile = Stage_SelectTile();

            if (summonTile == BattleConstants.NullVector2i)
            {
                yield break;
            }

            UnitMetaData summonMetaData = new UnitMetaData();

            if (listOfAvailableUnits.Count > 0)
            {
                summonMetaData = Stage_SelectMetaData(listOfAvailableUnits);
                // Removing the picked entry uses up one copy, which limits how often a single type
                // can be summoned.
                listOfAvailableUnits.Remove(summonMetaData);
            }
            else
            {
                yield break;
            }

            UnitStatsCard summonStatsCard = new UnitStatsCard();
            summonStatsCard = Stage_SelectStatsCard(summonMetaData);

            if (summonStatsCard == null)
            {
                yield break;
            }


            VisualTaskKragleScript kragle = new VisualTaskKragleScript(this.GetCurrentTaskId(), m_vfxKragleScript);
            kragle.AddParam("caster", UnitInstance.Id);
            kragle.AddParam("spawnLocation", new TilePosition(summonTile, UnitInstance.Board.BoardIndex));
            this.SendVisualTask(kragle);

            // Yields one step between sending the visual task and spawning the unit.
            yield return (null);

            // The return value is ignored, so a failed spawn still uses up its pool entry and its
            // pass of the loop.
            SummonUnitOnTile(summonMetaData, summonTile, summonStatsCard);
        }
    }

    protected virtual IEnumerator MainAbilityActionFailed()
    {
        yield break;
    }

    protected virtual void Stage_SetupLoop(List<UnitMetaData> listOfUmds)
    {

    }

    protected virtual Vector2i Stage_SelectTile()
    {
        List<Vector2i> listOfVectors = AceScripter.GetPositionsThatAreEmpty(m_spawnBoard);

        return SelectTileViaRandom(listOfVectors);
    }

    protected virtual UnitMetaData Stage_SelectMetaData(List<UnitMetaData> listOfUnits)
    {
        return SelectMetaDataViaRandom(listOfUnits);
    }

    protected virtual UnitStatsCard Stage_SelectStatsCard(UnitMetaData umd)
    {
        // For example, a caster with untiered power 200 gets a card at power 200 in the desired
        // tier; without DesiredTier, InheritPct 0.5 gives power 100.
        if (m_xlsDesiredTier != string.Empty)
        {
            return CalculateStatsCardViaPowerLvl(umd, UnitInstance.StatsCard.UntieredPowerLevel, m_desiredTier);
        }
        else
        {
            return CalculateStatsCardViaInheritance(umd, UnitInstance, m_metaData.GetFloatVariable("InheritPct"));
        }

    }

    /// <summary>
    /// This function does the actual summoning for all classes that derive from this one. It takes a given unit, puts it on the passed in
    /// tile and its stats are determined by the passed in stats card.
    /// </summary>
    /// <param name="unitMetaData">Metadata of the unit that is summoned</param>
    /// <param name="tile">Vector2i that stores the row and column we want to summon the unit on</param>
    /// <param name="unitStats">Specifies the stats of the summoned units</param>
    /// <returns>
    /// the UnitInstance that was summoned, or null if the summon failed
    /// </returns>
    protected UnitInstance SummonUnitOnTile(UnitMetaData unitMetaData, Vector2i tile, UnitStatsCard unitStats)
    {
        // start off by summoning the specified unit on the specified tile
        UnitInstance summonedUnit = null;
        // The simulation decides whether the spawn succeeds, and the id is stored only on success.
        bool success = m_spawnBoard.BattleSimulation.SpawnUnit(unitMetaData, unitStats, m_spawnBoard.BoardIndex, tile, out summonedUnit);

        if (unitMetaData != null && success == true)
        {
            //Store the UnitId for later use
            m_listOfSummonedUnitIDs.Add(summonedUnit.Id);

            return summonedUnit;
        }

        return null;
    }

    protected Vector2i SelectTileViaRandom(List<Vector2i> listOfTiles)
    {
        if (listOfTiles.Count > 0)
        {
            // Picks uniformly; an empty list returns NullVector2i, which ends ExecuteSummons.
            return (listOfTiles[this.AceScripter.RandomInt(listOfTiles.Count)]);
        }
        else
        {
            return BattleConstants.NullVector2i;
        }
    }

    protected UnitMetaData SelectMetaDataViaRandom(List<UnitMetaData> listOfUnits)
    {
        return AceScripter.ChooseRandomUnitMetaData(listOfUnits);
    }

    protected UnitMetaData SelectMetaDataViaOrder(List<UnitMetaData> listOfUnits)
    {
        // Takes the first entry, so the list must not be empty.
        return listOfUnits[0];
    }

    protected UnitStatsCard CalculateStatsCardViaLvl(UnitMetaData umd, uint desiredBaseLvl)
    {
        if (umd != null)
        {
            UnitStatsCard tempTotalStatsCard = umd.CreateStatsCardByUnitLevel(desiredBaseLvl);
            // The summon copies the caster's Shiny flag.
            tempTotalStatsCard.Shiny = this.UnitInstance.StatsCard.Shiny;
            return tempTotalStatsCard;
        }
        else
        {
            return null;
        }
    }

    protected UnitStatsCard CalculateStatsCardViaPowerLvl(UnitMetaData umd, uint desiredBasePLvl, UnitStrengthTier desiredTier)
    {
        if (umd != null)
        {
            UnitStatsCard tempTotalStatsCard = umd.CreateStatsCardByPowerLevel(desiredBasePLvl, desiredTier);
            tempTotalStatsCard.UntieredPowerLevel = desiredBasePLvl;
            tempTotalStatsCard.StrengthTier = desiredTier;
            tempTotalStatsCard.Shiny = this.UnitInstance.StatsCard.Shiny;
            return tempTotalStatsCard;
        }
        else
        {
            return null;
        }
    }

    protected UnitStatsCard CalculateStatsCardViaInheritance(UnitMetaData umd, UnitInstance inheritFromThisUnit, Fx pctInherited)
    {
        if (pctInherited <= 0)
        {
            // This only logs the error; the card is still built with the given percentage.
            Debug.LogError("INVALID INHERITANCE PCT " + pctInherited);
        }

        if (umd != null)
        {
            // Truncated to a whole level; for example, 150 * 0.33 = 49.5 gives 49.
            uint desiredBasePLvl = (uint)(inheritFromThisUnit.StatsCard.UntieredPowerLevel * pctInherited);
            UnitStatsCard tempTotalStatsCard = umd.CreateStatsCardByPowerLevel(desiredBasePLvl);
            tempTotalStatsCard.UntieredPowerLevel = desiredBasePLvl;
            tempTotalStatsCard.Shiny = this.UnitInstance.StatsCard.Shiny;
            return tempTotalStatsCard;
        }
        else
        {
            return null;
        }
    }

    protected void SoulboundDeath()
    {
        foreach (uint unitID in m_listOfSummonedUnitIDs)
        {
            UnitInstance unit = AceScripter.BattleSimulation.GetUnit(unitID);
            // Summons that are already dead are skipped; only living ones take the damage.
            if (unit.IsAlive)
            {
                SendAbilityDamageToEnemy(9999999, DamageType.None, unit);
            }
        }
    }
}
