// Stand-in for UnityEngine.WrapMode: how a curve or animation behaves past its ends.
namespace UnityEngine
{
	public enum WrapMode
	{
		ClampForever = 8
	}
}
