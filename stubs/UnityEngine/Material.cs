// Stand-in for UnityEngine.Material: named shader properties kept in dictionaries.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
		private Dictionary<string, float> m_floats = new Dictionary<string, float>();
		private Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
		private Dictionary<string, Vector2> m_vectors = new Dictionary<string, Vector2>();

		internal Material() { }

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Vector2 mainTextureScale
		{
			get { Vector2 v; return m_vectors.TryGetValue("_MainTex_ST", out v) ? v : Vector2.one; }
			set { m_vectors["_MainTex_ST"] = value; }
		}

		public Vector2 mainTextureOffset
		{
			get { Vector2 v; return m_vectors.TryGetValue("_MainTex_Offset", out v) ? v : Vector2.zero; }
			set { SetTextureOffset("_MainTex", value); }
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			m_vectors[propertyName + "_Offset"] = offset;
		}

		public void SetColor(string propertyName, Color value)
		{
			m_colors[propertyName] = value;
		}

		private Color GetColor(string propertyName)
		{
			Color c;
			return m_colors.TryGetValue(propertyName, out c) ? c : Color.white;
		}

		public void SetFloat(string propertyName, float value)
		{
			m_floats[propertyName] = value;
		}

		public void SetTexture(string propertyName, Texture value)
		{
			m_textures[propertyName] = value;
		}

		private Texture GetTexture(string propertyName)
		{
			Texture t;
			return m_textures.TryGetValue(propertyName, out t) ? t : null;
		}
	}
}
