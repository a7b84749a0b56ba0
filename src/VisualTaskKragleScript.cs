/*
 * Runs a named Kragle script module as a visual task, while holding back this task's unit events
 * so the script can show them. Start loads the module. The first Update snaps units along captured
 * move paths and pushes the AddParam values and the trigger into the environment; later Updates
 * tick timers set by WaitForTime. HandleBattleEvent captures damage, heal, health, spawn, element,
 * buff and move events whose ParentTaskId matches, and the Show methods display and drop them.
 * Damage is summed into one counter effect per unit, and MarkDone flushes whatever is still
 * captured.
 */
using System.Collections.Generic;
using UnityEngine;

public class VisualTaskKragleScript : AbstractVisualTask
{
	public delegate void KragleCallback();

	/// <summary>
	/// A pending timer from WaitForTime; Update counts RemainingTime down by frame time and fires
	/// Callback once it reaches zero or below.
	/// </summary>
	protected class WaitTrack
	{
		public float RemainingTime;
		public KragleCallback Callback;
	}

	/// <summary>
	/// Pairs a unit id with the damage number effect that receives every hit shown for that unit
	/// during this task.
	/// </summary>
	protected struct DamageTracker
	{
		public uint UnitId;
		public DamageNumberCounter DamageCounterEffect;
	}
		
	private uint m_taskId;
	private string m_scriptModule;

	private KragleEnvironment m_environment;
	/// <summary>
	/// Values from AddParam, pushed into the environment by name on the first Update; a repeated
	/// name keeps only its last value.
	/// </summary>
	private Dictionary<string, object> m_data;

	private List<WaitTrack> m_waitTracks;

	// We don't actually start the simulation the moment
	// it's created so that other visual styles can
	// spawn before we bug them
	private bool m_actuallyStarted;
	/// <summary>
	/// Cloned events held back from normal handling until a Show method or MarkDone displays and
	/// removes them.
	/// </summary>
	protected List<BattleEvent> m_capturedEvents;	
	
	/// <summary>
	/// Set to null in MarkDone, which is why ShowEvent and FinalizeDamageNumbers check for null
	/// before using it.
	/// </summary>
	protected List<DamageTracker> m_damageTrackers;
	
	public VisualTaskKragleScript(uint taskId, string scriptModule)
	{
		m_taskId = taskId;
		m_scriptModule = scriptModule;
		m_data = new Dictionary<string, object>();
		m_waitTracks = new List<WaitTrack>();
		m_capturedEvents = new List<BattleEvent>();
		m_damageTrackers = new List<DamageTracker>();
		
		m_actuallyStarted = false;		
	}
	
	public void AddParam(string name, object value)
	{
		m_data[name] = value;
	}
	
	public override void Start ()
	{
		// OwnerTask points at this task only while LoadModule runs, so nodes built during loading
		// can find it; it is cleared right after.
		m_simulationMaster.KragleNodeFactory.OwnerTask = this;
		m_environment = new KragleEnvironment(m_simulationMaster.KragleNodeFactory);
		m_environment.OnKragleEvent += OnKragleEvent;
		bool loaded = m_environment.LoadModule(m_scriptModule);
		m_simulationMaster.KragleNodeFactory.OwnerTask = null;
		
		// On a load failure m_actuallyStarted is set too, so a later Update skips pushing
		// parameters into the environment.
		if (!loaded)
		{
			Debug.LogError("Failed to load kragle module " + m_scriptModule);
			m_actuallyStarted = true;
			MarkDone();
		}
	}
	
