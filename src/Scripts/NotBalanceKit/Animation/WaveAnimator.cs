/*
 * In oscillate mode, scales the water script's starting velocity by cos(frequency × time) each
 * frame, so the flow swings between its original and reversed direction.
 */
using UnityEngine;

[RequireComponent(typeof(WaterPlusScript))]
public class WaveAnimator : MonoBehaviour {
	[HideInInspector]
	public enum animationType{oscillate, directional};

	WaterPlusScript wps;
	float ampX;
	float ampy;
	Vector2 vector;

	public animationType animation;

	public float frequency;

	private int frameCount = 1;
	void Awake () {
		wps = GetComponent<WaterPlusScript> ();
		// Captured once, so the per-frame scaling does not compound.
		ampX = wps.velocity.x;
		ampy = wps.velocity.y;
	}

	void Update () {
		if (animation == animationType.oscillate) {
			vector = new Vector2 (ampX * Mathf.Cos (frequency * Time.time), ampy * Mathf.Cos (frequency * Time.time));
			wps.velocity = vector;
		}
		frameCount++;

	}
}
