using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Give-up confirmation. Cancel ends the battle and goes to the menu. Continue and exit both close
/// the popup.
/// </summary>
public class GiveUpConfirmPopup : BaseShellScreen
{
	private BattleRewardsParameters m_brp;

	public override void Initialize(StateParameters parameters)
	{
		base.Initialize(parameters);

		BattleRewardsParameters brp = parameters as BattleRewardsParameters;
		if (brp != null)
		{
			m_brp = brp;
		}
	}


	// Receives navigation buttons
	public override void ActionKey(string key)
	{
		if (key == "ButtonContinue" || key == "ButtonExit")
		{
			// Remapped so that both buttons take the base back handling.
			key = "ButtonBack"; // backup if action key wasn't assigned correctly in prefab
		}
		else if (key == "ButtonCancel")
		{
			ShellRoot sr = LoadableSceneContent.GetLoadedScene<ShellRoot>();
			BattleRoot br = sr as BattleRoot;
			// Only a loaded BattleRoot scene ends the battle; otherwise the key is ignored.
			if (br != null)
			{
				string nextState = "menu";
				StartCoroutine(SendEndBattleTransaction(nextState));
			}
			return;
		}

		base.ActionKey(key);
	}

	/// <summary>
	/// Unlike the rewards screen, this has no tutorial path. A zero InstanceCode goes to nextState
	/// after the 0.5 s popup without any request.
	/// </summary>
	private System.Collections.IEnumerator SendEndBattleTransaction(string nextState)
	{
		var p = new LoadingServerPopupParameters();
		p.allowCancel = false;
		p.loadingBody = Localization.Instance.Get("strLoadingGiveUpBattle");
		StateBehavior.RunState("loadingServerPopup", p);

		List<string> events = new List<string>();
		events.Add("default");

		Debug.Log("end battle data give up: " + m_brp.InstanceCode + ", " + m_brp.Victory + ", " + events);

		if (m_brp.InstanceCode != 0)
		{
			//create the transaction
			TFinishBattle transaction = new TFinishBattle(m_brp.InstanceCode, m_brp.Victory, events);
			transaction.BattleTime = m_brp.Duration;

			//send the transaction to the server
			YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
			// The request overlaps the 0.5 s wait, which sets the popup's minimum display time.
			Coroutine netRequest = networkManager.SendRequest(transaction);

			// Wait a minimum amount of time to prevent popup flicker
			yield return new WaitForSeconds(0.5f);
			yield return netRequest;

			StateBehavior.RemoveTopState();

			//handle the status
			if (transaction.Success == true)
			{
				//now show up the defeat screen
				StateBehavior.RunState(nextState, m_brp);
			}
			else
			{
				ErrorPopupParameters epp = new ErrorPopupParameters();
				epp.title = Localization.Instance.Get("strErrorFinishBattleTitle");
				epp.failReason = string.Format(Localization.Instance.Get("strErrorFinishBattleBody"), transaction.ErrorCodeString);
				epp.nextState = "menu";
				StateBehavior.RunState("errorPopupGame", epp);
			}
		}
		else
		{
			// Wait a minimum amount of time to prevent popup flicker
			yield return new WaitForSeconds(0.5f);
			StateBehavior.RemoveTopState();

			//now show up the defeat screen
			StateBehavior.RunState(nextState, m_brp);
		}
	}
}