	public override void Update ()
	{
		base.Update();
		
		if (!m_actuallyStarted)
		{
			m_actuallyStarted = true;
			
			// Do fast motion tracks for units we know
			// about before we even do anything
			for (int i = 0; i < m_capturedEvents.Count; i++)
			{
				BattleEvent battleEvent = m_capturedEvents[i];
				// Move events are applied and removed here, which is why ShowEvent does nothing
				// for them.
				if (battleEvent.EventType == BattleEvent.Type.UnitMovedAlongPath)
				{
					// Instantly move the unit to it's new position
					List<UnitMoveEvent> path = battleEvent.UnitMovedAlongPath_Path;
					for (int j = 0; j < path.Count; j++)
					{
						UnitMoveEvent move = path[j];
						UnitCard movedUnitCard = m_simulationMaster.GameBoard.GetUnitCard(move.MainUnitId);
						if (movedUnitCard != null)
						{
							// Only the tile changes; the board index is kept from the card's
							// current position.
							movedUnitCard.TilePosition = new TilePosition(move.EndTile, movedUnitCard.TilePosition.boardIndex);
						}
						
						// The swapped unit goes the other way, to the move's start tile; a missing
						// card for either id is skipped.
						UnitCard swapUnitCard = m_simulationMaster.GameBoard.GetUnitCard(move.SwappedUnitId);
						if (swapUnitCard != null)
						{
							swapUnitCard.TilePosition = new TilePosition(move.StartTile, swapUnitCard.TilePosition.boardIndex);
						}
					}
					// Stepping i back after RemoveAt makes the loop read the event that shifted
					// into slot i instead of skipping it.
					m_capturedEvents.RemoveAt(i);
					i--;
				}
			}

			foreach (KeyValuePair<string, object> entry in m_data)
			{
				m_environment.PropagateEnvironmentValue(entry.Key, entry.Value);
			}
			// inTrigger is propagated after every AddParam value.
			m_environment.PropagateEnvironmentValue("inTrigger", m_environment.TriggerValue);
		}
		
		for (int i = 0; i < m_waitTracks.Count; i++)
		{
			// Counts down by frame time; for example, a 0.5 second wait at 60 frames per second
			// fires on about the 30th frame.
			m_waitTracks[i].RemainingTime -= Time.deltaTime;
			if (m_waitTracks[i].RemainingTime <= 0.0f)
			{
				if (m_waitTracks[i].Callback != null)
				{
					// A callback that calls WaitForTime appends a new track, which this loop still
					// reaches and decrements in the same frame.
					m_waitTracks[i].Callback();
				}
				
				m_waitTracks.RemoveAt(i);
				i--;
			}
		}
	}

	public void WaitForTime(float seconds, KragleCallback callback)
	{
		WaitTrack newTrack = new WaitTrack();
		newTrack.RemainingTime = seconds;
		newTrack.Callback = callback;
		
		m_waitTracks.Add(newTrack);
	}
	
	private void OnKragleEvent(string eventName, object value)
	{
		Debug.Log("Env event: " + eventName + " value " + value);
		// outTrigger finishes the task. outTriggerNearlyFinished only stops it blocking and asks
		// the master to recheck its queue, so later tasks can start while the script winds down.
		if (eventName == "outTrigger")
		{
			MarkDone();
		}
		else if (eventName == "outTriggerNearlyFinished")
		{
			m_blocking = false;
			m_simulationMaster.CheckVisualTaskQueue();
		}
	}
	
	public override bool HandleBattleEvent(BattleEvent battleEvent)
	{
		// Once done, the task captures nothing more and defers entirely to the base handling.
		if (m_done)
		{
			return base.HandleBattleEvent(battleEvent);
		}
		
		// Events from other tasks, and types not listed below, fall through to the base handler;
		// captured ones are stored as clones and reported as handled by returning true.
		if (battleEvent.ParentTaskId == m_taskId)
		{
			if (battleEvent.EventType == BattleEvent.Type.UnitTookDamage)
			{
				m_capturedEvents.Add(battleEvent.Clone());
				return true;
			}
			else if (battleEvent.EventType == BattleEvent.Type.UnitHealed)
			{
				m_capturedEvents.Add(battleEvent.Clone());
				return true;
			}
			else if (battleEvent.EventType == BattleEvent.Type.UnitHealthChanged)
			{
				m_capturedEvents.Add(battleEvent.Clone());
				return true;
			}
			else if (battleEvent.EventType == BattleEvent.Type.UnitSpawned)
			{
				m_capturedEvents.Add(battleEvent.Clone());
				return true;
			}
			else if (battleEvent.EventType == BattleEvent.Type.UnitElementChanged)
			{
				m_capturedEvents.Add(battleEvent.Clone());
				return true;
			}
			else if (battleEvent.EventType == BattleEvent.Type.UnitBuffChanged)
			{
				m_capturedEvents.Add(battleEvent.Clone());
				return true;
			}
            else if (battleEvent.EventType == BattleEvent.Type.UnitMovedAlongPath)
			{
				m_capturedEvents.Add(battleEvent.Clone());
				return true;
			}
		}
		
		return base.HandleBattleEvent(battleEvent);
	}
	
