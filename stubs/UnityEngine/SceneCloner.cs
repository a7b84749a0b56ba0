// Stand-in for Unity's instantiation: copies a GameObject hierarchy with its components' serialized fields,
// pointing references inside the copied hierarchy at their copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class SceneCloner
	{
		internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3 position, Quaternion rotation, bool setPose)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject sourceGo = original as GameObject;
			Component sourceComp = original as Component;
			if (sourceGo == null && sourceComp == null)
			{
				return original.CloneAsset();
			}
			if (sourceGo == null)
			{
				sourceGo = sourceComp.gameObject;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
			GameObject copy = CopyHierarchy(sourceGo, map);
			copy.name = sourceGo.name + "(Clone)";
			if (parent != null)
			{
				copy.transform.SetParent(parent, worldSpace);
			}
			if (setPose)
			{
				copy.transform.position = position;
				copy.transform.rotation = rotation;
			}
			Engine.ActivateClone(copy);
			return sourceComp == null ? (Object)copy : map[sourceComp];
		}

		internal static Object CloneAsset(GameObject prefab)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
			return CopyHierarchy(prefab, map);
		}

		private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = CreateCopies(source, null, map);
			foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
			{
				Component from = pair.Key as Component;
				if (from != null && !(from is Transform))
				{
					CopyFields(from, (Component)pair.Value, map);
				}
			}
			return copy;
		}

		private static GameObject CreateCopies(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name, true, source.transform is RectTransform);
			copy.m_activeSelf = source.m_activeSelf;
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.transform.CopyPose(source.transform);
			if (parent != null)
			{
				copy.transform.m_parent = parent;
				parent.m_children.Add(copy.transform);
			}
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (Component c in source.m_components)
			{
				if (c is Transform || c.m_destroyed)
				{
					continue;
				}
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.Attach(cc);
				map[c] = cc;
			}
			foreach (Transform child in source.transform.m_children)
			{
				CreateCopies(child.gameObject, copy.transform, map);
			}
			return copy;
		}

		private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			Behaviour fb = from as Behaviour;
			if (fb != null)
			{
				((Behaviour)to).enabled = fb.enabled;
			}
			for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				bool engineType = SerializedFields.IsEngineType(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (engineType || SerializedFields.IsSerialized(f))
					{
						f.SetValue(to, Remap(f.GetValue(from), map));
					}
				}
			}
		}

		private static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value == null)
			{
				return null;
			}
			Object obj = value as Object;
			if (obj != null)
			{
				Object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : value;
			}
			UnityEngine.Events.UnityEventBase unityEvent = value as UnityEngine.Events.UnityEventBase;
			if (unityEvent != null)
			{
				return unityEvent.CopyPersistentCalls(o => (Object)Remap(o, map));
			}
			Array arr = value as Array;
			if (arr != null)
			{
				Array copy = (Array)arr.Clone();
				for (int i = 0; i < copy.Length; i++)
				{
					copy.SetValue(Remap(copy.GetValue(i), map), i);
				}
				return copy;
			}
			Type type = value.GetType();
			// Dictionaries and sets are copied with their entries as they are, whereas Unity does
			// not serialize these types, so its clones get only what field initializers or
			// constructors set.
			if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) || type.GetGenericTypeDefinition() == typeof(HashSet<>)))
			{
				return Activator.CreateInstance(type, value);
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
				{
					list.Add(Remap(item, map));
				}
				return list;
			}
			if (type.IsClass && type.IsSerializable && !(value is Delegate) && type.Assembly != typeof(object).Assembly)
			{
				object copy = Activator.CreateInstance(type, true);
				foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (SerializedFields.IsSerialized(f))
					{
						f.SetValue(copy, Remap(f.GetValue(value), map));
					}
				}
				return copy;
			}
			return value;
		}

		private class ReferenceComparer : IEqualityComparer<Object>
		{
			public static readonly ReferenceComparer Instance = new ReferenceComparer();

			public bool Equals(Object a, Object b)
			{
				return ReferenceEquals(a, b);
			}

			public int GetHashCode(Object o)
			{
				return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
			}
		}
	}
}
