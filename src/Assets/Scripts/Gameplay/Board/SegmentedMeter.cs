/*
 * Builds a strip-shaped meter mesh and fills it partway to show a value. The serialized edges are
 * cross-sections across the strip; RegenerateGeometry splits each span between consecutive edges,
 * straight or as an arc around a center, into internal edges that each carry a share of the span's
 * weight, and sizes the mesh arrays. SetFillPercent then walks those internal edges, emitting one
 * quad per edge until the requested weight is used up, with the last quad cut partway. SetColor
 * and SetUV1 restyle the current mesh without rebuilding it.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class SegmentedMeter : MonoBehaviour
{
	/// <summary>
	/// Authored cross-section: Pos0 and Pos1 are its two sides, refreshed from P0 and P1 when
	/// assigned; Weight, Subdivs and Curved describe the span to the next edge, and Center
	/// overrides the computed arc center.
	/// </summary>
	[System.Serializable]
	public class Edge
	{
		public Transform P0;
		public Transform P1;
		public Transform Center;
		public float Weight;
		public int Subdivs;
		public bool Curved;
		
		public Vector3 Pos0;
		public Vector3 Pos1;
	}

	/// <summary>
	/// Subdivided cross-section; Weight is how much fill the quad starting at this edge stands for.
	/// </summary>
	private class InternalEdge
	{
		public float Weight;
		
		public Vector3 Pos0;
		public Vector3 Pos1;
	}

	/// <summary>
	/// When set, one extra vertex mirrors the filled area's bounds so the vertex extent is balanced
	/// about the local origin.
	/// </summary>
	[SerializeField] private bool m_balanceAcrossCenter;
	[SerializeField] private Edge[] m_segmentEdges;

	private Mesh 			    m_generatedMesh;
	private MeshFilter 		    m_meshFilter;
	private MeshRenderer 	    m_meshRenderer;
	private InternalEdge[] 	    m_internalEdges;

	private Vector3[] 			m_vertices;
	private Vector2[] 			m_uvs;
	private Color[] 			m_colors;
	private Vector2[] 			m_uvs1;
	private int[] 			    m_triangles;

	public MeshRenderer MeshRenderer
	{
		get { return m_meshRenderer; }
	}
	
	private void Awake()
	{
		if (m_segmentEdges == null)
		{
			m_segmentEdges = new Edge[0];
		}
		
		// RegenerateGeometry fetches the MeshFilter, so the mesh can only be assigned to it after
		// that call.
		ConsolidatePositions();
		RegenerateGeometry();
		m_generatedMesh = new Mesh();
		m_generatedMesh.MarkDynamic();
		m_meshFilter.sharedMesh = m_generatedMesh;
	}

	private void ConsolidatePositions()
	{
		for (int i = 0; i < m_segmentEdges.Length; ++i)
		{
			if (m_segmentEdges[i].P0 != null)
			{
				m_segmentEdges[i].Pos0 = m_segmentEdges[i].P0.localPosition;
			}

			if (m_segmentEdges[i].P1 != null)
			{
				m_segmentEdges[i].Pos1 = m_segmentEdges[i].P1.localPosition;
			}
		}
	}

	private void RegenerateGeometry()
	{
		List<InternalEdge> edges = new List<InternalEdge>();
		for (int i = 0; i < m_segmentEdges.Length - 1; ++i)
		{
			Edge e0 = m_segmentEdges[i];

			Edge e1 = m_segmentEdges[i + 1];

			// Negative weights and subdivision counts are clamped to zero; with Subdivs 2 and
			// Weight 3 the span yields three internal edges of weight 1.
			float weight = Mathf.Max(e0.Weight, 0.0f);
			int rawSubdivs = Mathf.Max(0, e0.Subdivs);
			int totalSubdivs = rawSubdivs + 1;
			float weightPerSubdiv = weight / totalSubdivs;

			bool segmentCurved = e0.Curved;

			Vector3 centerPoint = Vector3.zero;
			float radius0 = 0.0f;
			float radius1 = 0.0f;
			float radius0Target = 0.0f;
			float radius1Target = 0.0f;
			float angle0 = 0.0f;
			float angle1 = 0.0f;
			float angle0Target = 0.0f;
			float angle1Target = 0.0f;
			float angleDelta0 = 0.0f;

			float originalAngle0Target = 0.0f;
			float originalAngle1Target = 0.0f;
			float originalAngleDelta0 = 0.0f;
			float originalAngleDelta1 = 0.0f;

			if (e0.Curved)
			{
				Vector3 e0Delta = e0.Pos1 - e0.Pos0;
				Vector3 e1Delta = e1.Pos1 - e1.Pos0;

				Vector3 v0 = e1.Pos0 - e0.Pos0;		// from current segment start to next segment start
				
				// Two-line intersection: t is how far along e0's direction its line meets e1's
				// line, signed by whether the two cross products agree, so the center may lie
				// before Pos0.
				Vector3 v0Cross = Vector3.Cross(v0, e1Delta);
				Vector3 v1Cross = Vector3.Cross(e0Delta, e1Delta);
				
				float v0CrossLength = v0Cross.magnitude;
				float v1CrossLength = v1Cross.magnitude;
				
				// Parallel edges have no intersection, so the span falls back to straight
				// interpolation.
				if (Mathf.Approximately(v1CrossLength, 0.0f))
				{
					segmentCurved = false;
					Debug.LogWarning("Aborting curve since something is off with setup");
				}
				else
				{
					// this should always work if both edges go clockwise or counterclockwise
					bool hasCenter = (e0.Center != null);
					float t = (v0CrossLength / v1CrossLength) * Mathf.Sign(Vector3.Dot(v0Cross, v1Cross));
					if (!hasCenter)
					{
						centerPoint = e0.Pos0 + e0Delta * t;
					}
					
					// explicit override
					if (e0.Center != null)
					{
						centerPoint = e0.Center.localPosition;
					}
					
					radius0 = (e0.Pos0 - centerPoint).magnitude;
					radius1 = (e0.Pos1 - centerPoint).magnitude;
					radius0Target = (e1.Pos0 - centerPoint).magnitude;
					radius1Target = (e1.Pos1 - centerPoint).magnitude;

					// dir makes the direction run from the nearer endpoint to the farther one; for
					// a computed center on e0's line beyond the nearer end, this angle is the
					// polar angle of both endpoints.
					float dir = (radius0 <= radius1) ? 1.0f : -1.0f;
					angle0 = Mathf.Atan2(e0Delta.y * dir, e0Delta.x * dir);
					angle1 = Mathf.Atan2(e1Delta.y * dir, e1Delta.x * dir);

					angleDelta0 = Mathf.Abs(Vector3.Angle(e0Delta, e1Delta)) * Mathf.Deg2Rad;
					
					// With an explicit center each side gets its own start angle, target angle and
					// turn, since the endpoints need not line up with that center.
					if (hasCenter)
					{
						// then go out from the center
						Vector3 originalV0SegmentStart = e0.Pos0 - centerPoint;
						Vector3 originalV0SegmentEnd = e0.Pos1 - centerPoint;

						Vector3 originalV1SegmentStart = e1.Pos0 - centerPoint;
						Vector3 originalV1SegmentEnd = e1.Pos1 - centerPoint;
						
						// start of segments can be whatever
						originalAngle0Target = Mathf.Atan2(originalV0SegmentStart.y, originalV0SegmentStart.x);
						originalAngle1Target = Mathf.Atan2(originalV0SegmentEnd.y, originalV0SegmentEnd.x);

						angle0Target = Mathf.Atan2(originalV1SegmentStart.y, originalV1SegmentStart.x);
						angle1Target = Mathf.Atan2(originalV1SegmentEnd.y, originalV1SegmentEnd.x);

						originalAngleDelta0 = Mathf.Abs(Vector3.Angle(originalV0SegmentStart, originalV1SegmentStart)) * Mathf.Deg2Rad;
						originalAngleDelta1 = Mathf.Abs(Vector3.Angle(originalV0SegmentEnd, originalV1SegmentEnd)) * Mathf.Deg2Rad;
					}
					else
					{
						// start of segments can be whatever
						originalAngle0Target = angle0;
						// Both sides start at the edge's own angle and turn toward the next edge's
						// angle by the angle between the two edges.
						originalAngle1Target = angle0;

						// we move towards target segment
						angle0Target = angle1;
						angle1Target = angle1;

						// angle to turn
						originalAngleDelta0 = angleDelta0;
						originalAngleDelta1 = angleDelta0;
					}
				}
			}
		
			for (int j = 0; j < totalSubdivs; ++j)
			{
				InternalEdge ie = new InternalEdge();
				ie.Weight = weightPerSubdiv;

				float interpolant = (float)j / totalSubdivs;

				if (segmentCurved)
				{
					float r0 = Mathf.Lerp(radius0, radius0Target, interpolant);
					float r1 = Mathf.Lerp(radius1, radius1Target, interpolant);
					
					// Rotates from the start angle by a proportional share of the turn; e.g. a 90
					// degree turn with Subdivs 2 gives steps of 0, 30 and 60 degrees, and the 90
					// degree edge comes from the next span.
					float ang0 = Mathf.MoveTowardsAngle(originalAngle0Target * Mathf.Rad2Deg, angle0Target * Mathf.Rad2Deg, (originalAngleDelta0 * interpolant * Mathf.Rad2Deg)) * Mathf.Deg2Rad;
					float ang1 = Mathf.MoveTowardsAngle(originalAngle1Target * Mathf.Rad2Deg, angle1Target * Mathf.Rad2Deg, (originalAngleDelta1 * interpolant * Mathf.Rad2Deg)) * Mathf.Deg2Rad;
					
					ie.Pos0 = centerPoint + new Vector3(Mathf.Cos(ang0) * r0, Mathf.Sin(ang0) * r0, 0.0f);
					ie.Pos1 = centerPoint + new Vector3(Mathf.Cos(ang1) * r1, Mathf.Sin(ang1) * r1, 0.0f);
				}
				else
				{
					ie.Pos0 = Vector3.Lerp(e0.Pos0, e1.Pos0, interpolant);
					ie.Pos1 = Vector3.Lerp(e0.Pos1, e1.Pos1, interpolant);
				}
				
				edges.Add(ie);
			}
		}

		// add final edge
		if (m_segmentEdges.Length > 0)
		{
			// The last authored edge closes the strip as is, since no span follows it.
			Edge last = m_segmentEdges[m_segmentEdges.Length - 1];
			InternalEdge internalEdge = new InternalEdge();
			internalEdge.Pos0 = last.Pos0;
			internalEdge.Pos1 = last.Pos1;
			internalEdge.Weight = last.Weight;
			edges.Add(internalEdge);
		}
		
		m_meshFilter = GetComponent<MeshFilter>();
		m_meshRenderer = GetComponent<MeshRenderer>();

		int symmetricPointOffset = m_balanceAcrossCenter ? 1 : 0;
		
		m_internalEdges = edges.ToArray();
		// Each quad between consecutive internal edges needs four unshared vertices and two
		// triangles; the arrays are sized for a full fill.
		m_vertices = new Vector3[(m_internalEdges.Length - 1) * 4 + symmetricPointOffset * 1];
		m_uvs = new Vector2[(m_internalEdges.Length - 1) * 4 + symmetricPointOffset * 1];
		m_colors = new Color[(m_internalEdges.Length - 1) * 4 + symmetricPointOffset * 1];
		m_uvs1 = new Vector2[(m_internalEdges.Length - 1) * 4 + symmetricPointOffset * 1];
		m_triangles = new int[(m_internalEdges.Length - 1) * 6 + symmetricPointOffset * 3];
	}

	/// <summary>
	/// k is in the same units as the edge weights, not 0..1; quads cover the strip from its first
	/// edge until k is spent.
	/// </summary>
	public void SetFillPercent(float k, Color color, Vector2 uv1)
	{
		float currentWeight = 0.0f;
		float weightLeftToFill = k;

		int i = 0;
		int v = 0;
		int t = 0;
		
		Vector3 boundMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 boundMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		while ((weightLeftToFill > 0.0f) && i < m_internalEdges.Length - 1)
		{
			InternalEdge e0 = m_internalEdges[i];
			InternalEdge e1 = m_internalEdges[i + 1];

			float fullWeight = e0.Weight;
			// Zero-weight edges make no quad but still move the walk on.
			if (fullWeight <= 0.0f)
			{
				++i;
				weightLeftToFill -= fullWeight;
				currentWeight += fullWeight;
				continue;
			}

			// Filled fraction of this quad; e.g. weights 2 and 2 with k 3 give a full first quad
			// and half of the second, with uv x 0..2 and 2..3, after which the weight left is
			// negative and the loop ends.
			float partialChunk = Mathf.Clamp(weightLeftToFill / fullWeight, 0.0f, 1.0f);
			
			Vector3 p0 = e0.Pos0;
			Vector3 p1 = e0.Pos1;
			Vector3 p2 = Vector3.Lerp(e0.Pos0, e1.Pos0, partialChunk);
			Vector3 p3 = Vector3.Lerp(e0.Pos1, e1.Pos1, partialChunk);

			// u is the weight accumulated along the strip; v is 1 on the Pos0 side and 0 on the
			// Pos1 side.
			Vector2 uv0 = new Vector2(currentWeight, 1);
			Vector2 uv1Bottom = new Vector2(currentWeight, 0);

			Vector2 uv2 = new Vector2(currentWeight + partialChunk * fullWeight, 1);
			Vector2 uv3 = new Vector2(currentWeight + partialChunk * fullWeight, 0);

			boundMin = Vector3.Min(boundMin, Vector3.Min(Vector3.Min(p0, p1), Vector3.Min(p2, p3)));
			boundMax = Vector3.Max(boundMax, Vector3.Max(Vector3.Max(p0, p1), Vector3.Max(p2, p3)));
			
			m_vertices[v + 0] = p0;
			m_vertices[v + 1] = p2;
			m_vertices[v + 2] = p3;
			m_vertices[v + 3] = p1;
			
			m_colors[v + 0] = color;
			m_colors[v + 1] = color;
			m_colors[v + 2] = color;
			m_colors[v + 3] = color;

			m_uvs1[v + 0] = uv1;
			m_uvs1[v + 1] = uv1;
			m_uvs1[v + 2] = uv1;
			m_uvs1[v + 3] = uv1;
			
			m_uvs[v + 0] = uv0;
			m_uvs[v + 1] = uv2;
			m_uvs[v + 2] = uv3;
			m_uvs[v + 3] = uv1Bottom;

			m_triangles[t + 0] = v + 0;
			m_triangles[t + 1] = v + 1;
			m_triangles[t + 2] = v + 2;
			m_triangles[t + 3] = v + 2;
			m_triangles[t + 4] = v + 3;
			m_triangles[t + 5] = v + 0;
			
			v += 4;
			t += 6;

			weightLeftToFill -= fullWeight;
			currentWeight += fullWeight;
			++i;
		}

		if (m_balanceAcrossCenter)
		{
			// Per axis, mirrors whichever bound lies farther from the origin; e.g. x from -1 to 3
			// gives -3.
			Vector3 symmetricPoint = -boundMin;

			if (Mathf.Abs(boundMax.x) > Mathf.Abs(boundMin.x))
			{
				symmetricPoint.x = -boundMax.x;
			}
			
			if (Mathf.Abs(boundMax.y) > Mathf.Abs(boundMin.y))
			{
				symmetricPoint.y = -boundMax.y;
			}
			
			if (Mathf.Abs(boundMax.z) > Mathf.Abs(boundMin.z))
			{
				symmetricPoint.z = -boundMax.z;
			}
			
			m_vertices[m_vertices.Length - 1] = symmetricPoint;
			m_uvs[m_uvs.Length - 1] = new Vector2(0.0f, 0.0f);
		}

		// Unused triangle slots, including the balancing one, collapse onto the last vertex, so
		// they have no area; quads left from an earlier, larger fill vanish this way.
		for (; t < m_triangles.Length; ++t)
		{
			m_triangles[t] = m_vertices.Length - 1;
		}
		
		m_generatedMesh.vertices = m_vertices;
		m_generatedMesh.uv = m_uvs;
		m_generatedMesh.colors = m_colors;
		m_generatedMesh.uv1 = m_uvs1;
		m_generatedMesh.triangles = m_triangles;
	}

	public void SetColor(Color color)
	{
		// Covers every vertex slot, including those no current triangle uses; the next
		// SetFillPercent writes its own color over the filled quads.
		for (int i = 0; i < m_colors.Length; ++i)
		{
			m_colors[i] = color;
		}
		
		m_generatedMesh.colors = m_colors;
	}

	public void SetUV1(Vector2 uv1)
	{
		for (int i = 0; i < m_uvs1.Length; ++i)
		{
			m_uvs1[i] = uv1;
		}
		
		m_generatedMesh.uv1 = m_uvs1;
	}
}
