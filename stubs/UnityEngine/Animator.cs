// Stand-in for UnityEngine.Animator: parameters kept in dictionaries, the played state and speed; animates nothing.
using System.Collections.Generic;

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

		public float speed
		{
			get { return m_speed; }
			set { m_speed = value; }
		}

		public void SetTrigger(string name)
		{
			m_triggers.Add(name);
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
