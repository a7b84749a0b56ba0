/// <summary>
/// Inputs for one attacker-versus-defender exchange; both units are referenced by id.
/// </summary>
public class SkirmishParameters
{
    public uint AttackerId;
    public uint DefenderId;
    public uint BaseDamage;
    public DamageType DamageType;
    public uint NumAttacks;
    public uint HitStreak;
    public bool IsDirectAttack;
    public TimingFunction TimingFunction;
    public TypeEffectiveness TypeEffectiveness;
}
