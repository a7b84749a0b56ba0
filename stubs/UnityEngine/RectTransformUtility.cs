// Stand-in for UnityEngine.RectTransformUtility: a screen point cast onto a RectTransform's plane.
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector2.zero;
			Ray ray = cam == null
				? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward)
				: cam.ScreenPointToRay(screenPoint);
			Vector3 normal = rect.rotation * new Vector3(0f, 0f, -1f);
			float denom = Vector3.Dot(ray.direction, normal);
			if (Mathf.Abs(denom) < 1e-6f)
			{
				return false;
			}
			float t = Vector3.Dot(rect.position - ray.origin, normal) / denom;
			// A hit at distance zero counts here. Unity's plane raycast needs a positive distance.
			if (t < 0f)
			{
				return false;
			}
			worldPoint = ray.origin + ray.direction * t;
			return true;
		}
	}
}
