// Stand-in for Soomla.Store.PurchasableVirtualItem: a store item and how it is paid for.
namespace Soomla.Store
{
	public abstract class PurchasableVirtualItem
	{
		public PurchaseType PurchaseType;

		protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType)
		{
			PurchaseType = purchaseType;
		}
	}
}
