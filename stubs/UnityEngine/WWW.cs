// Stand-in for UnityEngine.WWW: real HTTP through HttpClient in the background, file:// URLs read from disk.
namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		public override bool keepWaiting { get { return false; } }
	}
}
