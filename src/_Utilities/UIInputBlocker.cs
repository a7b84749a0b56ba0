/*
 * Covers this rect with four blocker rects placed around a hole, leaving only the hole uncovered.
 */
using UnityEngine;

public class UIInputBlocker : MonoBehaviour
{
    [SerializeField]
    private RectTransform m_blockLeft;

    [SerializeField]
    private RectTransform m_blockRight;

    [SerializeField]
    private RectTransform m_blockBottom;

    [SerializeField]
    private RectTransform m_blockTop;

    public void SetHole(Rect hole)
    {
        Vector2 size = (transform as RectTransform).rect.size;

        // The hole is measured in this rect's local units from its bottom-left corner. The left
        // and right blockers span the full height, while the bottom and top blockers fill only the
        // hole's width.
        Place(m_blockLeft, 0.0f, 0.0f, hole.xMin, size.y);
        Place(m_blockRight, hole.xMax, 0.0f, size.x - hole.xMax, size.y);
        Place(m_blockBottom, hole.xMin, 0.0f, hole.width, hole.yMin);
        Place(m_blockTop, hole.xMin, hole.yMax, hole.width, size.y - hole.yMax);
    }

    private static void Place(RectTransform block, float x, float y, float width, float height)
    {
        block.anchorMin = Vector2.zero;
        block.anchorMax = Vector2.zero;
        block.pivot = Vector2.zero;
        block.anchoredPosition = new Vector2(x, y);
        // Negative sizes are clamped to zero. For example, a hole that runs past the right edge
        // gives a right blocker with zero width.
        block.sizeDelta = new Vector2(Mathf.Max(0.0f, width), Mathf.Max(0.0f, height));
    }
}
