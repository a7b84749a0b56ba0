/*
 * Shows the units from a summon in a grid inside a confirm popup. Initialize picks a premium or
 * regular title and sizes the grid so every card fits the panel. It then creates one card per
 * non-null unit, scales the card to the cell height, parents it to the grid and flags units listed
 * as unseen. The created cards are tracked in m_unitCards, which Cleanup walks to recycle each
 * card before clearing the stored card prefabs.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Events;
using TMPro;

public class SummonSummaryPopup : GenericConfirmPopup
{
    [SerializeField]
    private TextMeshProUGUI m_title;

    [SerializeField]
    private GridLayoutGroup m_unitParent;

    /// <summary>
    /// Units actually shown, in card order; null entries from the parameters are left out.
    /// </summary>
    private List<InventoryUnitDataDB> m_summonedUnits;
    private List<SortableUnit> m_unitCards;

    public override void Initialize(StateParameters parameters)
    {
        base.Initialize(parameters);

        // Both lists are reset first, so Cleanup still has empty lists to walk when the parameters
        // are not of the summon type.
        m_summonedUnits = new List<InventoryUnitDataDB>();
        m_unitCards = new List<SortableUnit>();

        SummonSummaryPopupParameters p = parameters as SummonSummaryPopupParameters;
        if (p != null)
        {
            if (p.isPremium)
            {
                m_title.text = Localization.Instance.Get("strSummonSummaryTitlePremium");
            }
            else
            {
                m_title.text = Localization.Instance.Get("strSummonSummaryTitleRegular");
            }

            int numUnitsSummoned = p.unitsSummoned.Count;
            m_summonedUnits = new List<InventoryUnitDataDB>(numUnitsSummoned);

            RectTransform panelRect = m_unitParent.transform as RectTransform;
            // Number of columns that fit at the grid's current cell width; a panel narrower than
            // one cell is forced to 1 so the row count below never divides by zero.
            int maxColumns = (int)(panelRect.rect.width / m_unitParent.cellSize.x);
            if (maxColumns == 0) { maxColumns = 1; }
            Debug.Log("maxColumns " + maxColumns + " = " + panelRect.rect.width + " / " + m_unitParent.cellSize.x);
            int columnsNeeded = numUnitsSummoned;
            int numRows = 1;
            // Worked example: a 500-wide panel with 100-wide cells fits 5 columns. Seven units
            // then need ceil(7/5) = 2 rows, and spreading them evenly gives ceil(7/2) = 4 columns,
            // instead of rows of 5 and 2.
            if (numUnitsSummoned > maxColumns)
            {
                numRows = Mathf.CeilToInt((float)numUnitsSummoned / (float)maxColumns);
                if (numRows == 0)
                {
                    numRows = 1;
                }

                Debug.Log("numRows " + numRows + " = " + numUnitsSummoned + " / " + maxColumns);
                columnsNeeded = Mathf.CeilToInt((float)numUnitsSummoned / (float)numRows);
                Debug.Log("columnsNeeded " + columnsNeeded + " = " + numUnitsSummoned + " / " + numRows);
            }

            m_unitParent.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            m_unitParent.constraintCount = columnsNeeded;

            // Cells are square, sized to the tighter of width per column and height per row, less
            // a 10-unit margin; with the 4 by 2 example and a 300-high panel this is min(115, 140)
            // = 115.
            float possibleWidth = panelRect.rect.width / columnsNeeded - 10;
            float possibleHeight = panelRect.rect.height / numRows - 10;
            float cellSize = Mathf.Min(possibleWidth, possibleHeight);
            m_unitParent.cellSize = new Vector2(cellSize, cellSize);

            float cellHeight = m_unitParent.cellSize.y;
            Debug.Log("cellHeight = " + cellHeight);

            for (int i = 0; i < numUnitsSummoned; i++)
            {
                InventoryUnitDataDB currUnit = p.unitsSummoned[i];
                if (currUnit == null)
                {
                    continue;
                }

                UnitCardController currUnitCard = InventoryHelper.CreateUnitCard("UnitCardTeam", currUnit, m_unitCards, true);

                RectTransform currUnitRect = currUnitCard.transform as RectTransform;
                // Cards only shrink to fit the new cell height and never grow: a 150-high card in
                // a 115 cell is scaled to about 0.77.
                float scaleFactor = Mathf.Min(1f, (cellHeight / currUnitRect.sizeDelta.y));
                    Debug.Log("set ucc scale to " + scaleFactor + " = " + (cellHeight / currUnitRect.sizeDelta.y));
                currUnitRect.localScale = new Vector3(scaleFactor, scaleFactor, 1.0f);

                currUnitCard.transform.SetParent(m_unitParent.transform);

                currUnitCard.SetChangeCardDelegate(null, m_unitCards, i);
                // Marks the card as new when its meta id is in the unseen list, so that list must
                // be set whenever any unit is shown.
                currUnitCard.NewUnit = p.unseenUnitIds.Contains(currUnit.UnitMetaId);

                m_summonedUnits.Add(currUnit);
            }
        }
    }

    public override void ActionKey(string key)
    {
        // The continue button only closes the popup, by passing the back key to the base handler.
        if (key == "ButtonContinue")
        {
            key = "ButtonBack";
        }

        base.ActionKey(key);
    }

    #region Cleanup
    protected override void Cleanup()
    {
        foreach (SortableUnit unitCardSu in m_unitCards)
        {
            UnitCardController currUnitCard = unitCardSu.VisualObject as UnitCardController;

            currUnitCard.Cleanup();
            GameMaster.Instance.PrefabFactory.RecyclePrefab(currUnitCard.gameObject);

        }

        m_unitCards.Clear();

        // Also releases the pooled card prefabs of the kind created in Initialize.
        GameMaster.Instance.PrefabFactory.CleanupStoredPrefabs("UnitCardTeam");

        m_summonedUnits.Clear();

        base.Cleanup();
    }
    #endregion
}
