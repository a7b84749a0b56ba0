/*
 * Animates a pending XP award on the shell header's rank text, progress text and meter, which it
 * receives by reference. After the animation it adds the XP to player stats and removes the stored
 * key. It then waits for its own intro transition, closes itself and, if any level was gained,
 * opens the rank-up popup with the stored rewards.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class XpValuePopup : BaseShellScreen
{
	#region Public Inspector Properties

	[SerializeField] RectTransform m_container;
	[SerializeField] TextMeshProUGUI m_xpValue;
	[SerializeField] float m_timeToAnimate = 1f;
	[SerializeField] float m_initialWaitTime = 0.3f;

	#endregion

	#region Private Properties

	TextMeshProUGUI m_rankProgressText;
	TextMeshProUGUI m_rankText;

	/// <summary>
	/// Set by OnTransitionInFinished. FillXpBar waits on it before closing the popup.
	/// </summary>
	bool m_transitionFinished;
	long m_xpEarned;
	Image m_xpFillImage;

	#endregion

	#region Setup

	protected override void Awake()
	{
		base.Awake();

		m_transitionFinished = false;
	}

	public override void Initialize(StateParameters parameters)
	{
		base.Initialize(parameters);
		XpValuePopupParameters xpParams = parameters as XpValuePopupParameters;
		if (xpParams != null) {
			m_xpFillImage = xpParams.xpFillImage;
			m_xpEarned = xpParams.xpEarned;
			m_rankProgressText = xpParams.rankProgressText;
			m_rankText = xpParams.rankText;
			m_xpValue.text = string.Format(Localization.Instance.Get("strXpValueXp"), m_xpEarned);
		}

		// The coroutine runs on the shell root's MonoBehaviour rather than on this popup.
		m_shellRoot.StartCoroutine(FillXpBar());
	}

	#endregion

	/// <summary>
	/// The start XP is the total that ShellRoot reduced by the pending amount. For a start of 1200
	/// with 500 earned and thresholds 1000, 1500 and 2100, the end XP is 1700 and one level is
	/// gained. The bar eases toward it, and the rank text steps up when the animated XP passes the
	/// next threshold.
	/// </summary>
	IEnumerator FillXpBar()
	{
		yield return new WaitForSeconds(m_initialWaitTime);

		PlayerDataDB pd = GameMaster.Instance.LocalPlayerData;
		PlayerStatsDB stats = pd.Stats;
		long startXp = stats.TotalXP;
		uint startRank = GameConstants.CalculatePlayerLevelFromTotalXp(startXp);
		long xpForStartLevel = GameConstants.CalculateTotalXpForPlayerLevel(startRank); //get xp amount for current level
		long endXp = startXp + m_xpEarned;
		uint endRank = GameConstants.CalculatePlayerLevelFromTotalXp(endXp);
		int levelsGained = (int)(endRank - startRank);

		Debug.Log("startXp: " + startXp + ", endXp: " + endXp + ", levelsGained: " + levelsGained);

		long xpForCurrLevel = xpForStartLevel;
		uint currRank = startRank;
		long xpForNextLevel = GameConstants.CalculateTotalXpForPlayerLevel(startRank + 1);
		long nextMinusCurrXp = xpForNextLevel - xpForCurrLevel;
		long currXp = startXp;

		float elapsedTime = 0f;
		string rankProgressString = Localization.Instance.Get("strRankProgress");
		float rankProgress;
		while (elapsedTime < m_timeToAnimate) {
			if (currXp > xpForNextLevel) {
				currRank++;
				m_rankText.text = string.Format("{0:n0}", currRank);
				xpForCurrLevel = GameConstants.CalculateTotalXpForPlayerLevel(currRank); //get xp amount for current level
				xpForNextLevel = GameConstants.CalculateTotalXpForPlayerLevel(currRank + 1); //get xp amount for next level
				nextMinusCurrXp = xpForNextLevel - xpForCurrLevel;
			}

			float t = 1f;
			t = Mathf.Min (1, elapsedTime / m_timeToAnimate);
			t = (-2f * t * t * t) + (3f * t * t); //do something funky?

			long currXpEarned = (long)(m_xpEarned * t);
			currXp = startXp + currXpEarned;
			// Progress is measured against the level currently being animated, so the bar restarts
			// from the new threshold after each step.
			rankProgress = (float)((double)(currXp - xpForCurrLevel) / (double)nextMinusCurrXp);
			m_rankProgressText.text = string.Format(rankProgressString, (rankProgress * 100));
			m_xpFillImage.fillAmount = rankProgress;
			
			yield return null;
			elapsedTime += Time.deltaTime;
		}

		// Commits the award and persists removal of the key, so the shell does not show this popup
		// again.
		stats.TotalXP += m_xpEarned;

		DataStore ds = DataStore.Instance;
		ds.RemoveKey("xpEarned");
		ds.SynchToDisk();

		// Recomputes rank and progress from the committed total so the final display does not
		// depend on frame timing. In the example, (1700-1500)/(2100-1500) gives about 0.333.
		currRank = GameConstants.CalculatePlayerLevelFromTotalXp(stats.TotalXP);
		m_rankText.text = string.Format("{0:n0}", currRank);
		xpForCurrLevel = GameConstants.CalculateTotalXpForPlayerLevel(currRank); //get xp amount for current level
		xpForNextLevel = GameConstants.CalculateTotalXpForPlayerLevel(currRank + 1); //get xp amount for next level
		nextMinusCurrXp = xpForNextLevel - xpForCurrLevel;
		rankProgress = (float)((double)(stats.TotalXP - xpForCurrLevel) / (double)(nextMinusCurrXp));
		Debug.Log("rankProgress: " + rankProgress);
		m_rankProgressText.text = string.Format(Localization.Instance.Get("strRankProgress"), (rankProgress * 100));
		m_xpFillImage.fillAmount = rankProgress;

		// The popup is not removed before its intro transition has finished.
		while (!m_transitionFinished) {
			yield return null;
		}

		StateBehavior.RemoveTopState ();
		if (levelsGained > 0) {
			Debug.Log ("run rump");
			// The rank-up rewards come from the DataStore and default to an empty dictionary. A
			// reward list longer than the levels gained triggers a warning only.
			Dictionary<string, object> jsonData = DataStore.Instance.Get<Dictionary<string, object>> ("rankUpRewards", new Dictionary<string, object> ());
			List<GameConstants.RankUpRewards> rewardsList = GameConstants.RankUpRewards.DeserializeRankUps (jsonData);
			if (levelsGained < rewardsList.Count) {
				Debug.LogWarning ("warning, levelsgained (" + levelsGained + ") does not equal rewardsList.count (" + rewardsList.Count + ")");
			}

			RankUpMessagingPopupParameters rumpp = new RankUpMessagingPopupParameters ();
			rumpp.remainingRewards = rewardsList; 
			StateBehavior.RunState ("rankUpPopup", rumpp);
		}
	}

	public override void OnTransitionInFinished()
	{
		base.OnTransitionInFinished();

		m_transitionFinished = true;
	}
}

public class XpValuePopupParameters : StateParameters
{
	/// <summary>
	/// These widgets belong to the shell header and are written directly by the popup.
	/// </summary>
	public Image xpFillImage;
	public long xpEarned;
	public TextMeshProUGUI rankText;
	public TextMeshProUGUI rankProgressText;
}
