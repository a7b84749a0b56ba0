// Stand-in
namespace TMPro
{
	public enum FontStyles
	{
	}
}
