// Stand-in for UnityEngine.TextMesh: keeps the text exactly as set, its color and layout values; draws nothing.
namespace UnityEngine
{
	public class TextMesh : Component
	{
		private string m_text = "";
		private Color m_color = Color.white;
		private TextAnchor m_anchor = TextAnchor.UpperLeft;
		private TextAlignment m_alignment = TextAlignment.Left;
		private int m_fontSize;
		private float m_characterSize = 1f;
		private float m_lineSpacing = 1f;
		private Font m_font;
		private FontStyle m_fontStyle = FontStyle.Normal;

		public string text
		{
			get { return m_text; }
			set { m_text = value; }
		}

		public Color color
		{
			get { return m_color; }
			set { m_color = value; }
		}

		public TextAnchor anchor
		{
			get { return m_anchor; }
			set { m_anchor = value; }
		}

		public TextAlignment alignment
		{
			get { return m_alignment; }
			set { m_alignment = value; }
		}

		public int fontSize
		{
			get { return m_fontSize; }
			set { m_fontSize = value; }
		}

		public float characterSize
		{
			get { return m_characterSize; }
			set { m_characterSize = value; }
		}

		public float lineSpacing
		{
			get { return m_lineSpacing; }
			set { m_lineSpacing = value; }
		}

		public Font font
		{
			get { return m_font; }
			set { m_font = value; }
		}

		public FontStyle fontStyle
		{
			get { return m_fontStyle; }
			set { m_fontStyle = value; }
		}
	}
}
