/*
 * Base for battle visual tasks: subclasses override Start, Update and HandleBattleEvent and call
 * MarkDone when finished, which notifies the OnComplete listeners. Tasks block by default, and
 * GroupingId decides which tasks may run alongside each other.
 */
using UnityEngine;

public class AbstractVisualTask
{	public delegate void TaskCompleteDelegate(AbstractVisualTask task);

	protected SimulationMaster m_simulationMaster;

	protected bool m_done;
	protected bool m_blocking;
	protected bool m_attackFade;

	protected uint m_profiledUnitId;

	// this is used to tell the battle visualizer which tasks can - together - be executed at the same time
	protected int m_groupingId;

	public AbstractVisualTask()
	{
		m_simulationMaster = null;
		m_done = false;
		m_blocking = true;
		m_attackFade = false;
		m_profiledUnitId = 0;
		m_groupingId = -1;
	}
	
	public SimulationMaster SimulationMaster
	{
		get
		{
		return m_simulationMaster;
		}
		set
		{
			m_simulationMaster = value;
		}
	}

	public bool Done
	{
		get
		{
			return m_done;
		}
	}

	public bool Blocking
	{
		get
		{
			return m_blocking;
		}
	}

	public bool AttackFade
	{
		get
		{
			return m_attackFade;
		}
	}
	
	public uint ProfiledUnitId
	{
		get
		{
			return m_profiledUnitId;
		}
	}

	public int GroupingId
	{
		get
		{
			return m_groupingId;
		}
		
		set
		{
			m_groupingId = value;
		}
	}

	public virtual bool HandleBattleEvent(BattleEvent battleEvent)
	{
		return false;
	}

	public virtual bool CanWorkAlongsideTask(AbstractVisualTask otherVisualTask)
	{
		// Only equal, positive ids group, so the default -1 and an id of 0 never run alongside
		// another task.
		return (m_groupingId > 0) && (m_groupingId == otherVisualTask.GroupingId);
	}

	public virtual void AnotherTaskStarted(AbstractVisualTask otherTask)
	{
	}

	public event TaskCompleteDelegate OnComplete;

	public virtual void Start()
	{
	}

	public virtual void Update()
	{
	}

	protected void PlaySfx(AudioClip clip)
	{
		GameMaster.Instance.DefaultSfxPlayer.PlaySound(clip);
	}

	protected void PlaySfx(string sfx)
	{
		// sfx is a Resources path; a missing clip is logged and nothing plays.
		AudioClip clip = Resources.Load<AudioClip>(sfx);
		if (clip != null)
		{
			PlaySfx(clip);
		}
		else
		{
			Debug.LogError("Could not find audio clip '" + sfx + "'");
		}
	}

	protected virtual void MarkDone()
	{
		m_done = true;
		// Listeners are cleared after firing, so each is notified at most once even if MarkDone
		// runs again.
		if (OnComplete != null)
		{
			OnComplete(this);
			OnComplete = null;
		}
	}
}
