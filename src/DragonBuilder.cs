/*
 * Builds a tube mesh whose rings follow a chain of joint transforms, and reshapes it every frame.
 * Start makes one CrossSection per joint; each owns a flat circular cap mesh in its own object.
 * Setup then appends each section's ring, in world space, to shared vertex, UV and triangle lists,
 * and these become one combined mesh under the container. Each frame, in the phase chosen by
 * m_phase, HandleUpdate moves and turns every section to its joint. It then copies the section's
 * ring, converted into the combined mesh's local space, back into that mesh at the indices
 * recorded during Setup.
 */
using UnityEngine;
using System.Collections.Generic;

public class DragonBuilder : MonoBehaviour
{
    [SerializeField]
    private Material m_material;
    [SerializeField]
    private Transform m_container;
    [SerializeField]
    private UpdatePhase m_phase;
    [SerializeField]
    private bool m_showCaps = true;

    [SerializeField]
    private Transform[] m_joints = new Transform[0];

    [SerializeField]
    private int m_radialVertexCount = 8;

    /// <summary>
    /// Start and end rotations are Euler angles in degrees, blended along the chain so the first
    /// section gets the start angles and the last gets the end angles.
    /// </summary>
    [SerializeField]
    private float m_startAngleX;
    [SerializeField]
    private float m_startAngleY;
    [SerializeField]
    private float m_startAngleZ;

    [SerializeField]
    private float m_endAngleX;
    [SerializeField]
    private float m_endAngleY;
    [SerializeField]
    private float m_endAngleZ;

    private MeshFilter meshFilter;
    /// <summary>
    /// Stays null if any joint is missing, which makes HandleUpdate skip all work.
    /// </summary>
    private CrossSection[] m_crossSections;

    public enum UpdatePhase
    {
        Update,
        LateUpdate
    }

    private void Start()
    {
        // Without a container, the built objects are parented under this object.
        if (m_container == null)
        {
            m_container = transform;
        }

        m_crossSections = new CrossSection[m_joints.Length];
        for (int j = 0; j < m_joints.Length; j++)
        {
            // A missing joint aborts the build: the array is cleared and no combined mesh is
            // created.
            if (m_joints[j] == null)
            {
                m_crossSections = null;
                return;
            }

            m_crossSections[j] = new CrossSection(m_joints[j], m_radialVertexCount, m_container, m_showCaps ? m_material : null);
        }

        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uv = new List<Vector2>();
        List<int> triangles = new List<int>();
        // Setup must run in joint order, because each section's triangles index into the ring
        // appended just before it.
        for (int i = 0; i < m_crossSections.Length; i++)
        {
            m_crossSections[i].Setup(i, m_crossSections.Length, vertices, uv, triangles);
        }

        Mesh mesh = new Mesh();
        mesh.vertices = vertices.ToArray();
        mesh.uv = uv.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.Optimize();

        GameObject container = new GameObject();
        container.name = ToString();
        // The combined mesh object sits at the container's origin with identity rotation and
        // scale, so its local space is the container's.
        container.transform.SetParent(m_container);
        container.transform.localPosition = Vector3.zero;
        container.transform.localScale = Vector3.one;
        container.transform.localEulerAngles = Vector3.zero;
        meshFilter = container.AddComponent<MeshFilter>();
        meshFilter.mesh = mesh;

        container.AddComponent<MeshRenderer>();
        container.GetComponent<MeshRenderer>().castShadows = false;
        container.GetComponent<MeshRenderer>().receiveShadows = false;
        if (m_material != null)
        {
            container.GetComponent<MeshRenderer>().material = m_material;
        }
    }

    private void Update()
    {
        if (m_phase == UpdatePhase.Update)
        {
            HandleUpdate();
        }
    }

    private void LateUpdate()
    {
        if (m_phase == UpdatePhase.LateUpdate)
        {
            HandleUpdate();
        }
    }

    private void HandleUpdate()
    {
        if (m_crossSections != null)
        {
            // Mesh.vertices returns a copy, so the edited array must be assigned back below for
            // the change to show.
            Mesh mesh = meshFilter.mesh;
            Vector3[] vertices = mesh.vertices;

            for (int i = 0; i < m_crossSections.Length; i++)
            {
                // The blend factor is i / (count - 1); with five sections the angles sit at 0,
                // 0.25, 0.5, 0.75 and 1 of the way from start to end.
                m_crossSections[i].UpdateLocation(Vector3.Lerp(
                    new Vector3(m_startAngleX, m_startAngleY, m_startAngleZ),
                    new Vector3(m_endAngleX, m_endAngleY, m_endAngleZ),
                    (float)i / ((float)m_crossSections.Length - 1)));

                m_crossSections[i].UpdateVertices(meshFilter.transform, vertices);
            }

            mesh.vertices = vertices;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            mesh.Optimize();
            meshFilter.mesh = mesh;
        }
    }

    /// <summary>
    /// One ring of the tube, tied to a joint. Its own object holds a flat cap mesh and any joint
    /// children marked for moving or copying. It also remembers where its ring vertices landed in
    /// the combined mesh.
    /// </summary>
    public class CrossSection
    {
        public MeshFilter meshFilter;
        private Transform m_joint;
        /// <summary>
        /// Filled by Setup; entry k is the combined-mesh index of this section's vertex k, which
        /// UpdateVertices relies on.
        /// </summary>
        private List<int> m_externalMeshIndices = new List<int>();

        private const float RADIUS = 0.5f;
        private const string NAME_MOVE = "move";
        private const string NAME_COPY = "copy";

