/*
 * Draws a bow string with a LineRenderer between two end points, taken from two placeholder
 * Transforms or two vertices of the attached mesh, bent toward a draw point. In Update or
 * LateUpdate, as chosen, GetPoints builds the points in this object's local space and HandleUpdate
 * copies them into the renderer, which Start sets to local space to match. Straight mode gives
 * three points; curved mode joins the middle point to each end with sine-eased segments. The same
 * points are drawn as editor gizmos.
 */
using UnityEngine;

[UnityEngine.RequireComponent(typeof(UnityEngine.LineRenderer))]
public class BowString : UnityEngine.MonoBehaviour
{

	public enum UpdatePhase
	{

		Update,

		LateUpdate
	}

	public enum Plane
	{

		XZ,

		XY,

		ZY
	}

	/// <summary>
	/// LateUpdate lets the string follow bones that animation has already moved that frame.
	/// </summary>
	[UnityEngine.SerializeField]
	private BowString.UpdatePhase m_updatePhase;

	/// <summary>
	/// Selects the axis the draw point lies on: Z for XY, Y for XZ, X for ZY.
	/// </summary>
	public BowString.Plane plane = BowString.Plane.XY;

	[UnityEngine.TooltipAttribute("The end points of the bow string are either a pair of placeholder Transforms or vertices on an attached mesh.")]
	public UnityEngine.Transform vertexPlaceholder1;

	[UnityEngine.TooltipAttribute("The end points of the bow string are either a pair of placeholder Transforms or vertices on an attached mesh.")]
	public UnityEngine.Transform vertexPlaceholder2;

	[UnityEngine.TooltipAttribute("The end points of the bow string are either a pair of placeholder Transforms or vertices on an attached mesh.")]
	public int vertex1;

	[UnityEngine.TooltipAttribute("The end points of the bow string are either a pair of placeholder Transforms or vertices on an attached mesh.")]
	public int vertex2;

	public bool curvedMode;

	/// <summary>
	/// Coordinate of the draw target on the plane's normal axis; straightT moves the middle point
	/// from the ends' midpoint (0) to that target (1).
	/// </summary>
	public float straightPoint;

	[UnityEngine.RangeAttribute(0f, 1f)]
	public float straightT;

	public float curvedPoint;

	[UnityEngine.RangeAttribute(0f, 1f)]
	public float curvedT;

	/// <summary>
	/// Interior points per side in curved mode; the array holds 3 + 2 × this value, e.g. 2 gives 7
	/// points.
	/// </summary>
	[UnityEngine.RangeAttribute(0f, 20f)]
	public int curvedSegmentsPerSide = 2;

	private UnityEngine.LineRenderer m_lineRenderer;

	private void Start()
	{
		m_lineRenderer = base.GetComponent<UnityEngine.LineRenderer>();
		m_lineRenderer.useWorldSpace = false;
	}

	private void Update()
	{
		if (m_updatePhase == BowString.UpdatePhase.Update)
		{
			HandleUpdate();
		}
	}

	private void LateUpdate()
	{
		if (m_updatePhase == BowString.UpdatePhase.LateUpdate)
		{
			HandleUpdate();
		}
	}

	private void HandleUpdate()
	{
		UnityEngine.Vector3[] points = GetPoints();
		// The point count can change between frames (mode or segment edits, or zero points when no
		// mesh is found), so it is set every time.
		m_lineRenderer.SetVertexCount(points.Length);
		for (int i = 0; i < points.Length; i++)
		{
			m_lineRenderer.SetPosition(i, points[i]);
		}
	}

	private void OnDrawGizmos()
	{
		UnityEngine.Vector3[] points = GetPoints();
		for (int i = 0; i < points.Length; i++)
		{
			// GetPoints returns local positions while gizmos draw in world space; ends are red,
			// the middle magenta, the first half green and the second half cyan.
			points[i] = base.transform.TransformPoint(points[i]);
			if (i == 0 || i == points.Length - 1)
			{
				UnityEngine.Gizmos.color = UnityEngine.Color.red;
			}
			else if (i == UnityEngine.Mathf.FloorToInt((float)points.Length / 2f))
			{
				UnityEngine.Gizmos.color = UnityEngine.Color.magenta;
			}
			else if (i < UnityEngine.Mathf.FloorToInt((float)points.Length / 2f))
			{
				UnityEngine.Gizmos.color = UnityEngine.Color.green;
			}
			else
			{
				UnityEngine.Gizmos.color = UnityEngine.Color.cyan;
			}
			UnityEngine.Gizmos.DrawCube(points[i], UnityEngine.Vector3.one * 0.075f);
			if (i > 0)
			{
				UnityEngine.Gizmos.color = UnityEngine.Color.white;
				UnityEngine.Gizmos.DrawLine(points[i - 1], points[i]);
			}
		}
	}

