/*
 * Carries the summon summary's premium flag, summoned units and unseen unit ids.
 */
using System.Collections.Generic;

using UnityEngine;

using TMPro;

public class SummonSummaryPopupParameters : GenericConfirmPopupParameters
{
    public bool isPremium;
    public List<InventoryUnitDataDB> unitsSummoned;
    public List<string> unseenUnitIds;
}