        public CrossSection(Transform joint, int radialVertexCount, Transform container, Material material)
        {
            m_joint = joint;
            Mesh mesh = new Mesh();

            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<int> triangles = new List<int>();

            float radiusStep = RADIUS;
            // Angle between neighbouring ring points; with 8 points this is 45 degrees, placing
            // them on a circle of radius 0.5 in the local XY plane.
            float radians = 2 * Mathf.PI / (float)radialVertexCount;

            for (int i = 0; i < radialVertexCount; i++)
            {
                vertices.Add(new Vector3(
                    radiusStep * Mathf.Cos(radians * i),
                    radiusStep * Mathf.Sin(radians * i),
                    0));
                uv.Add(new Vector2(1f, 1f));
            }

            // The duplicated first point closes the ring, so the tube's last quad can join back to
            // the start with its own UV.
            vertices.Add(vertices[0]);
            uv.Add(new Vector2(1f, 1f));

            // Fan triangles (0, i, i+1) fill the cap; 8 ring points give 6 triangles, and the
            // closing duplicate is not used.
            for (int i = 1; i < radialVertexCount - 1; i++)
            {
                triangles.Add(0);
                triangles.Add(i);
                triangles.Add(i + 1);
            }

            mesh.vertices = vertices.ToArray();
            mesh.uv = uv.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            mesh.Optimize();

            GameObject sectionObject = new GameObject();
            sectionObject.name = "Cross Section";
            sectionObject.transform.SetParent(container);
            meshFilter = sectionObject.AddComponent<MeshFilter>();
            meshFilter.mesh = mesh;

            sectionObject.AddComponent<MeshRenderer>();
            sectionObject.GetComponent<MeshRenderer>().castShadows = false;
            sectionObject.GetComponent<MeshRenderer>().receiveShadows = false;
            // The cap renderer is shown only when a material was given.
            sectionObject.GetComponent<MeshRenderer>().enabled = material != null;
            if (material != null)
            {
                sectionObject.GetComponent<MeshRenderer>().material = material;
            }

            // Walks the children from last to first, because moving a child removes it from the
            // joint and would shift the indices still to visit.
            for (int i = joint.childCount - 1; i >= 0; i--)
            {
                Transform t = joint.GetChild(i);
                // The name tests ignore case; a name containing both words is treated as a copy.
                if (t.name.ToLower().Contains(NAME_COPY))
                {
                    Transform copyChild = (GameObject.Instantiate(t.gameObject) as GameObject).transform;
                    copyChild.SetParent(sectionObject.transform);
                    // When the original is active it is hidden and its clone is shown, so only the
                    // copy on the section stays visible.
                    if (t.gameObject.activeSelf)
                    {
                        t.gameObject.SetActive(false);
                        copyChild.gameObject.SetActive(true);
                    }
                }
                else if (t.name.ToLower().Contains(NAME_MOVE))
                {
                    t.SetParent(sectionObject.transform);
                }
            }
        }

        /// <summary>
        /// The section takes its rotation from the blended angle rather than from the joint, and
        /// its scale and world position from the joint.
        /// </summary>
        public void UpdateLocation(Vector3 angle)
        {
            meshFilter.transform.localEulerAngles = angle;
            meshFilter.transform.localScale = m_joint.localScale;
            meshFilter.transform.position = m_joint.position;
        }

        /// <summary>
        /// Returns the cap mesh's vertices converted to world space through the section's
        /// transform.
        /// </summary>
        private Vector3[] GetVertices()
        {
            Mesh mesh = meshFilter.mesh;
            Vector3[] vertices = mesh.vertices;
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = meshFilter.transform.TransformPoint(vertices[i]);
            }
            return vertices;
        }

        /// <summary>
        /// Writes this section's current world-space ring into the combined mesh array at the
        /// indices from Setup, converted into the built object's local space.
        /// </summary>
        public void UpdateVertices(Transform builtObjectTransform, Vector3[] externalVertices)
        {
            Vector3[] vertices = GetVertices();
            for (int i = 0; i < m_externalMeshIndices.Count; i++)
            {
                externalVertices[m_externalMeshIndices[i]] = builtObjectTransform.InverseTransformPoint(vertices[i]);
            }
        }

        /// <summary>
        /// Appends this section's ring to the shared lists and records where each vertex went. For
        /// every ring after the first, each vertex i &gt; 0 adds two triangles joining points i-1
        /// and i of this ring to those of the previous ring. With 8 points the ring length L is 9;
        /// for index 1 and i = 1 the new vertex is 10, giving triangles (9, 0, 1) and (9, 1, 10).
        /// </summary>
        public void Setup(int index, int crossSectionCount, List<Vector3> vertices, List<Vector2> uv, List<int> triangles)
        {
            Vector3[] crossVertices = GetVertices();
            for (int i = 0; i < crossVertices.Length; i++)
            {
                vertices.Add(crossVertices[i]);
                int newVertexIndex = vertices.Count - 1;
                m_externalMeshIndices.Add(newVertexIndex);
                // U is i / (L + 1), so with L = 9 it spans 0 to 0.8; V runs from 0 at the first
                // section to 1 at the last.
                uv.Add(new Vector2((float)i / ((float)crossVertices.Length + 1), (float)index / ((float)crossSectionCount - 1)));

                if (index > 0 && i > 0)
                {
                    triangles.Add(newVertexIndex - 1);
                    triangles.Add(newVertexIndex - crossVertices.Length - 1);
                    triangles.Add(newVertexIndex - crossVertices.Length);

                    triangles.Add(newVertexIndex - 1);
                    triangles.Add(newVertexIndex - crossVertices.Length);
                    triangles.Add(newVertexIndex);
                }
            }
        }
    }
}
