/*
 * Draws a fading motion trail behind one or two moving transforms: with two joints it builds a
 * ribbon mesh between their sampled positions, with only the first joint a line through them.
 * Update watches the public trailActive flag and calls StartTrail or StopTrail on each change, and
 * LateUpdate samples the joints while a trail runs, rebuilds the geometry from the two position
 * lists, and ages it through DegradeTrail. The trail lives on a separate GameObject created by
 * CreateTrail, which must exist before ClearTrail runs. Parent objects can drive child controllers
 * through the Children and Child methods.
 */
using UnityEngine;
using System.Collections.Generic;

public class SlashTrailController : MonoBehaviour
{
    /// <summary>
    /// Minimum time between two samples, so at most about sixty samples are taken per second
    /// whatever the frame rate.
    /// </summary>
    private const float FRAME_DURATION = 0.016667f;
    private enum TrailType
    {
        None,
        Line,
        Sheet
    }

    [SerializeField]
    private Transform           m_jointA;

    [SerializeField]
    private Transform           m_jointB;

    [SerializeField]
    private Material            m_trailMaterial;

    [SerializeField]
    private Color               m_startColor;

    [SerializeField]
    private Color               m_endColor;

    [SerializeField]
    private GameObject          m_sparklePrefab;

    [SerializeField]
    private float               m_chanceToCreateSparkle;

    /// <summary>
    /// Cap on stored samples; past it DegradeTrail drops the oldest sample on every call.
    /// </summary>
    [SerializeField]
    private int                 m_maxVertexCount    = 30;

    [SerializeField]
    private float               m_maxLineWidth      = 1f;

    [SerializeField]
    private float               m_minLineWidth      = 0f;

    /// <summary>
    /// Interval after which the oldest sample is dropped even while under the cap, so a held trail
    /// shortens steadily.
    /// </summary>
    [SerializeField]
    private float               m_vertextRemovalTime = 0.04f;

    /// <summary>
    /// Seconds for the alpha to fall from its original value to zero after StopTrail.
    /// </summary>
    [SerializeField]
    private float               m_trailFadeTime     = 0.75f;

    private bool                m_initialized       = false;
    private bool                m_doingTrail        = false;
    private GameObject          m_trail             = null;
    private LineRenderer        m_trailLine         = null;
    private Mesh                m_trailMesh         = null;
    private Renderer            m_trailRenderer     = null;

    /// <summary>
    /// Parallel sample lists, oldest first; in sheet mode index i of each list forms one edge
    /// across the ribbon.
    /// </summary>
    private List<Vector3>       m_coordsA           = new List<Vector3>();
    private List<Vector3>       m_coordsB           = new List<Vector3>();

    private float               m_lastRemoval       = 0f;
    private float               m_startFade         = 0f;
    /// <summary>
    /// Alpha the material had when the trail was created; StartTrail restores it and the fade
    /// scales it down.
    /// </summary>
    private float               m_originalAlpha     = 0f;
    private float               m_lastAddTime       = 0f;

    [SerializeField]
    private float               m_expandInterval = 0.05f;

    /// <summary>
    /// Distance by which older ribbon samples are pushed outward from their centre at each expand
    /// step; zero turns expansion off.
    /// </summary>
    [SerializeField]
    private float               m_expandAmount = 0f;
    private float               m_lastExpand        = 0f;

    /// <summary>
    /// Chosen anew on every read from which joints are set: both give Sheet, only jointA gives
    /// Line, and only jointB or neither gives None.
    /// </summary>
    private TrailType trailType
    {
        get
        {
            if (m_jointA != null
                && m_jointB != null)
            {
                return TrailType.Sheet;
            }
            else if (m_jointA != null)
            {
                return TrailType.Line;
            }

            return TrailType.None;
        }
    }

