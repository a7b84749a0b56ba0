/*
 * Shows one tutorial message at a time, with an optional portrait and one of several preset panel
 * placements. Every show and every dismissal advances the message counter. A Dismiss call carrying
 * an old number therefore does nothing, so callers can close only the message they opened.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TutorialDialog : MonoBehaviour
{
    [Serializable]
    public class PortraitEntry
    {
        public string PortraitName = string.Empty;
        public Sprite PortraitSprite;
    }

    [Serializable]
    public class ZonePosition
    {
        public Vector2 AnchorMin = Vector2.zero;
        public Vector2 AnchorMax = Vector2.zero;
        public Vector2 Pivot = Vector2.zero;
    }

    public delegate void DialogDelegate(int messageInstance);

    [SerializeField] private RectTransform m_movablePanel;
    [SerializeField] private Image m_portrait;
    [SerializeField] private PortraitEntry[] m_portraitEntries = new PortraitEntry[0];
    [SerializeField] private TextMeshProUGUI m_textfield;
    [SerializeField] private ZonePosition[] m_zones = new ZonePosition[0];
    [SerializeField] private Button m_defaultButton;

    public event DialogDelegate OnDialogDismissed;

    private int m_messageInstance = 0;

    public int CurrentMessageInstance
    {
        get { return m_messageInstance; }
    }

    public bool DefaultButtonEnabled
    {
        get { return m_defaultButton.gameObject.activeSelf; }
        set { m_defaultButton.gameObject.SetActive(value); }
    }

    public int ShowText(string text, int zone, string portrait)
    {
        // Showing a new message while one is visible first reports the visible message as
        // dismissed.
        if (OnDialogDismissed != null && gameObject.activeSelf)
        {
            OnDialogDismissed(m_messageInstance);
        }

        m_messageInstance++;
        m_textfield.text = text;

        Sprite portraitSprite = null;
        // The first entry with a matching name wins. If no entry matches, the portrait is cleared.
        for (int i = 0; i < m_portraitEntries.Length; i++)
        {
            if (m_portraitEntries[i].PortraitName == portrait)
            {
                portraitSprite = m_portraitEntries[i].PortraitSprite;
                break;
            }
        }
        m_portrait.sprite = portraitSprite;

        // An out-of-range zone leaves the panel where it was.
        if (zone >= 0 && zone < m_zones.Length)
        {
            m_movablePanel.anchorMin = m_zones[zone].AnchorMin;
            m_movablePanel.anchorMax = m_zones[zone].AnchorMax;
            m_movablePanel.pivot = m_zones[zone].Pivot;
        }

        gameObject.SetActive(true);

        return m_messageInstance;
    }

    public void OnButtonDismiss()
    {
        Dismiss(m_messageInstance);
    }

    public void Dismiss(int messageInstance)
    {
        if (messageInstance == m_messageInstance)
        {
            // Advancing the counter here turns any repeat Dismiss with the same number into a
            // no-op.
            m_messageInstance++;
            gameObject.SetActive(false);

            if (OnDialogDismissed != null)
            {
                OnDialogDismissed(messageInstance);
            }
        }
    }
}
