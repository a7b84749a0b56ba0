// Stand-in for Soomla.Store.MarketItem: a product id; no market ever fills the market fields.
namespace Soomla.Store
{
	public class MarketItem
	{
		public string ProductId;
		public long MarketPriceMicros;
		public string MarketCurrencyCode;
		public string MarketPriceAndCurrency;

		public MarketItem(string productId, double price)
		{
			ProductId = productId;
		}
	}
}