    private float trailAlpha
    {
        // Reads and writes go through the trail renderer's material colour, so they need
        // CreateTrail to have set m_trailRenderer.
        get
        {
            if (trailType != TrailType.None)
            {
                return m_trailRenderer.material.color.a;
            }

            return 0f;
        }
        set
        {
            if (trailType != TrailType.None)
            {
                Color col = m_trailRenderer.material.color;
                // Clamping keeps the fade formula, which goes negative after m_trailFadeTime, from
                // writing alpha below zero.
                col.a = Mathf.Clamp(value, 0f, 1f);
                m_trailRenderer.material.color = col;
            }
        }
    }

    /// <summary>
    /// Public on/off switch; only a change in value, seen in Update, starts or stops the trail.
    /// </summary>
    public bool trailActive = false;
    private bool m_previousTrailActive = false;

    /// <summary>
    /// When false, the parent's Children and Child methods leave this controller alone.
    /// </summary>
    public bool canBeTriggedByParent = true;

	// Use this for initialization
	void Start () 
    {
        // Initialize may already have built the trail, so it is only created here if still
        // missing.
        if (m_trail == null)
        {
            CreateTrail();
        }

        ClearTrail();

        m_initialized = true;
	}

    void OnDestroy()
    {
        // The trail object is not parented to this one, so it has to be destroyed explicitly.
        Destroy(m_trail);
    }

    void OnEnable()
    {
        // Skipped until Start or Initialize has run, which leaves the first setup to them.
        if (m_initialized)
        {
            if (m_trail == null)
            {
                CreateTrail();
            }

            ClearTrail();
        }
    }

    void OnDisable()
    {
        // Clearing on disable keeps an old trail from showing up again when the object is
        // re-enabled.
        if (m_trail != null)
        {
            ClearTrail();
        }
    }

    /// <summary>
    /// Sets joints and colours before CreateTrail, but CreateTrail only runs when no trail object
    /// exists, so an existing one keeps the renderer type and material it was built with.
    /// </summary>
    public void Initialize (Transform jointA, Transform jointB, Material material, Color startColor, Color endColor)
    {
        m_jointA = jointA;
        m_jointB = jointB;
        m_trailMaterial = material;
        m_startColor = startColor;
        m_endColor = endColor;

        if (m_trail == null)
        {
            CreateTrail();
        }

        ClearTrail();

        m_initialized = true;
    }

    private void CreateTrail()
    {
        // First create a renderer for the trail
        m_trail = new GameObject();
        // The object is created at the scene root, not under this transform, so sampled positions
        // are used as world coordinates.
        m_trail.name = name + " Trail";

        switch (trailType)
        {
            case TrailType.Line:
                m_trailLine = m_trail.AddComponent<LineRenderer>();
                break;

            case TrailType.Sheet:
                    {
                        m_trail.AddComponent<MeshFilter>();
                        m_trail.AddComponent<MeshRenderer>();
                        m_trailMesh = m_trail.GetComponent<MeshFilter>().mesh;
                        m_trailMesh.Clear();
                    }
                    break;

            default:
                break;
        }

        // In None mode no renderer is added, and the renderer, alpha and colour setup below is
        // skipped.
        if (m_trail.renderer != null)
        {
            m_trailRenderer = m_trail.renderer;
            m_trailRenderer.castShadows = false;
            m_trailRenderer.receiveShadows = false;

            if (m_trailMaterial != null)
            {
                m_trailRenderer.material = m_trailMaterial;
            }

            // Read after the material is assigned, so it records that material's own alpha.
            m_originalAlpha = trailAlpha;

            if (m_trailLine != null)
            {
                // Colours left fully clear keep the line renderer's default colours.
                if (m_startColor != Color.clear
                    || m_endColor != Color.clear)
                {
                    m_trailLine.SetColors(m_endColor, m_startColor);
                }
            }
        }

        ClearTrail();
    }

