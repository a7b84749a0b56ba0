/*
 * Graph node that, on the standard trigger, creates an ability by id, attaches it to a target unit
 * and then fires its out trigger. The ability id and intensity are read from connected inputs
 * first and from node properties second. The new ability records the owner's unit id and ability
 * instance id as its source. OwnerAbility must be set before a trigger arrives.
 */
using UnityEngine;

public class KragleNodeApplyAbility : KragleNode
{
	private AbilityBase m_ability = null;
	public AbilityBase OwnerAbility
	{
		get { return m_ability; }
		set { m_ability = value; }
	}
	public KragleNodeApplyAbility() : base(){ }

	public override void OnSocketUpdated( KragleSocketBase socket, string connectionName )
	{
		if (socket.Name == StandardInTrigger && socket.Value == m_environment.TriggerValue)
		{
			string abilityId = null;
			Fx? intensity = null;
			uint inUnitId = 0;
			
			// A connected input wins over the property. With neither, the node logs an error and
			// returns without firing its out trigger.
			if (!this.TryGetInputValue<string>( "ability", out abilityId )
				&& !TryGetStringProperty("ability", out abilityId))
			{
				Debug.LogError("No ability specified!");
				return;
			}
			
			object genericIntensity;
			// An input intensity may be Fx or int; any other type is logged and intensity stays
			// unset. The float property is only consulted when no intensity input is connected.
			if (this.TryGetInputValue<object>( "intensity", out genericIntensity ))
			{
				if (genericIntensity is Fx)
				{
					intensity = (Fx)genericIntensity;
				}
				else if (genericIntensity is int)
				{
					intensity = (int)genericIntensity; // implicit cast to Fx
				}
				else
				{
					Debug.LogError("Unsupported intensity type " + genericIntensity.GetType());
				}
			}
			else
			{
				float floatIntensity;
				if (TryGetFloatProperty( "intensity", out floatIntensity ))
				{
					intensity = (Fx)floatIntensity;
				}
			}
			// With no target input, or an id that matches no unit, no ability is created, but the
			// out trigger below still fires.
			if (this.TryGetInputValue<uint>( "inUnitTarget", out inUnitId ))
			{
				UnitInstance unitTarget = m_ability.UnitInstance.BattleSimulation.GetUnit( inUnitId );
				if (unitTarget != null)
				{
					AbilityBase newAbility = m_ability.AceScripter.CreateAbility( abilityId );
					// SetIntensity runs only when some intensity source was found, so otherwise
					// the new ability keeps its own default.
					if (intensity.HasValue)
					{
						newAbility.SetIntensity( intensity.Value ) ;
					}
					
					newAbility.SourceUnitInstanceId = m_ability.UnitInstance.Id;
					newAbility.SourceAbilityInstanceId = m_ability.AbilityInstanceId;
					unitTarget.AddAbility(newAbility);
				}
			}
			
			SendValue( StandardOutTrigger, StandardTriggerValue );
		}
	}
}
