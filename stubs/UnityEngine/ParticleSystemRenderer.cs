// Stand-in for UnityEngine.ParticleSystemRenderer: a Renderer that draws nothing.
namespace UnityEngine
{
	public class ParticleSystemRenderer : Renderer
	{
	}
}