	public void ShowAllCapturedEventsForUnit(uint unitId, BattleEvent.Type battleEventType)
	{
		ShowAllCapturedEventsForUnit(unitId, battleEventType, null, -1);
	}

	public void ShowAllCapturedEventsForUnit(uint unitId, BattleEvent.Type battleEventType, string stringAttribution, int intAttribution)
	{
		// Shows and removes every captured event of the given type for that unit, in capture
		// order.
		for (int i = 0; i < m_capturedEvents.Count; i++)
		{
			BattleEvent battleEvent = m_capturedEvents[i];
			if (battleEvent.EventType == battleEventType && battleEvent.PrimaryUnitId == unitId &&
			    battleEvent.MatchesAttribution(stringAttribution, intAttribution))
			{
				ShowEvent(battleEvent);
				m_capturedEvents.RemoveAt(i);
				i--;
			}
		}
	}
	
	protected void ShowAllCapturedEvents(BattleEvent.Type battleEventType)
	{
		ShowAllCapturedEvents(battleEventType, null, -1);
	}
	
	public void ShowAllCapturedEvents(BattleEvent.Type battleEventType, string stringAttribution, int intAttribution)
	{
		for (int i = 0; i < m_capturedEvents.Count; i++)
		{
			BattleEvent battleEvent = m_capturedEvents[i];
			if (battleEvent.EventType == battleEventType &&
			    battleEvent.MatchesAttribution(stringAttribution, intAttribution))
			{
				ShowEvent(battleEvent);
				m_capturedEvents.RemoveAt(i);
				i--;
			}
		}
	}

	public void ShowAllCapturedEvents()
	{
		// i-- then i++ leaves i at zero, so each pass shows and removes the first remaining event
		// until the list is empty.
		for (int i = 0; i < m_capturedEvents.Count; i--,i++)
		{
			BattleEvent battleEvent = m_capturedEvents[i];
			ShowEvent(battleEvent);
			m_capturedEvents.RemoveAt(i);
		}
	}
	
