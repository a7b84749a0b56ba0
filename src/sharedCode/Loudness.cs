/// <summary>
/// Curves between a 0..1 volume setting and the amplitude it plays at, so equal steps of the setting sound like
/// equal steps of loudness.
/// </summary>
public static class Loudness
{
    public static class Exponents
    {
        public const float Set = 2.0f;
    }
}
