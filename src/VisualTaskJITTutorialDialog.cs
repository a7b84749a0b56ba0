/*
 * Shows a just-in-time tutorial message in battle while its id is unseen, optionally with a
 * pointer at the streak counter. Start marks the task done at once if the entry is unknown or
 * already seen. Otherwise the task stays open until the JIT dialog reports that this particular
 * message was dismissed. At that point it unhooks itself, hides the pointer, records the tutorial
 * as seen if asked, and marks done.
 */
using UnityEngine;
using System;

public class VisualTaskJITTutorialDialog : AbstractVisualTask
{
	private string m_jitId;
	private int m_messageInstance;
	private bool m_pointing;
	
	public VisualTaskJITTutorialDialog(string jitId)
	{
		m_jitId = jitId;
		m_messageInstance = 0;
		m_pointing = false;
	}

	public override void Start()
	{
		TutorialManager.TutorialJIT jit = GameMaster.Instance.TutorialManager.GetJIT(m_jitId);
		bool hasntSeenTutorial = GameMaster.Instance.TutorialManager.HasSeenTutorial(m_jitId) == false;
		if (hasntSeenTutorial && jit != null)
		{
			JITDialog dialog = m_simulationMaster.BattleUI.JITDialog;
			
			m_messageInstance = dialog.ShowText (Localization.Instance.Get(jit.StrText));
			// Subscribed after ShowText returns the instance id, because OnDialogClosed filters on
			// that id.
			dialog.OnDialogDismissed += OnDialogClosed;
			
			if (!string.IsNullOrEmpty(jit.Action) && jit.Action == "pointStreak")
			{
				BattleTutorialManager btm = m_simulationMaster.TutorialManager;
				m_simulationMaster.BattleUI.TutorialPointers[0].gameObject.SetActive(true);
				btm.PointAtTarget(m_simulationMaster.BattleUI.TutorialPointers[0], "StreakCounter", 0);
				
				m_pointing = true;
			}
		}
		else
		{
			MarkDone();
		}
	}
	private void OnDialogClosed(int messageInstance, bool dontShowAgain)
	{
		// The dialog event fires for every message it shows, so only the instance this task opened
		// ends the task.
		if (messageInstance == m_messageInstance)
		{
			m_simulationMaster.BattleUI.JITDialog.OnDialogDismissed -= OnDialogClosed;
			
			if (m_pointing)
			{
				m_simulationMaster.BattleUI.TutorialPointers[0].gameObject.SetActive(false);
				m_pointing = false;
			}
			
			// Only recorded as seen when the player chose not to see it again; otherwise the
			// message can show again later.
			if (dontShowAgain)
			{
				UnityEngine.Debug.Log("Saving JIT " + m_jitId);
				GameMaster.Instance.TutorialManager.SetTutorialSeen (m_jitId);
			}
			
			MarkDone();
		}
	}	
}
