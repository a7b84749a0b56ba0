/*
 * Shows a unit's detail card and keeps the task open until the card is closed. Board input is off
 * while the card is up; on close, a 0.7 s brief pause is set and input is restored. A unit id that
 * no longer resolves finishes the task at once.
 */
using UnityEngine;


/// <summary>
/// Visual Task to see the stats details of a unit
/// </summary>
public class VisualTaskUnitInfoPopup : AbstractVisualTask
{
    private uint m_unitId;

    public VisualTaskUnitInfoPopup(uint unitId)
    {
        m_unitId = unitId;
    }

    public override void Start()
    {
        UnitInstance unit = SimulationMaster.BattleSimulation.GetUnit(m_unitId);

        if (unit != null)
        {
            SimulationMaster.GameBoard.SetInputEnabled(false);

            DetailsCardParameters parameters = new DetailsCardParameters();
            parameters.ignoreFirstTouch = false;
            parameters.closedDelegate = OnInfoPopupClosed;
            parameters.metaData = unit.MetaData;
            parameters.statsCard = unit.StatsCard;
            parameters.unitInstance = unit;
            // Units not owned by the player are shown as AI units.
            parameters.aiUnit = !unit.IsPlayerUnit;

            StateBehavior.RunState("detailsCard", parameters);
        }
        else
        {
            MarkDone();
        }
    }

    public override void Update()
    {
    }

    private void OnInfoPopupClosed()
    {
        m_simulationMaster.SetBriefPauseTime(0.7f); 
        SimulationMaster.GameBoard.SetInputEnabled(true);
        MarkDone();
    }
}
