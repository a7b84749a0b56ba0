/*
 * A popup with a description and either one OK button or No and Yes buttons, configured from
 * SimplePopupParameters when its state is initialized. Each button handler writes Finished and
 * Confirmed into the shared SimplePopupOutput, tells the PopupManager to advance and destroys the
 * popup. The two static coroutines instead run separate retry and error popup states. They bridge
 * those states' callbacks into the same output type and yield each frame until it is finished.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SimplePopup : PopupBase 
{
	public enum Style
	{
		Ok = 0,
		YesNo = 1
	}

    [SerializeField]
    private Text m_descriptionLabel;
    [SerializeField]
    private Text m_centerButtonLabel;
    [SerializeField]
    private Text m_leftButtonLabel;
    [SerializeField]
    private Text m_rightButtonLabel;

    [SerializeField]
    private Button m_centerButton;
    [SerializeField]
    private Button m_leftButton;
    [SerializeField]
    private Button m_rightButton;

	private SimplePopupOutput m_output;

    public SimplePopup()
        : base()
    {

    }

    /// <summary>
    /// Clears the output, so button presses before a matching Initialize write nothing and only
    /// advance the queue.
    /// </summary>
    protected override void Awake()
    {
        m_output = null;
    }

    void Start()
    {
    }

	public override void Initialize(StateParameters parameters)
	{
		base.Initialize(parameters);

		// Parameters of any other type, or a style other than Ok or YesNo, leave the buttons and
		// labels as the prefab set them.
		var spp = parameters as SimplePopupParameters;
		if(spp != null)
		{
			if(spp.Style == SimplePopup.Style.Ok)
			{
				ConfigureAsOk(spp.DescriptionText, spp.Output);
			} else if(spp.Style == SimplePopup.Style.YesNo)
			{
				ConfigureAsYesNo(spp.DescriptionText, spp.Output);
			}
		}
	}

    public static IEnumerator CreateAndShowYesNoPopup(string titleText, string descriptionText, SimplePopupOutput popupOutput)
    {
        if (popupOutput == null)
        {
            popupOutput = new SimplePopupOutput();
        }
 
        var rpp = new RetryPopupParameters();
        rpp.title = titleText;
        rpp.failReason = descriptionText;
        // The callback's argument becomes Confirmed, and setting Finished ends the wait loop below
        // on its next frame.
        rpp.retryFunction = delegate(bool retry)
        {
            popupOutput.Confirmed = retry;
            popupOutput.Finished = true;
        };

		StateBehavior.RunState("retryPopup", rpp);

        // Polls once per frame. If the callback never runs, this coroutine never ends.
        while (!popupOutput.Finished)
        {
            yield return null;
        }
    }

    public static IEnumerator CreateAndShowOkPopup(string titleText, string descriptionText, SimplePopupOutput popupOutput)
    {
        if (popupOutput == null)
        {
            popupOutput = new SimplePopupOutput();
        }

        var epp = new ErrorPopupParameters();
        epp.title = titleText;
        epp.failReason = descriptionText;
        // Same bridge as the yes/no variant, so Confirmed carries whatever flag the error popup
        // passes to the callback.
        epp.retryFunction = delegate(bool retry)
        {
            popupOutput.Confirmed = retry;
            popupOutput.Finished = true;
        };

        StateBehavior.RunState("errorPopup", epp);

        while (!popupOutput.Finished)
        {
            yield return null;
        }
    }

    private void ConfigureAsOk(string descriptionText, SimplePopupOutput output)
    {
        m_leftButton.gameObject.SetActive(false);
        m_centerButton.gameObject.SetActive(true);
        m_rightButton.gameObject.SetActive(false);

        m_descriptionLabel.text = descriptionText;
        m_centerButtonLabel.text = Localization.Instance.Get("strButtonOk");

        m_output = output;
    }

    private void ConfigureAsYesNo(string descriptionText, SimplePopupOutput output)
    {
        m_leftButton.gameObject.SetActive(true);
        m_centerButton.gameObject.SetActive(false);
        m_rightButton.gameObject.SetActive(true);

        m_descriptionLabel.text = descriptionText;
        m_leftButtonLabel.text = Localization.Instance.Get("strButtonNo");
        m_rightButtonLabel.text = Localization.Instance.Get("strButtonYes");

        m_output = output;
    }

    /// <summary>
    /// Each handler sets the output, advances the queue, then destroys this popup. The center and
    /// right buttons confirm and the left button declines. With a null output, only the queue
    /// advances.
    /// </summary>
    public void OnCenterButton()
    {
        if (m_output != null)
        {
            m_output.Finished = true;
            m_output.Confirmed = true;
        }

        PopupManager.Instance.AdvancePopup();
        GameObject.DestroyObject(this.gameObject);
    }

    public void OnLeftButton()
    {
        if (m_output != null)
        {
            m_output.Finished = true;
            m_output.Confirmed = false;
        }

        PopupManager.Instance.AdvancePopup();
        GameObject.DestroyObject(this.gameObject);
    }

    public void OnRightButton()
    {
        if (m_output != null)
        {
            m_output.Finished = true;
            m_output.Confirmed = true;
        }

        PopupManager.Instance.AdvancePopup();
        GameObject.DestroyObject(this.gameObject);
    }
}
