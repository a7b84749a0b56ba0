/// <summary>
/// Reads and writes one named variable through the context it is given: Execute hands back a void
/// value and an error task when the context has no such name, while WriteValue always sets the
/// value and succeeds.
/// </summary>
public class KragleExecutableVariable : KragleExecutableBase
{
	private string m_name;

	public KragleExecutableVariable(string name)
	{
		m_name = name;
	}

	public override bool Execute(KragleNodeKode context, out object returnValue, out StackTask stackTask)
	{
		if (context.TryGetVariable(m_name, out returnValue))
		{
			stackTask = StackTask.Normal;
			return true;
		}

		returnValue = VoidReturnValue;
		stackTask = StackTask.Error;
		return false;
	}

	public override bool WriteValue(KragleNodeKode context, object value)
	{
		context.SetVariable(m_name, value);
		return true;
	}

	public override string DebugPrint(int indentLevel)
	{
		return CreateIndent(indentLevel) + "Variable " + m_name;
	}
}
