/*
 * Lets script nodes call into the battle visuals by name. Global calls either report whether a
 * unit card exists on the board or replay the owner task's captured battle events for one unit.
 * Unit calls read a unit card's tile, type or board index. Each handler first sets the result to
 * the void value. It returns true when the call is handled, and returns false after logging an
 * error when the arguments don't fit. SimulationMaster and OwnerTask start as null, so they must
 * be assigned before any call, because every handler dereferences one of them.
 */
using System;
using System.Collections.Generic;

// Normally, KRAGL doesn't have a way to call methods on instances, and it's static only,
// but we're throwing that away and going with instance methods.
public class KragleNodeVisualsKode : KragleNodeKode
{
	/// <summary>
	/// Used for every game board lookup below; stays null until set through the SimulationMaster
	/// property.
	/// </summary>
	protected SimulationMaster m_simulationMaster;
	/// <summary>
	/// The task whose captured events the Show functions replay; stays null until set through
	/// OwnerTask.
	/// </summary>
	protected VisualTaskKragleScript m_ownerTask;

	public KragleNodeVisualsKode()
		: base()
	{
		m_simulationMaster = null;
		m_ownerTask = null;
	}
	
	public SimulationMaster SimulationMaster
	{
		get { return m_simulationMaster; }
		set { m_simulationMaster = value; }
	}
	
	public VisualTaskKragleScript OwnerTask
	{
		get { return m_ownerTask; }
		set { m_ownerTask = value; }
	}

	/// <summary>
	/// Dispatches on the exact function name. Names not listed here go to the base class, which
	/// decides the result and the return value.
	/// </summary>
	protected override bool TryCallGlobalFunction(string functionName, List<object> parameters, out object returnValue)
	{
		returnValue = KragleExecutableBase.VoidReturnValue;
		// Unlike the Show functions, this one needs exactly one argument. Its result is true only
		// when the board has a card for that id.
		if(functionName == "UnitExists")
		{
			// The `is uint` test matches only a boxed uint, so an id passed as an int fails here
			// and logs the error.
			if(parameters.Count == 1 && parameters[0] is uint)
			{
				uint unitId = (uint)parameters[0];
				returnValue = m_simulationMaster.GameBoard.GetUnitCard(unitId) != null;
			}
			else
			{
				UnityEngine.Debug.LogError("UnitExists requires 1 UnitId parameters");
				return false;
			}
		}
		else if(functionName == "ShowDamage")
		{
			if(parameters.Count >= 1 && parameters[0] is uint)
			{
				uint unitId = (uint)parameters[0];
				string soundName = null;
				// Sound name and pitch are optional. A missing or wrongly typed second or third
				// argument leaves them as null and -1.
				int soundPitch = -1;
				
				if(parameters.Count >= 2 && parameters[1] is string)
				{
					soundName = (string)parameters[1];
				}
				if(parameters.Count >= 3 && parameters[2] is int)
				{
					soundPitch = (int)parameters[2];
				}
				
				// Damage events are shown before the health change, and both use the same sound
				// settings.
				m_ownerTask.ShowAllCapturedEventsForUnit(unitId, BattleEvent.Type.UnitTookDamage, soundName, soundPitch);
				m_ownerTask.ShowAllCapturedEventsForUnit(unitId, BattleEvent.Type.UnitHealthChanged, soundName, soundPitch);
			}
			else
			{
				UnityEngine.Debug.LogError("ShowDamage requires 1 UnitId parameters");
				return false;
			}
		}
		else if(functionName == "ShowHeal")
		{
			if(parameters.Count >= 1 && parameters[0] is uint)
			{
				uint unitId = (uint)parameters[0];
				string soundName = null;
				int soundPitch = -1;
				
				if(parameters.Count >= 2 && parameters[1] is string)
				{
					soundName = (string)parameters[1];
				}
				if(parameters.Count >= 3 && parameters[2] is int)
				{
					soundPitch = (int)parameters[2];
				}
				
				// Same as ShowDamage, except that heal events come first.
				m_ownerTask.ShowAllCapturedEventsForUnit(unitId, BattleEvent.Type.UnitHealed, soundName, soundPitch);
				m_ownerTask.ShowAllCapturedEventsForUnit(unitId, BattleEvent.Type.UnitHealthChanged, soundName, soundPitch);
			}
			else
			{
				UnityEngine.Debug.LogError("ShowHeal requires 1 UnitId parameters");
				return false;
			}
		}
		else if(functionName == "ShowUpdatedHealth")
		{
			if(parameters.Count >= 1 && parameters[0] is uint)
			{
				uint unitId = (uint)parameters[0];
				string soundName = null;
				int soundPitch = -1;
				
				if(parameters.Count >= 2 && parameters[1] is string)
				{
					soundName = (string)parameters[1];
				}
				if(parameters.Count >= 3 && parameters[2] is int)
				{
					soundPitch = (int)parameters[2];
				}
				
				m_ownerTask.ShowAllCapturedEventsForUnit(unitId, BattleEvent.Type.UnitHealthChanged, soundName, soundPitch);
			}
			else
			{
				UnityEngine.Debug.LogError("ShowUpdatedHealth requires 1 UnitId parameters");
				return false;
			}
		}
		else if(functionName == "ShowSpawn")
		{
			if(parameters.Count >= 1 && parameters[0] is uint)
			{
				uint unitId = (uint)parameters[0];
				// The spawn, element and buff calls take no sound arguments, and any extra
				// arguments are ignored.
				m_ownerTask.ShowAllCapturedEventsForUnit(unitId, BattleEvent.Type.UnitSpawned);
			}
			else
			{
				UnityEngine.Debug.LogError("ShowSpawn requires 1 UnitId parameters");
				return false;
			}
		}
		else if(functionName == "ShowElement")
		{
			if(parameters.Count >= 1 && parameters[0] is uint)
			{
				uint unitId = (uint)parameters[0];
				m_ownerTask.ShowAllCapturedEventsForUnit(unitId, BattleEvent.Type.UnitElementChanged);
			}
			else
			{
				UnityEngine.Debug.LogError("ShowElement requires 1 UnitId parameters");
				return false;
			}
		}
		else if(functionName == "ShowBuff")
		{
			if(parameters.Count >= 1 && parameters[0] is uint)
			{
				uint unitId = (uint)parameters[0];
				m_ownerTask.ShowAllCapturedEventsForUnit(unitId, BattleEvent.Type.UnitBuffChanged);
			}
			else
			{
				UnityEngine.Debug.LogError("ShowBuff requires 1 UnitId parameters");
				return false;
			}
		}
		else
			return base.TryCallGlobalFunction(functionName, parameters, out returnValue);
		
		// Only the handled branches reach this point; every failing branch has already returned
		// false.
		return true;
	}
	
