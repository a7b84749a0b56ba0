/// <summary>
/// Priority groups for battle tasks; Normal is the only member.
/// </summary>
public enum BattleTaskPriorityGroup
{
    Normal,
}
