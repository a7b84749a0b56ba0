/// <summary>
/// Two-state result reporting whether a battle task made progress.
/// </summary>
public enum BattleTaskProgress
{
    NoProgress,
    Progress,
}