	/// <summary>
	/// The card lookup runs before the name check, so an unknown unit id fails even for a function
	/// name this method would not handle.
	/// </summary>
	protected override bool TryCallUnitFunction(uint unitId, string functionName, List<object> parameters, out object returnValue)
	{
		returnValue = KragleExecutableBase.VoidReturnValue;
		UnitCard unit = m_simulationMaster.GameBoard.GetUnitCard(unitId);
		if(unit == null)
		{
			UnityEngine.Debug.LogError("UnitCard is null: " + unitId + " cannot call function " + functionName);
			return false;
		}
		if(functionName == "GetTile")
		{
			if(parameters.Count == 0)
			{
				returnValue = unit.TilePosition;
			}
			else
			{
				UnityEngine.Debug.LogError("GetTile requires no parameters");
				return false;
			}
		}
		else if(functionName == "GetType")
		{
			if(parameters.Count == 0)
			{
				returnValue = unit.UnitType.ToString();
			}
			else
			{
				UnityEngine.Debug.LogError("GetType requires no parameters");
				return false;
			}
		}
		else if(functionName == "GetBoard")
		{
			if(parameters.Count == 0)
			{
				// The tile's boardIndex is returned as an int. GetTile returns the whole tile
				// position instead.
				returnValue = (int)unit.TilePosition.boardIndex;
			}
			else
			{
				UnityEngine.Debug.LogError("GetBoard requires no parameters");
				return false;
			}
		}
		else
			return false;
		// Unknown names return false above without asking the base class.
		return true;
	}
}
