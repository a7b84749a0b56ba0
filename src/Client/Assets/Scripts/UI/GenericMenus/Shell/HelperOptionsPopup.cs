/*
 * Shows a helper's name, player code, level and unit in a popup, and offers details, removal and
 * reactivation actions. Initialize copies every shown value from the FriendListItemController
 * passed in HelperOptionsPopupParameters. It builds a stats card only when the helper has a unit,
 * and enables removal only when a remove delegate was supplied. Setting State to Inactive checks
 * how long the helper stays blacklisted and disables the request button while time remains. That
 * check is repeated on restore, and again when this popup is back on top after the reactivate
 * flow.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class HelperOptionsPopup : BaseShellScreen {
  private FriendListItemController.FriendState m_state = FriendListItemController.FriendState.Inactive;
  private Action<FriendListItemController> m_removeFriendDelegate;

  [SerializeField]
  private TMPro.TextMeshProUGUI m_friendName;
  [SerializeField]
  private TMPro.TextMeshProUGUI m_friendId;
  [SerializeField]
  private TMPro.TextMeshProUGUI m_friendLevelText;
  [SerializeField]
  private TMPro.TextMeshProUGUI m_unitNameText;
  [SerializeField]
  private UnitCardController m_unitCard;
  [SerializeField]
  private OkraButton m_requestButton;
  [SerializeField]
  private OkraButton m_removeFriendButton;

  private FriendListItemController m_friendListItem;
  private UnitMetaData m_umd;
  private UnitStatsCard m_usc;
  private float m_timeSinceActive;
  private bool m_checkForRequestBlacklist;
  
  public FriendListItemController.FriendState State
  {
    get { return m_state; }
    set
    {
      // Active and the enum's default value are ignored and leave the stored state unchanged.
      if (value == FriendListItemController.FriendState.Active || value == default(FriendListItemController.FriendState))
      {
        return;
      }

      m_state = value;
      switch (value)
      {
        case FriendListItemController.FriendState.Cooldown:
          break;
        case FriendListItemController.FriendState.Inactive:
          // Example: 30 seconds of blacklist time left disables the request button, while zero
          // time left enables it.
          TimeSpan blacklistTimeLeft = PokeMaster.Instance.BlacklistTimeLeft(m_friendListItem.HelperData.PlayerId);
          bool blacklistedCooldownCheck = blacklistTimeLeft > TimeSpan.Zero;
          m_requestButton.interactable = !blacklistedCooldownCheck;
          break;
      }
    }
  }

  public float TimeSinceActive
  {
    get { return m_timeSinceActive; }
    set
    {
      m_timeSinceActive = value;
      switch (m_state)
      {
        case FriendListItemController.FriendState.Cooldown:
          break;
        case FriendListItemController.FriendState.Inactive:
          break;
      }
    }
  }

  public override void Initialize( StateParameters parameters ) {
    base.Initialize( parameters );
    
    // The parameters must be HelperOptionsPopupParameters; otherwise the as-cast yields null and
    // the next field access fails.
    HelperOptionsPopupParameters hopp = parameters as HelperOptionsPopupParameters;
    m_checkForRequestBlacklist = false;
    m_friendListItem = hopp.friendListItem;
    PlayerDataDB playerData = GameMaster.Instance.LocalPlayerData;

    Debug.Log( "playerData: " + playerData );
    m_friendName.text = m_friendListItem.HelperData.DisplayName;
    m_friendId.text = string.Format( Localization.Instance.Get( "strUnitOptionsPlayerId" ), m_friendListItem.HelperData.PlayerCode );
    m_friendLevelText.text = string.Format(Localization.Instance.Get( "strUnitOptionsPlayerLevel" ), m_friendListItem.HelperData.PlayerLevel );
    State = m_friendListItem.State;
    TimeSinceActive = m_friendListItem.TimeSinceActive;
    m_unitCard.InventoryUnitData = m_friendListItem.InventoryUnitData;
    // Without inventory unit data, m_umd, m_usc and the unit name text keep their previous values,
    // and the Details action uses those.
    if (m_friendListItem.InventoryUnitData != null)
    {
      m_umd = DataLibrary.Instance.GetUnitMeta( m_friendListItem.InventoryUnitData.UnitMetaId );
      m_usc = m_umd.CreateStatsCardByUnitLevel( m_friendListItem.InventoryUnitData.Level );
      m_usc.Shiny = m_friendListItem.InventoryUnitData.IsFoil;
      m_usc.Traits.AddRange( m_friendListItem.InventoryUnitData.Traits );
      m_unitNameText.text = Localization.Instance.Get( m_umd.StrDisplayName );
    }

    m_removeFriendDelegate = hopp.removeFriendDelegate;
    if ( m_removeFriendButton != null )
    {
      // Remove is offered only when the caller supplied a delegate to run.
      m_removeFriendButton.interactable = (m_removeFriendDelegate != null);
    }
  }
  public override void ActionKey(string key)
  {
    // Ok and Cancel both reach the base handler as ButtonBack.
    if (key == "OkButton")
    {
      key = "ButtonBack";
    }
    else if (key == "CancelButton")
    {
      key = "ButtonBack";
    }
    else if (key == "DetailsButton")
    {
      DetailsCardParameters detailsCardParameters = new DetailsCardParameters();
      detailsCardParameters.metaData = m_umd;
      detailsCardParameters.statsCard = m_usc;
      detailsCardParameters.ignoreFirstTouch = false;
      StateBehavior.RunState("detailsCard", detailsCardParameters);
      // Details returns without calling base.ActionKey, while Remove and Reactivate open their
      // state and still pass their key on.
      return;
    }
    else if (key == "RemoveButton")
    {
      HelperOptionsPopupParameters parameters = new HelperOptionsPopupParameters();
      parameters.friendListItem = m_friendListItem;
      parameters.removeFriendDelegate = m_removeFriendDelegate;
      StateBehavior.RunState("removeFriendPopup", parameters);
    }
    else if (key == "ReactivateButton")
    {
      // Makes Update re-apply State once this popup is back on top, which refreshes the blacklist
      // check.
      m_checkForRequestBlacklist = true;
      ReactivateHelperPopupParameters parameters = new ReactivateHelperPopupParameters();
      parameters.state = m_state;
      parameters.timeSinceActive = m_timeSinceActive;
      parameters.unitData = m_friendListItem.InventoryUnitData;
      parameters.friendName = m_friendListItem.HelperData.DisplayName;
      parameters.friendId = m_friendListItem.HelperData.PlayerId;
      StateBehavior.RunState("reactivateHelper", parameters);
    }
    base.ActionKey(key);
  }
  protected override void Update()
  {
    base.Update();
    if (m_checkForRequestBlacklist && m_shellRoot.TopScreen == this)
    {
      m_checkForRequestBlacklist = false;
      State = m_state;
    }
  }
  
  private IEnumerator BaseTransitionHelper(string transitionName)
  {
    return base.DoTransitionAnimationMain( transitionName );
  }
  
  protected override IEnumerator DoTransitionAnimationMain( string transitionName )
  {
    if (transitionName == "DoIntroRestore")
    {
      // Re-applying the stored state on restore repeats the blacklist check before the base
      // animation runs.
      State = m_state;
    }
    
    yield return StartCoroutine( BaseTransitionHelper( transitionName ) );
  }
}

/// <summary>
/// friendListItem supplies every shown value. removeFriendDelegate may be null, which disables the
/// remove button, and it is passed to removeFriendPopup unchanged.
/// </summary>
public class HelperOptionsPopupParameters : StateParameters
{
  public FriendListItemController friendListItem;
  public Action<FriendListItemController> removeFriendDelegate;
}
