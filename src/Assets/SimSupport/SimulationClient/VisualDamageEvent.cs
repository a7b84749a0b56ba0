/// <summary>
/// Copies the unit id and damage packet of a BattleEvent's unit-took-damage fields into a separate
/// object.
/// </summary>
public class VisualDamageEvent
{
    public uint UnitId;
    public DamagePacket DamagePacket;

    public static VisualDamageEvent FromBattleEvent(BattleEvent battleEvent)
    {
        VisualDamageEvent visualDamageEvent = new VisualDamageEvent();
        visualDamageEvent.UnitId = battleEvent.UnitTookDamage_UnitId;
        visualDamageEvent.DamagePacket = battleEvent.UnitTookDamage_DamagePacket;
        return visualDamageEvent;
    }
}
