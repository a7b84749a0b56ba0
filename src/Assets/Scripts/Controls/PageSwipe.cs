/*
 * Turns a UI drag into page swipe events. Drag start and drag end each report a state change, and
 * each drag step reports its horizontal delta. On release, the total movement since the start
 * picks either a page turn or a cancel. The distance threshold is a fifth of the screen width,
 * taken once in Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PageSwipe : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	public delegate void PageSwipeDelegate(int direction);
	public delegate void PageSwipeCanceledDelegate();
	public delegate void PageSwipeStateChangeDelegate(bool start);
	public delegate void PageSwipeUpdateDelegate(float change);

	public event PageSwipeDelegate OnPageSwipe;
	public event PageSwipeCanceledDelegate OnPageSwipeCanceled;
	public event PageSwipeStateChangeDelegate OnPageSwipeStateChange;
	public event PageSwipeUpdateDelegate OnPageSwipeUpdate;

	private float m_minSwipeDistance;
	private Vector2 m_startPosition;

	void Awake()
	{
		m_minSwipeDistance = Screen.width * 0.2f;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		m_startPosition = eventData.position;
		if (OnPageSwipeStateChange != null)
		{
			OnPageSwipeStateChange(true);
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (OnPageSwipeUpdate != null)
		{
			OnPageSwipeUpdate(eventData.delta.x);
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (OnPageSwipeStateChange != null)
		{
			OnPageSwipeStateChange(false);
		}

		Vector2 diff = eventData.position - m_startPosition;
		// The swipe must be long sideways and short vertically: on an 800-pixel-wide screen the
		// threshold is 160, so x -200 with y 50 turns the page, but y 200 cancels.
		if (Mathf.Abs(diff.x) >= m_minSwipeDistance && Mathf.Abs(diff.y) < m_minSwipeDistance)
		{
			if (OnPageSwipe != null)
			{
				// A leftward drag, where x falls, gives +1; a rightward drag gives -1.
				OnPageSwipe(diff.x < 0f ? 1 : -1);
			}
		}
		else if (OnPageSwipeCanceled != null)
		{
			OnPageSwipeCanceled();
		}
	}
}
