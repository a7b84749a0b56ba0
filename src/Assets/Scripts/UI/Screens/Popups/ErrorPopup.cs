/*
 * Shows an error title, reason and search id. On back or okay it runs a named next state, advances
 * the shell to its next state, or calls a retry callback.
 */
using UnityEngine;
using TMPro;

public class ErrorPopup : BaseShellScreen
{
	/// <summary>
	/// Sentinel value for nextState meaning "advance the shell" rather than run a state by that
	/// name.
	/// </summary>
	public const string NEXT_STATE = "_nextState***";
	
	[SerializeField]
	private TextMeshProUGUI m_searchIdText;
	[SerializeField]
	private TextMeshProUGUI m_title;
	[SerializeField]
	private TextMeshProUGUI m_failReasonText;
	
	protected string m_nextState;
	protected System.Action<bool> m_retryFunction;
	
	public override void Initialize (StateParameters parameters)
	{
		base.Initialize (parameters);
		ErrorPopupParameters epp = parameters as ErrorPopupParameters;
		if(epp != null)
		{
			if(m_searchIdText != null)
			{
				m_searchIdText.text = string.Format(Localization.Instance.Get("strSearchHeaderId"), epp.searchId);
			}
			// The prefab's title is kept when the parameters give none.
			if(!string.IsNullOrEmpty(epp.title) && m_title != null)
			{
				m_title.text = epp.title;
			}
			m_failReasonText.text = epp.failReason;
			m_nextState = epp.nextState;
			m_retryFunction = epp.retryFunction;
		}
	}	
	
	public override void ActionKey(string key)
	{
		if(key == "OkayButton")
		{
			// Okay is handled exactly like back.
			key = "ButtonBack";
		}
		
		if(key == "ButtonBack")
		{
			// go to a different state
			if(!string.IsNullOrEmpty(m_nextState))
			{
				if(m_nextState == NEXT_STATE)
				{
					m_shellRoot.GoToNextState();
				}
				else
				{
					StateBehavior.RunState(m_nextState);
				}
				return;
			}
				
			// try to retry
			else if(m_retryFunction != null)
			{
				m_retryFunction(false);
			}
		}
		base.ActionKey(key);
	}
}
