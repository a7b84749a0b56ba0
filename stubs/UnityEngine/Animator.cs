// Stand-in for UnityEngine.Animator: parameters kept in dictionaries, the played state and speed; animates nothing.
// What a controller's clips would call back, a prefab description gives as m_stateEvents: when a trigger is set or a
// state played by that name, each event's function is sent to the object after its time, as an animation event is;
// events of the state "Entry" (the controller's default state) are sent each time the object becomes active.
// What the clips animate, it gives as m_stateCurves: when the state plays, each curve sets a float field of the named
// component every frame from its keys (times in seconds, values), straight between them and holding the last.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		private Dictionary<string, float> m_floats = new Dictionary<string, float>();
		private Dictionary<string, int> m_integers = new Dictionary<string, int>();
		private Dictionary<string, bool> m_bools = new Dictionary<string, bool>();
		private HashSet<string> m_triggers = new HashSet<string>();
		private float m_speed = 1f;
		private int m_stateHash;
		private float m_stateTime;
		private List<StateEvent> m_stateEvents = new List<StateEvent>();
		private List<StateCurve> m_stateCurves = new List<StateCurve>();

		[Serializable]
		public class StateEvent
		{
			public string state;
			public float time;
			public string function;
			public string parameter;
		}

		[Serializable]
		public class StateCurve
		{
			public string state;
			public string component;
			public string field;
			public float[] times;
			public float[] values;
		}

		private void PlayCurve(StateCurve curve)
		{
			Component target = GetComponent(curve.component);
			FieldInfo field = target != null ? target.GetType().GetField(curve.field) : null;
			if (field == null)
			{
				return;
			}
			float start = Time.time;
			Action step = null;
			step = () =>
			{
				if (this == null)
				{
					return;
				}
				float t = (Time.time - start) * (m_speed > 0f ? m_speed : 1f);
				int i = Array.FindLastIndex(curve.times, key => key <= t);
				bool last = i == curve.times.Length - 1;
				field.SetValue(target, i < 0 ? curve.values[0] : last ? curve.values[i]
					: Mathf.Lerp(curve.values[i], curve.values[i + 1], (t - curve.times[i]) / (curve.times[i + 1] - curve.times[i])));
				if (!last)
				{
					Engine.After(0f, step);
				}
			};
			step();
		}

		private void FireStateEvents(string state)
		{
			m_stateCurves.FindAll(curve => curve.state == state).ForEach(PlayCurve);
			foreach (StateEvent e in m_stateEvents)
			{
				if (e.state != state)
				{
					continue;
				}
				StateEvent fired = e;
				Engine.After(e.time / (m_speed > 0f ? m_speed : 1f), () =>
				{
					if (this != null && isActiveAndEnabled)
					{
						if (fired.parameter == null)
						{
							gameObject.SendMessage(fired.function, SendMessageOptions.DontRequireReceiver);
						}
						else
						{
							gameObject.SendMessage(fired.function, fired.parameter, SendMessageOptions.DontRequireReceiver);
						}
					}
				});
			}
		}

		internal void PlayDefaultState()
		{
			FireStateEvents("Entry");
		}

		public float speed
		{
			get { return m_speed; }
			set { m_speed = value; }
		}

		public void SetTrigger(string name)
		{
			m_triggers.Add(name);
			FireStateEvents(name);
		}

		public void ResetTrigger(string name)
		{
			m_triggers.Remove(name);
		}

		public void SetBool(string name, bool value)
		{
			m_bools[name] = value;
		}

		public void SetFloat(string name, float value)
		{
			m_floats[name] = value;
		}

		public void SetInteger(string name, int value)
		{
			m_integers[name] = value;
		}

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			m_stateHash = stateNameHash;
			m_stateTime = normalizedTime;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo(m_stateHash);
		}

		internal static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (char ch in name)
			{
				crc ^= (byte)ch;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
				}
			}
			return (int)~crc;
		}
	}

	public struct AnimatorStateInfo
	{
		private readonly int m_nameHash;

		internal AnimatorStateInfo(int nameHash)
		{
			m_nameHash = nameHash;
		}

		public int nameHash { get { return m_nameHash; } }

		public bool IsName(string name)
		{
			return Animator.StringToHash(name) == m_nameHash;
		}
	}
}
