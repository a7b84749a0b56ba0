/*
 * Shows a notice with a details text and lets a coroutine wait for it. CreateAndShowFirstLogin
 * builds and configures the popup, queues a popup state with the manager, then polls the shared
 * output each frame until it is marked finished, which OnOk does before advancing the queue.
 */
using System.Collections;
using UnityEngine;

public class FirstLoginPopup : PopupBase 
{
	[SerializeField]
	private TextLabel m_detailsLabel;
    private SimplePopupOutput m_output;

	public FirstLoginPopup()
		: base()
	{
		
	}

	public void Configure(string details, SimplePopupOutput output)
    {
        m_output = output;
        m_detailsLabel.Text = details;
    }

    void OnOk()
    {
        if(m_output != null)
        {
            m_output.Confirmed = true;
            m_output.Finished = true;
        }
        PopupManager.Instance.AdvancePopup();
    }

    public static IEnumerator CreateAndShowFirstLogin(string details, SimplePopupOutput output)
    {
        // A fresh output is made when none is given, so the wait loop below always has a flag to
        // poll.
        if (output == null)
        {
            output = new SimplePopupOutput();
        }

		FirstLoginPopup popup = PopupBase.CreatePopup<FirstLoginPopup>("FirstLoginPopup");
		popup.Configure(details, output);

        PopupManager.Instance.EnqueuePopup("firstLoginPopup", null);

        while (!output.Finished)
        {
            yield return null;
        }
    }
}
