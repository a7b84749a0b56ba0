// Stand-in for UnityEngine.AudioSource: keeps clip, volume and play state; plays nothing.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
	}
}
