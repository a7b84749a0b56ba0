// Stand-in for UnityEngine.UI.ScrollRect: scroll position of a content rect inside a viewport, as normalized positions;
// a drag moves the content with the pointer, kept within the viewport (Clamped).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour, IDragHandler
	{
		public class ScrollRectEvent : UnityEvent<Vector2>
		{
		}

		private bool m_horizontal = true;
		private bool m_vertical = true;

		public RectTransform content;
		public RectTransform viewport;
		public ScrollRectEvent onValueChanged = new ScrollRectEvent();

		public bool horizontal
		{
			get { return m_horizontal; }
			set { m_horizontal = value; }
		}

		public bool vertical
		{
			get { return m_vertical; }
			set { m_vertical = value; }
		}

		public float horizontalNormalizedPosition
		{
			get { return GetNormalizedPosition(0); }
			set { SetNormalizedPosition(value, 0); }
		}

		public float verticalNormalizedPosition
		{
			get { return GetNormalizedPosition(1); }
			set { SetNormalizedPosition(value, 1); }
		}

		private RectTransform ViewRect
		{
			get { return viewport != null ? viewport : (RectTransform)transform; }
		}

		private void GetBounds(int axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize)
		{
			RectTransform view = ViewRect;
			Rect r = view.rect;
			viewMin = axis == 0 ? r.xMin : r.yMin;
			viewSize = axis == 0 ? r.width : r.height;
			Vector3[] corners = new Vector3[4];
			content.GetWorldCorners(corners);
			float min = float.MaxValue;
			float max = float.MinValue;
			foreach (Vector3 corner in corners)
			{
				Vector3 local = view.InverseTransformPoint(corner);
				float v = axis == 0 ? local.x : local.y;
				min = Mathf.Min(min, v);
				max = Mathf.Max(max, v);
			}
			contentMin = min;
			contentSize = max - min;
		}

		/// <summary>
		/// Any pointer button drags here, and eventData.delta is added as is in the view's local
		/// units and clamped at once; Unity's ScrollRect drags only with the left button, maps the
		/// pointer into the viewport, and by default lets content move past its edges elastically.
		/// </summary>
		public virtual void OnDrag(PointerEventData eventData)
		{
			if (content == null || !IsActive())
			{
				return;
			}
			Vector2 position = content.anchoredPosition;
			for (int axis = 0; axis < 2; axis++)
			{
				if (axis == 0 ? !m_horizontal : !m_vertical)
				{
					continue;
				}
				float viewMin, viewSize, contentMin, contentSize;
				GetBounds(axis, out viewMin, out viewSize, out contentMin, out contentSize);
				if (contentSize <= viewSize)
				{
					continue;
				}
				float move = Mathf.Clamp(contentMin + (axis == 0 ? eventData.delta.x : eventData.delta.y), viewMin + viewSize - contentSize, viewMin) - contentMin;
				if (axis == 0)
				{
					position.x += move;
				}
				else
				{
					position.y += move;
				}
			}
			if (position.x != content.anchoredPosition.x || position.y != content.anchoredPosition.y)
			{
				content.anchoredPosition = position;
				// Listeners are called at once here, while Unity's ScrollRect raises
				// onValueChanged from LateUpdate.
				onValueChanged.Invoke(new Vector2(GetNormalizedPosition(0), GetNormalizedPosition(1)));
			}
		}

		private float GetNormalizedPosition(int axis)
		{
			if (content == null)
			{
				return 0f;
			}
			float viewMin, viewSize, contentMin, contentSize;
			GetBounds(axis, out viewMin, out viewSize, out contentMin, out contentSize);
			if (contentSize <= viewSize)
			{
				return viewMin > contentMin ? 1f : 0f;
			}
			return (viewMin - contentMin) / (contentSize - viewSize);
		}

		private void SetNormalizedPosition(float value, int axis)
		{
			if (content == null)
			{
				return;
			}
			float viewMin, viewSize, contentMin, contentSize;
			GetBounds(axis, out viewMin, out viewSize, out contentMin, out contentSize);
			float newMin = viewMin - value * (contentSize - viewSize);
			Vector3 localPosition = content.localPosition;
			float moved = (axis == 0 ? localPosition.x : localPosition.y) + newMin - contentMin;
			if (Mathf.Abs((axis == 0 ? localPosition.x : localPosition.y) - moved) > 0.01f)
			{
				if (axis == 0)
				{
					localPosition.x = moved;
				}
				else
				{
					localPosition.y = moved;
				}
				content.localPosition = localPosition;
				onValueChanged.Invoke(new Vector2(GetNormalizedPosition(0), GetNormalizedPosition(1)));
			}
		}
	}
}
