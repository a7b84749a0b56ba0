/*
 * Tracks a pressed state for a details button, swapping its image between a default and a pressed
 * sprite, and tests world points against its 2D collider.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Details button for unit details popup.
/// </summary>
public class DetailsButton : MonoBehaviour
{
    private bool m_pressed;

    [SerializeField] private Image m_targetImage;

    [SerializeField]
    private Sprite m_spriteDefault;

    [SerializeField]
    private Sprite m_spritePressed;

    // Use this for initialization
    void Start()
    {
    }

    public bool OverlapsPoint(Vector2 worldPoint)
    {
        // Inactive buttons, or ones without a Collider2D, never report a hit.
        if (!gameObject.activeInHierarchy)
        {
            return false;
        }

        // Check collider.
        Collider2D collider = GetComponent<Collider2D>();
        if (collider != null &&
            collider.OverlapPoint(worldPoint))
        {
            return true;
        }

        // Nope.
        return false;
    }

    public void SetPressed(bool pressed)
    {
        // Skips redundant sprite swaps; since m_pressed starts false, an initial SetPressed(false)
        // leaves the image's current sprite unchanged.
        if (m_pressed == pressed)
        {
            return;
        }

        m_pressed = pressed;
        m_targetImage.sprite = pressed ? m_spritePressed : m_spriteDefault;
    }
}
