// Stand-in for UnityEngine.AudioClip: a name and a length.
namespace UnityEngine
{
	public class AudioClip : Object
	{
	}
}
