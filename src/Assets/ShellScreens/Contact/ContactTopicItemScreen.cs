/*
 * Fills a contact topic screen from its state JSON. Entries injected through
 * GenericMenuScreenParameters are merged in first, then base initialization runs. After that, the
 * localized title and the optional question and answer are shown, with the scroll reset to the
 * top.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ContactTopicItemScreen : BaseShellScreen {
#pragma warning disable 0649
	[SerializeField]
	private TextMeshProUGUI m_contactTitle;

	[SerializeField]
	private TextMeshProUGUI m_contactQuestion;

	[SerializeField]
	private TextMeshProUGUI m_contactAnswer;

	[SerializeField]
	private ScrollRect m_scrollRect;

#pragma warning restore 0649
	public override void Initialize(StateParameters parameters) {
		if (parameters is GenericMenuScreenParameters) {
			GenericMenuScreenParameters gmsp = parameters as GenericMenuScreenParameters;
			// Injected entries overwrite existing keys of the same name. Merging them before
			// base.Initialize lets the base screen and the lookups below see them.
			if (gmsp.customStateJsonInjection != null) {
				foreach (string key in gmsp.customStateJsonInjection.Keys) {
					parameters.StateJsonData[key] = gmsp.customStateJsonInjection[key];	
				}
			}
		}

		base.Initialize(parameters);

		// "title" is read without a ContainsKey check, unlike question and answer, so the JSON is
		// expected to carry it.
		m_contactTitle.text = Localization.Instance.Get(parameters.StateJsonData["title"] as string);
		if (m_scrollRect != null) {
			m_scrollRect.verticalNormalizedPosition = 1;
		}

		if (parameters.StateJsonData.ContainsKey("question")) {
			m_contactQuestion.text = Localization.Instance.Get(parameters.StateJsonData["question"] as string);
		}
		if (parameters.StateJsonData.ContainsKey("answer")) {
			m_contactAnswer.text = Localization.Instance.Get(parameters.StateJsonData["answer"] as string);
		}

	}

	public override void ActionKey(string key) {
		if (key == "ContactButton") {

		}

		base.ActionKey(key);
	}
}
