/*
 * Morphs this object's mesh between its starting vertices and a target mesh's vertices by t, and
 * tweens again only when t changes. Start copies the original vertices before the first tween, so
 * every later tween blends from the unmodified shape.
 */
using UnityEngine;

[UnityEngine.RequireComponent(typeof(UnityEngine.MeshFilter))]
public class MeshTween : UnityEngine.MonoBehaviour
{

	public UnityEngine.Mesh targetMesh;

	public UnityEngine.MeshFilter targetMeshFilter;

	[UnityEngine.RangeAttribute(0f, 1f)]
	public float t;

	private UnityEngine.Mesh m_mesh;

	private UnityEngine.Vector3[] m_originalVertices = new UnityEngine.Vector3[0];

	private float m_previous_t;

	private void Start()
	{
		if (targetMesh == null && targetMeshFilter != null && targetMeshFilter.mesh != null)
		{
			targetMesh = targetMeshFilter.mesh;
		}
		// The target mesh filter only serves as a source for targetMesh and is cleared after
		// Start.
		targetMeshFilter = null;
		// MeshFilter.mesh gives this object its own mesh instance, so vertex edits leave the
		// shared asset unchanged.
		m_mesh = base.GetComponent<UnityEngine.MeshFilter>().mesh;
		m_originalVertices = new UnityEngine.Vector3[m_mesh.vertexCount];
		for (int i = 0; i < m_originalVertices.Length; i++)
		{
			m_originalVertices[i] = m_mesh.vertices[i];
		}
		Tween(m_mesh);
		m_previous_t = t;
	}

	private void Update()
	{
		if (!UnityEngine.Mathf.Approximately(t, m_previous_t))
		{
			Tween(m_mesh);
			m_previous_t = t;
		}
	}

	private void Tween(UnityEngine.Mesh mesh)
	{
		// Vertices are blended by index, so both meshes need the same count; otherwise the mesh is
		// left unchanged and an error is logged.
		if (targetMesh != null && mesh.vertexCount == targetMesh.vertexCount)
		{
			UnityEngine.Vector3[] vertices = new UnityEngine.Vector3[mesh.vertexCount];
			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i] = UnityEngine.Vector3.Lerp(m_originalVertices[i], targetMesh.vertices[i], t);
			}
			mesh.vertices = vertices;
		}
		else
		{
			UnityEngine.Debug.LogError("TargetMesh does not exist or TargetMesh vertex count does not equal mesh vertex count.");
		}
	}
}
