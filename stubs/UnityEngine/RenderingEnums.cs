// Stand-in for Unity's rendering enums: RenderMode, TextAnchor, TextAlignment, FogMode, TransparencySortMode, RenderTextureFormat.
namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public enum TextAlignment { Left, Center, Right }

	public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

	/// <summary>
	/// Unity's enum also has CustomAxis.
	/// </summary>
	public enum TransparencySortMode { Default, Perspective, Orthographic }

	/// <summary>
	/// Formats after BGRA32 in Unity's enum are absent here. Those listed keep Unity's numbers.
	/// </summary>
	public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Shadowmap, RGB565, ARGB4444, ARGB1555, Default, ARGB2101010, DefaultHDR, ARGB64, ARGBFloat, RGFloat, RGHalf, RFloat, RHalf, R8, ARGBInt, RGInt, RInt, BGRA32 }
}
