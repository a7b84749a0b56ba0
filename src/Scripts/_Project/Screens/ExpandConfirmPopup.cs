/*
 * Shows a confirmation after inventory space has been expanded, reporting how much space was added
 * and the new maximum. Both of its buttons simply close it as a back action.
 */
using PlayerIOClient;
using UnityEngine;
using TMPro;

public class ExpandConfirmPopupParameters : StateParameters
{
	public uint inventorySpaceAdded;
}

public class ExpandConfirmPopup : BaseShellScreen
{
	[SerializeField]
	private TextMeshProUGUI m_body;
	
	public override void Initialize(StateParameters parameters)
	{
		base.Initialize(parameters);
		
		ExpandConfirmPopupParameters castParameters = parameters as ExpandConfirmPopupParameters;
		// Other parameter types leave the body text unchanged.
		if (castParameters != null)
		{ 
			PlayerDataDB localPlayerData = GameMaster.Instance.LocalPlayerData;
			// The total comes from the local player data as it stands when the popup opens, and
			// fills the second placeholder of the localized text after the added amount.
			uint newInventorySpace = localPlayerData.MaxInventorySpace;
			m_body.text = string.Format(
				Localization.Instance.Get("strInventoryExpandedBody"),
				castParameters.inventorySpaceAdded,
				newInventorySpace);
		}
	}
	
	public override void ActionKey(string key)
	{
		// Cancel and Okay both close the popup the same way, by passing "ButtonBack" to the base
		// handler.
		if (key == "CancelButton")
		{
			key = "ButtonBack";
		}
		else if (key == "OkayButton")
		{
			key = "ButtonBack";
		}
			
		base.ActionKey(key);
	}
}
