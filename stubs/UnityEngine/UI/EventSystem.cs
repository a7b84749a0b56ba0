// Stand-in for UnityEngine.EventSystems.EventSystem: the scene's current UI event system, its selection and UI raycasts.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		private static readonly List<EventSystem> s_systems = new List<EventSystem>();
		private GameObject m_currentSelected;

		public static EventSystem current
		{
			get { return s_systems.Count > 0 ? s_systems[s_systems.Count - 1] : null; }
		}

		/// <summary>
		/// This only stores the object, whereas Unity also sends deselect and select events.
		/// </summary>
		public void SetSelectedGameObject(GameObject selected)
		{
			m_currentSelected = selected;
		}

		/// <summary>
		/// This hits every enabled Graphic whose world rect holds the point, later ones first,
		/// whereas Unity uses raycasters, honoring raycastTarget and canvas order.
		/// </summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			List<Graphic> hits = new List<Graphic>();
			foreach (GameObject root in Engine.RootObjects())
			{
				CollectHits(root.transform, eventData.position, hits);
			}
			for (int i = hits.Count - 1; i >= 0; i--)
			{
				raycastResults.Add(new RaycastResult { gameObject = hits[i].gameObject });
			}
		}

		private static void CollectHits(Transform t, Vector2 point, List<Graphic> hits)
		{
			if (!t.gameObject.activeInHierarchy)
			{
				return;
			}
			foreach (Graphic g in t.GetComponents<Graphic>())
			{
				if (g.enabled && t is RectTransform && Contains((RectTransform)t, point))
				{
					hits.Add(g);
				}
			}
			foreach (Transform child in t)
			{
				CollectHits(child, point, hits);
			}
		}

		private static bool Contains(RectTransform rt, Vector2 point)
		{
			Vector3[] corners = new Vector3[4];
			rt.GetWorldCorners(corners);
			float xMin = Mathf.Min(corners[0].x, corners[2].x);
			float xMax = Mathf.Max(corners[0].x, corners[2].x);
			float yMin = Mathf.Min(corners[0].y, corners[2].y);
			float yMax = Mathf.Max(corners[0].y, corners[2].y);
			return point.x >= xMin && point.x <= xMax && point.y >= yMin && point.y <= yMax;
		}

		private void OnEnable()
		{
			s_systems.Remove(this);
			s_systems.Add(this);
		}

		private void OnDisable()
		{
			s_systems.Remove(this);
		}

		private void OnDestroy()
		{
			s_systems.Remove(this);
		}
	}
}
