using UnityEngine;
using UnityEngine.UI;

public class GeometricImage : RawImage
{
	[SerializeField]
	private Texture m_loadingTexture;

	public void ShowLoadingTexture()
	{
		texture = m_loadingTexture;
		// The whole texture, no crop.
		uvRect = new Rect(0f, 0f, 1f, 1f);
	}

	public void ShowTinyTexture(CardPortrait tinyPortrait)
	{
		texture = tinyPortrait.Texture;
		Vector2 size = rectTransform.sizeDelta;
		// Crops the texture area to the rect's aspect ratio so the portrait is not squashed.
		uvRect = MathUtil.GetSubRectWithAspect(tinyPortrait.TextureCoords, size.x / size.y);
	}
}
