/*
 * Builds a flat triangle-fan mesh from a center point and an ordered outline of points, with UVs
 * that fit the shape into a sub-rectangle of a texture atlas. Positions come from the assigned
 * transforms' local positions when present, otherwise from the stored Pos0 values.
 * RegenerateGeometry runs on Awake, on each enable and after ApplyMaterialAndTextureCoords;
 * OnDisable destroys the mesh, so the next enable builds a fresh one.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class CustomPortraitMesh : MonoBehaviour
{
	/// <summary>
	/// One fan vertex; when P0 is assigned, each rebuild overwrites Pos0 with its local position,
	/// so Pos0 is the fallback.
	/// </summary>
	[System.Serializable]
	public class Point
	{
		public Transform P0;
		
		public Vector3 Pos0;
	}
	
	[SerializeField] private Point m_center;
	[SerializeField] private Point[] m_points;
	
	private Mesh m_generatedMesh;
	private MeshFilter m_meshFilter;
	private MeshRenderer m_meshRenderer;

	/// <summary>
	/// Atlas rectangle the normalized UVs are mapped into; the whole texture until
	/// ApplyMaterialAndTextureCoords supplies another.
	/// </summary>
	private Rect m_textureCoords;
	
	private Vector3[] m_vertices;
	private Vector2[] m_uvs;
	private int[] m_triangles;
	
	private void Awake()
	{
		m_textureCoords = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
		RegenerateGeometry();
	}

	public void ApplyMaterialAndTextureCoords(Material material, Rect textureCoords)
	{
		m_textureCoords = textureCoords;
		m_meshRenderer.sharedMaterial = material;
		RegenerateGeometry();
	}
	
	private void RegenerateGeometry()
	{
		// A fan needs the center and at least two outline points to make one triangle; otherwise
		// the current mesh is left as it is.
		if (m_center == null || m_points == null || m_points.Length < 2)
		{
			return;
		}
		
		m_meshFilter = GetComponent<MeshFilter>();
		m_meshRenderer = GetComponent<MeshRenderer>();
		
		if (m_generatedMesh == null)
		{
			m_generatedMesh = new Mesh();
			m_generatedMesh.MarkDynamic();
			m_meshFilter.sharedMesh = m_generatedMesh;
		}

		// calculate bounding box
		Vector3 minPoint = Vector3.zero;
		Vector3 maxPoint = Vector3.zero;
		
		if (m_center.P0 != null)
		{
			m_center.Pos0 = m_center.P0.localPosition;
		}
		minPoint = m_center.Pos0;
		maxPoint = m_center.Pos0;
		for (int i = 0; i < m_points.Length; ++i)
		{
			Transform t = m_points[i].P0;
			if (t != null)
			{
				m_points[i].Pos0 = t.localPosition;
			}
			
			Vector3 v = m_points[i].Pos0;
			// The box is reseeded from the first outline point, so it covers only the outline and
			// not the center, and only x and y are measured.
			if (i == 0)
			{
				minPoint = maxPoint = v;
			}
			else
			{
				minPoint.x = Mathf.Min(minPoint.x, v.x);
				minPoint.y = Mathf.Min(minPoint.y, v.y);
				
				maxPoint.x = Mathf.Max(maxPoint.x, v.x);
				maxPoint.y = Mathf.Max(maxPoint.y, v.y);
			}
		}

		float xextents = maxPoint.x - minPoint.x;
		float yextents = maxPoint.y - minPoint.y;
		
		// A flat outline would divide by zero when the UVs are normalized, so a tiny extent is
		// used instead.
		if (Mathf.Approximately(xextents, 0.0f))
		{
			xextents = 0.001f;
		}
		
		if (Mathf.Approximately(yextents, 0.0f))
		{
			yextents = 0.001f;
		}

		// we want to make sure but uv and xy coords are square
		// so we have to equalize bounding box
		if (xextents > yextents)
		{
			// Grows the shorter axis equally on both sides so the texture keeps its aspect; e.g. x
			// 0..4 and y 0..2 give d = 1, y becomes -1..3, and a point at (2, 1) maps to uv (0.5,
			// 0.5).
			float d = (xextents - yextents) * 0.5f;
			minPoint.y -= d;
			maxPoint.y += d;
			
			yextents = xextents;
		}
		else if (yextents > xextents)
		{
			float d = (yextents - xextents) * 0.5f;
			minPoint.x -= d;
			maxPoint.x += d;
			
			xextents = yextents;
		}

		int n = m_points.Length;
		int v4 = m_points.Length + 1;
		
		m_vertices = new Vector3[v4];
		m_uvs = new Vector2[v4];
		// n outline points give n - 1 triangles; the last point is not joined back to the first,
		// so a closed shape needs its first point listed again at the end.
		m_triangles = new int[(n - 1) * 3];

		// first vertex is always center
		m_vertices[0] = m_center.Pos0;
		m_uvs[0] = new Vector2((m_center.Pos0.x - minPoint.x) / xextents,
		                       (m_center.Pos0.y - minPoint.y) / yextents);
		for (int i = 0; i < m_points.Length; ++i)
		{
			Vector3 v = m_points[i].Pos0;
			m_vertices[1 + i] = v;
			m_uvs[1 + i] = new Vector2((v.x - minPoint.x) / xextents,
			                           (v.y - minPoint.y) / yextents);;
		}
		
		// convert from relative uvs to texture coords atlas
		for (int i = 0; i < m_uvs.Length; ++i)
		{
			Vector2 uv = m_uvs[i];
			// Maps 0..1 into the atlas rectangle; e.g. uv (0.5, 0.5) with rect (0.5, 0, 0.5, 0.5)
			// becomes (0.75, 0.25).
			m_uvs[i] = new Vector2(m_textureCoords.x + uv.x * m_textureCoords.size.x,
			                       m_textureCoords.y + uv.y * m_textureCoords.size.y);
		}

		int ti = 0;
		for (int i = 0; i < m_points.Length - 1; ++i)
		{
			// Each triangle joins consecutive outline points i and i + 1 to the center at index 0.
			m_triangles[ti + 0] = 1 + i;
			m_triangles[ti + 1] = 1 + i + 1;
			m_triangles[ti + 2] = 0;

			ti += 3;
		}
		
		m_generatedMesh.vertices = m_vertices;
		m_generatedMesh.uv = m_uvs;
		m_generatedMesh.triangles = m_triangles;
	}

	private void OnValidate()
	{
	}
	
	private void OnEnable()
	{
		RegenerateGeometry();
	}
	
	private void OnDisable()
	{
		if (m_meshFilter != null)
		{
			m_meshFilter.sharedMesh = null;
		}
		
		if (m_generatedMesh != null)
		{
			DestroyImmediate(m_generatedMesh);
			m_generatedMesh = null;
		}
	}
}
