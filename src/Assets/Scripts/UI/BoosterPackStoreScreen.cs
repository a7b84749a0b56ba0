/*
 * Shows the store for one booster pack type at a time, premium priced in gems or standard priced
 * in coins, and turns each pack option into a purchase button. ReInitPricing rebuilds the visible
 * panel from the pack data and rewires the buttons. It runs on Initialize, on the switch keys, and
 * again once this screen is back on top after a confirmation popup. PurchaseUnit checks inventory
 * capacity first, then the balance in the pack's currency, and only then opens a confirmation
 * popup. When capacity blocks a purchase, its arguments are kept in the m_last fields and replayed
 * after the inventory is expanded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class BoosterPackStoreScreen : BaseShellScreen
{
  #region inspector fields
  [SerializeField] private GameObject m_premiumParent;
  [SerializeField] private GameObject m_normalParent;

  [SerializeField] private TextMeshProUGUI m_premiumSpecialText;
  [SerializeField] private TextMeshProUGUI m_premiumSpecialTimer;
  [SerializeField] private RawImage m_premiumBgImage;
  [SerializeField] private BoosterItem m_premiumSingle;
  [SerializeField] private BoosterItem m_premiumMultiple;

  [SerializeField] private TextMeshProUGUI m_normalSpecialText;
  [SerializeField] private TextMeshProUGUI m_normalSpecialTimer;
  [SerializeField] private BoosterItem m_normalSingle;
  [SerializeField] private BoosterItem m_normalMultiple;
  #endregion

  #region class defs
  /// <summary>
  /// Serializable so the inspector can fill each option's title, cost label, button and button
  /// label as one group.
  /// </summary>
  [System.Serializable]
  class BoosterItem
  {
    public TextMeshProUGUI title;
    public TextMeshProUGUI cost;
    public OkraButton button;
    public TextMeshProUGUI buttonText;
  }
  #endregion

  #region member fields
  private BoosterPack m_premiumBoosterPack;
  private BoosterPack m_normalBoosterPack;
  private CardPortrait m_cardPortrait;

  /// <summary>
  /// Holds either "premiumPack" or "standardPack"; with any other value ReInitPricing changes
  /// nothing.
  /// </summary>
  private string m_activePackType = string.Empty;

  // To keep track in case we are capacity blocked
  private string m_lastPackId;
  private long m_lastCost;
  private int m_lastCount;

  /// <summary>
  /// Asset name of the loaded premium background; when it is non-empty the texture was requested
  /// and Cleanup must release it.
  /// </summary>
  private string m_bgImage;
  #endregion

  #region public
  protected override void Awake() {
    base.Awake();
  }

  public override void Initialize(StateParameters parameters) {
    base.Initialize(parameters);

    // Defaults to the premium pack when the state data has no "packType".
    m_activePackType = JSONUtil.GetStringFromJSON(parameters.StateJsonData, "packType", "premiumPack");
    ReInitPricing();
  }

  /// <summary>
  /// Only the branch for m_activePackType runs, so each call refreshes only one panel. Index 0 of
  /// PackCounts is the single option and index 1 the multiple option; any further entries are
  /// ignored. This can run many times on the same screen, which is why each button's listeners are
  /// cleared before the new one is added.
  /// </summary>
  private void ReInitPricing() {
    if (m_activePackType == "premiumPack") {
      m_premiumParent.SetActive(true);
      m_normalParent.SetActive(false);

      m_premiumBoosterPack = DataLibrary.Instance.GetBoosterPack("premiumPack");

      var p_specialInfo = m_premiumBoosterPack.SpecialInfo;
      var p_umd = DataLibrary.Instance.GetUnitMeta(p_specialInfo.UnitMetaId);
      if (p_umd != null) {
        m_premiumSpecialText.text = string.Format(Localization.Instance.Get("strBoosterPacksPremiumSpecialText"), Localization.Instance.Get(p_umd.StrDisplayName));
      }

      // Loads the background once per screen lifetime; later calls skip this until Cleanup
      // releases the asset and clears the name.
      if (string.IsNullOrEmpty(m_bgImage)) {
        m_bgImage = p_specialInfo.BgImage;
        GameMaster.Instance.CardLoader.StartCoroutine(ResourceObjects.LoadFromAssetBundleAsync(m_bgImage, ((element) => {
          Debug.Log("callback finished: " + element.Texture);
          var loadedTexture = element.Texture;
          if (loadedTexture != null) {
            m_premiumBgImage.texture = loadedTexture;
          }
        }), "expandedchapterart_"));
      }

      var p_span = p_specialInfo.EndTime.Subtract(DateTime.UtcNow);
      m_premiumSpecialTimer.text = GameUtil.ConvertTime(Localization.Instance.Get("strBoosterPacksPremiumSpecialTimer"), (float)p_span.TotalSeconds);

      var p_counts = m_premiumBoosterPack.PackCounts;
      for (int i = 0; i < p_counts.Count; i++) {
        int packCount = p_counts[i];
        // Price is the count times the per-pack gem cost: counts [1, 10] at 50 gems give 50 and
        // 500.
        long cost = packCount * m_premiumBoosterPack.Cost.Gems;

        if (i == 0) { // The 1 Unit option
          // If the first entry is not 1, the single button is not rewired and only a warning is
          // logged.
          if (packCount != 1) {
            Debug.LogWarning("premium pack count 0 isn't 1 pack (" + packCount + "... something might be wrong");
          } else {
            m_premiumSingle.cost.text = string.Format(Localization.Instance.Get("strBoosterPacksPremiumSingleCost"), cost);
            m_premiumSingle.buttonText.text = string.Format("{0:n0}", cost);
            // Each button's lambda captures the count and cost of its own option, so a click buys
            // what that button's label shows.
            long localCost = cost;
            int localCount = packCount;
            // Without clearing, every repricing would stack another handler, and one click would
            // start several purchases.
            m_premiumSingle.button.onClick.RemoveAllListeners();
            m_premiumSingle.button.onClick.AddListener(() => {
              PurchaseUnit("premiumPack", localCost, localCount);
            });
          }
        } else if (i == 1) { // The multiple units option
          m_premiumMultiple.title.text = string.Format(Localization.Instance.Get("strBoosterPacksPremiumMultipleTitle"), packCount);
          m_premiumMultiple.cost.text = string.Format(Localization.Instance.Get("strBoosterPacksPremiumMultipleCost"), packCount, cost);
          m_premiumMultiple.buttonText.text = string.Format("{0:n0}", cost);
          long localCost = cost;
          int localCount = packCount;
          m_premiumMultiple.button.onClick.RemoveAllListeners();
          m_premiumMultiple.button.onClick.AddListener(() => {
            PurchaseUnit("premiumPack", localCost, localCount);
          });
        }
      }
    } else if (m_activePackType == "standardPack") {
      m_premiumParent.SetActive(false);
      m_normalParent.SetActive(true);

      m_normalBoosterPack = DataLibrary.Instance.GetBoosterPack("standardPack");

      var n_specialInfo = m_normalBoosterPack.SpecialInfo;
      var n_umd = DataLibrary.Instance.GetUnitMeta(n_specialInfo.UnitMetaId);
      if (n_umd != null) {
        m_normalSpecialText.text = string.Format(Localization.Instance.Get("strBoosterPacksNormalSpecialText"), Localization.Instance.Get(n_umd.StrDisplayName));
      }

      var n_span = n_specialInfo.EndTime.Subtract(DateTime.UtcNow);
      m_normalSpecialTimer.text = GameUtil.ConvertTime(Localization.Instance.Get("strBoosterPacksNormalSpecialTimer"), (float)n_span.TotalSeconds);

      var n_counts = m_normalBoosterPack.PackCounts;
      for (int i = 0; i < n_counts.Count; i++) {
        int packCount = n_counts[i];
        // The multiple option offers as many packs as the coin balance covers, between 2 and the
        // configured count. With 730 coins, 100 per pack and a configured 10, it offers 7 for 700.
        // With 150 coins it still offers 2 for 200, which PurchaseUnit then turns away as
        // insufficient coins.
        if (i == 1 && m_normalBoosterPack.Cost.Coins > 0) {
          // Needs to be at least 2
          packCount = Mathf.Clamp((int)(GameMaster.Instance.LocalPlayerData.Stats.Coins / m_normalBoosterPack.Cost.Coins), 2, n_counts[i]);
        }
        long cost = packCount * m_normalBoosterPack.Cost.Coins;

        if (i == 0) { // The 1 Unit option
          if (packCount != 1) {
            Debug.LogWarning("normal pack count 0 isn't 1 pack (" + packCount + "... something might be wrong");
          } else {
            m_normalSingle.cost.text = string.Format(Localization.Instance.Get("strBoosterPacksNormalSingleCost"), cost);
            m_normalSingle.buttonText.text = string.Format("{0:n0}", cost);
            long localCost = cost;
            int localCount = packCount;
            m_normalSingle.button.onClick.RemoveAllListeners();
            m_normalSingle.button.onClick.AddListener(() => {
              PurchaseUnit("standardPack", localCost, localCount);
            });
          }
        } else if (i == 1) { // The multiple units option
          m_normalMultiple.title.text = string.Format(Localization.Instance.Get("strBoosterPacksNormalMultipleTitle"), packCount);
          m_normalMultiple.cost.text = string.Format(Localization.Instance.Get("strBoosterPacksNormalMultipleCost"), packCount, cost);
          m_normalMultiple.buttonText.text = string.Format("{0:n0}", cost);
          long localCost = cost;
          int localCount = packCount;
          m_normalMultiple.button.onClick.RemoveAllListeners();
          m_normalMultiple.button.onClick.AddListener(() => {
            PurchaseUnit("standardPack", localCost, localCount);
          });
        }
      }
    }
  }

  /// <summary>
  /// Checks run in order: inventory capacity, then coins for the standard pack or gems for the
  /// premium pack, then confirmation. Because capacity comes first, a full inventory is reported
  /// even when the balance is also short.
  /// </summary>
  private void PurchaseUnit(string packId, long cost, int count) {
    var isPremium = packId == "premiumPack";

    var data = GameMaster.Instance.LocalPlayerData;
    var isOverInventory = data.OverInventoryCapacity();
    if (isOverInventory) {
      // Over capacity, first retry flow
      m_lastPackId = packId;
      m_lastCost = cost;
      m_lastCount = count;

      var parameters = new CapacityReachedPopupParameters();
      // RetryPurchase is reached only through the capacity popup's expand route, which is the only
      // route that passes this callback on.
      parameters.expandFinishCallback = RetryPurchase;
      StateBehavior.RunState("capacityReachedPopup", parameters);
    } else if (!isPremium && cost > data.Stats.Coins) {
      var parameters = new ErrorPopupParameters();
      parameters.title = Localization.Instance.Get("strErrorInsufficientCoinsTitle");
      parameters.failReason = Localization.Instance.Get("strErrorInsufficientCoinsBody");
      StateBehavior.RunState("errorPopup", parameters);
    } else if (isPremium && cost > data.Stats.Gems) {
      // Go to buy some gems
      StateBehavior.RunState("insufficientGemsPopup");
    } else {
      var parameters = new ConfirmUnitPurchasePopupParameters();
      parameters.boosterPackId = packId;
      parameters.boosterPackCost = cost;
      parameters.boosterPackCount = count;
      StateBehavior.RunState(isPremium ? "premiumUnitPopup" : "basicUnitPopup", parameters);
      // Reprices once the confirmation popup is gone, since the standard multiple option depends
      // on the coin balance and a purchase may change it.
      StartCoroutine(DoReinitWhenPoppedBack());
    }
  }

  /// <summary>
  /// The bool from the expand flow is not used; the saved arguments are replayed instead.
  /// </summary>
  private void RetryPurchase(bool ignore) {
    m_shellRoot.StartCoroutine(DoCapacityCheck());
  }

  /// <summary>
  /// Waits until this screen is top again, plus one more frame, then replays the blocked purchase.
  /// The replay reruns the capacity check and may open the capacity popup again.
  /// </summary>
  IEnumerator DoCapacityCheck() {
    while (this != m_shellRoot.TopScreen) {
      yield return null;
    }
    yield return null;
    PurchaseUnit(m_lastPackId, m_lastCost, m_lastCount);
  }

  /// <summary>
  /// The frame wait comes before the check so the popup that was just run has a chance to become
  /// top. Otherwise the loop could end at once while this screen is still top.
  /// </summary>
  IEnumerator DoReinitWhenPoppedBack() {
    yield return null;
    while (this != m_shellRoot.TopScreen) {
      yield return null;
    }
    yield return null;
    ReInitPricing();
  }

  public override void ActionKey(string key) {
    if (key == "ButtonNormalSummonSwitch") {
      m_premiumParent.SetActive(false);
      m_normalParent.SetActive(true);
      m_activePackType = "standardPack";
      ReInitPricing();
    } else if (key == "ButtonPremiumSummonSwitch") {
      m_premiumParent.SetActive(true);
      m_normalParent.SetActive(false);
      m_activePackType = "premiumPack";
      ReInitPricing();
    }

    base.ActionKey(key);
  }
  #endregion

  #region private
  /// <summary>
  /// Releases the background asset and clears m_bgImage so the next ReInitPricing loads it again.
  /// Also removes all button listeners.
  /// </summary>
  protected override void Cleanup() {
    if (m_cardPortrait != null) {
      m_cardPortrait.Dispose();
      m_cardPortrait = null;
    }

    if (!string.IsNullOrEmpty(m_bgImage)) {
      ResourceObjects.ReleaseFromAssetBundle(m_bgImage);
      m_bgImage = null;
    }

    m_premiumSingle.button.onClick.RemoveAllListeners();
    m_premiumMultiple.button.onClick.RemoveAllListeners();

    m_normalSingle.button.onClick.RemoveAllListeners();
    m_normalMultiple.button.onClick.RemoveAllListeners();
  }
  #endregion
}
