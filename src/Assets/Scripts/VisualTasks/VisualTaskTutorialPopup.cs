using UnityEngine;


/// <summary>
/// Visual Task for a tutorial popup. Popups are no longer shown, so the task completes at once.
/// </summary>
public class VisualTaskTutorialPopup : AbstractVisualTask
{
    private string m_tutorialId;

    public VisualTaskTutorialPopup(string tutorialId)
    {
        m_tutorialId = tutorialId;
    }

    /// <summary>
    /// Finishes within Start. Input and pause time are left untouched.
    /// </summary>
    public override void Start()
    {
        MarkDone();
    }

    private void OnPopupClosed(bool ignore)
    {
        Debug.Log("visualtasktutpop onpopupclosed");
        m_simulationMaster.SetBriefPauseTime(0.7f);
        SimulationMaster.GameBoard.SetInputEnabled(true);
        MarkDone();
    }
}
