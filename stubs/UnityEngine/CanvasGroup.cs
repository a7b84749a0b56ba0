// Stand-in for UnityEngine.CanvasGroup: keeps alpha and blocksRaycasts.
namespace UnityEngine
{
	public class CanvasGroup : Behaviour
	{
		private float m_alpha = 1f;
		private bool m_blocksRaycasts = true;

		public float alpha
		{
			get { return m_alpha; }
			set { m_alpha = Mathf.Clamp01(value); }
		}

		public bool blocksRaycasts
		{
			get { return m_blocksRaycasts; }
			set { m_blocksRaycasts = value; }
		}
	}
}
