/// <summary>
/// Graph node that, on its standard input trigger, asks the owner task to wait the number of
/// seconds in its "delay" property and then sends its standard output trigger.
/// </summary>
public class KragleNodeDelay : KragleNode
{
	protected VisualTaskKragleScript m_ownerTask;
	protected SimulationMaster m_simulationMaster;

	protected float m_waitSeconds;

	public KragleNodeDelay()
	{
		m_ownerTask = null;
		m_simulationMaster = null;
	}
	
	public SimulationMaster SimulationMaster
	{
		get { return m_simulationMaster; }
		set { m_simulationMaster = value; }
	}
	
	public VisualTaskKragleScript OwnerTask
	{
		get { return m_ownerTask; }
		set { m_ownerTask = value; }
	}

	public override void Reconstruct(KragleEnvironment environment, KragleNodeDefinition definition)
	{
		base.Reconstruct(environment, definition);
		// Read once when the node is built, so every trigger waits the same duration.
		TryGetFloatProperty("delay", out m_waitSeconds);
	}

	public override void OnSocketUpdated(KragleSocketBase socket, string connectionName)
	{
		if ((socket.Value == m_environment.TriggerValue) && (socket.Name == StandardInTrigger))
		{
			m_ownerTask.WaitForTime(m_waitSeconds, OnCB);
		}
	}

	private void OnCB()
	{
		SendValue(StandardOutTrigger, m_environment.TriggerValue);
	}
}
