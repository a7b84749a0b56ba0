/*
 * Supplies the Soomla store with its asset catalogue: one single-use virtual good per in-app
 * purchase item, keyed by item id and bought through a market item that carries the product id.
 * The catalogue holds no currencies, currency packs or categories, and it reports version 0.
 * GetMarketItem maps a local item id to the market item Soomla has registered for the same product
 * id. It therefore returns useful data only after Soomla has loaded these assets into StoreInfo.
 */
using Soomla.Store;
using System.Collections.Generic;
using UnityEngine;

public class OkraStoreAssets : IStoreAssets
{
    private Dictionary<string, SingleUseVG> m_iapSoomlaItems;
    private bool m_billingEnabled = true;
    
    public OkraStoreAssets(List<InAppPurchaseItem> iapItems)
    {
        m_iapSoomlaItems = new  Dictionary<string, Soomla.Store.SingleUseVG>();

        // Dictionary.Add throws if two items share an ItemId, and the market price starts at 0 for
        // every item.
        foreach (InAppPurchaseItem item in iapItems)
        {
            MarketItem marketItem = new MarketItem(item.IAPProductId, 0);
            PurchaseType pType = new PurchaseWithMarket(marketItem);
            SingleUseVG soomlaItem = new SingleUseVG("unusedName", "unusedDescription", item.ItemId, pType);
            m_iapSoomlaItems.Add(item.ItemId, soomlaItem);
        }
    }

    public bool IsBillingEnabled
    {
        set
        {
            m_billingEnabled = value;
        }

        get
        {
            return m_billingEnabled;
        }
    }

    /// <summary>
    /// Returns null for an unknown item id, for an item not bought through the market, or when
    /// StoreInfo has no market-bought item with the same product id. The last two cases also log a
    /// warning.
    /// </summary>
    public MarketItem GetMarketItem(string itemId)
    {
        SingleUseVG item;
        if (m_iapSoomlaItems.TryGetValue(itemId, out item))
        {
            PurchaseWithMarket market = item.PurchaseType as PurchaseWithMarket;
            if (market != null)
            {
                // This step is necessary because Soomla assumes we want to find the item referenced in our enum
                // Which we don't - we want to find item with the same (unique) marketId, defined in the loaded Store Assets

                PurchasableVirtualItem i = StoreInfo.GetPurchasableItemWithProductId(market.MarketItem.ProductId);
                if (i != null && i.PurchaseType != null)
                {
                    PurchaseWithMarket m = i.PurchaseType as PurchaseWithMarket;
                    if (m != null)
                    {
                        return m.MarketItem;
                    }
                }
                Debug.LogWarning("Got the user-made object, but not the real one with actual info");
                return null;
            }
            Debug.LogWarning("Got an item, but its not purchasable from market. Something is probably wrong...");
            return null;
        }
        return null;
    }

    public int GetVersion()
    {
        return 0;
    }

    public VirtualCurrency[] GetCurrencies()
    {
        return new VirtualCurrency[0];
    }

    public VirtualGood[] GetGoods()
    {
        // Goods come out in the dictionary's enumeration order.
        VirtualGood[] goods = new VirtualGood[m_iapSoomlaItems.Count];
        int index = 0;
        foreach (SingleUseVG v in m_iapSoomlaItems.Values)
        {
            goods[index] = v;
            ++index;
        }
        return goods;
    }

    public VirtualCurrencyPack[] GetCurrencyPacks()
    {
        return new VirtualCurrencyPack[0];
    }

    public VirtualCategory[] GetCategories()
    {
        return new VirtualCategory[0];
    }
}
