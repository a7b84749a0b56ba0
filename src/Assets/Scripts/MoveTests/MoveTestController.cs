/*
 * Drives a prototype of dragging a unit along a path of gem markers, with options toggled in an
 * on-screen panel. An Animator animates the public pathLocation and fires the state methods below;
 * Update notices each change of pathLocation, and UpdatePathLocation redraws connectors, gems,
 * pointer and units for the current state. In Drag it shows the path and optionally moves or
 * ghosts units, or switches to Alert before the trap. In Move it slides the main unit between unit
 * start positions and pushes the next unit toward its end position.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class MoveTestController : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer m_pointer;
    [SerializeField]
    private Transform m_alert;
    [SerializeField]
    private Transform m_connectorContainer;
    [SerializeField]
    private Transform m_gemContainer;
    [SerializeField]
    private MoveTestUnit m_mainUnit;
    [SerializeField]
    private MoveTestUnit[] m_units;
    /// <summary>
    /// Path index of the trap; the alert fires half a step before it, at pathLocation &gt;=
    /// trapIndex - 0.5 (2.5 for the default 3).
    /// </summary>
    [SerializeField]
    private int trapIndex = 3;

    private Texture2D m_guiTexture;
    private bool m_instantMove = false;
    private bool m_ghosting = false;
    private bool m_askBeforeTrap = false;
    private bool m_pastTrap = false;

    /// <summary>
    /// Written by animation; Update compares it with the private copy so UpdatePathLocation runs
    /// only when the value changes.
    /// </summary>
    [HideInInspector]
    public float pathLocation;
    private float m_pathLocation;

    private MoveConnectorController[] m_connectors;
    private Transform[] m_gems;

    private Vector3 m_originalGemScale;

    /// <summary>
    /// Starts in Drag; afterwards only the animation event methods and the trap alert change it.
    /// </summary>
    private MoveTestState m_state = MoveTestState.Drag;

    enum MoveTestState
    {
        None,
        Drag,
        Move,
        Alert
    }

    void Start()
    {
        // A 1x1 black pixel at 75% alpha serves as the background of the OnGUI panel.
        m_guiTexture = new Texture2D(1, 1);
        m_guiTexture.SetPixel(0, 0, new Color(0, 0, 0, 0.75f));
        m_guiTexture.Apply();

        // Connectors, gems and units are gathered only when every required reference is assigned.
        if (m_connectorContainer != null && m_gemContainer != null && m_pointer != null && m_mainUnit != null && m_units != null)
        {
            m_pathLocation = pathLocation;
            // Child order is path order: connector i and gem i are both looked up by path
            // position.
            m_connectors = new MoveConnectorController[m_connectorContainer.childCount];
            for (var i = 0; i < m_connectors.Length; i++)
            {
                if (m_connectorContainer.GetChild(i).GetComponent<MoveConnectorController>() != null)
                {
                    m_connectors[i] = m_connectorContainer.GetChild(i).GetComponent<MoveConnectorController>();
                }
                else
                {
                    Debug.LogError("All children of " + m_connectorContainer.ToString() + " need to have a MoveConnectorController component.");
                }
            }
            m_gems = new Transform[m_gemContainer.childCount];
            for (var i = 0; i < m_gems.Length; i++)
            {
                m_gems[i] = m_gemContainer.GetChild(i);
            }
            // The first gem's scale is the base; the gem at the current position is drawn at twice
            // this.
            m_originalGemScale = m_gems[0].localScale;

            // Init records each unit's start and end positions, which every later lerp reads.
            m_mainUnit.Init();
            foreach (MoveTestUnit unit in m_units)
            {
                unit.Init();
            }

            // Draws the initial pathLocation once so the scene matches it before any change.
            UpdatePathLocation();
        }
        else
        {
            Debug.LogError("Required fields have not been set.");
        }
    }

    void Update()
    {
        if (m_pathLocation != pathLocation)
        {
            m_pathLocation = pathLocation;
            UpdatePathLocation();
        }
    }

    private void UpdatePathLocation()
    {
        // Splits the location into a segment and a fraction: 2.4 gives index1 2, index2 3 and t
        // 0.4.
        int index1 = Mathf.FloorToInt(m_pathLocation);
        int index2 = index1 + 1;
        float t = m_pathLocation - index1;

        switch (m_state)
        {
            case MoveTestState.Drag:
                // Entering the alert stops drawing the path; PassTrap later sets m_pastTrap and
                // returns to Drag so the drag can continue.
                if (m_askBeforeTrap && !m_pastTrap && m_pathLocation >= trapIndex - 0.5f)
                {
                    m_state = MoveTestState.Alert;
                    GetComponent<Animator>().SetTrigger("DoAlert");
                    m_alert.gameObject.SetActive(true);
                }
                else
                {
                    if (m_instantMove)
                    {
                        // On the last index, index2 would overrun m_units, so the main unit lerps
                        // toward index1 itself and stays put.
                        m_mainUnit.LerpUnitPos(m_units[index1].startPosition, m_units[(index2 < m_units.Length) ? index2 : index1].startPosition, t);
                        if (index2 < m_units.Length && !m_units[index2].isEmpty)
                        {
                            // With the alert on, the unit at the trap and beyond is not pushed
                            // until the trap has been passed.
                            if (!m_askBeforeTrap || m_pastTrap || index2 < trapIndex)
                            {
                                m_units[index2].LerpUnitPos(m_units[index2].startPosition, m_units[index2].endPosition, t);
                            }
                        }
                    }
                    for (var i = 0; i < m_connectors.Length; i++)
                    {
                        // Connector i appears once the location passes i, and the one being
                        // crossed is scaled to the fraction: location 2.4 gives connector 2 length
                        // 0.4 and connectors 0 and 1 length 1.
                        m_connectors[i].gameObject.SetActive(i < m_pathLocation);
                        if (i + 1 > m_pathLocation)
                        {
                            m_connectors[i].connectorLength = m_pathLocation - i;
                        }
                        else
                        {
                            m_connectors[i].connectorLength = 1;
                        }
                    }

                    for (var i = 0; i < m_gems.Length; i++)
                    {
                        // Only the first gem and the gem at the floor of the location are shown,
                        // the latter doubled; at 2.4, gems 0 and 2 are visible.
                        if (m_pathLocation > 0 && i == 0)
                        {
                            m_gems[i].localScale = m_originalGemScale;
                            m_gems[i].gameObject.SetActive(true);
                        }
                        else if (m_pathLocation > 0 && i == Mathf.FloorToInt(m_pathLocation))
                        {
                            m_gems[i].localScale = m_originalGemScale * 2;
                            m_gems[i].gameObject.SetActive(true);
                        }
                        else
                        {
                            m_gems[i].gameObject.SetActive(false);
                        }
                    }
                }

                if (m_pathLocation > 0)
                {
                    m_pointer.gameObject.SetActive(true);
                    // The pointer lerps between the two gems around the location and clamps to the
                    // last gem at or past it.
                    if (m_pathLocation < m_gems.Length - 1)
                    {
                        int index = Mathf.FloorToInt(m_pathLocation);
                        m_pointer.transform.position = m_gems[index].transform.position + (m_gems[index + 1].transform.position - m_gems[index].transform.position) * (m_pathLocation - index);
                    }
                    else
                    {
                        m_pointer.transform.position = m_gems[m_gems.Length - 1].transform.position;
                    }

                    if (m_ghosting)
                    {
                        // Ghosts preview the same motion as the instant move without moving the
                        // real units.
                        m_mainUnit.LerpGhostPos(m_units[index1].startPosition, m_units[(index2 < m_units.Length) ? index2 : index1].startPosition, t);
                        if (index2 < m_units.Length && !m_units[index2].isEmpty)
                        {
                            m_units[index2].LerpGhostPos(m_units[index2].startPosition, m_units[index2].endPosition, t);
                        }
                    }
                }
                else
                {
                    m_pointer.gameObject.SetActive(false);
                }
                break;

            case MoveTestState.Move:
                // When units already moved during the drag, or the trap alert has not been passed,
                // the full move is cancelled and the scene reset.
                if (m_instantMove || (m_askBeforeTrap && !m_pastTrap))
                {
                    GetComponent<Animator>().SetTrigger("CancelDrag");
                    EndAnimation();
                }
                else
                {
                    m_mainUnit.LerpUnitPos(m_units[index1].startPosition, m_units[(index2 < m_units.Length) ? index2 : index1].startPosition, t);
                    // The next unit is pushed here without a trap check, since this branch is
                    // reached only when the alert is off or already passed.
                    if (index2 < m_units.Length && !m_units[index2].isEmpty)
                    {
                        m_units[index2].LerpUnitPos(m_units[index2].startPosition, m_units[index2].endPosition, t);
                    }
                }
                break;
        }
    }

    void OnGUI()
    {
        GUIStyle style = new GUIStyle();
        style.normal.background = m_guiTexture;

        string trigger = string.Empty;

        GUILayout.BeginArea(new Rect(5, 5, 300, 300));
        GUILayout.BeginVertical(style);
        GUILayout.BeginHorizontal();
        // Buttons only record the trigger; it is set on the Animator after the layout is closed.
        if (GUILayout.Button("Move Unit"))
        {
            trigger = "DoFullDrag";
        }
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        // The two movement options exclude each other: turning one on clears the other.
        m_instantMove = GUILayout.Toggle(m_instantMove, "Units move while dragging");
        if (m_instantMove)
        {
            m_ghosting = false;
        }
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        m_ghosting = GUILayout.Toggle(m_ghosting, "Ghosted units move while dragging");
        if (m_ghosting)
        {
            m_instantMove = false;
        }
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        m_askBeforeTrap = GUILayout.Toggle(m_askBeforeTrap, "Alert before stepping on trap");
        if (m_ghosting)
        {
            m_instantMove = false;
        }
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
        GUILayout.EndArea();

        if (!string.IsNullOrEmpty(trigger))
        {
            GetComponent<Animator>().SetTrigger(trigger);
        }
    }

    // All of these methods are called as events in the control part of the animation.

    public void StartNone()
    {
        // In None, UpdatePathLocation matches no case and changes nothing.
        m_state = MoveTestState.None;
    }

    public void StartDrag()
    {
        m_state = MoveTestState.Drag;
    }

    public void StartMove()
    {
        // Entering Move hides ghosts, pointer and connectors; the gems stay as they were.
        m_mainUnit.ResetGhost();
        foreach (MoveTestUnit unit in m_units)
        {
            unit.ResetGhost();
        }
        m_pointer.gameObject.SetActive(false);
        foreach (MoveConnectorController connector in m_connectors)
        {
            connector.gameObject.SetActive(false);
        }
        m_state = MoveTestState.Move;
    }

    public void PassTrap()
    {
        m_pastTrap = true;
        m_state = MoveTestState.Drag;
    }

    public void EndAnimation()
    {
        // Hides every path visual and clears the trap flag so the next drag asks again, then
        // returns all units to their start positions.
        m_alert.gameObject.SetActive(false);
        m_pointer.gameObject.SetActive(false);
        foreach (MoveConnectorController connector in m_connectors)
        {
            connector.gameObject.SetActive(false);
        }
        foreach (Transform gem in m_gems)
        {
            gem.gameObject.SetActive(false);
        }
        m_pastTrap = false;

        m_mainUnit.Reset();
        foreach (MoveTestUnit unit in m_units)
        {
            unit.Reset();
        }
    }

    public void PlayEffect(AnimationEvent e)
    {
        // intParameter 1 marks effects for instant-move mode and 2 for normal mode; && binds
        // tighter than ||, so each test pairs a mode with its number.
        if (m_instantMove && e.intParameter == 1 || !m_instantMove && e.intParameter == 2)
        {
            if (GetComponent<AnimatorSpawn>() != null)
            {
                GetComponent<AnimatorSpawn>().Spawn(e);
            }
        }
    }
}
