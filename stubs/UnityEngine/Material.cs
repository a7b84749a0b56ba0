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

		public Material(Material source)
		{
			name = source.name;
			m_colors = new Dictionary<string, Color>(source.m_colors);
			m_floats = new Dictionary<string, float>(source.m_floats);
			m_textures = new Dictionary<string, Texture>(source.m_textures);
			m_vectors = new Dictionary<string, Vector2>(source.m_vectors);
		}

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
			set { m_vectors["_MainTex_Offset"] = value; }
		}

		public void SetColor(string propertyName, Color value)
		{
			m_colors[propertyName] = value;
		}

		public Color GetColor(string propertyName)
		{
			Color c;
			return m_colors.TryGetValue(propertyName, out c) ? c : Color.white;
		}

		public void SetFloat(string propertyName, float value)
		{
			m_floats[propertyName] = value;
		}

		public float GetFloat(string propertyName)
		{
			float f;
			return m_floats.TryGetValue(propertyName, out f) ? f : 0f;
		}

		public void SetTexture(string propertyName, Texture value)
		{
			m_textures[propertyName] = value;
		}

		public Texture GetTexture(string propertyName)
		{
			Texture t;
			return m_textures.TryGetValue(propertyName, out t) ? t : null;
		}
	}
}
