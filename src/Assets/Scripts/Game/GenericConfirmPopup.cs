/*
 * Confirmation popup that fills its title and body from GenericConfirmPopupParameters and reports
 * the outcome through delegates. Okay calls the confirm delegate with true, then both Okay and
 * Cancel close the popup as ButtonBack; when the close transition ends, the second delegate is
 * called.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

public class GenericConfirmPopup : BaseShellScreen 
{
    [SerializeField]
    private TextMeshProUGUI m_titleField;

    [SerializeField]
    private TextMeshProUGUI m_bodyField;

    private Action<bool> m_confirmDelegate;
    private Action<bool> m_transitionOutFinishedDelegate;

    public override void Initialize(StateParameters parameters)
    {
        base.Initialize(parameters);
        GenericConfirmPopupParameters gcpp = parameters as GenericConfirmPopupParameters;
        if (gcpp != null) {
            m_confirmDelegate = gcpp.confirmDelegate;
            m_transitionOutFinishedDelegate = gcpp.transitionOutFinishedDelegate;

            // Empty or null text leaves the prefab's title and body unchanged.
            if (!String.IsNullOrEmpty(gcpp.TitleText)) {
                m_titleField.text = gcpp.TitleText;
            }

            if (!String.IsNullOrEmpty(gcpp.BodyText)) {
                m_bodyField.text = gcpp.BodyText;
            }
        }
    }

    public void OkayButton()
    {
        ActionKey("OkayButton");
    }

    public void BackButton()
    {
        ActionKey("ButtonBack");
    }

    public override void ActionKey(string key)
    {
        if (key == "CancelButton")
        {
            key = "ButtonBack";
        }
        else if (key == "OkayButton")
        {
            // Cancel never calls the confirm delegate; only Okay does, always with true.
            if (m_confirmDelegate != null) {
                m_confirmDelegate(true);   
            }
            key = "ButtonBack";
        }

        base.ActionKey(key);
    }

    public override void OnTransitionOutFinished(bool shouldDelete)
    {
        base.OnTransitionOutFinished(shouldDelete);
        if (m_transitionOutFinishedDelegate != null)
        {
            // Called with true whatever shouldDelete is.
            m_transitionOutFinishedDelegate(true);
        }
    }
}

public class GenericConfirmPopupParameters : StateParameters {
    public Action<bool> confirmDelegate;
    public Action<bool> transitionOutFinishedDelegate;
    public string TitleText;
    public string BodyText;
}
