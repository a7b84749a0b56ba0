// Stand-in for UnityEngine.Random: the engine's global random numbers.
namespace UnityEngine
{
	public static class Random
	{
		private static readonly System.Random s_random = new System.Random();

		// 0..1, both ends included.
		public static float value { get { return s_random.Next(0x1000001) / (float)0x1000000; } }

		public static float Range(float min, float max) { return min + (max - min) * value; }

		public static int Range(int min, int max)
		{
			return min < max ? min + s_random.Next(max - min) : min - s_random.Next(min - max);
		}
	}
}
