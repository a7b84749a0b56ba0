/*
 * Draws an editor gizmo in the object's transform space, either a wireframe box or a cylinder, in
 * a chosen colour. The shape is redrawn on each gizmo pass from four serialized fields and does
 * not change the object at runtime. Points are built in local space and mapped through
 * TransformPoint, so the shape follows the object's position, rotation and scale.
 */
using UnityEngine;

public class EditorRenderer : MonoBehaviour {

    public enum Type { Box, Cylinder }

    /// <summary>
    /// Number of points around each cylinder cap; the angle step below is fixed at PI*0.125, which
    /// spans a full circle only when this is 16.
    /// </summary>
    private const int CYLINDER_SUBDIVS = 16;

    [SerializeField]
    private Type m_type;

    [SerializeField]
    private Color m_color = Color.magenta;

    /// <summary>
    /// Full extents of the box; for the cylinder, the smaller of x and y sets the diameter and z
    /// sets the height.
    /// </summary>
    [SerializeField]
    private Vector3 m_size = new Vector3(1.0f, 1.0f, 0.1f);

    /// <summary>
    /// Local-space offset added before TransformPoint, so it is scaled and rotated with the object;
    /// only the box uses it.
    /// </summary>
    [SerializeField]
    private Vector3 m_offset = Vector3.zero;

