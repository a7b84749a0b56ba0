// Stand-in for Soomla.Store.SingleUseVG: a good that can be bought any number of times.
namespace Soomla.Store
{
	public class SingleUseVG : VirtualGood
	{
		public SingleUseVG(string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType)
		{
		}
	}
}
