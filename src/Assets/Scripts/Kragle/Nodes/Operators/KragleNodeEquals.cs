/// <summary>
/// Kragle node: Equals
/// </summary>
public class KragleNodeEquals : KragleNode
{
    public KragleNodeEquals()
    {
    }

    public override void Reconstruct(KragleEnvironment environment, KragleNodeDefinition definition)
    {
        base.Reconstruct(environment, definition);
    }

    /// <summary>
    /// Recomputes on any non-trigger update by reading both inputs, so the output reflects the
    /// values currently on the sockets.
    /// </summary>
    public override void OnSocketUpdated(KragleSocketBase socket, string connectionName)
    {
        if (socket.Value != m_environment.TriggerValue)
        {
            bool flag = false;

            KragleSocketBase valueA = GetInputSocket("inValueA");
            KragleSocketBase valueB = GetInputSocket("inValueB");

            // A missing socket or a null value on either side gives false, even when both are
            // null. Otherwise the result comes from the values' Equals, so a boxed int 1 and a
            // boxed long 1 compare false.
            if (valueA != null && valueB != null && valueA.Value != null && valueB.Value != null &&
                valueA.Value.Equals(valueB.Value))
            {
                flag = true;
            }

            SendValue("outValue", flag);
        }
    }

    public override void Cleanup()
    {
        base.Cleanup();
    }
}
