using TMPro;
using UnityEngine;

/*
 * LoadingServerPopup
 *    Shown while a server request runs; the caller removes it with RemoveTopState when the request is done.
 */
public class LoadingServerPopup : BaseShellScreen
{
	[SerializeField]
	private TextMeshProUGUI m_loadingBody;

	private bool m_allowCancel;

	public override void Initialize(StateParameters parameters)
	{
		base.Initialize(parameters);
		LoadingServerPopupParameters lspp = parameters as LoadingServerPopupParameters;
		if (lspp != null)
		{
			m_allowCancel = lspp.allowCancel;
			m_loadingBody.text = lspp.loadingBody;
		}
		SetNoBack(!m_allowCancel);
	}
}
