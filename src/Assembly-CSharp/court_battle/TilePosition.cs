/// <summary>
/// A tile's coordinates plus the board it lies on. Subtraction uses the coordinates only and
/// ignores the board: (3,1) on board 0 minus (1,1) on board 2 gives (2,0).
/// </summary>
public struct TilePosition
{
    public int x;
    public int y;
    public uint boardIndex;

    public TilePosition(int x, int y, uint boardIndex)
    {
        this.x = x;
        this.y = y;
        this.boardIndex = boardIndex;
    }

    public TilePosition(Vector2i position, uint boardIndex)
        : this(position.x, position.y, boardIndex)
    {
    }

    public Vector2i Position { get { return new Vector2i(x, y); } }

    public static Vector2i operator -(TilePosition a, TilePosition b)
    {
        return a.Position - b.Position;
    }
}
