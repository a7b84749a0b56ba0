/*
 * The screen fills the unit card and a localized name from its CardUnveilParameters. Continue,
 * pressed or fired by the timer, removes it through RemoveTopState. The stored callback then fires
 * once, from OnTransitionOutFinished.
 */
using System.Collections;
using TMPro;
using UnityEngine;

/*
 * CardUnveil
 *    Shows a newly won unit's card; continuing (or, with autoContinue, a moment later) closes it and tells the caller.
 */
public class CardUnveil : BaseShellScreen
{
	private const float AutoContinueSeconds = 2.0f;

	[SerializeField]
	private UnitCardController m_unitCard;
	[SerializeField]
	private TextMeshProUGUI m_unitName;

	private System.Action m_cardUnveilFinished;

	public override void Initialize(StateParameters parameters)
	{
		base.Initialize(parameters);
		CardUnveilParameters cup = parameters as CardUnveilParameters;
		if (cup == null)
		{
			// Without CardUnveilParameters nothing is filled in and no callback is kept.
			return;
		}
		m_cardUnveilFinished = cup.cardUnveilFinished;
		m_unitCard.InventoryUnitData = cup.inventoryUnitData;
		UnitMetaData meta = DataLibrary.Instance.GetUnitMeta(cup.inventoryUnitData.UnitMetaId);
		// Falls back to the raw meta id when no unit meta is loaded for it.
		m_unitName.text = meta == null ? cup.inventoryUnitData.UnitMetaId : Localization.Instance.Get(meta.StrDisplayName);
		if (cup.autoContinue)
		{
			StartCoroutine(AutoContinue());
		}
	}

	private IEnumerator AutoContinue()
	{
		yield return new WaitForSeconds(AutoContinueSeconds);
		// Goes through the same path as pressing Continue.
		ActionKey("ButtonContinue");
	}

	public override void ActionKey(string key)
	{
		if (key == "ButtonContinue")
		{
			// RemoveTopState calls OnTransitionOutFinished(true) on the top screen straight away,
			// so the callback fires during this call.
			StateBehavior.RemoveTopState();
			return;
		}
		base.ActionKey(key);
	}

	public override void OnTransitionOutFinished(bool delete)
	{
		base.OnTransitionOutFinished(delete);
		if (m_cardUnveilFinished != null)
		{
			m_cardUnveilFinished();
			// Cleared so a later out-transition can't fire the callback a second time.
			m_cardUnveilFinished = null;
		}
	}
}
