/// <summary>
/// Order-sensitive 32-bit running checksum. Each + folds one value into the hash by XOR, then
/// multiplies by s_prime and adds 1, returning a new SyncHash. Ints and bools go in as one word,
/// and an Fx goes in as its low then high 32 bits. A string goes in as each character and then its
/// length, and null folds in 0. As a result, a + b gives a different hash from b + a.
/// </summary>
public struct SyncHash
{
    private const uint s_prime = 16777619u;

    private uint m_value;

    public SyncHash(uint seed)
    {
        m_value = seed;
    }

    public uint Value { get { return m_value; } }

    private static SyncHash Mix(SyncHash hash, uint data)
    {
        return new SyncHash((hash.m_value ^ data) * s_prime + 1u);
    }

    public static SyncHash operator +(SyncHash hash, SyncHash other) { return Mix(hash, other.m_value); }
    public static SyncHash operator +(SyncHash hash, uint value) { return Mix(hash, value); }
    public static SyncHash operator +(SyncHash hash, int value) { return Mix(hash, (uint)value); }
    public static SyncHash operator +(SyncHash hash, bool value) { return Mix(hash, value ? 1u : 0u); }

    public static SyncHash operator +(SyncHash hash, Fx value)
    {
        ulong raw = (ulong)value.RawValue;
        return Mix(Mix(hash, (uint)raw), (uint)(raw >> 32));
    }

    public static SyncHash operator +(SyncHash hash, string value)
    {
        if (value == null)
        {
            return Mix(hash, 0u);
        }
        for (int i = 0; i < value.Length; i++)
        {
            hash = Mix(hash, value[i]);
        }
        return Mix(hash, (uint)value.Length);
    }

    public override string ToString()
    {
        return m_value.ToString();
    }
}
