/// <summary>
/// When the standard input socket receives the environment's trigger value, it activates the owner
/// ability and then sends the standard output trigger. OwnerAbility must be set beforehand.
/// </summary>
public class KragleNodeActivate : KragleNode
{
    private AbilityBase m_ability;

	public KragleNodeActivate()
	{
	}

    public AbilityBase OwnerAbility
    {
        get { return m_ability; }
        set { m_ability = value; }
    }
    public override void OnSocketUpdated(KragleSocketBase socket, string connectionName)
    {
        if (socket.Name == StandardInTrigger && socket.Value == m_environment.TriggerValue)
        {
            m_ability.Activate();
            SendValue(StandardOutTrigger, StandardTriggerValue);
        }
    }
}
