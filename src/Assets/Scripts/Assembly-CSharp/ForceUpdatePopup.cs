/*
 * Blocks play until the player updates: the back key quits the application without reaching the
 * base handler, while Okay opens the URL from the parameters and then passes the key to the base
 * handler.
 */
using UnityEngine;
using UnityEngine.UI;

public class ForceUpdatePopup : BaseShellScreen {

	private string	m_updateUrl;

	public override void Initialize(StateParameters parameters) {

		base.Initialize(parameters);

		ForceUpdatePopupParameters fupp = parameters as ForceUpdatePopupParameters;
		if (fupp != null) {
			m_updateUrl			= fupp.updateUrl;
		}
	}

	public override void ActionKey(string key) {

		if (key == "ButtonBack") {

			Application.Quit();
			return;

		} else if (key == "OkayButton") {

			Application.OpenURL(m_updateUrl);
		}

		base.ActionKey(key);
	}
}

public class ForceUpdatePopupParameters : StateParameters{
	public string	updateUrl;
}
