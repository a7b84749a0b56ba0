/// <summary>
/// Effectiveness levels; NoBonus and Neutral are aliases of Normal.
/// </summary>
public enum TypeEffectiveness
{
    SuperEffective,
    Normal,
    NotEffective,
    NoBonus = Normal,
    Neutral = Normal,
}