    private void AddCoords()
    {
        // Throttles sampling: at 120 fps only about every second frame adds a sample.
        if (Time.time - m_lastAddTime > FRAME_DURATION)
        {
            if (m_jointA != null)
            {
                m_coordsA.Add(m_jointA.position);
            }

            if (m_jointB != null)
            {
                m_coordsB.Add(m_jointB.position);
            }

            // Random.value lies in 0 to 1, so a chance of 0.25 spawns a sparkle on roughly one
            // sample in four.
            if (m_sparklePrefab != null
                && m_jointA != null
                && m_chanceToCreateSparkle > Random.value)
            {
                GameObject sparkle = Instantiate(m_sparklePrefab) as GameObject;

                if (m_jointB != null)
                {
                    // A random point along the segment between the two joints.
                    sparkle.transform.position = Vector3.Lerp(m_jointA.position, m_jointB.position, Random.value);
                }
                else
                {
                    sparkle.transform.position = m_jointA.position;
                }
            }

            m_lastAddTime = Time.time;
        }
    }

    /// <summary>
    /// Drops the oldest sample from both lists together, which keeps them the same length, and
    /// restarts the removal timer.
    /// </summary>
    private void RemoveCoords()
    {
        if (m_coordsA.Count > 0)
        {
            m_coordsA.RemoveAt(0);
        }

        if (m_coordsB.Count > 0)
        {
            m_coordsB.RemoveAt(0);
        }

        m_lastRemoval = Time.time;
    }

    private void DegradeTrail()
    {
        // At most one sample is removed per call, so a list over the cap shrinks by one per frame.
        if (m_coordsA.Count > m_maxVertexCount
            || Time.time - m_lastRemoval > m_vertextRemovalTime)
        {
            RemoveCoords();
        }

        if (!m_doingTrail
            && trailAlpha > 0f)
        {
            // Linear fade from the stop time; with fadeTime 0.75, 0.375 s after stopping the alpha
            // is half its original value. Once it reaches zero the condition stops further writes.
            trailAlpha = (1f - ((Time.time - m_startFade) / m_trailFadeTime)) * m_originalAlpha;
        }
    }

	// Update is called once per frame
	void Update () 
    {
        if (m_initialized)
        {
            if (trailActive != m_previousTrailActive)
            {
                if (trailActive)
                {
                    StartTrail();
                }
                else
                {
                    StopTrail();
                }

                m_previousTrailActive = trailActive;
            }
        }
        else
        {
            // A flag set before initialization is discarded instead of firing later.
            trailActive = false;
            m_previousTrailActive = false;
        }
	}

