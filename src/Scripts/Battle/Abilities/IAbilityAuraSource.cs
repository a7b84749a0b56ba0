/// <summary>
/// Implemented by whatever must be notified when an aura effect is removed.
/// </summary>
public interface IAbilityAuraSource
{
    void AuraEffectRemoved(AbilityAuraEffectBase effect);
}
