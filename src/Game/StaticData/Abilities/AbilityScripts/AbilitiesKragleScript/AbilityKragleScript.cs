/*
 * Runs an ability's behaviour from a Kragle script module. When added to a unit, it builds a
 * KragleEnvironment from the battle's node factory, loads the module named by the Module variable
 * and subscribes to its events. Each battle hook then calls RunKragle, which pushes named input
 * values into the environment, fires a trigger input and returns the outputs caught during that
 * propagation. Custom activation asks the script through a can-activate trigger and reads back a
 * bool output. The ability also keeps a list of soulbound unit ids, dropping units that die and
 * damaging those still alive when the host dies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AbilityKragleScript : AbilityBase
{
    const string InUnitHost = "inUnitHost";
    const string InUnitDefender = "inUnitDefender";
    const string InUnitAttacker = "inUnitAttacker";
    const string InUnitDyingUnit = "inUnitDyingUnit";
    const string InUnitMovedUnit = "inUnitMovedUnit";
    const string InTileNew = "inTileNew";
    const string InTileOld = "inTileOld";
    const string InFxDamage = "inFxDamage";
    const string InBoolHit = "inBoolHit";
    const string InBoolVoluntary = "inBoolVoluntary";
    const string OutBoolCanActivate = "outBoolCanActivate";

    /// <summary>
    /// Created in OnAdd, so RunKragle and custom-rule activation checks depend on OnAdd having run
    /// first.
    /// </summary>
    KragleEnvironment m_environment;

    /// All the values that were caught from the Kragle environment. These values are caught in
    /// a blocking way, i.e. when an input is propagated, all the ouput nodes will have triggered
    /// before the call returns and you can check the values here.
    Dictionary<string, object> m_caughtOutput;

    List<uint> m_soulboundUnits;

    public List<uint> SoulboundUnits { get { return m_soulboundUnits; } }

    public AbilityKragleScript()
    {
    }

    public override void InitWithMetaData(AbilityMetaData abilityMetaData)
    {
        base.InitWithMetaData(abilityMetaData);

        m_caughtOutput = new Dictionary<string, object>();
        m_soulboundUnits = new List<uint>();
    }

    void OnKragleEvent(string eventName, object value)
    {
        Debug.Log("Env event: " + eventName + " value " + value);
        
        // A later event with the same name overwrites an earlier one, so only the last value for
        // each name survives a run.
        m_caughtOutput[eventName] = value;
    }

    /// Fires an input event to run the Kragle script and returns all the event data
    /// caught during the propagation.
    Dictionary<string, object> RunKragle(string trigger, params object[] extras)
    {
        m_caughtOutput.Clear();

        // Extras are read as name/value pairs. A trailing unpaired item is ignored, and a pair
        // whose name isn't a string is logged and skipped.
        for (int i = 0; i < extras.Length - 1; i+= 2)
        {
            if (!(extras[i] is string))
            {
                Debug.LogError("Param not a string! FIX NOW!!");
            }
            else
            {
                m_environment.PropagateEnvironmentValue((string)(extras[i]), extras[i + 1]);
            }
        }

        // The trigger fires only after all inputs are in place, so the script sees this call's
        // values when it runs.
        m_environment.PropagateEnvironmentValue(trigger, m_environment.TriggerValue);

        // The caught outputs are copied and then cleared, so the returned dictionary is unaffected
        // by the next run.
        Dictionary <string, object> retValue = new Dictionary<string, object>(m_caughtOutput);
        m_caughtOutput.Clear();

        return retValue;
    }

    bool VerifyOutTrigger(string outTriggerName, Dictionary<string, object> outputData)
    {
        object retValue = null;
        // The caught value is compared by reference against the environment's trigger value, the
        // same object that is fired into trigger inputs.
        if (outputData.TryGetValue(outTriggerName, out retValue) && retValue == m_environment.TriggerValue)
        {
            return true;
        }

        Debug.LogWarning("Out trigger '" + outTriggerName + "' was not called! The kragle script may contain errors...");
        return false;
    }

    public override bool CanActivateAbility()
    {
        if (m_activationRule == AbilityActivationRule.Custom)
        {
            // A missing can-activate output, or one that isn't a bool, counts as unable to
            // activate.
            var outputData = RunKragle("inTriggerCanActivate");

            object retValue;
            if (outputData.TryGetValue(OutBoolCanActivate, out retValue) &&
                retValue is bool)
            {
                return (bool)retValue;
            }

            Debug.LogWarning("Kragle did not specify CanActivate! " + m_metaData.AbilityId);
            return false;
        }

        return base.CanActivateAbility();
    }

    protected override IEnumerator MainAbilityAction()
    {
        RunKragle("inTriggerActivate");

        yield break;
    }

    public override void OnAdd()
    {
        AbilitiesKragleNodeFactory factory = m_unitInstance.BattleSimulation.AbilityKragleFactory;
        // The factory's owner is set only while the module loads, then reset so the battle's
        // shared factory keeps no reference to this ability.
        factory.OwnerAbility = this;
        m_environment = new KragleEnvironment(factory);
        m_environment.OnKragleEvent += OnKragleEvent;
        m_environment.LoadModule(m_metaData.GetStringVariable("Module"));
        factory.OwnerAbility = null;

        RunKragle("inTriggerOnAdd", InUnitHost, m_unitInstance.Id);
    }

    public override void OnArrive()
    {
        RunKragle("inTriggerOnArrive");
    }

    public override void OnUnitMoved(UnitInstance unitThatMoved, Vector2i newTile, Vector2i oldTile, bool voluntary)
    {
        uint bIdx = unitThatMoved.Board.BoardIndex;
        TilePosition newTp = new TilePosition(newTile, bIdx);
        TilePosition oldTp = new TilePosition(oldTile, bIdx);

        RunKragle("inTriggerOnUnitMoved", InUnitMovedUnit, unitThatMoved.Id, InTileNew, newTp, InTileOld, oldTp, InBoolVoluntary, voluntary);
    }

    public override void OnWillAttack(UnitInstance defender)
    {
        RunKragle("inTriggerOnWillAttack", InUnitDefender, defender.Id);
    }

    public override void OnWillDefend(UnitInstance attacker)
    {
        RunKragle("inTriggerOnWillDefend", InUnitAttacker, attacker.Id);
    }

    public override void OnAttackFinish(UnitInstance defender, uint finalDamageDealt, SkirmishParameters skirmishParameters, TimingScore[] scores)
    {
        bool hit = !AceScripter.DidAttackMissCompletely(scores);

        RunKragle("inTriggerOnAttackFinish", InUnitDefender, defender.Id, InFxDamage, (Fx)finalDamageDealt, InBoolHit, hit);
    }

    public override void OnDefendFinish(UnitInstance attacker, uint finalDamageDealt, SkirmishParameters skirmishParameters, TimingScore[] scores)
    {
        bool hit = !AceScripter.DidAttackMissCompletely(scores);

        RunKragle("inTriggerOnDefendFinish", InUnitAttacker, attacker.Id, InFxDamage, (Fx)finalDamageDealt, InBoolHit, hit);
    }

    public override void OnUnitDying(UnitInstance unit)
    {
        // The unit is dropped before the script runs, so a soulbound unit that dies first isn't
        // damaged again by OnDeath.
        m_soulboundUnits.Remove(unit.Id);

        RunKragle("inTriggerOnUnitDying", InUnitDyingUnit, unit.Id);
    }

    public override void OnDeath()
    {
        RunKragle("inTriggerOnDeath");

        // Each soulbound unit still alive is hit with 9999999 ability damage of type None; units
        // that are gone or dead are skipped.
        foreach (uint soulboundUnitId in m_soulboundUnits)
        {
            UnitInstance u = AceScripter.BattleSimulation.GetUnit(soulboundUnitId);
            if (u != null && u.IsAlive)
            {
                SendAbilityDamageToEnemy(9999999u, DamageType.None, u);
            }
        }

        m_soulboundUnits.Clear();
    }
}
