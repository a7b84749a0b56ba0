/*
 * Shows a card portrait's texture in a RawImage and owns that portrait, disposing it on Cleanup or
 * when the object is destroyed. Setting CardPortrait updates the image at once, and setting it to
 * null clears the texture.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingCard : MonoBehaviour
{
  #region Inspector
  [SerializeField] private RawImage m_image;
  #endregion

  private CardPortrait m_cardPortrait;

  #region Properties
  public CardPortrait CardPortrait
  {
    get { return m_cardPortrait; }
    set 
    {
      m_cardPortrait = value;
      if( m_cardPortrait != null )
      {
        m_image.texture = m_cardPortrait.Texture;
        Vector2 size = m_image.rectTransform.sizeDelta;
        // Passes the portrait's texture coordinates and the image's width-to-height ratio to
        // MathUtil.GetSubRectWithAspect; the size is read only at assignment, so later resizing
        // leaves uvRect unchanged.
        m_image.uvRect = MathUtil.GetSubRectWithAspect( m_cardPortrait.TextureCoords, size.x / size.y );
      }
      else
      {
        m_image.texture = null;
      }
    }
  }
  #endregion

  // Use this for initialization
  void Start() 
  {
  }
  
  // Update is called once per frame
  void Update() 
  {
  }

  // Cleanup
  void OnDestroy()
  {
    Cleanup();
  }
  /// <summary>
  /// The reference is cleared after Dispose, so a second call, such as the one from OnDestroy, does
  /// nothing.
  /// </summary>
  public void Cleanup()
  {
    if( m_cardPortrait != null )
    {
      m_cardPortrait.Dispose();
      m_cardPortrait = null;
    }
  }
}
