/*
 * Displays one crystal pack in the store. Setting NumberOfCrystals, MarketItem, IsDeal and
 * TimeDealEnd writes the localized title, price, deal styling and time-left label straight into
 * the UI. OnMenuItemSelected forwards a tap to OnMenuClicked subscribers with the item itself.
 * Cleanup drops those subscribers and the market item before the item is reused.
 */
using UnityEngine;
using TMPro;
using System;
using UnityEngine.UI;
using Soomla.Store;

public class CrystalStoreItem : MonoBehaviour {
#pragma warning disable 0649
	[SerializeField]
	private TextMeshProUGUI m_title;

	[SerializeField]
	private TextMeshProUGUI m_price;

	[SerializeField]
	private Image m_menuItemBase;

	[SerializeField]
	private Sprite m_normalBgSprite;

	[SerializeField]
	private Sprite m_specialBgSprite;

	[SerializeField]
	private GameObject m_dealText;

	[SerializeField]
	private TextMeshProUGUI m_dealTimeLeft;

	[SerializeField]
	private string m_priceString;

	[SerializeField]
	private Color m_normalTitleColor = Color.white;

	[SerializeField]
	private Color m_specialTitleColor = Color.yellow;
#pragma warning restore 0649

	public delegate void MenuEvent(CrystalStoreItem csi);
	/// <summary>
	/// Raised by OnMenuItemSelected; CrystalStoreScreen subscribes its purchase handler here.
	/// </summary>
	public event MenuEvent OnMenuClicked;

	private bool m_isDeal;
	public bool IsDeal {
		get { return m_isDeal; }
		// Each assignment restyles the item. The deal label, timer and background are optional,
		// but m_price and m_title must be assigned.
		set {
			m_isDeal = value;

			if (m_dealText != null) {
				m_dealText.SetActive(value);
			}
			if (m_dealTimeLeft != null) {
				m_dealTimeLeft.gameObject.SetActive(value);
			}

			if (value) {
				m_price.fontStyle = FontStyles.Bold;
				if (m_menuItemBase != null) {
					m_menuItemBase.sprite = m_specialBgSprite;
				}
				m_title.color = m_specialTitleColor;
			} else {
				m_price.fontStyle = FontStyles.Normal;
				if (m_menuItemBase != null) {
					m_menuItemBase.sprite = m_normalBgSprite;
				}
				m_title.color = m_normalTitleColor;
			}
		}
	}

	public string Title {
		get { return m_title.text; }
		set { m_title.text = value; }
	}

	private long m_numberOfCrystals;
	public long NumberOfCrystals {
		get { return m_numberOfCrystals; }
		set {
			m_numberOfCrystals = value;
			// Only exactly 1 uses the singular key; 0 or 500 use the plural key, with the count as
			// {0}.
			Title = string.Format(Localization.Instance.Get(m_numberOfCrystals == 1 ? "strCrystalStoreItemTitleSingle" : "strCrystalStoreItemTitleMultiple"), m_numberOfCrystals);
		}
	}

	public string Price {
		get { return m_price.text; }
		// The value fills {0} of m_priceString's format, or of the default price key when that
		// field is null or empty.
		set { m_price.text = string.Format(Localization.Instance.Get(string.IsNullOrEmpty(m_priceString) ? "strCrystalStoreItemPrice" : m_priceString), value); }
	}

	private DateTime m_timeDealEnd;
	public DateTime TimeDealEnd {
		get { return m_timeDealEnd; }
		set {
			m_timeDealEnd = value;
			if (m_dealTimeLeft != null) {
				// Time left is measured once against UtcNow at assignment. The end time is
				// therefore expected in UTC, and the label doesn't count down by itself.
				TimeSpan timeLeft = m_timeDealEnd.Subtract(DateTime.UtcNow);
				m_dealTimeLeft.text = GameUtil.ConvertTime(Localization.Instance.Get("strCrystalStoreTimeLeft"), (float)timeLeft.TotalSeconds, true);
			}
		}
	}

	private MarketItem m_marketItem;
	public MarketItem MarketItem {
		get { return m_marketItem; }
		set {
			m_marketItem = value;
			// Resetting first means a null item shows the format with an empty price instead of
			// the previous one.
			Price = string.Empty;
			if (value != null) {
				Debug.Log("MarketItem: " + value.ProductId + " price: " + value.MarketPriceAndCurrency);
				Price = value.MarketPriceAndCurrency;
			}
		}
	}

	private string m_packId;
	public string PackId {
		get { return m_packId; }
		set { m_packId = value; }
	}

	public void OnMenuItemSelected() {
		if (OnMenuClicked != null) {
			OnMenuClicked(this);
		}
	}

	/// <summary>
	/// Clearing subscribers keeps a reused item from calling the handlers of an earlier screen.
	/// </summary>
	public void Cleanup() {
		OnMenuClicked = null;
		m_marketItem = null;
	}
}
