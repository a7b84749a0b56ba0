// Stand-in for TMPro.TMP_Text: the text, style and material of a TextMesh Pro label, with a simple one-quad-per-character mesh.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Text : MaskableGraphic
	{
		private const float CharacterWidth = 18f;
		private const float LineHeight = 36f;

		private string m_text = "";
		private Material m_sharedMaterial;
		private readonly TMP_TextInfo m_textInfo = new TMP_TextInfo();

		public string text
		{
			get { return m_text; }
			set { m_text = value ?? ""; }
		}

		public FontStyles fontStyle { get; set; }

		public int maxVisibleCharacters { get; set; } = 99999;

		public bool enableCulling { get; set; }

		public Material fontSharedMaterial
		{
			get { return m_sharedMaterial; }
			set { m_sharedMaterial = value; }
		}

		/// <summary>
		/// TextMesh Pro makes an instance material for fontMaterial; this stub returns and sets the
		/// shared one.
		/// </summary>
		public Material fontMaterial
		{
			get { return m_sharedMaterial; }
			set { m_sharedMaterial = value; }
		}

		public TMP_TextInfo textInfo { get { return m_textInfo; } }

		/// <summary>
		/// Fixed 18 by 36 cells per character, new lines only at '\n'; unlike TextMesh Pro, no font
		/// metrics, wrapping or maxVisibleCharacters apply.
		/// </summary>
		public void ForceMeshUpdate()
		{
			int count = m_text.Length;
			TMP_CharacterInfo[] chars = new TMP_CharacterInfo[count];
			int visible = 0;
			foreach (char c in m_text)
			{
				if (!char.IsWhiteSpace(c))
				{
					visible++;
				}
			}
			UIVertex[] vertices = new UIVertex[visible * 4];
			float left = 0f;
			float top = 0f;
			RectTransform rt = transform as RectTransform;
			if (rt != null)
			{
				left = rt.rect.xMin;
				top = rt.rect.yMax;
			}
			float x = left;
			float y = top;
			int vertexIndex = 0;
			for (int i = 0; i < count; i++)
			{
				char c = m_text[i];
				TMP_CharacterInfo info = new TMP_CharacterInfo();
				info.character = c;
				info.topLeft = new Vector3(x, y, 0f);
				info.bottomLeft = new Vector3(x, y - LineHeight, 0f);
				info.vertex_TL.position = info.topLeft;
				info.vertex_TR.position = new Vector3(x + CharacterWidth, y, 0f);
				info.isVisible = !char.IsWhiteSpace(c);
				if (info.isVisible)
				{
					info.vertexIndex = vertexIndex;
					vertices[vertexIndex].position = info.bottomLeft;
					vertices[vertexIndex + 1].position = info.topLeft;
					vertices[vertexIndex + 2].position = info.vertex_TR.position;
					vertices[vertexIndex + 3].position = new Vector3(x + CharacterWidth, y - LineHeight, 0f);
					vertexIndex += 4;
				}
				chars[i] = info;
				if (c == '\n')
				{
					x = left;
					y -= LineHeight;
				}
				else
				{
					x += CharacterWidth;
				}
			}
			m_textInfo.characterCount = count;
			m_textInfo.characterInfo = chars;
			m_textInfo.meshInfo.uiVertices = vertices;
		}
	}
}
