/*
 * Caps the frame rate by busy-waiting in Update until the interval for m_desiredFPS has passed
 * since the previous wait ended; a value of 0 or below leaves frames uncapped.
 */
using UnityEngine;

public class FrameRateLimiter : MonoBehaviour
{
	[SerializeField]
	private int m_desiredFPS = 60;

	private long m_lastTicks = 0;

	void Awake()
	{
		DontDestroyOnLoad (gameObject);
		Application.targetFrameRate = -1;
		
		QualitySettings.vSyncCount = 0;  // VSync must be disabled for targetFrameRate to work
	}

	void Update()
	{
		// Measured from the end of the last wait, so other work in the frame counts toward the
		// interval; 60 gives about 0.0167 s.
		long startTicks = m_lastTicks != 0 ? m_lastTicks : System.DateTime.Now.Ticks;
        long endTicks = startTicks;

		float goalDelta = 1.0f / (float)m_desiredFPS;

		// if m_desiredFPS <= 0, then it's uncapped
		if(m_desiredFPS <= 0) {
			return;
		}

        while(true) 
		{
			endTicks = System.DateTime.Now.Ticks;

			float actualDelta = (float)(System.TimeSpan.FromTicks(endTicks - startTicks).TotalSeconds);	

			if(actualDelta >= goalDelta) {
				m_lastTicks = endTicks;
				break;
			}
		}
	}
}
