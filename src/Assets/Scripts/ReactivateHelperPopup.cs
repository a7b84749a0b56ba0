/*
 * Popup shown for a helper friend who is not active, in one of two modes. In Cooldown mode it
 * shows a countdown and an OK button. In Inactive mode it shows how long the friend has been
 * inactive and offers Send and Cancel, with Send disabled while pokes to this friend are still
 * blacklisted. Initialize sets the friend id before the State setter runs, because the Inactive
 * branch queries the blacklist with it, and sets State before TimeSinceActive, because that setter
 * picks its label from the current state. Send shows a loading popup, sends the poke, removes the
 * loading popup and closes this one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class ReactivateHelperPopup : BaseShellScreen
{
    [SerializeField]
    private TextMeshProUGUI m_headerText;
    public string HeaderText
    {
        get { return m_headerText.text; }
        set { m_headerText.text = value; }
    }

    [SerializeField]
    private TextMeshProUGUI m_bodyText;
    public string BodyText
    {
        get { return m_bodyText.text; }
        set { m_bodyText.text = value; }
    }

    [SerializeField]
    private TextMeshProUGUI m_helperName;
    public string HelperName
    {
        get { return m_helperName.text; }
        set { m_helperName.text = value; }
    }

    [SerializeField] 
    private OkraButton m_cancelButton;
    [SerializeField] 
    private OkraButton m_okButton;
    [SerializeField] 
    private OkraButton m_sendButton;

    [SerializeField] 
    private TextMeshProUGUI m_requestTimer;
    public string RequestTimer
    {
        get { return m_requestTimer.text; }
        set { m_requestTimer.text = value; }
    }

    [SerializeField]
    private RectTransform m_inactiveParent;
    [SerializeField]
    private TextMeshProUGUI m_inactiveTime;
    public string InactiveTime
    {
        get { return m_inactiveTime.text; }
        set { m_inactiveTime.text = value; }
    }

    [SerializeField]
    private RectTransform m_cooldownParent;

    [SerializeField]
    private TextMeshProUGUI m_cooldownText;

    [SerializeField]
    private UnitCardController m_unitCard;

    private FriendListItemController.FriendState m_state = FriendListItemController.FriendState.Inactive;
    public FriendListItemController.FriendState State
    {
        get { return m_state; }
        set 
        {
            // An Active value is logged and ignored, leaving the previous state and layout
            // unchanged.
            if (value == FriendListItemController.FriendState.Active)
            {
                Debug.LogError("Invalid state (" + value + ") set for ReactivateHelperPopup");
                return;
            }

            m_state = value;
            switch (value)
            {
                case FriendListItemController.FriendState.Cooldown:
                    m_okButton.gameObject.SetActive(true);
                    m_sendButton.gameObject.SetActive(false);
                    m_cancelButton.gameObject.SetActive(false);

                    m_cooldownParent.gameObject.SetActive(true);
                    m_inactiveParent.gameObject.SetActive(false);

                    m_requestTimer.gameObject.SetActive(true);

                    BodyText = Localization.Instance.Get("strFriendCooldownBody");
                    break;

                case FriendListItemController.FriendState.Inactive:
                    m_okButton.gameObject.SetActive(false);
                    m_sendButton.gameObject.SetActive(true);
                    m_cancelButton.gameObject.SetActive(true);

                    m_cooldownParent.gameObject.SetActive(false);
                    m_inactiveParent.gameObject.SetActive(true);

                    m_requestTimer.gameObject.SetActive(false);

                    // A positive time left means this friend is still blacklisted, so the body
                    // shows the remaining time and Send stays disabled.
                    TimeSpan pokeStateTimeLeft = PokeMaster.Instance.BlacklistTimeLeft(m_friendId);
                    bool isOnGlobalCooldown = pokeStateTimeLeft > TimeSpan.Zero;
                    if (isOnGlobalCooldown)
                    {
                        BodyText = GameUtil.ConvertTime(Localization.Instance.Get("strFriendInactiveSentBody"), 
                            (float)pokeStateTimeLeft.TotalSeconds, true);
                        m_sendButton.interactable = false;
                    } 
                    else 
                    {
                        // Otherwise the body is formatted with the full configured cooldown,
                        // converted from minutes to seconds, so 60 minutes gives 3600.
                        BodyText = GameUtil.ConvertTime(Localization.Instance.Get("strFriendInactiveBody"),
                            GameConstants.PokeBlacklistCooldownMinutes * 60f, true);
                    }
                    break;
            }

            m_cooldownText.ForceMeshUpdate();
        }
    }

    private float m_timeSinceActive = 0;
    public float TimeSinceActive
    {
        get { return m_timeSinceActive; }
        set
        {
            m_timeSinceActive = value;
            // Cooldown writes the value into the request timer and Inactive into the inactive-time
            // label.
            switch (m_state)
            {
                case FriendListItemController.FriendState.Cooldown:
                    RequestTimer = GameUtil.ConvertTime(Localization.Instance.Get("strFriendCooldownLeft"), m_timeSinceActive, false);
                    break;

                case FriendListItemController.FriendState.Inactive:
                    InactiveTime = GameUtil.ConvertTime(Localization.Instance.Get("strFriendInactive"), m_timeSinceActive, false);
                    break;
            }
        }
    }

    private string m_friendId;

    public override void Initialize(StateParameters parameters)
    {
        base.Initialize(parameters);

        ReactivateHelperPopupParameters rhpp = parameters as ReactivateHelperPopupParameters;
        m_friendId = rhpp.friendId;

        State = rhpp.state;
        TimeSinceActive = rhpp.timeSinceActive;
        HelperName = rhpp.friendName;
        m_unitCard.InventoryUnitData = rhpp.unitData;
    }

    public override void ActionKey(string key)
    {
        // OK re-enters ActionKey as ButtonBack and returns, so the base class sees a single back
        // action.
        if (key == "OkButton")
        {
            ActionKey("ButtonBack");
            return;
        }
        else if (key == "SendButton")
        {
            // The coroutine runs on the shell root, so it keeps running even if this popup's
            // object is disabled; the base class still receives SendButton afterwards.
            m_shellRoot.StartCoroutine(SendPoke());
        }

        base.ActionKey(key);
    }

    System.Collections.IEnumerator SendPoke()
    {
        LoadingServerPopupParameters lspp = new LoadingServerPopupParameters();
        lspp.allowCancel = false;
        lspp.loadingBody = Localization.Instance.Get("strLoadingRequestHelp");
        StateBehavior.RunState("loadingServerPopup", lspp);

        // The request and a half-second wait run together, so the loading popup stays up for at
        // least 0.5 s and until the poke finishes.
        var poke = m_shellRoot.StartCoroutine(PokeMaster.Instance.SendPoke(m_friendId));
        yield return new WaitForSeconds(0.5f);
        yield return poke;

        // Pops the top state, expected to be the loading popup run above, before closing this
        // popup.
        StateBehavior.RemoveTopState();

        ActionKey("ButtonBack");
    }
}

public class ReactivateHelperPopupParameters : StateParameters
{
    public FriendListItemController.FriendState state;
    public float timeSinceActive;
    public InventoryUnitDataDB unitData;
    public string friendName;

    public string friendId;
}
