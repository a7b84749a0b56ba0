/*
 * Lists the team units whose total cost the over-cost popup reports.
 */
using System.Collections.Generic;

using UnityEngine;

using TMPro;

public class TeamOverCostPopupParameters : StateParameters
{
    public List<InventoryUnitDataDB> teamUnits;
}
