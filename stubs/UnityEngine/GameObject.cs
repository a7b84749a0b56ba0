// Stand-in for UnityEngine.GameObject: components, activation with the lifecycle calls, lookup and messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Keeps components in a list with the Transform first, and passes activation, registration and
	/// messages to Engine. Unlike Unity, the tag setter accepts any string, and FindWithTag returns
	/// null for an unknown tag where Unity throws.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_isAsset;
		internal bool m_dontDestroyOnLoad;
		private Transform m_transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			m_isAsset = asset;
			m_transform = new Transform();
			Attach(m_transform);
			if (!asset)
			{
				Engine.Register(this);
			}
		}

		internal GameObject(string name, bool asset, bool rectTransform)
		{
			this.name = name;
			m_isAsset = asset;
			m_transform = rectTransform ? new RectTransform() : new Transform();
			Attach(m_transform);
			if (!asset)
			{
				Engine.Register(this);
			}
		}

		public Transform transform { get { return m_transform; } }

		public GameObject gameObject { get { return this; } }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public int layer { get; set; }

		/// <summary>
		/// Any string is accepted here, while Unity throws when the tag is not defined in the
		/// project.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (m_destroyed || m_isAsset || !m_activeSelf)
				{
					return false;
				}
				Transform p = m_transform.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public bool CompareTag(string t)
		{
			return tag == t;
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			if (wasActive)
			{
				Engine.NotifyActiveChanged(this, false);
			}
			m_activeSelf = value;
			if (!wasActive && activeInHierarchy)
			{
				Engine.NotifyActiveChanged(this, true);
			}
		}

		internal void Attach(Component c)
		{
			c.m_gameObject = this;
			m_components.Add(c);
		}

		internal void ReplaceTransform(Transform t)
		{
			m_components.Remove(m_transform);
			m_transform = t;
			t.m_gameObject = this;
			m_components.Insert(0, t);
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(RectTransform))
			{
				if (!(m_transform is RectTransform))
				{
					RectTransform rt = new RectTransform();
					rt.CopyFrom(m_transform);
					ReplaceTransform(rt);
				}
				return m_transform;
			}
			foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type requiredType in required.m_types)
				{
					if (GetComponent(requiredType) == null)
					{
						AddComponent(requiredType);
					}
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			if (!m_isAsset)
			{
				SerializedFields.FillPlaceholders(c);
				Engine.OnComponentAdded(c);
			}
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
			{
				if (type.IsInstanceOfType(c) && !c.m_destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_components)
			{
				if (!c.m_destroyed && c.GetType().Name == type)
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_components)
			{
				if (c is T && !c.m_destroyed)
				{
					return (T)(object)c;
				}
			}
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in m_components)
			{
				if (c is T && !c.m_destroyed)
				{
					list.Add((T)(object)c);
				}
			}
			return list.ToArray();
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			foreach (Component c in m_components)
			{
				if (type.IsInstanceOfType(c) && !c.m_destroyed)
				{
					list.Add(c);
				}
			}
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			CollectInChildren(list, includeInactive);
			return list.ToArray();
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			foreach (Component c in GetComponentsInChildren<Component>(includeInactive))
			{
				if (type.IsInstanceOfType(c))
				{
					list.Add(c);
				}
			}
			return list.ToArray();
		}

		private void CollectInChildren<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !m_activeSelf)
			{
				return;
			}
			list.AddRange(GetComponents<T>());
			foreach (Transform child in m_transform.m_children.ToArray())
			{
				child.gameObject.CollectInChildren(list, includeInactive);
			}
		}

		/// <summary>
		/// Inactive parents are searched too here; Unity's GetComponentInParent with no argument
		/// returns only components on active objects.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = m_transform; t != null; t = t.parent)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null)
				{
					return c;
				}
			}
			return default(T);
		}

		public T[] GetComponentsInParent<T>()
		{
			List<T> list = new List<T>();
			for (Transform t = m_transform; t != null; t = t.parent)
			{
				list.AddRange(t.gameObject.GetComponents<T>());
			}
			return list.ToArray();
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in m_components.ToArray())
			{
				if (c is MonoBehaviour && Engine.CallWithArgument((MonoBehaviour)c, methodName, value))
				{
					received = true;
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		/// <summary>
		/// The options argument is ignored and every receiver is optional, so nothing is logged
		/// when no object in the tree has the method, unlike Unity with RequireReceiver.
		/// </summary>
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			if (!activeInHierarchy)
			{
				return;
			}
			SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
			foreach (Transform child in m_transform.m_children.ToArray())
			{
				child.gameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
			}
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.AllSceneObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (name.Contains("/"))
				{
					string trimmed = name.TrimStart('/');
					if (go.transform.parent == null && trimmed.StartsWith(go.name + "/"))
					{
						GameObject found = FindActive(go.transform, trimmed.Substring(go.name.Length + 1).Split('/'), 0);
						if (found != null)
						{
							return found;
						}
					}
					else if (go.transform.parent == null && trimmed == go.name)
					{
						return go;
					}
				}
				else if (go.name == name)
				{
					return go;
				}
			}
			return null;
		}

		private static GameObject FindActive(Transform t, string[] names, int depth)
		{
			if (depth == names.Length)
			{
				return t.gameObject;
			}
			foreach (Transform child in t.m_children)
			{
				GameObject found = child.name == names[depth] && child.gameObject.activeSelf ? FindActive(child, names, depth + 1) : null;
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			foreach (GameObject go in Engine.AllSceneObjects())
			{
				if (go.activeInHierarchy && go.tag == tag)
				{
					return go;
				}
			}
			return null;
		}

	}
}
