/*
 * Holds a fade flag and a room-transition event. BeginTransitionNext raises
 * OnRoomTransitionFinished immediately, so subscribers are notified within the same call.
 */
using UnityEngine;

/// <summary>
/// Main controller for handling battle background destruction and animation.
/// </summary>
public class EnvironmentController : MonoBehaviour
{
	public delegate void EnvironmentAnimationEvent();
	public event EnvironmentAnimationEvent OnRoomTransitionFinished;

	bool m_faded;

	void Awake()
	{
		m_faded = false;
	}

	void Start()
	{
		
	}

	void Update()
	{
		
	}

	public void SetFaded(bool faded)
	{
		if (m_faded != faded)
		{
			m_faded = faded;
		}
	}

	public void BeginTransitionNext()
	{
		// The event is null when it has no subscribers.
		if (OnRoomTransitionFinished != null)
		{
			OnRoomTransitionFinished();
		}
	}
}
