// Stand-in for UnityEngine.AudioClip: a named sound asset with no samples.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		internal AudioClip() { }

		/// <summary>
		/// Always 0 here; Unity gives the clip's length in seconds.
		/// </summary>
		public float length { get { return 0f; } }
	}
}
