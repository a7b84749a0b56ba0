// Stand-in for TMPro.TextMeshProUGUI: a TextMesh Pro label on a UI canvas.
namespace TMPro
{
	public class TextMeshProUGUI : TMP_Text
	{
	}
}
