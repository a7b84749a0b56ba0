// Stand-in for Soomla.Store.VirtualCurrencyPack: the game defines none; only its array type is used.
namespace Soomla.Store
{
	public class VirtualCurrencyPack
	{
	}
}
