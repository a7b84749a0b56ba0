// Stand-in for Unity's serialization of a component's fields: which fields are serialized, and blank placeholders
// for the engine-typed references that a scene or prefab would have wired.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class SerializedFields
	{
		internal static bool IsEngineType(Type t)
		{
			string ns = t.Namespace;
			return ns != null && (ns.StartsWith("UnityEngine") || ns == "TMPro");
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized)
			{
				return false;
			}
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		internal static void FillPlaceholders(Component c)
		{
			FillPlaceholders(c, null);
		}

		/// <summary>
		/// Gives each null serialized field an empty array or list, or a new child object,
		/// component or blank asset named after it; Unity leaves unassigned object references null,
		/// though it too makes serialized arrays and lists empty.
		/// </summary>
		internal static void FillPlaceholders(Component c, HashSet<string> wired)
		{
			for (Type t = c.GetType(); t != null && !IsEngineType(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!IsSerialized(f) || f.IsDefined(typeof(HideInInspector), false) || f.GetValue(c) != null || (wired != null && wired.Contains(f.Name)))
					{
						continue;
					}
					object value = Placeholder(c, f.Name, f.FieldType);
					if (value != null)
					{
						f.SetValue(c, value);
					}
				}
			}
		}

		private static object Placeholder(Component owner, string fieldName, Type type)
		{
			if (type.IsArray)
			{
				return Array.CreateInstance(type.GetElementType(), 0);
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Activator.CreateInstance(type);
			}
			if (!IsEngineType(type) || type.IsAbstract || !typeof(Object).IsAssignableFrom(type))
			{
				return null;
			}
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = new GameObject(fieldName, owner.gameObject.m_isAsset, owner.transform is RectTransform);
				go.transform.SetParent(owner.transform, false);
				if (type == typeof(GameObject))
				{
					return go;
				}
				if (typeof(Transform).IsAssignableFrom(type))
				{
					return type == typeof(RectTransform) ? go.AddComponent(typeof(RectTransform)) : go.transform;
				}
				return go.AddComponent(type);
			}
			if (Resources.IsArt(type))
			{
				Object art = (Object)Activator.CreateInstance(type, true);
				art.name = fieldName;
				return art;
			}
			return null;
		}
	}
}