	protected void ShowEvent(BattleEvent battleEvent)
	{
		// Each branch applies one captured event to the board visuals, skipping units whose card
		// can't be found.
		if (battleEvent.EventType == BattleEvent.Type.UnitTookDamage)
		{
			uint unitId = battleEvent.UnitTookDamage_UnitId;
			uint damage = battleEvent.UnitTookDamage_DamagePacket.Damage;
			DamagePacket originalDamagePacket = battleEvent.UnitTookDamage_DamagePacket;
			DamageType damageType = originalDamagePacket.DamageType;
			UnitCard unitCard = m_simulationMaster.GameBoard.GetUnitCard(unitId);
			
			if (unitCard != null && m_damageTrackers != null)
			{
				DamageNumberCounter damageTracker = null;
				
				// First, see if an existing effect is already being used to show
				// damage numbers for this unit
				for (int i = 0; i < m_damageTrackers.Count; i++)
				{
					if (m_damageTrackers[i].UnitId == unitId)
					{
						damageTracker = m_damageTrackers[i].DamageCounterEffect;
						// A neutral hit leaves whatever non-neutral effectiveness an earlier hit
						// set on the counter.
						TypeEffectiveness effectiveness = BattleConstants.GetTypeEffectiveness(damageType, unitCard.UnitType);
						if (effectiveness != TypeEffectiveness.Neutral)
						{
							damageTracker.TypeEffectiveness = effectiveness;
							damageTracker.DamageType = damageType;
						}						
						break;
					}
				}
				
				// If we didn't find a damage number counter, create a new one
				if (damageTracker == null)
				{
					DamageTracker newDamageTracker = new DamageTracker();
					newDamageTracker.UnitId = unitId;
					
					newDamageTracker.DamageCounterEffect =
						m_simulationMaster.EffectFactory.CreateNewEffect<DamageNumberCounter>("DamageNumberCounter");
						
					// A new counter takes its streak tier and damage type from this first hit on
					// the unit.
					newDamageTracker.DamageCounterEffect.SetupEffect(unitCard, originalDamagePacket.StreakTier, damageType);

					m_damageTrackers.Add(newDamageTracker);
					
					damageTracker = newDamageTracker.DamageCounterEffect;
				}
				
				// Update the damage tracker to know about the captured damage 
				if (damageTracker != null)
				{
					// Every later hit on the same unit goes to this one counter rather than
					// creating another effect.
					damageTracker.AddDamageFromHit(damage);
				}
			}
		}
		else if (battleEvent.EventType == BattleEvent.Type.UnitHealed)
		{
			Debug.LogWarning("TODO - Somehow show healing");
		}
		else if (battleEvent.EventType == BattleEvent.Type.UnitHealthChanged)
		{
			uint unitId = battleEvent.UnitHealthChanged_UnitId;
			uint newHealth = battleEvent.UnitHealthChanged_NewHealth;
			uint newArmor = battleEvent.UnitHealthChanged_NewArmor;
			uint newBarrier = battleEvent.UnitHealthChanged_NewBarrier;
			UnitCard unitCard = m_simulationMaster.GameBoard.GetUnitCard(unitId);
			if (unitCard != null)
			{
				unitCard.UpdateHealth(newHealth, newArmor, newBarrier);
			}
		}
		else if (battleEvent.EventType == BattleEvent.Type.UnitSpawned)
		{
			uint unitId = battleEvent.UnitSpawned_UnitId;
			m_simulationMaster.GameBoard.SpawnCard(unitId);
		}
		else if (battleEvent.EventType == BattleEvent.Type.UnitMovedAlongPath)
		{
			// Already applied when the task started
		}
		else if (battleEvent.EventType == BattleEvent.Type.UnitElementChanged)
		{
			uint unitId = battleEvent.UnitElementChanged_UnitId;
			UnitCard unitCard = m_simulationMaster.GameBoard.GetUnitCard(unitId);
			if (unitCard != null)
			{
				unitCard.UpdateElement(battleEvent.UnitElementChanged_NewElement);
			}
		}
		else if (battleEvent.EventType == BattleEvent.Type.UnitBuffChanged)
		{
			uint unitId = battleEvent.UnitBuffChanged_UnitId;
			UnitCard unitCard = m_simulationMaster.GameBoard.GetUnitCard(unitId);
			if (unitCard != null)
			{
				unitCard.UpdateBuff(battleEvent.UnitBuffChanged_HasBuff);
			}
		}		
		else
		{
			Debug.LogWarning("Unhandled showing of event type " + battleEvent.EventType);
		}
	}
	
	protected void FinalizeDamageNumbers()
	{
		if (m_damageTrackers != null)
		{
			for (int i = 0; i < m_damageTrackers.Count; i++)
			{
				// Finishes each unit's counter effect and then forgets all of them.
				m_damageTrackers[i].DamageCounterEffect.DoFinish();
			}
			m_damageTrackers.Clear();
		}
	}
	
	protected override void MarkDone()
	{
		// The flush runs before the counters are finalized, so damage shown by the flush reaches
		// counters that are then finished; nulling the list afterwards makes later damage events
		// skip display.
		ShowAllCapturedEvents();
		FinalizeDamageNumbers();
		m_damageTrackers = null;

		// Sent on every finish, including the one after a failed module load.
		m_simulationMaster.TutorialManager.OnTutorialEvent("eventAbilityVisualsDone");
		
		base.MarkDone();
	}
}
