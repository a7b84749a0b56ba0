/// <summary>
/// One step of a move; SwappedUnitId holds the tile's previous occupant, 0 if none.
/// </summary>
public class UnitMoveEvent
{
    public Vector2i StartTile;
    public Vector2i EndTile;
    public uint MainUnitId;
    public uint SwappedUnitId;
}
