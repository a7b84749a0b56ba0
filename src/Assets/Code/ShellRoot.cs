/*
 * Runs the menu shell: it keeps a stack of screens, a queue of state ids to run next, a list of
 * active transitions, and a header that shows gold, gems, rank and energy. Initialize picks the
 * first screen from the state JSON and the incoming parameters, and fills the header from local
 * player data. The intro transition then runs that screen, starts a menu tutorial, or takes the
 * first queued state. CreateScreen builds a screen from a prefab, and PushScreen and PopScreen
 * keep input on the top screen only. CreateTransition turns global input off until every
 * registered transition calls OnTransitionFinished. Update polls energy every frame, and
 * LateUpdate does one pass of deferred work after Initialize.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using TMPro;
using System;

public class ShellRoot : LoadableSceneContent
{
	#region Public Inspector Properties

	[SerializeField]RectTransform m_mainContentPanel;
	[SerializeField]RectTransform m_fullscreenContentPanel;
	[SerializeField]TextMeshProUGUI m_goldText;
	[SerializeField]TextMeshProUGUI m_crystalsText;
	[SerializeField]TextMeshProUGUI m_rankText;
	[SerializeField]TextMeshProUGUI m_rankProgressText;
	[SerializeField]UnityEngine.UI.Image m_rankProgressMeter;
	[SerializeField]Canvas m_canvas;
	[SerializeField]Animator m_energyAnimator;
	[SerializeField]TextMeshProUGUI m_energyCounter;
	[SerializeField]TextMeshProUGUI m_energyTimer;
	[SerializeField]UnityEngine.UI.Image m_energyMeter;
	[SerializeField]GameObject m_socialCounterParent;
	[SerializeField]TextMeshProUGUI m_socialCounterText;
	[SerializeField]GameObject m_inventoryFullParent;
	[SerializeField] AudioClip m_musicClip;
	/// <summary>
	/// When assigned, Initialize sets m_updateUnitCard so that LateUpdate fills this card with the
	/// player's helper unit.
	/// </summary>
	[SerializeField]UnitCardController m_helperUnitCard;
	[SerializeField]MenuTutorialManager m_menuTutorialManager;

	#endregion

	#region Private Properties

	/// <summary>
	/// DataStore key for XP that has been earned but not yet shown. Initialize subtracts it from
	/// TotalXP so the header shows the rank from before the award. XpValuePopup adds it back and
	/// removes the same key.
	/// </summary>
	public const string DS_XP_EARNED = "xpEarned";
	
	/// <summary>
	/// One-shot flag that LateUpdate clears the first time it runs after Initialize.
	/// </summary>
	protected bool m_updateUnitCard;

	/// <summary>
	/// Parameters for the default state. They are used once at intro and then set to null.
	/// </summary>
	protected StateParameters m_defaultScreenParameters;
	/// <summary>
	/// Queue of state ids. GoToNextState takes ids from the front.
	/// </summary>
	protected List<string> m_screenList;
	/// <summary>
	/// Matched by position with m_screenList. When this list is empty, the queued state gets null
	/// parameters.
	/// </summary>
	protected List<StateParameters> m_screenListParameters;
	/// <summary>
	/// The last element is the top screen and the only one with input enabled.
	/// </summary>
	protected List<BaseShellScreen> m_screenStack;
	/// <summary>
	/// Transitions that have disabled input. Input comes back when this list empties.
	/// </summary>
	protected List<ShellScreenTransition> m_activeTransitions;

	const float TIME_TO_ANIMATE_ENERGY_METER = 0.75f;

	/// <summary>
	/// While true, Update skips energy polling. Initialize resets it to false.
	/// </summary>
	bool m_ignoreEnergyChange = false;
	/// <summary>
	/// Last values drawn in the header. They are compared with live data to detect changes and
	/// serve as the start point of each tween.
	/// </summary>
	uint m_lastEnergy = 0;
	uint m_lastMaxEnergy = 0;
	long m_lastGold = 0;
	long m_lastCrystals = 0;
	string m_defaultStateId;

	#endregion

	#region Code

	#region Setup

	/// <summary>
	/// The lists are created before base.Awake so they are non-null for every later call, including
	/// the stack loop in Cleanup.
	/// </summary>
	protected override void Awake ()
	{
		UnityEngine.Application.targetFrameRate = 60;

		m_screenList = new List<string>();
		m_screenListParameters = new List<StateParameters>();
		m_screenStack = new List<BaseShellScreen>();
		m_activeTransitions = new List<ShellScreenTransition>();

		base.Awake();
	}

	public override void Initialize (StateParameters parameters)
	{
		// With no parameters, the shell falls back to the "menu" entry of Common/states.json.
		if (parameters == null) {
			parameters = new StateParameters(GameUtil.GetJSON("Common/states.json")["menu"] as Dictionary<string, object>);
		}

		base.Initialize(parameters);

		// The JSON default screen can be overridden below by ShellRootParameters or
		// BattleRewardsParameters.
		if (m_stateJsonData.ContainsKey("defaultScreen")) {
			m_defaultStateId = m_stateJsonData["defaultScreen"] as string;
		}

		GameMaster.Instance.CardLoader.CleanupUnusedImages ();

		PlayerDataDB pd = GameMaster.Instance.LocalPlayerData; 
		// The gold text gates the whole currency and rank block, so these widgets are expected to
		// be assigned together.
		if (m_goldText != null) {
			PlayerStatsDB stats = pd.Stats;
			DataStore ds = DataStore.Instance;

			long xpEarned = ds.Get<long> (DS_XP_EARNED, 0);
			// Pending XP is taken off the in-memory total so the rank shown is the one from before
			// the award. The XP popup later animates from this value and adds it back.
			if (xpEarned != 0) {
				Debug.Log ("removing xp from stats for level up thing: " + xpEarned);
				stats.TotalXP -= xpEarned;
			}

			// Seeding the last values and text first means the UpdateCurrency call below finds no
			// difference and starts no tween.
			m_lastGold = stats.Coins;
			m_lastCrystals = stats.Gems;
			m_goldText.text = string.Format ("{0:n0}", m_lastGold);
			m_crystalsText.text = string.Format ("{0:n0}", m_lastCrystals);

			UpdateCurrency ();

			uint rank = GameConstants.CalculatePlayerLevelFromTotalXp(stats.TotalXP);
			m_rankText.text = string.Format("{0:n0}", rank);
			long xpForCurrLevel = GameConstants.CalculateTotalXpForPlayerLevel(rank); //get xp amount for current level
			long xpForNextLevel = GameConstants.CalculateTotalXpForPlayerLevel(rank + 1); //get xp amount for next level
			long nextMinusCurrXp = xpForNextLevel - xpForCurrLevel;
			// Progress is the fraction of the way from the current level's XP threshold to the
			// next one. With thresholds 1000 and 1500 and TotalXP 1200, it is (1200-1000)/500 =
			// 0.4, so the text receives 40 and the meter 0.4.
			float rankProgress = (float)((double)(stats.TotalXP - xpForCurrLevel) / (double)(nextMinusCurrXp));
			Debug.Log ("rankProgress: " + rankProgress);
			m_rankProgressText.text = string.Format (Localization.Instance.Get ("strRankProgress"), (rankProgress * 100));
			m_rankProgressMeter.fillAmount = rankProgress;
		}

		if (m_energyCounter != null) {
			DateTime now = DateTime.UtcNow;

			m_ignoreEnergyChange = false;

			uint numEnergy = pd.GetCurrentEnergy (now);
			uint maxEnergy = pd.MaxEnergy;
			
			m_energyCounter.text = string.Format (Localization.Instance.Get ("strEnergyCounter"), numEnergy, maxEnergy);

			DateTime time = pd.GetNextEnergyTime (now);
			// When energy is full, the timer shows the full label. Otherwise it shows the minutes
			// and seconds until the next unit, for example 2 min 5 s gives "2:05".
			if (numEnergy == maxEnergy) {
				m_energyTimer.text = Localization.Instance.Get ("strEnergyFull");
			} else {
				TimeSpan timeToEnergy = time.Subtract (now);
				Debug.Log ("timetoEnergy: " + timeToEnergy + " -- " + time + " - " + now);
				m_energyTimer.text = string.Format ("{0:0}:{1:00}", timeToEnergy.Minutes, timeToEnergy.Seconds);
			}

			// The meter fill is the fraction of max energy, for example 3 of 10 gives 0.3. The
			// last values are stored so Update only animates when they change.
			float fillMeterPercent = (float)numEnergy / (float)maxEnergy;
			m_energyMeter.fillAmount = fillMeterPercent;
			m_lastEnergy = numEnergy;
			m_lastMaxEnergy = maxEnergy;
		}

		Debug.Log ("shellroot parameters: " + parameters);
		ShellRootParameters srp = parameters as ShellRootParameters;
		// ShellRootParameters with a startScreen replaces the default screen and supplies its
		// parameters. Without startScreen, both are left alone.
		if (srp != null) {
			if (srp.startScreen != null) {
				m_defaultStateId = srp.startScreen;
				m_defaultScreenParameters = srp.startScreenParameters;
			}
		} else {
			BattleRewardsParameters brp = parameters as BattleRewardsParameters;
            if (brp != null)
            {
                Debug.Log("got a brp");
                DungeonStory story = DataLibrary.Instance.GetDungeonStory(brp.DungeonStoryId);
                // After a battle, a special dungeon story sends the player to "storySelectSpecial"
                // instead of the default screen.
                if (story != null && story.IsSpecial)
                {
                    m_defaultStateId = "storySelectSpecial";
                }
            }
		}

		// A JSON screenList replaces the empty queue created in Awake.
		if (m_stateJsonData.ContainsKey("screenList")) {
			m_screenList = JSONUtil.GetStringListFromJSON(m_stateJsonData, "screenList", new List<string>());
		}

		// Filling the helper card is deferred to LateUpdate.
		if (m_helperUnitCard != null) {
			m_updateUnitCard = true;
		}

		UpdateSocialCounter ();
		UpdateInventoryFull ();
	}

	void Start ()
	{
	}

	protected override void Cleanup ()
	{
		// Always popping the current top screen lets each removal hand input to the screen below
		// and notify the tutorial manager.
		while (m_screenStack.Count > 0) {
			BaseShellScreen screen = m_screenStack[m_screenStack.Count - 1];
			Debug.Log ("shellroot cleanup screen: " + screen.name);
			PopScreen (screen);
		}

		base.Cleanup();

		if (m_helperUnitCard != null) {
			m_helperUnitCard.Cleanup();
		}	
	}

	/// <summary>
	/// Runs its body once per Initialize. It unloads unused assets, fades in the music over one
	/// second and fills the helper card. If the player has no display name, it runs
	/// createNewUserPopup and returns before the XP check. Otherwise, pending XP above zero opens
	/// xpValuePopup, which receives the header widgets and animates them directly.
	/// </summary>
	void LateUpdate ()
	{
		if (m_updateUnitCard) {
			Resources.UnloadUnusedAssets();

			if (m_musicClip != null) {
				GameMaster.Instance.DefaultMusicPlayer.TransitionToClip (m_musicClip, 1.0f);
			}

			m_updateUnitCard = false;
			HelperUpdatedSingle (GameMaster.Instance.LocalPlayerData.HelperInventoryUnitId);

			DataStore ds = DataStore.Instance;
		
			if (string.IsNullOrEmpty (GameMaster.Instance.LocalPlayerData.DisplayName)) {
				StateBehavior.RunState ("createNewUserPopup");
				return;
			}
			long xpEarned = ds.Get<long> (DS_XP_EARNED, 0);
			if (xpEarned > 0) {
				XpValuePopupParameters xpPP = new XpValuePopupParameters ();
				xpPP.xpEarned = xpEarned;
				xpPP.xpFillImage = m_rankProgressMeter;
				xpPP.rankText = m_rankText;
				xpPP.rankProgressText = m_rankProgressText;
				StateBehavior.RunState ("xpValuePopup", xpPP);
			}
		}
	}

	void Update ()
	{
		// Polls energy every frame unless a caller has set IgnoreEnergyChange.
		if (m_energyCounter != null && !m_ignoreEnergyChange) {
			UpdateEnergyTimer ();
		}
	}

	/// <summary>
	/// Lets the override below start the base class transition through StartCoroutine.
	/// </summary>
	IEnumerator BaseTransitionHelper(string transitionName)
	{
		return base.DoTransitionAnimationMain(transitionName);
	}

	/// <summary>
	/// On either intro, and only while the stack is empty, this runs the default state or the first
	/// queued state. Every case then starts the base transition and waits for it to finish.
	/// </summary>
	protected override IEnumerator DoTransitionAnimationMain(string transitionName)
	{
		switch(transitionName)
		{
		case "DoIntroNew":
		case "DoIntroRestore":
			if (m_screenStack.Count == 0) {
				Debug.Log ("do first state");
				if (!string.IsNullOrEmpty (m_defaultStateId)) {
					string stateId = m_defaultStateId;
					bool runState = true;
					PlayerDataDB localPlayer = GameMaster.Instance.LocalPlayerData;
					if (!string.IsNullOrEmpty (localPlayer.TutorialData.CurrentMenuTutorial)) {
						string startTutorial = localPlayer.TutorialData.CurrentMenuTutorial;
						TutorialManager tm = GameMaster.Instance.TutorialManager;
						TutorialManager.TutorialMenu tut = tm.GetMenuTutorial (startTutorial);
						// A menu tutorial starts only when the tutorial is known and no other
						// tutorial is current. If the tutorial names its own State, the default
						// state is not run.
						if ((tut != null) && (string.IsNullOrEmpty (localPlayer.TutorialData.CurrentTutorial))) {
							if (!string.IsNullOrEmpty(tut.State)) {
								runState = false;
							}
							m_menuTutorialManager.StartMenuTutorial (startTutorial, this);
						}
					}
					if (runState) {
						Debug.Log("-defaultScreen " + stateId);
						StateBehavior.RunState(stateId, m_defaultScreenParameters);
					}
					m_defaultScreenParameters = null;
				} else if (m_screenList.Count > 0) {
					GoToNextState();
				}
			}
			break;
		case "DoOutroDelete":
			break;
		case "DoOutroHide":
			break;
		}

		yield return (StartCoroutine(BaseTransitionHelper(transitionName)));
	}

	public void GoToNextState()
	{
		// Takes the front id and, if present, the front parameters, so both queues advance
		// together. When the queue is empty, it only logs.
		if (m_screenList.Count > 0) {
			string stateId = m_screenList[0];
			Debug.Log("-gotonextstate " + stateId);
			m_screenList.RemoveAt(0);

			StateParameters parameters = null;
			if (m_screenListParameters.Count > 0) {
				parameters = m_screenListParameters[0];
				m_screenListParameters.RemoveAt(0);
			}

			StateBehavior.RunState(stateId, parameters);
		} else {
			Debug.Log ("GoToNextState: out of next states");
		}
	}

	public T CreateScreen<T> (string prefabName, StateParameters parameters) where T : BaseShellScreen
	{
		// Returns null if creation fails or the screen that results is not a T.
		return CreateScreen(typeof(T), prefabName, parameters) as T;
	}

	/// <summary>
	/// Checks that screenType derives from BaseShellScreen, then instantiates the prefab. A
	/// BaseShellScreen already on the prefab is kept, even one of another type, which only gets a
	/// warning. If none is there, a component of screenType is added. ShellRoot is set before
	/// Initialize so the screen can reach the root while it initializes. On failure the instance is
	/// destroyed and null is returned. The screen is not pushed here.
	/// </summary>
	public BaseShellScreen CreateScreen (Type screenType, string prefabName, StateParameters parameters)
	{
		if (screenType == null) {
			Debug.LogError("Null screenType");
			return null;
		}

		if (! typeof(BaseShellScreen).IsAssignableFrom (screenType)) {
			Debug.LogError("Type " + screenType + " does not inherit from " + typeof(BaseShellScreen));
			return null;
		}

		GameObject instance = InstantiateViewHelper (prefabName);

		if (instance != null) {
			BaseShellScreen screen = instance.GetComponent (typeof(BaseShellScreen)) as BaseShellScreen;
			if (screen != null) {
				if (!screenType.IsAssignableFrom (screen.GetType ())) {
					Debug.LogWarning ("Prefab " + prefabName + " already has a screen attached: " + screen.GetType ());
				} else {

				}
			} else {
				screen = instance.AddComponent (screenType) as BaseShellScreen;

				if (screen == null) {
					Debug.LogError ("Could not add component of type " + screenType + " for some reason");
				}
			}
			if (screen != null) {
				screen.ShellRoot = this;
				screen.Initialize (parameters);

				return screen;
			}
		}

		if(instance != null) {
			DestroyObject(instance);
		}
		return null;
	}

	GameObject InstantiateViewHelper (string prefabName)
	{
		// Loads from a Resources folder and returns null if the prefab is missing or fails to
		// instantiate.
		GameObject prefab = Resources.Load<GameObject> (prefabName);
		if (prefab == null) {
			Debug.LogError ("Could not find prefab '" + prefabName + "'");
			return null;
		}

		GameObject instantiatedView = GameUtil.InstantiateScale (prefab);
		if (instantiatedView == null) {
			Debug.LogError ("Prefab '" + prefabName + "' is not a GameObject");
			return null;
		}

		return instantiatedView;
	}

	public void PushScreen (BaseShellScreen screen)
	{
		// A screen already in the stack is ignored with a warning, so no screen appears twice.
		if (m_screenStack.Contains (screen)) {
			Debug.LogWarning ("Screen stack already contains screen!");
			return;
		}
		if (m_screenStack.Count > 0) {
			// The previous top loses input so only the new top screen reacts.
			TopScreen.InputEnabled = false;
		}
		m_screenStack.Add (screen);
		screen.InputEnabled = true;

		// SetParent with worldPositionStays false keeps the prefab's local layout under the chosen
		// panel.
		RectTransform parent = screen.Fullscreen ? m_fullscreenContentPanel : m_mainContentPanel;
		screen.transform.SetParent ( parent, false);
	}

	public void PopScreen (BaseShellScreen screen)
	{
		// Any screen in the stack can be removed, not only the top one. A screen not in the stack
		// is ignored.
		if (m_screenStack.Remove (screen)) {
			if (m_menuTutorialManager != null) {
				m_menuTutorialManager.StateClosed (screen.StateId);
			}

			DestroyObject (screen.gameObject);

			// Whatever is now on top gets its input back.
			if (m_screenStack.Count > 0) {
				TopScreen.InputEnabled = true;
			}
		}
	}

	// Transition stuff
	
	public T CreateTransition<T> () where T : ShellScreenTransition
	{
		// A second active transition only triggers a warning. It is still created and tracked.
		if (m_activeTransitions.Count > 0) {
			Debug.LogWarning ("There is still another transition going on. If this is normal intended behavior, remove this warning.");
		}

		T transition = GameMaster.Instance.TransitionManager.CreateTransition<T> ();
		transition.ShellRoot = this;

		m_activeTransitions.Add (transition);
		SetInputsEnabled (false);
		return transition;
	}

	public void TransitionInFinished ()
	{
		if (m_menuTutorialManager != null) {
			m_menuTutorialManager.TransitionInFinished ();
		}
	}

	public void OnTransitionFinished (ShellScreenTransition transition)
	{
		// Input returns only when the last active transition finishes. An unknown transition is
		// logged and leaves input disabled.
		if (m_activeTransitions.Remove (transition)) {
			if (m_activeTransitions.Count == 0) {
				SetInputsEnabled (true);
			}
		} else {
			Debug.LogError ("Transition was not even in active list! Why are you trying to call this?");
		}
	}

	void SetInputsEnabled (bool enabled)
	{
		// The UI event system and the key detector are switched together.
		GameMaster.Instance.EventSystem.enabled = enabled;
		GameMaster.Instance.KeyDetector.enabled = enabled;
	}

	#endregion

	#region Private Methods

	public override void ActionKey (string key)
	{
		// Opens chooseHelper with HelperUpdated as the selection callback.
		if (key == "parentDesignatedHelper") {
			PlayerDataDB pd = GameMaster.Instance.LocalPlayerData;
			uint helperId = pd.HelperInventoryUnitId;
			InventoryUnitDataDB unitData = pd.GetUnit(helperId);
			Debug.Log ("helperId: " + helperId + ", unitData: " + unitData);

			InventoryScreenParameters invParameters = new InventoryScreenParameters();
			invParameters.unitsSelectedDelegate = HelperUpdated;
			StateBehavior.RunState("chooseHelper", invParameters);
		} else if (key == "BattleButton") {
			if (TopScreen.StateId == "teamSelect") {
				TopScreen.ActionKey(key);
			} else if (TopScreen is TeamUnitSelectScreen && (TopScreen as TeamUnitSelectScreen).ShouldBackOnBattleButton) {
				TopScreen.ActionKey ("ButtonBack");
			} else {
				base.ActionKey (key);
			}
		} else {
			base.ActionKey(key);
		}
	}

	// Helper

	public void HelperUpdated(List<InventoryUnitDataDB> unitsData)
	{
		// Selection callback from chooseHelper. It does nothing without a card or a selection.
		// Otherwise it stores the first unit as the helper, saves player data and refreshes the
		// card.
		if (m_helperUnitCard == null) {
			return;
		}

		if (unitsData == null || unitsData.Count == 0) {
			return;
		}

		PlayerDataDB pd = GameMaster.Instance.LocalPlayerData;

		uint helperInventoryId = unitsData[0].InventoryUnitId;
		pd.HelperInventoryUnitId = helperInventoryId;
		GameMaster.Instance.SavePlayerData();

		HelperUpdatedSingle (helperInventoryId);
	}

	void HelperUpdatedSingle (uint helperInventoryId)
	{
		PlayerDataDB pd = GameMaster.Instance.LocalPlayerData;
		
		// An unknown inventory id leaves the card unchanged.
		InventoryUnitDataDB helperData = pd.GetUnit(helperInventoryId);
		if (helperData == null) {
			return;
		}
		m_helperUnitCard.InventoryUnitData = helperData;
	}

	public void UpdateSocialCounter ()
	{
		if (m_socialCounterParent == null) {
			return; 
		}

		// Adds the counts for message kinds 2 and 1. The badge is hidden when the total is zero.
		int numMessages = GameMaster.Instance.LocalPlayerData.MessageCount (2, true);
		numMessages += GameMaster.Instance.LocalPlayerData.MessageCount (1, true);

		if (numMessages == 0) {
			m_socialCounterParent.SetActive (false);
			return;
		}

		m_socialCounterParent.SetActive (true);
		m_socialCounterText.text = "" + numMessages;
	}

	public void UpdateInventoryFull ()
	{
		if (m_inventoryFullParent == null) {
			return; 
		}

		// The warning object is shown exactly while the player is over inventory capacity.
		m_inventoryFullParent.SetActive (GameMaster.Instance.LocalPlayerData.OverInventoryCapacity ());
	}

	public void UpdateCurrency ()
	{
		if (m_goldText == null) {
			return;
		}

		PlayerStatsDB stats = GameMaster.Instance.LocalPlayerData.Stats;

		long endGoldCount = stats.Coins;
		long startGoldCount = m_lastGold;
		// Each currency tweens from the last shown value to the live one over one second, for
		// example 500 to 800. The last value is updated at once so a repeat call does not start
		// the same tween again.
		if (startGoldCount != endGoldCount) {
			StartCoroutine (TweenNumberText (m_goldText, "{0:n0}", startGoldCount, endGoldCount, 1));
			m_lastGold = endGoldCount;
		}

		long endCrystalCount = stats.Gems;
		long startCrystalCount = m_lastCrystals;
		if (startCrystalCount != endCrystalCount) {
			StartCoroutine (TweenNumberText (m_crystalsText, "{0:n0}", startCrystalCount, endCrystalCount, 1));
			m_lastCrystals = endCrystalCount;
		}
	}

	/// <summary>
	/// Eases from start to end, rewriting the text only when the whole number changes, and always
	/// ends on the exact end value. A duration of 0 or less skips the loop and writes end
	/// immediately.
	/// </summary>
	IEnumerator TweenNumberText (TextMeshProUGUI textField, string format, long start, long end, float duration)
	{
		float elapsedTime = 0f;

		long lastValue = start;

		while (elapsedTime < duration) {
			double t = 1;
			if (duration > 0f) {
				t = Mathf.Min (1, elapsedTime / duration);
			}
			// This is the smoothstep curve 3t²-2t³. At t=0.25 it gives 0.15625, so a 500 to 800
			// tween shows 546.
			t = (-2f * t * t * t) + (3f * t * t); //do something funky?

			long tweenedValue = (long)((end - start) * t) + start;

			if (tweenedValue != lastValue) {
				textField.text = string.Format (format, tweenedValue);

				lastValue = tweenedValue;
			}

			yield return null;
			elapsedTime += Time.deltaTime;
		} 

		textField.text = string.Format (format, end);
	}

	public void UpdateEnergyTimer ()
	{
		PlayerDataDB pd = GameMaster.Instance.LocalPlayerData;
		
		DateTime now = DateTime.UtcNow;

		uint numEnergy = pd.GetCurrentEnergy (now);
		uint maxEnergy = pd.MaxEnergy;
		DateTime nextTime = pd.GetNextEnergyTime (now);

		double timeToEnergy = 0;

		bool updatedEnergy = false;

		// The counter is redrawn when either current or max energy differs from the last drawn
		// value, and the full label appears once energy reaches max.
		if (numEnergy != m_lastEnergy) {
			m_lastEnergy = numEnergy;
			m_energyCounter.text = string.Format (Localization.Instance.Get ("strEnergyCounter"), numEnergy, maxEnergy);
			if (numEnergy >= maxEnergy) {
				m_energyTimer.text = Localization.Instance.Get ("strEnergyFull");
			}

			updatedEnergy = true;
		}

		if (maxEnergy != m_lastMaxEnergy) {
			m_lastMaxEnergy = maxEnergy;
			m_energyCounter.text = string.Format (Localization.Instance.Get ("strEnergyCounter"), numEnergy, maxEnergy);
			
			updatedEnergy = true;
		}

		if (updatedEnergy) {
			// Each change starts a meter animation from the meter's current fill, so a change
			// mid-animation continues from where the bar stands.
			float startFillAmount = m_energyMeter.fillAmount;
			float targetFillAmount = (float)numEnergy / (float)maxEnergy;

			StartCoroutine(UpdateEnergyFillMeter(startFillAmount, targetFillAmount));
		}

		// While below max, the countdown shows minutes and seconds until the next unit.
		if (numEnergy < maxEnergy) {
			TimeSpan ts = nextTime.Subtract (now);
			double newTimeToTransition = ts.TotalSeconds;
			if (newTimeToTransition != timeToEnergy) {
				timeToEnergy = newTimeToTransition;
				m_energyTimer.text = string.Format("{0:0}:{1:00}", ts.Minutes, ts.Seconds);
			}
		}
	}
	
	public void SwapEnergyTimer ()
	{
		if (m_energyAnimator != null) {
			// Fires the "Swap" trigger on the energy animator when one is assigned.
			m_energyAnimator.SetTrigger ("Swap");
		}
	}

	/// <summary>
	/// Uses the same smoothstep easing as the number tween over TIME_TO_ANIMATE_ENERGY_METER
	/// seconds, then sets the exact end fill.
	/// </summary>
	IEnumerator UpdateEnergyFillMeter (float startPercent, float endPercent)
	{
		float elapsedTime = 0f;

		while (elapsedTime < TIME_TO_ANIMATE_ENERGY_METER) {
			float t = 1;
			if (TIME_TO_ANIMATE_ENERGY_METER > 0f) {
				t = Mathf.Min (1, elapsedTime / TIME_TO_ANIMATE_ENERGY_METER);
			}
			t = (-2f * t * t * t) + (3f * t * t); //do something funky?

			m_energyMeter.fillAmount = Mathf.Lerp(startPercent, endPercent, t);

			yield return null;
			elapsedTime += Time.deltaTime;
		} 

		m_energyMeter.fillAmount = endPercent;
	}

	public bool TutorialActive ()
	{
		// False when no tutorial manager is assigned. TransactionFinished and SendTutorialMessage
		// forward only while this is true.
		return m_menuTutorialManager != null && m_menuTutorialManager.IsActive ();
	}

	public void TransactionFinished (bool success)
	{
		if (TutorialActive ()) {
			m_menuTutorialManager.TransactionFinished (success);
		}
	}

	public void SendTutorialMessage (string message)
	{
		if (TutorialActive ()) {
			m_menuTutorialManager.SendTutorialMessage (message);
		}
	}
	
	#endregion
	#endregion

	#region Accessors
	public Canvas Canvas
	{
		get {
			return m_canvas;
		}
	}
	public List<BaseShellScreen> ScreenStack
	{
		get {
			return m_screenStack;
		}
	}
	public List<ShellScreenTransition> ActiveTransitions
	{
		get {
			return m_activeTransitions;
		}
	}
	public float CanvasReferenceWidth
	{
		get {
			// Canvas width in reference units, for example 2160 pixels at scale factor 2 gives
			// 1080.
			return m_canvas.pixelRect.width / m_canvas.scaleFactor;
		}
	}
	public BaseShellScreen TopScreen
	{
		get {
			// Null when the stack is empty.
			if (m_screenStack.Count > 0) {
				return m_screenStack[m_screenStack.Count - 1];
			}
			return null;
		}
	}
	public virtual int NumScreensAtWhichBackQuits
	{
		get {
			// Returns 1 here. It is virtual so derived shells can return another count.
			return 1;
		}
	}
	public bool IgnoreEnergyChange
	{
		get {
			return m_ignoreEnergyChange;
		}
		set {
			m_ignoreEnergyChange = value;
		}
	}
	#endregion
}

/// <summary>
/// Parameters that choose the shell's first screen. startScreenParameters is used only when
/// startScreen is set.
/// </summary>
public class ShellRootParameters : StateParameters
{
	public string startScreen;
	public StateParameters startScreenParameters;
}
