// Stand-in for UnityEngine.WWWForm
namespace UnityEngine
{
	public class WWWForm
	{
	}
}
