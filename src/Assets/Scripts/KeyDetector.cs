using UnityEngine;

public class KeyDetector : MonoBehaviour
{
	void Update()
	{
		// Escape, which Unity also reports for the Android back button, goes only to the top
		// state.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			StateBehavior topState = StateBehavior.TopState;
			if (topState != null)
			{
				topState.OnKeyPressed(KeyCode.Escape);
			}
		}
	}
}
