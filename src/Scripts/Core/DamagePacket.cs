/// <summary>
/// One damage instance; StreakTier and the attribution fields tag where it came from.
/// </summary>
public struct DamagePacket
{
    public uint Damage;
    public DamageType DamageType;
    public DamageSource DamageSource;
    public int StreakTier;
    public string StringAttribution;
    public int IntAttribution;
}
