/*
 * Turns this object's children into a chain of tentacle segments, one per neighbouring pair,
 * shaded from m_startColor to m_endColor. Start builds them once; Show and Hide switch their
 * objects on or off and decide whether Update repositions them each frame.
 */
using UnityEngine;

public class TentacleController : MonoBehaviour {

	// game objects
	[SerializeField] Material m_material;
	[SerializeField] Transform m_targetParent;
	/// <summary>
	/// Holds one segment fewer than there are child joints.
	/// </summary>
	TentacleSegment[] m_segments; // all tentacle segments

	// status
	bool m_tentaclesVisible;

	// colors
	[SerializeField] Color m_startColor = Color.black;
	[SerializeField] Color m_endColor = Color.white;

	void Start() {

		// get joints
		Transform[] joints = new Transform[transform.childCount];
		for (int i = 0; i < joints.Length; i++) {
			joints[i] = transform.GetChild(i);
		}

		// create segments
		m_segments = new TentacleSegment[joints.Length - 1];
		for (int i = 0; i < joints.Length; i++) {
			if (i > 0) {
				int targetIndex = i - 1;
				int colorIndex = i - 1;
				Transform startJoint = joints[colorIndex];
				Transform endJoint = joints[i];
				// Joint k takes the color at k/(count-1); with 5 joints, segment 1 runs from 0.25
				// to 0.5 of the way from start to end color.
				Color colorStart = Color.Lerp(m_startColor, m_endColor, ((float) colorIndex) / ((float) joints.Length - 1));
				Color colorEnd = Color.Lerp(m_startColor, m_endColor, ((float) i) / ((float) joints.Length - 1));
				// Only inner segments get handles from the joints before and after them; the first
				// and last segments stay straight.
				if (i > 1 && i < joints.Length - 1) {
					m_segments[targetIndex] = new TentacleSegment(m_targetParent, startJoint, endJoint, joints[i-2], joints[i+1], m_material, colorStart, colorEnd);
				} else {
					m_segments[targetIndex] = new TentacleSegment(m_targetParent, startJoint, endJoint, m_material, colorStart, colorEnd);
				}
			}
		}

	}

	void Update() {

		// Segments stay where Start left them until Show sets this flag.
		if (m_tentaclesVisible) {
			foreach (TentacleSegment segment in m_segments) {
				segment.UpdatePosition();
			}
		}
	}


	// Visibility

	public void Hide() {
		SetVisibility(false);
	}

	public void Show() {
		SetVisibility(true);
	}

	void SetVisibility(bool visible) {
		m_tentaclesVisible = visible;
		foreach (TentacleSegment segment in m_segments) {
			segment.visible = visible;
		}
	}
}
