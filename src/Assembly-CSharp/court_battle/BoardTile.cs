/// <summary>
/// One tile of a board: its board, its position and the id of the unit on it, with 0 set when a
/// dead unit is cleared off. The move-in and move-out hooks do nothing.
/// </summary>
public class BoardTile
{
    private BattleBoard m_battleBoard;
    private Vector2i m_position;
    private uint m_unitId;

    public BattleBoard BattleBoard { get { return m_battleBoard; } set { m_battleBoard = value; } }
    public Vector2i Position { get { return m_position; } set { m_position = value; } }
    public uint UnitId { get { return m_unitId; } set { m_unitId = value; } }

    public void UnitMovedOut(UnitInstance unit)
    {
    }

    public void UnitMovedIn(UnitInstance unit)
    {
    }
}
