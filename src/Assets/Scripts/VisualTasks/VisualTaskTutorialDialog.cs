using UnityEngine;


/// <summary>
/// Visual Task that shows a tutorial encounter message until it is dismissed
/// </summary>
public class VisualTaskTutorialDialog : AbstractVisualTask
{
    private int m_messageInstance;

    public VisualTaskTutorialDialog(int id)
    {
        m_messageInstance = id;
    }

    public override void Start()
    {
        // Waits only if this message is still showing. Otherwise it was dismissed before this task
        // started.
        if (m_simulationMaster.BattleUI.TutorialDialog.CurrentMessageInstance == m_messageInstance)
        {
            m_simulationMaster.BattleUI.TutorialDialog.OnDialogDismissed += OnDialogClosed;
        }
        else
        {
            // There is no longer anything displayed.
            MarkDone();
        }
    }

    private void OnDialogClosed(int messageInstance)
    {
        // Dismissals of other messages are ignored, and the handler stays subscribed for this one.
        if (messageInstance == m_messageInstance)
        {
            m_simulationMaster.BattleUI.TutorialDialog.OnDialogDismissed -= OnDialogClosed;
            MarkDone();
        }
    }
}
