// Stand-in for UnityEngine.AudioClip: a named sound asset with no samples.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		internal AudioClip() { }
	}
}
