/*
 * Roughens the attached mesh once at start, moving each distinct vertex position by a random
 * offset of up to m_randomScale on each axis. Vertices that share a position, such as copies split
 * for normals or UVs, are grouped first and moved together so the surface does not tear open.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(MeshFilter))]
/// <summary>
/// Create a 'slightly' mutated mesh
/// </summary>
public class MeteorBuilder : MonoBehaviour
{
    [SerializeField]
    private float m_randomScale = 0.1f;

    void Start ()
    {
        Mesh mesh = GetComponent<MeshFilter>().mesh;
        Vector3[] vertices = mesh.vertices;

        // Grouping uses exact Vector3 equality and a linear search per vertex; a cube with 24
        // vertices forms 8 groups of 3.
        List<Vector3> uniquePoints = new List<Vector3>();
        List<List<int>> groups = new List<List<int>>();
        for (int i = 0; i < vertices.Length; i++)
        {
            int index = uniquePoints.IndexOf(vertices[i]);
            if (index >= 0)
            {
                groups[index].Add(i);
            }
            else
            {
                uniquePoints.Add(vertices[i]);
                groups.Add(new List<int>());
                groups[groups.Count - 1].Add(i);
            }
        }

        for (int i = 0; i < groups.Count; i++)
        {
            Vector3 offset = GetRandomVector3(m_randomScale);

            for (int j = 0; j < groups[i].Count; j++)
            {
                vertices[groups[i][j]] += offset;
            }
        }

        mesh.vertices = vertices;
        mesh.Optimize();
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        GetComponent<MeshFilter>().mesh = mesh;
	}

    private Vector3 GetRandomVector3(float amount)
    {
        // A negative amount is made positive so the random range stays valid.
        amount = Mathf.Abs(amount);
        Vector3 vector = new Vector3();
        vector.x = UnityEngine.Random.Range(-amount, amount);
        vector.y = UnityEngine.Random.Range(-amount, amount);
        vector.z = UnityEngine.Random.Range(-amount, amount);
        return vector;
    }
}
