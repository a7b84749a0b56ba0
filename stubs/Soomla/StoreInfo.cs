// Stand-in for Soomla.Store.StoreInfo: the goods of the store assets given to SoomlaStore.Initialize, found by product id.
using System.Collections.Generic;

namespace Soomla.Store
{
	public static class StoreInfo
	{
		private static readonly Dictionary<string, PurchasableVirtualItem> s_byProductId = new Dictionary<string, PurchasableVirtualItem>();

		internal static void SetStoreAssets(IStoreAssets storeAssets)
		{
			s_byProductId.Clear();
			foreach (VirtualGood good in storeAssets.GetGoods())
			{
				PurchaseWithMarket market = good.PurchaseType as PurchaseWithMarket;
				if (market != null)
				{
					s_byProductId[market.MarketItem.ProductId] = good;
				}
			}
		}

		public static PurchasableVirtualItem GetPurchasableItemWithProductId(string productId)
		{
			PurchasableVirtualItem item;
			s_byProductId.TryGetValue(productId, out item);
			return item;
		}
	}
}
