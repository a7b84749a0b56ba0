// Stand-in for Soomla.Store.VirtualCategory: the game defines none; only its array type is used.
namespace Soomla.Store
{
	public class VirtualCategory
	{
	}
}
