/*
 * Base menu screen with a filter modal and optional notice panels. Awake looks up the filter
 * parent, the no-items and loading notices under the scroll rect, and the current-filter label by
 * child path; any missing child leaves its field null. Subclasses open or close the modal with
 * FilterButtonClicked or their own handler, and RemoveFilterModal closes it and refreshes the
 * label from m_currFilter.
 */
using UnityEngine;
using TMPro;

public class GenericMenuFilterScreen : GenericMenuScreen
{
    protected FilterModal m_filterModal;
    protected RectTransform m_filterParent;
    protected FilterModal.FilterType m_currFilter;

    protected GameObject m_noItemsParent;
    protected TextMeshProUGUI m_noItemsText;

    protected GameObject m_loadingItemsParent;
    protected TextMeshProUGUI m_loadingItemsText;

    protected TextMeshProUGUI m_filterCurrText;

    protected override void Awake()
    {
        base.Awake();

        // Without this parent, the filter label below is not looked up.
        m_filterParent = transform.FindChild("FilterParent") as RectTransform;

        if(m_scrollRect != null)
        {
            // Notice panels are looked up only under the scroll rect; without a scroll rect all
            // four fields stay null.
            Transform noItemsParent = m_scrollRect.transform.FindChild("NoFriendsNotification");
            if (noItemsParent != null)
            {
                m_noItemsParent = noItemsParent.gameObject;
            }

            Transform noFriendsDescription = m_scrollRect.transform.FindChild("NoFriendsNotification/TextBacking/Description");
            if (noFriendsDescription != null)
            {
                m_noItemsText = noFriendsDescription.GetComponent<TextMeshProUGUI>();
            }

            Transform loadingItemsParent = m_scrollRect.transform.FindChild("LoadingListNotification");
            if (loadingItemsParent != null)
            {
                m_loadingItemsParent = loadingItemsParent.gameObject;
            }

            Transform loadingFriendsDescription = m_scrollRect.transform.FindChild("LoadingListNotification/TextBacking/Description");
            if (loadingFriendsDescription != null)
            {
                m_loadingItemsText = loadingFriendsDescription.GetComponent<TextMeshProUGUI>();
            }
        }

        // Filter
        if (m_filterParent != null)
        {
            Transform currFilterParent = transform.Find("ButtonFilter");
            if (currFilterParent != null)
            {
                currFilterParent = currFilterParent.FindChild("CurrentText");
                if (currFilterParent != null)
                {
                    m_filterCurrText = currFilterParent.GetComponent<TextMeshProUGUI>();
                    m_filterCurrText.text = FilterModal.FilterName(m_currFilter);
                }
            }

            if (m_filterCurrText == null)
            {
                Debug.Log("couldn't find CurrentText");
            }
        }
    }

    /// <summary>
    /// Toggles the modal: opens it with the default filters for the given units, or closes it if it
    /// is already open.
    /// </summary>
    protected void FilterButtonClicked(System.Collections.Generic.List<SortableUnit> units, FilterModal.FilterClicked filterClickedDelegate)
    {
        if (m_filterModal == null)
        {
            m_filterModal = FilterModal.CreateFilterModal(m_filterParent,
                FilterModal.s_defaultFilters,
                units,
                filterClickedDelegate,
                m_currFilter);
        }
        else
        {
            RemoveFilterModal();
        }
    }

    /// <summary>
    /// With no modal open, only the label is refreshed.
    /// </summary>
    protected void RemoveFilterModal()
    {
        if (m_filterModal != null)
        {
            m_filterModal.RemoveFilterModal();
            m_filterModal = null;
        }

        if(m_filterCurrText != null)
        {
            m_filterCurrText.text = FilterModal.FilterName(m_currFilter);
        }
    }

    /// <summary>
    /// Base cleanup runs first, then any open modal is cleaned up and dropped, so
    /// FilterButtonClicked opens a new one next time.
    /// </summary>
    protected override void Cleanup()
    {
        base.Cleanup();

        if (m_filterModal != null)
        {
            m_filterModal.Cleanup();
            m_filterModal = null;
        }
    }
}
