/// <summary>
/// Represents a parsed symbol or structure of symbols that are ready for compilation,
/// but do not yet have any context.
/// </summary>
public class KragleEntityBase
{
	/// <summary>
	/// A set of compile-time tags detailing various things about this entity
	/// </summary>
	protected uint m_tags;


	/// <summary>
	/// Tags start cleared. Subclasses set their own bits in their constructors.
	/// </summary>
	public KragleEntityBase()
	{
		m_tags = 0;
	}

	public uint Tags
	{
		get { return m_tags; }
		set { m_tags = value; }
	}
	/// <summary>
	/// This pass checks for group seperation characters and organizes all tokens into expression entities.
	/// During this pass, everything built-in to the kode language is converted into special kode entity types.
	/// </summary>
	/// <returns>The intermediate entity to be added in the next pass.</returns>
	/// <param name="rules">The operator rule set.</param>
	/// <param name="errorLog">Error log. If an error occurs, it is reported here.</param>
	public virtual KragleEntityBase generateIntermediates(KragleKodeRuleSet rules, KragleKodeError errorLog)
	{
		// The default pass leaves the entity unchanged. Callers store the returned entity, because
		// overrides may return a replacement.
		return this;
	}

	/// <summary>
	/// Generates a KragleExecutable object that represents what the parsed notation describes
	/// </summary>
	/// <returns>The new executable.</returns>
	/// <param name="errorLog">Error log.</param>
	public virtual KragleExecutableBase GenerateExecutable(KragleKodeError errorLog)
	{
		// Entities with no executable form log an error instead of throwing. Callers must check
		// errorLog.HasError after each call.
		errorLog.ReportError("Compile failed, cannot generate executable from "+GetType());
		return null;
	}

	/// <summary>
	/// Returns a string that describes the entity
	/// </summary>
	/// <param name="indentLevel">Indentation level.</param>
	public virtual string DebugPrint(int indentLevel)
	{
		return CreateIndent(indentLevel)+GetType();
	}

	protected string CreateIndent(int indents)
	{
		// Example: indents 2 gives two tab characters. Zero or a negative count gives no tabs.
		string s = string.Empty;
		for(int i = 0; i < indents; i++) {
			s += '\t';
		}
		return s;
	}
}
