using UnityEngine;

/// <summary>
/// Reports a vertical two-finger swipe once either finger lifts.
/// </summary>
public class GestureDetector : MonoBehaviour
{
	public enum GestureType
	{
		TwoFingerSwipeUp,
		TwoFingerSwipeDown
	}

	public delegate void GestureDelegate(GestureType type, Vector2 startPosition);
	public event GestureDelegate OnGesture;

	private const float MIN_SWIPE_SCREEN_FRACTION = 0.1f;

	private bool m_tracking;
	private Vector2 m_startPosition;

	void Update()
	{
		// Any other finger count drops the swipe in progress.
		if (Input.touchCount != 2)
		{
			m_tracking = false;
			return;
		}

		Touch first = Input.GetTouch(0);
		Touch second = Input.GetTouch(1);
		Vector2 center = (first.position + second.position) * 0.5f;

		// A finger landing restarts the swipe from the current midpoint.
		if (first.phase == TouchPhase.Began || second.phase == TouchPhase.Began)
		{
			m_tracking = true;
			m_startPosition = center;
			return;
		}

		if (m_tracking && (first.phase == TouchPhase.Ended || second.phase == TouchPhase.Ended))
		{
			m_tracking = false;
			float swipe = center.y - m_startPosition.y;
			// Must cover a tenth of the screen height, 192 px on a 1920 px screen; screen y grows
			// upward, so a negative change is a swipe down.
			if (Mathf.Abs(swipe) >= Screen.height * MIN_SWIPE_SCREEN_FRACTION && OnGesture != null)
			{
				OnGesture(swipe < 0f ? GestureType.TwoFingerSwipeDown : GestureType.TwoFingerSwipeUp, m_startPosition);
			}
		}
	}
}
