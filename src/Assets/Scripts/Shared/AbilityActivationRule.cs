/// <summary>
/// The rule kinds an ability's activation can carry, from None through Custom.
/// </summary>
public enum AbilityActivationRule
{
    None,
    Any,
    EnemyAny,
    EnemySameLane,
    AllyAdjacent,
    EmptyTile,
    Custom,
}
