/*
 * Carries the unit data, list position, AI flag and callbacks that DetailsCard.Initialize and
 * SetupCard read to build the card and move between cards.
 */
using System.Collections.Generic;

public class DetailsCardParameters : StateParameters {
    public bool ignoreFirstTouch;
    public UnitMetaData metaData;
    public UnitStatsCard statsCard;
    public UnitInstance unitInstance;
    public int unitScreenIndex;
    public bool aiUnit;
    public DetailsCard.DetailsCardClosedDelegate closedDelegate;
    public DetailsCard.ChangeCardDelegate changeCardDelegate;
    public List<SortableUnit> changeCardList;
}
