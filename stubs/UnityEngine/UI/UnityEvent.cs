// Stand-in for UnityEngine.Events.UnityEvent: a list of listeners run in order by Invoke.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public class UnityEvent : UnityEventBase
	{
		private readonly List<UnityAction> m_listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			m_listeners.Add(call);
		}

		/// <summary>
		/// In both events this drops only the first matching entry. Unity removes every copy of
		/// that listener.
		/// </summary>
		public void RemoveListener(UnityAction call)
		{
			m_listeners.Remove(call);
		}

		public void RemoveAllListeners()
		{
			m_listeners.Clear();
		}

		public void Invoke()
		{
			InvokePersistentCalls();
			foreach (UnityAction call in m_listeners.ToArray())
			{
				call();
			}
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		private readonly List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			m_listeners.Add(call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			m_listeners.Remove(call);
		}

		public void RemoveAllListeners()
		{
			m_listeners.Clear();
		}

		public void Invoke(T0 arg0)
		{
			InvokePersistentCalls(arg0);
			foreach (UnityAction<T0> call in m_listeners.ToArray())
			{
				call(arg0);
			}
		}
	}
}
