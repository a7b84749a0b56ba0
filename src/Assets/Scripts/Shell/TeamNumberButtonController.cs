/*
 * Wraps one numbered team button. Setting TeamNumber writes the number into the label, and setting
 * Highlight shows or hides the highlight image. CreateTeamNumber takes an instance from the prefab
 * factory and assigns its number, and Cleanup drops click listeners before the button is reused.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using TMPro;

/// <summary>
/// A click-able team number button used in the Team Selection screen to choose a team to battle with.
/// 
/// </summary>
public class TeamNumberButtonController : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI m_text;
    [SerializeField]
    private OkraButton m_button;
    [SerializeField]
    private Image m_highlightImage;

    private bool m_highlighted = false;
    /// <summary>
    /// Starts at -1 so that the first assignment of any real team number updates the label.
    /// </summary>
    private int m_teamNumber = -1;

    public OkraButton Button { get { return m_button; } }

    public bool Highlight
    {
        get
        {
            return m_highlighted;
        }
        set
        {
            // Returns early on an unchanged value, so repeated sets cause no UI work.
            if (m_highlighted == value) { return; }
            m_highlighted = value;
            m_highlightImage.gameObject.SetActive(value);
        }
    }

    public int TeamNumber
    {
        get
        {
            return m_teamNumber;
        }
        set
        {
            if (m_teamNumber == value) { return; }

            m_teamNumber = value;

            if (m_text == null) { return; }
            m_text.text = string.Empty + m_teamNumber;
        }
    }

    public static TeamNumberButtonController CreateTeamNumber(int teamNumber)
    {
        GameObject go = GameMaster.Instance.PrefabFactory.GetOrCreatePrefab("TeamNumberButton");
        TeamNumberButtonController retval = go.GetComponent<TeamNumberButtonController>();

        retval.TeamNumber = teamNumber;

        return retval;
    }

    public void Cleanup()
    {
        // Removes every click listener, so a recycled button no longer runs handlers added by the
        // screen that used it.
        m_button.onClick.RemoveAllListeners();
    }
}
