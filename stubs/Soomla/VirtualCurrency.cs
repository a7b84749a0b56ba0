// Stand-in for Soomla.Store.VirtualCurrency: the game defines none; only its array type is used.
namespace Soomla.Store
{
	public class VirtualCurrency
	{
	}
}
