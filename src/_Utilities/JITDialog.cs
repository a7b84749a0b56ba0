/*
 * Shows a single-message dialog with a don't-show-again toggle. When dismissed, it reports the
 * message's instance number and the toggle state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class JITDialog : MonoBehaviour
{
    public delegate void DialogDelegate(int messageInstance, bool dontShowAgain);

    [SerializeField]
    private TextMeshProUGUI m_textfield;

    [SerializeField]
    private Toggle m_dontShowToggle;

    public event DialogDelegate OnDialogDismissed;

    private int m_messageInstance = 0;

    public int ShowText(string text)
    {
        // Each show gets a new number, and dismissal reports the latest one. Callers can therefore
        // tell which of their messages was closed.
        m_messageInstance++;

        m_textfield.text = text;
        // The toggle is reset for every new message, so a choice made for one message does not
        // carry over to the next.
        m_dontShowToggle.isOn = false;
        gameObject.SetActive(true);

        return m_messageInstance;
    }

    public void OnButtonDismiss()
    {
        gameObject.SetActive(false);

        if (OnDialogDismissed != null)
        {
            OnDialogDismissed(m_messageInstance, m_dontShowToggle.isOn);
        }
    }
}
