using UnityEngine;

/// <summary>
/// Used to alter the sorting order of a renderer component (for complicated SpriteRenderer nesting).
/// </summary>
public class SortingController : MonoBehaviour
{
    private const string DEFAULT_SORTING_LAYER_NAME = "Default";
    private const int DEFAULT_SORTING_ORDER = 0;
    private const bool DEFAULT_SORT_CHILDREN = false;

    /// <summary>
    /// When to check for updating sorting order. LateUpdate should be a safe
    /// bet but does add overhead (if being used in many places).
    /// </summary>
    public enum UpdatePhase
    {
        Update,  // sorting will occur during Update()
        LateUpdate,  // sorting will occur during LateUpdate()
    };

    [SerializeField]
    private UpdatePhase m_updatePhase = UpdatePhase.Update;
    public int sortingOrder = 0;
    /// <summary>
    /// This starts at 0, so a sortingOrder of 0 is only applied by the explicit Sort in Start.
    /// </summary>
    private int m_previousSortingOrder = 0;
    [SerializeField]
    private bool m_sortChildren = false;
    [SerializeField]
    private string m_sortingLayerName = DEFAULT_SORTING_LAYER_NAME;

    void Start()
    {
        Sort();
    }

    void Update()
    {
        // Only a changed sortingOrder triggers a re-sort. Changing the layer name or
        // m_sortChildren alone waits for the next order change or for the sortChildren setter.
        if (m_updatePhase == UpdatePhase.Update && m_previousSortingOrder != this.sortingOrder)
        {
            Sort();
        }
    }

    void LateUpdate()
    {
        if (m_updatePhase == UpdatePhase.LateUpdate && m_previousSortingOrder != this.sortingOrder)
        {
            Sort();
        }
    }

    /// <summary>
    /// Runs in the editor as well, so the scene view picks up order edits without entering play
    /// mode.
    /// </summary>
    void OnDrawGizmos()
    {
        if (m_previousSortingOrder != this.sortingOrder)
        {
            Sort();
        }
    }

    /// <summary>
    /// The guts of this class. Change the renderer sorting data based on current values.
    /// </summary>
    private void Sort()
    {
        if (GetComponent<Renderer>())
        {
            GetComponent<Renderer>().sortingLayerName = m_sortingLayerName;
            GetComponent<Renderer>().sortingOrder = this.sortingOrder;
        }
        if (m_sortChildren)
        {
            SortChild(this.transform);
        }
        // Recording the applied order stops Update, LateUpdate and OnDrawGizmos from re-sorting
        // every frame.
        m_previousSortingOrder = this.sortingOrder;
    }

    /// <summary>
    /// Applies sorting to all children (recursively). This allows distinct
    /// additional layering beyond what Unity applies for z-axis locations.
    /// 
    /// These child-setting behaviors all currently assume no nesting of SortControllers.
    /// </summary>
    private void SortChild(Transform t)
    {
        foreach (Transform child in t)
        {
            // A child with its own SortingController gets the settings and then sorts its own
            // subtree. Recursion stops here, and the child applies them on its next check.
            if (child.GetComponent<SortingController>())
            {
                child.GetComponent<SortingController>().m_sortingLayerName = m_sortingLayerName;
                child.GetComponent<SortingController>().sortingOrder = this.sortingOrder;
                child.GetComponent<SortingController>().m_sortChildren = m_sortChildren;
            }
            else if (child.GetComponent<Renderer>())
            {
                child.GetComponent<Renderer>().sortingLayerName = m_sortingLayerName;
                child.GetComponent<Renderer>().sortingOrder = this.sortingOrder;
                // Descend below renderers too, so nested sprites without a controller all share
                // this order.
                SortChild(child);
            }
            else
            {
                SortChild(child);
            }
        }
    }

    public bool sortChildren
    {
        get { return m_sortChildren; }
        set
        {
            m_sortChildren = value;
            // Applies at once, because the frame checks only watch sortingOrder.
            Sort();
        }
    }
}
