/*
 * Plain data for one player unit at battle setup; PreferredTile may be null.
 */
using System.Collections.Generic;

public class BattleInitializationPlayerUnit
{
    public string UnitMetaId;
    public uint UnitLevel;
    public List<string> Traits;
    public bool Helper;
    public bool Shiny;
    public bool Undying;
    public Vector2i? PreferredTile;
}
