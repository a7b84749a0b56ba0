using UnityEngine;

/// <summary>
/// Sets Unity's global Time.timeScale, which affects all scaled-time code, to a preset, a given
/// value, or back to 1.
/// </summary>
public class TimeScaleController : MonoBehaviour 
{
	public float presetTimeScale = 0.5f;

	public void SetPresetTimeScale()
	{
		Time.timeScale = presetTimeScale;
	}

	public void SetCustomTimeScale( float value )
	{
		Time.timeScale = value;
	}

	public void ResetTimeScale()
	{
		Time.timeScale = 1.0f;
	}
}
