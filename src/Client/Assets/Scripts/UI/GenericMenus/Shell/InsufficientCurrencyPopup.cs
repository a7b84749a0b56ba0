/*
 * Fills the title, body and confirm button from optional localized keys in the state JSON, leaving
 * any missing one unchanged.
 */
using UnityEngine;

public class InsufficientCurrencyPopup : BaseShellScreen
{	
	[SerializeField]
	private TMPro.TextMeshProUGUI m_title;
	[SerializeField]
	private TMPro.TextMeshProUGUI m_body;
	[SerializeField]
	private TMPro.TextMeshProUGUI m_confirmButtonText;
	
	public override void Initialize( StateParameters parameters ) {
		base.Initialize( parameters );
		
		string titleString;
		string bodyString;
		string confirmString;
		
		if( JSONUtil.TryGetStringFromJSON( parameters.StateJsonData, "title", out titleString ) ) {
			m_title.text = Localization.Instance.Get(titleString);
		}
		if( JSONUtil.TryGetStringFromJSON( parameters.StateJsonData, "body", out bodyString ) ) {
			m_body.text = Localization.Instance.Get(bodyString);
		}
		if ( JSONUtil.TryGetStringFromJSON( parameters.StateJsonData, "confirmButtonString", out confirmString ) ) {
			m_confirmButtonText.text = Localization.Instance.Get(confirmString);
		}
	}

	public void OkayButton ()
	{
		ActionKey ("OkayButton");
	}

	/// <summary>
	/// CloseButton becomes ButtonBack. Every other key, OkayButton included, first removes the top
	/// state and is then passed unchanged to the base handler.
	/// </summary>
	public override void ActionKey( string key ) {
		if( key == "CloseButton" ) {
			key = "ButtonBack";
		}
		else {			
			StateBehavior.RemoveTopState();
		}
		
		base.ActionKey( key );
	}
}
