/// <summary>
/// Receives each BattleEvent raised while the battle simulation runs.
/// </summary>
public interface IBattleSimulationListener
{
    void OnBattleSimEvent(BattleEvent battleEvent);
}
