/*
 * Defines wait objects that a coroutine yields; the caller then calls Update each frame and polls
 * Done. The seconds wait counts frame time down to zero. The effect waits become done when an
 * effect reports that it has finished, nearly finished, or fired a named event. The flag wait
 * watches a TimingFlag that other code marks. A null effect or a null flag counts as done at once.
 * Done never goes back to false. The static TimingFunctions methods only wrap the constructors.
 */
using UnityEngine;

public class TimingFunctionBase
{
	protected bool m_done;
	
	public TimingFunctionBase()
	{
		m_done = false;
	}
	
	public bool Done
	{
		get { return m_done; }
	}
	
	public virtual void Update()
	{
	}
}

public class TimingFunctionWaitSeconds : TimingFunctionBase
{
	/// <summary>
	/// Counted down by Time.deltaTime. At 60 frames per second, 0.5 takes about 30 updates. A value
	/// of zero or less is done on the first Update, not at construction.
	/// </summary>
	float m_remainingTime;
	
	public TimingFunctionWaitSeconds(float time)
		: base()
	{
		m_remainingTime = time;
	}
	
	public override void Update()
	{
		base.Update();
		if(!m_done)
		{
			m_remainingTime -= Time.deltaTime;
			m_done = (m_remainingTime <= 0.0f);
		}
	}
}

public class TimingFunctionWaitEffect : TimingFunctionBase
{
	string m_eventName = null;
	/// <summary>
	/// With fullWait true it waits for OnEffectFinished, otherwise for OnEffectNearlyFinished. The
	/// handler stays subscribed after it fires.
	/// </summary>
	public TimingFunctionWaitEffect(SpecialEffectBase effect, bool fullWait)
	{
		if(effect != null)
		{
			if(fullWait)
				effect.OnEffectFinished += onEffectDone;
			else
				effect.OnEffectNearlyFinished += onEffectDone;
		}
		else
			m_done = true;
	}
	/// <summary>
	/// Waits for an effect event with this exact name; events with any other name are ignored.
	/// </summary>
	public TimingFunctionWaitEffect(SpecialEffectBase effect, string eventName)
	{
		if(effect != null)
		{
			m_eventName = eventName;
			effect.OnEffectEvent += HandleOnEffectEvent;
		}
		else
			m_done = true;
	}

	private void HandleOnEffectEvent (string eventName)
	{
		if(eventName == m_eventName)
			m_done = true;
	}

	private void onEffectDone()
	{
		m_done = true;
	}
}

public class TimingFlag
{
	bool m_flag;
	
	public TimingFlag()
	{
		m_flag = false;
	}
	
	public bool Flagged
	{
		get { return m_flag; }
	}
	
	public void Mark()
	{
		m_flag = true;
	}
}

public class TimingFunctionWaitFlag : TimingFunctionBase
{
	TimingFlag m_flag;
	
	public TimingFunctionWaitFlag(TimingFlag flag)
	{
		m_flag = flag;
		// A flag that is already marked makes the wait done straight away, with no Update needed.
		m_done = ((m_flag == null) || (m_flag.Flagged));
	}
	
	public override void Update()
	{
		// Once done, the wait stays done, and Mark has no way to clear a flag.
		m_done = m_done || ((m_flag != null) && (m_flag.Flagged));
	}
}

public static class TimingFunctions
{
	public static TimingFunctionWaitSeconds WaitForTime(float timeInSeconds)
	{
		return new TimingFunctionWaitSeconds(timeInSeconds);
	}
	
	public static TimingFunctionWaitEffect WaitForEffect(SpecialEffectBase effect)
	{
		// Defaults to a full wait, so the wait lasts until the effect finishes completely.
		return WaitForEffect(effect, true);
	}
	
	public static TimingFunctionWaitEffect WaitForEffect(SpecialEffectBase effect, bool fullWait)
	{
		return new TimingFunctionWaitEffect(effect, fullWait);
	}

	public static TimingFunctionWaitEffect WaitForEffect(SpecialEffectBase effect, string eventName)
	{
		return new TimingFunctionWaitEffect(effect, eventName);
	}
	
	public static TimingFunctionWaitFlag WaitForFlag(TimingFlag flag)
	{
		return new TimingFunctionWaitFlag(flag);
	}
}