    private void LateUpdate()
    {
        // Sampling happens in LateUpdate so the joint positions read are the ones for this frame.
        if (m_doingTrail)
        {
            AddCoords();
        }

        switch (trailType)
        {
            case TrailType.Line:
                {
                    if (m_coordsA.Count > 0)
                    {
                        // LineRenderer puts its first colour on index 0, the oldest sample, so the
                        // trail's tail gets m_endColor and its newest point m_startColor.
                        m_trailLine.SetColors(m_endColor, m_startColor);

                        float maxWidth = m_maxLineWidth;
                        float minWidth = m_minLineWidth;
                        
                        // Likewise the oldest point gets the minimum width and the newest the
                        // maximum.
                        m_trailLine.SetWidth(minWidth, maxWidth);

                        m_trailLine.SetVertexCount(m_coordsA.Count);

                        for (int i = 0; i < m_coordsA.Count; i++)
                        {
                            m_trailLine.SetPosition(i, m_coordsA[i]);
                        }

                        // DegradeTrail only runs while samples exist, so removal and fading stop
                        // once the list is empty.
                        DegradeTrail();

                        m_trail.SetActive(true);
                    }
                    else
                    {
                        m_trail.SetActive(false);
                    }
                }
                break;
            case TrailType.Sheet:
                {
                    // A ribbon needs at least two edges, and the lists must be the same length to
                    // pair them.
                    if (m_coordsA.Count > 1
                            && m_coordsB.Count == m_coordsA.Count)
                    {
                        Vector3[] vertices  = new Vector3[m_coordsA.Count * 2];
                        Vector2[] uv        = new Vector2[vertices.Length];
                        Color[] colors      = new Color[vertices.Length];

                        // Each gap between neighbouring samples is a quad of two triangles, six
                        // indices; five samples give 24 indices.
                        int[] triangles     = new int[(m_coordsA.Count - 1) * 6];

                        for (int i = 0; i < m_coordsA.Count; i++)
                        {
                            // Left
                            vertices[i * 2] = m_coordsA[i];

                            // Right
                            vertices[(i * 2) + 1] = m_coordsB[i];

                            // Normalised position along the trail; with five samples it steps 0,
                            // 0.25, 0.5, 0.75, 1, and it drives both the U coordinate and the
                            // colour blend.
                            float index = i * (1f / (m_coordsA.Count - 1));

                            // Left
                            uv[i * 2] = new Vector2(index, 0f);

                            // Right
                            uv[(i * 2) + 1] = new Vector2(index, 1f);

                            // Left
                            colors[i * 2] = Color.Lerp(m_endColor, m_startColor, index);

                            // Right
                            colors[(i * 2) + 1] = colors[i * 2];

                            if (i < m_coordsA.Count - 1)
                            {
                                // A to C to D
                                triangles[(i * 6) + 0] = i * 2;
                                // With vertex 2i on the A side and 2i+1 on the B side, quad 0 uses
                                // triangles (0,3,2) and (0,1,3).
                                triangles[(i * 6) + 1] = ((i + 1) * 2) + 1;
                                triangles[(i * 6) + 2] = (i + 1) * 2;

                                // A to B to C
                                triangles[(i * 6) + 3] = i * 2;
                                triangles[(i * 6) + 4] = (i * 2) + 1;
                                triangles[(i * 6) + 5] = ((i + 1) * 2) + 1;
                            }
                        }

                        m_trailMesh.Clear();

                        m_trailMesh.vertices = vertices;
                        m_trailMesh.uv = uv;
                        m_trailMesh.colors = colors;

                        m_trailMesh.SetTriangles(triangles, 0);

                        DegradeTrail();

                        m_trail.SetActive(true);

                        // Expansion runs at most once per m_expandInterval and changes the stored
                        // samples themselves, so its effect adds up over time.
                        if (m_expandInterval > 0f
                            && !Mathf.Approximately(m_expandAmount, 0f)
                            && Time.time - m_lastExpand > m_expandInterval
                            && m_coordsA.Count > 1)
                        {
                            float totalDist = 0f;

                            // Total length of the path through the midpoints of each sample pair.
                            for (int i = 1; i < m_coordsA.Count; i++)
                            {
                                Vector3 first = Vector3.Lerp(m_coordsA[i - 1], m_coordsB[i - 1], 0.5f);
                                Vector3 last = Vector3.Lerp(m_coordsA[i], m_coordsB[i], 0.5f);
                                float dist = Vector3.Distance(first, last);

                                totalDist += dist;
                            }

                            float current = 0f;

                            for (int i = 1; i < m_coordsA.Count; i++)
                            {
                                Vector3 first = Vector3.Lerp(m_coordsA[i - 1], m_coordsB[i - 1], 0.5f);
                                Vector3 last = Vector3.Lerp(m_coordsA[i], m_coordsB[i], 0.5f);
                                float dist = Vector3.Distance(first, last);
                                
                                current += dist;

                                // Weight falls from near 1 for older samples to 0 for the newest.
                                // With two gaps of equal length, sample 1 gets 0.5 and sample 2
                                // gets 0; sample 0 is never moved.
                                float train = totalDist > 0f ? Mathf.Clamp01(1f - (current / totalDist)) : 0f;

                                // The negative distance moves each joint point away from its
                                // pair's midpoint, widening that edge by up to twice
                                // m_expandAmount times the weight.
                                m_coordsA[i] = MovePoint(m_coordsA[i], last, -m_expandAmount * train);
                                m_coordsB[i] = MovePoint(m_coordsB[i], last, -m_expandAmount * train);
                            }

                            m_lastExpand = Time.time;
                        }
                    }
                    else
                    {
                        m_trail.SetActive(false);
                    }
                }
                break;
            default:
                m_trail.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Unclamped interpolation: a=0, b=2, t=1.5 gives 3.
    /// </summary>
    private float FullLerp(float a, float b, float t)
    {
        return a + (b - a) * t;
    }

    private Vector3 FullLerp(Vector3 a, Vector3 b, float t)
    {
        return new Vector3(FullLerp(a.x, b.x, t),
                                         FullLerp(a.y, b.y, t),
                                         FullLerp(a.z, b.z, t));
    }

    /// <summary>
    /// Moves a by distance d towards b, or away when d is negative; when a equals b the direction
    /// is zero and a is returned unchanged.
    /// </summary>
    private Vector3 MovePoint(Vector3 a, Vector3 b, float d)
    {
        Vector3 dir = (b - a).normalized * d;
        return a + dir;
    }

    /// <summary>
    /// Old samples are wiped so a new trail does not join onto the previous one.
    /// </summary>
    public void StartTrail()
    {
        if (m_trail == null)
        {
            CreateTrail();
        }

        ClearTrail();

        m_doingTrail = true;

        // Undoes any fade left over from the last StopTrail.
        trailAlpha = m_originalAlpha;

        // Restarts the removal timer so the new trail does not lose a sample on its first frame.
        m_lastRemoval = Time.time;
    }

    /// <summary>
    /// Samples already stored stay visible and keep degrading while the alpha fades from this
    /// moment.
    /// </summary>
    public void StopTrail()
    {
        m_doingTrail = false;
        m_startFade = Time.time;
    }

    /// <summary>
    /// Also stops sampling and hides the trail object, so it relies on CreateTrail having set
    /// m_trail.
    /// </summary>
    public void ClearTrail()
    {
        m_doingTrail = false;

        m_coordsA.Clear();
        m_coordsB.Clear();

        if (m_trailMesh != null)
        {
            m_trailMesh.Clear();
        }

        if (m_trailLine != null)
        {
            m_trailLine.SetVertexCount(0);
        }

        m_trail.SetActive(false);
    }

    /// <summary>
    /// GetComponentsInChildren also returns this object's own controller, so it is included when
    /// its flag allows.
    /// </summary>
    public void StartChildrenTrail()
    {
        SlashTrailController[] components = GetComponentsInChildren<SlashTrailController>();

        for (int i = 0; i < components.Length; i++)
        {
            if (components[i].canBeTriggedByParent)
            {
                components[i].StartTrail();
            }
        }
    }

    public void StopChildrenTrail()
    {
        SlashTrailController[] components = GetComponentsInChildren<SlashTrailController>();

        for (int i = 0; i < components.Length; i++)
        {
            if (components[i].canBeTriggedByParent)
            {
                components[i].StopTrail();
            }
        }
    }

    public void ClearChildrenTrail()
    {
        SlashTrailController[] components = GetComponentsInChildren<SlashTrailController>();

        for (int i = 0; i < components.Length; i++)
        {
            if (components[i].canBeTriggedByParent)
            {
                components[i].ClearTrail();
            }
        }
    }

    /// <summary>
    /// The path is resolved relative to this transform, and nothing happens if no child is found,
    /// it has no controller, or its flag is off.
    /// </summary>
    public void StartChildTrail(string path)
    {
        Transform child = transform.FindChild(path);

        if (child != null
            && child.GetComponent<SlashTrailController>() != null
            && child.GetComponent<SlashTrailController>().canBeTriggedByParent)
        {
            child.GetComponent<SlashTrailController>().StartTrail();
        }
    }

    public void StopChildTrail(string path)
    {
        Transform child = transform.FindChild(path);

        if (child != null
            && child.GetComponent<SlashTrailController>() != null
            && child.GetComponent<SlashTrailController>().canBeTriggedByParent)
        {
            child.GetComponent<SlashTrailController>().StopTrail();
        }
    }

    public void ClearChildTrail(string path)
    {
        Transform child = transform.FindChild(path);

        if (child != null
            && child.GetComponent<SlashTrailController>() != null
            && child.GetComponent<SlashTrailController>().canBeTriggedByParent)
        {
            child.GetComponent<SlashTrailController>().ClearTrail();
        }
    }
}
