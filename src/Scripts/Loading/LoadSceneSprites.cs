using UnityEngine;
using UnityEngine.UI;

/*
 * LoadSceneSprites
 *    Loads the sprites of a scene's images by resource name when the scene content is loaded.
 */
public class LoadSceneSprites : MonoBehaviour
{
	[SerializeField]
	private Image[] m_images;
	[SerializeField]
	private string[] m_spriteNames;

	public void LoadSprites(int uniqueId, bool scaled)
	{
		for (int i = 0; i < m_images.Length && i < m_spriteNames.Length; ++i)
		{
			m_images[i].sprite = Resources.Load<Sprite>(m_spriteNames[i]);
		}
	}
}
