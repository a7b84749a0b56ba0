/// <summary>
/// Seeded, repeatable number source: each draw advances a 32-bit linear congruential state (seed ×
/// 1664525 + 1013904223), so setting Seed to the same value replays the same sequence. NextInt maps
/// the 32 bits into [0, max) by taking the high word of a 64-bit product instead of a modulus, e.g.
/// bits 0x80000000 with max 6 give 3. NextFx uses the top 16 bits as a fraction in [0, 1), and the
/// ranged overload scales that fraction by the raw width.
/// </summary>
public class BattleRNG
{
    private int m_seed;

    public BattleRNG()
    {
        m_seed = 0;
    }

    public int Seed
    {
        get { return m_seed; }
        set { m_seed = value; }
    }

    private uint NextBits()
    {
        m_seed = (int)((uint)m_seed * 1664525u + 1013904223u);
        return (uint)m_seed;
    }

    public int NextInt(int maxExclusive)
    {
        return (int)(((ulong)NextBits() * (uint)maxExclusive) >> 32);
    }

    public int NextInt(int minInclusive, int maxExclusive)
    {
        return minInclusive + NextInt(maxExclusive - minInclusive);
    }

    public Fx NextFx()
    {
        return new Fx(NextBits() >> 16);
    }

    public Fx NextFx(Fx minInclusive, Fx maxExclusive)
    {
        long range = maxExclusive.RawValue - minInclusive.RawValue;
        long offset = (long)(((System.Int128)range * (NextBits() >> 16)) >> 16);
        return new Fx(minInclusive.RawValue + offset);
    }
}
