/*
 * Builds a chain of spring-jointed rigidbody connectors between two end transforms and draws a
 * string through them with a LineRenderer. Start creates and wires the connectors, saves the rest
 * pose and leaves springs off. Each LateUpdate redraws the line from end1 through the connectors
 * to end2. While springs are off, the public t places the middle draw connector and lays the
 * others on straight lines to it. t also scales this object.
 */
using UnityEngine;

public class BowController : MonoBehaviour
{
    [SerializeField] private Transform m_end1, m_end2;
    /// <summary>
    /// Connectors per side of the middle draw connector; the total is 2 * m_jointsPerSide + 1, so 1
    /// gives three connectors and 0 gives one.
    /// </summary>
    [SerializeField] private int m_jointsPerSide = 1;
    private Transform[] m_connectors;
    [SerializeField] private float m_springStrength = 500f;
    [SerializeField] private float m_springDamper = 20f;
    [SerializeField] private float m_springMin = 0f;
    [SerializeField] private float m_springMax = 0.05f;
    /// <summary>
    /// Draw amount: 0 is the saved rest pose, 1 is m_fullDrawPosition and m_fullDrawScale; values
    /// outside 0..1 extrapolate because the lerps are unclamped.
    /// </summary>
    public float t;
    [SerializeField] private float m_stringWidth = 0.025f;
    private LineRenderer m_line;
    [SerializeField] private Material m_stringMaterial;
    /// <summary>
    /// LateUpdate compares this with m_previousSpringEnabled and reapplies the spring strengths
    /// when it changes.
    /// </summary>
    public bool springEnabled = true;
    private Vector3 m_originalDrawPosition;
    [SerializeField] private Vector3 m_fullDrawPosition = Vector3.zero;
    private Vector3 m_originalScale;
    [SerializeField] private Vector3 m_fullDrawScale = Vector3.one;
    public Color stringColor = Color.white;
    private bool m_previousSpringEnabled;

    // Use this for initialization
    void Start()
    {
        // add rigidbody to ends if needed
        if (m_end1.rigidbody == null)
            m_end1.gameObject.AddComponent<Rigidbody>();
        if (m_end2.rigidbody == null)
            m_end2.gameObject.AddComponent<Rigidbody>();

        // create connectors and add rigidbody and springjoint
        m_connectors = new Transform[m_jointsPerSide * 2 + 1];
        // Connectors start evenly spaced along end1-end2 at (i + 1) / (Length + 1); with three
        // connectors that is 1/4, 2/4 and 3/4 of the way.
        for (int i = 0; i < m_connectors.Length; i++)
        {
            // creates game object
            m_connectors[i] = new GameObject().transform;
            m_connectors[i].name = "joint";
            m_connectors[i].parent = this.transform;

            // position
            m_connectors[i].position = UnClampedLerpV3(m_end1.position, m_end2.position, 1f / ((float)m_connectors.Length + 1f) * ((float)i + 1f));

            // add rigidbody
            m_connectors[i].gameObject.AddComponent<Rigidbody>().useGravity = false;

            // add joint
            m_connectors[i].gameObject.AddComponent<SpringJoint>();
            m_connectors[i].GetComponent<SpringJoint>().autoConfigureConnectedAnchor = false;
            m_connectors[i].GetComponent<SpringJoint>().anchor = Vector3.zero;
            m_connectors[i].GetComponent<SpringJoint>().connectedAnchor = Vector3.zero;

            // The draw connector gets a second SpringJoint so it can link to both neighbours,
            // reached below as [0] and [1].
            if (m_connectors[i] == DrawConnector)
            {
                SpringJoint comp = m_connectors[i].gameObject.AddComponent<SpringJoint>();
                comp.autoConfigureConnectedAnchor = false;
                comp.anchor = Vector3.zero;
                comp.connectedAnchor = Vector3.zero;
            }
        }
        // Wiring needs a second pass because connectors link to later neighbours (i + 1), whose
        // rigidbodies exist only after the first loop.
        for (int i = 0; i < m_connectors.Length; i++)
        {
            if (m_connectors[i] == DrawConnector)
            {
                // With a single connector there are no neighbours, so both of its joints go
                // straight to the ends.
                if (m_connectors.Length > 1)
                {
                    m_connectors[i].GetComponents<SpringJoint>()[0].connectedBody = m_connectors[i - 1].rigidbody;
                    m_connectors[i].GetComponents<SpringJoint>()[1].connectedBody = m_connectors[i + 1].rigidbody;
                }
                else
                {
                    m_connectors[i].GetComponents<SpringJoint>()[0].connectedBody = m_end1.rigidbody;
                    m_connectors[i].GetComponents<SpringJoint>()[1].connectedBody = m_end2.rigidbody;
                }
            }
            else
            {
                // With three connectors, connector 0 links to end1, connector 2 to end2, and the
                // middle one to both.
                if (i < m_connectors.Length / 2)
                {
                    if (i == 0)
                        m_connectors[i].GetComponent<SpringJoint>().connectedBody = m_end1.rigidbody;
                    else
                        m_connectors[i].GetComponent<SpringJoint>().connectedBody = m_connectors[i - 1].rigidbody;
                }
                else
                {
                    if (i == m_connectors.Length - 1)
                        m_connectors[i].GetComponent<SpringJoint>().connectedBody = m_end2.rigidbody;
                    else
                        m_connectors[i].GetComponent<SpringJoint>().connectedBody = m_connectors[i + 1].rigidbody;
                }
            }
        }

        m_previousSpringEnabled = springEnabled;
        ToggleSprings(springEnabled);

        // save original state values
        m_originalScale = this.transform.localScale;
        // Taken after placement, so the rest pose is the draw connector's Start position in this
        // object's local space.
        m_originalDrawPosition = DrawConnector.localPosition;

        // create string
        m_line = new GameObject().AddComponent<LineRenderer>();
        m_line.name = "string";
        m_line.material = m_stringMaterial;
        m_line.material.color = stringColor;
        m_line.transform.SetParent(this.transform, false);
        m_line.SetVertexCount(2 + m_connectors.Length);

        // Springs are off after Start whatever springEnabled was set to.
        DisableSpring();
    }
	
