// Stand-in for Soomla.Store.PurchaseWithMarket: an item paid for in the platform's market.
namespace Soomla.Store
{
	public class PurchaseWithMarket : PurchaseType
	{
		public MarketItem MarketItem;

		public PurchaseWithMarket(MarketItem marketItem)
		{
			MarketItem = marketItem;
		}
	}
}