	private UnityEngine.Vector3[] GetPoints()
	{
		UnityEngine.Mesh mesh = null;
		// The mesh comes from a MeshFilter first, else a SkinnedMeshRenderer; with neither, the
		// result is empty even when placeholders are set.
		if (base.GetComponent<UnityEngine.MeshFilter>() != null)
		{
			mesh = base.GetComponent<UnityEngine.MeshFilter>().sharedMesh;
		}
		else if (base.GetComponent<UnityEngine.SkinnedMeshRenderer>() != null)
		{
			mesh = base.GetComponent<UnityEngine.SkinnedMeshRenderer>().sharedMesh;
		}
		UnityEngine.Vector3[] array = new UnityEngine.Vector3[0];
		if (mesh != null)
		{
			int vertexCount = mesh.vertexCount;
			// Placeholders win when both are set; otherwise two distinct in-range vertex indices
			// are needed, and failing both, the result stays empty.
			if (vertex1 != vertex2 && vertex1 >= 0 && vertex1 < vertexCount && vertex2 >= 0 && vertex2 < vertexCount || (vertexPlaceholder1 != null && vertexPlaceholder2 != null))
			{
				UnityEngine.Vector3 vector = default(UnityEngine.Vector3);
				UnityEngine.Vector3 vector2 = default(UnityEngine.Vector3);
				if (vertexPlaceholder1 != null && vertexPlaceholder2 != null)
				{
					// Each placeholder goes to world space through its parent, then into this
					// object's local space.
					vector = base.transform.InverseTransformPoint(vertexPlaceholder1.parent.TransformPoint(vertexPlaceholder1.localPosition));
					vector2 = base.transform.InverseTransformPoint(vertexPlaceholder2.parent.TransformPoint(vertexPlaceholder2.localPosition));
				}
				else
				{
					// Mesh vertex positions are used as they are, taken as already in this
					// object's local space.
					vector = mesh.vertices[vertex1];
					vector2 = mesh.vertices[vertex2];
				}
				if (!curvedMode)
				{
					UnityEngine.Vector3 a = UnityEngine.Vector3.Lerp(vector, vector2, 0.5f);
					UnityEngine.Vector3 b = default(UnityEngine.Vector3);
					if (plane == BowString.Plane.XY)
					{
						b = new UnityEngine.Vector3(0f, 0f, straightPoint);
					}
					else if (plane == BowString.Plane.XZ)
					{
						b = new UnityEngine.Vector3(0f, straightPoint, 0f);
					}
					else if (plane == BowString.Plane.ZY)
					{
						b = new UnityEngine.Vector3(straightPoint, 0f, 0f);
					}
					UnityEngine.Vector3 b2 = UnityEngine.Vector3.Lerp(a, b, straightT);
					array = new UnityEngine.Vector3[]
					{
						vector,
						b2,
						vector2
					};
				}
				else
				{
					UnityEngine.Vector3 a2 = UnityEngine.Vector3.Lerp(vector, vector2, 0.5f);
					UnityEngine.Vector3 vector3 = default(UnityEngine.Vector3);
					if (plane == BowString.Plane.XY)
					{
						vector3 = new UnityEngine.Vector3(0f, 0f, curvedPoint);
					}
					else if (plane == BowString.Plane.XZ)
					{
						vector3 = new UnityEngine.Vector3(0f, curvedPoint, 0f);
					}
					else if (plane == BowString.Plane.ZY)
					{
						vector3 = new UnityEngine.Vector3(curvedPoint, 0f, 0f);
					}
					array = new UnityEngine.Vector3[3 + curvedSegmentsPerSide * 2];
					array[0] = vector;
					array[array.Length - 1] = vector2;
					UnityEngine.Vector3 vector4 = UnityEngine.Vector3.Lerp(a2, vector3, curvedT);
					// For length 7, the middle index is floor(3.5) = 3.
					array[UnityEngine.Mathf.FloorToInt((float)array.Length / 2f)] = vector4;
					for (int i = 0; i < array.Length; i++)
					{
						if (i > 0 && i < UnityEngine.Mathf.FloorToInt((float)array.Length / 2f))
						{
							// p runs across the left half; for length 7, i = 1 and 2 give p ≈ 0.29
							// and 0.57, never 1, because the middle point is set separately.
							float p = (float)i / ((float)array.Length / 2f);
							// All axes are sine-eased. Then the axis along the string (X for XY
							// and XZ, Z for ZY) is reset to linear, so points stay evenly spaced
							// along it while the bend eases.
							array[i] = SineLerp(vector, vector4, p);
							if (plane == BowString.Plane.XY)
							{
								array[i].x = UnityEngine.Mathf.Lerp(vector.x, vector4.x, p);
							}
							else if (plane == BowString.Plane.XZ)
							{
								array[i].x = UnityEngine.Mathf.Lerp(vector.x, vector4.x, p);
							}
							else if (plane == BowString.Plane.ZY)
							{
								array[i].z = UnityEngine.Mathf.Lerp(vector.z, vector4.z, p);
							}
						}
						else if (i > UnityEngine.Mathf.FloorToInt((float)array.Length / 2f) && i < array.Length - 1)
						{
							// Mirrors the left half: for length 7, i = 4 and 5 give p2 ≈ 0.71 and
							// 0.43, eased from the far end toward the middle.
							float p2 = 1f - (float)(i - UnityEngine.Mathf.FloorToInt((float)array.Length / 2f)) / ((float)array.Length / 2f);
							array[i] = SineLerp(vector2, vector4, p2);
							if (plane == BowString.Plane.XY)
							{
								array[i].x = UnityEngine.Mathf.Lerp(vector2.x, vector4.x, p2);
							}
							else if (plane == BowString.Plane.XZ)
							{
								array[i].x = UnityEngine.Mathf.Lerp(vector2.x, vector4.x, p2);
							}
							else if (plane == BowString.Plane.ZY)
							{
								array[i].z = UnityEngine.Mathf.Lerp(vector2.z, vector4.z, p2);
							}
						}
					}
				}
			}
		}
		return array;
	}

	private float SineLerp(float a, float b, float t)
	{
		// Ease-out through sin(t·π/2): t = 0.5 gives about 0.71, so values rise fast near a and
		// flatten near b.
		float t2 = UnityEngine.Mathf.Sin(1.5707964f * t);
		return UnityEngine.Mathf.Lerp(a, b, t2);
	}

	private UnityEngine.Vector3 SineLerp(UnityEngine.Vector3 a, UnityEngine.Vector3 b, float t)
	{
		return new UnityEngine.Vector3(this.SineLerp(a.x, b.x, t), this.SineLerp(a.y, b.y, t), this.SineLerp(a.z, b.z, t));
	}
}
