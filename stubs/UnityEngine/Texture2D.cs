// Stand-in for UnityEngine.Texture2D: a size and pixels kept in memory; LoadImage reads the size from a PNG or JPEG header.
namespace UnityEngine
{
	public class Texture2D : Texture
	{
		private Color[] m_pixels;

		internal Texture2D()
		{
			m_pixels = new Color[m_width * m_height];
		}

		public Texture2D(int width, int height)
		{
			m_width = width;
			m_height = height;
			m_pixels = new Color[width * height];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < m_width && y < m_height)
			{
				m_pixels[y * m_width + x] = color;
			}
		}

		/// <summary>
		/// This is empty here, whereas Unity uploads changed pixels to the GPU.
		/// </summary>
		public void Apply() { }

		public bool LoadImage(byte[] data)
		{
			int w;
			int h;
			if (!ReadImageSize(data, out w, out h))
			{
				return false;
			}
			m_width = w;
			m_height = h;
			// The pixels stay blank here, whereas Unity decodes the image data into them.
			m_pixels = new Color[w * h];
			return true;
		}

		private static bool ReadImageSize(byte[] d, out int w, out int h)
		{
			w = 0;
			h = 0;
			if (d == null)
			{
				return false;
			}
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return true;
			}
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length && d[i] == 0xFF)
				{
					byte marker = d[i + 1];
					int len = (d[i + 2] << 8) | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = (d[i + 5] << 8) | d[i + 6];
						w = (d[i + 7] << 8) | d[i + 8];
						return true;
					}
					i += 2 + len;
				}
			}
			return false;
		}
	}
}
