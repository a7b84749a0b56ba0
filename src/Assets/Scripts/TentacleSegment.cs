/*
 * Draws one tentacle piece between two joint transforms, using a copy of the start joint as a
 * visible marker and LineRenderers as the body. The short form draws one straight line; the handle
 * form adds a middle joint where the two end directions nearly meet, giving a two-line bend. Both
 * hide the original joints, so UpdatePosition must run each frame to follow them.
 */
using UnityEngine;

public class TentacleSegment {

	// game objects
	Transform m_startJoint;
	Transform m_endJoint;
	Transform m_startHandle;
	Transform m_endHandle;
	/// <summary>
	/// m_joint2 and m_line2 stay null in the straight form; UpdatePosition and visible test them to
	/// pick the layout.
	/// </summary>
	Transform m_joint1;
	Transform m_joint2;
	LineRenderer m_line1;
	LineRenderer m_line2;

	// visibility
	bool m_visible = true;

	public TentacleSegment(Transform targetParent, Transform startJoint, Transform endJoint, Material material, Color startColor, Color endColor) {
		Init(targetParent, startJoint, endJoint, material, startColor, endColor);
	}

	public TentacleSegment(Transform targetParent, Transform startJoint, Transform endJoint, Transform startHandle, Transform endHandle, Material material, Color startColor, Color endColor) {
		Init(targetParent, startJoint, endJoint, startHandle, endHandle, material, startColor, endColor);
	}

	void Init(Transform targetParent, Transform startJoint, Transform endJoint, Material material, Color startColor, Color endColor) {

		m_startJoint = startJoint;
		m_endJoint = endJoint;

		// create joint
		m_joint1 = ((GameObject) Object.Instantiate(m_startJoint.gameObject)).transform;
		m_joint1.SetParent(targetParent != null ? targetParent : m_startJoint.parent);
		m_joint1.name = "TentacleJoint";
		m_joint1.renderer.material = material;
		m_joint1.renderer.material.SetColor("_Color", startColor);
		// The originals are hidden so only the copies show; an earlier segment may already have
		// hidden this start joint, so the copy made from it is switched on explicitly.
		m_startJoint.gameObject.SetActive(false);
		m_endJoint.gameObject.SetActive(false);
		m_joint1.gameObject.SetActive(true);

		// create segment
		m_line1 = new GameObject().AddComponent<LineRenderer>();
		m_line1.transform.SetParent(targetParent != null ? targetParent : m_startJoint.parent);
		m_line1.name = "TentacleSegment";
		m_line1.SetVertexCount(2);
		if (material != null) {
			m_line1.material = material;
		}
		m_line1.SetColors(startColor, endColor);

		// update joint
		UpdatePosition();

	}

	/// <summary>
	/// Builds the straight form first, then adds the middle joint and second line and recolors the
	/// first line so the color change splits at the midpoint.
	/// </summary>
	void Init(Transform targetParent, Transform startJoint, Transform endJoint, Transform startHandle, Transform endHandle, Material material, Color startColor, Color endColor) {
		Init(targetParent, startJoint, endJoint, material, startColor, endColor);
		m_startHandle = startHandle;
		m_endHandle = endHandle;

		// create handle joint
		m_joint2 = ((GameObject) Object.Instantiate(m_startJoint.gameObject)).transform;
		m_joint2.SetParent(targetParent != null ? targetParent : m_startJoint.parent);
		m_joint2.name = "TentacleJoint";
		m_joint2.renderer.material = material;
		m_joint2.renderer.material.SetColor("_Color", Color.Lerp(startColor, endColor, 0.5f));
		m_joint2.gameObject.SetActive(true);

		// create second segment
		m_line2 = new GameObject().AddComponent<LineRenderer>();
		m_line2.transform.SetParent(targetParent != null ? targetParent : m_startJoint.parent);
		m_line2.name = "TentacleSegment";
		m_line2.SetVertexCount(2);
		if (material != null) {
			m_line2.material = material;
		}
		m_line1.SetColors(startColor, Color.Lerp(startColor, endColor, 0.5f));
		m_line2.SetColors(Color.Lerp(startColor, endColor, 0.5f), endColor);

		// update joint
		UpdatePosition();

	}

