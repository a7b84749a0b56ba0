public enum BattleTaskPriorityGroup
{
    Normal,
}
