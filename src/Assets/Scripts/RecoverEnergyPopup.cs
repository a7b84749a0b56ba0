/*
 * Offers to refill energy for gems using the store item named by RESTORE_ENERGY_STORE_ITEM.
 * Initialize reads an optional title key and a body format key from the state's JSON data and
 * looks up the store item. The body is formatted with the item's gem cost and the player's gem
 * balance, and it is rebuilt whenever the DoIntroRestore transition plays. The buy buttons check
 * energy and gems before starting DoTransaction on the shell root, which shows a loading popup,
 * sends the purchase and then shows a feedback popup or an error.
 */
using System;
using UnityEngine;
using System.Collections;
using TMPro;

public class RecoverEnergyPopup : BaseShellScreen
{
	public const string RESTORE_ENERGY_STORE_ITEM = "restoreEnergyFull";

    [SerializeField]
    private TextMeshProUGUI m_title;
    [SerializeField]
    private TextMeshProUGUI m_body;

    private StoreItem m_energyStoreItem;

    /// <summary>
    /// Localized format string in which {0} is the refill's gem cost and {1} the player's current
    /// gems.
    /// </summary>
    private string m_bodyString = string.Empty;

    public RecoverEnergyPopup()
    {

    }

    public override void Initialize( StateParameters parameters )
    {
        base.Initialize( parameters );
        if( parameters.StateJsonData.ContainsKey("title") )
        {
            m_title.text = Localization.Instance.Get(parameters.StateJsonData["title"] as string);
        }

        m_bodyString = Localization.Instance.Get(JSONUtil.GetStringFromJSON(parameters.StateJsonData, "body", string.Empty));
        m_energyStoreItem = DataLibrary.Instance.GetStoreItem(RESTORE_ENERGY_STORE_ITEM);

        UpdateBody();
    }

    protected override IEnumerator DoTransitionAnimationMain( string transitionName )
    {
        if(transitionName == "DoIntroRestore")
        {
            UpdateBody();
        }
        
        yield return StartCoroutine(base.DoTransitionAnimationMain( transitionName ));
    }

    private void UpdateBody()
    {
        Debug.Log("updating body with gems available: " + GameMaster.Instance.LocalPlayerData.Stats.Gems);
        m_body.text = string.Format(m_bodyString, m_energyStoreItem.Cost.Gems, GameMaster.Instance.LocalPlayerData.Stats.Gems);
    }

    public override void ActionKey( string key )
    {
		if( key == "CancelButton" || key == "CloseButton" )
		{
			key = "ButtonBack";
		}
		else if( key == "OkayButton" || key == "BuyEnergyButton" )
        {

            PlayerDataDB playerData = GameMaster.Instance.LocalPlayerData;
            DateTime currentTime = DateTime.UtcNow;
            float currentEnergy = playerData.GetCurrentEnergy(currentTime);

            // Example: at 40 of 40 energy the energy-full error shows and nothing is spent; at 30
            // of 40 with fewer gems than the cost, the insufficient-gems popup opens instead.
            if(currentEnergy >= playerData.MaxEnergy)
            {
                ErrorPopupParameters epp = new ErrorPopupParameters();
                epp.title = Localization.Instance.Get("strErrorEnergyFullTitle");
                epp.failReason = Localization.Instance.Get("strErrorEnergyFullBody");
                StateBehavior.RunState("errorPopupNoPush", epp);
            }
            else if(playerData.Stats.Gems < m_energyStoreItem.Cost.Gems)
            {
                StateBehavior.RunState("insufficientGemsPopup");
            }
            else 
            {
                m_shellRoot.StartCoroutine( DoTransaction() );
            }
        }

        // Buy keys reach the base class unchanged after their checks; only cancel and close become
        // ButtonBack.
        base.ActionKey( key );
    }

    IEnumerator DoTransaction()
    {
        // Set before the request, left set on success and cleared only on failure.
        m_shellRoot.IgnoreEnergyChange = true;

        LoadingServerPopupParameters lspp = new LoadingServerPopupParameters();
        lspp.allowCancel = false;
        lspp.loadingBody = Localization.Instance.Get("strLoadingRecoverEnergy");
        StateBehavior.RunState("loadingServerPopup", lspp);

        TBuyStoreItem transaction = new TBuyStoreItem(m_energyStoreItem.ItemId);
        YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
        Coroutine netRequest = networkManager.SendRequest(transaction);

        // Waiting half a second alongside the request keeps the loading popup visible for at least
        // that long.
        yield return new WaitForSeconds(0.5f);
        yield return netRequest;

        StateBehavior.RemoveTopState();

        if(transaction.Success)
        {
            StateBehavior.RunState("energyFeedbackPopup");
        }
        else
        {
            m_shellRoot.IgnoreEnergyChange = false;
            ErrorPopupParameters epp = new ErrorPopupParameters();
            epp.title = Localization.Instance.Get("strErrorEnergyRefillErrorTitle");
            epp.failReason = string.Format( Localization.Instance.Get("strErrorEnergyRefillErrorBody"), transaction.ErrorCodeString );
            StateBehavior.RunState( "errorPopup", epp );
        }
    }
}
