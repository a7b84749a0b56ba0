/// <summary>
/// None means no type is set. In UnitStatsCard, a None type modifier keeps the base type.
/// </summary>
public enum DamageType
{
    None,
    Basic,
    True,
    Fire,
    Water,
    Nature,
    Light,
    Dark,
}
