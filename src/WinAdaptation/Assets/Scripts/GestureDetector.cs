using UnityEngine;

public class GestureDetector : MonoBehaviour
{
	public enum GestureType
	{
		TwoFingerSwipeUp,
		TwoFingerSwipeDown
	}

	public delegate void GestureDelegate(GestureType type, Vector2 startPosition);
	public event GestureDelegate OnGesture;
}
