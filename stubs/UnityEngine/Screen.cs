// Stand-in for UnityEngine.Screen: a fixed portrait phone screen.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; set; } = 640;
		public static int height { get; set; } = 1136;
	}
}
