/*
 * Static methods run and remove states by id, and every state object gets shared setup, back
 * handling and transition hooks. RunState looks the id up in the states table and picks the first
 * case that fits: a scene loaded through GameMaster, a popup prefab instantiated directly, or a
 * screen pushed on the current ShellRoot with intro and outro transitions. RemoveTopState undoes a
 * push: it starts the top screen's outro, calls its OnTransitionOutFinished(true) at once, and
 * restores the screen beneath. Subclasses override ActionKey for their buttons and
 * OnTransitionOutFinished to react to being closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/*
 * StateBehavior
 *    Base of every scene root, shell screen and popup. A state is named in Common/states.json, which says
 *    what serves it: a scene ("scene", "class", "additive"), a shell screen ("class", "prefab", "popup",
 *    "replace") or a PopupBase popup ("class", "prefab"); the rest of its entry is the state's json data.
 */
public class StateBehavior : MonoBehaviour
{
	public const string StatesJsonPath = "Common/states.json";

	protected string m_stateId;
	/// <summary>
	/// Starts empty and Initialize only swaps in non-null json, so it is never null for lookups
	/// such as the popup check in RemoveTopState.
	/// </summary>
	protected Dictionary<string, object> m_stateJsonData = new Dictionary<string, object>();
	protected bool m_noBack;
	protected Animator m_animator;
	/// <summary>
	/// Cleared when a transition animation starts; set by TransitionAnimationFinishedCB or, by
	/// default, one frame later.
	/// </summary>
	protected bool m_transitionAnimationFinished;
	private bool m_loadedAsyncly;

	public string StateId
	{
		get { return m_stateId; }
	}

	public bool LoadedAsyncly
	{
		get { return m_loadedAsyncly; }
	}

	public static StateBehavior TopState
	{
		get
		{
			// A top screen on the current shell root wins; otherwise it is the most recently
			// loaded scene that is active in the hierarchy.
			ShellRoot shellRoot = CurrentShellRoot;
			if (shellRoot != null && shellRoot.TopScreen != null)
			{
				return shellRoot.TopScreen;
			}
			List<LoadableSceneContent> scenes = LoadableSceneContent.LoadedScenes;
			for (int i = scenes.Count - 1; i >= 0; --i)
			{
				if (scenes[i] != null && scenes[i].gameObject.activeInHierarchy)
				{
					return scenes[i];
				}
			}
			return null;
		}
	}

	static ShellRoot CurrentShellRoot
	{
		get
		{
			// Prefers the newest active ShellRoot and otherwise the newest inactive one; e.g. with
			// shell roots [A active, B inactive], A is returned.
			ShellRoot inactive = null;
			List<LoadableSceneContent> scenes = LoadableSceneContent.LoadedScenes;
			for (int i = scenes.Count - 1; i >= 0; --i)
			{
				ShellRoot shellRoot = scenes[i] as ShellRoot;
				if (shellRoot == null)
				{
					continue;
				}
				if (shellRoot.gameObject.activeInHierarchy)
				{
					return shellRoot;
				}
				if (inactive == null)
				{
					inactive = shellRoot;
				}
			}
			return inactive;
		}
	}

	public static void RunState(string stateId)
	{
		RunState(stateId, null, null);
	}

	public static void RunState(string stateId, StateParameters parameters)
	{
		RunState(stateId, parameters, null);
	}

	public static void RunState(string stateId, StateParameters parameters, RectTransform parent)
	{
		Dictionary<string, object> states = GameUtil.GetJSON(StatesJsonPath);
		Dictionary<string, object> stateJson = states == null ? null : JSONUtil.GetObjectFromJSON(states, stateId, null) as Dictionary<string, object>;
		if (stateJson == null)
		{
			Debug.LogError("No state named " + stateId + " in " + StatesJsonPath);
			return;
		}

		// A caller's parameters object is reused, with the state's json and id written into it.
		if (parameters == null)
		{
			parameters = new StateParameters(stateJson);
		}
		else
		{
			parameters.StateJsonData = stateJson;
		}
		parameters.StateId = stateId;

		string className = JSONUtil.GetStringFromJSON(stateJson, "class", null);
		// Type.GetType returns null for a name it can't resolve, so an unknown class acts like no
		// class.
		Type stateType = className == null ? null : Type.GetType(className);
		string sceneName = JSONUtil.GetStringFromJSON(stateJson, "scene", null);
		// A scene entry takes priority over everything else; its class only picks the content
		// type, defaulting to LoadableSceneContent.
		if (sceneName != null)
		{
			bool additive = JSONUtil.GetBoolFromJSON(stateJson, "additive", false);
			string softType = JSONUtil.GetStringFromJSON(stateJson, "softType", null);
			GameMaster.Instance.LoadSceneContentEx(sceneName, additive, parameters.LoadAsyncly, stateType ?? typeof(LoadableSceneContent), softType, parameters, parameters.ContentLoadedDelegate);
			return;
		}

		string prefabName = JSONUtil.GetStringFromJSON(stateJson, "prefab", null);
		// Popups are instantiated and initialized directly and are not pushed on the shell root's
		// screen stack.
		if (stateType != null && typeof(PopupBase).IsAssignableFrom(stateType))
		{
			GameObject popupObject = GameUtil.InstantiateScale(Resources.Load<GameObject>(prefabName));
			if (parent != null)
			{
				popupObject.transform.SetParent(parent, false);
			}
			((StateBehavior)popupObject.GetComponent(stateType)).Initialize(parameters);
			return;
		}
		ShellRoot shellRoot = CurrentShellRoot;
		if (shellRoot == null)
		{
			Debug.LogError("No shell root to run state " + stateId + " on");
			return;
		}
		// Captured before PushScreen, so it is the screen being covered, not the new one.
		BaseShellScreen previous = shellRoot.TopScreen;
		BaseShellScreen screen = shellRoot.CreateScreen(stateType, prefabName, parameters);
		if (screen == null)
		{
			return;
		}
		shellRoot.PushScreen(screen);
		if (parent != null)
		{
			screen.transform.SetParent(parent, false);
		}

		bool popup = JSONUtil.GetBoolFromJSON(stateJson, "popup", false);
		bool replace = JSONUtil.GetBoolFromJSON(stateJson, "replace", false);
		ShellScreenTransition transition = shellRoot.CreateTransition<ShellScreenTransition>();
		screen.StartTransition(BaseTransition.TransitionNameIntroNew);
		// A popup sends no outro to the screen beneath it; replace ends that screen with a delete
		// outro, and a plain push only hides it.
		if (previous != null && !popup)
		{
			previous.StartTransition(replace ? BaseTransition.TransitionNameOutroDelete : BaseTransition.TransitionNameOutroHide);
		}
		transition.StartTransition(screen, popup ? null : previous, replace ? BaseTransition.TransitionBehavior.Replace : BaseTransition.TransitionBehavior.Push, true);
	}

