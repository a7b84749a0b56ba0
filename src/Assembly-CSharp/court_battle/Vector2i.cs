/// <summary>
/// Integer 2D vector with component-wise add, subtract and equality. Equals matches only boxed
/// Vector2i values. The hash is x times 397 XOR y, so (1,0) and (0,397) both hash to 397.
/// sqrMagnitude skips the square root: (3,4) gives 25.
/// </summary>
public struct Vector2i
{
    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public int sqrMagnitude { get { return x * x + y * y; } }

    public static Vector2i operator +(Vector2i a, Vector2i b) { return new Vector2i(a.x + b.x, a.y + b.y); }
    public static Vector2i operator -(Vector2i a, Vector2i b) { return new Vector2i(a.x - b.x, a.y - b.y); }
    public static bool operator ==(Vector2i a, Vector2i b) { return a.x == b.x && a.y == b.y; }
    public static bool operator !=(Vector2i a, Vector2i b) { return a.x != b.x || a.y != b.y; }

    public override bool Equals(object obj)
    {
        return obj is Vector2i && this == (Vector2i)obj;
    }

    public override int GetHashCode()
    {
        return (x * 397) ^ y;
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ")";
    }
}
