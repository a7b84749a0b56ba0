/*
 * Creates battle abilities by id using reflection. The id's metadata names a class, and that
 * class's public parameterless constructor is looked up once and cached by class name. Each
 * created ability is initialized from its metadata and given the next instance id from a counter
 * that starts at 1. The counter is the only input to the sync hash, so two factories that have
 * created different numbers of abilities hash differently.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

public class AbilityFactory
{
	/// <summary>
	/// Shared empty arrays for the parameterless constructor lookup and call, reused on every call.
	/// </summary>
	private System.Type[] m_noTypes;
	private object[] m_noObjects;
	private uint m_nextAbilityInstanceId;

	private Dictionary<string, ConstructorInfo> m_abilityInstanceCache;
	
	public AbilityFactory()
	{
		m_noTypes = new System.Type[0];
		m_noObjects = new object[0];
		m_nextAbilityInstanceId = 1 ;
		
		m_abilityInstanceCache = new Dictionary<string, ConstructorInfo>();
	}
	
	public SyncHash GetSyncHash()
	{
		SyncHash sh = new SyncHash();
		sh += m_nextAbilityInstanceId;
		return sh;
	}
	
	public AbilityBase CreateBattleAbility( string abilityId )
	{
		AbilityMetaData abilityMetaData = DataLibrary.Instance.GetAbilityMeta( abilityId );
		if (abilityMetaData == null)
		{
			Debug.LogError( "Could not find metadata for ability '" + abilityId + "'" );
			return null ;
		}
		
		string abilityClassName = abilityMetaData.AbilityClassName;
		
		// A class name that does not resolve, or has no public parameterless constructor, is never
		// cached. The lookup is then repeated on later calls and this call returns null.
		if (!m_abilityInstanceCache.ContainsKey( abilityClassName ))
		{
			System.Type abilityType = System.Type.GetType( abilityClassName );
			
			if (abilityType != null)
			{
				ConstructorInfo constructorInfo = abilityType.GetConstructor( m_noTypes );
				
				if (constructorInfo != null)
				{
					m_abilityInstanceCache.Add( abilityClassName, constructorInfo );
				}
			}
		}
		
		ConstructorInfo constructorToUse = null;
		if (m_abilityInstanceCache.TryGetValue( abilityClassName, out constructorToUse ))
		{
			object ability = constructorToUse.Invoke( m_noObjects );
			AbilityBase abilityInstance = ability as AbilityBase ;
			abilityInstance.InitWithMetaData( abilityMetaData );
			// Ids are assigned only on success, so failed lookups do not use up an id. For
			// example, three successful creations receive ids 1, 2 and 3.
			abilityInstance.AbilityInstanceId = m_nextAbilityInstanceId ;
			m_nextAbilityInstanceId++;
			return abilityInstance;
		}

		return null;
	}
	
}