	// Update is called once per frame
	void LateUpdate ()
    {
        if (m_previousSpringEnabled != springEnabled)
        {
            m_previousSpringEnabled = springEnabled;
            ToggleSprings(springEnabled);
        }

        m_line.SetWidth(m_stringWidth, m_stringWidth);
        // Vertex 0 is end1, the last is end2, and vertex i between them is connector i - 1.
        for (int i = 0; i < m_connectors.Length + 2; i++)
        {
            m_line.SetPosition(i, (i == 0 ? m_end1.position :
                i == m_connectors.Length + 1 ? m_end2.position : m_connectors[i - 1].position));
        }

        if (!springEnabled)
        {
            Transform connector = DrawConnector;
            connector.localPosition = UnClampedLerpV3(m_originalDrawPosition, m_fullDrawPosition, t);

            // With five connectors floor(5/2) = 2: connectors 0 and 1 sit at 1/3 and 2/3 from end1
            // toward the draw connector, 3 and 4 at 1/3 and 2/3 from it toward end2.
            for (int i = 0; i < m_connectors.Length; i++)
            {
                if (m_connectors[i] != connector)
                {
                    if (i < m_connectors.Length / 2)
                        m_connectors[i].position = UnClampedLerpV3(m_end1.position, connector.position, 1f / (Mathf.Floor((float)m_connectors.Length / 2f) + 1f) * ((float)i + 1));
                    else
                        m_connectors[i].position = UnClampedLerpV3(connector.position, m_end2.position, 1f / (Mathf.Floor((float)m_connectors.Length / 2f) + 1f) * ((float)i - Mathf.FloorToInt((float)m_connectors.Length / 2)));
                }
            }
        }

        this.transform.localScale = UnClampedLerpV3(m_originalScale, m_fullDrawScale, t);
    }

    private void ToggleSprings(bool springsOn)
    {
        m_previousSpringEnabled = springsOn;
        springEnabled = springsOn;

        // toggle springs on joints
        foreach (Transform i in m_connectors)
        {
            foreach (SpringJoint j in i.GetComponents<SpringJoint>())
            {
                // Off only zeroes the strength; damper and distance limits get the same values
                // either way.
                j.spring = springsOn ? m_springStrength : 0;
                j.damper = m_springDamper;
                j.minDistance = m_springMin;
                j.maxDistance = m_springMax;
            }
        }
    }

    private Transform DrawConnector
    {
        // Index floor(Length / 2); Length is always odd, so each side holds m_jointsPerSide
        // connectors.
        get { return m_connectors[Mathf.FloorToInt((float)m_connectors.Length / 2f)]; }
    }

    public void EnableSpring()
    {
        t = 0;
        ToggleSprings(true);
    }

    public void DisableSpring()
    {
        ToggleSprings(false);
    }

    private float UnClampedLerpF(float a, float b, float t)
    {
        return a + (b - a) * t;
    }

    private Vector3 UnClampedLerpV3(Vector3 a, Vector3 b, float t)
    {
        return new Vector3(
            UnClampedLerpF(a.x, b.x, t),
            UnClampedLerpF(a.y, b.y, t),
            UnClampedLerpF(a.z, b.z, t));
    }
}
