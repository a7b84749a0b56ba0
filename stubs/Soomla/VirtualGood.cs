// Stand-in for Soomla.Store.VirtualGood: a purchasable good.
namespace Soomla.Store
{
	public abstract class VirtualGood : PurchasableVirtualItem
	{
		protected VirtualGood(string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType)
		{
		}
	}
}