	public void UpdatePosition() {

		// update joint positions
		m_joint1.position = m_startJoint.position;

		// with handles
		if (m_joint2 != null && m_line2 != null) {
			// Each ray starts at a handle and points through its joint, continuing the
			// neighbouring segment's direction past the joint.
			Ray ray1 = RayFromPoints(m_startHandle.position, m_startJoint.position);
			Ray ray2 = RayFromPoints(m_endHandle.position, m_endJoint.position);
			m_joint2.position = NearestPointBetweenRays(ray1, ray2);

			// update line positions
			m_line1.SetPosition(0, m_startJoint.position);
			m_line1.SetPosition(1, m_joint2.position);
			// Width tapers from the start joint's x scale to the end joint's.
			m_line1.SetWidth(m_startJoint.localScale.x, m_endJoint.localScale.x);
			m_line2.SetPosition(0, m_joint2.position);
			m_line2.SetPosition(1, m_endJoint.position);
			m_line2.SetWidth(m_startJoint.localScale.x, m_endJoint.localScale.x);

		} else { // without

			// update line positions
			m_line1.SetPosition(0, m_startJoint.position);
			m_line1.SetPosition(1, m_endJoint.position);
			m_line1.SetWidth(m_startJoint.localScale.x, m_endJoint.localScale.x);

		}

	}


	// Visibility

	public bool visible {
		get { return m_visible; }
		// Toggles every object this segment created; the second joint and line exist only in the
		// handle form.
		set { 
			m_visible = value;
			m_line1.gameObject.SetActive(visible);
			m_joint1.gameObject.SetActive(visible);
			if (m_line2 != null) {
				m_line2.gameObject.SetActive(visible);
			}
			if (m_joint2 != null) {
				m_joint2.gameObject.SetActive(visible);
			}

		}
	}


	// Utilities

	Ray RayFromPoints(Vector3 from, Vector3 to) {
		return new Ray(from, (to-from).normalized);
	}

	/// <summary>
	/// Returns the midpoint between the closest points on two rays, where s0 and s1 are distances
	/// along each direction. For origins (0,0,0) and (2,2,0) with directions (1,0,0) and (0,-1,0),
	/// D is 1 and both s are 2, so both points and the result are (2,0,0).
	/// </summary>
	Vector3 NearestPointBetweenRays(Ray r0, Ray r1) {

		// from http://answers.unity3d.com/questions/556517/shortest-point-between-2-rays.html

		Vector3 r0o = r0.origin;
		Vector3 r0d = r0.direction;
		Vector3 r1o = r1.origin;
		Vector3 r1d = r1.direction;

		// same origin
		Vector3 w0 = r0.origin - r1.origin;
		float s0, s1;

		float a = Vector3.Dot(r0.direction, r0.direction);
		float b = Vector3.Dot(r0.direction, r1.direction);
		float c = Vector3.Dot(r1.direction, r1.direction);
		float d = Vector3.Dot(r0.direction, w0);
		float e = Vector3.Dot(r1.direction, w0);
		float D = a * c - b * b;  

		// D near zero means the rays are almost parallel and the general formula would divide by
		// nearly nothing.
		if (D > 0.0001f) {
			s0 = (b * e - c * d)/D;
			s1 = (a * e - b * d)/D;
		} else {
			// The parallel fallback keeps r0 at its origin and projects that origin onto r1's
			// line.
			s0 = 0f;
			s1 = e / c;

			if (s1 < 0f) {
				s1 = 0f;
				s0 = -e / b;
			}
		}


		// Clamping keeps both points on the rays, never behind their origins.
		s0 = Mathf.Max(s0, 0f);
		s1= Mathf.Max(s1, 0f);

		// get both points
		Vector3 p0 = r0o + r0d * s0;
		Vector3 p1 = r1o + r1d * s1;

		// return nearest
		return (p0 + p1) * 0.5f;  // best-fit (average) intersection

	}

}
