// Stand-in for Soomla.Store.PurchaseType: how an item is paid for.
namespace Soomla.Store
{
	public abstract class PurchaseType
	{
	}
}