	public static void RemoveTopState()
	{
		ShellRoot shellRoot = CurrentShellRoot;
		if (shellRoot == null || shellRoot.TopScreen == null)
		{
			Debug.LogWarning("No state to remove");
			return;
		}
		BaseShellScreen top = shellRoot.TopScreen;
		top.StartTransition(BaseTransition.TransitionNameOutroDelete);
		// Called right away instead of after the animation, so the deletion and any subclass
		// reaction run during this call.
		top.OnTransitionOutFinished(true);
		// Whatever ShellRoot reports as the top screen after that call is reactivated and replays
		// its restore intro.
		BaseShellScreen revealed = shellRoot.TopScreen;
		if (revealed != null)
		{
			revealed.gameObject.SetActive(true);
			revealed.StartTransition(BaseTransition.TransitionNameIntroRestore);
		}
		// Closing a popup stops here, because the screen under it got no outro when the popup
		// opened, so no pop transition runs.
		if (JSONUtil.GetBoolFromJSON(top.m_stateJsonData, "popup", false))
		{
			return;
		}
		shellRoot.CreateTransition<ShellScreenTransition>().StartTransition(revealed, null, BaseTransition.TransitionBehavior.Pop, true);
	}

	protected virtual void Awake()
	{
		m_animator = GetComponent<Animator>();
	}

	public virtual void Initialize(StateParameters parameters)
	{
		// Null parameters leave the id, the async flag and the json at their defaults.
		if (parameters != null)
		{
			m_stateId = parameters.StateId;
			m_loadedAsyncly = parameters.LoadAsyncly;
			if (parameters.StateJsonData != null)
			{
				m_stateJsonData = parameters.StateJsonData;
			}
		}
	}

	protected virtual void Cleanup()
	{
	}

	protected virtual void OnDestroy()
	{
		// Cleanup runs from OnDestroy, so a subclass that overrides OnDestroy must call base for
		// Cleanup to run.
		Cleanup();
	}

	protected virtual void DeleteSelf()
	{
		Destroy(gameObject);
	}

	public void SetNoBack(bool noBack)
	{
		m_noBack = noBack;
	}

	public void OnButton(Button button)
	{
		// Button GameObject names double as action keys, e.g. a button named ButtonBack triggers
		// back handling.
		ActionKey(button.name);
	}

	public virtual void ActionKey(string key)
	{
		if (key != "ButtonBack")
		{
			Debug.LogWarning("State " + m_stateId + " has no action for " + key);
			return;
		}
		ShellRoot shellRoot = CurrentShellRoot;
		int numScreens = shellRoot == null ? 0 : shellRoot.ScreenStack.Count;
		int quitAt = shellRoot == null ? 0 : shellRoot.NumScreensAtWhichBackQuits;
		// At or below the shell root's quit threshold back quits; with no shell root both counts
		// are 0, so back quits too.
		if (numScreens <= quitAt)
		{
			Application.Quit();
		}
		else if (shellRoot.TopScreen == this || !(this is BaseShellScreen))
		{
			RemoveTopState();
		}
	}

	public virtual void OnKeyPressed(KeyCode key)
	{
		if (key == KeyCode.Escape && !m_noBack)
		{
			ActionKey("ButtonBack");
		}
	}

	public Coroutine StartTransition(string transitionName)
	{
		// Coroutines can't start on an inactive object, so no transition runs and null is
		// returned.
		if (!gameObject.activeInHierarchy)
		{
			return null;
		}
		return StartCoroutine(DoTransitionAnimationMain(transitionName));
	}

	protected virtual IEnumerator DoTransitionAnimationMain(string transitionName)
	{
		m_transitionAnimationFinished = false;
		if (m_animator != null && m_animator.isActiveAndEnabled)
		{
			m_animator.SetTrigger(transitionName);
		}
		// Waits a single frame and then marks the transition finished, whether or not an animator
		// ran.
		yield return null;
		m_transitionAnimationFinished = true;
	}

	public void TransitionAnimationFinishedCB()
	{
		m_transitionAnimationFinished = true;
	}

	public virtual void OnTransitionInFinished()
	{
	}

	public virtual void OnTransitionOutFinished(bool delete)
	{
		// With delete the object is destroyed through DeleteSelf; otherwise it is only
		// deactivated, and RemoveTopState can reactivate it later.
		if (delete)
		{
			DeleteSelf();
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
