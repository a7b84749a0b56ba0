// Stand-in for UnityEngine.Font and FontStyle: a named font asset; no glyphs.
namespace UnityEngine
{
	public class Font : Object
	{
		internal Font() { }
	}

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
}
