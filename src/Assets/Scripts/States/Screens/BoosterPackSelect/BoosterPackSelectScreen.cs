/*
 * Shows the premium booster pack's featured unit and the time left on its special, and checks
 * inventory capacity once the screen has finished transitioning in. The check waits until this
 * screen is on top, then opens a capacity popup whose expand-finish callback starts the check
 * again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using TMPro;

public class BoosterPackSelectScreen : BaseShellScreen
{
	[SerializeField]
	private TextMeshProUGUI m_premiumSpecialText;

	[SerializeField]
	private TextMeshProUGUI m_premiumSpecialTimer;

	#region Unity Methods

	protected override void Awake()
	{
		base.Awake();
	}

	#endregion

	#region Public Methods

	public override void Initialize(StateParameters parameters)
	{
		base.Initialize(parameters);

		BoosterPack bp = DataLibrary.Instance.GetBoosterPack("premiumPack");

		BoosterPackSpecialInfo info = bp.SpecialInfo;

		UnitMetaData umd = DataLibrary.Instance.GetUnitMeta(info.UnitMetaId);

		if(umd != null)
		{
			// The featured unit's text is filled only when its metadata is found.
			m_premiumSpecialText.text = string.Format(Localization.Instance.Get("strBoosterPackSelectSpecialText"),
			                                          umd.Rarity, Localization.Instance.Get(umd.StrDisplayName));
		}

		// The remaining time is the end time minus the current UTC time; an end time in the past
		// gives ConvertTime a negative number of seconds.
		System.TimeSpan ts = info.EndTime.Subtract(System.DateTime.UtcNow);

		m_premiumSpecialTimer.text = GameUtil.ConvertTime(Localization.Instance.Get("strBoosterPackSelectSpecialTimer"),
		                                                          (float)ts.TotalSeconds, false);
	}

	#endregion


	public override void OnTransitionInFinished()
	{
		base.OnTransitionInFinished();

		CheckOverCapacity(true);
	}

	/// <summary>
	/// Waits frame by frame until this screen is the shell's top screen, then one frame more,
	/// before checking capacity.
	/// </summary>
	private IEnumerator DoCapacityCheck()
	{
		while(this != m_shellRoot.TopScreen)
		{
			yield return null;
		}

		yield return null;

		PlayerDataDB pd = GameMaster.Instance.LocalPlayerData;

		if(pd.OverInventoryCapacity())
		{
			CapacityReachedPopupParameters crpp = new CapacityReachedPopupParameters();
			crpp.expandFinishCallback = CheckOverCapacity;

			StateBehavior.RunState("capacityReachedPopup", crpp);
		}
	}

	/// <summary>
	/// The bool is not read; it lets this method serve as the popup's expandFinishCallback.
	/// </summary>
	private void CheckOverCapacity(bool ignore)
	{
		m_shellRoot.StartCoroutine(DoCapacityCheck());
	}
	
	/// <summary>
	/// ButtonSummon opens the booster store, and every key, including that one, is still passed to
	/// the base handler.
	/// </summary>
	public override void ActionKey(string key)
	{
		if(key == "ButtonSummon")
		{
			StateBehavior.RunState("boosterPackStore");
		}
		base.ActionKey(key);
	}

	#region Wrap Up/Tear Down

	protected override void Cleanup()
	{
	}

	#endregion
}
