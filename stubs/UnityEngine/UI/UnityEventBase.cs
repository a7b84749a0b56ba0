// Stand-in for UnityEngine.Events.UnityEventBase: the persistent calls a scene or prefab wires to an event
// (target component, method, optional object or number argument, else the event's own value); an instantiated copy points them at the copied objects.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public abstract class UnityEventBase
	{
		internal List<PersistentCall> m_persistentCalls = new List<PersistentCall>();

		internal class PersistentCall
		{
			public Object Target;
			public string MethodName;
			public object Argument;
		}

		internal void AddPersistentCall(Object target, string methodName, object argument)
		{
			m_persistentCalls.Add(new PersistentCall { Target = target, MethodName = methodName, Argument = argument });
		}

		internal UnityEventBase CopyPersistentCalls(Func<Object, Object> remap)
		{
			UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			foreach (PersistentCall call in m_persistentCalls)
			{
				copy.AddPersistentCall(remap(call.Target), call.MethodName, call.Argument is Object ? remap((Object)call.Argument) : call.Argument);
			}
			return copy;
		}

		protected void InvokePersistentCalls(object dynamicArgument = null)
		{
			foreach (PersistentCall call in m_persistentCalls.ToArray())
			{
				if (call.Target == null)
				{
					continue;
				}
				MethodInfo method = Array.Find(call.Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
					m => m.Name == call.MethodName && (call.Argument == null || m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(call.Argument)));
				if (method == null)
				{
					Debug.LogError("No method " + call.MethodName + " on " + call.Target.GetType().Name);
					continue;
				}
				method.Invoke(call.Target, method.GetParameters().Length == 0 ? null : new object[] { call.Argument ?? dynamicArgument });
			}
		}
	}
}
