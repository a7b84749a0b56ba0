/*
 * Scrolls a connector's texture along X each frame and lets callers stretch the connector along X
 * while keeping its bounds' minimum corner where it was in Awake.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class MoveConnectorController : MonoBehaviour
{
    public float scrollSpeed = -1.0f;

    private Vector2 _originalOffset;
    private float _originalXScale;
    private Vector3 _originalMin;

    void Awake()
    {
        _originalOffset = renderer.material.mainTextureOffset;
        _originalXScale = transform.localScale.x;
        _originalMin = renderer.bounds.min;
    }

    void Update()
    {
        // The texture repeats once per unit of X/Y aspect, so a connector three times longer than
        // tall tiles three times instead of stretching.
        renderer.material.mainTextureScale = new Vector2(transform.localScale.x / transform.localScale.y, 1.0f);
        float xOffset = Time.time * scrollSpeed;
        renderer.material.mainTextureOffset = new Vector2(xOffset, _originalOffset.y);
    }

    /// <summary>
    /// Length as a multiple of the X scale captured in Awake: 1 is the original, 0.5 half.
    /// </summary>
    public float connectorLength
    {
        get
        {
            return transform.localScale.x / _originalXScale;
        }
        set
        {
            transform.localScale = new Vector3(_originalXScale * value, transform.localScale.y, transform.localScale.z);
            // Scaling grows about the pivot, so this shift moves the bounds' minimum corner back
            // to its Awake position.
            transform.position += _originalMin - renderer.bounds.min;
        }
    }
}
