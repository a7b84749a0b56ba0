// Stand-in
namespace TMPro
{
	public class TextMeshPro : TMP_Text
	{
	}
}
