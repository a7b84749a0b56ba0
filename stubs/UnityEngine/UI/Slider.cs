// Stand-in for UnityEngine.UI.Slider: a value kept within minValue..maxValue, reported to listeners on change;
// a press or drag sets it from the pointer's place along the slider's rect.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Slider : Selectable, IPointerDownHandler, IDragHandler
	{
		public class SliderEvent : UnityEvent<float>
		{
		}

		private float m_minValue;
		private float m_maxValue = 1f;
		private float m_value;

		public SliderEvent onValueChanged = new SliderEvent();

		public float minValue
		{
			get { return m_minValue; }
			set { m_minValue = value; Set(m_value); }
		}

		public float maxValue
		{
			get { return m_maxValue; }
			set { m_maxValue = value; Set(m_value); }
		}

		public float value
		{
			get { return m_value; }
			set { Set(value); }
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			OnDrag(eventData);
		}

		/// <summary>
		/// Maps the pointer along the x of the slider's own rect, for any button and with a null
		/// camera; Unity's Slider uses its handle or fill area, direction and wholeNumbers, and
		/// only the left button.
		/// </summary>
		public virtual void OnDrag(PointerEventData eventData)
		{
			RectTransform area = transform as RectTransform;
			Vector3 world;
			if (IsActive() && IsInteractable() && area != null && RectTransformUtility.ScreenPointToWorldPointInRectangle(area, eventData.position, null, out world))
			{
				Rect r = area.rect;
				value = Mathf.Lerp(m_minValue, m_maxValue, (area.InverseTransformPoint(world).x - r.x) / r.width);
			}
		}

		private void Set(float input)
		{
			float clamped = Mathf.Clamp(input, m_minValue, m_maxValue);
			if (m_value == clamped)
			{
				return;
			}
			m_value = clamped;
			onValueChanged.Invoke(m_value);
		}
	}
}
