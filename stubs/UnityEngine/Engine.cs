// Stand-in for the Unity player loop: the scene's objects, the lifecycle calls (OnGUI once a frame), coroutines, invokes,
// deferred destruction and scene loads, run one fixed time step per frame by RunFrames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		/// <summary>
		/// Each frame advances game time by exactly this step times timeScale, where Unity measures
		/// real frame times.
		/// </summary>
		public const float FrameStep = 1f / 30f;

		private static readonly List<GameObject> s_objects = new List<GameObject>();
		private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		private static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		private static readonly List<KeyValuePair<float, Action>> s_timers = new List<KeyValuePair<float, Action>>();
		private static readonly List<KeyValuePair<Object, float>> s_pendingDestroy = new List<KeyValuePair<Object, float>>();
		private static readonly List<SceneLoad> s_pendingLoads = new List<SceneLoad>();
		private static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
		internal static string s_activeScene = "";
		private static bool s_quitRequested;
		private static bool s_hasQuit;

		private class InvokeEntry
		{
			public MonoBehaviour Owner;
			public string Method;
			public float At;
			public float Repeat;
		}

		private class SceneLoad
		{
			public string Name;
			public bool Additive;
			public AsyncOperation Operation;
		}

		public static string ActiveSceneName { get { return s_activeScene; } }

		public static bool HasQuit { get { return s_hasQuit; } }

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count && !s_hasQuit; i++)
			{
				RunFrame();
			}
		}

		public static void RunFrame()
		{
			Time.s_frameCount++;
			Time.s_deltaTime = FrameStep * Time.timeScale;
			Time.s_time += Time.s_deltaTime;
			Time.s_unscaledTime += FrameStep;
			Input.BeginFrame();

			// Only Start, Update, LateUpdate and OnGUI are sent each frame; unlike Unity, no
			// FixedUpdate or physics step runs.
			List<MonoBehaviour> behaviours = LiveBehaviours();
			foreach (MonoBehaviour mb in behaviours)
			{
				if (!mb.m_started && mb.m_awoken && mb.isActiveAndEnabled)
				{
					mb.m_started = true;
					Call(mb, "Start");
				}
			}
			foreach (MonoBehaviour mb in behaviours)
			{
				if (mb.m_started && mb.isActiveAndEnabled)
				{
					Call(mb, "Update");
				}
			}
			RunInvokes();
			ResumeCoroutines(false);
			foreach (MonoBehaviour mb in LiveBehaviours())
			{
				if (mb.m_started && mb.isActiveAndEnabled)
				{
					Call(mb, "LateUpdate");
				}
			}
			GUILayout.BeginPass();
			foreach (MonoBehaviour mb in LiveBehaviours())
			{
				if (mb.m_started && mb.isActiveAndEnabled)
				{
					Call(mb, "OnGUI");
				}
			}
			GUILayout.EndPass();
			ResumeCoroutines(true);
			RunPendingDestroys();
			RunPendingLoads();
			if (s_quitRequested)
			{
				// Application.Quit takes effect only here, at the end of the frame, after pending
				// destroys and scene loads.
				Quit();
			}
		}

		internal static void RequestQuit()
		{
			s_quitRequested = true;
		}

		// As the player quits: OnApplicationQuit to every active behaviour, then each object is destroyed (OnDisable, OnDestroy).
		public static void Quit()
		{
			// Once quit, the engine stays stopped until Reset: RunFrames runs no more frames.
			if (s_hasQuit)
			{
				return;
			}
			s_hasQuit = true;
			foreach (MonoBehaviour mb in LiveBehaviours())
			{
				if (mb.isActiveAndEnabled)
				{
					Call(mb, "OnApplicationQuit");
				}
			}
			DestroyRoots();
		}

		private static void DestroyRoots()
		{
			foreach (GameObject go in RootObjects())
			{
				if (!go.m_destroyed)
				{
					DestroyNow(go);
				}
			}
		}

		/// <summary>
		/// Destroys the root objects first, so they still get OnDisable and OnDestroy, then empties
		/// the object list and all pending work; Time's frame count and clocks are not reset.
		/// </summary>
		public static void Reset()
		{
			DestroyRoots();
			s_objects.Clear();
			s_coroutines.Clear();
			s_invokes.Clear();
			s_timers.Clear();
			s_pendingDestroy.Clear();
			s_pendingLoads.Clear();
			Resources.ClearCache();
			s_activeScene = "";
			s_quitRequested = false;
			s_hasQuit = false;
			Time.timeScale = 1f;
		}

		public static GameObject[] RootObjects()
		{
			return s_objects.FindAll(go => go.transform.parent == null).ToArray();
		}

		internal static IEnumerable<GameObject> AllSceneObjects()
		{
			return s_objects.ToArray();
		}

		internal static void Register(GameObject go)
		{
			s_objects.Add(go);
		}

		private static List<MonoBehaviour> LiveBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in s_objects.ToArray())
			{
				foreach (Component c in go.m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && !mb.m_destroyed)
					{
						list.Add(mb);
					}
				}
			}
			return list;
		}

		internal static void OnComponentAdded(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && c.gameObject.activeInHierarchy)
			{
				Activate(mb);
			}
		}

		private static void Activate(MonoBehaviour mb)
		{
			if (!mb.m_awoken)
			{
				mb.m_awoken = true;
				Call(mb, "Awake");
			}
			if (mb.enabled && !mb.m_destroyed && mb.gameObject.activeInHierarchy)
			{
				Call(mb, "OnEnable");
			}
		}

		internal static void NotifyActiveChanged(GameObject go, bool active)
		{
			NotifyHierarchyActiveChanged(go, active);
		}

		internal static void NotifyHierarchyActiveChanged(GameObject go, bool active)
		{
			if (go.m_isAsset)
			{
				return;
			}
			foreach (Component c in go.m_components.ToArray())
			{
				Animator animator = c as Animator;
				if (animator != null && active && animator.enabled)
				{
					animator.PlayDefaultState();
				}
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_destroyed)
				{
					continue;
				}
				if (active)
				{
					Activate(mb);
				}
				else
				{
					if (mb.m_awoken && mb.enabled)
					{
						Call(mb, "OnDisable");
					}
					StopCoroutines(mb, co => true);
				}
			}
			foreach (Transform child in go.transform.m_children.ToArray())
			{
				if (child.gameObject.m_activeSelf)
				{
					NotifyHierarchyActiveChanged(child.gameObject, active);
				}
			}
		}

		internal static void ActivateClone(GameObject root)
		{
			List<GameObject> all = new List<GameObject>();
			CollectSubtree(root, all);
			foreach (GameObject go in all)
			{
				go.m_isAsset = false;
				Register(go);
			}
			if (root.activeInHierarchy)
			{
				NotifyHierarchyActiveChanged(root, true);
			}
		}

		private static void CollectSubtree(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			foreach (Transform child in go.transform.m_children)
			{
				CollectSubtree(child.gameObject, all);
			}
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + "." + name;
			MethodInfo m;
			if (s_methods.TryGetValue(key, out m))
			{
				return m;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (candidate.Name == name && candidate.GetParameters().Length <= 1)
					{
						m = candidate;
						break;
					}
				}
				if (m != null)
				{
					break;
				}
			}
			s_methods[key] = m;
			return m;
		}

		internal static void Call(MonoBehaviour mb, string name)
		{
			CallWithArgument(mb, name, null);
		}

		internal static bool CallWithArgument(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = FindMethod(mb.GetType(), name);
			if (m == null)
			{
				return false;
			}
			try
			{
				object result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new object[] { value });
				IEnumerator routine = result as IEnumerator;
				if (routine != null && mb.gameObject.activeInHierarchy)
				{
					StartCoroutine(mb, routine, null);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine co = new Coroutine();
			co.m_owner = owner;
			co.m_root = routine;
			co.m_methodName = methodName;
			co.m_stack.Push(routine);
			s_coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				if (co.m_owner == (object)owner && match(co))
				{
					co.m_done = true;
					s_coroutines.Remove(co);
				}
			}
		}

		private static void Step(Coroutine co)
		{
			while (!co.m_done)
			{
				IEnumerator top = co.m_stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(co);
					return;
				}
				if (!moved)
				{
					co.m_stack.Pop();
					if (co.m_stack.Count == 0)
					{
						Finish(co);
						return;
					}
					continue;
				}
				object current = top.Current;
				IEnumerator nested = current as IEnumerator;
				if (nested != null && !(current is CustomYieldInstruction))
				{
					co.m_stack.Push(nested);
					continue;
				}
				co.m_waitingOn = current;
				co.m_yieldFrame = Time.s_frameCount;
				WaitForSeconds wait = current as WaitForSeconds;
				if (wait != null)
				{
					co.m_resumeAt = Time.s_time + wait.m_seconds;
				}
				return;
			}
		}

		private static void Finish(Coroutine co)
		{
			co.m_done = true;
			s_coroutines.Remove(co);
		}

		private static bool IsReady(Coroutine co, bool endOfFrame)
		{
			object w = co.m_waitingOn;
			if (w is WaitForEndOfFrame)
			{
				return endOfFrame;
			}
			if (endOfFrame)
			{
				return false;
			}
			if (w is WaitForSeconds)
			{
				return Time.s_time >= co.m_resumeAt - 0.0001f;
			}
			if (w is Coroutine)
			{
				return ((Coroutine)w).m_done;
			}
			if (w is CustomYieldInstruction)
			{
				return !((CustomYieldInstruction)w).keepWaiting;
			}
			if (w is AsyncOperation)
			{
				return ((AsyncOperation)w).isDone;
			}
			return co.m_yieldFrame < Time.s_frameCount;
		}

		private static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				if (co.m_done)
				{
					continue;
				}
				if (co.m_owner == null || !co.m_owner.gameObject.activeInHierarchy)
				{
					Finish(co);
					continue;
				}
				if (IsReady(co, endOfFrame))
				{
					Step(co);
				}
			}
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			s_invokes.Add(new InvokeEntry { Owner = owner, Method = method, At = Time.s_time + time, Repeat = repeat });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string method)
		{
			s_invokes.RemoveAll(e => e.Owner == (object)owner && (method == null || e.Method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return s_invokes.Exists(e => e.Owner == (object)owner && e.Method == method);
		}

		internal static void After(float seconds, Action action)
		{
			s_timers.Add(new KeyValuePair<float, Action>(Time.s_time + seconds, action));
		}

		private static void RunInvokes()
		{
			foreach (KeyValuePair<float, Action> timer in s_timers.ToArray())
			{
				if (Time.s_time >= timer.Key - 0.0001f)
				{
					s_timers.Remove(timer);
					timer.Value();
				}
			}
			foreach (InvokeEntry e in s_invokes.ToArray())
			{
				if (e.Owner == null)
				{
					s_invokes.Remove(e);
					continue;
				}
				if (Time.s_time < e.At - 0.0001f || !e.Owner.isActiveAndEnabled)
				{
					continue;
				}
				if (e.Repeat > 0f)
				{
					e.At += e.Repeat;
				}
				else
				{
					s_invokes.Remove(e);
				}
				Call(e.Owner, e.Method);
			}
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			s_pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.s_time + delay));
		}

		private static void RunPendingDestroys()
		{
			foreach (KeyValuePair<Object, float> pair in s_pendingDestroy.ToArray())
			{
				if (Time.s_time >= pair.Value - 0.0001f)
				{
					s_pendingDestroy.Remove(pair);
					if (pair.Key != null)
					{
						DestroyNow(pair.Key);
					}
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go != null)
			{
				if (go.activeInHierarchy)
				{
					NotifyHierarchyActiveChanged(go, false);
				}
				List<GameObject> all = new List<GameObject>();
				CollectSubtree(go, all);
				foreach (GameObject g in all)
				{
					foreach (Component c in g.m_components.ToArray())
					{
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null && mb.m_awoken && !mb.m_destroyed)
						{
							Call(mb, "OnDestroy");
						}
					}
				}
				foreach (GameObject g in all)
				{
					foreach (Component c in g.m_components)
					{
						c.m_destroyed = true;
					}
					g.m_destroyed = true;
					s_objects.Remove(g);
				}
				if (go.transform.m_parent != null)
				{
					go.transform.m_parent.m_children.Remove(go.transform);
				}
				return;
			}
			Component comp = obj as Component;
			if (comp != null && !(comp is Transform))
			{
				MonoBehaviour mb = comp as MonoBehaviour;
				if (mb != null)
				{
					if (mb.m_awoken && mb.enabled && mb.gameObject.activeInHierarchy)
					{
						Call(mb, "OnDisable");
					}
					StopCoroutines(mb, co => true);
					if (mb.m_awoken)
					{
						Call(mb, "OnDestroy");
					}
				}
				comp.m_destroyed = true;
				if (comp.m_gameObject != null)
				{
					comp.m_gameObject.m_components.Remove(comp);
				}
				return;
			}
			obj.m_destroyed = true;
		}

		internal static AsyncOperation QueueSceneLoad(string name, bool additive)
		{
			AsyncOperation op = new AsyncOperation();
			s_pendingLoads.Add(new SceneLoad { Name = name, Additive = additive, Operation = op });
			return op;
		}

		private static void RunPendingLoads()
		{
			while (s_pendingLoads.Count > 0)
			{
				SceneLoad load = s_pendingLoads[0];
				s_pendingLoads.RemoveAt(0);
				if (!load.Additive)
				{
					foreach (GameObject go in s_objects.ToArray())
					{
						if (go.transform.parent == null && !go.m_dontDestroyOnLoad && !go.m_destroyed)
						{
							DestroyNow(go);
						}
					}
					s_activeScene = load.Name;
				}
				PrefabDescription.InstantiateScene(load.Name);
				// Even async loads are done by the end of the frame that queued them; in Unity
				// they take at least one frame.
				load.Operation.Complete();
			}
		}

		public static void LoadFirstScene(string name)
		{
			QueueSceneLoad(name, false);
			RunPendingLoads();
		}
	}
}
