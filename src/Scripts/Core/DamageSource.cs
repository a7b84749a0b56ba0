/// <summary>
/// Tells whether damage came from a basic attack or an ability.
/// </summary>
public enum DamageSource
{
    Attack,
    Ability,
}
