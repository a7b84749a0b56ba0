/// <summary>
/// Ability colours; Red is the only member, with value 0.
/// </summary>
public enum AbilityColor
{
    Red,
}
