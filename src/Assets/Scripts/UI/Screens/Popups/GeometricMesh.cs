/*
 * Exposes the renderer material's main texture and a UV rectangle. Setting the rectangle writes
 * its width and height as the texture scale and its x and y as the offset.
 */
using UnityEngine;

public class GeometricMesh : MonoBehaviour
{
	private Rect m_uvRect = new Rect(0f, 0f, 1f, 1f);

	public Texture texture
	{
		get
		{
			return GetComponent<Renderer>().material.mainTexture;
		}
		set
		{
			GetComponent<Renderer>().material.mainTexture = value;
		}
	}

	public Rect uvRect
	{
		get
		{
			return m_uvRect;
		}
		set
		{
			m_uvRect = value;
			Material material = GetComponent<Renderer>().material;
			material.mainTextureScale = new Vector2(value.width, value.height);
			material.mainTextureOffset = new Vector2(value.x, value.y);
		}
	}
}
