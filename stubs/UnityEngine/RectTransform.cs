// Stand-in for UnityEngine.RectTransform: anchors, pivot and size, with the rect derived from the parent's rect.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		private Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
		private Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
		private Vector2 m_pivot = new Vector2(0.5f, 0.5f);
		private Vector2 m_sizeDelta = new Vector2(100f, 100f);

		internal override void CopyPose(Transform other)
		{
			base.CopyPose(other);
			RectTransform rt = other as RectTransform;
			if (rt != null)
			{
				m_anchorMin = rt.m_anchorMin;
				m_anchorMax = rt.m_anchorMax;
				m_pivot = rt.m_pivot;
				m_sizeDelta = rt.m_sizeDelta;
			}
		}

		public Vector2 anchorMin { get { return m_anchorMin; } set { m_anchorMin = value; } }
		public Vector2 anchorMax { get { return m_anchorMax; } set { m_anchorMax = value; } }
		public Vector2 pivot { get { return m_pivot; } set { m_pivot = value; } }
		public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; } }

		private Rect ParentRect
		{
			get
			{
				RectTransform p = parent as RectTransform;
				return p == null ? new Rect(0f, 0f, 0f, 0f) : p.rect;
			}
		}

		private Vector2 AnchorReference
		{
			get
			{
				Rect pr = ParentRect;
				Vector2 a = new Vector2(Mathf.Lerp(m_anchorMin.x, m_anchorMax.x, m_pivot.x), Mathf.Lerp(m_anchorMin.y, m_anchorMax.y, m_pivot.y));
				return new Vector2(pr.x + a.x * pr.width, pr.y + a.y * pr.height);
			}
		}

		public Rect rect
		{
			get
			{
				Rect pr = ParentRect;
				Vector2 size = new Vector2(m_sizeDelta.x + (m_anchorMax.x - m_anchorMin.x) * pr.width, m_sizeDelta.y + (m_anchorMax.y - m_anchorMin.y) * pr.height);
				return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
			}
		}

		public Vector2 anchoredPosition
		{
			get
			{
				Vector2 r = AnchorReference;
				return new Vector2(localPosition.x - r.x, localPosition.y - r.y);
			}
			set
			{
				Vector2 r = AnchorReference;
				localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z);
			}
		}

		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(m_sizeDelta, m_pivot); }
			set
			{
				Vector2 offset = value - offsetMin;
				m_sizeDelta -= offset;
				anchoredPosition += Vector2.Scale(offset, Vector2.one - m_pivot);
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot); }
			set
			{
				Vector2 offset = value - offsetMax;
				m_sizeDelta += offset;
				anchoredPosition += Vector2.Scale(offset, m_pivot);
			}
		}

		/// <summary>
		/// Throws on a null or short array. Unity logs an error and returns instead.
		/// </summary>
		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++)
			{
				fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
			}
		}
	}
}
