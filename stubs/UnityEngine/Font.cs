// Stand-in for UnityEngine.Font, CharacterInfo and FontStyle: a named font asset with monospace glyph metrics
// (every character advances half the font size).
namespace UnityEngine
{
	public class Font : Object
	{
		internal Font() { }

		public void RequestCharactersInTexture(string characters, int size, FontStyle style)
		{
		}

		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
		{
			info = new CharacterInfo();
			info.advance = size / 2;
			return true;
		}
	}

	public struct CharacterInfo
	{
		public int advance;
	}

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
}
