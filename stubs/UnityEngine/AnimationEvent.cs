// Stand-in for UnityEngine.AnimationEvent: the parameters an animation event hands to its method.
namespace UnityEngine
{
	public class AnimationEvent
	{
		public string stringParameter = "";
		public float floatParameter;
		public int intParameter;
		public Object objectReferenceParameter;
	}
}
