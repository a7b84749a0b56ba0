// Stand-in for UnityEngine.ParticleSystem: play state and settings; emits nothing.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
	}
}
