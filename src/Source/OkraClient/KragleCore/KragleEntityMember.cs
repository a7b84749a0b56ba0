/*
 * Represents access to a named member of a target entity and compiles it into a
 * KragleExecutableMember built from the compiled target and the name. The class has no
 * intermediates override, so the base pass returns this entity as it is.
 */
using UnityEngine;


/// <summary>
/// Represents a member accessor
/// </summary>
public class KragleEntityMember : KragleEntityBase
{
	///////////////////////////////////////////////////////////////////
	// Member data

	private string m_name;
	private KragleEntityBase m_target;


	///////////////////////////////////////////////////////////////////
	// Methods

	public KragleEntityMember(KragleEntityBase target, string name)
	{
		m_target = target;
		m_name = name;

		// set tags
		m_tags = KragleKodeTags.ENTITY_EXPRESSIONV;
	}

	public string Name
	{
		get { return m_name; }
		set { m_name = value; }
	}

	public KragleEntityBase Target
	{
		get { return m_target; }
		set { m_target = value; }
	}


	public override KragleExecutableBase GenerateExecutable(KragleKodeError errorLog)
	{
		// The target is compiled first; if that logs an error, no member executable is built.
		KragleExecutableBase target = m_target.GenerateExecutable(errorLog);
		if(errorLog.HasError) return null;

		return new KragleExecutableMember(target, m_name);
	}


	public override string DebugPrint(int indentLevel)
	{
		string s = CreateIndent(indentLevel) + "Member " + m_name + " tags=" + m_tags.ToString("X");
		s += "\n" + m_target.DebugPrint(indentLevel + 1);
		return s;
	}
}
