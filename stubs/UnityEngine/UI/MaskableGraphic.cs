// Stand-in for UnityEngine.UI.MaskableGraphic: the Graphic base of Image, RawImage, Text and TextMesh Pro.
namespace UnityEngine.UI
{
	public class MaskableGraphic : Graphic
	{
	}
}
