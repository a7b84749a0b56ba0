// Stand-in
namespace TMPro
{
	public class TMP_TextInfo
	{
	}
}
