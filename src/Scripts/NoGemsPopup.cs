/*
 * Confirm popup shown when the player has too few gems. Its continue button opens the purchase
 * popup and passes along the caller's callback.
 */
using UnityEngine;
using System;

public class NoGemsPopup : GenericConfirmPopup
{
	private Action<bool> m_purchaseFinishedCallback = null;

	public override void Initialize(StateParameters parameters)
	{
		base.Initialize(parameters);

		NoGemsPopupParameters ngpp = parameters as NoGemsPopupParameters;
		if (ngpp != null)
		{
			m_purchaseFinishedCallback = ngpp.purchaseFinishedCallback;
		}
	}

	public override void ActionKey(string key)
	{
		// The base ActionKey still runs afterwards, for this key as well.
		if (key == "ButtonContinue")
		{
			CrystalStoreScreenParameters csp = new CrystalStoreScreenParameters();

			csp.purchaseFinishedCallback = m_purchaseFinishedCallback;

			StateBehavior.RunState("purchasePopup", csp);
		}
		
		base.ActionKey(key);
	}
}

public class NoGemsPopupParameters : GenericConfirmPopupParameters
{
	public Action<bool> purchaseFinishedCallback;
}
