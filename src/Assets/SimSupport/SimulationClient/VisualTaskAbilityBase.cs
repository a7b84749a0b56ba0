/*
 * Base for ability visuals scripted as an iterator. Start creates the iterator from
 * MainAbilityTask. Each Update either advances the pending timing function or, when there is none,
 * steps the iterator and keeps whatever TimingFunctionBase it yields. Meanwhile HandleBattleEvent
 * captures this task's damage events, so that a subclass can show them at chosen moments. Shown
 * damage adds up in one damage counter effect per unit. MarkDone flushes any damage still
 * captured, finishes the counters and drops the tracker list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// As of this writing, it seems a bit overkill, but this is going to be the base for all the
// abilities which will do a lot of stuff that has a high chance of being overlapping.
public class VisualTaskAbilityBase : AbstractVisualTask
{
	/// <summary>
	/// Pairs a unit with the single counter effect that sums every hit shown on it during this
	/// task.
	/// </summary>
	protected struct DamageTracker
	{
		public uint UnitId;
		public DamageNumberCounter DamageCounterEffect;
	}
	
	protected uint m_taskId;
	protected IEnumerator m_mainTask;
	protected TimingFunctionBase m_currentTimingFunction;
	/// <summary>
	/// Damage events waiting to be shown; entries are removed as they are shown.
	/// </summary>
	protected List<VisualDamageEvent> m_capturedDamageEvents;
	/// <summary>
	/// MarkDone sets this to null, after which ShowDamage stops counting numbers but can still play
	/// recoil.
	/// </summary>
	protected List<DamageTracker> m_damageTrackers;
	
	public VisualTaskAbilityBase(uint taskId)
		: base()
	{
		m_taskId = taskId;
		m_currentTimingFunction = null;
		m_mainTask = null;
		m_attackFade = true;
		
		m_capturedDamageEvents = new List<VisualDamageEvent>();
		m_damageTrackers = new List<DamageTracker>();
	}
	
	public override void Start()
	{
		base.Start();
		m_mainTask = MainAbilityTask();
	}
	
	public override void Update()
	{
		base.Update();
		if(m_mainTask != null)
		{
			// The timing function updates first. If it finishes this frame, the iterator steps in
			// the same Update and loses no frame.
			if(m_currentTimingFunction != null)
			{
				m_currentTimingFunction.Update();
				if(m_currentTimingFunction.Done)
				{
					m_currentTimingFunction = null;
				}
			}
			if(m_currentTimingFunction == null)
			{
				if(m_mainTask.MoveNext())
				{
					// A yielded value that is not a timing function, such as null, gives no wait,
					// so the iterator steps again on the next Update.
					m_currentTimingFunction = m_mainTask.Current as TimingFunctionBase;
				}
				else
				{
					m_mainTask = null;
				}
			}
		}
		// This pause request repeats on every Update for as long as the iterator has ended and the
		// task is done.
		if(m_mainTask == null && m_done)
		{
			m_simulationMaster.SetBriefPauseTime(0.7f);
		}
	}
	
	/// <summary>
	/// Subclasses override this with a yield-based iterator. The null returned here means Update
	/// never steps anything.
	/// </summary>
	protected virtual IEnumerator MainAbilityTask()
	{
		// NOOP, needs overriding
		return null;
	}
	
	public override bool HandleBattleEvent(BattleEvent battleEvent)
	{
		// Only damage events whose parent task id matches are taken and consumed; every other
		// event goes to the base class.
		if(battleEvent.ParentTaskId == m_taskId && battleEvent.EventType == BattleEvent.Type.UnitTookDamage)
		{
			m_capturedDamageEvents.Add(VisualDamageEvent.FromBattleEvent(battleEvent));
			return true;
		}
		return base.HandleBattleEvent(battleEvent);
	}
	
	protected void ShowAllCapturedDamageForUnit(uint unitId, bool playGenericRecoil)
	{
		ShowAllCapturedDamageForUnit(unitId, playGenericRecoil, false, 0.0f);
	}
	
	protected void ShowAllCapturedDamageForUnit(uint unitId, bool playGenericRecoil, bool rotateSpray, float sprayAngleWorld)
	{
		// Removes matches while scanning, and --i re-checks the element that shifted into the
		// freed slot. For units [5,7,5] and unitId 5, both 5s are shown and [7] remains.
		for(int i = 0; i < m_capturedDamageEvents.Count; ++i)
		{
			if(m_capturedDamageEvents[i].UnitId == unitId)
			{
				ShowDamage(m_capturedDamageEvents[i], playGenericRecoil, rotateSpray, sprayAngleWorld);
				m_capturedDamageEvents.RemoveAt(i);
				--i;
			}
		}
	}
	
	protected void ShowAllCapturedDamage(bool playGenericRecoil)
	{
		ShowAllCapturedDamage(playGenericRecoil, false, 0.0f);
	}
	
	protected void ShowAllCapturedDamage(bool playGenericRecoil, bool rotateSpray, float sprayAngleWorld)
	{
		// Shows the events in capture order and then clears them, because foreach can't remove
		// items mid-loop.
		foreach(VisualDamageEvent vde in m_capturedDamageEvents)
		{
			ShowDamage(vde, playGenericRecoil, rotateSpray, sprayAngleWorld);
		}
		
		if(m_capturedDamageEvents.Count > 0)
			m_capturedDamageEvents.Clear();
	}

	protected void ShowDamage(VisualDamageEvent vde, bool playGenericRecoil, bool rotateSpray, float sprayAngleWorld)
	{
		uint unitId = vde.UnitId;
		uint damage = vde.DamagePacket.Damage;
		DamageType type = vde.DamagePacket.DamageType;

		UnitCard unitCard = m_simulationMaster.GameBoard.GetUnitCard(unitId);
		// With no card on the board nothing is shown, but the callers still drop the event.
		if(unitCard != null)
		{
			// First, find the trackers, if we have one:
			if(m_damageTrackers != null)
			{
				DamageNumberCounter dmgCounter = null;
				for(int i = 0; i < m_damageTrackers.Count; ++i)
				{
					if(m_damageTrackers[i].UnitId == unitId)
					{
						dmgCounter = m_damageTrackers[i].DamageCounterEffect;
						break;
					}
				}
				// The first hit on a unit creates its counter, using that hit's streak tier and
				// damage type. Later hits only add to the total.
				if(dmgCounter == null)
				{
					DamageTracker newTracker = new DamageTracker();
					newTracker.UnitId = unitId;
					newTracker.DamageCounterEffect = m_simulationMaster.EffectFactory.CreateNewEffect<DamageNumberCounter>("DamageNumberCounter");
					newTracker.DamageCounterEffect.SetupEffect(unitCard, vde.DamagePacket.StreakTier, type);
					m_damageTrackers.Add(newTracker);
					
					dmgCounter = newTracker.DamageCounterEffect;
				}
				if(dmgCounter != null)
				{
					dmgCounter.AddDamageFromHit(damage);
				}
			}
			
			// Next, do the recoil animation, if asked:
			if(playGenericRecoil)
			{
				// String keys passed to the recoil effect through LoadFromData.
				Dictionary<string, object> kvpData = new Dictionary<string, object>();
				kvpData.Add("host",unitCard.UnitId);
				kvpData.Add("streakTier", vde.DamagePacket.StreakTier);
				kvpData.Add("rotateSpray", rotateSpray);
				kvpData.Add("sprayAngle", sprayAngleWorld);
				DamagedGenericEffect effect = m_simulationMaster.EffectFactory.CreateNewEffect<DamagedGenericEffect>("DamagedGenericEffect");
				effect.LoadFromData(kvpData);
			}
		}
	}
	
	protected void FinalizeDamageNumbers()
	{
		if(m_damageTrackers != null)
		{
			for(int i = 0; i < m_damageTrackers.Count; ++i)
			{
				// Every counter gets DoFinish before the list is emptied.
				m_damageTrackers[i].DamageCounterEffect.DoFinish();
			}
			m_damageTrackers.Clear();
		}
	}
	
	protected override void MarkDone()
	{
		// Captured damage is flushed first so it is still counted, and the counters are finished
		// afterwards. Clearing the trackers last means any later ShowDamage call skips counting.
		ShowAllCapturedDamage(true);
		FinalizeDamageNumbers();
		m_damageTrackers = null;
		base.MarkDone();
	}
}