    private void OnDrawGizmos()
    {
        Gizmos.color = m_color;

        if (m_type == Type.Box)
        {
            // Corners v0 to v3 lie on the -x face and v4 to v7 on the +x face in the same order,
            // so vN and vN+4 are matching corners; the default size (1,1,0.1) puts z at ±0.05.
            Vector3 halfSize = m_size / 2;

            // verts
            Vector3 v0 = transform.TransformPoint(new Vector3(-halfSize.x, -halfSize.y, -halfSize.z) + m_offset);
            Vector3 v1 = transform.TransformPoint(new Vector3(-halfSize.x, halfSize.y, -halfSize.z) + m_offset);
            Vector3 v2 = transform.TransformPoint(new Vector3(-halfSize.x, halfSize.y, halfSize.z) + m_offset);
            Vector3 v3 = transform.TransformPoint(new Vector3(-halfSize.x, -halfSize.y, halfSize.z) + m_offset);
            Vector3 v4 = transform.TransformPoint(new Vector3(halfSize.x, -halfSize.y, -halfSize.z) + m_offset);
            Vector3 v5 = transform.TransformPoint(new Vector3(halfSize.x, halfSize.y, -halfSize.z) + m_offset);
            Vector3 v6 = transform.TransformPoint(new Vector3(halfSize.x, halfSize.y, halfSize.z) + m_offset);
            Vector3 v7 = transform.TransformPoint(new Vector3(halfSize.x, -halfSize.y, halfSize.z) + m_offset);

            // lines
            Gizmos.DrawLine(v0, v1);
            Gizmos.DrawLine(v1, v2);
            Gizmos.DrawLine(v2, v3);
            Gizmos.DrawLine(v3, v0);
            Gizmos.DrawLine(v4, v5);
            Gizmos.DrawLine(v5, v6);
            Gizmos.DrawLine(v6, v7);
            Gizmos.DrawLine(v7, v4);

            // connecting lines
            Gizmos.DrawLine(v0, v4);
            Gizmos.DrawLine(v1, v5);
            Gizmos.DrawLine(v2, v6);
            Gizmos.DrawLine(v3, v7);

            // diagonals
            Gizmos.color = new Color(m_color.r, m_color.g, m_color.b, m_color.a * 0.35f);
            Gizmos.DrawLine(v0, v6);
            Gizmos.DrawLine(v1, v7);
            Gizmos.DrawLine(v2, v4);
            Gizmos.DrawLine(v3, v5);
        }
        else if (m_type == Type.Cylinder)
        {
            // Radius is half the smaller of x and y; size (1,2,0.1) gives radius 0.5.
            float size = (m_size.x < m_size.y) ? m_size.x : m_size.y;
            size /= 2;
            Vector2[] verts = new Vector2[CYLINDER_SUBDIVS];

            for (int i = 0; i < CYLINDER_SUBDIVS; i++)
            {
                // Point i sits at angle i*PI/8, so the 16 points are spread evenly from 0 to
                // 15PI/8.
                verts[i] = new Vector2(size * Mathf.Cos(Mathf.PI * 0.125f * i), size * Mathf.Sin(Mathf.PI * 0.125f * i));
            }

            for (int i = 0; i < verts.Length; i++)
            {
                // Point 0 is joined to the last point to close each cap ring, and every point also
                // gets a vertical edge between the two caps.
                if (i == 0)
                {
                    Gizmos.DrawLine(transform.TransformPoint(new Vector3(verts[i].x, verts[i].y, m_size.z / 2)), transform.TransformPoint(new Vector3(verts[verts.Length - 1].x, verts[verts.Length - 1].y, m_size.z / 2)));
                    Gizmos.DrawLine(transform.TransformPoint(new Vector3(verts[i].x, verts[i].y, -m_size.z / 2)), transform.TransformPoint(new Vector3(verts[verts.Length - 1].x, verts[verts.Length - 1].y, -m_size.z / 2)));
                }
                else
                {
                    Gizmos.DrawLine(transform.TransformPoint(new Vector3(verts[i].x, verts[i].y, m_size.z / 2)), transform.TransformPoint(new Vector3(verts[i - 1].x, verts[i - 1].y, m_size.z / 2)));
                    Gizmos.DrawLine(transform.TransformPoint(new Vector3(verts[i].x, verts[i].y, -m_size.z / 2)), transform.TransformPoint(new Vector3(verts[i - 1].x, verts[i - 1].y, -m_size.z / 2)));
                }
                Gizmos.DrawLine(transform.TransformPoint(new Vector3(verts[i].x, verts[i].y, -m_size.z / 2)), transform.TransformPoint(new Vector3(verts[i].x, verts[i].y, m_size.z / 2)));
            }
            // Two crossing diameters per cap at half alpha: index 8 (16/2 with integer division)
            // is opposite index 0, and indices 4 and 12 sit at PI/2 and 3PI/2.
            Gizmos.color = new Color(m_color.r, m_color.g, m_color.b, m_color.a * 0.5f);
            Gizmos.DrawLine(transform.TransformPoint(new Vector3(verts[0].x, verts[0].y, -m_size.z / 2)), transform.TransformPoint(new Vector3(verts[Mathf.RoundToInt(CYLINDER_SUBDIVS / 2)].x, verts[Mathf.RoundToInt(CYLINDER_SUBDIVS / 2)].y, -m_size.z / 2)));
            Gizmos.DrawLine(transform.TransformPoint(new Vector3(verts[Mathf.RoundToInt(CYLINDER_SUBDIVS * 0.25f)].x, verts[Mathf.RoundToInt(CYLINDER_SUBDIVS * 0.25f)].y, -m_size.z / 2)), transform.TransformPoint(new Vector3(verts[Mathf.RoundToInt(CYLINDER_SUBDIVS * 0.75f)].x, verts[Mathf.RoundToInt(CYLINDER_SUBDIVS * 0.75f)].y, -m_size.z / 2)));
            Gizmos.DrawLine(transform.TransformPoint(new Vector3(verts[0].x, verts[0].y, m_size.z / 2)), transform.TransformPoint(new Vector3(verts[Mathf.RoundToInt(CYLINDER_SUBDIVS / 2)].x, verts[Mathf.RoundToInt(CYLINDER_SUBDIVS / 2)].y, m_size.z / 2)));
            Gizmos.DrawLine(transform.TransformPoint(new Vector3(verts[Mathf.RoundToInt(CYLINDER_SUBDIVS * 0.25f)].x, verts[Mathf.RoundToInt(CYLINDER_SUBDIVS * 0.25f)].y, m_size.z / 2)), transform.TransformPoint(new Vector3(verts[Mathf.RoundToInt(CYLINDER_SUBDIVS * 0.75f)].x, verts[Mathf.RoundToInt(CYLINDER_SUBDIVS * 0.75f)].y, m_size.z / 2)));
        }
    }
}
